/*
 * Cross-fades a two-sprite background to match the element of the selected hero. Start registers
 * for the hero-changed message and seeds both element fields from the profile's current hero. Each
 * later message moves the pending element into the current slot and reads the new one. Only when
 * the next sprite's name differs from the wanted one are both sprites reloaded and the fade
 * coroutine restarted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BelmeZa;

public class HeroSelectorBackground : UIScreen
{   

    public UISprite m_Background1;
    public UISprite m_Background2;
	//	This background (bg1 or bg2) is used for tween purposes
    public UISprite m_Current;
	//	This background (bg1 or bg2) is used for tween purposes
    public UISprite m_Next;

    /// <summary>
    /// Element whose art sits on m_Current; each hero change sets it from the previous
    /// m_NextElement.
    /// </summary>
    private GameEnums.ELEMENTS m_CurrentElement;
    private GameEnums.ELEMENTS m_NextElement;

    /// <summary>
    /// Alpha moves by 0.001 times this per frame, so the default 10 gives 0.01 per frame and a fade
    /// of about 100 frames; it must be positive for the fade loop to reach zero.
    /// </summary>
    public int FADE_SPEED = 10;
	
	private void Start (){
        Messenger.AddListener(EventConstants.HERO_SELECTOR_HERO_CHANGED, OnHeroChanged);
        // Both elements start equal, so the first SetProperTexture shows one element on both
        // sprites; its result is ignored here and no fade runs.
        m_CurrentElement = PlayerProfileManager.Instance.GetHeroElement(PlayerProfileManager.Instance.GetCurrentHero());
        m_NextElement = PlayerProfileManager.Instance.GetHeroElement(PlayerProfileManager.Instance.GetCurrentHero());

        m_Current = m_Background1;
        m_Next = m_Background2;

        SetProperTexture();
	}

	private void OnDestroy()
	{
        // A coroutine started by its string name can only be stopped by that same string.
        StopCoroutine("FadeInBg1");
        Messenger.RemoveListener(EventConstants.HERO_SELECTOR_HERO_CHANGED, OnHeroChanged);
		base.OnDestroy();
	}

	private void OnHeroChanged()
	{
        // Example: previous hero Fire, new hero Ice: current becomes Fire, next becomes Ice, and
        // the fade runs from Fire art to Ice art.
        m_CurrentElement = m_NextElement;
        m_NextElement = PlayerProfileManager.Instance.GetHeroElement(PlayerProfileManager.Instance.GetCurrentHero());

        UpdateTexture();
	}
    
    private void UpdateTexture()
    { 
        bool lNeedToShowUpdate =  SetProperTexture();

        if(lNeedToShowUpdate)
        {
            // Stopping first restarts a fade already in progress, so a quick second change starts
            // again from full opacity instead of running two loops on the same sprites.
            StopCoroutine("FadeInBg1");
            StartCoroutine("FadeInBg1");
        }
    }

    private bool SetProperTexture()
    { 
        // Switching between two heroes of the same element leaves the next sprite's name
        // unchanged, so nothing is reloaded and false suppresses the fade.
        if (m_Next.spriteName != GetSpriteName(m_NextElement))
        {
            m_Current.ChangeAtlas(GetAtlasName(m_CurrentElement));
            m_Current.spriteName = GetSpriteName(m_CurrentElement);
            m_Current.SetDirty(); 
            m_Current.gameObject.SetActive(true);

            m_Next.ChangeAtlas(GetAtlasName(m_NextElement));
            m_Next.spriteName = GetSpriteName(m_NextElement);
            m_Next.SetDirty(); 
            m_Next.gameObject.SetActive(true);
            return true;
        }
        return false;
    }

    private string GetAtlasName(GameEnums.ELEMENTS aElement)
    {
		// Elements not listed fall back to the fire atlas, and GetSpriteName falls back the same
		// way, so atlas and sprite stay matched.
		switch(aElement)
		{
		case GameEnums.ELEMENTS.FIRE:
                return "HeroSelector_Fire_Background_Atlas";
            case GameEnums.ELEMENTS.ICE:
                return "HeroSelector_Ice_Background_Atlas";
            case GameEnums.ELEMENTS.EARTH:
                return "HeroSelector_Earth_Background_Atlas";
            case GameEnums.ELEMENTS.WATER:
                return "HeroSelector_Water_Background_Atlas";
            case GameEnums.ELEMENTS.STONE:
                return "HeroSelector_Stone_Background_Atlas";
            case GameEnums.ELEMENTS.JUNGLE:
                return "HeroSelector_Jungle_Background_Atlas";
            default:
                return "HeroSelector_Fire_Background_Atlas";
        }
    }

    private string GetSpriteName(GameEnums.ELEMENTS aElement)
    {
        switch (aElement)
        {
            case GameEnums.ELEMENTS.FIRE:
                return "Fire_Background";
            case GameEnums.ELEMENTS.ICE:
                return "Ice_Background";
            case GameEnums.ELEMENTS.EARTH:
                return "Earth_Background";
            case GameEnums.ELEMENTS.WATER:
                return "Water_Background";
            case GameEnums.ELEMENTS.STONE:
                return "Stone_Background";
            case GameEnums.ELEMENTS.JUNGLE:
                return "Jungle_Background";
            default:
                return "Fire_Background";
        }
    }

    private IEnumerator FadeInBg1()
    {
        m_Current.alpha = 1;
        m_Next.alpha = 0;

        // The loop exits on the first frame alpha reaches zero or below; the steps can overshoot,
        // so exact 1 and 0 are set afterwards.
        while (m_Current.alpha > 0.0f)
        {
            m_Current.alpha -= 0.001f * FADE_SPEED;
            m_Next.alpha += 0.001f * FADE_SPEED;
            yield return null;
        }

        m_Next.alpha = 1;
        m_Current.alpha = 0;

        SwapBGInfo();
    }

    private void SwapBGInfo()
    {
        if (m_Current == m_Background1)
        {
            m_Current = m_Background1;
            m_Next = m_Background2;
        }
        else
        {
            m_Current = m_Background2;
            m_Next = m_Background1;
        }
    }

    public void SwapBackground(GameEnums.ELEMENTS aElement)
    { 
    }
}
