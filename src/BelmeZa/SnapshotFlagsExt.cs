using System;

namespace BelmeZa {

	/// <summary>
	/// SnapshotFlags extensions.
	/// </summary>
	public static class SnapshotFlagsExt {

		/// <summary>
		/// Checks that all flags has been specified in the collection of flags.
		/// </summary>
		/// <example>
		/// <![CDATA[
		/// bool hasRDataInstances = myFlags.HasAllFlags(SnapshotFlags.ShowInstances);
		/// ]]>
		/// </example>
		/// <param name="aFlags">Collection to search.</param>
		/// <param name="aQuery">Flags searched for in a collection.</param>
		/// <returns>True if all flags is in the collection.</returns>
		public static bool HasAllFlags(this SnapshotFlags aFlags, SnapshotFlags aQuery) {
			// Every bit of the query must be present; an empty query (None) always returns true.
			return (aFlags & aQuery) == aQuery;
		}

		/// <summary>
		/// Checks that at least one of the flags has been specified in the collection of flags.
		/// </summary>
		/// <example>
		/// <![CDATA[
		/// bool hasRDataInstances = myFlags.HasOneFlag(SnapshotFlags.ShowInstances | SnapshotFlags.ShowInstancesMemory);
		/// ]]>
		/// </example>
		/// <param name="aFlags">Collection to search.</param>
		/// <param name="aQuery">Flags searched for in a collection.</param>
		/// <returns>True if one of the flags is in the collection.</returns>
		public static bool HasOneFlag(this SnapshotFlags aFlags, SnapshotFlags aQuery) {
			// True if any bit overlaps; an empty query (None) always returns false. With
			// ShowTotalMemoryUsage | ShowInstancesMemory, flags of just ShowInstancesMemory give 4
			// & 5 = 4, so true.
			return ((int)aFlags & (int)aQuery) > 0;
		}

	}
	
}
