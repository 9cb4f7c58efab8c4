using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

using UProfiler = UnityEngine.Profiler;

namespace BelmeZa {
	
	/// <summary>
	/// A snapshot of memory and other interesting details associated with the loaded RData and a number of 
	/// aggregate statistics.
	/// </summary>
	/// <example>
	/// <![CDATA[
	/// RDataSnapshot snapshot = MemoryMonitor.GetRDataSnapshot(SnapshotFlags.FullyDetailed);
	/// Debug.Log(snapshot.ToString());
	/// ]]>
	/// </example>	
	public sealed class RDataSnapshot {
		
		private bool mInitialized;
		private SnapshotFlags mFlags;

		private int mRefCountTotal;
		private int? mTotalRDataMemory;

		private IList<RDataDetails> mRwRDataDetailsList;
		private ReadOnlyCollection<RDataDetails> mRoRDataDetailsList;
		
		/// <summary>
		/// This constructor is not available outside of the BelmeZa assembly.
		/// </summary>
		private RDataSnapshot() { }

		/// <summary>
		/// BelmeZa.MemoryMonitor class is the proper way to instantiate new RDataSnapshot instances.
		/// </summary>
		internal RDataSnapshot(SnapshotFlags aFlags) {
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
		/// Flags that will be taken into consideration when obtaining RData snapshot.
		/// </summary>
		public SnapshotFlags Flags {
			get { return mFlags; }
			internal set { mFlags = value; }
		}

		/// <summary>
		/// Total Unity object reference count on all RDatas in the snapshot.
		/// </summary>
		public int RefCountTotal {
			get { Initialize(); return mRefCountTotal; }
			internal set { mRefCountTotal = value; }
		}

		/// <summary>
		/// Total amount of memory, in bytes, that is being used by Unity internally by RData in question.
		/// </summary>
		public int? TotalRDataMemory {
			get { Initialize(); return mTotalRDataMemory; }
			internal set { mTotalRDataMemory = value; }
		}

		/// <summary>
		/// A collection of details about memory allocated and other interesting things for a RData loaded at moment
		/// of time when the snapshot has been obtained.
		/// </summary>
		public ReadOnlyCollection<RDataDetails> RDataDetails {
			get { Initialize(); return mRoRDataDetailsList; }
		}

		internal IList<RDataDetails> _RDataDetails {
			get { return mRwRDataDetailsList; }
			set {
				mRwRDataDetailsList = value;
				mRoRDataDetailsList = value != null ? new ReadOnlyCollection<RDataDetails>(value) : null;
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
				var instances = RDataDictionary.ReadOnlyRDataInstances;
				// Capacity is zero when instances are not listed, since nothing is added then.
				_RDataDetails = new List<RDataDetails>(mFlags.HasAllFlags(SnapshotFlags.ShowInstances) ? instances.Count : 0);

				// Both totals start from zero, so a capture retried after a failure counts once.
				mTotalRDataMemory = 0;
				mRefCountTotal = 0;

				foreach(var pair in instances) {
					var rdata = pair.Key;
					var instanceCount = pair.Value; 
					var objectRefCount = instanceCount.Count;
					// Memory is measured if either memory flag is set; a pair whose Instance is
					// null counts as 0 bytes rather than null.
					var runtimeMemory = mFlags.HasOneFlag(SnapshotFlags.ShowTotalMemoryUsage | SnapshotFlags.ShowInstancesMemory)
						? instanceCount.Instance != null ? UProfiler.GetRuntimeMemorySize(instanceCount.Instance) : 0
						: (int?)null;
	
					mRefCountTotal += objectRefCount;
					
					if (mFlags.HasAllFlags(SnapshotFlags.ShowInstances)) {
						_RDataDetails.Add(new RDataDetails() {
							GUID = rdata.GUID,
							Name = rdata.name,
							Path = rdata.path,
							Type = rdata.type,
							Count = objectRefCount,
							Loaded = instanceCount.Loaded,
							Memory = runtimeMemory
						});
					}
	
					// Only ShowTotalMemoryUsage feeds the total; with only ShowInstancesMemory the
					// total stays 0 and the per-item values are still filled.
					if (mFlags.HasAllFlags(SnapshotFlags.ShowTotalMemoryUsage))
						mTotalRDataMemory += runtimeMemory;
				}

				mInitialized = true;
			} catch (Exception e) {
				mInitialized = false;
				UnityEngine.Debug.LogException(e);
				// A failed capture stays uninitialized, so the next call tries it again.
				return;
			}
			mInitialized = true;
		}

		/// <summary>
		/// Intended for debugging purposes.
		/// </summary>
		public override string ToString() {
			Initialize();

			var sb = new StringBuilder();
			sb.AppendFormat("RDATA SNAPSHOT ({0:G})", mFlags).AppendLine();

			sb.AppendFormat("  Total References on RDatas: {0:N0}", mRefCountTotal).AppendLine();

			if (mFlags.HasAllFlags(SnapshotFlags.ShowTotalMemoryUsage)) {
				// GetValueOrDefault prints 0 when the total was never computed.
				sb.AppendFormat("  Total RData Memory: {0:N0} bytes", mTotalRDataMemory.GetValueOrDefault()).AppendLine();
			}
			sb.AppendLine();

			// A capture that failed before its list was made lists nothing.
			foreach(var details in mRwRDataDetailsList ?? new RDataDetails[0]) {
				sb.AppendLine(details.ToString());
			}

			return sb.ToString();
		}

		private static readonly Type mDeclaringType = typeof(RDataSnapshot);
	}

}
