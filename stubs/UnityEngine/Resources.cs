// Stand-in for the Unity engine: Resources. Assets registered by the host come first; else the build's
// Resources folder is read: path.txt or path.bytes as a TextAsset, path.json as a ScriptableObject.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

		public static Object Load(string a_Path)
		{
			return Load(a_Path, typeof(Object));
		}

		public static Object Load(string a_Path, Type a_Type)
		{
			Object lAsset;
			if (!s_Assets.TryGetValue(a_Path, out lAsset) || lAsset == null)
			{
				lAsset = ReadFile(a_Path);
				if (lAsset == null)
					return null;
				s_Assets[a_Path] = lAsset;
			}
			return a_Type == null || a_Type.IsInstanceOfType(lAsset) ? lAsset : null;
		}

		public static Object[] FindObjectsOfTypeAll(Type a_Type)
		{
			return new List<Object>(Engine.LiveObjects(a_Type, true)).ToArray();
		}

		/// Host side: a prefab asset registered at that path (not in the scene, no script calls).
		public static GameObject NewPrefab(string a_Path)
		{
			GameObject lPrefab = new GameObject(a_Path.Substring(a_Path.LastIndexOf('/') + 1), true);
			s_Assets[a_Path] = lPrefab;
			return lPrefab;
		}

		/// Host side: registers any other asset at that path.
		public static void Add(string a_Path, Object a_Asset)
		{
			s_Assets[a_Path] = a_Asset;
		}

		internal static IEnumerable<Object> Assets()
		{
			return new List<Object>(s_Assets.Values);
		}

		internal static void Clear()
		{
			s_Assets.Clear();
		}

		static Object ReadFile(string a_Path)
		{
			string lBase = Path.Combine(AppContext.BaseDirectory, "Resources", a_Path);
			foreach (string lExtension in new[] { ".txt", ".bytes" })
			{
				if (File.Exists(lBase + lExtension))
					return new TextAsset { name = Path.GetFileName(a_Path), m_Bytes = File.ReadAllBytes(lBase + lExtension) };
			}
			if (File.Exists(lBase + ".json"))
			{
				Object lObject = Serializer.FromJson(File.ReadAllText(lBase + ".json"));
				if (lObject != null)
					lObject.name = Path.GetFileName(a_Path);
				return lObject;
			}
			return null;
		}
	}
}
