// The player's part, and no more: what a built game's scene and asset files would do. It registers blank
// placeholder prefabs and the hero selector level, builds the boot scene, runs frames on the engine stand-in
// and presses the selector's and the popup's buttons as a player would. Each line printed is a step the
// game's code did; a step that did not happen ends the run with exit code 1.
using System;
using System.Collections.Generic;
using System.IO;
using BelmeZa;
using UnityEngine;
using Object = UnityEngine.Object;

static class Program
{
	/// <summary>
	/// Used both to register the level builder and to change to that level, so the two names always
	/// match.
	/// </summary>
	const string HERO_SELECTOR_LEVEL = "HeroSelector";

	/// <summary>
	/// Arguments are hero names, matched case for case against the HEROES names. One unknown name
	/// ends the run with 1 before any setup, and no arguments selects LEWA_JUNGLE then GALI_WATER.
	/// Any exception from the run is printed and returns 1.
	/// </summary>
	static int Main(string[] a_Args)
	{
		List<GameEnums.HEROES> lHeroes = new List<GameEnums.HEROES>();
		foreach (string lName in a_Args)
		{
			// The check goes through the listed names rather than Enum.Parse alone, which would
			// also accept COUNT or a number string.
			if (!new List<string>(ValidHeroes()).Contains(lName))
			{
				Console.WriteLine("Unknown hero '" + lName + "'. Valid names: " + string.Join(", ", ValidHeroes()));
				return 1;
			}
			lHeroes.Add(Enum.Parse<GameEnums.HEROES>(lName));
		}
		if (lHeroes.Count == 0)
			lHeroes.AddRange(new[] { GameEnums.HEROES.LEWA_JUNGLE, GameEnums.HEROES.GALI_WATER });
		try
		{
			Run(lHeroes);
			return 0;
		}
		catch (Exception lException)
		{
			Console.WriteLine("error: " + lException.Message);
			return 1;
		}
	}

	/// <summary>
	/// Counts up through the integer values from 0 and stops before COUNT, so COUNT itself is never
	/// a valid name.
	/// </summary>
	static IEnumerable<string> ValidHeroes()
	{
		for (GameEnums.HEROES lHero = 0; lHero < GameEnums.HEROES.COUNT; ++lHero)
			yield return lHero.ToString();
	}

	/// <summary>
	/// A missing step throws, and Main turns that throw into its message and exit code 1.
	/// </summary>
	static void Step(bool a_Done, string a_What)
	{
		if (!a_Done)
			throw new Exception("this step did not happen: " + a_What);
		Console.WriteLine("> " + a_What);
	}

	static void Run(List<GameEnums.HEROES> a_Heroes)
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-example");
		Directory.CreateDirectory(Application.persistentDataPath);
		RegisterAssets();
		Application.RegisterLevel(HERO_SELECTOR_LEVEL, BuildHeroSelectorLevel);
		Step(true, "assets and the hero selector level registered, saves under " + Application.persistentDataPath);

		// Subscribed before the boot object is activated, because activation is what wakes the
		// launcher.
		bool lLaunched = false;
		ManagerLauncher.OnManagersLaunched += () => lLaunched = true;
		GameObject lBoot = new GameObject("Boot");
		// The boot object stays inactive while the launcher is set up. AddComponent on an active
		// object wakes the component at once, so its Awake would see an empty m_ManagerList.
		// SetActive(true) wakes it only after the list is filled.
		lBoot.SetActive(false);
		ManagerLauncher lLauncher = lBoot.AddComponent<ManagerLauncher>();
		lLauncher.m_ManagerList = new List<RData>();
		// Each pair is a folder and a prefab name that RegisterAssets creates as Managers/<name>.
		foreach (string lManager in new[] { "ProfileManager", "ScreenManager", "LegoScreenManager", "ApplicationManager", "PlayerProfileManager" })
			lLauncher.m_ManagerList.Add(new RData("Managers", lManager, typeof(GameObject)));
		lBoot.SetActive(true);
		Step(Engine.RunUntil(() => lLaunched, 300), "managers launched: " + lLauncher.transform.childCount + " under the launcher");

