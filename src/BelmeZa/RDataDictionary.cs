/*
 * Holds two lookups built from a config asset: GUID to RDataValue and the reverse. It also keeps a
 * reference-counted cache of loaded objects per RData. A load request calls AddToCache, which
 * creates an entry with count 1 and returns true on first use or increments the count and returns
 * false otherwise. UpdateCacheInstance then stores the loaded object and marks it loaded, and
 * DisposeCache releases one reference. Lookups for unknown keys return empty defaults rather than
 * null.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using ObreVik;


namespace BelmeZa
{
	/// <summary>
	/// None means different things per caller: a successful dispose, a missing cache entry on
	/// update, or a value that is already mapped in AddValue.
	/// </summary>
	public enum RDataAddError
	{
		None,
		Added,
		Modified,
		UnknowError
	}
	
	public class RDataDictionary
	{
		/// <summary>
		/// An entry is created by the first request, so its count starts at 1 and Loaded stays
		/// false until Update runs.
		/// </summary>
		public class InstanceCount
		{
			private UnityEngine.Object mInstance = null;
			public UnityEngine.Object Instance
			{
				get
				{
					return mInstance;
				}
				internal set
				{
					mInstance = value;
				}
			}
			
			private int mCount = 1;
			public int Count
			{
				get
				{
					return mCount;
				}
				internal set
				{
					mCount = value;
				}
			}
			
			private bool mLoaded = false;
			public bool Loaded
			{
				get
				{
					return mLoaded;
				}
				set
				{
					mLoaded = value;
				}
			}
			
			public InstanceCount()
			{
			}
			
			/// <summary>
			/// Loaded becomes true even when aInstance is null, so a load that produced nothing
			/// still reads as loaded.
			/// </summary>
			public void Update(UnityEngine.Object aInstance)
			{
				this.mInstance = aInstance;
				this.mLoaded = true;
			}
		}

		public const string DICTIONARY_PATH = "Configs/RData";

		static LogWrapper mLogger = null;

		internal static Dictionary<string, RDataValue> m_RDataDictionary;
		internal static Dictionary<RDataValue, string> m_ReversedDictionary;

		static Dictionary<RData,InstanceCount> m_RDataInstances = new Dictionary<RData, InstanceCount>();
		static ObreVik.ReadOnlyDictionary<RData, InstanceCount> m_ReadOnlyRDataInstances = null;

		public static bool m_DictionaryValid { private set; get; }

		public static bool m_DictionaryLoaded { private set; get; }

		public static ReadOnlyDictionary<RData, InstanceCount> ReadOnlyRDataInstances
		{
			get
			{
				return m_ReadOnlyRDataInstances;
			}
		}

		
		/// <summary>
		/// Loading runs once, on first use of the class. If the config is missing, both
		/// dictionaries stay null and later lookups throw.
		/// </summary>
		static RDataDictionary()
		{
			if (m_DictionaryLoaded == false){
				LoadDictionary();
				m_DictionaryLoaded = true;
			}
			// The read-only wrapper is built once over the same cache dictionary, which is never
			// replaced.
			m_ReadOnlyRDataInstances = new ObreVik.ReadOnlyDictionary<RData, InstanceCount>(m_RDataInstances);
		}

		
		private static void LoadDictionary()
		{
			// AddValue logs through mLogger, so it depends on this assignment having run.
			mLogger = mLogger ?? Debug.GetLogger();
			
			mLogger.Info ("[RDataDictionary] Init - Log");
			// Load or Create the dictionary first
			RDataConfig lDictionary = Resources.Load(DICTIONARY_PATH) as RDataConfig;
			if(lDictionary != null)
			{
				
				m_RDataDictionary = new Dictionary<string, RDataValue>(lDictionary.m_RDataConfig.Count);
				m_ReversedDictionary = new Dictionary<RDataValue, string>(lDictionary.m_RDataConfig.Count);

				for(int i = 0; i < lDictionary.m_RDataConfig.Count; ++i)
				{
					if(string.IsNullOrEmpty(lDictionary.m_RDataConfig[i].m_RDataGUID))
					{
						mLogger.Error("[RData] An entry value in the RData.asset is null ! : " + lDictionary.m_RDataConfig[i].m_Value.ToString());
						continue;
					}
					
					// A GUID or value already seen skips the entry, which keeps the two maps
					// one-to-one.
					if(!m_RDataDictionary.ContainsKey(lDictionary.m_RDataConfig[i].m_RDataGUID) && !m_ReversedDictionary.ContainsKey(lDictionary.m_RDataConfig[i].m_Value))
					{
						m_RDataDictionary.Add(lDictionary.m_RDataConfig[i].m_RDataGUID,lDictionary.m_RDataConfig[i].m_Value);
						m_ReversedDictionary.Add(lDictionary.m_RDataConfig[i].m_Value,lDictionary.m_RDataConfig[i].m_RDataGUID);
					}
				}
			}
			else
			{
				mLogger.Error("[RData] Unable to load the RData Dictionary, RData in playmode will fail.");
			}
		}
				
		internal static RDataValue GetRDataValue(string guid)
		{
			// A missing or unknown GUID gives a new empty RDataValue, never null, so callers need
			// no null check.
			if(string.IsNullOrEmpty(guid)) return new RDataValue();
			RDataValue lResult = null;
			if(m_RDataDictionary.TryGetValue(guid,out lResult) == false)
			{
				lResult = new RDataValue();
			}
			return lResult;
		}

		internal static string FindGUID(RDataValue aValue)
		{
			// A null or unmapped value gives an empty string instead of throwing.
			if(aValue == null) return string.Empty;
			string guid = string.Empty;
			if(m_ReversedDictionary.TryGetValue(aValue,out guid) == false)
			{
				guid = string.Empty;
			}
			return guid;
		}

		internal static UnityEngine.Object GetRDataInstance(RData data)
		{
			// Null comes back both when there is no entry and when the entry exists but its load
			// has not finished.
			if(m_RDataInstances.ContainsKey(data))
			{
				return m_RDataInstances[data].Instance;
			}
			return null;
		}

		internal static bool IsCacheLoaded(RData data)
		{
			if(m_RDataInstances.ContainsKey(data))
			{
				return m_RDataInstances[data].Loaded;
			}
			return false;
		}

		internal static RDataAddError DisposeCache(RData data)
		{
			if(m_RDataInstances.ContainsKey(data))
			{
				// Every AddToCache needs a matching Dispose. At zero the entry is removed, and the
				// next load starts fresh.
				if(--m_RDataInstances[data].Count <= 0)
				{
					m_RDataInstances[data].Instance = null;
					m_RDataInstances.Remove(data);
				}
				return RDataAddError.None;
			}
			
			// Disposing an RData with no entry changes nothing and reports UnknowError.
			return RDataAddError.UnknowError;
		}
		
		internal static bool AddToCache(RData data)
		{
			if(m_RDataInstances.ContainsKey(data))
			{
				// For example, a second request raises the count from 1 to 2 and returns false, so
				// the caller waits instead of loading again.
				m_RDataInstances[data].Count += 1;
				return false;
			}
			else
			{
				m_RDataInstances.Add(data,new InstanceCount());
				return true;
			}
		}
		
		internal static RDataAddError UpdateCacheInstance(RData data,UnityEngine.Object aInstance)
		{
			
			// If the entry was disposed during the load, this returns None and the object is not
			// stored.
			if(m_RDataInstances.ContainsKey(data))
			{
				m_RDataInstances[data].Update(aInstance);
				return RDataAddError.Added;
			}
			
			return RDataAddError.None;
		}

		public static RDataAddError AddValue(string guid, RDataValue value)
		{
			bool isModified = false;
			if(string.IsNullOrEmpty(guid))
			{
				mLogger.Error("You are trying to add a null GUID to the Dictionary, this is not allowed : " + value.ToString());
				return RDataAddError.UnknowError;
			}

			// A value already mapped to a non-empty GUID is left unchanged and reports None.
			if(m_ReversedDictionary.ContainsKey(value))
			{
				if(!string.IsNullOrEmpty(m_ReversedDictionary[value]))
				{
					return RDataAddError.None;
				}
				// A value that was mapped to an empty GUID is replaced and reported as Modified.
				isModified = true;
				m_ReversedDictionary.Remove(value);
			}
			
			if(m_RDataDictionary.ContainsKey(guid))
			{
				// On a GUID clash a new key is made from the name plus the value's hash. That key
				// is not checked again, so Add can still throw.
				guid = value.name + value.GetHashCode();
			}

			// Both adds throw if the key already exists, leaving the maps out of step if only the
			// second one fails.
			m_RDataDictionary.Add(guid,value);
			m_ReversedDictionary.Add(value,guid);
			return isModified ? RDataAddError.Modified : RDataAddError.Added;
		}


	}

}
