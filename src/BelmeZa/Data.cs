using System;
using System.Collections.Generic;
using System.Collections;
using ObreVik;
using UnityEngine;


namespace BelmeZa
{
	public static class Data
	{
		public static Func<RData, UnityEngine.Object> GetObjectInEditor;
		
		static IDataLoader s_DataLoader = null;
		static IDataLoader s_TempLoader = null;
		
		public static void RegisterDataLoader(IDataLoader a_DataLoaderInstance)
		{
			// Only the first registration counts. A second loader is ignored until the first is
			// unregistered.
			if(s_DataLoader == null)
			{
				s_DataLoader = a_DataLoaderInstance;
			}
			else
			{
				Debug.LogWarning("Data.RegisterDataLoader - A IDataLoader has already been attached to the Data class. Ignoring this new RegisterDataLoader call");
			}
		}
		
		public static void UnRegisterDataLoader(IDataLoader a_DataLoaderInstance)
		{
			// Only the current loader can unregister itself, so a stale instance cannot clear a
			// newer one.
			if(s_DataLoader == a_DataLoaderInstance)
			{
				s_DataLoader = null;
			}
			else
			{
				Debug.LogWarning("Data.UnRegisterDataLoader - You are trying to UnRegister a DataLoader who is not the current DataLoader.");
			}
		}
		
		public static UnityEngine.Object GetResources(RData data)
		{
			if(s_DataLoader == null)
			{
				return GetResources_Default(data);
			}
			
			return s_DataLoader.GetResources(data);
		}

		public static Coroutine LoadResources(RData data)
		{
			if(s_DataLoader == null)
			{
				return LoadResources_Default(data);
			}

			// Only the first request for an RData starts a real load; later requests only add to
			// the count and wait for the Loaded flag.
			if(RDataDictionary.AddToCache(data) == true)
			{
				return s_DataLoader.GetInstance().StartCoroutineAdvanced(LoadResources_Internal(data));
			}
			else
			{
				return s_DataLoader.GetInstance().StartCoroutineAdvanced(WaitForRDataLoading(data));
			}
		}

		static IEnumerator WaitForRDataLoading(RData data)
		{
			// This loop ends only once the first load stores its result. If that load never
			// finishes, waiters keep polling every frame.
			while(!data.IsLoaded)
			{
				yield return null;
			}
		}
		
		/// <summary>
		/// The object is stored in the cache only if the entry still exists. A Dispose that drops
		/// the count to zero before the load finishes removes the entry, and the result is then
		/// thrown away.
		/// </summary>
		static IEnumerator LoadResources_Internal(RData data)
		{
			Coroutine<UnityEngine.Object> lCoroutine = MonoBehaviourExt.StartCoroutine<UnityEngine.Object>(s_DataLoader.GetInstance(),s_DataLoader.LoadResources(data));
			yield return lCoroutine.coroutine;

			switch(RDataDictionary.UpdateCacheInstance(data,lCoroutine.Value))
			{
				case RDataAddError.None :
				{ break; }
				
				case RDataAddError.Added: 
				{ break; }
			}
		}

		public static Coroutine LoadLevel(RData a_Data)
		{
			if(s_DataLoader == null)
			{
				return LoadLevel_Default(a_Data);
			}
			else
			{
				// The coroutine runs on the loader's own MonoBehaviour, so it stops if that object
				// is destroyed.
				return s_DataLoader.GetInstance().StartCoroutineAdvanced(s_DataLoader.LoadLevel(a_Data));
			}
		}
		
		/// <summary>
		/// With no registered loader, a hidden BaseLoader is created on first use and kept for the
		/// rest of the session.
		/// </summary>
		static UnityEngine.Object GetResources_Default(RData data)
		{
			if(s_TempLoader == null)
			{
				CreateDefaultLoader();
			}
			return s_TempLoader.GetResources(data);
		}
		
	    /// <summary>
	    /// This mirrors LoadResources but uses the hidden default loader. It shares the same cache,
	    /// so the counts hold whichever loader was used.
	    /// </summary>
	    public static Coroutine LoadResources_Default(RData data)
	    {		
			if(s_TempLoader == null)
			{				
				CreateDefaultLoader();
			}
			
			if(RDataDictionary.AddToCache(data) == true)
			{
				return s_TempLoader.GetInstance().StartCoroutineAdvanced(LoadResources_Internal_Default(data));
			}
			else
			{
				return s_TempLoader.GetInstance().StartCoroutineAdvanced(WaitForRDataLoading(data));
			}
	    }