		ScreenManager.Instance.ChangeLevel(HERO_SELECTOR_LEVEL);
		RData lBackground = GameEnums.SCREEN.HERO_SELECTOR_BACKGROUND.ToRData();
		RData lSelector = GameEnums.SCREEN.HERO_SELECTOR.ToRData();
		// The selector screen is the one given to the ApplicationManager prefab as
		// m_UIToShowInHeroSelector.
		Step(Engine.RunUntil(() => ScreenManager.Instance.ContainsScreen(lBackground) && ScreenManager.Instance.ContainsScreen(lSelector), 300),
			"level " + Application.loadedLevelName + " loaded: background and selector screens shown");
		// Camera.main finds the Main Camera that BuildHeroSelectorLevel tags and gives a UIScreen.
		Step(ScreenManager.Instance.ContainsScreen(Camera.main.GetComponent<UIScreen>()), "the level's camera added as a screen");

		HeroSelectorLevel lLevel = (HeroSelectorLevel)Object.FindObjectOfType(typeof(HeroSelectorLevel));
		foreach (GameEnums.HEROES lHero in a_Heroes)
		{
			// Each hero is set on the profile and announced with the argument-less event, then 60
			// frames let the level react. Only whether the current hero is active is checked; the
			// camera x, the active heroes and the background sprite are only printed.
			PlayerProfileManager.Instance.m_CurrentHero = lHero;
			Messenger.Broadcast(EventConstants.HERO_SELECTOR_HERO_CHANGED);
			Engine.Frames(60);
			HeroSelectorBackground lScreen = (HeroSelectorBackground)ScreenManager.Instance.GetScreen(lBackground);
			Step(lLevel.GetCurrentHero().activeSelf, string.Format("hero {0}: camera x {1}, active hero {2}, background {3}",
				lHero, Camera.main.transform.localPosition.x, ActiveHeroes(lLevel), lScreen.m_Next.spriteName));
		}

		bool? lAnswer = null;
		// lAnswer stays null until the popup calls back; the arguments are that callback and the
		// question text.
		LegoScreenManager.Instance.ShowCustomScreen(GameEnums.SCREEN.POP_UP.ToRData(), new object[] { (Action<bool>)(a => lAnswer = a), "Play with this hero?" });
		Step(Engine.RunUntil(() => Object.FindObjectOfType(typeof(ConfirmationPopup)) != null, 300), "confirmation popup shown");
		ConfirmationPopup lPopup = (ConfirmationPopup)Object.FindObjectOfType(typeof(ConfirmationPopup));
		Console.WriteLine("  question: " + lPopup.m_TextLabel.text);
		// SendMessage calls OnClickYes on each script of the popup object, as a button press
		// would.
		lPopup.gameObject.SendMessage("OnClickYes");
		// The wait ends once the popup compares as null, as a destroyed UnityEngine.Object does.
		// The step also needs the callback to have received true.
		Step(Engine.RunUntil(() => lPopup == null, 300) && lAnswer == true, "popup answered yes and closed, the callback got " + lAnswer);

