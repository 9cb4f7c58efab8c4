/*
 * Drives a ScreenManager subclass through the frames of a test scene and checks how screens are
 * shown, hidden, changed, layered and loaded. It checks this through event logs, camera state and
 * recorded input flags. The constructor registers blank prefabs for the screen data, two levels
 * and the manager. It also subscribes every static manager event to handlers that append short
 * strings to m_Events, and Dispose must detach them again. Each test asks for changes, then
 * advances frames with Engine.Frames, Settle or RunUntil before asserting, because the manager
 * finishes its work over later frames. m_Errors reads logged errors and exceptions so a test can
 * require none or exactly one.
 */
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// The screen system on the layers of Resources/Configs/Layers: screens are blank prefabs with a camera.
	public class ScreenTests : TestScene
	{
		/// Reads the input that the manager gives each screen through its override hook.
		public class InputScreenManager : ScreenManager
		{
			/// <summary>
			/// Holds only the last flag passed for each screen; Input reads a screen never passed
			/// here as false, the same as one denied input.
			/// </summary>
			public readonly Dictionary<UIScreen, bool> m_Inputs = new Dictionary<UIScreen, bool>();

			protected override void ChangeScreenInput(ScreenInfos a_Screen, bool a_AllowInput)
			{
				// The base call runs first so the manager's own handling is kept; the override
				// only records the flag.
				base.ChangeScreenInput(a_Screen, a_AllowInput);
				// Entries without a screen component are skipped, as they have no key to store
				// under.
				if (a_Screen.m_UIScreen != null)
					m_Inputs[a_Screen.m_UIScreen] = a_AllowInput;
			}
		}

		/// A screen that keeps the infos it was given.
		public class InfoScreen : UIScreen
		{
			/// <summary>
			/// Left out of serialized data, so only InitInfos fills it.
			/// </summary>
			[System.NonSerialized]
			public object m_Infos;

			/// <summary>
			/// Receives the infos object given to ShowScreen; the first test checks that the string
			/// "infos" arrives here unchanged.
			/// </summary>
			public override void InitInfos(object a_Infos)
			{
				m_Infos = a_Infos;
			}
		}

		/// <summary>
		/// Lower layer numbers draw below higher ones: the depth test puts the gameplay layer at 10
		/// and the pop-up layer above all main-layer screens.
		/// </summary>
		static readonly ScreenManager.Layer s_GameplayLayer = new ScreenManager.Layer(1);
		static readonly ScreenManager.Layer s_MainLayer = new ScreenManager.Layer(2);
		static readonly ScreenManager.Layer s_PopUpLayer = new ScreenManager.Layer(3);
		static readonly ScreenManager.Layer s_LoadingLayer = new ScreenManager.Layer(4);
		static readonly ScreenManager.Layer s_TransitionLayer = new ScreenManager.Layer(5);

		/// <summary>
		/// Names logged in events come from these RData names, e.g. TITLE_SCREEN logs as
		/// TitleScreen and SETTING as SettingPage in the asserted lists.
		/// </summary>
		static readonly RData s_Hud = GameEnums.SCREEN.HUD.ToRData();
		static readonly RData s_Title = GameEnums.SCREEN.TITLE_SCREEN.ToRData();
		static readonly RData s_Setting = GameEnums.SCREEN.SETTING.ToRData();
		static readonly RData s_PopUp = GameEnums.SCREEN.POP_UP.ToRData();
		static readonly RData s_Terms = GameEnums.SCREEN.TERMS_OF_USE.ToRData();
		static readonly RData s_Fade = GameEnums.SCREEN.WHITE_FADE.ToRData();
		/// <summary>
		/// The loader is left out of the constructor's prefab loop, so changing to it fails to load
		/// unless a test creates its prefab first.
		/// </summary>
		static readonly RData s_Loader = GameEnums.SCREEN.LOADING_GENERIC.ToRData();

		/// <summary>
		/// Ordered log of every manager event as "kind name"; tests compare it whole, or clear it
		/// just before the step they check.
		/// </summary>
		readonly List<string> m_Events = new List<string>();
		/// <summary>
		/// Gets a name each time a level's load callback runs, so loading the same level twice
		/// shows up twice.
		/// </summary>
		readonly List<string> m_Levels = new List<string>();
		InputScreenManager m_Manager;

		public ScreenTests()
		{
			// The events are static, so handlers attach per test instance here and detach in
			// Dispose.
			ScreenManager.OnScreenLoaded += OnLoaded;
			ScreenManager.OnScreenAnimationInDone += OnInDone;
			ScreenManager.OnScreenAnimationOutBegin += OnOutBegin;
			ScreenManager.OnScreenDestroyed += OnDestroyed;
			ScreenManager.OnScreenChangeBegin += OnChangeBegin;
			ScreenManager.OnScreenChangeEnd += OnChangeEnd;
			ScreenManager.OnLevelChange += OnLevelChange;
			ScreenManager.OnLevelChanged += OnLevelChanged;
			// A later ScreenPrefab call for the same data takes the place of the one made here,
			// which is how the first test gets an InfoScreen for Hud.
			foreach (RData lScreen in new[] { s_Hud, s_Title, s_Setting, s_PopUp, s_Terms, s_Fade })
				ScreenPrefab<UIScreen>(lScreen);
			Application.RegisterLevel("Main", () => m_Levels.Add("Main"));
			Application.RegisterLevel("Arena", () => m_Levels.Add("Arena"));
			// Besides its layers, the manager gets "Main" as its default scene; the change tests
			// expect "Main" loaded when a screen change starts from another level.
			m_Manager = Build<InputScreenManager>("ScreenManager", m =>
			{
				m.m_MainLayer = s_MainLayer;
				m.m_TransitionLayer = s_TransitionLayer;
				m.m_LoadingLayer = s_LoadingLayer;
				m.m_DefaultScreenScene = new RData("", "Main", typeof(Object));
			});
			// Keeps the manager alive across the level loads done by the ChangeLevel and
			// LoadPrevious tests.
			Object.DontDestroyOnLoad(m_Manager.gameObject);
		}

		public override void Dispose()
		{
			ScreenManager.OnScreenLoaded -= OnLoaded;
			ScreenManager.OnScreenAnimationInDone -= OnInDone;
			ScreenManager.OnScreenAnimationOutBegin -= OnOutBegin;
			ScreenManager.OnScreenDestroyed -= OnDestroyed;
			ScreenManager.OnScreenChangeBegin -= OnChangeBegin;
			ScreenManager.OnScreenChangeEnd -= OnChangeEnd;
			ScreenManager.OnLevelChange -= OnLevelChange;
			ScreenManager.OnLevelChanged -= OnLevelChanged;
			// Detaches exactly the handlers attached in the constructor; any left attached would
			// keep logging into later test instances.
			base.Dispose();
		}

		/// <summary>
		/// Evaluated on each read, so it holds the errors logged up to that moment.
		/// </summary>
		List<string> m_Errors
		{
			get { return Logged(LogType.Error, LogType.Exception); }
		}

		void OnLoaded(RData a_Data, UIScreen a_Screen) { m_Events.Add("loaded " + a_Data.name); }
		void OnInDone(RData a_Data, UIScreen a_Screen) { m_Events.Add("in " + a_Data.name); }
		/// <summary>
		/// Outgoing and destroyed events can come with null data, as for a camera given to
		/// AddCamera, so Name falls back to the screen's object name.
		/// </summary>
		void OnOutBegin(RData a_Data, UIScreen a_Screen) { m_Events.Add("out " + Name(a_Data, a_Screen)); }
		void OnDestroyed(RData a_Data, UIScreen a_Screen) { m_Events.Add("destroyed " + Name(a_Data, a_Screen)); }
		/// <summary>
		/// A change with no previous screen logs as "begin -&gt;Hud", because Name gives "-" for
		/// null data.
		/// </summary>
		void OnChangeBegin(RData a_From, RData a_To) { m_Events.Add("begin " + Name(a_From) + ">" + Name(a_To)); }
		void OnChangeEnd(RData a_From, RData a_To) { m_Events.Add("end " + Name(a_From) + ">" + Name(a_To)); }
		void OnLevelChange(string a_Level) { m_Events.Add("level " + a_Level); }
		void OnLevelChanged(string a_Level) { m_Events.Add("leveled " + a_Level); }

		static string Name(RData a_Data, UIScreen a_Screen = null)
		{
			// Prefers the data name, then the screen's object name, then "-"; a destroyed level
			// camera has neither and logs "destroyed -".
			return a_Data != null ? a_Data.name : a_Screen != null ? a_Screen.name : "-";
		}

		/// A blank screen prefab at the RData's path with its screen component and a camera.
		static T ScreenPrefab<T>(RData a_Screen) where T : UIScreen
		{
			// The prefab sits at the RData's resource name, where the manager looks it up.
			GameObject lPrefab = Resources.NewPrefab(a_Screen.ResourcesName);
			T lScreen = lPrefab.AddComponent<T>();
			// Visible and Depth read the first camera, so every screen built here has exactly one.
			lScreen.m_ScreenCameras = new List<Camera> { lPrefab.AddComponent<Camera>() };
			// Same layer number as s_MainLayer.
			lScreen.m_DefaultLayer = new ScreenManager.Layer(2);
			return lScreen;
		}

		/// A scene camera with its screen component, as a level holds one.
		static UIScreen CameraScreen(string a_Name, ScreenManager.Layer a_Layer)
		{
			// Built directly in the scene rather than loaded by RData, so it exists before the
			// manager is told about it.
			return Build<UIScreen>(a_Name, c =>
			{
				c.m_ScreenCameras = new List<Camera> { c.gameObject.AddComponent<Camera>() };
				// A default Layer() leaves the layer unset; the AddCamera test uses this for its
				// level camera.
				c.m_DefaultLayer = a_Layer;
			});
		}

		UIScreen Show(RData a_Screen, ScreenManager.Layer a_Layer, int a_Priority = 0, bool a_HideOther = false)
		{
			Coroutine<UIScreen> lShow = m_Manager.ShowAndGetScreen(a_Screen, null, a_Layer, a_Priority, a_HideOther);
			// Fails the test if the coroutine yields no screen within RunUntil's limit of 10.
			Assert.True(Engine.RunUntil(() => lShow.Value != null, 10));
			return lShow.Value;
		}

		/// Runs frames enough for the changes asked so far to end.
		void Settle()
		{
			// Thirty frames is the margin after each change here; screens with longer clips need
			// RunUntil, as the animation test shows.
			Engine.Frames(30);
		}

		bool Input(UIScreen a_Screen)
		{
			bool lInput;
			// TryGetValue returns false for screens never recorded, so they count as having no
			// input.
			return m_Manager.m_Inputs.TryGetValue(a_Screen, out lInput) && lInput;
		}

		static bool Visible(UIScreen a_Screen)
		{
			// Visibility is the enabled flag of the one camera ScreenPrefab or CameraScreen added.
			return a_Screen.m_ScreenCameras[0].enabled;
		}

		static float Depth(UIScreen a_Screen)
		{
			return a_Screen.m_ScreenCameras[0].depth;
		}

		[Fact]
		public void ShowAndHide_PlacesTheScreenOnItsLayerAndDestroysIt()
		{
			ScreenPrefab<InfoScreen>(s_Hud);
			List<UIScreen> lCalled = new List<UIScreen>();
			// The callback gets the shown screen; the test expects one call with the same instance
			// GetScreen returns.
			m_Manager.ShowScreen(s_Hud, "infos", a => lCalled.Add(a), s_MainLayer, 0, false);
			Engine.Frames(5);
			InfoScreen lHud = (InfoScreen)m_Manager.GetScreen(s_Hud);
			Assert.Equal("infos", lHud.m_Infos);
			Assert.Equal(lCalled, new[] { lHud });
			// The instance is parented under an object named for layer 2.
			Assert.Equal("2 - MainMenu", lHud.transform.parent.name);
			Assert.True(m_Manager.ContainsScreen(lHud));
			Assert.True(m_Manager.IsLayerActive(s_MainLayer));
			Assert.True(Visible(lHud));
			// A lone screen starts at depth 10; each screen above it is one higher, as the
			// priority test shows.
			Assert.Equal(10f, Depth(lHud));
			Assert.True(Input(lHud));
			Assert.Equal(new[] { "loaded Hud", "in Hud" }, m_Events);

			m_Manager.HideScreen(lHud);
			Engine.Frames(5);
			// Unity's overloaded == reports a destroyed object as null; these asserts check
			// destruction that way.
			Assert.True(lHud == null);
			// The layer stops being active once its last screen is gone.
			Assert.False(m_Manager.IsLayerActive(s_MainLayer));
			Assert.Equal(new[] { "loaded Hud", "in Hud", "out Hud", "destroyed Hud" }, m_Events);
			Assert.Empty(m_Errors);
		}

		[Fact]
		public void ShowScreen_WithAnUnknownRDataLogsAndShowsNothing()
		{
			// No prefab exists at this path, so exactly one error is expected and no event at all.
			m_Manager.ShowScreen(new RData("Screens", "Nowhere", typeof(GameObject)), s_MainLayer);
			Engine.Frames(5);
			Assert.False(m_Manager.IsLayerActive(s_MainLayer));
			Assert.Single(m_Errors);
			Assert.Empty(m_Events);
		}

		[Fact]
		public void AddCameraAndRemoveCamera_StackACameraScreenWithoutDestroyingIt()
		{
			UIScreen lHud = Show(s_Hud, s_MainLayer);
			UIScreen lCamera = CameraScreen("GameCamera", s_GameplayLayer);
			// The gameplay layer sits below the main layer, so adding the camera moves the Hud
			// from depth 10 to 11.
			m_Manager.AddCamera(lCamera, s_GameplayLayer);
			Assert.True(m_Manager.ContainsScreen(lCamera));
			Assert.Equal(10f, Depth(lCamera));
			Assert.Equal(11f, Depth(lHud));
			// RemoveCamera raises the destroyed event but leaves the object alive, as the next
			// asserts show.
			m_Manager.RemoveCamera(lCamera);
			Engine.Frame();
			Assert.False(m_Manager.ContainsScreen(lCamera));
			Assert.True(lCamera != null);
			Assert.Contains("destroyed GameCamera", m_Events);

			// A level's camera, its default layer left unset, destroyed with its scene leaves the layer it was added to.
			UIScreen lLevelCamera = CameraScreen("LevelCamera", new ScreenManager.Layer());
			m_Manager.AddCamera(lLevelCamera, s_GameplayLayer);
			// Destroying the object directly, with no RemoveCamera call, must still free the
			// layer; with null data and a destroyed screen the last event logs "-".
			Object.Destroy(lLevelCamera.gameObject);
			Engine.Frames(3);
			Assert.False(m_Manager.IsLayerActive(s_GameplayLayer));
			Assert.Equal(new[] { "out LevelCamera", "destroyed -" }, m_Events.GetRange(m_Events.Count - 2, 2));
		}

		[Fact]
		public void HideScreen_ByRDataByLayerAndWholeLayer()
		{
			Show(s_Hud, s_MainLayer);
			UIScreen lTitle = Show(s_Title, s_MainLayer);
			// The same Hud data is shown a second time on the pop-up layer, so hiding by data and
			// layer must remove only that copy.
			UIScreen lPopUp = Show(s_Hud, GameEnums.SCREEN.POP_UP.ToScreenLayer());
			m_Manager.HideScreen(s_Hud, s_PopUpLayer);
			Engine.Frames(3);
			Assert.True(lPopUp == null);
			Assert.NotNull(m_Manager.GetScreen(s_Hud, s_MainLayer));
			m_Manager.HideScreen(s_Title);
			Engine.Frames(3);
			Assert.True(lTitle == null);
			Show(s_Setting, s_MainLayer);
			// HideScreenLayer removes every screen on the layer, including the first Hud.
			m_Manager.HideScreenLayer(s_MainLayer);
			Engine.Frames(3);
			Assert.False(m_Manager.IsLayerActive(s_MainLayer));
			Assert.False(m_Manager.ContainsScreen(s_Hud));
		}

		[Fact]
		public void ChangeScreen_ReplacesTheMainScreenInEveryForm()
		{
			// The first change loads the default scene "Main" before showing the title.
			Coroutine<UIScreen> lFirst = m_Manager.ChangeAndGetScreen(s_Title);
			Settle();
			Assert.Same(lFirst.Value, m_Manager.GetScreen(s_Title, s_MainLayer));
			Assert.Equal("Main", Application.loadedLevelName);

			m_Events.Clear();
			Coroutine<UIScreen> lSecond = m_Manager.ChangeAndGetScreenWithoutTransition(s_Hud, "infos");
			Settle();
			Assert.Same(lSecond.Value, m_Manager.GetScreen(s_Hud));
			Assert.False(m_Manager.ContainsScreen(s_Title));
			// Without a transition, the old screen is destroyed before the new one loads.
			Assert.Equal(new[] { "begin TitleScreen>Hud", "out TitleScreen", "destroyed TitleScreen", "loaded Hud", "in Hud", "end TitleScreen>Hud" }, m_Events);

			m_Events.Clear();
			Coroutine<UIScreen> lThird = m_Manager.ChangeAndGetScreenInstant(s_Setting);
			Settle();
			Assert.Same(lThird.Value, m_Manager.GetScreen(s_Setting));
			// Instant loads and shows the new screen before the old one is destroyed, unlike the
			// form above.
			Assert.Equal(new[] { "begin Hud>SettingPage", "out Hud", "loaded SettingPage", "in SettingPage", "destroyed Hud", "end Hud>SettingPage" }, m_Events);

			// A screen that cannot be loaded ends its change, so the next one runs.
			m_Manager.ChangeAndGetScreen(s_Loader);
			Settle();
			Coroutine<UIScreen> lFourth = m_Manager.ChangeAndGetScreen(s_Title);
			Settle();
			Assert.NotNull(lFourth.Value);
			Assert.Same(lFourth.Value, m_Manager.GetScreen(s_Title));
		}

		[Fact]
		public void ChangeScreenWithTransition_CoversTheChangeOnTheTransitionLayer()
		{
			m_Manager.ChangeScreen(s_Title);
			Settle();
			bool lCovered = false;
			Coroutine<UIScreen> lChange = m_Manager.ChangeAndGetScreenWithTransition(s_Hud, s_Fade);
			// Samples every frame for a moment when the old screen is gone, the new one is present
			// and the fade is drawn above it.
			for (int i = 0; i < 30; ++i)
			{
				Engine.Frame();
				UIScreen lFade = m_Manager.GetScreen(s_Fade, s_TransitionLayer);
				if (lFade != null && m_Manager.GetScreen(s_Title) == null && m_Manager.GetScreen(s_Hud) != null)
					lCovered |= Visible(lFade) && Depth(lFade) > Depth(m_Manager.GetScreen(s_Hud));
			}
			Assert.True(lCovered);
			// The transition layer is empty again once the change ends.
			Assert.False(m_Manager.IsLayerActive(s_TransitionLayer));
			Assert.Same(lChange.Value, m_Manager.GetScreen(s_Hud, s_MainLayer));
			Assert.True(Visible(lChange.Value));
			Assert.Empty(m_Errors);
		}

		[Fact]
		public void LoadingScreen_ShowsOnItsLayerAndGoesOnAtEndLoading()
		{
			// UIScreenLoading exposes the previous and next screens of the change it covers.
			ScreenPrefab<UIScreenLoading>(s_Loader);
			List<UIScreenLoading> lLoaded = new List<UIScreenLoading>();
			System.Action<UIScreenLoading> lOnLoaded = l => lLoaded.Add(l);
			// The event is static, so the handler is removed in finally even when an assert
			// throws.
			ScreenManager.OnLoadingScreenLoaded += lOnLoaded;
			try
			{
				m_Manager.ChangeScreen(s_Title);
				Settle();
				// Sets the loader for the next change; until EndLoading, neither the old nor the
				// new screen is present.
				m_Manager.LoadingScreen_SetLoading(s_Loader);
				m_Manager.ChangeScreen(s_Hud);
				Settle();
				UIScreenLoading lLoading = Assert.Single(lLoaded);
				Assert.Same(lLoading, m_Manager.GetScreen(s_Loader, s_LoadingLayer));
				Assert.Equal(s_Title, lLoading.m_PreviousScreen);
				Assert.Equal(s_Hud, lLoading.m_NextScreen);
				Assert.False(m_Manager.ContainsScreen(s_Title));
				Assert.False(m_Manager.ContainsScreen(s_Hud));

				lLoading.EndLoading();
				Settle();
				Assert.True(lLoading == null);
				Assert.NotNull(m_Manager.GetScreen(s_Hud, s_MainLayer));
				Assert.False(m_Manager.IsLayerActive(s_LoadingLayer));
			}
			finally
			{
				ScreenManager.OnLoadingScreenLoaded -= lOnLoaded;
			}
			Assert.Empty(m_Errors);
		}

		[Fact]
		public void Rules_LoadingBreakGoesElsewhereAndWithoutAnswerTheDefaultTimeEndsIt()
		{
			UIScreenLoading lPrefab = ScreenPrefab<UIScreenLoading>(s_Loader);
			UIScreen lCalled = null;
			m_Manager.LoadingScreen_SetLoading(s_Loader);
			m_Manager.ChangeScreen(s_Hud);
			Settle();
			UIScreenLoading lLoading = (UIScreenLoading)m_Manager.GetScreen(s_Loader);
			// Redirects the pending change to Setting; the callback gets the Setting screen, and
			// Hud is never shown.
			lLoading.BreakAndGoTo(s_Setting, null, s => lCalled = s);
			lLoading.EndLoading();
			Settle();
			Assert.False(m_Manager.ContainsScreen(s_Hud));
			Assert.Same(lCalled, m_Manager.GetScreen(s_Setting, s_MainLayer));

			// The registered prefab is edited for the next load: with no answer awaited, the
			// default time of 1 ends loading by itself.
			lPrefab.m_WaitForLoadingAnswer = false;
			lPrefab.m_DefaultLoadingTime = 1f;
			m_Manager.LoadingScreen_SetLoading(s_Loader);
			m_Manager.ChangeScreen(s_Title);
			Engine.Frames(30);
			// The loader is still present after 30 frames, so the end comes from the timer and not
			// from settling.
			Assert.True(m_Manager.ContainsScreen(s_Loader));
			Assert.True(Engine.RunUntil(() => m_Manager.GetScreen(s_Title) != null, 60));
			Settle();
			Assert.False(m_Manager.ContainsScreen(s_Loader));
		}

		[Fact]
		public void LoadPrevious_GoesBackThroughScreensAndLevels()
		{
			// Changes asked in one frame run in order, leaving a history of Hud, Title, the Arena
			// level and Setting.
			m_Manager.ChangeScreen(s_Hud);
			m_Manager.ChangeScreen(s_Title);
			m_Manager.ChangeLevel("Arena");
			m_Manager.ChangeScreen(s_Setting);
			Settle();
			Assert.NotNull(m_Manager.GetScreen(s_Setting));
			// Setting comes after a level change, so the default scene "Main" is loaded back.
			Assert.Equal("Main", Application.loadedLevelName);

			m_Manager.LoadPrevious();
			Settle();
			Assert.Equal("Arena", Application.loadedLevelName);
			// Going back to the Arena level leaves no screen on the main layer.
			Assert.False(m_Manager.IsLayerActive(s_MainLayer));
			m_Manager.LoadPreviousWithTransition(s_Fade);
			Settle();
			Assert.Equal("Main", Application.loadedLevelName);
			Assert.NotNull(m_Manager.GetScreen(s_Title));
			m_Manager.LoadPreviousWithoutTransition();
			Settle();
			Assert.NotNull(m_Manager.GetScreen(s_Hud));
			Assert.Empty(m_Errors);
			// The history is used up at Hud, so one more LoadPrevious logs one error and keeps
			// Hud.
			m_Manager.LoadPrevious();
			Settle();
			Assert.Single(m_Errors);
			Assert.NotNull(m_Manager.GetScreen(s_Hud));
		}

		[Fact]
		public void ChangeLevel_HidesTheMainLayerLoadsTheLevelAndTheNextChangeComesBack()
		{
			m_Manager.ChangeScreen(s_Hud);
			Settle();
			UIScreen lHud = m_Manager.GetScreen(s_Hud);
			m_Events.Clear();
			m_Manager.ChangeLevel("Arena");
			Settle();
			Assert.True(lHud == null);
			Assert.Equal("Arena", Application.loadedLevelName);
			// The main screen leaves between the start and the end of the level change.
			Assert.Equal(new[] { "level Arena", "out Hud", "destroyed Hud", "leveled Arena" }, m_Events);
			Assert.Equal(new[] { "Main", "Arena" }, m_Levels);

			m_Manager.ChangeScreen(s_Title);
			Settle();
			// The next screen change reloads "Main", so m_Levels records it a second time.
			Assert.Equal(new[] { "Main", "Arena", "Main" }, m_Levels);
			Assert.NotNull(m_Manager.GetScreen(s_Title));

			m_Events.Clear();
			m_Manager.ChangeLevelWithTransition("Arena", s_Fade);
			Settle();
			Assert.Equal("Arena", Application.loadedLevelName);
			// With a transition, the fade is shown before the old screen is destroyed and removed
			// before the level change ends.
			Assert.Equal(new[] { "level Arena", "out TitleScreen", "loaded WhiteFade", "in WhiteFade", "destroyed TitleScreen", "out WhiteFade", "destroyed WhiteFade", "leveled Arena" }, m_Events);
		}

		[Fact]
		public void ScreenAnimation_PlaysItsClipsAndIntroAndOutroWaitForTheLongest()
		{
			UIScreen lPrefab = ScreenPrefab<UIScreen>(s_Title);
			Animation lAnimation = lPrefab.gameObject.AddComponent<Animation>();
			// Clips of length 0.5 and 1; the intro plays both, "long" reversed, and waits for the
			// longer one.
			lAnimation.m_Clips.Add(new AnimationClip { name = "short", length = 0.5f });
			lAnimation.m_Clips.Add(new AnimationClip { name = "long", length = 1f });
			UIScreenAnimation lScreenAnimation = lPrefab.gameObject.AddComponent<UIScreenAnimation>();
			lScreenAnimation.m_AnimationsIn = new List<UIScreenAnimation.UIScreenAnimationInfos>
			{
				new UIScreenAnimation.UIScreenAnimationInfos { m_Animation = lAnimation, m_AnimationName = "short" },
				new UIScreenAnimation.UIScreenAnimationInfos { m_Animation = lAnimation, m_AnimationName = "long", m_AnimationMode = UIScreenAnimation.AnimationMode.Reverse }
			};
			lScreenAnimation.m_AnimationsOut = new List<UIScreenAnimation.UIScreenAnimationInfos>
			{
				new UIScreenAnimation.UIScreenAnimationInfos { m_Animation = lAnimation, m_AnimationName = "short", m_AnimationMode = UIScreenAnimation.AnimationMode.Reverse }
			};

			UIScreen lTitle = Show(s_Title, s_MainLayer);
			Animation lPlayed = lTitle.GetComponent<Animation>();
			Assert.True(lPlayed.IsPlaying("long"));
			// Reverse mode plays at speed -1 from the clip's end, so time starts at its length of
			// 1.
			Assert.Equal(-1f, lPlayed["long"].speed);
			Assert.Equal(1f, lPlayed["long"].time);
			Assert.Equal(1f, lPlayed["short"].speed);
			// After 55 frames the reversed clip of length 1 has not ended, so the "in" event must
			// not have been logged yet.
			Engine.Frames(55);
			Assert.DoesNotContain("in TitleScreen", m_Events);
			Assert.True(Engine.RunUntil(() => m_Events.Contains("in TitleScreen"), 10));

			m_Manager.HideScreen(lTitle);
			// The outro reverses "short" from time 0.5, and the screen stays until it ends.
			Assert.Equal(0.5f, lPlayed["short"].time);
			Assert.Equal(-1f, lPlayed["short"].speed);
			Engine.Frames(25);
			Assert.True(lTitle != null);
			Assert.True(Engine.RunUntil(() => lTitle == null, 10));
		}

		[Fact]
		public void LegoScreenManager_ShowsOnItsLayerTracksAndHidesItsScreens()
		{
			// The lego manager shows its screens on the layer set as m_ExtentionLayer, here the
			// pop-up layer.
			LegoScreenManager lLego = Build<LegoScreenManager>("LegoScreenManager", l => l.m_ExtentionLayer = s_PopUpLayer);
			lLego.ShowCustomScreen(s_PopUp, null);
			Settle();
			UIScreen lPopUp = m_Manager.GetScreen(s_PopUp, s_PopUpLayer);
			Assert.NotNull(lPopUp);
			lLego.ShowCustomScreen(s_Terms, null);
			Settle();
			Assert.True(Visible(m_Manager.GetScreen(s_Terms, s_PopUpLayer)));
			// A newer lego screen hides the one shown before it, and hiding the newer one shows it
			// again.
			Assert.False(Visible(lPopUp));

			lLego.HideLatestScreen();
			Settle();
			Assert.False(m_Manager.ContainsScreen(s_Terms));
			Assert.True(Visible(lPopUp));
			lLego.HideLatestScreen();
			Settle();
			Assert.False(m_Manager.IsLayerActive(s_PopUpLayer));

			lLego.ShowCustomScreen(s_PopUp, null);
			lLego.ShowCustomScreen(s_Fade, null);
			Settle();
			lLego.HideScreen(s_Fade);
			Settle();
			Assert.False(m_Manager.ContainsScreen(s_Fade));
			lLego.HideLayer();
			Settle();
			Assert.False(m_Manager.IsLayerActive(s_PopUpLayer));
			// HideLatestScreen with nothing shown must log no error.
			lLego.HideLatestScreen();
			lLego.ShowCustomScreen(s_Terms, null);
			Settle();
			// Destroying the lego manager must also take down the screen it still shows.
			Object.Destroy(lLego.gameObject);
			Settle();
			Assert.False(m_Manager.IsLayerActive(s_PopUpLayer));
			Assert.Empty(m_Errors);
		}

		[Fact]
		public void Rules_PriorityOrderAndCameraDepthsLayerByLayer()
		{
			UIScreen lHud = Show(s_Hud, s_MainLayer, 5);
			UIScreen lPopUp = Show(s_PopUp, s_PopUpLayer);
			UIScreen lTitle = Show(s_Title, s_MainLayer, 0);
			UIScreen lSetting = Show(s_Setting, s_MainLayer, 5);
			UIScreen lTerms = Show(s_Terms, s_GameplayLayer);
			// Depth orders by layer, then priority, then showing order: Terms on layer 1 gets 10,
			// Title at priority 0 gets 11, Hud and Setting at priority 5 get 12 and 13 in the
			// order shown, and PopUp on layer 3 gets 14.
			Assert.Equal(new[] { 10f, 11f, 12f, 13f, 14f }, new[] { Depth(lTerms), Depth(lTitle), Depth(lHud), Depth(lSetting), Depth(lPopUp) });
		}

		[Fact]
		public void Rules_HideOtherHidesTheScreensBelowAndRestoresThem()
		{
			UIScreen lHud = Show(s_Hud, s_MainLayer, 0);
			// hideOther at priority 5 hides the lower Hud.
			UIScreen lTitle = Show(s_Title, s_MainLayer, 5, true);
			Assert.False(Visible(lHud));
			UIScreen lFade = Show(s_Fade, s_MainLayer, 0);
			// A priority 0 screen shown under an active hide-other screen starts hidden.
			Assert.False(Visible(lFade));
			UIScreen lSetting = Show(s_Setting, s_MainLayer, 9, true);
			Assert.Equal(new[] { false, false, false, true }, new[] { Visible(lHud), Visible(lFade), Visible(lTitle), Visible(lSetting) });

			m_Manager.HideScreen(lSetting);
			Engine.Frames(3);
			// Hiding Setting shows Title again, and Title still hides the screens below it.
			Assert.Equal(new[] { false, false, true }, new[] { Visible(lHud), Visible(lFade), Visible(lTitle) });
			m_Manager.HideScreen(lTitle);
			Engine.Frames(3);
			Assert.Equal(new[] { true, true }, new[] { Visible(lHud), Visible(lFade) });
		}

		[Fact]
		public void Rules_InputGoesToTheTopScreenAndNotUnderABlockingLayer()
		{
			UIScreen lTerms = Show(s_Terms, s_GameplayLayer);
			UIScreen lHud = Show(s_Hud, s_MainLayer, 0);
			UIScreen lTitle = Show(s_Title, s_MainLayer, -1);
			// Only the top screen of each layer gets input; Title at priority -1 sits under Hud.
			Assert.Equal(new[] { true, true, false }, new[] { Input(lTerms), Input(lHud), Input(lTitle) });
			UIScreen lPopUp = Show(s_PopUp, s_PopUpLayer);
			UIScreen lSetting = Show(s_Setting, s_MainLayer, 0);
			// With a screen on the pop-up layer, every screen on lower layers loses input, even
			// the newly shown Setting.
			Assert.Equal(new[] { false, false, false, false, true }, new[] { Input(lTerms), Input(lHud), Input(lTitle), Input(lSetting), Input(lPopUp) });

			m_Manager.HideScreen(lPopUp);
			Engine.Frames(3);
			// Once the pop-up is gone, Setting tops the main layer and Terms gets input back.
			Assert.Equal(new[] { true, false, false, true }, new[] { Input(lTerms), Input(lHud), Input(lTitle), Input(lSetting) });
			m_Manager.HideScreen(lSetting);
			Engine.Frames(3);
			Assert.True(Input(lHud));
		}

		[Fact]
		public void Rules_ChangesAskedInOneFrameRunInOrder()
		{
			m_Manager.ChangeScreenWithoutTransition(s_Hud);
			m_Manager.ChangeScreenWithTransition(s_Title, s_Fade);
			m_Manager.ChangeScreenInstant(s_Hud);
			Settle();
			List<string> lChanges = m_Events.FindAll(e => e.StartsWith("begin") || e.StartsWith("end"));
			// Each change begins only after the previous one ends, and the first one's null origin
			// logs as "-".
			Assert.Equal(new[] { "begin ->Hud", "end ->Hud", "begin Hud>TitleScreen", "end Hud>TitleScreen", "begin TitleScreen>Hud", "end TitleScreen>Hud" }, lChanges);
			Assert.NotNull(m_Manager.GetScreen(s_Hud, s_MainLayer));
			Assert.False(m_Manager.ContainsScreen(s_Title));
		}

		[Fact]
		public void Rules_HistoryIsTrimmedBackToAScreenSeenAgain()
		{
			// Hud and Title come back a second time, so the history is cut back to their first
			// entries, leaving only Hud before Title.
			foreach (RData lScreen in new[] { s_Hud, s_Title, s_Setting, s_Hud, s_Title })
				m_Manager.ChangeScreen(lScreen);
			Settle();
			m_Manager.LoadPrevious();
			Settle();
			Assert.NotNull(m_Manager.GetScreen(s_Hud));
			m_Manager.LoadPrevious();
			Settle();
			Assert.Single(m_Errors);
		}
	}
}
