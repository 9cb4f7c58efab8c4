using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

using UResources = UnityEngine.Resources;
using UProfiler = UnityEngine.Profiler;

namespace BelmeZa {
	
	/// <summary>
	/// A snapshot of memory currently allocated for particular set of type.
	/// </summary>
	/// <example>
	/// <![CDATA[
	/// MemorySnapshot snapshot = MemoryMonitor.GetMemorySnapshot(ExampleManager.Instance.ManagedTypes, 
	/// 	SnapshotFlags.FullyDetailed);
	/// Debug.Log(snapshot.ToString());
	/// ]]>
	/// </example>
	public sealed class MemorySnapshot {

		private ICollection<Type> mTypes;
		private SnapshotFlags mFlags;

		private IList<ClassDetails> mRwClassDetailsList;
		private ReadOnlyCollection<ClassDetails> mRoClassDetailsList;

		private int? mMonoUsedSize = null;
		private int? mMonoHeapSize = null;
		private int? mTotalAllocatedMemory = null;
		private int? mTotalReservedMemory = null;

		private bool mInitialized = false;

		/// <summary>
		/// This constructor is not available outside of the BelmeZa assembly.
		/// </summary>
		private MemorySnapshot() { }

		/// <summary>
		/// BelmeZa.MemoryMonitor class is the proper way to instantiate new MemorySnapshot instances.
		/// </summary>
		internal MemorySnapshot(ICollection<Type> aTypes, SnapshotFlags aFlags) {
			mTypes = aTypes;
			mFlags = aFlags;
		}

		// - PROPERTIES -

		/// <summary>
		/// Is this particular snapshot instance been initialized? "Initialized" means that we have captured a memory 
		/// usage during the snapshot process. Type of collecting information and the amount of effort are controlled 
		/// by the Flags.
		/// </summary>
		public bool Initialized {
			get { return mInitialized; }
		}

		/// <summary>
		/// A list of types that should be included in this snapshot.
		/// </summary>
		public ICollection<Type> Types {
			get { return mTypes; }
			set { mTypes = value; }
		}

		/// <summary>
		/// Flags that will be taken into consideration when obtaining memory snapshot.
		/// </summary>
		public SnapshotFlags Flags {
			get { return mFlags; }
			internal set { mFlags = value; }
		}

		/// <summary>
		/// Amount of memory, in bytes, in use by Mono scripting in the current mode (e.g. the editor or player).
		/// </summary>
		public int? MonoUsedSize {
			get { Initialize();  return mMonoUsedSize; }
			internal set { mMonoUsedSize = value; }
		}

		/// <summary>
		/// Amount of memory, in bytes, that is set up for use by Mono scripting in the current mode 
		/// (e.g. the editor or player).
		/// </summary>
		public int? MonoHeapSize {
			get { Initialize(); return mMonoHeapSize; }
			internal set { mMonoHeapSize = value; }
		}

		/// <summary>
		/// Amount of memory, in bytes, that is reserved for use by Unity and Mono scripting (the total system memory 
		/// allocated for Unity). This size may shrink and expand dynamically.
		/// </summary>
		public int? TotalReservedMemory {
			get { Initialize(); return mTotalReservedMemory; }
			internal set { mTotalReservedMemory = value; }
		}

		/// <summary>
		/// Amount of memory, in bytes, that is being used by Unity and Mono scripting (the total system memory in use 
		/// by Unity). This size may shrink and expand dynamically.
		/// </summary>
		public int? TotalAllocatedMemory {
			get { Initialize(); return mTotalAllocatedMemory; }
			internal set { mTotalAllocatedMemory = value; }
		}

		/// <summary>
		/// A collection of details about memory allocated for a particular types.
		/// </summary>
		public ReadOnlyCollection<ClassDetails> ClassDetails {
			get { Initialize(); return mRoClassDetailsList; }
		}

		internal IList<ClassDetails> _ClassDetails {
			get { return mRwClassDetailsList; }
			set { 
				mRwClassDetailsList = value;
				mRoClassDetailsList = value != null ? new ReadOnlyCollection<ClassDetails>(value) : null;
			}
		}

		// - METHODS -