		LegoScreenManager.Instance.ShowCustomScreen(GameEnums.SCREEN.WHITE_FADE.ToRData(), null);
		Step(Engine.RunUntil(() => Object.FindObjectOfType(typeof(WhiteFade)) != null, 300), "white fade shown");
		// The fade gets up to 600 frames to run and hide itself. The frame count is read after
		// that wait, so it is the frame at which the fade vanished.
		Step(Engine.RunUntil(() => Object.FindObjectOfType(typeof(WhiteFade)) == null, 600), "white fade faded out and hid itself at frame " + Time.frameCount);
	}

	/// <summary>
	/// Names of the level's heroes that are themselves active, joined with a plus sign. The result
	/// is empty when none is active and holds two names when two show at once.
	/// </summary>
	static string ActiveHeroes(HeroSelectorLevel a_Level)
	{
		List<string> lActive = new List<string>();
		foreach (GameObject lHero in a_Level.mAllHeroes)
		{
			if (lHero.activeSelf)
				lActive.Add(lHero.name);
		}
		return string.Join("+", lActive);
	}

	/// Blank placeholder prefabs at the paths that Resources/Configs/RData names.
	static void RegisterAssets()
	{
		Resources.NewPrefab("Managers/ProfileManager").AddComponent<ProfileManager>();
		ScreenManager lScreens = Resources.NewPrefab("Managers/ScreenManager").AddComponent<ScreenManager>();
		lScreens.m_MainLayer = new ScreenManager.Layer(2);
		lScreens.m_LoadingLayer = new ScreenManager.Layer(4);
		lScreens.m_TransitionLayer = new ScreenManager.Layer(5);
		lScreens.m_DefaultScreenScene = new RData("", "Main", typeof(Object));
		Resources.NewPrefab("Managers/LegoScreenManager").AddComponent<LegoScreenManager>().m_ExtentionLayer = new ScreenManager.Layer(3);
		Resources.NewPrefab("Managers/ApplicationManager").AddComponent<ApplicationManager>().m_UIToShowInHeroSelector = GameEnums.SCREEN.HERO_SELECTOR.ToRData();
		Resources.NewPrefab("Managers/PlayerProfileManager").AddComponent<PlayerProfileManager>();

		Screen<UIScreen>(GameEnums.SCREEN.HERO_SELECTOR);
		HeroSelectorBackground lBackground = Screen<HeroSelectorBackground>(GameEnums.SCREEN.HERO_SELECTOR_BACKGROUND);
		lBackground.m_Background1 = Widget<UISprite>(lBackground, "Background1");
		lBackground.m_Background2 = Widget<UISprite>(lBackground, "Background2");
		ConfirmationPopup lPopup = Screen<ConfirmationPopup>(GameEnums.SCREEN.POP_UP);
		lPopup.m_TextLabel = Widget<UILabel>(lPopup, "Text");
		WhiteFade lFade = Screen<WhiteFade>(GameEnums.SCREEN.WHITE_FADE);
		lFade.m_WhiteBG = Widget<UISprite>(lFade, "White");

		// A hero prefab is made only where no asset sits at its path yet, so heroes that share a
		// path share one prefab with a CustomizationHandler.
		for (GameEnums.HEROES lHero = 0; lHero < GameEnums.HEROES.COUNT; ++lHero)
		{
			RData lData = lHero.ToRData();
			if (Resources.Load(lData.ResourcesName) == null)
				Resources.NewPrefab(lData.ResourcesName).AddComponent<CustomizationHandler>();
		}
	}

	/// <summary>
	/// Makes the screen's prefab at its resource path with a Camera and a T, and lists that camera
	/// as the screen's only camera.
	/// </summary>
	static T Screen<T>(GameEnums.SCREEN a_Screen) where T : UIScreen
	{
		GameObject lPrefab = Resources.NewPrefab(a_Screen.ToRData().ResourcesName);
		Camera lCamera = lPrefab.AddComponent<Camera>();
		T lScreen = lPrefab.AddComponent<T>();
		lScreen.m_ScreenCameras = new List<Camera> { lCamera };
		return lScreen;
	}

	/// <summary>
	/// The widget becomes a child of the screen, and for a prefab screen that makes it part of the
	/// asset.
	/// </summary>
	static T Widget<T>(Component a_Screen, string a_Name) where T : Component
	{
		GameObject lWidget = new GameObject(a_Name);
		lWidget.transform.parent = a_Screen.transform;
		return lWidget.AddComponent<T>();
	}

	/// The hero selector scene: a main camera holding a UIScreen, and the selector with one hero a HEROES value.
	static void BuildHeroSelectorLevel()
	{
		GameObject lCamera = new GameObject("Main Camera");
		lCamera.tag = "MainCamera";
		UIScreen lCameraScreen = lCamera.AddComponent<UIScreen>();
		lCameraScreen.m_ScreenCameras = new List<Camera> { lCamera.AddComponent<Camera>() };

		GameObject lSelector = new GameObject("HeroSelectorLevel");
		// Inactive while the lists are filled, so HeroSelectorLevel's Awake, which SetActive(true)
		// triggers, sees every hero.
		lSelector.SetActive(false);
		HeroSelectorLevel lLevel = lSelector.AddComponent<HeroSelectorLevel>();
		lLevel.mAllHeroes = new List<GameObject>();
		lLevel.mAllHeroesTimePause = new List<float>();
		for (GameEnums.HEROES lHero = 0; lHero < GameEnums.HEROES.COUNT; ++lHero)
		{
			RData lData = lHero.ToRData();
			// Each hero's prefab is instantiated in HEROES order, so entry i of both lists belongs
			// to HEROES value i, with a pause of 0.
			GameObject lObject = (GameObject)Object.Instantiate(Resources.Load(lData.ResourcesName));
			lObject.name = lData.name;
			lLevel.mAllHeroes.Add(lObject);
			lLevel.mAllHeroesTimePause.Add(0f);
		}
		lSelector.SetActive(true);
	}
}
