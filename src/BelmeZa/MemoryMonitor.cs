using System;
using System.Collections.Generic;

namespace BelmeZa {

	/// <summary>
	/// A class capable of generating snapshots of the memory currently allocated by the engine.
	/// </summary>
	public static class MemoryMonitor {

		/// <summary>
		/// With Eager the snapshot is captured before returning; with Lazy it stays empty until
		/// Initialize or any property that calls it runs.
		/// </summary>
		public static MemorySnapshot GetMemorySnapshot(ICollection<Type> aTypes, SnapshotFlags aFlags, InitType aInitType = InitType.Eager) {
			MemorySnapshot snapshot = new MemorySnapshot(aTypes, aFlags);
			if (aInitType == InitType.Eager)
				snapshot.Initialize();
			return snapshot;
		}

		/// <summary>
		/// Same eager or lazy rule as for memory snapshots; the lazy form captures whatever RData
		/// is loaded at first access, not at this call.
		/// </summary>
		public static RDataSnapshot GetRDataSnapshot(SnapshotFlags aFlags, InitType aInitType = InitType.Eager) {
			RDataSnapshot snapshot = new RDataSnapshot(aFlags);
			if (aInitType == InitType.Eager)
				snapshot.Initialize();
			return snapshot;
		}

		private static readonly Type mDeclaringType = typeof(MemoryMonitor);

	}

}
