/*
 * Chooses whether MemoryMonitor captures a snapshot when creating it or later.
 */
namespace BelmeZa {

	public enum InitType {
		Eager,
		/// <summary>
		/// Capture then runs on the first property read or ToString call.
		/// </summary>
		Lazy,
	}

}