		/// <summary>
		/// Initializes memory snapshot, if not already.
		/// </summary>
		public void Initialize() {
			if (mInitialized)
				return;
			
			try {
				// Building into a local list means a failure partway through leaves the previous
				// class details untouched and the snapshot uninitialized, so the next call
				// retries.
				var tmpClassDetailsList = new List<ClassDetails>(mTypes.Count); 

				foreach(var type in mTypes) {
					var instances = UResources.FindObjectsOfTypeAll(type);
					var details = new ClassDetails() { Type = type, Count = instances.Length };

					// ShowInstancesMemory only takes effect together with ShowInstances; on its
					// own it leaves Memory null just like no instance flags at all.
					if (mFlags.HasAllFlags(SnapshotFlags.ShowInstances)) {
						details._Instances = new List<ObjectDetails>(instances.Length);
						if (mFlags.HasAllFlags(SnapshotFlags.ShowInstancesMemory)) {
							// Memory starts at zero only on this path so the sum below is not
							// lifted from null; an empty instance array gives a total of 0, not
							// null.
							details.Memory = 0;
							
							foreach(var instance in instances) {
								var objDetails = new ObjectDetails()
								{
									Type = instance.GetType(),
									Name = instance.name,
									InstanceId = instance.GetInstanceID(),
									Memory = UProfiler.GetRuntimeMemorySize(instance)
								};
								
								// Summed as int, so a type whose instances together exceed about 2
								// GB would overflow.
								details.Memory += objDetails.Memory;
								details._Instances.Add(objDetails);
							}
						} else {
							foreach(var instance in instances) {
								var objDetails = new ObjectDetails()
								{
									Type = instance.GetType(),
									Name = instance.name,
									InstanceId = instance.GetInstanceID()
								};

								details._Instances.Add(objDetails);
							}
						}
					} else {
						// Null here signals "not captured", which ClassDetails.ToString uses to
						// choose the short one-line form.
						details.Memory = null;
						details._Instances = null;
					}
					
	
					tmpClassDetailsList.Add(details);
				}
	
				// Assigned through the setter so the read-only wrapper returned by ClassDetails is
				// rebuilt around the same list.
				_ClassDetails = tmpClassDetailsList;

				if (mFlags.HasAllFlags(SnapshotFlags.ShowTotalMemoryUsage)) { 
					// Convert.ToInt32 throws on values above int.MaxValue; that exception lands in
					// the catch below and leaves the snapshot uninitialized.
					mMonoUsedSize = Convert.ToInt32(UProfiler.GetMonoUsedSize());
					mMonoHeapSize = Convert.ToInt32(UProfiler.GetMonoHeapSize());
					mTotalAllocatedMemory = Convert.ToInt32(UProfiler.GetTotalAllocatedMemory());
					mTotalReservedMemory = Convert.ToInt32(UProfiler.GetTotalReservedMemory());
				}

				// Set only after every step succeeded; any exception keeps it false so each later
				// property access tries the whole capture again.
				mInitialized = true;
			} catch (Exception e) {
				mInitialized = false;
				UnityEngine.Debug.LogException(e);
			}
		}

		/// <summary>
		/// Intended for debugging purposes.
		/// </summary>
		public override string ToString() {
			Initialize();

			var sb = new StringBuilder();
			// The G format prints the flag names, for example "ShowTotalMemoryUsage,
			// ShowInstances".
			sb.AppendFormat("MEMORY SNAPSHOT ({0:G})", mFlags).AppendLine();

			if (mFlags.HasAllFlags(SnapshotFlags.ShowTotalMemoryUsage)) {
				sb.AppendFormat("  Mono Used Size: {0:N0} bytes", mMonoUsedSize).AppendLine();
				sb.AppendFormat("  Mono Heap Size: {0:N0} bytes", mMonoHeapSize).AppendLine();
				sb.AppendFormat("  Total Allocated Memory: {0:N0} bytes", mTotalAllocatedMemory).AppendLine();
				sb.AppendFormat("  Total Reserved Memory: {0:N0} bytes", mTotalReservedMemory).AppendLine();
				sb.AppendLine();
			}

			// If Initialize failed before its first list was made, nothing is listed.
			foreach(var classDetails in mRwClassDetailsList ?? new ClassDetails[0]) {
				sb.Append(classDetails.ToString());
			}

			return sb.ToString();
		}

		private static readonly Type mDeclaringType = typeof(MemorySnapshot);

	}

}
