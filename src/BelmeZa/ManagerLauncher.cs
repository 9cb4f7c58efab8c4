/*
 * Loads a configured list of manager prefabs, then instantiates each under this object, which
 * persists across scene loads. Init starts a coroutine that runs every entry's Load at once, waits
 * for all through MultiRoutine, instantiates then disposes each entry, and finally sets IsInit and
 * raises OnManagersLaunched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BelmeZa
{
	public class ManagerLauncher : MonoSingleton<ManagerLauncher>
	{
		public bool IsInit { get { return m_IsInit; } }
		bool m_IsInit = false;
		
		///-----------------------------------------------------------------------------------
		public static event Action OnManagersLaunched = null;

		public List<RData> m_ManagerList;

		///-----------------------------------------------------------------------------------
		protected override void Init()
		{
			DontDestroyOnLoad( gameObject );
			
			StartCoroutine( "LoadRequiredManager" );
		}

		protected override void OnDestroy()
		{
			// Destroying the object mid-load halts the loading routine, leaving IsInit false and
			// the event unraised.
			StopAllCoroutines();
			
			base.OnDestroy();
		}

		///-----------------------------------------------------------------------------------
		IEnumerator LoadRequiredManager()
		{
			var routineList = new List<Coroutine>();
			// A null or empty list skips loading but still sets the flag and raises the event.
			if ( m_ManagerList != null && m_ManagerList.Count > 0 ) {
				foreach ( var rData in m_ManagerList )
					routineList.Add( rData.Load() );
				yield return MultiRoutine.StartCoroutines( this, routineList.ToArray() );
				
				// instantiate all manager
				foreach ( var rData in m_ManagerList ) {
					InstantiateManager( rData.target );
					rData.Dispose();
				}
			}
			
			// set init flag
			m_IsInit = true;
			if( OnManagersLaunched != null )
				OnManagersLaunched();
		}

		/// Same as Instantiate, but get the manager class type obey by the ManagerPrefab
		void InstantiateManager( UnityEngine.Object aManagerPrefab )
		{
			GameObject goManager = Instantiate( aManagerPrefab ) as GameObject;
			goManager.transform.parent = transform;
		}
	}
}
