// Stand-in for the Unity engine: WWW downloads and asset bundles. file:// URLs and plain paths are read from
// disk, http:// through HttpClient. A bundle here is a zip archive: a TextAsset is an entry's bytes, a
// GameObject entry gives a blank object of that name (missing art is a blank placeholder).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient();
		readonly Task<byte[]> m_Download;
		AssetBundle m_AssetBundle;

		public string url { get; private set; }

		public WWW(string a_Url)
		{
			url = a_Url;
			if (a_Url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || a_Url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				m_Download = s_Client.GetByteArrayAsync(a_Url);
			}
			else
			{
				string lPath = a_Url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? a_Url.Substring("file://".Length) : a_Url;
				try
				{
					m_Download = Task.FromResult(File.ReadAllBytes(lPath));
				}
				catch (Exception lException)
				{
					m_Download = Task.FromException<byte[]>(lException);
				}
			}
		}

		public static WWW LoadFromCacheOrDownload(string a_Url, int a_Version)
		{
			return new WWW(a_Url);
		}

		public bool isDone
		{
			get { return m_Download.IsCompleted; }
		}

		public float progress
		{
			get { return isDone ? 1f : 0f; }
		}

		public string error
		{
			get
			{
				if (!m_Download.IsCompleted)
					return null;
				if (m_Download.IsFaulted)
					return m_Download.Exception.GetBaseException().Message;
				return m_Download.IsCanceled ? "canceled" : null;
			}
		}

		public byte[] bytes
		{
			get { return isDone && error == null ? m_Download.Result : new byte[0]; }
		}

		/// The bundle held by the downloaded bytes; null when they are not one.
		public AssetBundle assetBundle
		{
			get
			{
				if (m_AssetBundle == null && isDone && error == null)
					m_AssetBundle = AssetBundle.FromBytes(bytes);
				return m_AssetBundle;
			}
		}

		public void Dispose()
		{
		}
	}

	public class AssetBundle : Object
	{
		readonly Dictionary<string, byte[]> m_Entries = new Dictionary<string, byte[]>();
		readonly List<Object> m_Loaded = new List<Object>();

		internal static AssetBundle FromBytes(byte[] a_Bytes)
		{
			try
			{
				AssetBundle lBundle = new AssetBundle();
				using (ZipArchive lArchive = new ZipArchive(new MemoryStream(a_Bytes), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry lEntry in lArchive.Entries)
					{
						using (Stream lStream = lEntry.Open())
						using (MemoryStream lBuffer = new MemoryStream())
						{
							lStream.CopyTo(lBuffer);
							lBundle.m_Entries[Path.GetFileNameWithoutExtension(lEntry.FullName)] = lBuffer.ToArray();
						}
					}
				}
				return lBundle;
			}
			catch (InvalidDataException)
			{
				return null;
			}
		}

		public Object Load(string a_Name, Type a_Type)
		{
			byte[] lBytes;
			if (m_Destroyed || !m_Entries.TryGetValue(a_Name, out lBytes))
				return null;
			Object lAsset;
			if (a_Type == typeof(GameObject))
				lAsset = new GameObject(a_Name, true);
			else if (a_Type.IsAssignableFrom(typeof(TextAsset)))
				lAsset = new TextAsset { name = a_Name, m_Bytes = lBytes };
			else
				return null;
			m_Loaded.Add(lAsset);
			return lAsset;
		}

		/// With true, the objects loaded from the bundle are destroyed too.
		public void Unload(bool a_UnloadAllLoadedObjects)
		{
			if (a_UnloadAllLoadedObjects)
			{
				foreach (Object lAsset in m_Loaded)
					lAsset.m_Destroyed = true;
			}
			m_Loaded.Clear();
			m_Destroyed = true;
		}
	}
}
