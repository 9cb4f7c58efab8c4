using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using BelmeZa;

namespace BelmeZa
{
	[AllalorManager]
	public class PoolManager : UnityBehaviour
	{
		// Singleton
		public static PoolManager Instance { get { return m_Instance; } }

		/// <summary>
		/// Awake this instance.
		/// </summary>
		protected void Awake( )
		{
			// The first instance wins; later ones do not replace it.
			if( m_Instance == null ) m_Instance = this;
		}
		
		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		protected override void OnDestroy( )
		{
			base.OnDestroy();

			// Clears and drops the dictionary; any later call on this component throws.
			m_ObjectsPool.Clear();
			m_ObjectsPool = null;
		}

		/// <summary>
		/// Prefab that are put into pool.
		/// </summary>
		/// <param name="a_DataInfo">Data info.</param>
		public void AddPrefabToPool( RData a_DataInfo )
		{
			AddPrefabToPool( a_DataInfo, null, m_DefaultBufferAmount );
		}

		public void AddPrefabToPool( RData a_DataInfo, Action<string> a_CallbackOnLoadCompleted )
		{
			AddPrefabToPool( a_DataInfo, a_CallbackOnLoadCompleted, m_DefaultBufferAmount );
		}

		public void AddPrefabToPool( RData a_DataInfo, Action<string> a_CallbackOnLoadCompleted, int a_AmountBuffer )
		{
			if( m_ObjectsPool.ContainsKey(a_DataInfo.name) == true )
			{
				m_ObjectsPool[a_DataInfo.name].m_QtyRequestOnObject++;

				if( a_CallbackOnLoadCompleted != null )
				{
					// Prefab already loaded: notify at once; otherwise queue the callback for
					// LoadData to fire when loading ends.
					if( m_ObjectsPool[a_DataInfo.name].m_Prefab != null )
					{
						a_CallbackOnLoadCompleted.Invoke(a_DataInfo.name);
					}
					else
					{
						m_ObjectsPool[a_DataInfo.name].m_OnLoadComplete += a_CallbackOnLoadCompleted;
					}
				}
			}
			else
			{
				// New entries start with a request count of 1; the buffer size is only read once
				// the prefab has loaded.
				PoolManager.ObjectPool _ObjectPoolTmp = new ObjectPool(a_AmountBuffer, a_CallbackOnLoadCompleted);
				m_ObjectsPool.Add(a_DataInfo.name, _ObjectPoolTmp);

				this.StartCoroutineAdvanced(LoadData(a_DataInfo));
			}
		}

		/// <summary>
		/// Destroy the prefab in pool.
		/// </summary>
		/// <param name="a_Name">Name.</param>
		public void RemovePrefabFromPool( string a_Name )
		{
			RemovePrefabFromPool(a_Name, true);
		}

		public void RemovePrefabFromPool( string a_Name, bool a_IncludedUsedObject )
		{
			if( m_ObjectsPool.ContainsKey(a_Name) == true )
			{
				// Each AddPrefabToPool for a name bumps the count; the pool is destroyed only when
				// the last requester removes it. Example: added twice, removed once gives 1, so it
				// stays.
				if( --m_ObjectsPool[a_Name].m_QtyRequestOnObject <= 0 )
				{
					// With a_IncludedUsedObject false, handed-out copies survive, but the entry is
					// removed from the dictionary, so returning them later only logs an error.
					DestroyObjectPool(m_ObjectsPool[a_Name], a_IncludedUsedObject);
					m_ObjectsPool.Remove(a_Name);
				}
			}
		}

		/// <summary>
		/// Clears all pool.
		/// </summary>
		public void ClearPool( )
		{
			// Iterating backwards by index lets entries be removed from the dictionary during the
			// loop.
			for( int _i = m_ObjectsPool.Count-1; _i >= 0; _i-- )
			{
				KeyValuePair<string, PoolManager.ObjectPool> _PoolTmp = m_ObjectsPool.ElementAt(_i);
				DestroyObjectPool(_PoolTmp.Value, true);
				m_ObjectsPool.Remove(_PoolTmp.Key);
			}
		}

		/// <summary>
		/// Pools the object.
		/// </summary>
		/// <param name="a_Object">A object.</param>
		public void PoolObject( GameObject a_Object )
		{
			PoolObject( a_Object, false );
		}

