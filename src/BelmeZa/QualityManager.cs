/*
 * Chooses and applies one level from an ordered list of QualitySettings, stores it in the quick
 * profile and announces changes through static events. A calibration spawns a tester, then
 * binary-searches the list by measuring FPS at each level, keeping the highest index that reached
 * the target FPS. Apart from Awake, every level change goes through ForceQuality_Internal, which
 * clamps the index, skips a repeat, sets the engine level when enabled and raises OnQualityChange.
 * SaveQuality and LoadQuality persist whether a result was recorded and which level was chosen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BelmeZa;
using UnityEngine;

namespace BelmeZa
{
	public class	QualityManager : UnityBehaviour
	{
		#region Fields
		private const int		s_SerializationVersion = 1;
		private const string	s_SaveFileName = "QualityManager";

		/// <summary>
		/// Singleton reference, set in Awake or lazily by Instance and cleared by the owning
		/// instance's OnDestroy.
		/// </summary>
		static private QualityManager	m_Instance = null;
		/// <summary>
		/// Backing delegates for the static events below; being static, they survive manager
		/// instances, so subscribers must remove themselves.
		/// </summary>
		static private Action			m_OnQualityTestBegin = null;
		static private Action<int, QualitySettings>	m_OnQualityTestEnd = null;
		static private Action<int, QualitySettings>	m_OnQualityChange = null;

		/// <summary>
		/// Level applied by the ResetDefaultQuality context-menu entry.
		/// </summary>
		public int		m_ForcedQuality = 0;
		/// <summary>
		/// Starting level set in Awake, and the anchor from which GetMeshesQuality walks toward the
		/// current level.
		/// </summary>
		public int		m_BaseQuality = 0;
		/// <summary>
		/// When false, levels are still tracked, saved and broadcast, but the engine quality level
		/// is left as it is.
		/// </summary>
		public bool		m_ManagerSetUnityQualitySettings = true;
		public List<QualitySettings>	m_QualitySettings = new List<QualitySettings>();
		public float	m_TargetFPS = 60.0f;
        /// <summary>
        /// Delay in seconds after each level switch during calibration before FPS is sampled.
        /// </summary>
        public float    m_TimeAfterQualityChange = 0.5f;
        public float    m_TimeForFpsCalculator = 2.0f;
		public RData		m_QualityTestItem = null;
		public RData		m_FPSSaturator = null;

		private int		m_CurrentQuality = 0;
		private float	m_CurrentFPS = 0.0f;
		/// <summary>
		/// Set by SaveQualitySettings; when true, a non-forced StartQualityCalibration applies the
		/// stored level instead of measuring.
		/// </summary>
		private bool	m_QualityTested = false;
		/// <summary>
		/// Both are created from their RData prefabs on first need and reused afterwards.
		/// </summary>
		private IQualityTester	m_CurrentTester = null;
		private IQualityTester	m_CurrentSaturator = null;
		#endregion


		#region Events
		public static event Action	OnQualityTestBegin
		{
			add
			{
				QualityManager.m_OnQualityTestBegin += value;
			}
			remove
			{
				QualityManager.m_OnQualityTestBegin -= value;
			}
		}

		public static event Action<int, QualitySettings>	OnQualityTestEnd
		{
			add
			{
				QualityManager.m_OnQualityTestEnd += value;
			}
			remove
			{
				QualityManager.m_OnQualityTestEnd -= value;
			}
		}

		public static event Action<int, QualitySettings>	OnQualityChange
		{
			add
			{
				QualityManager.m_OnQualityChange += value;
			}
			remove
			{
				QualityManager.m_OnQualityChange -= value;
			}
		}
		#endregion


		#region Static Static Access
		public static QualityManager	Instance
		{
			get
			{
				// Lazy lookup for callers that run before this object's Awake; Awake is called by
				// hand so the base level is applied first. When Unity later calls Awake itself, it
				// finds m_Instance == this and only reapplies the base level.
				if (QualityManager.m_Instance == null)
				{
					QualityManager.m_Instance = FindObjectOfType(typeof(QualityManager)) as QualityManager;

					if (QualityManager.m_Instance != null)
					{
						QualityManager.m_Instance.Awake();
					}
				}
				return QualityManager.m_Instance;
			}
		}
		#endregion
		
		
		#region UnityMethods
		private void	Awake()
		{
			if (QualityManager.m_Instance == null)
			{
				QualityManager.m_Instance = this;
			}
			else if (QualityManager.m_Instance != this)
			{
				// A duplicate destroys its whole GameObject at once, leaving the first manager as
				// the only instance.
				DestroyImmediate(this.gameObject);
				Debug.LogWarning("Problem during the creation, this manager already Exist " + typeof(QualityManager));
				return ;
			}

			// This is only a starting value, and a saved profile loaded in Start can overwrite it.
			// It is put in force here, since forcing the same level later does nothing.
			this.m_CurrentQuality = this.m_BaseQuality;
			if (this.m_ManagerSetUnityQualitySettings == true)
			{
				// Requires m_QualitySettings to hold an entry at index m_BaseQuality.
				UnityEngine.QualitySettings.SetQualityLevel(this.m_QualitySettings[this.m_CurrentQuality].GetUnityQualitySettings());
			}
		}

		protected override void	OnDestroy()
		{
			base.OnDestroy();

			if (QualityManager.m_Instance == this)
			{
				QualityManager.m_Instance = null;
				// The quick save keeps this manager's callbacks; the next manager registers its own.
				ProfileManager.InstanceQuick.Unregister(s_SaveFileName, false);
			}
		}

		private void	Start()
		{
			// Loading follows registration, so the LoadQuality callback is registered when the
			// file is read.
			ProfileManager.InstanceQuick.Register(s_SaveFileName, LoadQuality, SaveQuality, ResetQuality, s_SerializationVersion);
			ProfileManager.InstanceQuick.LoadDataFromFile(s_SaveFileName);
		}
		#endregion


		#region DebugTools
		[ContextMenu("ResetDefaultQuality")]
		private void	ResetDefaultQuality()
		{
			this.ForceQuality(this.m_ForcedQuality);
		}
		#endregion


		public int	CurrentQuality
		{
			get
			{
				return (this.m_CurrentQuality);
			}
		}


		#region CalibrationMethods
		public void	StartQualityCalibration()
		{
			this.StartQualityCalibration(false);
		}

		public void	StartQualityCalibration(bool a_forcedCalibration)
		{
			// Without forcing, the saved profile is reread first; if it records a finished result,
			// listeners get the same begin/end pair but no measuring is done.
			if (a_forcedCalibration == false)
			{
				ProfileManager.InstanceQuick.LoadDataFromFile(s_SaveFileName);

				if (this.m_QualityTested)
				{
					if (QualityManager.m_OnQualityTestBegin != null)
					{
						QualityManager.m_OnQualityTestBegin();
					}

					// The level equals the current one, so the internal call returns at once; the
					// only effect is that the profile is saved again.
					this.ForceQuality(this.m_CurrentQuality);

					if (QualityManager.m_OnQualityTestEnd != null)
					{
						QualityManager.m_OnQualityTestEnd(this.m_CurrentQuality, this.m_QualitySettings[this.m_CurrentQuality]);
					}
					return ;
				}
			}
			// yield-free start: the measuring runs as a coroutine, and this method returns
			// immediately.
			this.StartCoroutine("QualityCalibration_Main");
		}

		public void	StopQualityCalibration()
		{
			// Stops every coroutine on this component, calibration and saturation included, then
			// resets to the last level and clears the tested flag.
			this.StopAllCoroutines();
			this.ResetQuality();
		}

		public void	SaturateFPS(float a_TargetFPS, IQualityTester a_FPSSaturator)
		{
			// A saturator passed in is kept only if none exists yet; otherwise the existing one is
			// reused and the argument ignored.
			if (a_FPSSaturator != null && this.m_CurrentSaturator == null)
			{
				m_CurrentSaturator = a_FPSSaturator;
			}

			this.StartCoroutine("FPSSaturator", a_TargetFPS);
		}

		/// <summary>
		/// Samples FPS over a fixed 2-second window and asks the saturator to spawn more objects
		/// while FPS stays above a_TargetFPS, ending at the first sample at or below it. Example:
		/// target 30, sample 45 spawns a batch, a later sample of 28 stops the loop.
		/// </summary>
		private IEnumerator	FPSSaturator(float a_TargetFPS)
		{
			GameObject				l_InstantiateObject = null;
			float					l_TimeToProcess = 0.0f;
			float					l_CurrentFPS = 0.0f;
            Coroutine<float>        l_FpsCoroutine;

			if (this.m_CurrentSaturator == null)
			{
				yield return this.m_FPSSaturator.Load();
				l_InstantiateObject = Instantiate(this.m_FPSSaturator.target) as GameObject;
				this.m_FPSSaturator.Dispose();

				this.m_CurrentSaturator = l_InstantiateObject.GetComponent(typeof(IQualityTester)) as IQualityTester;
			}

            l_CurrentFPS = 0.0f;
			do
			{
                l_FpsCoroutine = MonoBehaviourExt.StartCoroutine<float>(this, this.FPSCalulator(2.0f));
                yield return l_FpsCoroutine.coroutine;

                l_CurrentFPS = l_FpsCoroutine.Value;

				if (l_CurrentFPS > a_TargetFPS)
				{
					yield return MonoBehaviourExt.StartCoroutineAdvanced(this, this.m_CurrentSaturator.GenerateObjects(delegate(float a_Time)
						{
							l_TimeToProcess = a_Time;
						}));
				}
			} while (l_CurrentFPS > a_TargetFPS);
		}

		/// <summary>
		/// Order matters: the tester must exist and have spawned its objects before the optimizer
		/// calls StartTest, and the result is saved before OnQualityTestEnd fires.
		/// </summary>
		private IEnumerator	QualityCalibration_Main()
		{
			if (QualityManager.m_OnQualityTestBegin != null)
			{
				QualityManager.m_OnQualityTestBegin();
			}

			// Yielding a started coroutine waits until it has finished.
			yield return this.StartCoroutine("QualityCalibration_Instantiate");
			yield return this.StartCoroutine("QualityCalibration_FPSOptimizer");

			this.SaveQualitySettings();

			if (QualityManager.m_OnQualityTestEnd != null)
			{
				QualityManager.m_OnQualityTestEnd(this.m_CurrentQuality, this.m_QualitySettings[this.m_CurrentQuality]);
			}
		}

		/// <summary>
		/// The tester is instantiated only on the first calibration; the prefab data is disposed
		/// once the instance exists. The reported processing time is only logged.
		/// </summary>
		private IEnumerator	QualityCalibration_Instantiate()
		{
			GameObject	l_InstantiateObject = null;
			float		l_TimeToProcess = 0.0f;

			if (this.m_CurrentTester == null)
			{
				yield return this.m_QualityTestItem.Load();
				l_InstantiateObject = Instantiate(this.m_QualityTestItem.target) as GameObject;
				this.m_QualityTestItem.Dispose();

				this.m_CurrentTester = l_InstantiateObject.GetComponent(typeof(IQualityTester)) as IQualityTester;
			}

			yield return MonoBehaviourExt.StartCoroutineAdvanced(this, this.m_CurrentTester.GenerateObjects(delegate(float a_Time)
				{
					l_TimeToProcess = a_Time;
				}));

			Debug.Log("process time to instantiate : " + l_TimeToProcess);
		}

		/// <summary>
		/// Binary search over level indices: a passing level raises the floor and moves up, a
		/// failing one moves down, until the next midpoint was already measured. Example with 8
		/// levels: test 4 passes (best 4, next ceil((4+7)/2) = 6); 6 fails (next (6+4)/2 = 5); 5
		/// passes (best 5, next ceil((5+6)/2) = 6, already tested), so the search stops at 5.
		/// </summary>
		private IEnumerator	QualityCalibration_FPSOptimizer()
		{
			WaitForSeconds						l_WaitTime = new WaitForSeconds(this.m_TimeAfterQualityChange);
			int									l_BestQuality = 0;
			int									l_LastTestedQualityLower = 0;
			int									l_LastTestedQualityHigher = 0;
			List<int>							l_TestedValues = new List<int>();
			int									l_TestedQuality = 0;
			Coroutine<float>		            l_FpsCoroutine;

			this.m_CurrentFPS = 0.0f;
			// The search starts at the middle index, e.g. 8 / 2 = 4.
			this.ForceQuality_Internal(this.m_QualitySettings.Count / 2);

			yield return l_WaitTime;

			do
			{
				Debug.Log("Tested quality : " + this.m_CurrentQuality + "/" + (this.m_QualitySettings.Count - 1));

				// The tester's load runs only between StartTest and StopTest, so each sample
				// measures the same workload.
				this.m_CurrentTester.StartTest();

                l_FpsCoroutine = MonoBehaviourExt.StartCoroutine<float>(this, this.FPSCalulator(this.m_TimeForFpsCalculator));
                yield return l_FpsCoroutine.coroutine;

                // Rounded before comparing, so 59.6 counts as 60 and passes a 60 FPS target.
                this.m_CurrentFPS = Mathf.Round(l_FpsCoroutine.Value);

				this.m_CurrentTester.StopTest();
				l_TestedValues.Add(this.m_CurrentQuality);

				if (this.m_CurrentFPS < this.m_TargetFPS)
				{
					// Closest tested index below the current one; 0 when none is lower.
					l_LastTestedQualityLower = 0;
					for (int i = 0; i < l_TestedValues.Count; i++)
					{
						if (l_TestedValues[i] < this.m_CurrentQuality && l_TestedValues[i] > l_LastTestedQualityLower)
						{
							l_LastTestedQualityLower = l_TestedValues[i];
						}
					}

					// Integer division rounds down, e.g. (6 + 4) / 2 = 5, so downward steps always
					// move toward 0.
					l_TestedQuality = (this.m_CurrentQuality + l_LastTestedQualityLower) / 2;

					if (l_TestedValues.Contains(l_TestedQuality) == false)
					{
						this.ForceQuality_Internal(l_TestedQuality);
						yield return l_WaitTime;
					}
				}
				else
				{
					if (this.m_CurrentQuality > l_BestQuality)
					{
						l_BestQuality = this.m_CurrentQuality;
					}

					// Closest tested index above the current one, defaulting to the last index.
					l_LastTestedQualityHigher = this.m_QualitySettings.Count - 1;
					for (int i = 0; i < l_TestedValues.Count; i++)
					{
						if (l_TestedValues[i] > this.m_CurrentQuality && l_TestedValues[i] < l_LastTestedQualityHigher)
						{
							l_LastTestedQualityHigher = l_TestedValues[i];
						}
					}

					// Rounded up, e.g. (4 + 7) / 2.0 = 5.5 becomes 6, so upward steps reach the
					// last index instead of stalling one below it.
					l_TestedQuality = Mathf.CeilToInt((this.m_CurrentQuality + l_LastTestedQualityHigher) / 2.0f);

					if (l_TestedValues.Contains(l_TestedQuality) == false)
					{
						this.ForceQuality_Internal(l_TestedQuality);
						yield return l_WaitTime;
					}
				}
			} while (l_TestedValues.Contains(l_TestedQuality) == false);

			// Reaching index 0 while still below target means even the lowest level fails; best
			// stays 0 in that case.
			if (this.m_CurrentFPS < this.m_TargetFPS && this.m_CurrentQuality == 0)
			{
				Debug.LogWarning("This device can't run the Quality test to the target FPS with the lowest Quality settings.");
			}

			// The last measured level can be a failing one, so the highest passing level is put
			// back.
			if (this.m_CurrentQuality != l_BestQuality)
			{
				this.ForceQuality_Internal(l_BestQuality);
			}
		}

		/// <summary>
		/// Counts frames against real elapsed time, e.g. 120 frames in 2.0 s gives 60. The wait
		/// itself uses scaled time, while the divisor does not.
		/// </summary>
		private IEnumerator	FPSCalulator(float a_TimeToCheck)
		{
			int		l_FrameCount = Time.frameCount;
			float	l_FPSCount = 0.0f;
			float	l_TimeToCalculate = Time.realtimeSinceStartup;

			yield return new WaitForSeconds(a_TimeToCheck);
			l_FrameCount = Time.frameCount - l_FrameCount;
			l_TimeToCalculate = Time.realtimeSinceStartup - l_TimeToCalculate;

			l_FPSCount = l_FrameCount / l_TimeToCalculate;
			Debug.Log(l_FPSCount);
			// The result is the last value yielded, read by the caller once the coroutine ends.
			yield return l_FPSCount;
		}
		#endregion


		#region Setters
		/// <summary>
		/// Out-of-range requests are ignored rather than clamped; a valid one is always saved as a
		/// recorded result, even when the level is unchanged.
		/// </summary>
		public void	ForceQuality(int a_Quality)
		{
			if (a_Quality >= 0 && a_Quality < this.m_QualitySettings.Count)
			{
				this.ForceQuality_Internal(a_Quality);
				this.SaveQualitySettings();
			}
		}

		/// <summary>
		/// Clamps instead of rejecting: with 8 levels, 12 becomes 7 and -3 becomes 0. A repeat of
		/// the current level raises no event and makes no engine call.
		/// </summary>
		private void	ForceQuality_Internal(int a_Quality)
		{
			if (a_Quality < 0)	a_Quality = 0;
			if (a_Quality >= this.m_QualitySettings.Count)	a_Quality = this.m_QualitySettings.Count - 1;

			if (a_Quality == this.m_CurrentQuality)	return ; // If not useless to continue

			this.m_CurrentQuality = a_Quality;

			if (this.m_ManagerSetUnityQualitySettings == true)
			{
				UnityEngine.QualitySettings.SetQualityLevel(this.m_QualitySettings[this.m_CurrentQuality].GetUnityQualitySettings());
			}

			if (QualityManager.m_OnQualityChange != null)
			{
				QualityManager.m_OnQualityChange(this.m_CurrentQuality, this.m_QualitySettings[this.m_CurrentQuality]);
			}
		}
		#endregion


		private void	SaveQualitySettings()
		{
			this.m_QualityTested = true;

			ProfileManager.InstanceQuick.SaveDataToFile(s_SaveFileName);
		}

		/// <summary>
		/// Returns the distinct RData suffixes of every level between m_BaseQuality and the current
		/// level inclusive, ordered from the base outward. Example: base 2, current 4, suffixes a,
		/// a, b gives [a, b]; with current 0 the walk runs downward 2, 1, 0.
		/// </summary>
		public string[]		GetMeshesQuality()
		{
			List<string> l_MeshList = new List<string> ();

			if (this.m_QualitySettings.Count != 0)
			{
				if (this.m_CurrentQuality < this.m_BaseQuality)
				{
					for (int i = this.m_BaseQuality; i >= this.m_CurrentQuality && i >= 0; i--)
					{
						if (l_MeshList.Contains(this.m_QualitySettings[i].m_RDataSuffix) == false)
						{
							l_MeshList.Add(this.m_QualitySettings[i].m_RDataSuffix);
						}
					}
				}
				else
				{
					for (int i = this.m_BaseQuality; i <= this.m_CurrentQuality && i < this.m_QualitySettings.Count; i++)
					{
						if (l_MeshList.Contains(this.m_QualitySettings[i].m_RDataSuffix) == false)
						{
							l_MeshList.Add(this.m_QualitySettings[i].m_RDataSuffix);
						}
					}
				}
			}

			// An empty settings list still yields one entry, so callers always receive a non-empty
			// array.
			if (l_MeshList.Count == 0)
			{
				l_MeshList.Add(string.Empty);
				Debug.LogWarning("QualityManager - No Quality Settings in the manager...");
			}

			return (l_MeshList.ToArray());
		}

		#region Serialization
		/// <summary>
		/// Moves to the last index and clears the tested flag, so the next non-forced calibration
		/// measures again.
		/// </summary>
		private void	ResetQuality()
		{
			this.ForceQuality_Internal(this.m_QualitySettings.Count - 1);
			this.m_QualityTested = false;

			ProfileManager.InstanceQuick.SaveDataToFile(s_SaveFileName);
		}

		/// <summary>
		/// Field order must match LoadQuality: the bool first, then the int.
		/// </summary>
		private void	SaveQuality(BinaryWriter a_Writer)
		{
			OptimizedSerialization.OptzSerializer<bool>.Write(a_Writer, this.m_QualityTested);
			OptimizedSerialization.OptzSerializer<int>.Write(a_Writer, this.m_CurrentQuality);
		}

		private void	LoadQuality(BinaryReader a_Reader, int a_Version)
		{
			// Defaults to the current level, so a version below 1 reads nothing and the call below
			// changes nothing.
			int	l_SavedQuality = this.m_CurrentQuality;

			if (a_Version >= 1)
			{
				OptimizedSerialization.OptzSerializer<bool>.Read(a_Reader, ref this.m_QualityTested);
				OptimizedSerialization.OptzSerializer<int>.Read(a_Reader, ref l_SavedQuality);
			}

			// A saved level is applied like a forced one, so the engine and the listeners follow it
			// after a restart; it is clamped to the current settings list, which can be shorter than
			// when the profile was saved.
			this.ForceQuality_Internal(l_SavedQuality);
		}
		#endregion
	}
}
