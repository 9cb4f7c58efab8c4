/*
 * Drives an AudioManager subclass through loading, volume changes, removal and swapping of sound
 * banks, and checks the results by what its overridden hooks record. BankManager takes each cloned
 * bank's Runner as the controller and writes every volume and unload hook to m_Calls as "volume
 * <name> <value>" or "unload <name>", so the order of those strings is the order in which the
 * hooks ran. Each test builds the manager through Manager, which first makes a Runner prefab for
 * each of the three bank names. It then loads banks through Load or the manager's own calls, waits
 * for the OnLoaded callback, and compares callbacks, child counts, hook calls and log entries.
 */
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// A game's audio manager: its controller is the bank's Runner; the hooks are recorded.
	public class BankManager : AudioManager
	{
		/// <summary>
		/// Hooks in the order they ran; tests clear it between phases so that only the calls of the
		/// next step are compared.
		/// </summary>
		public readonly List<string> m_Calls = new List<string>();

		protected override Object GetController(RData a_Name, GameObject a_InstanceBank)
		{
			return a_InstanceBank.GetComponent<Runner>();
		}

		protected override void SpecifyVolumeObject(Object a_Object, float a_ValueVolume)
		{
			m_Calls.Add("volume " + a_Object.name + " " + a_ValueVolume);
		}

		protected override void UnloadController(Object a_Object)
		{
			m_Calls.Add("unload " + a_Object.name);
		}
	}

	public class AudioTests : TestScene
	{
		/// <summary>
		/// Static, so the three dictionary entries are added once, when the class is first used,
		/// not once per test.
		/// </summary>
		static readonly RData s_Main = Bank("MainBank");
		static readonly RData s_Sfx = Bank("SfxBank");
		static readonly RData s_Other = Bank("OtherBank");

		/// A bank's RData, added to the dictionary as the game's data would list it.
		static RData Bank(string a_Name)
		{
			// The dictionary key is the folder and the name joined with no separator, e.g.
			// "AudioMainBank".
			RDataDictionary.AddValue("Audio" + a_Name, new RDataValue("Audio", a_Name, typeof(GameObject)));
			return new RData("Audio", a_Name, typeof(GameObject));
		}

		readonly List<RData> m_Loaded = new List<RData>();

		void OnLoaded(RData a_Bank)
		{
			m_Loaded.Add(a_Bank);
		}

		BankManager Manager(params AudioManager.AudioInfo[] a_Banks)
		{
			// The prefab paths join the same folder and names as the RData values, with a slash,
			// e.g. "Audio/MainBank".
			foreach (string lName in new[] { "MainBank", "SfxBank", "OtherBank" })
				Prefab<Runner>("Audio/" + lName);
			return Build<BankManager>("Audio", m =>
			{
				m.m_Category = new[] { "MUSIC", "SFX" };
				m.m_PathPrefabs = a_Banks;
			});
		}

		void Load(BankManager a_Manager, bool a_UnloadImmediate, params RData[] a_Banks)
		{
			// Counted before the call, so the wait below needs one callback more than were already
			// seen, and earlier loads cannot satisfy it.
			int lCount = m_Loaded.Count;
			// The first bank is passed alone and the rest as an array; for a single bank,
			// GetRange(1, 0) gives an empty array.
			a_Manager.LoadSoundcontroller(a_Banks[0], OnLoaded, a_UnloadImmediate, new List<RData>(a_Banks).GetRange(1, a_Banks.Length - 1).ToArray());
			// Fails the test if no new callback arrives within the limit of 10 given to RunUntil.
			Assert.True(Engine.RunUntil(() => m_Loaded.Count > lCount, 10));
		}

		[Fact]
		public void AudioManager_LoadsTheBanksUnderItByCategory()
		{
			BankManager lManager = Manager(new AudioManager.AudioInfo(s_Main, "MUSIC"), new AudioManager.AudioInfo(s_Sfx, "SFX"));
			Load(lManager, true, s_Main, s_Sfx);
			// Only the first bank's callback is recorded, although both banks are loaded under the
			// manager.
			Assert.Equal(new[] { s_Main }, m_Loaded);
			Assert.Equal(2, lManager.transform.childCount);
			Assert.Same(lManager.transform, ((Runner)lManager.CurrentAudioControllers[s_Sfx]).transform.parent);
			Assert.False(s_Main.IsLoaded || s_Sfx.IsLoaded);
			Assert.Equal(new[] { "volume MainBank(Clone) 1", "volume SfxBank(Clone) 1" }, lManager.m_Calls);

			lManager.m_Calls.Clear();
			lManager.SetVolumeCategory("SFX", 0.5f);
			lManager.RemoveSoundController(s_Main);
			Engine.Frame();
			// After MainBank is removed and a frame has passed, setting MUSIC reaches no bank, so
			// the list ends with the unload.
			lManager.SetVolumeCategory("MUSIC", 0.2f);
			Assert.Equal(new[] { "volume SfxBank(Clone) 0.5", "unload MainBank(Clone)" }, lManager.m_Calls);
			Assert.Equal(1, lManager.transform.childCount);
			// A second manager is refused: Build gives null and Instance stays the first one.
			Assert.True(Build<BankManager>("Second") == null);
			Assert.Same(lManager, AudioManager.Instance);
			Assert.Empty(m_Logs);
		}

		[Fact]
		public void AudioManager_AddsOneBankAndRefusesAnEmptyNameOrCategory()
		{
			BankManager lManager = Manager(new AudioManager.AudioInfo(s_Main, "MUSIC"));
			// The SFX volume is set before any SFX bank exists; the bank added later still gets
			// 0.5 from it.
			lManager.SetVolumeCategory("SFX", 0.5f);
			lManager.AddNewSoundController(new RData(), "SFX", OnLoaded);
			lManager.AddNewSoundController(s_Other, "", OnLoaded);
			// The empty RData and the empty category are each refused with one log entry.
			Assert.Equal(2, m_Logs.Count);
			lManager.AddNewSoundController(s_Other, "SFX", OnLoaded);
			// s_Main keeps the MUSIC category it was listed with, so it gets volume 1.
			lManager.AddSoundController(s_Main, OnLoaded);
			Assert.True(Engine.RunUntil(() => m_Loaded.Count == 2, 10));
			Assert.Equal(new[] { "volume OtherBank(Clone) 0.5", "volume MainBank(Clone) 1" }, lManager.m_Calls);
			Assert.Equal(2, lManager.transform.childCount);
			s_Main.Dispose();
			s_Other.Dispose();
		}

		[Fact]
		public void AudioManager_SwapUnloadsTheOldBanksAtOnceOrOnceTheNewAreIn()
		{
			BankManager lManager = Manager(new AudioManager.AudioInfo(s_Main, "MUSIC"), new AudioManager.AudioInfo(s_Other, "MUSIC"));
			Load(lManager, true, s_Main);
			lManager.m_Calls.Clear();
			Load(lManager, false, s_Other);
			// With unloadImmediate false, the old bank is unloaded only after the new one has had
			// its volume set.
			Assert.Equal(new[] { "volume OtherBank(Clone) 1", "unload MainBank(Clone)" }, lManager.m_Calls);

			lManager.m_Calls.Clear();
			lManager.LoadSoundcontroller(s_Main, OnLoaded, true);
			// With true, the old bank is unloaded during the call itself, before any waiting.
			Assert.Equal(new[] { "unload OtherBank(Clone)" }, lManager.m_Calls);
			// Three callbacks in all: MainBank, OtherBank, then MainBank again.
			Assert.True(Engine.RunUntil(() => m_Loaded.Count == 3, 10));
			Engine.Frame();
			Assert.Equal(1, lManager.transform.childCount);
			lManager.SetVolumeCategory("MUSIC", 0.5f);
			Assert.Equal("volume MainBank(Clone) 0.5", lManager.m_Calls[lManager.m_Calls.Count - 1]);
			Assert.Empty(m_Logs);
		}

		[Fact]
		public void AudioManager_BankListedTwiceKeepsItsFirstCategoryAndLoadsOnce()
		{
			BankManager lManager = Manager(new AudioManager.AudioInfo(s_Main, "MUSIC"), new AudioManager.AudioInfo(s_Main, "SFX"));
			// The second listing of s_Main gives one log entry when the manager is built.
			Assert.Single(m_Logs);
			Load(lManager, true, s_Main, s_Main);
			Engine.Frame();
			Assert.Equal(new[] { s_Main }, m_Loaded);
			Assert.Equal(1, lManager.transform.childCount);
			Assert.False(s_Main.IsLoaded);
			lManager.SetVolumeCategory("SFX", 0.5f);
			lManager.SetVolumeCategory("MUSIC", 0.2f);
			Assert.Equal("volume MainBank(Clone) 0.2", lManager.m_Calls[lManager.m_Calls.Count - 1]);
			// Two calls: volume 1 at load and the 0.2 for MUSIC; the SFX call reaches no bank.
			Assert.Equal(2, lManager.m_Calls.Count);
		}
	}
}