		public void PoolObject( GameObject a_Object, bool a_Activate )
		{
			IPoolObject _iPool = DesactivatePoolObject(a_Object, a_Activate);
			if( _iPool != null  )
			{
				_iPool.OnPool();
			}
		}

		/// <summary>
		/// Gets the object for type.
		/// </summary>
		/// <returns>The object for type.</returns>
		/// <param name="a_Name">A name.</param>
		public GameObject GetObjectForType( string a_Name )
		{
			return GetObjectForType(a_Name, false);
		}

		public GameObject GetObjectForType( string a_Name, Transform a_Transform )
		{
			return GetObjectForType(a_Name, a_Transform, true, false);
		}

		public GameObject GetObjectForType( string a_Name, bool a_OnlyPool )
		{
			return GetBaseObjectForType(a_Name, Vector3.zero, Vector3.zero, Quaternion.identity, null, true, a_OnlyPool);
		}

		public GameObject GetObjectForType( string a_Name, bool a_Activate, bool a_OnlyPool )
		{
			return GetBaseObjectForType(a_Name, Vector3.zero, Vector3.zero, Quaternion.identity, null, a_Activate, a_OnlyPool);
		}

		public GameObject GetObjectForType( string a_Name, Vector3 a_Position, Quaternion a_Rotation )
		{
			return GetBaseObjectForType(a_Name, a_Position, Vector3.zero, a_Rotation, null, true, false);
		}

		public GameObject GetObjectForType( string a_Name, Vector3 a_Position, Quaternion a_Rotation, bool a_OnlyPool )
		{
			return GetBaseObjectForType(a_Name, a_Position, Vector3.zero, a_Rotation, null, true, a_OnlyPool);
		}

		public GameObject GetObjectForType( string a_Name, Vector3 a_Position, Vector3 a_Scale, Quaternion a_Rotation )
		{
			return GetBaseObjectForType(a_Name, a_Position, a_Scale, a_Rotation, null, true, false);
		}

		public GameObject GetObjectForType( string a_Name, Vector3 a_Position, Vector3 a_Scale, Quaternion a_Rotation, bool a_OnlyPool )
		{
			return GetBaseObjectForType(a_Name, a_Position, a_Scale, a_Rotation, null, true, a_OnlyPool);
		}

		public GameObject GetObjectForType( string a_Name, Vector3 a_Position, Vector3 a_Scale, Quaternion a_Rotation, bool a_Activate, bool a_OnlyPool )
		{
			return GetBaseObjectForType(a_Name, a_Position, a_Scale, a_Rotation, null, a_Activate, a_OnlyPool);
		}

		public GameObject GetObjectForType( string a_Name, Vector3 a_Position, Quaternion a_Rotation, bool a_Activate, bool a_OnlyPool )
		{
			return GetBaseObjectForType(a_Name, a_Position, Vector3.zero, a_Rotation, null, a_Activate, a_OnlyPool);
		}

		public GameObject GetObjectForType( string a_Name, Transform a_Transform, bool a_Activate, bool a_OnlyPool )
		{
			return GetBaseObjectForType(a_Name, Vector3.zero, Vector3.one, Quaternion.identity, a_Transform, a_Activate, a_OnlyPool);
		}
		
		public GameObject GetObjectForType( string a_Name, Vector3 a_Position, Quaternion a_Rotation, Transform a_Transform, bool a_Activate, bool a_OnlyPool )
		{
			return GetBaseObjectForType(a_Name, a_Position, Vector3.zero, a_Rotation, a_Transform, a_Activate, a_OnlyPool);
		}

		public GameObject GetObjectForType( string a_Name, Vector3 a_Position, Vector3 a_Scale, Quaternion a_Rotation, Transform a_Transform, bool a_Activate, bool a_OnlyPool )
		{
			return GetBaseObjectForType(a_Name, a_Position, a_Scale, a_Rotation, a_Transform, a_Activate, a_OnlyPool);
		}

		/// <summary>
		/// Gets use pool object.
		/// </summary>
		/// <returns>The use pool object.</returns>
		/// <param name="a_Name">A name.</param>
		public GameObject[] GetUsePoolObject( string a_Name )
		{
			return m_ObjectsPool.ContainsKey(a_Name) == true ? m_ObjectsPool[a_Name].m_UsedPooledObjects.ToArray() : null;
		}

