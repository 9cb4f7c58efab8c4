/*
 * Drives QualityManager's calibration. It applies quality levels one at a time, loads a tester
 * prefab that spawns objects, compares the frame rate with m_TargetFPS, settles on the best level
 * that reaches it and saves that level through ProfileManager. Time.captureFramerate fixes game
 * time per frame, so the measured rate is set by the test rather than by the machine; OnChange can
 * change that rate per level through m_FrameRates. The handlers record begin, end and change
 * events in order. Dispose unhooks them and restores the time settings, since the events are
 * static. Other tests cover forced levels, suffix lists, MeshQuality, ShaderQuality and
 * SaturateFPS.
 */
using System;
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	/// Quality calibration on the stand-in's fixed-step time (60 frames a second unless a test changes it), with a
	/// ProfileManager for the quick save and tester prefabs registered at hero paths of Resources/Configs/RData.
	public class QualityTests : TestScene
	{
		/// Makes each frame cost 20 ms of clock time while active.
		public class Busy : MonoBehaviour
		{
			/// <summary>
			/// Sleeps the main thread 20 ms per Update, so each active copy lowers the frame rate
			/// measured by clock time.
			/// </summary>
			void Update()
			{
				System.Threading.Thread.Sleep(20);
			}
		}

		/// <summary>
		/// Both are handed to the manager: s_Tester as the calibration item and s_Saturator for
		/// SaturateFPS.
		/// </summary>
		static readonly RData s_Tester = new RData("Prefabs/Toas", "Gali", typeof(GameObject));
		static readonly RData s_Saturator = new RData("Prefabs/Toas", "Pohatu", typeof(GameObject));

		readonly List<string> m_Events = new List<string>();
		readonly List<int> m_Changes = new List<int>();
		/// <summary>
		/// When set, maps each level index to the capture frame rate used while that level is
		/// applied; for example, level 3 gives 30.
		/// </summary>
		int[] m_FrameRates;

		public QualityTests()
		{
			// The events are static, so these handlers must be removed in Dispose, or later tests
			// would record into this instance's lists.
			QualityManager.OnQualityTestBegin += OnBegin;
			QualityManager.OnQualityTestEnd += OnEnd;
			QualityManager.OnQualityChange += OnChange;
			GameObject lTestObject = Resources.NewPrefab("Tests/TestObject");
			// The tester spawns three copies of the test object, which the child counts below
			// check.
			Prefab<QualityTester>("Prefabs/Toas/Gali", t => { t.m_TestObject = lTestObject; t.m_ObjectCount = 3; });
			Build<ProfileManager>("ProfileManager");
		}

		public override void Dispose()
		{
			QualityManager.OnQualityTestBegin -= OnBegin;
			QualityManager.OnQualityTestEnd -= OnEnd;
			QualityManager.OnQualityChange -= OnChange;
			// Tests change these values, so they are put back to 60 and 1 for the next test.
			Time.captureFramerate = 60;
			Time.timeScale = 1f;
			base.Dispose();
		}

		List<string> m_Warnings
		{
			get { return Logged(LogType.Warning); }
		}

		void OnBegin()
		{
			m_Events.Add("begin");
		}

		void OnEnd(int a_Level, BelmeZa.QualitySettings a_Settings)
		{
			m_Events.Add("end " + a_Level + " " + a_Settings.m_UnityQualitySettings);
		}

		void OnChange(int a_Level, BelmeZa.QualitySettings a_Settings)
		{
			m_Changes.Add(a_Level);
			// Fires as each level is applied, so setting the rate here makes the next measurement
			// see that level's rate.
			if (m_FrameRates != null)
				Time.captureFramerate = m_FrameRates[a_Level];
		}

		/// A manager with one level per engine level name (suffix "_" and the name's first letter, shader LOD 100 a
		/// level), started; the start loads the saved result or resets to the highest level.
		static QualityManager Manager(float a_TargetFPS, params string[] a_Levels)
		{
			// Level i gets "_" plus the name's first letter and shader LOD 100 * (i + 1):
			// "Fastest", "Simple", "Good" give "_F" 100, "_S" 200, "_G" 300.
			List<BelmeZa.QualitySettings> lLevels = new List<BelmeZa.QualitySettings>();
			foreach (string lName in a_Levels)
			{
				BelmeZa.QualitySettings lLevel = ScriptableObject.CreateInstance<BelmeZa.QualitySettings>();
				lLevel.m_UnityQualitySettings = lName;
				lLevel.m_RDataSuffix = "_" + lName[0];
				lLevel.m_ShaderLOD = 100 * (lLevels.Count + 1);
				lLevels.Add(lLevel);
			}
			QualityManager lManager = Build<QualityManager>("QualityManager", q =>
			{
				q.m_QualitySettings = lLevels;
				q.m_TargetFPS = a_TargetFPS;
				q.m_QualityTestItem = s_Tester;
				q.m_FPSSaturator = s_Saturator;
			});
			// One frame runs the manager's start, which either applies the saved level or resets
			// to the highest one.
			Engine.Frame();
			return lManager;
		}

		/// A scene object with the named BelmeZa component (the engine adds scripts by class name), its field set.
		static Component AddScript(GameObject a_Object, string a_Class, string a_Field, object a_Value)
		{
			// The object is inactive while the component is added and the field is set, so the
			// script's startup runs only on activation, with the field already in place.
			a_Object.SetActive(false);
			// The type is resolved by name from the assembly that holds QualityManager.
			Component lScript = a_Object.AddComponent(typeof(QualityManager).Assembly.GetType("BelmeZa." + a_Class));
			if (a_Field != null)
				lScript.GetType().GetField(a_Field).SetValue(lScript, a_Value);
			a_Object.SetActive(true);
			return lScript;
		}

		[Fact]
		public void QualityCalibration_AppliesAndSavesTheBestLevelThatReachesTheTargetOrWarnsOnLevelZero()
		{
			QualityManager lManager = Manager(30f, "Fastest", "Simple", "Good");
			Assert.Same(lManager, QualityManager.Instance);
			lManager.StartQualityCalibration();
			// Begin fires inside StartQualityCalibration; end comes only after frames of
			// measuring.
			Assert.Equal(new[] { "begin" }, m_Events);
			Assert.True(Engine.RunUntil(() => m_Events.Count == 2, 1000));
			Assert.Equal("end 2 Good", m_Events[1]);
			// The first 2 is the reset at start. Calibration then tries 1, which reaches 30 at 60
			// frames a second, then 2, which also does, and ends there.
			Assert.Equal(new[] { 2, 1, 2 }, m_Changes);
			// Levels map to the engine's levels by name: Good is engine level 3, Simple 2 and
			// Fastest 0.
			Assert.Equal(3, UnityEngine.QualitySettings.GetQualityLevel());
			Transform lTester = ((QualityTester)Object.FindObjectOfType(typeof(QualityTester))).transform;
			Assert.Equal(3, lTester.childCount);
			// After the end, the tester keeps its three spawned copies, and they are inactive.
			Assert.False(lTester.GetChild(0).gameObject.activeSelf);
			lManager.StartQualityCalibration();
			// With a saved result, a second start fires begin and end at once without testing
			// again.
			Assert.Equal(new[] { "begin", "end 2 Good", "begin", "end 2 Good" }, m_Events);

			m_Events.Clear();
			lManager.m_TargetFPS = 120f;
			// true forces a new test despite the saved result. At 120 no level passes, so it ends
			// on 0 with a warning, and the tester holds six children from the two runs.
			lManager.StartQualityCalibration(true);
			Assert.True(Engine.RunUntil(() => m_Events.Count == 2, 1000));
			Assert.Equal("end 0 Fastest", m_Events[1]);
			Assert.Equal(new[] { 2, 1, 2, 1, 0 }, m_Changes);
			Assert.Equal(0, UnityEngine.QualitySettings.GetQualityLevel());
			Assert.Contains("This device can't run the Quality test to the target FPS with the lowest Quality settings.", m_Warnings);
			Assert.Equal(6, lTester.childCount);
		}

		[Fact]
		public void QualityCalibration_EndsOnTheBestLevelWhenTheLastTriedMisses()
		{
			// Levels 0 to 2 run at 60 and levels 3 and 4 at 30, against a target of 50.
			m_FrameRates = new[] { 60, 60, 60, 30, 30 };
			QualityManager lManager = Manager(50f, "Fastest", "Fast", "Simple", "Good", "Beautiful");
			lManager.StartQualityCalibration();
			Assert.True(Engine.RunUntil(() => m_Events.Count == 2, 1000));
			Assert.Equal("end 2 Simple", m_Events[1]);
			// From 4 it tries 2, which passes, then 3, which misses, and ends on 2, the best level
			// that passed.
			Assert.Equal(new[] { 4, 2, 3, 2 }, m_Changes);
		}

		[Fact]
		public void SavedResult_SurvivesARestartAndSkipsTheTest()
		{
			QualityManager lManager = Manager(30f, "Fastest", "Simple", "Good");
			// ForceQuality saves the level, so the next manager starts on it.
			lManager.ForceQuality(1);
			Object.Destroy(lManager.gameObject);
			Engine.Frame();
			// A new run starts on the engine's own level.
			UnityEngine.QualitySettings.SetQualityLevel(5);
			m_Changes.Clear();

			lManager = Manager(30f, "Fastest", "Simple", "Good");
			Assert.Equal(1, lManager.CurrentQuality);
			lManager.StartQualityCalibration();
			Assert.Equal(new[] { "begin", "end 1 Simple" }, m_Events);
			Assert.Equal(2, UnityEngine.QualitySettings.GetQualityLevel());
			// Only one change: the saved level 1 applied at start. No test runs, so no tester
			// appears.
			Assert.Equal(new[] { 1 }, m_Changes);
			Engine.Frames(5);
			Assert.Null(Object.FindObjectOfType(typeof(QualityTester)));

			// A saved level equal to the base level is in force after a restart too.
			lManager.ForceQuality(0);
			Object.Destroy(lManager.gameObject);
			Engine.Frame();
			UnityEngine.QualitySettings.SetQualityLevel(5);
			Manager(30f, "Fastest", "Simple", "Good").StartQualityCalibration();
			// A saved 0 is still applied rather than being treated as no result.
			Assert.Equal(0, UnityEngine.QualitySettings.GetQualityLevel());
		}

		[Fact]
		public void StopQualityCalibration_ResetsToTheHighestLevelUntestedSoTheNextStartTests()
		{
			QualityManager lManager = Manager(30f, "Fastest", "Simple", "Good");
			lManager.StartQualityCalibration();
			// Sixty frames is partway through the test, while level 1 is being tried.
			Engine.Frames(60);
			Assert.Equal(1, lManager.CurrentQuality);
			lManager.StopQualityCalibration();
			// Stop resets to the highest level and drops the result, so no end event arrives and
			// the next start runs a test.
			Assert.Equal(2, lManager.CurrentQuality);
			Assert.False(Engine.RunUntil(() => m_Events.Count > 1, 400));

			m_Events.Clear();
			lManager.StartQualityCalibration();
			Assert.Equal(new[] { "begin" }, m_Events);
		}

		[Fact]
		public void ForceQuality_AppliesALevelInRangeAndChangesFireOnce()
		{
			QualityManager lManager = Manager(30f, "Fastest", "Simple", "Good");
			m_Changes.Clear();
			// Repeating the current level fires no change, and 3 and -1 fall outside 0 to 2 and
			// are ignored.
			lManager.ForceQuality(0);
			lManager.ForceQuality(0);
			lManager.ForceQuality(3);
			lManager.ForceQuality(-1);
			Assert.Equal(0, lManager.CurrentQuality);
			Assert.Equal(0, UnityEngine.QualitySettings.GetQualityLevel());
			lManager.ForceQuality(1);
			Assert.Equal(new[] { 0, 1 }, m_Changes);
			Assert.Equal(2, UnityEngine.QualitySettings.GetQualityLevel());
		}

		[Fact]
		public void GetMeshesQuality_ListsDistinctSuffixesFromTheBaseTowardTheCurrentLevel()
		{
			QualityManager lManager = Manager(30f, "Fastest", "Fast", "Simple", "Good");
			// Base 2 is Simple. Suffixes run from the base toward the current level with no
			// repeats: at 3 "_S", "_G"; at 0 "_S", "_F", because Fast and Fastest both give "_F".
			lManager.m_BaseQuality = 2;
			lManager.ForceQuality(3);
			Assert.Equal(new[] { "_S", "_G" }, lManager.GetMeshesQuality());
			lManager.ForceQuality(0);
			Assert.Equal(new[] { "_S", "_F" }, lManager.GetMeshesQuality());
		}

		[Fact]
		public void MeshAndShaderQuality_FollowTheQualityLevel()
		{
			QualityManager lManager = Manager(30f, "Fastest", "Simple", "Good");
			Resources.NewPrefab("Prefabs/Toas/Onua").transform.localPosition = new Vector3(1f, 2f, 3f);
			Resources.NewPrefab("Prefabs/Toas/Kopaka");
			GameObject lHolder = new GameObject("Holder");
			lHolder.transform.position = new Vector3(10f, 0f, 0f);
			Component lMesh = AddScript(lHolder, "MeshQuality", "m_BaseMesh", new RData("Prefabs/Toas", "Onua", typeof(GameObject)));
			GameObject lShaded = new GameObject("Shaded");
			lShaded.AddComponent<Renderer>();
			AddScript(lShaded, "ShaderQuality", null, null);
			Engine.Frames(2);
			// ShaderQuality sets maximumLOD from the current level's m_ShaderLOD, so level 2 gives
			// 300.
			Assert.Equal(300, lShaded.GetComponent<Renderer>().material.shader.maximumLOD);
			Transform lModel = lHolder.transform.GetChild(0);
			Assert.Equal("Onua", lModel.name);
			// MeshQuality instantiates the model under the holder and keeps the prefab's local
			// position.
			Assert.Equal(new Vector3(1f, 2f, 3f), lModel.localPosition);

			lManager.ForceQuality(1);
			Engine.Frames(2);
			Assert.Equal(200, lShaded.GetComponent<Renderer>().material.shader.maximumLOD);
			// When the loaded model is unchanged, the same instance stays in place.
			Assert.Same(lModel, lHolder.transform.GetChild(0));

			// Another model at that path from now on: the next reload swaps the instance.
			Resources.NewPrefab("Prefabs/Toas/Onua").name = "OnuaLow";
			lManager.ForceQuality(0);
			Engine.Frames(2);
			Assert.Equal(100, lShaded.GetComponent<Renderer>().material.shader.maximumLOD);
			Assert.True(lModel == null);
			Assert.Equal("OnuaLow", lHolder.transform.GetChild(0).name);

			// SetMesh is called by reflection and replaces the child with the new model, leaving
			// exactly one child.
			lMesh.GetType().GetMethod("SetMesh").Invoke(lMesh, new object[] { new RData("Prefabs/Toas", "Kopaka", typeof(GameObject)) });
			Engine.Frames(2);
			Assert.Equal(1, lHolder.transform.childCount);
			Assert.Equal("Kopaka", lHolder.transform.GetChild(0).name);
		}

		[Fact]
		public void SaturateFPS_GeneratesWhileTheClockRateIsAboveTheTarget()
		{
			Busy lBusy = Prefab<Busy>("Tests/Busy");
			Prefab<QualityTester>("Prefabs/Toas/Pohatu", t => { t.m_TestObject = lBusy.gameObject; t.m_ObjectCount = 1; });
			QualityManager lManager = Manager(30f, "Fastest", "Simple", "Good");
			// A capture rate of 0 lets frame time follow the clock, so Busy's sleep shows in the
			// measured rate.
			Time.captureFramerate = 0;
			Time.timeScale = 10f;
			lManager.SaturateFPS(35f, null);
			QualityTester lSaturator = null;
			// Each Busy copy costs 20 ms, so one copy allows at most 50 frames a second, still
			// above 35, while two allow at most 25. Generation therefore stops at two copies.
			Assert.True(Engine.RunUntil(() => (lSaturator = (QualityTester)Object.FindObjectOfType(typeof(QualityTester))) != null && lSaturator.transform.childCount == 2, 1000000));
			Engine.Frames(15);
			// Fifteen more frames add no copy once the rate is below the target.
			Assert.Equal(2, lSaturator.transform.childCount);
		}
	}
}
