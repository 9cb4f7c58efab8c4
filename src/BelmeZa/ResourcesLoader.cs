/*
 * Keeps a local, versioned mirror of remote Unity asset bundles and serves assets from it, falling
 * back to Resources.Load for any RData not mapped to a bundle. A check downloads a binary manifest
 * and fills the to-update, to-remove and update-size state. An update pass then downloads each
 * queued bundle, plus any linked streamed-scene bundle, into a temp folder and reads each bundle's
 * embedded resource list. Only when every bundle succeeds does it move the files into place, merge
 * the maps and save them through ProfileManager. Loading goes through reference-counted opened
 * bundles, with an optional timed keep-open that a polling coroutine expires, and failures and
 * progress reach listeners through static events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ObreVik.IO;
using UnityEngine;
using OptimizedSerialization;
using ObreVik;
using System.Text;
using System.Text.RegularExpressions;
using File = ObreVik.IO.File;

namespace BelmeZa
{
	/// <summary>
	/// Scene-wide single instance that registers itself with Data as its loader; see Instance and
	/// Awake for how duplicates are handled.
	/// </summary>
	[AllalorManager]
	public class ResourcesLoader : UnityBehaviour, IDataLoader
	{
		/// <summary>
		/// Settings asset used by CheckForUpdates when no AssetBundleSettings has been supplied
		/// yet.
		/// </summary>
		public RData m_DefaultSettings;
		/// <summary>
		/// Settings of the latest check, kept across calls, so later checks, updates and web-player
		/// bundle opens all use the same root URL.
		/// </summary>
		AssetBundleSettings m_CurrentSettings;

		/// <summary>
		/// Seconds that LoadResources keeps a bundle open after loading from it, so repeated loads
		/// within that window reuse the same opened bundle.
		/// </summary>
		public float m_DefaultOpenTimer = 10f;

		// Downloaded bundle infos/parameters
		internal string m_DirectoryOutput = string.Empty;
		/// <summary>
		/// Downloads land here first and are moved to m_DirectoryOutput only by FinalizeUpdate, so
		/// a partial update does not replace installed bundles.
		/// </summary>
		internal string m_DirectoryTmpOutput = string.Empty;
		/// <summary>
		/// Manifest version of the installed set; persisted with the maps and replaced by
		/// m_BundleVersionToUpdate when an update finalizes.
		/// </summary>
		int m_BundleVersion = 0;

		// Current bundle infos/parameters
		internal Dictionary<string, BundleInfos> m_BundlesInfo = new Dictionary<string, BundleInfos>();
		/// <summary>
		/// Maps each RData to the key of the bundle that holds it; an RData absent here is loaded
		/// from Resources instead.
		/// </summary>
		Dictionary<RData, string> m_ResourcesInfos = new Dictionary<RData, string>();
		/// <summary>
		/// Bundles currently open, by bundle key, each with a request count that OpenBundle raises
		/// and CloseBundle lowers.
		/// </summary>
		Dictionary<string, OpenedBundle> m_OpenedBundles = new Dictionary<string, OpenedBundle>();
		/// <summary>
		/// Remaining keep-open seconds per bundle; while a key is here, CloseBundle will not close
		/// that bundle even at zero requests.
		/// </summary>
		Dictionary<string, float> m_OpenedBundlesTimer = new Dictionary<string, float>();

		// To update infos/parameters
		internal Dictionary<string, BundleInfos> m_BundlesInfoToUpdate = new Dictionary<string, BundleInfos>();
		/// <summary>
		/// Resource map gathered from the bundles downloaded in the current update; merged into
		/// m_ResourcesInfos only on success.
		/// </summary>
		Dictionary<RData, string> m_ResourcesInfosToUpdate = new Dictionary<RData, string>();
		/// <summary>
		/// Keys installed locally but no longer in the latest manifest; FinalizeUpdate deletes
		/// their files and map entries.
		/// </summary>
		List<string> m_BundlesInfoToRemove = new List<string>();
		/// <summary>
		/// Sum of m_Size and m_StreamedSceneSize over every bundle queued by the last check, in the
		/// manifest's size units.
		/// </summary>
		int m_UpdateSize = 0;
		/// <summary>
		/// Part of m_UpdateSize done so far, advanced per bundle by its size weighted by download
		/// progress.
		/// </summary>
		int m_DownloadProgress = 0;
		int m_BundleVersionToUpdate = 0;

		/// <summary>
		/// Chosen in Awake by platform; every write, move and delete of bundle files goes through
		/// it.
		/// </summary>
		IAssetBundleWriter m_FileWriter = null;

		/// <summary>
		/// Kinds of failure passed as the first argument of OnAssetBundleError.
		/// </summary>
		public enum AssetBundleError
		{
			DownloadFailed,
			ParsingBinaryFailed,
			NotEnoughDiskSpace,
			WritingAssetBundleFailed,
			OpenAssetBundleFailed,
			/// <summary>
			/// The manifest needs a newer app than m_CurrentSettings.mAppVersion; nothing is queued
			/// in that case.
			/// </summary>
			DeprecatedApplication,
		}

		/// <summary>
		/// Backing delegates for the public static events below; being static, subscriptions
		/// outlive any one instance.
		/// </summary>
		static Action<AssetBundleError, string /*file*/, string /*message*/> m_OnAssetBundleError;
		static Action m_OnCheckForUpdatesDone;

		static Action m_OnBundleUpdateBegin;
		static Action m_OnBundleUpdateEnd;
		static Action m_OnBundleLoadEnd;

		static ResourcesLoader m_Instance = null;

		// ---------------- Singleton ---------------

		public static ResourcesLoader Instance
		{
			// Finds the scene object on first use and runs its Awake by hand so the writer and
			// directories are set before a caller gets it; returns null when no such object
			// exists.
			get
			{
				if (m_Instance == null)
				{
					m_Instance = FindObjectOfType(typeof(ResourcesLoader)) as ResourcesLoader;
					if (m_Instance != null)
						m_Instance.Awake();
				}

				return m_Instance;
			}
		}

		/// <summary>
		/// When the slot is empty this object claims it and registers with Data; a different later
		/// instance destroys its whole GameObject and stops. A repeated Awake on the current
		/// instance only sets the writer and the two paths again.
		/// </summary>
		void Awake()
		{
			if (m_Instance == null)
			{
				m_Instance = this;
				Data.RegisterDataLoader(this);
			}
			else if (m_Instance != this)
			{
				DestroyImmediate(this.gameObject);
				return;
			}

			// The web player gets its own writer type; elsewhere bundles are written under
			// persistentDataPath.
			if (Application.isWebPlayer)
				m_FileWriter = new AssetBundleWebWriter();
			else
				m_FileWriter = new AssetBundleWriter();


			m_DirectoryOutput = Application.persistentDataPath + "/SavedAssets";
			m_DirectoryTmpOutput = Application.persistentDataPath + "/SavedAssets/Temp";
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Only the live instance clears the slot and unregisters, so destroying a duplicate
			// leaves the singleton intact.
			if (m_Instance == this)
			{
				Data.UnRegisterDataLoader(this);
				m_Instance = null;
			}
		}

		// ---------------- LOAD -------------------

		public UnityEngine.Object GetResources(RData a_RData)
		{
			// Synchronous path: a bundle-mapped RData resolves only if its bundle is already open
			// and loaded (see GetDataFromBundle); any other RData comes straight from Resources.
			if (m_ResourcesInfos.ContainsKey(a_RData))
			{
				return GetDataFromBundle(a_RData);
			}

			return Resources.Load(a_RData.ResourcesName, a_RData.type);
		}

		public IEnumerator LoadResources(RData a_RData)
		{
			if (m_ResourcesInfos.ContainsKey(a_RData))
			{
				// Runs the bundle load as a nested coroutine, then yields the loaded object as the
				// last value, matching where the Resources branch yields its result.
				Coroutine<UnityEngine.Object> getter = this.StartCoroutine<UnityEngine.Object>(LoadDataFromBundle(a_RData));
				yield return getter.coroutine;
				yield return getter.Value;
			}
			else
				yield return Resources.Load(a_RData.ResourcesName, a_RData.type);
		}

		IEnumerator LoadDataFromBundle(RData a_Data)
		{
			// Takes a request plus a keep-open timer of m_DefaultOpenTimer seconds, waits for the
			// bundle, loads the asset by name and type, then drops the request; the timer keeps
			// the bundle alive for nearby loads.
			WWW getter = OpenBundleForTime(m_ResourcesInfos[a_Data], m_DefaultOpenTimer);

			if (getter == null)
			{
				CloseBundle(m_ResourcesInfos[a_Data]);
				yield break;
			}

			yield return getter;

			// On a download or open error the request is released and nothing more is yielded, so
			// the caller gets no asset.
			if (!string.IsNullOrEmpty(getter.error))
			{
				CloseBundle(m_ResourcesInfos[a_Data]);
				yield break;
			}
			
			yield return getter.assetBundle.Load(a_Data.name, a_Data.type);
			CloseBundle(m_ResourcesInfos[a_Data]);
		}

		UnityEngine.Object GetDataFromBundle(RData a_Data)
		{
			// Borrows an already open bundle: OpenBundle raises its count and CloseBundle lowers
			// it again, leaving the net count unchanged. If the bundle is closed, or open but
			// still downloading, this logs and returns null rather than waiting.
			if (m_OpenedBundles.ContainsKey(m_ResourcesInfos[a_Data]))
			{
				WWW bundle = OpenBundle(m_ResourcesInfos[a_Data], m_BundlesInfo[m_ResourcesInfos[a_Data]].m_Version);

				if (bundle.isDone && string.IsNullOrEmpty(bundle.error))
				{
					UnityEngine.Object toReturn = bundle.assetBundle.Load(a_Data.name, a_Data.type);
					CloseBundle(m_ResourcesInfos[a_Data]);
					return toReturn;
				}

				// Releases the request taken above when the bundle is not yet usable.
				CloseBundle(m_ResourcesInfos[a_Data]);
			}

			Debug.LogError("You are trying to .target a resources in an AssetBundle without having the assetbundle opened before or the resources in the caching system.\nTry to use .Load() on your RData before the .target or keep your assetbundle open with ResourcesLoader.Instance.OpenBundle()\nResource : " + a_Data + "\nassetbundle : " + m_ResourcesInfos[a_Data]);
			return null;
		}

		// ---------------- Properties -------------------

		public bool LocalConfigExist
		{
			// True once any bundle info exists, whether from a finalized update or a loaded
			// profile.
			get { return m_BundlesInfo.Count > 0; }
		}

		public bool AssetBundleReady
		{
			// True once a resource map exists, from a finalized update, a loaded profile or
			// PreLoadAllBundle.
			get { return m_ResourcesInfos.Count > 0; }
		}

		public int UpdateSize
		{
			get { return m_UpdateSize; }
		}

		public float DownloadProgress
		{
			// Fraction of the last check's update size already downloaded: 1200 done of 3000 gives
			// 0.4.
			get { return (float)m_DownloadProgress / (float)m_UpdateSize; }
		}

		public int AssetBundleVersion
		{
			get { return m_BundleVersion; }
		}

		// ---------------- SAVING/LOADING METHODS -------------------

		void BundleReset()
		{
			// Profile reset callback: empties both maps and leaves the version number as it is.
			m_BundlesInfo = new Dictionary<string, BundleInfos>();
			m_ResourcesInfos = new Dictionary<RData, string>();
		}

		void BundleSave(BinaryWriter a_Writer)
		{
			// BundleLoad reads the same three values in this order: version, bundle infos,
			// resource map.
			OptzSerializer<int>.Write(a_Writer, m_BundleVersion);

			OptzSerializerClassValue<Dictionary<string, BundleInfos>, string, BundleInfos>.Write(a_Writer, m_BundlesInfo);
			OptzSerializerClassKey<Dictionary<RData, string>, RData, string>.Write(a_Writer, m_ResourcesInfos);
		}

		void BundleLoad(BinaryReader a_Reader, int a_Version)
		{
			OptzSerializer<int>.Read(a_Reader, out m_BundleVersion);

			m_BundlesInfo = new Dictionary<string, BundleInfos>();
			OptzSerializerClassValue<Dictionary<string, BundleInfos>, string, BundleInfos>.Read(a_Reader, out m_BundlesInfo);
			m_ResourcesInfos = new Dictionary<RData, string>();
			OptzSerializerClassKey<Dictionary<RData, string>, RData, string>.Read(a_Reader, out m_ResourcesInfos);

			// Re-registers each restored RData in RDataDictionary by GUID, as
			// GetBundleResourcesInfo does for fresh bundles, so lookups work without reopening any
			// bundle.
			foreach (RData rData in m_ResourcesInfos.Keys)
			{
				RDataDictionary.AddValue(rData.GUID, new RDataValue(rData.path, rData.name, rData.type));				
			}
		}

		void Start()
		{
			// Registers the load, save and reset callbacks under the class name; LoadConfig and
			// FinalizeUpdate use the same name, so this registration has to happen before either.
			ProfileManager.InstanceQuick.Register(GetType().Name, BundleLoad, BundleSave, BundleReset, 0, false);
		}

		public void LoadConfig()
		{
			// Triggers BundleLoad through ProfileManager from the saved profile for this class.
			ProfileManager.InstanceQuick.LoadDataFromFile(GetType().Name, false);
		}

		// --------------- Update checking -------------------

		public Coroutine CheckForUpdates(RData aSettings)
		{
			// The target is cast with as, so an RData pointing to any other type passes null and
			// the default settings are then used.
			return CheckForUpdates(aSettings.target as AssetBundleSettings);
		}

		public Coroutine CheckForUpdates(AssetBundleSettings aSettings)
		{
			m_CurrentSettings = aSettings;

			return CheckForUpdates();
		}

		public Coroutine CheckForUpdates()
		{
			// Falls back to the default only when nothing is set yet; settings given earlier stay
			// in use.
			if (m_CurrentSettings == null)
			{
				m_CurrentSettings = m_DefaultSettings.target as AssetBundleSettings;
			}

			// Started by name, like the other coroutines here; callers can yield the returned
			// Coroutine to wait for the check.
			return StartCoroutine("CheckForUpdates_Internal");
		}

		// ------------- Assets updating methods -------------

		public Coroutine UpdateAllBundle()
		{
			return StartCoroutine("UpdateAllBundle_Internal");
		}

		public Coroutine PreLoadAllBundle()
		{
			return StartCoroutine("PreLoadAllBundle_Internal");
		}

		IEnumerator CheckForUpdates_Internal()
		{
			// Manifest URL is the settings root followed by the manifest file name.
			WWW getBundles = new WWW(m_CurrentSettings.m_AssetsBundleRoot + m_CurrentSettings.m_AssetsBundleName);

			yield return getBundles;

			if (string.IsNullOrEmpty(getBundles.error) && getBundles.bytes != null)
			{
				AssetBundeData newContent = null;

				try
				{
					using (var ms = new MemoryStream(getBundles.bytes))
						using (var br = new BinaryReader(ms))
							OptzSerializerClass<AssetBundeData>.Read(br, out newContent);
				}
				catch (Exception e)
				{
					LogAssetBundleError(AssetBundleError.ParsingBinaryFailed, getBundles.url, e.Message);
				}

				// A parse failure leaves newContent null, so nothing is queued and the previous
				// to-update state stays as it was.
				if (newContent != null)
				{
					if (newContent.m_MinimumAppVersion <= m_CurrentSettings.mAppVersion)
					{

						// Starts from every installed key; each key still listed in the manifest
						// is struck off below, so what remains are bundles the server no longer
						// lists.
						m_BundlesInfoToRemove = new List<string>(m_BundlesInfo.Keys);
						m_BundlesInfoToUpdate.Clear();
						m_UpdateSize = 0;
						m_BundleVersionToUpdate = newContent.m_BundleVersion;

						for (int i = 0; i < newContent.m_AssetBundleInfos.Count; ++i)
						{
							BundleInfos toAnalyse = newContent.m_AssetBundleInfos[i];
							
							// The key is the path minus its last hyphen-separated segment:
							// "ui/menu-v2-a.assetbundle" splits into three parts and becomes
							// "ui/menu-v2". Each path needs at least one hyphen, since otherwise
							// the index Length-2 is -1 and throws.
							string[] splitedPath = toAnalyse.m_Path.Split(new string[1] {"-"}, StringSplitOptions.None);
							StringBuilder tmpBuilder = new StringBuilder();
							for (int j = 0; j < (splitedPath.Length - 2); j++)
							{
								tmpBuilder.Append(splitedPath[j]);
								tmpBuilder.Append("-");
							}
							tmpBuilder.Append(splitedPath[splitedPath.Length - 2]);
							string key = tmpBuilder.ToString();

							bool checkBundle = true;

							// With no include patterns every bundle is checked; otherwise the key
							// must match at least one pattern somewhere in it, as Regex.IsMatch
							// does not require a full match.
							if(m_CurrentSettings.m_IncludedAssetbundles.Count > 0)
							{
								checkBundle = false;

								for(int j = 0; j < m_CurrentSettings.m_IncludedAssetbundles.Count; j++)
								{
									if(Regex.IsMatch(key, m_CurrentSettings.m_IncludedAssetbundles[j]))
									{
										checkBundle = true;
										break;
									}
								}
							}

							// Struck off the removal list even when filtered out, so excluded
							// bundles are kept locally but not updated.
							m_BundlesInfoToRemove.Remove(key);

							if(toAnalyse.m_LinkedToStreamedScene)
							{
								// The companion entry FinalizeUpdate records under key +
								// "_StreamedScene" is kept while its parent still links a scene.
								m_BundlesInfoToRemove.Remove(key + "_StreamedScene");
							}
							
							if(checkBundle)
							{
								// Queued when unknown locally or when the manifest version is
								// newer; equal or lower versions are skipped. Example: local 3 and
								// remote 4 queues it and adds m_Size + m_StreamedSceneSize to
								// m_UpdateSize.
								if (!m_BundlesInfo.ContainsKey(key) || m_BundlesInfo[key].m_Version < toAnalyse.m_Version)
								{
									m_BundlesInfoToUpdate.Add(key, toAnalyse);
									m_UpdateSize += toAnalyse.m_Size + toAnalyse.m_StreamedSceneSize;
								}
							}
						}
					}
					else
					{
						LogAssetBundleError(AssetBundleError.DeprecatedApplication, getBundles.url, "Minimum app version is " + newContent.m_MinimumAppVersion + " while current app is at version " + m_CurrentSettings.mAppVersion);
					}
				}
			}
			else
			{
				LogAssetBundleError(AssetBundleError.DownloadFailed, getBundles.url, getBundles.error);
			}
			
			getBundles.Dispose();

			// Raised after success and after every error path alike, so listeners can read
			// UpdateSize at this point.
			if (m_OnCheckForUpdatesDone != null)
				m_OnCheckForUpdatesDone.Invoke();
		}

		/// <summary>
		/// Processes queued bundles in dictionary order and stops at the first failure; installed
		/// files and maps change only in FinalizeUpdate, which runs only if every bundle succeeded.
		/// OnBundleUpdateEnd is raised either way.
		/// </summary>
		IEnumerator UpdateAllBundle_Internal()
		{
			if (m_OnBundleUpdateBegin != null)
				m_OnBundleUpdateBegin();

			m_DownloadProgress = 0;
			m_ResourcesInfosToUpdate = new Dictionary<RData, string>();
			bool stopUpdate = false;
			foreach (KeyValuePair<string, BundleInfos> toUpdate in m_BundlesInfoToUpdate)
			{
				// Local file names replace "/" with "_", so "ui/menu-v2-a.assetbundle" is stored
				// as "ui_menu-v2-a.assetbundle".
				string cachedBundlePath = toUpdate.Value.m_Path.Replace("/", "_");

				WWW getBundles = null;

				// A file left in the temp folder by an earlier interrupted update is reused when
				// its MD5 matches the manifest, skipping the download.
				if (!Application.isWebPlayer && File.Exists(m_DirectoryTmpOutput + "/" + cachedBundlePath))
				{
					using(Stream md5Check = File.OpenRead(m_DirectoryTmpOutput + "/" + cachedBundlePath))
					using(BinaryReader br = new BinaryReader(md5Check))
						if (FilesUtils.GetFileMD5(br.ReadBytes((int)md5Check.Length)) == toUpdate.Value.m_MD5)
							getBundles = new WWW("file:///" + m_DirectoryTmpOutput + "/" + cachedBundlePath);
				}

				if (getBundles == null)
				{
					// Remote files live in a per-version folder beside the root: root + "../V" +
					// version + "/" + path; outside the web player Unity's cache is keyed by that
					// version.
					if (!Application.isWebPlayer)
						getBundles = WWW.LoadFromCacheOrDownload(m_CurrentSettings.m_AssetsBundleRoot + "../V" + toUpdate.Value.m_Version + "/" + toUpdate.Value.m_Path, toUpdate.Value.m_Version);
					else
						getBundles = new WWW(m_CurrentSettings.m_AssetsBundleRoot + "../V" + toUpdate.Value.m_Version + "/" + toUpdate.Value.m_Path);
				}

				// Progress is credited in size units: with 1000 already done, m_Size 500 and
				// progress 0.4 the value becomes ceil(1000 + 200) = 1200, and after the loop it is
				// set to exactly 1500 whatever the outcome.
				int bundleCachedProgressStart = m_DownloadProgress;

				while (!getBundles.isDone && string.IsNullOrEmpty(getBundles.error))
				{
					m_DownloadProgress = Mathf.CeilToInt(bundleCachedProgressStart + (getBundles.progress * toUpdate.Value.m_Size));
					yield return null;
				}

				m_DownloadProgress = bundleCachedProgressStart + toUpdate.Value.m_Size;

				// A missing assetBundle also counts as failure, because SaveBundleOnDisk must read
				// the config from it.
				if (!string.IsNullOrEmpty(getBundles.error) || getBundles.assetBundle == null)
				{
					LogAssetBundleError(AssetBundleError.DownloadFailed, getBundles.url, getBundles.error);
					stopUpdate = true;
				}
				else
				{
					if (!SaveBundleOnDisk(getBundles, cachedBundlePath, toUpdate.Key))
					{
						Debug.LogWarning("Failed : " + toUpdate.Key);
						stopUpdate = true;
					}
					else if (toUpdate.Value.m_LinkedToStreamedScene)
					{
						// The scene companion uses the same file name with .assetbundle replaced
						// by .unity3d, and its temp copy is checked against m_SceneMD5.
						cachedBundlePath = toUpdate.Value.m_Path.Replace("/", "_").Replace(".assetbundle", ".unity3d");

						WWW getStreamedScene = null;

						if (!Application.isWebPlayer && File.Exists(m_DirectoryTmpOutput + "/" + cachedBundlePath))
						{
							using(Stream md5Check = File.OpenRead(m_DirectoryTmpOutput + "/" + cachedBundlePath))
							using(BinaryReader br = new BinaryReader(md5Check))
								if (FilesUtils.GetFileMD5(br.ReadBytes((int)md5Check.Length)) == toUpdate.Value.m_SceneMD5)
									getStreamedScene = new WWW("file:///" + m_DirectoryTmpOutput + "/" + cachedBundlePath);
						}

						if (getStreamedScene == null)
						{
							if (!Application.isWebPlayer)
								getStreamedScene = WWW.LoadFromCacheOrDownload(m_CurrentSettings.m_AssetsBundleRoot + "../V" + toUpdate.Value.m_Version + "/" + toUpdate.Value.m_Path.Replace(".assetbundle", ".unity3d"), toUpdate.Value.m_Version);
							else
								getStreamedScene = new WWW(m_CurrentSettings.m_AssetsBundleRoot + "../V" + toUpdate.Value.m_Version + "/" + toUpdate.Value.m_Path.Replace(".assetbundle", ".unity3d"));
						}

						bundleCachedProgressStart = m_DownloadProgress;

						while (!getStreamedScene.isDone)
						{
							m_DownloadProgress = Mathf.CeilToInt(bundleCachedProgressStart + (getStreamedScene.progress * toUpdate.Value.m_StreamedSceneSize));
							yield return null;
						}

						m_DownloadProgress = bundleCachedProgressStart + toUpdate.Value.m_StreamedSceneSize;

						if (!string.IsNullOrEmpty(getStreamedScene.error))
						{
							LogAssetBundleError(AssetBundleError.DownloadFailed, getStreamedScene.url, getStreamedScene.error);
							stopUpdate = true;
						}
						else
						{
							// On the web player the scene is not written; only its download has to
							// succeed.
							if (!Application.isWebPlayer && !this.SaveWWWOnDisk(getStreamedScene.bytes, getStreamedScene.url, cachedBundlePath))
							{
								Debug.LogWarning("Failed : " + cachedBundlePath);
								stopUpdate = true;
							}
						}

						getStreamedScene.Dispose();
					}
				}

				getBundles.Dispose();
				
				// Files already in the temp folder stay there, ready for MD5 reuse on the next
				// attempt.
				if (stopUpdate)
					break;
			}

			if (!stopUpdate)
				FinalizeUpdate();

			if (m_OnBundleUpdateEnd != null)
				m_OnBundleUpdateEnd();
		}

		/// <summary>
		/// Writes only to the temp folder; if the writer throws, reports WritingAssetBundleFailed
		/// and returns false.
		/// </summary>
		bool SaveWWWOnDisk(byte[] download, string a_URL, string aBundleName)
		{
			bool retVal = true;
			string cachedBundlePath = m_DirectoryTmpOutput + "/" + aBundleName;

			try
			{
				m_FileWriter.WriteOnDisk(cachedBundlePath, download);
			}
			catch (Exception e)
			{
				LogAssetBundleError(AssetBundleError.WritingAssetBundleFailed, a_URL, e.Message);
				retVal = false;
			}

			return retVal;
		}


		/// <summary>
		/// Stores the bundle in the temp folder (except on the web player), then reads its embedded
		/// IGLOO_CONFIG text asset, a binary list of the RData it holds, into
		/// m_ResourcesInfosToUpdate under aKey. Returns false on a failed write, a missing config
		/// or a config that cannot be parsed.
		/// </summary>
		bool SaveBundleOnDisk(WWW download, string aBundleName, string aKey)
		{
			bool retVal = true;

			if (!Application.isWebPlayer)
			{
				if(!SaveWWWOnDisk(download.bytes, download.url, aBundleName))
				{
					return false;
				}
			}


			TextAsset mConfigAsset = download.assetBundle.Load("IGLOO_CONFIG", typeof(TextAsset)) as TextAsset;

			if (mConfigAsset == null || mConfigAsset.bytes == null)
			{
				retVal = false;
				LogAssetBundleError(AssetBundleError.OpenAssetBundleFailed, download.url, "Unable to read AssetBundleContent file in the assetbundle package.");
			}
			else
			{
				// A config that cannot be parsed fails the bundle, like a missing one.
				Dictionary<RData, string> resourcesInfo = GetBundleResourcesInfo(mConfigAsset, aKey);
				retVal = resourcesInfo != null;
				foreach (KeyValuePair<RData, string> resourceData in resourcesInfo ?? new Dictionary<RData, string>())
				{
					// The first bundle to claim an RData keeps it; later claims are logged and
					// ignored.
					if (m_ResourcesInfosToUpdate.ContainsKey(resourceData.Key))
					{
						Debug.LogError("A RData exist in two assetbundle : " + resourceData.Key + "\nAsset 1 : " + m_ResourcesInfosToUpdate[resourceData.Key] + "\nAsset 2 : " + aKey);
					}
					else
					{
						m_ResourcesInfosToUpdate.Add(resourceData.Key, resourceData.Value);
					}
				}
			}

			mConfigAsset = null;
			// Unload(true) frees the bundle and every object loaded from it; later opens read the
			// file on disk.
			download.assetBundle.Unload(true);

			return retVal;
		}

		/// <summary>
		/// Commits a successful update in three passes: move downloads into place and record their
		/// infos, remove dropped bundles, then merge the new resource map. Finally it stores the
		/// new version and saves the profile.
		/// </summary>
		void FinalizeUpdate()
		{
			// First do the update on tmp cached objects
			foreach (KeyValuePair<string, BundleInfos> toUpdate in m_BundlesInfoToUpdate)
			{
				m_FileWriter.Move(m_DirectoryTmpOutput + "/" + toUpdate.Value.m_Path.Replace("/", "_"), m_DirectoryOutput + "/" + toUpdate.Value.m_Path.Replace("/", "_"));
				
				if (toUpdate.Value.m_LinkedToStreamedScene)
				{
					m_FileWriter.Move(m_DirectoryTmpOutput + "/" + toUpdate.Value.m_Path.Replace("/", "_").Replace(".assetbundle", ".unity3d"), m_DirectoryOutput + "/" + toUpdate.Value.m_Path.Replace("/", "_").Replace(".assetbundle", ".unity3d"));
					// The scene companion gets its own entry under key + "_StreamedScene", with
					// size 0 and the parent's version, so OpenBundle can find its file path when
					// LoadStreamedLevel opens it.
					BundleInfos streamedSceneInfos = new BundleInfos(toUpdate.Value.m_Path.Replace(".assetbundle", ".unity3d"), toUpdate.Value.m_Version, 0, toUpdate.Value.m_MD5, false, 0, string.Empty);
					
					if(m_BundlesInfo.ContainsKey(toUpdate.Key + "_StreamedScene"))
					{
						m_BundlesInfo[toUpdate.Key + "_StreamedScene"] = streamedSceneInfos;
					}
					else
					{
						m_BundlesInfo.Add(toUpdate.Key + "_StreamedScene", streamedSceneInfos);
					}
				}
				
				if (m_BundlesInfo.ContainsKey(toUpdate.Key))
				{
					m_BundlesInfo[toUpdate.Key] = toUpdate.Value;
				}
				else
				{
					m_BundlesInfo.Add(toUpdate.Key, toUpdate.Value);
				}
			}

			// then the one to delete
			foreach (string toDelete in m_BundlesInfoToRemove)
			{
				// Saved files are named by path with "/" replaced by "_", not by key.
				string fileToDelete = m_BundlesInfo.ContainsKey(toDelete) ? m_BundlesInfo[toDelete].m_Path.Replace("/", "_") : toDelete;
				// Drops the info and every RData mapped to this key, then deletes both the bundle
				// file and its .unity3d counterpart.
				m_BundlesInfo.Remove(toDelete);
				if (m_ResourcesInfos.ContainsValue(toDelete))
				{
					// Matching RData are collected first because a Dictionary cannot be modified
					// while it is being enumerated.
					List<RData> datasToDelete = new List<RData>();
					foreach (KeyValuePair<RData, string> currentData in m_ResourcesInfos)
					{
						if (currentData.Value == toDelete)
						{
							datasToDelete.Add(currentData.Key);
						}
					}
					foreach(RData dataToDelete in datasToDelete)
					{
						m_ResourcesInfos.Remove(dataToDelete);
					}

				}
				m_FileWriter.Delete(m_DirectoryOutput + "/" + fileToDelete);
				m_FileWriter.Delete(m_DirectoryOutput + "/" + fileToDelete.Replace(".assetbundle", ".unity3d"));
			}

			// Add all new resources that been installed
			foreach (KeyValuePair<RData, string> newData in m_ResourcesInfosToUpdate)
			{
				// Newer mappings overwrite existing ones, so a resource that moved between bundles
				// follows its new bundle.
				if (m_ResourcesInfos.ContainsKey(newData.Key))
				{
					m_ResourcesInfos[newData.Key] = newData.Value;
				}
				else
				{
					m_ResourcesInfos.Add(newData.Key, newData.Value);
				}
			}

			// Saved only here, after all three passes, so the stored profile reflects the
			// committed update.
			m_BundleVersion = m_BundleVersionToUpdate;

			ProfileManager.InstanceQuick.SaveDataToFile(GetType().Name, false);
		}

		/// <summary>
		/// Rebuilds m_ResourcesInfos from the installed bundles by opening each in turn and reading
		/// its IGLOO_CONFIG; a bundle that fails to open or parse is reported and skipped, and each
		/// is closed before the next opens.
		/// </summary>
		IEnumerator PreLoadAllBundle_Internal()
		{
			m_ResourcesInfos.Clear();
			foreach (KeyValuePair<string, BundleInfos> aBundle in m_BundlesInfo)
			{
				// ouvrir l'asset bundle
				WWW bundle = OpenBundle(aBundle.Key, aBundle.Value.m_Version);
				yield return bundle;

				if (string.IsNullOrEmpty(bundle.error) && bundle.assetBundle != null)
				{
					TextAsset mConfigAsset = bundle.assetBundle.Load("IGLOO_CONFIG", typeof(TextAsset)) as TextAsset;
					
					if (mConfigAsset == null || mConfigAsset.bytes == null)
					{
						LogAssetBundleError(AssetBundleError.OpenAssetBundleFailed, bundle.url, "Unable to read AssetBundleContent file in the assetbundle package.");
					}
					else
					{
						// A null result from a failed parse is replaced by an empty map, so that
						// bundle adds nothing.
						foreach (KeyValuePair<RData, string> resourceData in GetBundleResourcesInfo(mConfigAsset, aBundle.Key) ?? new Dictionary<RData, string>())
						{
							if (m_ResourcesInfos.ContainsKey(resourceData.Key))
							{
								Debug.LogError("A RData exist in two assetbundle : " + resourceData.Key + "\nAsset 1 : " + m_ResourcesInfos[resourceData.Key] + "\nAsset 2 : " + aBundle.Key);
							}
							else
							{
								m_ResourcesInfos.Add(resourceData.Key, resourceData.Value);
							}
						}
					}
					mConfigAsset = null;
				}
				else
				{
					LogAssetBundleError(AssetBundleError.OpenAssetBundleFailed, bundle.url, bundle.error);
				}
				CloseBundle(aBundle.Key);
			}

			if (m_OnBundleLoadEnd != null)
			{
				m_OnBundleLoadEnd.Invoke();
			}
		}

		/// <summary>
		/// Parses the config into BundleData records, registers each RData's path, name and type in
		/// RDataDictionary by GUID, and maps it to aBundleKey. Only IOException is caught, giving
		/// null; the same RData twice in one config makes Add throw.
		/// </summary>
		Dictionary<RData, string> GetBundleResourcesInfo(TextAsset data, string aBundleKey)
		{
			Dictionary<RData, string> resourcesInfo  = new Dictionary<RData, string>();
			List<BundleData > datas = new List<BundleData>();

			using (var ms = new MemoryStream(data.bytes))
			using (var br = new BinaryReader(ms))
				try
				{
					OptzSerializerClass<List<BundleData>, BundleData>.Read(br, out datas);

				}
				catch (IOException e)
				{
					LogAssetBundleError(AssetBundleError.ParsingBinaryFailed, aBundleKey, e.Message);
					return null;
				}

			foreach(BundleData aData in datas)
			{
				// An RData with no type is logged but still registered.
				if(aData.m_RData.type == null)
				{
					Debug.LogError(aData.m_RData);
				}
				RDataDictionary.AddValue(aData.m_RData.GUID, new RDataValue(aData.m_RData.path, aData.m_RData.name, aData.m_RData.type));
				resourcesInfo.Add(aData.m_RData, aBundleKey);
			}

			return resourcesInfo;
		}

		// ---------------- BUNDLE MANAGEMENT -------------------

		public WWW OpenBundle(string aBundleKey)
		{
			// Looks up the installed version and returns null with a log for an unknown key; each
			// non-null result must be paired with a CloseBundle call.
			int tmpVersion = 0;
			if (m_BundlesInfo.ContainsKey(aBundleKey))
			{
				tmpVersion = m_BundlesInfo[aBundleKey].m_Version;
			}
			else
			{
				Debug.LogError("This Bundle does not exist : " + aBundleKey);
				return null;
			}

			return OpenBundle(aBundleKey, tmpVersion);
		}

		WWW OpenBundle(string aBundleKey, int a_Version)
		{
			// An already open bundle is shared: the request count goes up and the same WWW is
			// returned, whether or not it has finished loading.
			if (m_OpenedBundles.ContainsKey(aBundleKey))
			{
				m_OpenedBundles[aBundleKey].m_Request++;
				return m_OpenedBundles[aBundleKey].m_Bundle;
			}
			else
			{
				// Requires aBundleKey in m_BundlesInfo. Outside the web player the bundle is read
				// from m_DirectoryOutput by file URL, while the web player fetches it from the
				// versioned remote folder; both go through Unity's cache keyed by a_Version.
				string fileKey = m_BundlesInfo[aBundleKey].m_Path.Replace("/", "_");

				WWW getBundleFromFile;
				if (!Application.isWebPlayer)
					getBundleFromFile = WWW.LoadFromCacheOrDownload("file:///" + m_DirectoryOutput + "/" + fileKey, a_Version);
				else
					getBundleFromFile = WWW.LoadFromCacheOrDownload(m_CurrentSettings.m_AssetsBundleRoot + "../V" + a_Version + "/" + m_BundlesInfo[aBundleKey].m_Path , a_Version);

				m_OpenedBundles.Add(aBundleKey, new OpenedBundle(getBundleFromFile));

				return m_OpenedBundles[aBundleKey].m_Bundle;
			}
		}

		/// <summary>
		/// Lowers the request count, clamping at zero; at zero the bundle is closed and forgotten
		/// at once unless a keep-open timer is pending, in which case the timer coroutine closes
		/// it. Unknown keys are ignored.
		/// </summary>
		public void CloseBundle(string aBundleKey)
		{
			if (m_OpenedBundles.ContainsKey(aBundleKey))
			{
				if (--m_OpenedBundles[aBundleKey].m_Request <= 0)
				{
					m_OpenedBundles[aBundleKey].m_Request = 0;
					if (!m_OpenedBundlesTimer.ContainsKey(aBundleKey))
					{
						m_OpenedBundles[aBundleKey].CloseBundle();
						m_OpenedBundles.Remove(aBundleKey);
					}
				}
			}
		}

		/// <summary>
		/// Called when a timer expires; closes only if no requests remain, and otherwise the last
		/// CloseBundle closes it, since the timer entry is already gone by then.
		/// </summary>
		void TryCloseBundle(string aBundleKey)
		{
			if(!(m_OpenedBundles[aBundleKey].m_Request > 0))
			{
				m_OpenedBundles[aBundleKey].CloseBundle();
				m_OpenedBundles.Remove(aBundleKey);
			}
		}

		/// <summary>
		/// Takes a request like OpenBundle and sets a keep-open timer; an existing timer is only
		/// extended: with 3 s left, asking for 10 sets 10, while asking for 2 keeps 3.
		/// </summary>
		WWW OpenBundleForTime(string aBundleKey, float aTimeToClose)
		{
			WWW aBundle = OpenBundle(aBundleKey, m_BundlesInfo[aBundleKey].m_Version);

			if (m_OpenedBundlesTimer.ContainsKey(aBundleKey))
			{
				if (aTimeToClose > m_OpenedBundlesTimer[aBundleKey])
				{
					m_OpenedBundlesTimer[aBundleKey] = aTimeToClose;
				}
			}
			else if (aBundle != null)
			{
				m_OpenedBundlesTimer.Add(aBundleKey, aTimeToClose);
				// The first timer starts the polling coroutine, which ends once the table is
				// empty; the next added timer starts it again.
				if (m_OpenedBundlesTimer.Count == 1)
					StartCoroutine("CloseBundleForTime");
			}

			return aBundle;
		}

		/// <summary>
		/// Every half second, subtracts the real time actually elapsed from each timer; iterating
		/// over a copy of the keys lets expired entries be removed inside the loop.
		/// </summary>
		IEnumerator CloseBundleForTime()
		{
			float currentTime;
			while (m_OpenedBundlesTimer.Count > 0)
			{
				currentTime = Time.realtimeSinceStartup;
				yield return new WaitForSeconds(0.5f);
				currentTime = Time.realtimeSinceStartup - currentTime;

				foreach (string bundle in new List<string>(m_OpenedBundlesTimer.Keys))
				{
					m_OpenedBundlesTimer[bundle] = m_OpenedBundlesTimer[bundle] - currentTime;
					if (m_OpenedBundlesTimer[bundle] <= 0)
					{
						m_OpenedBundlesTimer.Remove(bundle);
						TryCloseBundle(bundle);
					}
				}
			}
		}

		// ---------------- ERROR EVENT MANAGEMENT -------------------

		public static event Action<AssetBundleError, string, string> OnAssetBundleError
		{
			add
			{
				m_OnAssetBundleError += value;
			}
			remove
			{
				m_OnAssetBundleError -= value;
			}
		}

		/// <summary>
		/// Raised at the end of every CheckForUpdates run, whatever its outcome.
		/// </summary>
		public static event Action OnCheckForUpdatesDone
		{
			add
			{
				m_OnCheckForUpdatesDone += value;
			}
			remove
			{
				m_OnCheckForUpdatesDone -= value;
			}
		}

		/// <summary>
		/// Raised at the start of UpdateAllBundle, before any download.
		/// </summary>
		public static event Action OnBundleUpdateBegin
		{
			add
			{
				m_OnBundleUpdateBegin += value;
			}
			remove
			{
				m_OnBundleUpdateBegin -= value;
			}
		}

		/// <summary>
		/// Raised when UpdateAllBundle finishes, after FinalizeUpdate if it ran, and also when the
		/// update stopped on a failure.
		/// </summary>
		public static event Action OnBundleUpdateEnd
		{
			add
			{
				m_OnBundleUpdateEnd += value;
			}
			remove
			{
				m_OnBundleUpdateEnd -= value;
			}
		}

		/// <summary>
		/// Raised when PreLoadAllBundle has rebuilt the resource map.
		/// </summary>
		public static event Action OnBundleLoadEnd
		{
			add
			{
				m_OnBundleLoadEnd += value;
			}
			remove
			{
				m_OnBundleLoadEnd -= value;
			}
		}

		/// <summary>
		/// Hands failures to OnAssetBundleError subscribers; with none it only logs a warning, so
		/// these errors do not reach the caller as exceptions.
		/// </summary>
		internal void LogAssetBundleError(AssetBundleError aErrorType, string a_File, string a_Message)
		{
			if (m_OnAssetBundleError != null)
				m_OnAssetBundleError(aErrorType, a_File, a_Message);
			else
				Debug.LogWarning("An Asset bundle failed with error [" + aErrorType + "](" + a_File + ") and message [" + a_Message + "], but nobody is listening for OnAssetBundleError.");
		}

		/// <summary>
		/// A bundle-mapped scene goes through its companion streamed-scene bundle; any other scene
		/// loads by name from the build.
		/// </summary>
		public IEnumerator LoadLevel(RData a_Data)
		{
			if (m_ResourcesInfos.ContainsKey(a_Data))
			{
				yield return this.StartCoroutineAdvanced(LoadStreamedLevel(a_Data));
			}
			else
				yield return Application.LoadLevelAsync(a_Data.name);
		}

		IEnumerator LoadStreamedLevel(RData a_StreamedName)
		{
			// Opens the companion under key + "_StreamedScene" with the parent's version; that
			// entry exists only after FinalizeUpdate recorded a linked scene, and OpenBundle
			// indexes m_BundlesInfo with it.
			UnityEngine.WWW myAssetBundle = OpenBundle(m_ResourcesInfos[a_StreamedName] + "_StreamedScene", m_BundlesInfo[m_ResourcesInfos[a_StreamedName]].m_Version);
			yield return myAssetBundle;

			if(!string.IsNullOrEmpty(myAssetBundle.error))
			{
				Debug.LogError("[ResourcesLoader] LoadStreamedLevel : Unable to load the corresponding streamed scene : " + myAssetBundle.error);
				CloseBundle(m_ResourcesInfos[a_StreamedName] + "_StreamedScene");
				yield break;
			}

			// Reading assetBundle makes Unity load the bundle, which LoadLevelAsync needs to find
			// the streamed scene by name.
			UnityEngine.AssetBundle streamedBundle = myAssetBundle.assetBundle;

			yield return Application.LoadLevelAsync(a_StreamedName.name);

			// The request is released only after the level load completes, keeping the bundle
			// loaded for the whole load.
			CloseBundle(m_ResourcesInfos[a_StreamedName] + "_StreamedScene");
		}

		/// <summary>
		/// Returns this instance as a MonoBehaviour, as IDataLoader requires.
		/// </summary>
		public MonoBehaviour GetInstance()
		{
			return this;
		}
	}
}