		/// <summary>
		/// Gets the count of use pool object.
		/// </summary>
		/// <returns>The use pool object count.</returns>
		/// <param name="a_Name">A name.</param>
		public int GetUsePoolObjectCount( string a_Name )
		{
			return m_ObjectsPool.ContainsKey(a_Name) == true ? m_ObjectsPool[a_Name].m_UsedPooledObjects.Count : -1;
		}

		/// <summary>
		/// Gets the free pool object count.
		/// </summary>
		/// <returns>The free pool object count.</returns>
		/// <param name="a_Name">A name.</param>
		public int GetFreePoolObjectCount( string a_Name )
		{
			return m_ObjectsPool.ContainsKey(a_Name) == true ? m_ObjectsPool[a_Name].m_FreePooledObjects.Count : -1;
		}

		/// <summary>
		/// Gets the base object for type.
		/// </summary>
		/// <returns>The base object for type.</returns>
		/// <param name="a_Name">A name.</param>
		/// <param name="a_Position">A position.</param>
		/// <param name="a_Scale">A scale.</param>
		/// <param name="a_Rotation">A rotation.</param>
		/// <param name="a_Transform">A transform.</param>
		/// <param name="a_Activate">A activate.</param>
		/// <param name="a_OnlyPool">A only pool.</param>
		private GameObject GetBaseObjectForType( string a_Name, Vector3 a_Position, Vector3 a_Scale, Quaternion a_Rotation, Transform a_Transform, bool a_Activate, bool a_OnlyPool )
		{
			if( m_ObjectsPool.ContainsKey(a_Name) == true )
			{
				GameObject _GoTmp = null;

				// If we have prefab inactive !
				if( m_ObjectsPool[a_Name].m_FreePooledObjects.Count > 0 )
				{
					// A free copy exists: reuse the first one; ActivatePoolObject moves it from
					// the free list to the used list.
					_GoTmp = m_ObjectsPool[a_Name].m_FreePooledObjects[0];
				}
				else
				{
					if( a_OnlyPool == false )
					{
						// Grows the pool by one copy. If the prefab has not finished loading,
						// m_Prefab is still null and Instantiate fails.
						_GoTmp = AddPrefabLoadedToPool(a_Name, m_ObjectsPool[a_Name].m_Prefab);
					}
					else
					{
						// Only-pool mode with no free copy recycles the oldest handed-out copy
						// instead of instantiating, so the pool never grows; a caller still
						// holding that object will see it moved. Throws if no copy has been handed
						// out yet either.
						_GoTmp = m_ObjectsPool[a_Name].m_UsedPooledObjects[0];
						m_ObjectsPool[a_Name].m_UsedPooledObjects.Remove(_GoTmp);
					}
				}

				ActivatePoolObject(_GoTmp, a_Position, a_Scale, a_Rotation, a_Transform, a_Activate);
				return _GoTmp;
			}
			else
			{
				Debug.LogError("the Object : " + a_Name + " doesn't exist!");
				return null;
			}
		}

		#region Private methods

		/// <summary>
		/// Loads the prefab.
		/// </summary>
		/// <returns>The data.</returns>
		IEnumerator LoadData( RData data )
		{
			// load data on editor or mobile thanks to RData
			if( RData.IsNullOrEmpty(data) == true )
			{
				Debug.LogError("[PoolManager] - LoadData : the RData provided to the pool is empty : " + data);
			}
			else
			{
				yield return data.Load();

				// if load is completed !
				if( m_ObjectsPool.ContainsKey(data.name) == true && data.target != null) 
				{
					// init pool with prefab
					m_ObjectsPool[data.name].m_Prefab = data.target as GameObject;

					// Buffering data !
					for( int i = 0; i < m_ObjectsPool[data.name].m_AmountToBuffer; i++ )
					{
						// Copies are named after the pool key, not the prefab, because every later
						// lookup uses GameObject.name as the key.
						AddPrefabLoadedToPool(data.name, data.target as GameObject);
					}
				}

				// unload resources !
				data.Dispose();
			}

			// Runs on every path, including an empty RData, so waiting callers are always told
			// once the coroutine ends, unless the pool entry was removed while loading.
			if( m_ObjectsPool.ContainsKey(data.name) == true && m_ObjectsPool[data.name].m_OnLoadComplete != null )
			{
				m_ObjectsPool[data.name].m_OnLoadComplete.Invoke(data.name);
			}
		}