		static IEnumerator LoadResources_Internal_Default(RData data)
		{		
			Coroutine<UnityEngine.Object> lCoroutine = MonoBehaviourExt.StartCoroutine<UnityEngine.Object>(s_TempLoader.GetInstance(),s_TempLoader.LoadResources(data));
			yield return lCoroutine.coroutine;

			switch(RDataDictionary.UpdateCacheInstance(data,lCoroutine.Value))
			{
				case RDataAddError.None :
				{ break; }
				
				case RDataAddError.Added: 
				{ break; }
			}
		}
		
		private static void CreateDefaultLoader()
		{
			GameObject rDataLoader = new GameObject("BaseLoader");
			// DontDestroyOnLoad together with HideAndDontSave keeps the loader alive across level
			// loads and keeps it out of the hierarchy and out of saved scenes.
			GameObject.DontDestroyOnLoad(rDataLoader);
			rDataLoader.hideFlags = HideFlags.HideAndDontSave;
			s_TempLoader = rDataLoader.AddComponent<BaseLoader>();
		}

		static Coroutine LoadLevel_Default(RData data)
		{
			if(s_TempLoader == null)
			{
				CreateDefaultLoader();
			}
			return s_TempLoader.GetInstance().StartCoroutineAdvanced(s_TempLoader.LoadLevel(data));
		}
#region OBSOLETE
		// Return the object "Name" in the Path "a_Path" with the type "Type" from the Resources
		[Obsolete("Use RData.target instead")]
		public static UnityEngine.Object Load(string a_Name, string a_Path, System.Type a_Type)
		{
			RData rData = new RData(a_Path,a_Name,a_Type);
			return rData.target;
		}
		
		[Obsolete("Use RData.target instead")]
		public static UnityEngine.Object Load(RData a_Data)
		{
			return a_Data.target;
		}
		
		// Load the object "Name" in the Path "a_Path" with the type "Type" from the AssetBundle asynchronously if no cache is found.
		// a_OnLoaded will be called if the Object was Succesfully loaded.
		// This object will be loaded even if a Tag-System is deactivated
		// a_LoadID is an ID that you can use in the calback to know what object you are loading.
		[Obsolete("Use RData.Load(), RData.target and RData.Dispose() functions instead.")]
		public static void LoadAsync(string a_Name,string a_Path,Type a_Type,Action<String,UnityEngine.Object> a_OnLoaded,string a_LoadID)
		{
			RData lData = new RData(a_Path,a_Name,a_Type);
			Debug.LogWarning("[Data.LoadAsync] This call is not asyncronous anymore. Please, Use RData.Load(), RData.target and RData.Dispose() instead.");
			if(a_OnLoaded != null)
			{
				a_OnLoaded(a_LoadID,lData.target);
			}
		}
		
		// Load the object "Name" in the Path "a_Path" with the type "Type" from the AssetBundle asynchronously if no cache is found.
		// a_OnLoaded will be called if the Object was Succesfully loaded.
		// This object will be loaded even if a Tag-System is deactivated
		// a_LoadID is an ID that you can use in the calback to know what object you are loading.			
		[Obsolete("Use RData.Load(), RData.target and RData.Dispose() functions instead.")]
		public static void LoadAsync(RData a_Data,Action<String,UnityEngine.Object> a_OnLoaded,string a_LoadID)
		{
			Debug.LogWarning("[Data.LoadAsync] This call is not asyncronous anymore. Please, Use RData.Load(), RData.target and RData.Dispose() instead.");
			if(a_OnLoaded != null)
			{
				a_OnLoaded(a_LoadID,a_Data.target);
			}
		}

		
		[Obsolete("Use Data.LoadLevel(RData) function and yield the result instead.")]
		public static void LoadLevelAsync(RData a_Data,Action<string> a_OnLoaded,string a_LoadID)
		{
			// The level load is only started here; the callback below runs at once, not when the
			// load completes.
			LoadLevel(a_Data);
			
			Debug.LogWarning("[Data.LoadLevelAsync] the callback may be called before the level was loaded");
			if(a_OnLoaded != null)
			{
				a_OnLoaded(a_LoadID);
			}
		}
#endregion
	}
}
