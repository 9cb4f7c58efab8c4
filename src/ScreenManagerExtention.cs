/*
 * Generic singleton that shows screens on one configured layer through ScreenManager and keeps a
 * list of the screens it opened. ShowScreen starts a coroutine that waits for the screen to load
 * and records it. A handler subscribed in Init drops screens from the list when ScreenManager
 * reports them destroyed. On its own destruction it hides the screens it still tracks and
 * unsubscribes.
 */
using BelmeZa;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public abstract class ScreenManagerExtention<T> : MonoSingleton<T> where T : MonoSingleton<T>
{
	public ScreenManager.Layer m_ExtentionLayer;

	public bool m_ForceOneScreenOnLayer = true;

	protected List<UIScreen> m_Screens = new List<UIScreen>();

	protected override void Init()
	{
		ScreenManager.OnScreenDestroyed += HandleScreenManagerOnScreenDestroyed;
	}

	protected virtual void HandleScreenManagerOnScreenDestroyed(RData aData, UIScreen aScreen)
	{
		if (aScreen.m_DefaultLayer == m_ExtentionLayer)
		{
			// Walks backward so that RemoveAt does not skip entries, and removes every occurrence
			// of the screen.
			for (int i = m_Screens.Count - 1; i >= 0; i--)
			{
				if (m_Screens[i] == aScreen)
				{
					m_Screens.RemoveAt(i);
				}
			}
		}
	}

	protected override void OnDestroy()
	{
		if (ScreenManager.IsInstantiate)
		{
			foreach (UIScreen screen in m_Screens)
			{
				if (screen != null)
				{
					ScreenManager.Instance.HideScreen(screen);
				}
			}
		}
		ScreenManager.OnScreenDestroyed -= HandleScreenManagerOnScreenDestroyed;
		base.OnDestroy();
	}

	protected virtual void ShowScreen(RData popup, object infos)
	{
		StartCoroutine(OnScreenLoaded(popup, infos));
	}

	private IEnumerator OnScreenLoaded(RData aPopup, object infos)
	{
		Coroutine<UIScreen> popup = ScreenManager.Instance.ShowAndGetScreen(aPopup, infos, m_ExtentionLayer, 0, m_ForceOneScreenOnLayer);
		yield return popup.coroutine;
		UIScreen screen = popup.Value;
		if (screen != null)
		{
			m_Screens.Add(screen);
		}
		else
		{
			Debug.LogError("You can't use a prefab as screen if it does not contains a UIScreen component.");
		}
	}

	public void ShowCustomScreen(RData screenData, object screenInfo)
	{
		ShowScreen(screenData, screenInfo);
	}

	public void HideLatestScreen()
	{
		if (m_Screens.Count > 0)
		{
			// Hides the most recently added screen, which leaves the list when the destroyed event
			// arrives.
			ScreenManager.Instance.HideScreen(m_Screens[m_Screens.Count - 1]);
		}
	}

	public void HideLayer()
	{
		ScreenManager.Instance.HideScreenLayer(m_ExtentionLayer);
	}
}
