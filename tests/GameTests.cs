/*
 * Drives the game's screens and gameplay parts through their real messages. The hero selector
 * moves the camera between hero slots, activates heroes, applies their customization, cross-fades
 * the background and unloads heroes in stages. Popups are shown through LegoScreenManager on the
 * PopUp layer. GameCamera follows its target, tweens between views and shakes. The arena gate
 * trigger is checked, and so are the GameEnums helpers. Helpers build each scene and wait frames
 * for the asynchronously loaded screens. Hero changes go through PlayerProfileManager and a
 * Messenger broadcast, as the UI does them, so the level reacts on following frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelmeZa;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class GameTests : TestScene
	{
		/// <summary>
		/// One object per HEROES value, indexed by that value and named as its RData.
		/// </summary>
		readonly List<GameObject> m_Heroes = new List<GameObject>();
		/// <summary>
		/// Its local x places the selector at a slot: x = -60 × slot.
		/// </summary>
		Camera m_Camera;
		ScreenManager.Layer m_PopUp;

		/// The hero selector scene: one hero a HEROES value named as its RData (Gali customizable), the
		/// main camera with its UIScreen, the managers and the two screens' prefabs; its first frame run.
		HeroSelectorLevel OpenSelector(GameEnums.HEROES a_Hero)
		{
			// The heroes are created before the level so it receives the full list through
			// mAllHeroes.
			for (int i = 0; i < (int)GameEnums.HEROES.COUNT; ++i)
				m_Heroes.Add(new GameObject(((GameEnums.HEROES)i).ToRData().name));
			Customizable(m_Heroes[(int)GameEnums.HEROES.GALI_WATER]);
			HeroSelectorLevel lLevel = Build<HeroSelectorLevel>("HeroSelector", l => l.mAllHeroes = m_Heroes);

			Build<ScreenManager>("ScreenManager");
			// The background prefab gets two sprite children, the pair the cross-fade alternates
			// between.
			Prefab<HeroSelectorBackground>("Screens/HeroSelector_BG", b =>
			{
				b.m_Background1 = Child(b.gameObject, "Bg1").AddComponent<UISprite>();
				b.m_Background2 = Child(b.gameObject, "Bg2").AddComponent<UISprite>();
			});
			Prefab<UIScreen>("Screens/HeroSelector2");
			// This setting is what makes the selector open its HERO_SELECTOR screen.
			Build<ApplicationManager>("ApplicationManager", a => a.m_UIToShowInHeroSelector = GameEnums.SCREEN.HERO_SELECTOR.ToRData());
			Build<PlayerProfileManager>("PlayerProfileManager", p => p.m_CurrentHero = a_Hero);
			// The UIScreen on the main camera lists that camera and has a default layer.
			m_Camera = Build<Camera>("Main Camera", c =>
			{
				c.tag = "MainCamera";
				UIScreen lScreen = c.gameObject.AddComponent<UIScreen>();
				lScreen.m_ScreenCameras = new List<Camera> { c };
				lScreen.m_DefaultLayer = new ScreenManager.Layer();
			});
			// Both screens come from prefabs a few frames later; one more frame lets the level act
			// on them.
			Assert.True(Engine.RunUntil(() => Background() != null && ScreenManager.Instance.GetScreen(GameEnums.SCREEN.HERO_SELECTOR.ToRData()) != null, 10));
			Engine.Frame();
			return lLevel;
		}

		static GameObject Child(GameObject a_Parent, string a_Name)
		{
			GameObject lChild = new GameObject(a_Name);
			lChild.transform.parent = a_Parent.transform;
			return lChild;
		}

		/// A CustomizationHandler on the hero that chooses piece 1 of the left high arm's two; the arm.
		static Transform Customizable(GameObject a_Hero)
		{
			// Chooses piece 1 for the first part, so Piece1 is the active one and Piece0 is not.
			a_Hero.AddComponent<CustomizationHandler>().m_ChosenPieces = new List<int> { 1 };
			GameObject lPart = Child(a_Hero, "HighArm_L");
			Child(lPart, "Piece0");
			Child(lPart, "Piece1");
			return lPart.transform;
		}

		static HeroSelectorBackground Background()
		{
			return ScreenManager.Instance.GetScreen(GameEnums.SCREEN.HERO_SELECTOR_BACKGROUND.ToRData()) as HeroSelectorBackground;
		}

		/// Changes the profile's hero as the selector's UI does; the camera's local x, frame by frame.
		List<float> ChangeHero(GameEnums.HEROES a_Hero, int a_Frames)
		{
			// The hero is set before the broadcast, because the level reads the profile when it
			// hears the event.
			PlayerProfileManager.Instance.m_CurrentHero = a_Hero;
			Messenger.Broadcast(EventConstants.HERO_SELECTOR_HERO_CHANGED);
			List<float> lXs = new List<float>();
			for (int i = 0; i < a_Frames; ++i)
			{
				Engine.Frame();
				lXs.Add(m_Camera.transform.localPosition.x);
			}
			return lXs;
		}

		bool OnlyActive(GameEnums.HEROES a_Hero)
		{
			// A hero counts as active by activeSelf; exactly the given one must be on.
			return m_Heroes.TrueForAll(h => h.activeSelf == (h == m_Heroes[(int)a_Hero]));
		}

		[Fact]
		public void HeroSelector_OpensItsScreensAndTweensTheCameraToTheHeroSlot()
		{
			OpenSelector(GameEnums.HEROES.TAHU_FIRE);
			Assert.True(ApplicationManager.Instance.IsFromHeroSelector);
			Assert.NotNull(ScreenManager.Instance.GetScreen(GameEnums.SCREEN.HERO_SELECTOR_BACKGROUND.ToRData(), ScreenManager.Instance.GetLayerByName("Background")));
			Assert.NotNull(ScreenManager.Instance.GetScreen(GameEnums.SCREEN.HERO_SELECTOR.ToRData(), ScreenManager.Instance.GetLayerByName("MainMenu")));
			Assert.True(ScreenManager.Instance.IsLayerActive(ScreenManager.Instance.GetLayerByName("Gameplay")));
			Assert.True(OnlyActive(GameEnums.HEROES.TAHU_FIRE));
			// TAHU_FIRE has slot 0, so the camera starts at x = 0.
			Assert.Equal(0f, m_Camera.transform.localPosition.x);

			Transform lArm = m_Heroes[(int)GameEnums.HEROES.GALI_WATER].transform.Find("HighArm_L");
			// Gali has slot 3, so the target is -180. Midway, at frame 12, x lies between -120 and
			// -60, and both heroes are still active.
			List<float> lXs = ChangeHero(GameEnums.HEROES.GALI_WATER, 12);
			// The customization is applied as the hero changes, before the camera arrives.
			Assert.False(lArm.Find("Piece0").gameObject.activeSelf);
			Assert.True(lArm.Find("Piece1").gameObject.activeSelf);
			Assert.InRange(lXs[11], -120f, -60f);
			Assert.True(m_Heroes[0].activeSelf && m_Heroes[(int)GameEnums.HEROES.GALI_WATER].activeSelf);
			Engine.Frames(13);
			// 13 frames later the tween has ended exactly on the slot and only Gali is active.
			Assert.Equal(-180f, m_Camera.transform.localPosition.x);
			Assert.True(OnlyActive(GameEnums.HEROES.GALI_WATER));

			// A special shares its base hero's name; its own object is customized while the base is still active.
			ChangeHero(GameEnums.HEROES.TAHU_FIRE, 30);
			Transform lSpecialArm = Customizable(m_Heroes[(int)GameEnums.HEROES.TAHU_FIRE_SPECIAL]);
			ChangeHero(GameEnums.HEROES.TAHU_FIRE_SPECIAL, 1);
			Assert.False(lSpecialArm.Find("Piece0").gameObject.activeSelf);
			Assert.True(lSpecialArm.Find("Piece1").gameObject.activeSelf);
		}

		[Fact]
		public void HeroSelector_EveryHeroHasItsSlotAndSpecialsShareTheBaseHerosSlotAndElement()
		{
			OpenSelector(GameEnums.HEROES.TAHU_FIRE);
			// Heroes 0 to 5 take slots 0 to 5; the specials 6, 7 and 8 reuse slots 0, 1 and 2 and
			// the elements of those heroes. Hero 4, for instance, sits at x = -240 with the Stone
			// background.
			int[] lSlots = { 0, 1, 2, 3, 4, 5, 0, 1, 2 };
			string[] lSprites = { "Fire", "Ice", "Earth", "Water", "Stone", "Jungle", "Fire", "Ice", "Earth" };
			for (int i = 1; i < lSlots.Length; ++i)
			{
				ChangeHero((GameEnums.HEROES)i, 30);
				// Starting at 1 because the selector opens on hero 0; 30 frames per change let
				// each tween end.
				Assert.Equal(-60f * lSlots[i], m_Camera.transform.localPosition.x);
				Assert.True(OnlyActive((GameEnums.HEROES)i));
				// The sprite is "<Element>_Background" in the atlas
				// "HeroSelector_<Element>_Background_Atlas".
				Assert.Equal(lSprites[i] + "_Background", Background().m_Next.spriteName);
				Assert.Equal("HeroSelector_" + lSprites[i] + "_Background_Atlas", Background().m_Next.atlasName);
			}
		}

		[Fact]
		public void HeroSelector_WrapsPastTheEndBetweenSlotZeroAndFive()
		{
			OpenSelector(GameEnums.HEROES.TAHU_FIRE);
			// From slot 0 to slot 5 the camera first moves right to +60, one slot past 0, then
			// jumps to -300; back, it moves to -360 and jumps to 0.
			List<float> lLeft = ChangeHero(GameEnums.HEROES.LEWA_JUNGLE, 30);
			List<float> lRight = ChangeHero(GameEnums.HEROES.TAHU_FIRE, 30);
			foreach (float x in lLeft.Concat(lRight))
				Assert.True(x >= 0f || x <= -300f, "crossed the middle slots at " + x);
			// Past the end the camera jumps to the same view, never back to the slot it left.
			Assert.Equal(60f, lLeft.Max());
			Assert.Equal(-300f, lLeft.Min());
			Assert.Equal(-300f, lLeft[29]);
			Assert.Equal(-360f, lRight.Min());
			Assert.Equal(0f, lRight.Max());
			Assert.Equal(0f, lRight[29]);
			Assert.True(OnlyActive(GameEnums.HEROES.TAHU_FIRE));
		}

		[Fact]
		public void HeroSelector_ManualDeloadDestroysHeroesOneAFrameAndDestroyClearsFlagAndListeners()
		{
			HeroSelectorLevel lLevel = OpenSelector(GameEnums.HEROES.TAHU_FIRE);
			int lCalled = 0;
			// The broadcast carries a callback to call once every hero is destroyed.
			Messenger.Broadcast<Action>(EventConstants.MANUALLY_DELOAD_HERO_SELECTOR, () => lCalled++);
			Engine.Frame();
			// One frame in, the first two heroes are gone and the third remains.
			Assert.True(m_Heroes[0] == null && m_Heroes[1] == null && m_Heroes[2] != null);
			Assert.True(Engine.RunUntil(() => lCalled == 1, 10));
			Assert.True(m_Heroes.TrueForAll(h => h == null));

			GameObject.Destroy(lLevel.gameObject);
			Engine.Frame();
			// Destroying the level clears the flag and removes its listener, so the broadcast
			// after it reaches no destroyed level.
			Assert.False(ApplicationManager.Instance.IsFromHeroSelector);
			Messenger.Broadcast(EventConstants.HERO_SELECTOR_HERO_CHANGED);
		}

		[Fact]
		public void HeroSelectorBackground_CrossFadesToAnotherElementInAbout100Frames()
		{
			OpenSelector(GameEnums.HEROES.TAHU_FIRE);
			HeroSelectorBackground lBackground = Background();
			Assert.Equal("Fire_Background", lBackground.m_Background1.spriteName);
			Assert.Equal("HeroSelector_Fire_Background_Atlas", lBackground.m_Background1.atlasName);

			// After 50 frames Fire is fading out and Ice in, both near half alpha.
			ChangeHero(GameEnums.HEROES.KOPAKA_ICE, 50);
			Assert.Equal("Fire_Background", lBackground.m_Background1.spriteName);
			Assert.Equal("Ice_Background", lBackground.m_Background2.spriteName);
			Assert.InRange(lBackground.m_Background1.alpha, 0.4f, 0.6f);
			Assert.InRange(lBackground.m_Background2.alpha, 0.4f, 0.6f);
			Engine.Frames(45);
			Assert.True(lBackground.m_Background2.alpha < 1f);
			// The fade is still running 95 frames in and ends within 10 more, with Background2
			// fully shown and Background1 hidden.
			Assert.True(Engine.RunUntil(() => lBackground.m_Background2.alpha == 1f, 10));
			Assert.Equal(0f, lBackground.m_Background1.alpha);
		}

		[Fact]
		public void HeroSelectorBackground_SameBackgroundDoesNotFade()
		{
			OpenSelector(GameEnums.HEROES.GALI_WATER);
			HeroSelectorBackground lBackground = Background();
			// 120 frames let the Water to Fire fade finish.
			ChangeHero(GameEnums.HEROES.TAHU_FIRE, 120);
			// The special has the same element, so its background is not faded again.
			ChangeHero(GameEnums.HEROES.TAHU_FIRE_SPECIAL, 1);
			Assert.Equal(1f, lBackground.m_Background2.alpha);
			Assert.Equal(0f, lBackground.m_Background1.alpha);
			Assert.Equal("Fire_Background", lBackground.m_Background2.spriteName);
		}

		/// The ScreenManager and the game's LegoScreenManager on the PopUp layer, with a screen prefab.
		T PopupScene<T>(string a_Path) where T : UIScreen
		{
			Build<ScreenManager>("ScreenManager");
			// m_PopUp is kept so Show and Closed can look screens up on that layer.
			m_PopUp = ScreenManager.Instance.GetLayerByName("PopUp");
			Build<LegoScreenManager>("LegoScreenManager", l => l.m_ExtentionLayer = m_PopUp);
			// The prefab is returned so a test can add components to it before the screen is
			// instantiated from it.
			return Prefab<T>(a_Path);
		}

		T Show<T>(GameEnums.SCREEN a_Screen, object a_Infos) where T : UIScreen
		{
			// a_Infos is handed to the screen, which reads its text, or its callback and text,
			// from it.
			LegoScreenManager.Instance.ShowCustomScreen(a_Screen.ToRData(), a_Infos);
			Assert.True(Engine.RunUntil(() => ScreenManager.Instance.GetScreen(a_Screen.ToRData(), m_PopUp) != null, 10));
			return (T)ScreenManager.Instance.GetScreen(a_Screen.ToRData(), m_PopUp);
		}

		bool Closed(UIScreen a_Screen)
		{
			// A closed screen is destroyed and its layer deactivated, within 10 frames.
			return Engine.RunUntil(() => a_Screen == null && !ScreenManager.Instance.IsLayerActive(m_PopUp), 10);
		}

		[Fact]
		public void PopupScreen_ShowsItsTextAndOnClickCloseHidesIt()
		{
			PopupScreen lPrefab = PopupScene<PopupScreen>("Screens/PopUp");
			lPrefab.m_TextLabel = lPrefab.gameObject.AddComponent<UILabel>();
			PopupScreen lPopup = Show<PopupScreen>(GameEnums.SCREEN.POP_UP, "Hello");
			Assert.Equal("Hello", lPopup.m_TextLabel.text);
			lPopup.SendMessage("OnClickClose");
			Assert.True(Closed(lPopup));
		}

		ConfirmationPopup ShowConfirmation(List<bool> a_Answers)
		{
			ConfirmationPopup lPrefab = PopupScene<ConfirmationPopup>("Screens/PopUp");
			lPrefab.m_TextLabel = lPrefab.gameObject.AddComponent<UILabel>();
			// A confirmation takes an object[] of the answer callback and the text, in that order.
			ConfirmationPopup lPopup = Show<ConfirmationPopup>(GameEnums.SCREEN.POP_UP, new object[] { (Action<bool>)a_Answers.Add, "Sure?" });
			Assert.Equal("Sure?", lPopup.m_TextLabel.text);
			return lPopup;
		}

		[Fact]
		public void ConfirmationPopup_YesCallsBackTrueAndCloses()
		{
			List<bool> lAnswers = new List<bool>();
			ConfirmationPopup lPopup = ShowConfirmation(lAnswers);
			lPopup.SendMessage("OnClickYes");
			Assert.Equal(new[] { true }, lAnswers);
			Assert.True(Closed(lPopup));
		}

		[Fact]
		public void ConfirmationPopup_NoCallsBackFalseAndCloses()
		{
			List<bool> lAnswers = new List<bool>();
			ConfirmationPopup lPopup = ShowConfirmation(lAnswers);
			lPopup.SendMessage("OnClickNo");
			Assert.Equal(new[] { false }, lAnswers);
			Assert.True(Closed(lPopup));
		}

		[Fact]
		public void LabelNotificationScreen_ShowsItsTextAndHidesAfterTwoSeconds()
		{
			LabelNotificationScreen lPrefab = PopupScene<LabelNotificationScreen>("Screens/PopUp");
			lPrefab.m_TextLabel = lPrefab.gameObject.AddComponent<UILabel>();
			LabelNotificationScreen lNotification = Show<LabelNotificationScreen>(GameEnums.SCREEN.POP_UP, "Saved");
			Assert.Equal("Saved", lNotification.m_TextLabel.text);
			// 114 frames in, the notification is still shown; it closes within 10 more.
			Engine.Frames(114);
			Assert.True(lNotification != null);
			Assert.True(Closed(lNotification));
		}

		[Fact]
		public void WhiteFade_FadesOutByAHundredthAFrameThenHidesThroughLegoScreenManager()
		{
			WhiteFade lPrefab = PopupScene<WhiteFade>("Screens/WhiteFade");
			lPrefab.m_WhiteBG = lPrefab.gameObject.AddComponent<UISprite>();
			WhiteFade lFade = Show<WhiteFade>(GameEnums.SCREEN.WHITE_FADE, null);
			UISprite lSprite = lFade.m_WhiteBG;
			Engine.Frames(2);
			float lAlpha = lSprite.alpha;
			Assert.True(lAlpha < 1f);
			Engine.Frames(50);
			// The alpha drops by 0.01 a frame, so 50 frames lower it by 0.5, compared to 3
			// decimals.
			Assert.Equal(lAlpha - 0.5f, lSprite.alpha, 3);
			Assert.True(lFade != null);
			// Once the alpha reaches zero the fade closes itself, within 55 more frames.
			Assert.True(Engine.RunUntil(() => lFade == null, 55));
			Assert.True(lSprite.alpha <= 0f);
			Assert.False(ScreenManager.Instance.IsLayerActive(m_PopUp));
		}

		/// A rig of the game's camera with its two dummies placed against a target at (1, 2, 0).
		GameCamera CameraRig(out Transform a_Target)
		{
			// The close-up dummy sits at (0, 3, -4), pitched 20° with a 30° field of view; the
			// gameplay dummy sits at (0, 10, -10), pitched 50°.
			Camera lCloseUp = Build<Camera>("CloseUp", c =>
			{
				c.fieldOfView = 30f;
				c.transform.position = new Vector3(0f, 3f, -4f);
				c.transform.rotation = Quaternion.Euler(20f, 0f, 0f);
			});
			Camera lGameplay = Build<Camera>("Gameplay", c =>
			{
				c.transform.position = new Vector3(0f, 10f, -10f);
				c.transform.rotation = Quaternion.Euler(50f, 0f, 0f);
			});
			GameCamera lRig = Build<GameCamera>("Rig", g =>
			{
				g.gameObject.AddComponent<Camera>();
				g.m_CloseUpDummy = lCloseUp;
				g.m_GameplayDummy = lGameplay;
			});
			// On creation the rig copies the close-up dummy's pose and field of view.
			Assert.Equal(lCloseUp.transform.position, lRig.transform.position);
			Assert.Equal(lCloseUp.transform.rotation, lRig.transform.rotation);
			Assert.Equal(30f, lRig.GetComponent<Camera>().fieldOfView);
			a_Target = new GameObject("Target").transform;
			a_Target.position = new Vector3(1f, 2f, 0f);
			lRig.Initialize(a_Target, true);
			// Initialize hides both dummies; only their poses are used from then on.
			Assert.False(lCloseUp.gameObject.activeSelf || lGameplay.gameObject.activeSelf);
			return lRig;
		}

		[Fact]
		public void GameCamera_FollowsTheTargetAtTheCloseUpOffsetAndEasesToANewTarget()
		{
			Transform lTarget;
			GameCamera lRig = CameraRig(out lTarget);
			lTarget.position = new Vector3(5f, 7f, 0f);
			lRig.SetResultScreenOffset(new Vector3(0f, 0f, 2f));
			Engine.Frame();
			// The close-up offset is dummy minus target, (-1, 1, -4). With the target at (5, 7, 0)
			// plus the result-screen offset (0, 0, 2), that gives (4, 8, -2).
			Assert.Equal(new Vector3(4f, 8f, -2f), lRig.transform.position);
			Assert.Equal(Quaternion.Euler(20f, 0f, 0f), lRig.transform.rotation);

			GameObject lNext = new GameObject("Next");
			lNext.transform.position = new Vector3(5f, 7f, 10f);
			lRig.SetTarget(lNext, true);
			Engine.Frames(15);
			// 15 frames in, the smooth change is partway between z = -2 and z = 8.
			Assert.InRange(lRig.transform.position.z, -1.9f, 7.9f);
			Engine.Frames(17);
			// 32 frames after SetTarget the rig has settled on (5, 7, 10) + (-1, 1, -4) + (0, 0,
			// 2) = (4, 8, 8).
			Assert.Equal(new Vector3(4f, 8f, 8f), lRig.transform.position);
			Assert.Same(lNext, lRig.GetTarget());

			// A target set while a smooth change runs replaces it for good.
			GameObject lThird = new GameObject("Third");
			lThird.transform.position = new Vector3(5f, 7f, 20f);
			lRig.SetTarget(lTarget.gameObject, true);
			Engine.Frames(10);
			// SetTarget without the smooth flag, ten frames into a smooth change.
			lRig.SetTarget(lThird);
			Engine.Frames(40);
			Assert.Same(lThird, lRig.GetTarget());
			// The rig ends at (5, 7, 20) + (-1, 1, -2) = (4, 8, 18).
			Assert.Equal(new Vector3(4f, 8f, 18f), lRig.transform.position);
		}

		[Fact]
		public void GameCamera_TweensViewsInUnscaledTimeDropsHeightAndShakesWithDecay()
		{
			Transform lTarget;
			GameCamera lRig = CameraRig(out lTarget);
			// With time stopped, the view tween still finishes, so it runs on unscaled time.
			Time.timeScale = 0f;
			try
			{
				lRig.GotoGameplayView(0.5f);
				Engine.Frames(15);
				Assert.NotEqual(Quaternion.Euler(50f, 0f, 0f), lRig.transform.rotation);
				Engine.Frames(16);
				// The view ends 2 units below the gameplay dummy's (0, 10, -10) but with its
				// rotation.
				Assert.Equal(new Vector3(0f, 8f, -10f), lRig.transform.position);
				Assert.Equal(Quaternion.Euler(50f, 0f, 0f), lRig.transform.rotation);
			}
			finally
			{
				// timeScale is static, so it is restored even if an assert fails.
				Time.timeScale = 1f;
			}

			lRig.AddCameraShake(0.09f, 1f, 0.5f);
			float lBound = 1f;
			for (int i = 0; i < 6; ++i)
			{
				Engine.Frame();
				// The offset from rest stays within 1 on the first frame and the bound halves each
				// frame: 1, 0.5, 0.25 and so on.
				Assert.InRange((lRig.transform.position - new Vector3(0f, 8f, -10f)).magnitude, 0f, lBound + 1E-4f);
				lBound *= 0.5f;
			}
			Engine.Frame();
			// On the seventh frame the shake has ended and the rig is back exactly at rest.
			Assert.Equal(new Vector3(0f, 8f, -10f), lRig.transform.position);
		}

		/// An arena gate with its trigger under it, started, and a player's collider.
		GateStayClosedTrigger Gate(out Collider a_Player)
		{
			ArenaGate lGate = Build<ArenaGate>("Gate");
			// The trigger is a child so it finds the gate through GetComponentInParent.
			GateStayClosedTrigger lTrigger = Build<GateStayClosedTrigger>("Trigger", t => t.transform.parent = lGate.transform);
			a_Player = new GameObject("Player").AddComponent<Collider>();
			a_Player.tag = "Player";
			// A frame lets the gate and trigger start before the tests send messages.
			Engine.Frame();
			return lTrigger;
		}

		int m_Compass;

		void OnKillCompass()
		{
			m_Compass++;
		}

		[Fact]
		public void GateStayClosedTrigger_PlayerEnteringAClearedArenaKeepsTheGateClosed()
		{
			Collider lPlayer;
			GateStayClosedTrigger lTrigger = Gate(out lPlayer);
			Messenger.AddListener(EventConstants.KILL_COMPASS, OnKillCompass);
			try
			{
				// OnTriggerEnter is sent directly rather than through physics.
				lTrigger.SendMessage("OnTriggerEnter", lPlayer);
				Assert.True(lTrigger.GetComponentInParent<ArenaGate>().mStayClosed);
				Assert.Equal(1, m_Compass);
				GameObject lObject = lTrigger.gameObject;
				Engine.Frame();
				// The trigger component destroys itself after firing, but its GameObject stays.
				Assert.True(lTrigger == null && lObject != null);
			}
			finally
			{
				Messenger.RemoveListener(EventConstants.KILL_COMPASS, OnKillCompass);
			}
		}

		[Fact]
		public void GateStayClosedTrigger_WithAnEnemyAliveOrAnotherColliderNothingHappens()
		{
			Collider lPlayer;
			GateStayClosedTrigger lTrigger = Gate(out lPlayer);
			ArenaGate lGate = lTrigger.GetComponentInParent<ArenaGate>();
			Messenger.AddListener(EventConstants.KILL_COMPASS, OnKillCompass);
			try
			{
				// Any live object tagged "Enemy" means the arena is not cleared, so the player's
				// entry changes nothing.
				new GameObject("Enemy").tag = "Enemy";
				lTrigger.SendMessage("OnTriggerEnter", lPlayer);
				// A collider not tagged "Player" is ignored.
				lTrigger.SendMessage("OnTriggerEnter", new GameObject("Rock").AddComponent<Collider>());
				Engine.Frame();
				Assert.False(lGate.mStayClosed);
				Assert.Equal(0, m_Compass);
				Assert.True(lTrigger != null);
			}
			finally
			{
				Messenger.RemoveListener(EventConstants.KILL_COMPASS, OnKillCompass);
			}
		}

		[Fact]
		public void NativeFunctionsAndGameEnums_GiveVersionLinesScreenRDataAndLayers()
		{
			Assert.Equal("1.0.0", NativeFunctions.GetBundleVersion());
			Assert.Equal("Game", NativeFunctions.GetApplicationName());
			Build<ScreenManager>("ScreenManager");
			foreach (GameEnums.SCREEN lScreen in Enum.GetValues(typeof(GameEnums.SCREEN)))
			{
				Assert.False(RData.IsNullOrEmpty(lScreen.ToRData()), lScreen.ToString());
				// Layer IDs: the selector background uses 0, PopUp and TERMS_OF_USE use 3, and
				// every other screen uses 2.
				int lLayer = lScreen == GameEnums.SCREEN.HERO_SELECTOR_BACKGROUND ? 0 : lScreen == GameEnums.SCREEN.POP_UP || lScreen == GameEnums.SCREEN.TERMS_OF_USE ? 3 : 2;
				Assert.Equal(lLayer, lScreen.ToScreenLayer().m_LayerID);
			}
			// A special's Prepend adds "Master_" before and "_Exclusive" after its element.
			Assert.Equal("Master_Ice_Exclusive", GameEnums.HEROES.KOPAKA_ICE_SPECIAL.Prepend());
			Assert.Equal("Master_Stone", GameEnums.GetHeroNameByElement(GameEnums.ELEMENTS.STONE));
			Assert.Equal("Jungle", GameEnums.GetLevelName(GameEnums.ELEMENTS.JUNGLE));
			Assert.Equal("Foot_R", GameEnums.GetCustomizationPartName(GameEnums.CUSTOMIZATION_PART.FOOT));
		}
	}
}
