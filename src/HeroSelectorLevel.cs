/*
 * Drives the hero selector scene: it shows the background and menu screens, keeps the camera's x
 * position on the selected hero's slot, and switches which hero object is active. Each
 * hero-changed message, plus one call at start, activates the chosen hero and applies its
 * customization. It then stops running coroutines and moves the camera, either in one lerp or,
 * when wrapping between the first and last slots, in two halves with a jump between them. The hero
 * and pause lists are indexed by the hero enum's integer value, and a separate message destroys
 * the heroes one per frame before calling back.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HeroSelectorLevel : MonoBehaviour
{
	private float mTotalTweenTime;
	private float mTweenTimeDone;

    /// <summary>
    /// Full tween duration in seconds; the wrap-around sequences use half of it for each of their
    /// two moves.
    /// </summary>
    private float TWEEN_TIME = 0.4f;
    public float m_RotateValue = 5;

    /// <summary>
    /// Camera x of the latest tween target, kept after it ends and starting at 0;
    /// StartTweenRotation compares against it and the wrap checks test it for 0 or -300.
    /// </summary>
    private float m_FinalRotationDestination;

	public List<GameObject> mAllCustoUIParts;
	public List<GameObject> mAllCustoHeroParts;
	public List<GameObject> mAllHeroes;
    /// <summary>
    /// Needs one entry per hero, in the same enum order as mAllHeroes.
    /// </summary>
    public List<float> mAllHeroesTimePause;

    public bool m_IsInTransition;

	private void Start ()
	{
        ApplicationManager.Instance.IsFromHeroSelector = true;
		BelmeZa.Messenger.AddListener (EventConstants.HERO_SELECTOR_HERO_CHANGED, OnHeroChanged);
        BelmeZa.Messenger.AddListener(EventConstants.LEVEL_SELECTED, OnLevelSelected);
        BelmeZa.Messenger.AddListener<Action>(EventConstants.MANUALLY_DELOAD_HERO_SELECTOR, OnManualDeload);

        BelmeZa.ScreenManager.Instance.ShowScreen(BelmeZa.ERDataUtil.ToRData(GameEnums.SCREEN.HERO_SELECTOR_BACKGROUND), BelmeZa.ScreenManager.Instance.GetLayerByName("Background"));
        BelmeZa.ScreenManager.Instance.AddCamera(Camera.main.GetComponent<BelmeZa.UIScreen>(), BelmeZa.ScreenManager.Instance.GetLayerByName("Gameplay"));
        BelmeZa.ScreenManager.Instance.ShowScreen(ApplicationManager.Instance.m_UIToShowInHeroSelector, BelmeZa.ScreenManager.Instance.GetLayerByName("MainMenu"));

		// Aligns the camera and active hero with the saved selection; because the destination
		// starts at 0, a saved slot-0 hero snaps with no tween and a slot-5 hero takes the
		// wrap-left sequence.
		OnHeroChanged ();
	}

    public GameObject GetCurrentHero()
    {
        // Casting the enum to int means the list order must follow the hero enum's declaration
        // order.
        return mAllHeroes[ (int)PlayerProfileManager.Instance.GetCurrentHero() ];
    }

    public float GetCurrentHeroTimePause()
    {
        return mAllHeroesTimePause[(int)PlayerProfileManager.Instance.GetCurrentHero()];
    }

    private void OnManualDeload(Action aCallback)
    {
        StartCoroutine("DoManualDeload", aCallback);
    }

    private IEnumerator DoManualDeload(Action aCallback)
    {
        int i = 0;
        // One Destroy per frame with a yield between spreads the teardown over frames. The
        // callback runs only after every hero is gone and the list is set to null, so mAllHeroes
        // must not be indexed afterwards.
        for (i = 0; i < mAllHeroes.Count; ++i)
        {
            string heroType = mAllHeroes[i].name;
            Destroy(mAllHeroes[i]);
            Debug.Log("Deloaded a " + heroType + " hero, yielding");
                yield return null;
        } 
        mAllHeroes.Clear();
        mAllHeroes = null;
        Debug.Log("Deloaded all heroes, callback incoming");
        aCallback.Invoke();
    }

	private void OnDestroy ()
	{
        ApplicationManager.Instance.IsFromHeroSelector = false;
		BelmeZa.Messenger.RemoveListener (EventConstants.HERO_SELECTOR_HERO_CHANGED, OnHeroChanged);
        BelmeZa.Messenger.RemoveListener(EventConstants.LEVEL_SELECTED, OnLevelSelected);
        BelmeZa.Messenger.RemoveListener<Action>(EventConstants.MANUALLY_DELOAD_HERO_SELECTOR, OnManualDeload);

    }

    private void OnLevelSelected()
    { 
    }

	private int GetCurrentHeroPosition ()
	{
        // Maps heroes onto six camera slots, 0 to 5; each special variant shares its base hero's
        // slot, and heroes not listed go to slot 0.
        switch (PlayerProfileManager.Instance.GetCurrentHero())
        { 
            case GameEnums.HEROES.TAHU_FIRE: 
                return 0;
            case GameEnums.HEROES.TAHU_FIRE_SPECIAL: 
                return 0;
            case GameEnums.HEROES.KOPAKA_ICE_SPECIAL: 
                return 1;
            case GameEnums.HEROES.KOPAKA_ICE: 
                return 1;
            case GameEnums.HEROES.ONUA_EARTH: 
                return 2;
            case GameEnums.HEROES.ONUA_EARTH_SPECIAL: 
                return 2;
            case GameEnums.HEROES.GALI_WATER: 
                return 3;
            case GameEnums.HEROES.POHATU_STONE: 
                return 4;
            case GameEnums.HEROES.LEWA_JUNGLE: 
                return 5;
            default: 
                return 0; 
        }
	}

    private void TweenCameraTo(float aFinalRotationPos, float aTweenTime)
    {
        StartTweenRotation(aFinalRotationPos, aTweenTime);
    }
    
    private void StartTweenRotation(float aRotation, float aTweenTime)
    {
		// Compared before the destination is overwritten: retargeting the same x gives a zero
		// duration, so TweenRotation skips its loop and snaps at once.
		mTotalTweenTime = m_FinalRotationDestination == aRotation ? 0.0f : aTweenTime;
        m_FinalRotationDestination = aRotation;
		StartCoroutine("TweenRotation"); 
    }

	private void OnHeroChanged ()
	{
        // The new hero is switched on before the camera moves, so it is visible during the tween;
        // the others are hidden only when TweenRotation finishes.
        if (!mAllHeroes[(int)PlayerProfileManager.Instance.GetCurrentHero()].activeSelf)
        {
            mAllHeroes[(int)PlayerProfileManager.Instance.GetCurrentHero()].SetActive(true);
        }

		if (PlayerProfileManager.Instance != null && PlayerProfileManager.Instance.GetCurrentHeroRData() != null)
		{
			GameObject lCurrentHeroGO;
			lCurrentHeroGO	= GetCurrentHero();

			CustomizationHandler lHandler = lCurrentHeroGO.GetComponent<CustomizationHandler>();

            if (lHandler)
			{
                lHandler.LoadAndSetCustomization();
            }
		}

        // Slots are 60 units apart and the camera moves in the negative direction: slot 3 gives
        // 180, so x = -180, and slot 5 gives -300.
        float lRotateTo = 60 * GetCurrentHeroPosition();
       
        // Cancels any tween or wrap sequence in progress, so the new move starts from wherever the
        // camera is now.
        StopAllCoroutines(); 

        if(IsExtremeTweenLeft())
        {
            StartCoroutine("StartTweenExtremeLeft");
        }
        else if(IsExtremeTweenRight())
        {
            StartCoroutine("StartTweenExtremeRight");
        }
        else
        {
            TweenCameraTo(-lRotateTo, TWEEN_TIME);
        }
	}



    /// <summary>
    /// From slot 0 to slot 5, the camera tweens to 60, jumps to the equivalent -300 and ends its
    /// tween there. Each half takes 0.2 s.
    /// </summary>
    private IEnumerator StartTweenExtremeLeft()
    { 

        float lTweenTime = TWEEN_TIME / 2;

        TweenCameraTo(60, lTweenTime); 

        // Waiting 10% past the half time (0.22 s) lets the first lerp reach 60 before it is
        // stopped.
        yield return new WaitForSeconds(lTweenTime*1.1f);

        StopCoroutine("TweenRotation");

        Vector3 lPos = Camera.main.transform.localPosition;
        // -300 is 60 minus 360, one full cycle of six 60-unit slots.
        lPos.x = -300;

        Camera.main.transform.localPosition = lPos;

        TweenCameraTo(-300, lTweenTime);


    }


    /// <summary>
    /// From slot 5 to slot 0, the camera tweens to -360, jumps to the equivalent 0 and ends its tween
    /// there.
    /// </summary>
    private IEnumerator StartTweenExtremeRight()
    {
        float lTweenTime = TWEEN_TIME / 2;

        // From -300 this first half moves one slot further to -360, which is 0 minus one full 360
        // cycle.
        TweenCameraTo(-360, lTweenTime);

        yield return new WaitForSeconds(lTweenTime * 1.1f);

        StopCoroutine("TweenRotation");
        Vector3 lPos = Camera.main.transform.localPosition;
        lPos.x = 0;
        
        Camera.main.transform.localPosition = lPos;

        TweenCameraTo(0, lTweenTime);


    }

    private bool IsExtremeTweenRight()
    { 
            // Wrap right applies when the new hero is in slot 0 and the last target was slot 5's
            // -300.
            return GetCurrentHeroPosition() == 0 && m_FinalRotationDestination == -300;
    }

    private bool IsExtremeTweenLeft()
    {
            return GetCurrentHeroPosition() == 5 && m_FinalRotationDestination == 0;
    }



    private IEnumerator TweenRotation()
    {
        // The start point is read once, so the lerp runs from where the camera was when this tween
        // began; only x changes.
        Vector3 lOriginalPosition = Camera.main.transform.localPosition;
        Vector3 lFinalPosition = lOriginalPosition;
        lFinalPosition.x = m_FinalRotationDestination;

		mTweenTimeDone = 0.0f;

        m_IsInTransition = true;

        while (mTweenTimeDone < mTotalTweenTime)
        {
			// The fraction is elapsed time over total and stays below 1 inside the loop; at 0.4 s
			// and 60 frames a second this takes about 24 frames.
			Camera.main.transform.localPosition = Vector3.Lerp(lOriginalPosition, lFinalPosition, mTweenTimeDone/mTotalTweenTime);

			mTweenTimeDone += Time.deltaTime;

            yield return null;
        }

        m_IsInTransition = false;

		// Snaps to the exact target because the last frame's fraction was below 1; this also
		// covers the zero-duration case.
		Camera.main.transform.localPosition = lFinalPosition;
	
        // Once the camera has arrived, every hero except the selected one is hidden.
        for(int i=0; i < mAllHeroes.Count ; i++)
		{ 
            if ((int)PlayerProfileManager.Instance.GetCurrentHero() != i)
			{
				mAllHeroes[i].SetActive(false);
			}
			else
			{ 
				mAllHeroes[i].SetActive(true);
			}
		}
	}
}
