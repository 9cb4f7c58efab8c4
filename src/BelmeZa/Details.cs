using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace BelmeZa {

	public class Details {

		private Type mType;
		private int? mMemory;

		public Details() { }
		
		/// <summary>
		/// Type of the instance being examined by the MemorySnapshot.
		/// </summary>
		public Type Type {
			get { return mType; }
			internal set { mType = value; }
		}

		/// <summary>
		/// Amount of memory in bytes used by the instance of an object, or for a sum of all instances. Value is null if
		/// the particular snapshot didn't capture this information.
		/// </summary>
		public int? Memory {
			get { return mMemory; }
			internal set { mMemory = value; }
		}
	}

	/// <summary>
	/// Count is always filled; Memory and Instances are null unless the snapshot captured them.
	/// </summary>
	public class ClassDetails : Details {

		private int mCount;

		private IList<ObjectDetails> mRwInstances;
		private ReadOnlyCollection<ObjectDetails> mRoInstances;

		public ClassDetails() : base() { }
		
		/// <summary>
		/// Intended for debugging purposes.
		/// </summary>
		public override string ToString() {
			var sb = new StringBuilder();
			
			// A null instance list means ShowInstances was off, so memory is not printed either.
			if (mRwInstances == null) {
				sb.AppendFormat("  {0}: {1:N0} instance(s)", Type, mCount).AppendLine();
			} else {
				// With ShowInstances but not ShowInstancesMemory, Memory is null and the byte
				// figure prints as empty text.
				sb.AppendFormat("  {0}: {1:N0} instance(s), {2:N0} bytes", Type, mCount, Memory).AppendLine();

				foreach(var instance in mRwInstances) {
					sb.AppendLine(instance.ToString());
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Count of existing instances of an object in the scene.
		/// </summary>
		public int Count {
			get { return mCount; }
			internal set { mCount = value; }
		}

		/// <summary>
		/// A collection of details about each instance of an object. If the property is null, the particular MemorySnapshot instance
		/// didn't have the ability to capture this information.
		/// </summary>
		public ReadOnlyCollection<ObjectDetails> Instances {
			get { return mRoInstances; }
		}

		/// <summary>
		/// Setting this also rebuilds the read-only view; both stay null together.
		/// </summary>
		internal IList<ObjectDetails> _Instances {
			get { return mRwInstances; }
			set {
				mRwInstances = value;
				mRoInstances = value != null ? new ReadOnlyCollection<ObjectDetails>(value) : null;
			}
		}
	}
}