		/// <summary>
		/// Adds the prefab loaded to pool.
		/// </summary>
		/// <param name="a_Name">A name.</param>
		/// <param name="a_Object">A object.</param>
		private GameObject AddPrefabLoadedToPool( string a_Name, GameObject a_Object )
		{
			return AddPrefabLoadedToPool(a_Name, a_Object, false);
		}

#endregion

		/// <summary>
		/// Activates the pool object.
		/// </summary>
		/// <param name="a_Object">A object.</param>
		/// <param name="a_Position">A position.</param>
		/// <param name="a_Scale">A scale.</param>
		/// <param name="a_Rotation">A rotation.</param>
		/// <param name="a_Transform">A transform.</param>
		/// <param name="a_Activate">A activate.</param>
		private void ActivatePoolObject( GameObject a_Object, Vector3 a_Position, Vector3 a_Scale, Quaternion a_Rotation, Transform a_Transform, bool a_Activate )
		{
			if( m_ObjectsPool.ContainsKey(a_Object.name) == true )
			{
				// activate object
				a_Object.transform.parent = a_Transform;

				if( a_Activate == true )
				{
					a_Object.SetActive(true);
				}

				// Without a parent the position and rotation are world values; with one they are
				// local to it.
				if( a_Transform == null )
				{
					a_Object.transform.position = a_Position;
					a_Object.transform.rotation = a_Rotation;
				}
				else
				{
					a_Object.transform.localPosition = a_Position;
					a_Object.transform.localRotation = a_Rotation;
				}

				// Zero scale means "keep current scale", so overloads without a scale pass
				// Vector3.zero.
				if( a_Scale != Vector3.zero )
				{
					a_Object.transform.localScale = a_Scale;
				}

				// Adding to the used list and removing from the free list keeps each copy in
				// exactly one list.
				m_ObjectsPool[a_Object.name].m_UsedPooledObjects.Add(a_Object);
				if( m_ObjectsPool[a_Object.name].m_FreePooledObjects.Contains(a_Object) == true )
				{
					m_ObjectsPool[a_Object.name].m_FreePooledObjects.Remove(a_Object);
				}

				IPoolObject _iCurrentPoolObject = (IPoolObject)a_Object.GetComponent(typeof(IPoolObject));
				if( _iCurrentPoolObject != null )
				{
					_iCurrentPoolObject.OnUnpool();
				}
			}
			else
			{
				Debug.LogError("the Object : " + a_Object.name + " doesn't exist!");
			}
		}

		/// <summary>
		/// Adds the prefab loaded to pool.
		/// </summary>
		/// <param name="a_Name">A name.</param>
		/// <param name="a_Object">A object.</param>
		/// <param name="a_Activate">A activate.</param>
		private GameObject AddPrefabLoadedToPool( string a_Name, GameObject a_Object, bool a_Activate )
		{
			// instance of prefab
			GameObject _GoTmp = Instantiate(a_Object) as GameObject;
			_GoTmp.name = a_Name;
			
			// desactivate it !
			DesactivatePoolObject(_GoTmp, a_Activate);
			return _GoTmp;
		}

		/// <summary>
		/// Desactivates the pool object.
		/// </summary>
		/// <returns>The pool object.</returns>
		/// <param name="a_Object">A object.</param>
		private IPoolObject DesactivatePoolObject( GameObject a_Object, bool a_Activate )
		{
			// get reference for pool object
			IPoolObject _iPool = (IPoolObject)a_Object.GetComponent(typeof(IPoolObject));
			
			// Objects whose name is not a pool key are logged and left untouched, though their
			// IPoolObject is still returned and notified.
			if( m_ObjectsPool.ContainsKey(a_Object.name) == true )
			{
				// desactivate object
				if( a_Activate == false )
				{
					a_Object.SetActive(false);
				}
				// Returned copies are parked under the manager, moved far away so an object left
				// active stays out of view.
				a_Object.transform.parent = transform;
				a_Object.transform.localPosition = m_OffScreen;
				
				// add reference of object in pool 
				m_ObjectsPool[a_Object.name].m_FreePooledObjects.Add(a_Object);
				if( m_ObjectsPool[a_Object.name].m_UsedPooledObjects.Contains(a_Object) == true )
				{
					m_ObjectsPool[a_Object.name].m_UsedPooledObjects.Remove(a_Object);
				}
			}
			else
			{
				Debug.LogError("the Object : " + a_Object.name + " doesn't exist!");
			}

			return _iPool;
		}

