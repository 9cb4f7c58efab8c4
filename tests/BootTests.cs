/*
 * Tests the boot path in four parts. ManagerLauncher spawns the manager prefabs listed as RData
 * under itself and raises its static OnManagersLaunched once. MonoSingleton keeps a single
 * instance. RData finds, loads, reference-counts and frees entries, and splits paths.
 * Runner.StartCoroutines joins several routines into one. Each test builds objects through
 * TestScene's Build and Prefab and advances time explicitly with Engine.Frame, Frames or RunUntil.
 * Static events are subscribed inside try/finally so a handler never outlives its test instance.
 */
using System.Collections;
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class BootTests : TestScene
	{
		/// <summary>
		/// Counts OnManagersLaunched signals; xUnit creates a fresh instance per test, so it starts
		/// at zero.
		/// </summary>
		int m_Launched;

		void OnLaunched()
		{
			m_Launched++;
		}

		[Fact]
		public void ManagerLauncher_InstantiatesEveryManagerUnderItAndSignals()
		{
			// Registers prefabs at "Managers/<name>", the resource paths the RData entries below
			// resolve to.
			Prefab<ApplicationManager>("Managers/ApplicationManager");
			Prefab<PlayerProfileManager>("Managers/PlayerProfileManager");
			// Subscribed before the launcher exists, so no signal raised while it starts is
			// missed.
			ManagerLauncher.OnManagersLaunched += OnLaunched;
			try
			{
				// The list is assigned in Build's setup callback, before the launcher gets a frame
				// to read it.
				ManagerLauncher lLauncher = Build<ManagerLauncher>("Launcher", l => l.m_ManagerList = new List<RData>
				{
					new RData("Managers", "ApplicationManager", typeof(GameObject)),
					new RData("Managers", "PlayerProfileManager", typeof(GameObject))
				});
				// Loading is asynchronous, so IsInit turns true only after some frames; RunUntil
				// gives up after 20.
				Assert.True(Engine.RunUntil(() => lLauncher.IsInit, 20));
				// One signal for the whole list, not one per manager.
				Assert.Equal(1, m_Launched);
				Assert.NotNull(ApplicationManager.Instance);
				Assert.NotNull(PlayerProfileManager.Instance);
				Assert.Same(lLauncher.transform, ApplicationManager.Instance.transform.parent);
				Assert.Same(lLauncher.transform, PlayerProfileManager.Instance.transform.parent);
				// The launcher is expected to release its RData entries once the instances exist.
				Assert.False(lLauncher.m_ManagerList[0].IsLoaded);
			}
			finally
			{
				ManagerLauncher.OnManagersLaunched -= OnLaunched;
			}
		}

		[Fact]
		public void ManagerLauncher_WithAnEmptyListStillSignals()
		{
			ManagerLauncher.OnManagersLaunched += OnLaunched;
			try
			{
				// With nothing to load, a single frame is enough to reach IsInit.
				ManagerLauncher lLauncher = Build<ManagerLauncher>("Launcher", l => l.m_ManagerList = new List<RData>());
				Engine.Frame();
				Assert.True(lLauncher.IsInit);
				Assert.Equal(1, m_Launched);
				Assert.Equal(0, lLauncher.transform.childCount);
			}
			finally
			{
				ManagerLauncher.OnManagersLaunched -= OnLaunched;
			}
		}

		[Fact]
		public void MonoSingleton_SecondInstanceDestroysItselfAndDestroyClearsInstance()
		{
			ApplicationManager lFirst = Build<ApplicationManager>("First");
			ApplicationManager lSecond = Build<ApplicationManager>("Second");
			Engine.Frame();
			Assert.Same(lFirst, ApplicationManager.Instance);
			// Unity's overloaded == reports a destroyed object as null, which is how the
			// self-destruction of the second instance shows.
			Assert.True(lSecond == null);
			Object.Destroy(lFirst.gameObject);
			Engine.Frame();
			// Destroying the holder must also clear the static Instance, or later lookups would
			// see a dead object.
			Assert.True(ApplicationManager.Instance == null);
		}
	}

	public class RDataTests : TestScene
	{
		[Fact]
		public void RData_FindsItsGuidLoadsCountsAndFrees()
		{
			GameObject lPrefab = Resources.NewPrefab("Screens/PopUp");
			RData lData = new RData("Screens", "PopUp", typeof(GameObject));
			// The GUID is looked up by path and name; an RData with no entry gets string.Empty
			// instead (see the next test).
			Assert.Equal("2a0dafa7db4f474e86af31dadc6ae373", lData.GUID);
			// RData compares by value, so the enum mapping and a hand-built RData with the same
			// path, name and type are equal.
			Assert.Equal(lData, GameEnums.SCREEN.POP_UP.ToRData());

			// Load returns a handle at once, but IsLoaded becomes true only on a later frame.
			Assert.NotNull(lData.Load());
			Assert.True(Engine.RunUntil(() => lData.IsLoaded, 10));
			Assert.Same(lPrefab, lData.target);
			lData.Load();
			// Each Load adds an instance under the same key: two calls give a count of 2.
			Assert.Equal(2, RDataDictionary.ReadOnlyRDataInstances[lData].Count);

			// Dispose releases one reference; the target stays loaded while another remains.
			lData.Dispose();
			Assert.True(lData.IsLoaded);
			lData.Dispose();
			// The last Dispose unloads the target and removes the key from the dictionary.
			Assert.False(lData.IsLoaded);
			Assert.False(RDataDictionary.ReadOnlyRDataInstances.ContainsKey(lData));
		}

		[Fact]
		public void RData_NotInTheDictionaryHasNoGuidAndDoesNotLoad()
		{
			RData lData = new RData("Nowhere", "Nothing", typeof(GameObject));
			Assert.Equal(string.Empty, lData.GUID);
			Assert.True(RData.IsNullOrEmpty(lData));
			Assert.Null(lData.Load());
			Assert.Null(GameEnums.AUDIO.MUSIC.ToRData());
		}

		[Fact]
		public void RData_FromPathSplitsNameAndPath()
		{
			// Repeated and trailing slashes are dropped: "Managers//ScreenManager/" gives path
			// "Managers" and name "ScreenManager", rejoined with '/' for Resources and '_' for
			// bundles.
			RData lData = RData.FromPath("Managers//ScreenManager/", typeof(GameObject));
			Assert.Equal("ScreenManager", lData.name);
			Assert.Equal("Managers", lData.path);
			Assert.Equal("Managers/ScreenManager", lData.ResourcesName);
			Assert.Equal("Managers_ScreenManager", lData.AssetBundleName);
		}
	}

	public class MultiRoutineTests : TestScene
	{
		/// <summary>
		/// Yields a_Frames empty steps before recording a_Name, so Wait(2, …) records after its
		/// second frame.
		/// </summary>
		static IEnumerator Wait(int a_Frames, List<string> a_Done, string a_Name)
		{
			for (int i = 0; i < a_Frames; ++i)
				yield return null;
			a_Done.Add(a_Name);
		}

		/// <summary>
		/// Yielding a Coroutine resumes only when that routine has finished, so "all" is recorded
		/// after the joined routines.
		/// </summary>
		static IEnumerator WaitOn(Coroutine a_Routine, List<string> a_Done)
		{
			yield return a_Routine;
			a_Done.Add("all");
		}

		[Fact]
		public void StartCoroutines_WaitsForEveryRoutine()
		{
			Runner lRunner = Build<Runner>("Runner");
			List<string> lDone = new List<string>();
			// After 3 frames only the 2-frame routine is done; by frame 8 the 5-frame one has
			// ended too, and only then does the joined routine complete.
			Coroutine lAll = lRunner.StartCoroutines(Wait(5, lDone, "long"), Wait(2, lDone, "short"));
			lRunner.StartCoroutine(WaitOn(lAll, lDone));
			Engine.Frames(3);
			Assert.Equal(new[] { "short" }, lDone);
			Engine.Frames(5);
			Assert.Equal(new[] { "short", "long", "all" }, lDone);
		}

		[Fact]
		public void StartCoroutines_SkipsNullCoroutines()
		{
			Runner lRunner = Build<Runner>("Runner");
			List<string> lDone = new List<string>();
			Coroutine lOne = lRunner.StartCoroutine(Wait(2, lDone, "one"));
			// Null entries in the array are skipped, so the join waits on lOne alone rather than
			// failing.
			Coroutine lAll = lRunner.StartCoroutines(new Coroutine[] { null, lOne, null });
			lRunner.StartCoroutine(WaitOn(lAll, lDone));
			Engine.Frames(5);
			Assert.Equal(new[] { "one", "all" }, lDone);
		}
	}
}
