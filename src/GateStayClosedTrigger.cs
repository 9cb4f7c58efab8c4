/*
 * Registers its object with EnemyManager as a gate for its lifetime. The first time a
 * Player-tagged collider enters while no enemies remain, it marks the parent ArenaGate to stay
 * closed, broadcasts KILL_COMPASS and removes itself.
 */
using UnityEngine;
using BelmeZa;

public class GateStayClosedTrigger : MonoBehaviour 
{
	private ArenaGate mParentGate;
	// Use this for initialization
	void Start () 
	{
		EnemyManager.RegisterGate(gameObject);
		mParentGate = gameObject.GetComponentInParent<ArenaGate>();
	}

	void OnTriggerEnter(Collider other){
		if(other.tag == "Player" && EnemyManager.EnemyCount()== 0)
		{
			mParentGate.mStayClosed = true;
			Messenger.Broadcast(EventConstants.KILL_COMPASS);
			// Removing the component fires OnDestroy, which unregisters the gate, and stops any
			// further triggers.
			Destroy(GetComponent<GateStayClosedTrigger>());
		}
	}

	void OnDestroy(){
		EnemyManager.UnRegisterGate(gameObject);
	}
}