		/// <summary>
		/// Destroies the object pool.
		/// </summary>
		/// <param name="a_ObjectPool">A object pool.</param>
		private void DestroyObjectPool( PoolManager.ObjectPool a_ObjectPool, bool a_IncludedUsedObject )
		{
			// clean pool free
			foreach( var _Go in a_ObjectPool.m_FreePooledObjects )
			{
				Destroy(_Go);
			}
			a_ObjectPool.m_FreePooledObjects.Clear();
			// Lists are nulled after clearing, so the pool entry must not be used again
			// afterwards.
			a_ObjectPool.m_FreePooledObjects = null;
			
			// clean pool used
			if( a_IncludedUsedObject == true )
			{
				foreach( var _Go in a_ObjectPool.m_UsedPooledObjects )
				{
					Destroy(_Go);
				}
				// Used copies are destroyed only when asked; otherwise their list is kept.
				a_ObjectPool.m_UsedPooledObjects.Clear();
				a_ObjectPool.m_UsedPooledObjects = null;
			}
		}

		#region Private members

		/// <summary>
		/// Local position of parked copies under the manager.
		/// </summary>
		private readonly Vector3 			m_OffScreen = new Vector3(-1000f, -1000f, -1000f);
		private Dictionary<string, PoolManager.ObjectPool> 		m_ObjectsPool = new Dictionary<string, PoolManager.ObjectPool>();

		/// <summary>
		/// Buffer size for overloads without an explicit amount.
		/// </summary>
		public int m_DefaultBufferAmount = 5;

		private static PoolManager m_Instance = null;

		#endregion

		#region Internal class ObjectPool

		/// <summary>
		/// Object pool.
		/// </summary>
		public class ObjectPool
		{
			public GameObject m_Prefab = null;
			public List<GameObject> m_FreePooledObjects = new List<GameObject>();
			public List<GameObject> m_UsedPooledObjects = new List<GameObject>();
			public int m_AmountToBuffer = 0;
			/// <summary>
			/// Number of outstanding AddPrefabToPool requests; reaching zero in
			/// RemovePrefabFromPool destroys the pool.
			/// </summary>
			public int m_QtyRequestOnObject = 0;
			public Action<string> m_OnLoadComplete = null;

			// default constructor
			public ObjectPool()
			{
				m_Prefab			= null;
				m_FreePooledObjects = new List<GameObject>();
				m_UsedPooledObjects = new List<GameObject>();
				m_AmountToBuffer	= 0;
				m_QtyRequestOnObject = 1;
				m_OnLoadComplete = null;
			}

			// constructor
			public ObjectPool( int a_AmountToBuffer, Action<string> a_OnLoadComplete )
			{
				m_Prefab			= null;
				m_FreePooledObjects = new List<GameObject>();
				m_UsedPooledObjects = new List<GameObject>();
				m_AmountToBuffer	= a_AmountToBuffer;
				m_QtyRequestOnObject = 1;
				m_OnLoadComplete = a_OnLoadComplete;
			}
			
			// copy constructor
			public ObjectPool( PoolManager.ObjectPool a_ObjectPool )
			{
				m_Prefab = a_ObjectPool.m_Prefab;
				// The lists are shared with the source pool, not copied, so changes show up in
				// both.
				m_FreePooledObjects = a_ObjectPool.m_FreePooledObjects;
				m_UsedPooledObjects = a_ObjectPool.m_UsedPooledObjects;
				m_AmountToBuffer = a_ObjectPool.m_AmountToBuffer;
				m_QtyRequestOnObject = a_ObjectPool.m_QtyRequestOnObject;
				m_OnLoadComplete = a_ObjectPool.m_OnLoadComplete;
			}
		};

#endregion
	}

	/// <summary>
	/// I pool object.
	/// </summary>
	public interface IPoolObject
	{
		/// <summary>
		/// Called after an object is returned to the free list.
		/// </summary>
		void OnPool();
		/// <summary>
		/// Called after an object is taken out of the pool and placed.
		/// </summary>
		void OnUnpool();
	}
}
