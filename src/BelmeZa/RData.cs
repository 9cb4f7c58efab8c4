/*
 * RData names a Unity asset by a GUID that RDataDictionary maps to an RDataValue holding path,
 * name and type. Unity's serializer keeps the GUID and the async flag but not the value, which is
 * looked up lazily and cached; the binary form stores both. target first asks the dictionary for a
 * cached instance, then falls back to the editor hook outside play mode or to Data.GetResources.
 * Equality and hashing go by GUID alone, so two RData built differently but resolving to the same
 * GUID are equal.
 */
using System;
using System.IO;
using OptimizedSerialization;
using ObreVik;
using UnityEngine;


namespace BelmeZa
{
	[Serializable]
	// Take in a cached "path" and a "name" return the corresponding Unique ID for research in the database
	public class RData : IOptzSerializable, IEquatable<RData>
	{
		[SerializeField]
		private string RDataGUID;
		
		private RDataValue __m_Data;
		
		/// <summary>
		/// Re-fetches whenever nothing is cached or the cached value has an empty name, so an RData
		/// deserialized with only its GUID resolves on first use.
		/// </summary>
		private RDataValue m_Data
		{
			get
			{
				if(__m_Data == null || string.IsNullOrEmpty(__m_Data.name))
				{
					__m_Data = RDataDictionary.GetRDataValue(RDataGUID);
				}
				return __m_Data;
			}
		}

		public string path
		{
			get
			{
				return m_Data.path;
			}
		}
		public string name
		{
			get
			{
				return m_Data.name;
			}
		}
		/// <summary>
		/// When no GUID is stored, one is looked up from the cached value and kept; the raw field
		/// is used because m_Data would itself look up by the still-empty GUID.
		/// </summary>
		public string GUID
		{
			get
			{
				if(String.IsNullOrEmpty(RDataGUID))
				{
					RDataGUID = RDataDictionary.FindGUID(__m_Data);
				}
				return RDataGUID;
			}
		}

		public System.Type type
		{
			get
			{
				// Resolved once from the assembly-qualified name and cached; if GetType returns
				// null, the lookup repeats on the next call.
				if(m_CalculatedType == null)
				{
					m_CalculatedType = System.Type.GetType(m_Data.type);
				}
				return m_CalculatedType;
			}
		}
		/// <summary>
		/// Read only by target, which warns when this flag is set but no cached instance exists.
		/// </summary>
		public bool m_ShouldBeLoadedAsync = false;

		private Type m_CalculatedType = null;

		public bool IsLoaded
		{
			get
			{
				return RDataDictionary.IsCacheLoaded(this);
			}
		}

		public UnityEngine.Object target
		{
			get
			{
				// An empty GUID only logs a warning; the lookup still goes on.
				if(String.IsNullOrEmpty(this.GUID))
				{
					Debug.LogWarning("[RData] - " + ToString() +" - the GUID of the requested target is null, test your RData with RData.IsNullOrEmpty before invoking .target or verify your RData values");
				}
				// Order: cached instance, then outside play mode the editor hook (or null without
				// one), then in play mode Data.GetResources, which returns the object directly.
				UnityEngine.Object lResult = RDataDictionary.GetRDataInstance(this);
				
				if(lResult == null)
				{
					if(m_ShouldBeLoadedAsync == true)
					{
						Debug.LogWarning("[RData] Your target " + ToString() + " is not cached but has flag ShouldBeLoadedAsync activate");
					}
					if(Application.isPlaying == false)
					{
						if(BelmeZa.Data.GetObjectInEditor != null)
						{
							return BelmeZa.Data.GetObjectInEditor(this);
						}
						else return null;
					}
					return BelmeZa.Data.GetResources(this);

				}
				return lResult;
			}
		}


		public RData()
		{
			this.RDataGUID = String.Empty;
		}

		public RData(string guid)
		{
			this.RDataGUID = guid;
			// Fetching the value now makes path, name and type available without a later lookup.
			__m_Data = RDataDictionary.GetRDataValue(RDataGUID);
		}

		[Obsolete("You should specify the Type of the required object.",true)]
		public RData(string path,string name)
		{
			this.__m_Data = new RDataValue(path,name);
			RDataGUID = RDataDictionary.FindGUID(m_Data);
		}
			
		/// <summary>
		/// The GUID is whatever RDataDictionary.FindGUID returns for this path, name and type.
		/// </summary>
		public RData(string path,string name,System.Type type)
		{
			this.__m_Data = new RDataValue(path,name,type);
			RDataGUID = RDataDictionary.FindGUID(m_Data);
		}
		public RData(string path,string name,string type)
		{
			this.__m_Data = new RDataValue(path,name,type);
			RDataGUID = RDataDictionary.FindGUID(m_Data);
		}
		
