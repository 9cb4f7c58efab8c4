using UnityEngine;

/// <summary>
/// An arena's gate; a GateStayClosedTrigger under it keeps it closed once the arena is cleared.
/// </summary>
public class ArenaGate : MonoBehaviour
{
	public bool mStayClosed = false;
}
