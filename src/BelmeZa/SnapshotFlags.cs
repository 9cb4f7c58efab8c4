using System;

namespace BelmeZa {

	/// <summary>
	/// Flags that will be taken into consideration when obtaining RData / memory snapshots.
	/// </summary>
	[Flags]
	public enum SnapshotFlags {

		/// <summary>
		/// Nothing special.
		/// </summary>
		None = 0,

		/// <summary>
		/// A snapshot should capture memory usage for particular entities on the heap.
		/// </summary>
		ShowTotalMemoryUsage = 1 << 0,

		/// <summary>
		/// A snapshot should include references (instances) to all objects in scene related to the the entities 
		/// inspected by the snapshot.
		/// </summary>
		ShowInstances = 1 << 1,

		/// <summary>
		/// Memory usage for all instances of objects loaded into memory at moment of time when this particular object
		/// is created should be captured.
		/// </summary>
		ShowInstancesMemory = 1 << 2,

		/// <summary>
		/// Try to capture as much details as possible.
		/// </summary>
		FullyDetailed = ShowTotalMemoryUsage | ShowInstances | ShowInstancesMemory,

	}
	
}