		// Load should not be called anymore and will be Deleted soon. 
		// You should use the static Data.LoadResources() function		
		public Coroutine Load()
		{			
			// Without a GUID no load starts and null is returned.
			if(!string.IsNullOrEmpty(GUID))
			{
				return Data.LoadResources(this);
			}
			return null;
		}
		
		/// <summary>This function needs to be called if you loaded this object with Data.LoadResources()
		/// <para></para> To avoid any Memory Issues in Editor, please call RData.Dispose when the object is no more used. Otherwise you might get Warning message. </summary> 		
		public void Dispose()
		{
			RDataDictionary.DisposeCache(this);
		}
		
		[Obsolete("You should specified the type of the object.",true)]
		public static RData FromPath(String a_Path)
		{
			return FromPath(a_Path,typeof(GameObject));
		}
		/// <summary>
		/// Splits on '/' dropping empty parts, so "/Prefabs/UI//Button" gives path "Prefabs/UI" and
		/// name "Button"; with no '/', String.Join over zero tokens gives an empty path. An empty
		/// or all-slash string leaves no tokens, and indexing at -1 throws.
		/// </summary>
		public static RData FromPath(String a_Path,Type a_Type)
		{
			string[] lTokens = a_Path.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
			int lLastElement = lTokens.Length -1;
			string lName = lTokens[lLastElement];
			
			string lPath = String.Join("/",lTokens,0,lLastElement);
			return new RData(lPath,lName,a_Type);
		}
		
		public override string ToString ()
		{
			return string.Format("[RData: path={0}, name={1}, type={2}, guid={3}]",path,name,type,GUID);
		}

		/// <summary>
		/// Any RData goes to the GUID comparison; other objects and null fall to reference
		/// equality, which is false for them.
		/// </summary>
		public override bool Equals (object obj)
		{
			if(obj != null && obj is RData)
			{
				RData lData = obj as RData;
				return Equals(lData);
			}
			else
			{
				return base.Equals (obj);
			}
		}

		public bool Equals (RData other)
		{
			// A null other reaches base.Equals, which returns false.
			if((object)other != null)
			{
				return this.GUID == other.GUID;
			}
			return base.Equals(other);
		}
		/// <summary>
		/// Hashes the GUID only, consistent with Equals.
		/// </summary>
		public override int GetHashCode ()
		{
			return this.GUID.GetHashCode();
		}		

		
		/// <summary>
		/// The object casts keep these checks from re-entering this operator; two nulls are equal,
		/// one null is not.
		/// </summary>
		public static bool operator == (RData a,RData b)
		{
			if((object)a != null)
			{
				return a.Equals(b);
			}
			else if((object)b != null)
			{
				return false;
			}
			return true;
		}
		public static bool operator != (RData a,RData b)
		{
			if((object)a != null)
			{
				return !a.Equals(b);
			}
			else if((object)b != null)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Also counts an RData as empty when its value has no name, even if it has a GUID.
		/// </summary>
		public static bool IsNullOrEmpty(RData data)
		{
			return data == null || string.IsNullOrEmpty(data.GUID) || string.IsNullOrEmpty(data.name);
		}
		
		/// <summary>
		/// Path "Prefabs/UI" and name "Button" give "Prefabs/UI/Button"; an empty path gives just
		/// "Button". BaseLoader passes this to Resources.Load.
		/// </summary>
		public String ResourcesName
		{
			get
			{
				return string.IsNullOrEmpty(path) ? name : path + "/" + name;
			}
		}
		
		/// <summary>
		/// Slashes become underscores: path "Prefabs/UI" with name "Button" gives
		/// "Prefabs_UI_Button".
		/// </summary>
		public string AssetBundleName
		{
			get
			{
				return string.IsNullOrEmpty(path) ? name : path.Replace("/","_") + "_" + name;
			}
		}

		

		/// <summary>
		/// Reads in the same order WriteBinary writes, GUID then value, so the two must change
		/// together.
		/// </summary>
		IOptzSerializable IOptzSerializable.ReadBinary(BinaryReader aInput)
		{
			OptzSerializer<string>.Read(aInput, out RDataGUID);
			OptzSerializerClass<RDataValue>.Read(aInput, out __m_Data);
			return this;
		}

		void IOptzSerializable.WriteBinary(BinaryWriter aOutput)
		{
			OptzSerializer<string>.Write(aOutput, RDataGUID);
			OptzSerializerClass<RDataValue>.Write(aOutput, __m_Data);
		}

		
		
		
	}
}
