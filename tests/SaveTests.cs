/*
 * Exercises ProfileManager's two save front ends on real files under m_DataPath. InstanceQuick
 * keys each registered manager by file name and writes File_Qu.svg. InstanceAdvanced groups
 * several managers, each with its own id, in Path/File_Ad.svg, and puts user files under
 * User/<profile>. Module plays the part of a game manager: its Load, Save and Reset are the
 * registered callbacks, and m_Version and m_Resets record which of them ran. Tests register first,
 * then save, change values, load and compare. Other tests cover profiles, the backup copy,
 * PlayerPrefs on the web player, damaged files and duplicate registrations.
 */
using System.IO;
using System.Linq;
using System.Text;
using BelmeZa;
using OptimizedSerialization;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SaveTests : TestScene
	{
		/// A manager's data as its save callbacks see it.
		class Module
		{
			public string m_Text;
			public int m_Number;
			/// <summary>
			/// Stays -1 until Load runs, so a test can tell a loaded module from one that was only
			/// reset.
			/// </summary>
			public int m_Version = -1;
			public int m_Resets;

			public Module(string a_Text, int a_Number)
			{
				m_Text = a_Text;
				m_Number = a_Number;
			}

			public void Load(BinaryReader a_Reader, int a_Version)
			{
				m_Version = a_Version;
				// Reads in the same order Save writes: text, then number.
				OptzSerializer<string>.Read(a_Reader, ref m_Text);
				OptzSerializer<int>.Read(a_Reader, ref m_Number);
			}

			public void Save(BinaryWriter a_Writer)
			{
				OptzSerializer<string>.Write(a_Writer, m_Text);
				OptzSerializer<int>.Write(a_Writer, m_Number);
			}

			public void Reset()
			{
				// Clears both values and counts the call, so tests can tell a reset from a load.
				m_Text = null;
				m_Number = 0;
				m_Resets++;
			}

			public void Set(string a_Text, int a_Number)
			{
				m_Text = a_Text;
				m_Number = a_Number;
			}
		}

		static ProfileManager Manager()
		{
			return Build<ProfileManager>("ProfileManager");
		}

		static Module Advanced(string a_Path, string a_File, string a_Id, bool a_User, string a_Text = null, int a_Number = 0, int a_Version = 0)
		{
			Module lModule = new Module(a_Text, a_Number);
			// Registered with the given version and user flag; a true flag puts the file under the
			// current profile's folder.
			ProfileManager.InstanceAdvanced.Register(new SaveMethodGlobal.RegisteredDataFile(a_File, a_Path, a_Id, lModule.Load, lModule.Save, lModule.Reset, a_Version, a_User));
			return lModule;
		}

		static Module Quick(string a_File, string a_Text, int a_Number, int a_Version = 0)
		{
			Module lModule = new Module(a_Text, a_Number);
			// Quick registration has no path or id: the file name alone is the key.
			ProfileManager.InstanceQuick.Register(a_File, lModule.Load, lModule.Save, lModule.Reset, a_Version);
			return lModule;
		}

		string OnDisk(params string[] a_Parts)
		{
			// Joins m_DataPath and the parts with the platform separator.
			return Path.Combine(new[] { m_DataPath }.Concat(a_Parts).ToArray());
		}

		int LogCount(string a_Text)
		{
			// Counts log lines that contain the text anywhere, not exact matches.
			return m_Logs.Count(l => l.Contains(a_Text));
		}

		[Fact]
		public void QuickFile_LoadsBackWithItsVersionAndAMissingFileResets()
		{
			Manager();
			Module lModule = Quick("Quick", "quick-alpha", 4242, 3);
			Assert.True(ProfileManager.InstanceQuick.SaveDataToFile("Quick"));
			// Quick files get the suffix "_Qu" and the extension ".svg".
			Assert.True(File.Exists(OnDisk("Quick_Qu.svg")));
			lModule.Set("changed", 1);
			Assert.True(ProfileManager.InstanceQuick.LoadDataFromFile("Quick"));
			// The load hands back the saved version 3 and does not call Reset.
			Assert.Equal(("quick-alpha", 4242, 3, 0), (lModule.m_Text, lModule.m_Number, lModule.m_Version, lModule.m_Resets));

			File.Delete(OnDisk("Quick_Qu.svg"));
			Assert.False(ProfileManager.InstanceQuick.LoadDataFromFile("Quick"));
			// With the file missing, the load returns false and resets the module once.
			Assert.Equal((null, 0, 1), (lModule.m_Text, lModule.m_Number, lModule.m_Resets));
		}

		[Fact]
		public void AdvancedFile_HoldsSeveralManagersInAFolderAndUserFilesInTheUserFolder()
		{
			ProfileManager lManager = Manager();
			lManager.SelectProfile("Ann");
			// Same folder and file with different ids, so both modules are stored in one file.
			Module lFirst = Advanced("Saves/", "Game", "First", false, "first", 1);
			Module lSecond = Advanced("Saves/", "Game", "Second", false, "second", 2);
			// Path "/" is the data folder itself; with the user flag the file lands in User/Ann.
			Module lUser = Advanced("/", "Progress", "Progress", true, "ann-progress", 3);
			Assert.True(ProfileManager.InstanceAdvanced.SaveDataToFile("Saves/", "Game", false));
			Assert.True(ProfileManager.InstanceAdvanced.SaveDataToFile("/", "Progress", true));
			Assert.True(File.Exists(OnDisk("Saves", "Game_Ad.svg")));
			Assert.True(File.Exists(OnDisk("User", "Ann", "Progress_Ad.svg")));

			lFirst.Set(null, 0);
			lSecond.Set(null, 0);
			lUser.Set(null, 0);
			Assert.True(ProfileManager.InstanceAdvanced.LoadDataFromFile("Saves/", "Game", false));
			Assert.True(ProfileManager.InstanceAdvanced.LoadDataFromFile("/", "Progress", true));
			Assert.Equal(("first", 1), (lFirst.m_Text, lFirst.m_Number));
			Assert.Equal(("second", 2), (lSecond.m_Text, lSecond.m_Number));
			Assert.Equal(("ann-progress", 3), (lUser.m_Text, lUser.m_Number));
		}

		[Fact]
		public void PartialForms_SaveLoadOrResetOneManagerAndKeepTheOther()
		{
			Manager();
			Module lFirst = Advanced("/", "Part", "First", false, "first-old", 1);
			Module lSecond = Advanced("/", "Part", "Second", false, "second-old", 2);
			ProfileManager.InstanceAdvanced.SaveDataToFile("/", "Part", false);

			lFirst.Set("first-new", 10);
			lSecond.Set("second-new", 20);
			// SavePartialFile rewrites only First's block and LoadPartialFromFile reads only
			// Second's, so First keeps its new value in memory and Second gets its old one back.
			Assert.True(ProfileManager.InstanceAdvanced.SavePartialFile("/", "Part", "First", false));
			Assert.True(ProfileManager.InstanceAdvanced.LoadPartialFromFile("/", "Part", "Second", false));
			Assert.Equal(("first-new", "second-old"), (lFirst.m_Text, lSecond.m_Text));

			lFirst.Set(null, 0);
			Assert.True(ProfileManager.InstanceAdvanced.LoadDataFromFile("/", "Part", false));
			// The full load shows that the partial save stored first-new on disk.
			Assert.Equal(("first-new", 10), (lFirst.m_Text, lFirst.m_Number));

			ProfileManager.InstanceAdvanced.ResetPartialFile("/", "Part", "Second", false);
			// ResetPartialFile resets Second only; First's reset count stays 0.
			Assert.Equal((0, 1), (lFirst.m_Resets, lSecond.m_Resets));

			// A file never written gets a full save, as a missing folder does.
			Module lFresh = Advanced("/", "Fresh", "Fresh", false, "fresh", 3);
			// A partial save on a file that does not exist returns false but writes the whole
			// file, as the load after it shows.
			Assert.False(ProfileManager.InstanceAdvanced.SavePartialFile("/", "Fresh", "Fresh", false));
			lFresh.Set(null, 0);
			Assert.True(ProfileManager.InstanceAdvanced.LoadDataFromFile("/", "Fresh", false));
			Assert.Equal("fresh", lFresh.m_Text);
		}

		[Fact]
		public void BackupCopy_IsRefreshedWithThePreviousFileOnlyWhenItExists()
		{
			Manager();
			Module lModule = Quick("Backed", "one", 1);
			ProfileManager.InstanceQuick.SaveDataToFile("Backed");
			// The first save makes no backup, since there is no previous file to copy.
			Assert.False(File.Exists(OnDisk("Backed_QuCopySave.svg")));

			// A stale backup must be replaced by the previous file's bytes on the next save.
			File.WriteAllText(OnDisk("Backed_QuCopySave.svg"), "stale");
			byte[] lFirst = File.ReadAllBytes(OnDisk("Backed_Qu.svg"));
			lModule.Set("two", 2);
			ProfileManager.InstanceQuick.SaveDataToFile("Backed");
			// The backup now holds the first save byte for byte, while the main file holds the new
			// data.
			Assert.Equal(lFirst, File.ReadAllBytes(OnDisk("Backed_QuCopySave.svg")));
			Assert.NotEqual(lFirst, File.ReadAllBytes(OnDisk("Backed_Qu.svg")));
		}

		[Fact]
		public void GlobalCalls_ResetSaveAllAndLoadAllCoverGlobalAndUserFiles()
		{
			ProfileManager lManager = Manager();
			lManager.SelectProfile("Ann");
			Module lGlobal = Quick("Settings", "settings", 5);
			Module lUser = Advanced("/", "Progress", "Progress", true, "progress", 6);
			Module lDotted = Quick("Sound.Fx", "fx", 7);
			// Only the Settings module is reset; the user module is untouched.
			ProfileManager.InstanceQuick.ResetDataFile("Settings", false);
			Assert.Equal((null, 1, 0), (lGlobal.m_Text, lGlobal.m_Resets, lUser.m_Resets));

			lGlobal.Set("settings", 5);
			// SaveAll on each front end writes every file registered with it, global and user
			// alike.
			Assert.True(ProfileManager.InstanceQuick.SaveAll());
			Assert.True(ProfileManager.InstanceAdvanced.SaveAll());
			Assert.True(File.Exists(OnDisk("Settings_Qu.svg")));
			Assert.True(File.Exists(OnDisk("User", "Ann", "Progress_Ad.svg")));

			ProfileManager.InstanceQuick.ResetAllFiles();
			ProfileManager.InstanceAdvanced.ResetAllFiles();
			Assert.Equal((null, null), (lGlobal.m_Text, lUser.m_Text));
			Assert.True(ProfileManager.InstanceQuick.LoadAllFiles());
			Assert.True(ProfileManager.InstanceAdvanced.LoadAllFiles());
			// The dotted name "Sound.Fx" saves and loads like any other file name.
			Assert.Equal(("settings", "progress", "fx"), (lGlobal.m_Text, lUser.m_Text, lDotted.m_Text));
			// None of these calls change the current profile.
			Assert.Equal("Ann", lManager.CurrentUser);
		}

		[Fact]
		public void Unregister_TakesTheManagerOutOfItsFile()
		{
			Manager();
			Module lKept = Advanced("/", "Shared", "Kept", false, "kept", 1);
			Module lGone = new Module("gone", 2);
			SaveMethodGlobal.RegisteredDataFile lInfo = new SaveMethodGlobal.RegisteredDataFile("Shared", "/", "Gone", lGone.Load, lGone.Save, lGone.Reset, 0, false);
			ProfileManager.InstanceAdvanced.Register(lInfo);
			// Registered and unregistered before the save, so the file holds only Kept's block.
			ProfileManager.InstanceAdvanced.Unregister(lInfo);
			ProfileManager.InstanceAdvanced.SaveDataToFile("/", "Shared", false);

			ProfileManager.InstanceAdvanced.Register(lInfo);
			Assert.True(ProfileManager.InstanceAdvanced.LoadDataFromFile("/", "Shared", false));
			// Gone is registered again after the save and finds no block, so it is reset and its
			// version stays -1; Kept loads with version 0.
			Assert.Equal((1, -1), (lGone.m_Resets, lGone.m_Version));
			Assert.Equal(("kept", 0), (lKept.m_Text, lKept.m_Version));

			Quick("Swap", "old", 1);
			// Unregistering by file name frees that name, so a new module can register for it and
			// be the one saved.
			ProfileManager.InstanceQuick.Unregister("Swap", false);
			Module lNew = Quick("Swap", "new", 2);
			ProfileManager.InstanceQuick.SaveDataToFile("Swap");
			lNew.Set(null, 0);
			ProfileManager.InstanceQuick.LoadDataFromFile("Swap");
			Assert.Equal("new", lNew.m_Text);
		}
		[Fact]
		public void SelectProfile_CreatesANewProfileThenLoadsItAndSavesTheList()
		{
			ProfileManager lManager = Manager();
			Module lUser = Advanced("/", "Hero", "Hero", true, "guest", 1);
			// A new profile resets user modules instead of loading them.
			lManager.SelectProfile("Ann");
			Assert.Equal(("Ann", null, 1), (lManager.CurrentUser, lUser.m_Text, lUser.m_Resets));
			lUser.Set("ann-hero", 7);
			ProfileManager.InstanceAdvanced.SaveDataToFile("/", "Hero", true);

			lManager.SelectProfile("Bob");
			// Bob is also new, which makes the second reset.
			Assert.Equal((null, 2), (lUser.m_Text, lUser.m_Resets));
			lManager.SelectProfile("Ann");
			// Ann already exists, so her user file loads and no reset happens.
			Assert.Equal(("ann-hero", 7, 2), (lUser.m_Text, lUser.m_Number, lUser.m_Resets));

			lManager.Reset();
			// Reset followed by LoadDataManager reads the profile list and the current user back
			// from disk.
			lManager.LoadDataManager();
			Assert.Equal("Ann", lManager.CurrentUser);
			Assert.Equal(new[] { "Ann", "Bob" }, lManager.GetProfiles);
		}

		[Fact]
		public void DestroyProfile_RemovesItAndItsFolderClearsTheCurrentUserAndSaves()
		{
			ProfileManager lManager = Manager();
			Advanced("/", "Hero", "Hero", true, "ann-hero", 1);
			lManager.SelectProfile("Bob");
			lManager.SelectProfile("Ann");
			ProfileManager.InstanceAdvanced.SaveDataToFile("/", "Hero", true);
			Assert.True(Directory.Exists(OnDisk("User", "Ann")));

			// Destroy deletes the profile's folder, sets the current user to an empty string and
			// saves the list.
			Assert.True(lManager.DestroyProfile("Ann"));
			Assert.False(Directory.Exists(OnDisk("User", "Ann")));
			Assert.Equal("", lManager.CurrentUser);
			// With no current user, saving a user file returns false.
			Assert.False(ProfileManager.InstanceAdvanced.SaveDataToFile("/", "Hero", true));
			// Destroying a profile that no longer exists returns false.
			Assert.False(lManager.DestroyProfile("Ann"));

			lManager.Reset();
			lManager.LoadDataManager();
			Assert.Equal("", lManager.CurrentUser);
			Assert.Equal(new[] { "Bob" }, lManager.GetProfiles);
		}

		[Fact]
		public void GetProfiles_ListsSavedProfilesAndTheProfileFoldersOnDisk()
		{
			ProfileManager lManager = Manager();
			lManager.SelectProfile("Ann");
			Directory.CreateDirectory(OnDisk("User", "Carl"));
			// Folders under User count as profiles even when they were never selected.
			Assert.Equal(new[] { "Ann", "Carl" }, lManager.GetProfiles);
		}

		[Fact]
		public void WebPlayer_KeepsEachManagerInPlayerPrefsUnderPathAndId()
		{
			// On the web player no files are written; each manager is stored in PlayerPrefs
			// instead.
			Application.isWebPlayer = true;
			Manager();
			Module lFirst = Advanced("/", "Web", "First", false, "web-first", 1, 4);
			Module lSecond = Advanced("/", "Web", "Second", false, "web-second", 2);
			Assert.True(ProfileManager.InstanceAdvanced.SaveDataToFile("/", "Web", false));
			// The key is m_DataPath, "/", the suffixed file name and then the manager's id.
			string lPath = m_DataPath + "/" + "Web_Ad.svg";
			Assert.True(PlayerPrefs.HasKey(lPath + "First") && PlayerPrefs.HasKey(lPath + "Second"));
			Assert.False(File.Exists(OnDisk("Web_Ad.svg")));

			lFirst.Set(null, 0);
			lSecond.Set(null, 0);
			Assert.True(ProfileManager.InstanceAdvanced.LoadDataFromFile("/", "Web", false));
			// First's version 4 is saved with it and comes back on load; Second was registered
			// with 0.
			Assert.Equal(("web-first", 1, 4), (lFirst.m_Text, lFirst.m_Number, lFirst.m_Version));
			Assert.Equal(("web-second", 2), (lSecond.m_Text, lSecond.m_Number));

			lFirst.Set("first-new", 10);
			lSecond.Set("second-new", 20);
			Assert.True(ProfileManager.InstanceAdvanced.LoadPartialFromFile("/", "Web", "Second", false));
			// A partial load reads only Second's key, so First keeps its in-memory value.
			Assert.Equal(("first-new", "web-second"), (lFirst.m_Text, lSecond.m_Text));
		}

		[Fact]
		public void Restart_FilesWrittenInOneRunLoadInTheNext()
		{
			Manager().SelectProfile("Ann");
			Quick("Options", "loud", 9);
			Advanced("/", "Hero", "Hero", true, "ann-hero", 3);
			Assert.True(ProfileManager.InstanceQuick.SaveAll() && ProfileManager.InstanceAdvanced.SaveAll());

			// Engine.Reset drops the scene and the registrations, but the files stay on disk, so
			// the next manager reads back the profile list and current user.
			Engine.Reset();
			ProfileManager lManager = Manager();
			Assert.Equal("Ann", lManager.CurrentUser);
			Assert.Equal(new[] { "Ann" }, lManager.GetProfiles);
			Module lOptions = Quick("Options", null, 0);
			Module lHero = Advanced("/", "Hero", "Hero", true);
			Assert.True(ProfileManager.InstanceQuick.LoadAllFiles() && ProfileManager.InstanceAdvanced.LoadAllFiles());
			Assert.Equal(("loud", 9), (lOptions.m_Text, lOptions.m_Number));
			Assert.Equal(("ann-hero", 3), (lHero.m_Text, lHero.m_Number));
		}

		[Fact]
		public void SavedFiles_HoldNoSavedValueInPlainForm()
		{
			Manager().SelectProfile("Zelda-profile");
			// Writes a recognizable text and number, whose raw bytes the checks below search for.
			Quick("Secret", "plain-secret-text", 0x5A17C0DE);
			ProfileManager.InstanceQuick.SaveDataToFile("Secret");
			byte[] lFile = File.ReadAllBytes(OnDisk("Secret_Qu.svg"));
			// The profile list lives in BaseGlobalFile_Ad.svg, so the profile name is searched for
			// there.
			byte[] lGlobal = File.ReadAllBytes(OnDisk("BaseGlobalFile_Ad.svg"));
			Assert.False(Contains(lFile, Encoding.UTF8.GetBytes("plain-secret")));
			// BitConverter gives the number's bytes in the machine's byte order, as an unprocessed
			// write would lay them out.
			Assert.False(Contains(lFile, System.BitConverter.GetBytes(0x5A17C0DE)));
			Assert.False(Contains(lGlobal, Encoding.UTF8.GetBytes("Zelda")));
		}

		static bool Contains(byte[] a_Data, byte[] a_Part)
		{
			// Tries every start index where the part still fits, so data of length n and a part of
			// length m give n - m + 1 positions; an empty part matches at index 0.
			for (int i = 0; i + a_Part.Length <= a_Data.Length; ++i)
			{
				if (a_Data.Skip(i).Take(a_Part.Length).SequenceEqual(a_Part))
					return true;
			}
			return false;
		}

		[Fact]
		public void MissingModule_IsResetWhenTheFileIsLoaded()
		{
			Manager();
			// Old is saved before Added exists, so the file has no block for Added.
			Module lOld = Advanced("/", "Grow", "Old", false, "old", 1);
			ProfileManager.InstanceAdvanced.SaveDataToFile("/", "Grow", false);
			// Added is registered after the save; on load it finds no block, so it is reset and
			// keeps version -1, while Old loads without a reset.
			Module lAdded = Advanced("/", "Grow", "Added", false, "added", 2);
			lOld.Set(null, 0);
			Assert.True(ProfileManager.InstanceAdvanced.LoadDataFromFile("/", "Grow", false));
			Assert.Equal(("old", 0), (lOld.m_Text, lOld.m_Resets));
			Assert.Equal((null, 1, -1), (lAdded.m_Text, lAdded.m_Resets, lAdded.m_Version));
		}

		[Fact]
		public void DamagedFile_LogsAnErrorAndReturnsFalse()
		{
			Manager();
			Module lModule = Advanced("/", "Broken", "Broken", false, "intact", 1);
			ProfileManager.InstanceAdvanced.SaveDataToFile("/", "Broken", false);
			byte[] lBytes = File.ReadAllBytes(OnDisk("Broken_Ad.svg"));
			// Flips one bit of the last byte so the file no longer reads back.
			lBytes[lBytes.Length - 1] ^= 0x40;
			File.WriteAllBytes(OnDisk("Broken_Ad.svg"), lBytes);
			lModule.Set("memory", 2);
			m_Logs.Clear();

			Assert.False(ProfileManager.InstanceAdvanced.LoadDataFromFile("/", "Broken", false));
			Assert.False(ProfileManager.InstanceAdvanced.LoadPartialFromFile("/", "Broken", "Broken", false));
			// The full load and the partial load each log the error once, and the module keeps its
			// in-memory values because Load never runs.
			Assert.Equal(2, LogCount("Some data can't be read in file : Broken_Ad"));
			Assert.Equal(("memory", -1), (lModule.m_Text, lModule.m_Version));
		}

		[Fact]
		public void Duplicates_AreRefusedAndTheFirstStays()
		{
			ProfileManager lManager = Manager();
			m_Logs.Clear();
			Module lFirst = Advanced("/", "Twice", "Same", false, "first", 1);
			// Same path, file and id as the line before, so this registration is refused with a
			// log, as is the repeated quick one.
			Module lSecond = Advanced("/", "Twice", "Same", false, "second", 2);
			Quick("TwiceQuick", "quick", 1);
			Quick("TwiceQuick", "quick", 1);
			Assert.Equal(2, LogCount("already have a manager"));
			// A second ProfileManager is refused, so Build's result compares equal to null and the
			// first stays Instance.
			Assert.True(Manager() == null);
			Assert.Same(lManager, ProfileManager.Instance);

			Assert.True(ProfileManager.InstanceAdvanced.SaveDataToFile("/", "Twice", false));
			lFirst.Set(null, 0);
			ProfileManager.InstanceAdvanced.LoadDataFromFile("/", "Twice", false);
			Assert.Equal(("first", 0), (lFirst.m_Text, lFirst.m_Version));
			// Only First's data was saved and loaded back; Second's callbacks never ran, so its
			// version stays -1.
			Assert.Equal(("second", -1), (lSecond.m_Text, lSecond.m_Version));
		}
	}
}
