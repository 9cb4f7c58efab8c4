using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using BelmeZa;
using ObreVik;
using OptimizedSerialization;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class BundleTests : TestScene
	{
		readonly string m_Server;
		/// <summary>
		/// The resource path prefix of every published prefab; RData built on it can only resolve
		/// through a bundle.
		/// </summary>
		readonly string m_Path;
		readonly AssetBundleSettings m_Settings;
		readonly List<string> m_Events = new List<string>();

		public BundleTests()
		{
			// The bundle server is a folder of this test; its resources have a path no RData of the game has.
			m_Server = Path.Combine(m_DataPath, "Server");
			Directory.CreateDirectory(Path.Combine(m_Server, "List"));
			m_Path = "Bundled/" + Path.GetFileName(m_DataPath);
			m_Settings = ScriptableObject.CreateInstance<AssetBundleSettings>();
			// The manifest lives under List/, so the root points there; bundles sit in sibling
			// V<version> folders, as ServerFile builds them.
			m_Settings.m_AssetsBundleRoot = "file://" + m_Server + "/List/";
			// Compared against a manifest's minimum app version: a minimum of 3 makes this app
			// deprecated (see Check_ReportsDeprecatedAppBadAndMissingManifests).
			m_Settings.mAppVersion = 2;
			// The loader's events are static, so every one subscribed here is removed again in
			// Dispose.
			ResourcesLoader.OnAssetBundleError += OnError;
			ResourcesLoader.OnCheckForUpdatesDone += OnChecked;
			ResourcesLoader.OnBundleUpdateBegin += OnUpdateBegin;
			ResourcesLoader.OnBundleUpdateEnd += OnUpdateEnd;
			ResourcesLoader.OnBundleLoadEnd += OnLoadEnd;
		}

		public override void Dispose()
		{
			ResourcesLoader.OnAssetBundleError -= OnError;
			ResourcesLoader.OnCheckForUpdatesDone -= OnChecked;
			ResourcesLoader.OnBundleUpdateBegin -= OnUpdateBegin;
			ResourcesLoader.OnBundleUpdateEnd -= OnUpdateEnd;
			ResourcesLoader.OnBundleLoadEnd -= OnLoadEnd;
			// base.Dispose runs last, after the handlers are gone, so teardown events are not
			// recorded.
			base.Dispose();
		}

		void OnError(ResourcesLoader.AssetBundleError a_Error, string a_File, string a_Message)
		{
			m_Events.Add(a_Error.ToString());
		}

		void OnChecked()
		{
			m_Events.Add("Checked");
		}

		void OnUpdateBegin()
		{
			m_Events.Add("Begin");
		}

		void OnUpdateEnd()
		{
			m_Events.Add("End");
		}

		void OnLoadEnd()
		{
			m_Events.Add("Loaded");
		}

		/// The logged messages that tell of bundles.
		List<string> BundleLogs
		{
			// m_Logs comes from TestScene; only messages containing "bundle" are kept.
			get { return m_Logs.FindAll(l => l.Contains("bundle")); }
		}

		/// The managers of a run: the profile manager that saves and the loader, kept across levels.
		static ResourcesLoader Launch(float a_OpenTimer = 10f)
		{
			// Both managers survive level loads, which the LoadLevel test depends on; the frame
			// after lets them start.
			Object.DontDestroyOnLoad(Build<ProfileManager>("ProfileManager"));
			ResourcesLoader lLoader = Build<ResourcesLoader>("ResourcesLoader", l => l.m_DefaultOpenTimer = a_OpenTimer);
			Object.DontDestroyOnLoad(lLoader);
			Engine.Frame();
			return lLoader;
		}

		/// Ends the run: every scene object is destroyed.
		static void Quit(ResourcesLoader a_Loader)
		{
			// Destroying both managers lets a later Launch start from nothing but what was saved
			// to disk.
			Object.Destroy(a_Loader.gameObject);
			Object.Destroy(ProfileManager.Instance.gameObject);
			Engine.Frame();
		}

		/// Runs frames until the loader fired a_Event, and returns the events fired so far (cleared).
		List<string> RunUntil(string a_Event)
		{
			// Fails the test if the event does not arrive within 20 frames; the copy is returned
			// before the record is cleared.
			Assert.True(Engine.RunUntil(() => m_Events.Contains(a_Event), 20));
			List<string> lEvents = new List<string>(m_Events);
			m_Events.Clear();
			return lEvents;
		}

		List<string> Check(ResourcesLoader a_Loader)
		{
			a_Loader.CheckForUpdates(m_Settings);
			return RunUntil("Checked");
		}

		List<string> Update(ResourcesLoader a_Loader)
		{
			a_Loader.UpdateAllBundle();
			return RunUntil("End");
		}

		/// An RData of this test's resources as a bundle's config lists it: GUID and value.
		RData Resource(string a_Name)
		{
			MemoryStream lStream = new MemoryStream();
			BinaryWriter lWriter = new BinaryWriter(lStream);
			// The key m_Path/name is written first and the RDataValue second, the order ReadBinary
			// reads them back into an RData.
			OptzSerializer<string>.Write(lWriter, m_Path + "/" + a_Name);
			OptzSerializerClass<RDataValue>.Write(lWriter, new RDataValue(m_Path, a_Name, typeof(GameObject)));
			lStream.Position = 0;
			return (RData)((IOptzSerializable)new RData()).ReadBinary(new BinaryReader(lStream));
		}

		string ServerFile(string a_Path, int a_Version)
		{
			return m_Server + "/V" + a_Version + "/" + a_Path;
		}

		/// Publishes a bundle: a zip archive of the named resources and its IGLOO_CONFIG.
		BundleInfos Publish(string a_Path, int a_Version, params string[] a_Names)
		{
			MemoryStream lZip = new MemoryStream();
			// leaveOpen is true so lZip stays usable; disposing the archive writes its directory,
			// which is why ToArray comes after the using block.
			using (ZipArchive lArchive = new ZipArchive(lZip, ZipArchiveMode.Create, true))
			{
				List<BundleData> lConfig = new List<BundleData>();
				foreach (string lName in a_Names)
				{
					lConfig.Add(new BundleData(Resource(lName)));
					// The entries are empty; only their names and the config matter to the tests.
					lArchive.CreateEntry(lName + ".prefab");
				}
				using (BinaryWriter lWriter = new BinaryWriter(lArchive.CreateEntry("IGLOO_CONFIG.bytes").Open()))
					OptzSerializerClass<List<BundleData>, BundleData>.Write(lWriter, lConfig);
			}
			byte[] lBytes = lZip.ToArray();
			Directory.CreateDirectory(m_Server + "/V" + a_Version);
			File.WriteAllBytes(ServerFile(a_Path, a_Version), lBytes);
			// The size feeds UpdateSize; the MD5 lets the loader verify downloads and reuse of
			// Temp files.
			return new BundleInfos(a_Path, a_Version, lBytes.Length, FilesUtils.GetFileMD5(lBytes), false, 0, string.Empty);
		}

		/// Links a streamed scene, published beside the bundle, to it.
		BundleInfos WithScene(BundleInfos a_Bundle)
		{
			byte[] lBytes = System.Text.Encoding.UTF8.GetBytes("scene of " + a_Bundle.m_Path);
			// The scene sits beside its bundle with ".unity3d" for ".assetbundle":
			// hero-1.assetbundle in V1 gives V1/hero-1.unity3d.
			File.WriteAllBytes(ServerFile(a_Bundle.m_Path, a_Bundle.m_Version).Replace(".assetbundle", ".unity3d"), lBytes);
			a_Bundle.m_LinkedToStreamedScene = true;
			a_Bundle.m_StreamedSceneSize = lBytes.Length;
			a_Bundle.m_SceneMD5 = FilesUtils.GetFileMD5(lBytes);
			return a_Bundle;
		}

		/// Publishes the list of bundles (the manifest).
		void Manifest(int a_BundleVersion, int a_MinimumAppVersion, params BundleInfos[] a_Bundles)
		{
			AssetBundeData lManifest = new AssetBundeData();
			lManifest.m_AssetBundleInfos.AddRange(a_Bundles);
			lManifest.m_MinimumAppVersion = a_MinimumAppVersion;
			lManifest.m_BundleVersion = a_BundleVersion;
			lManifest.ComputeSize();
			// File.Create overwrites, so each call replaces the manifest the loader will fetch
			// next.
			using (BinaryWriter lWriter = new BinaryWriter(File.Create(m_Server + "/List/" + m_Settings.m_AssetsBundleName)))
				OptzSerializerClass<AssetBundeData>.Write(lWriter, lManifest);
		}

		/// Loads a resource of this test through RData.Load, as the game does, and gives its target.
		Object Load(string a_Name)
		{
			RData lData = new RData(m_Path, a_Name, typeof(GameObject));
			lData.Load();
			// The RunUntil result is ignored on purpose, so an unresolvable resource yields a null
			// target that tests can assert on.
			Engine.RunUntil(() => lData.IsLoaded, 10);
			Object lTarget = lData.target;
			// The reference taken before Dispose is what gets returned; the RData itself is
			// released.
			lData.Dispose();
			return lTarget;
		}

		[Fact]
		public void ResourcesLoader_ChecksUpdatesAndLoadsFromBundles()
		{
			GameObject lPrefab = Resources.NewPrefab("Screens/PopUp");
			ResourcesLoader lLoader = Launch();
			BundleInfos lHero = Publish("hero-1.assetbundle", 1, "Hero");
			BundleInfos lItems = Publish("items-1.assetbundle", 1, "Sword", "Shield");
			Manifest(1, 0, lHero, lItems);

			Assert.Equal(new[] { "Checked" }, Check(lLoader));
			// Nothing is installed yet, so both bundles are queued and UpdateSize is the sum of
			// their zip sizes.
			Assert.Equal(lHero.m_Size + lItems.m_Size, lLoader.UpdateSize);
			Assert.Equal(new[] { "Begin", "End" }, Update(lLoader));
			Assert.Equal(1f, lLoader.DownloadProgress);
			// AssetBundleVersion comes from the manifest's first argument, not from the bundles'
			// versions.
			Assert.Equal(1, lLoader.AssetBundleVersion);
			Assert.True(File.Exists(m_DataPath + "/SavedAssets/items-1.assetbundle"));

			Assert.Equal("Hero", Load("Hero").name);
			Assert.Equal("Shield", Load("Shield").name);
			// Resources has no Hero prefab, so the loaded Hero can only have come from the bundle.
			Assert.Null(Resources.Load(m_Path + "/Hero"));
			RData lPopUp = GameEnums.SCREEN.POP_UP.ToRData();
			lPopUp.Load();
			Assert.True(Engine.RunUntil(() => lPopUp.IsLoaded, 10));
			// PopUp has no bundle and still loads from Resources.
			Assert.Same(lPrefab, lPopUp.target);
			lPopUp.Dispose();
		}

		[Fact]
		public void Check_QueuesNewAndHigherVersionsAndUpdateRemovesUnlisted()
		{
			GameObject lBuiltIn = Resources.NewPrefab(m_Path + "/Old");
			ResourcesLoader lLoader = Launch();
			Manifest(1, 0, Publish("hero-1.assetbundle", 1, "Hero"), Publish("keep-1.assetbundle", 1, "Keep"), Publish("old-1.assetbundle", 1, "Old"));
			Check(lLoader);
			Update(lLoader);
			// An installed bundle overrides a built-in prefab with the same path.
			Assert.NotSame(lBuiltIn, Load("Old"));

			BundleInfos lHero = Publish("hero-2.assetbundle", 2, "Hero", "Sword");
			BundleInfos lNew = Publish("new-2.assetbundle", 2, "New");
			// keep-1 stays at version 1, so only hero-2 and new-2 are queued; old-1 is no longer
			// listed.
			Manifest(2, 0, lHero, Publish("keep-1.assetbundle", 1, "Keep"), lNew);
			Check(lLoader);
			Assert.Equal(lHero.m_Size + lNew.m_Size, lLoader.UpdateSize);
			Update(lLoader);

			Assert.Equal(2, lLoader.AssetBundleVersion);
			Assert.Equal("Sword", Load("Sword").name);
			Assert.Equal("New", Load("New").name);
			Assert.Equal("Keep", Load("Keep").name);
			// Removing the unlisted old-1 bundle lets the built-in Old prefab show through again.
			Assert.Same(lBuiltIn, Load("Old"));
			Assert.False(File.Exists(m_DataPath + "/SavedAssets/old-1.assetbundle"));
		}

		[Fact]
		public void Check_OnlyQueuesIncludedBundlesAndKeepsExcludedOnes()
		{
			ResourcesLoader lLoader = Launch();
			Manifest(1, 0, Publish("hero-1.assetbundle", 1, "Hero"), Publish("other-1.assetbundle", 1, "Other"));
			Check(lLoader);
			Update(lLoader);

			// An entry here is matched against bundle file names: "^her" matches hero-2 but not
			// other-2.
			m_Settings.m_IncludedAssetbundles.Add("^her");
			BundleInfos lHero = Publish("hero-2.assetbundle", 2, "Hero", "Sword");
			Manifest(2, 0, lHero, Publish("other-2.assetbundle", 2, "Other", "Axe"));
			Check(lLoader);
			Assert.Equal(lHero.m_Size, lLoader.UpdateSize);
			Update(lLoader);

			Assert.Equal("Sword", Load("Sword").name);
			Assert.Equal("Other", Load("Other").name);
			// other-2 was not queued, so other-1 stays installed and Axe, which only other-2 has,
			// is not found.
			Assert.Null(Load("Axe"));
		}

		[Fact]
		public void Check_ReportsDeprecatedAppBadAndMissingManifests()
		{
			ResourcesLoader lLoader = Launch();
			BundleInfos lHero = Publish("hero-1.assetbundle", 1, "Hero");
			Manifest(1, 0, lHero);
			Check(lLoader);

			Manifest(2, 3, Publish("hero-2.assetbundle", 2, "Hero"));
			// Minimum 3 is above mAppVersion 2, so the error comes first and Checked still fires.
			Assert.Equal(new[] { "DeprecatedApplication", "Checked" }, Check(lLoader));
			// A rejected manifest leaves UpdateSize as the previous check set it.
			Assert.Equal(lHero.m_Size, lLoader.UpdateSize);

			File.WriteAllBytes(m_Server + "/List/" + m_Settings.m_AssetsBundleName, new byte[0]);
			// An empty manifest fails to parse and a missing one fails to download; each check
			// still ends with Checked.
			Assert.Equal(new[] { "ParsingBinaryFailed", "Checked" }, Check(lLoader));
			File.Delete(m_Server + "/List/" + m_Settings.m_AssetsBundleName);
			Assert.Equal(new[] { "DownloadFailed", "Checked" }, Check(lLoader));

			// With no error handler left, the loader logs the error instead, which the log assert
			// looks for.
			ResourcesLoader.OnAssetBundleError -= OnError;
			Check(lLoader);
			Assert.Contains(BundleLogs, l => l.Contains("nobody is listening"));
		}

		[Fact]
		public void Update_FailedDownloadStopsAndLeavesTheConfig()
		{
			ResourcesLoader lLoader = Launch();
			Manifest(1, 0, Publish("hero-1.assetbundle", 1, "Hero"), Publish("old-1.assetbundle", 1, "Old"));
			Check(lLoader);
			Update(lLoader);

			BundleInfos lMissing = Publish("new-2.assetbundle", 2, "New");
			// The manifest lists new-2, but its file is gone from the server, so its download must
			// fail.
			File.Delete(ServerFile(lMissing.m_Path, 2));
			Manifest(2, 0, Publish("hero-2.assetbundle", 2, "Hero", "Sword"), lMissing);
			Check(lLoader);
			Assert.Equal(new[] { "Begin", "DownloadFailed", "End" }, Update(lLoader));

			// A failed update installs nothing: the version stays 1, hero-2 and its Sword stay
			// out, and old-1 is not removed.
			Assert.Equal(1, lLoader.AssetBundleVersion);
			Assert.Null(Load("Sword"));
			Assert.Equal("Old", Load("Old").name);
			Assert.True(File.Exists(m_DataPath + "/SavedAssets/hero-1.assetbundle"));
			// The downloaded hero-2 stays in Temp for a later attempt.
			Assert.True(File.Exists(m_DataPath + "/SavedAssets/Temp/hero-2.assetbundle"));
		}

		[Fact]
		public void Update_ReusesATempFileOnlyWhenItsMD5Matches()
		{
			ResourcesLoader lLoader = Launch();
			BundleInfos lHero = WithScene(Publish("hero-1.assetbundle", 1, "Hero"));
			BundleInfos lOther = Publish("other-1.assetbundle", 1, "Other");
			Manifest(1, 0, lHero, lOther);
			Directory.CreateDirectory(m_DataPath + "/SavedAssets/Temp");
			// The hero files exist only in Temp after this move, so a successful update proves
			// they were reused.
			foreach (string lFile in new[] { "hero-1.assetbundle", "hero-1.unity3d" })
				File.Move(ServerFile(lFile, 1), m_DataPath + "/SavedAssets/Temp/" + lFile);
			// This Temp file's MD5 cannot match, so other-1 must be downloaded again from the
			// server, where it still is.
			File.WriteAllText(m_DataPath + "/SavedAssets/Temp/other-1.assetbundle", "stale");

			Check(lLoader);
			Assert.Equal(new[] { "Begin", "End" }, Update(lLoader));
			Assert.Equal("Hero", Load("Hero").name);
			Assert.Equal("Other", Load("Other").name);
		}

		[Fact]
		public void OpenTimer_ClosesTheBundleAfterALoad()
		{
			// An open timer of 1 keeps a bundle open after a load and closes it once the timer
			// runs out.
			ResourcesLoader lLoader = Launch(1f);
			Manifest(1, 0, Publish("hero-1.assetbundle", 1, "Hero"));
			Check(lLoader);
			Update(lLoader);
			RData lHero = new RData(m_Path, "Hero", typeof(GameObject));
			// Nothing is open yet, so GetResources finds nothing; one bundle message has been
			// logged by then.
			Assert.Null(lLoader.GetResources(lHero));
			Assert.Single(BundleLogs);

			lHero.Load();
			Assert.True(Engine.RunUntil(() => lHero.IsLoaded, 10));
			Engine.Frames(30);
			// 30 frames after the load the bundle is still open; 60 frames later it has closed and
			// a second bundle message is logged.
			Assert.Equal("Hero", lLoader.GetResources(lHero).name);
			Engine.Frames(60);
			Assert.Null(lLoader.GetResources(lHero));
			Assert.Equal(2, BundleLogs.Count);
			// The loaded target outlives the closing of its bundle.
			Assert.Equal("Hero", lHero.target.name);
			lHero.Dispose();
		}

		[Fact]
		public void LoadConfig_RestoresTheInstalledBundlesInALaterRun()
		{
			ResourcesLoader lLoader = Launch();
			Manifest(3, 0, Publish("hero-1.assetbundle", 1, "Hero"));
			Check(lLoader);
			Update(lLoader);
			Quit(lLoader);

			lLoader = Launch();
			// The fresh loader is expected to report no local config before LoadConfig reads what
			// the earlier run saved.
			Assert.False(lLoader.LocalConfigExist);
			lLoader.LoadConfig();
			// The restored version is the manifest's 3, not the bundle's 1.
			Assert.Equal(3, lLoader.AssetBundleVersion);
			lLoader.PreLoadAllBundle();
			// The bundles are not usable again until PreLoadAllBundle signals Loaded.
			Assert.Equal(new[] { "Loaded" }, RunUntil("Loaded"));
			Assert.Equal("Hero", Load("Hero").name);
		}

		[Fact]
		public void LoadLevel_MappedSceneGoesThroughItsStreamedScene()
		{
			bool lArena = false;
			// The callback records that Arena was loaded through the registered level.
			Application.RegisterLevel("Arena", () => lArena = true);
			ResourcesLoader lLoader = Launch();
			Manifest(1, 0, WithScene(Publish("arena-1.assetbundle", 1, "Arena")));
			Check(lLoader);
			Update(lLoader);

			// An RData whose bundle is linked to a streamed scene loads that scene as a level.
			Data.LoadLevel(new RData(m_Path, "Arena", typeof(GameObject)));
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Arena", 10));
			Assert.True(lArena);
			// A level with no bundle loads directly.
			Data.LoadLevel(new RData("Levels", "Menu", typeof(GameObject)));
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Menu", 10));

			string lScene = m_DataPath + "/SavedAssets/arena-1.unity3d";
			// With the scene file gone, loading Arena does nothing and the current level stays
			// Menu.
			File.Move(lScene, lScene + ".away");
			Data.LoadLevel(new RData(m_Path, "Arena", typeof(GameObject)));
			Engine.Frames(5);
			Assert.Equal("Menu", Application.loadedLevelName);

			// Put back, as a later update installs it: the streamed scene is opened afresh.
			File.Move(lScene + ".away", lScene);
			Data.LoadLevel(new RData(m_Path, "Arena", typeof(GameObject)));
			Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Arena", 10));
		}
	}
}
