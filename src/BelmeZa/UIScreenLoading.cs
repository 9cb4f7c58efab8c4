/*
 * Implements a loading screen driven by two callbacks passed to InitInfos as a four-element object
 * array, together with the previous and next RData. When the intro animation finishes, the ready
 * callback is invoked once and then cleared. If m_WaitForLoadingAnswer is false, the screen also
 * ends itself after m_DefaultLoadingTime seconds. EndLoading and BreakAndGoTo both hand off to the
 * screen-loaded callback at most once per InitInfos: EndLoading passes null arguments, and
 * BreakAndGoTo passes a chosen target screen, its infos and a callback.
 */
using System.Collections;
using UnityEngine;

namespace BelmeZa
{
	[AddComponentMenu("")]
	[AllalorInspector("Ecran/ScreenLoading", sIsUniqueStack0 = true, sDisplayOnlyNativeCall = false)]
	public class UIScreenLoading : UIScreen
	{
		/// <summary>
		/// Définition des champs "visibles" par les designers
		/// Expose m_DefaultLoadingTime au designer avec une valeur par défaut.
		/// </summary>
		public bool m_WaitForLoadingAnswer = true;
		public float m_DefaultLoadingTime =2f;

		/// <summary>
		/// Champs privés
		/// </summary>
		private System.Action<RData, object, System.Action<UIScreen>> m_OnScreenLoaded = null;
		private System.Action<UIScreenLoading> m_OnReady = null;
		
		public RData m_PreviousScreen = null;
		public RData m_NextScreen = null;
		
		public override void InitInfos (object a_Infos)
		{
			base.InitInfos (a_Infos);
			if ( a_Infos is object[] )
			{
				object[] infos = (object[])a_Infos;
				// Any other length, or a non-array argument, logs an error and leaves all four
				// fields unchanged.
				if ( infos.Length == 4 )
				{
					m_OnReady = (System.Action<UIScreenLoading>)infos[0];
					m_OnScreenLoaded = (System.Action<RData, object, System.Action<UIScreen>>)infos[1];
					m_PreviousScreen = (RData)infos[2];
					m_NextScreen = (RData)infos[3];
				}
				else
				{
					Debug.LogError("[UIScreenLoading.InitInfos] Argument needed is : object[] {System.Action<UIScreenLoading>, System.Action}");
				}
			}
			else
			{
				Debug.LogError("[UIScreenLoading.InitInfos] Argument needed is : object[] {System.Action<UIScreenLoading>, System.Action}");
			}
		}

		protected override void OnAnimationDoneCall( bool a_IsIntro )
		{
			base.OnAnimationDoneCall(a_IsIntro);
			if ( a_IsIntro )
			{
				if ( m_OnReady != null )
				{
					m_OnReady(this); // Let know we are ready to hide
					// Cleared after the call so a later finished intro does not signal readiness
					// twice.
					m_OnReady = null;
				}
				else if ( m_WaitForLoadingAnswer ) {
					Debug.LogWarning("[UIScreenLoading] A UIScreenLoading has been instantiated but noboby is listening ScreenManager.OnLoadingScreenLoaded Be sure to listen this event in order to continue LoadingScreen process when the loading is finished.");
				}

				if ( !m_WaitForLoadingAnswer )
					this.StartCoroutineAdvanced(WaitAndLoadNextScene());
			}
		}

		private IEnumerator WaitAndLoadNextScene()
		{
			yield return new WaitForSeconds(m_DefaultLoadingTime);
			EndLoading();
		}

		public virtual void EndLoading()
		{
			if ( m_OnScreenLoaded != null )
			{
				System.Action<RData, object, System.Action<UIScreen>> onScreenLoaded = m_OnScreenLoaded;
				// The field is cleared before invoking so that a reentrant EndLoading or
				// BreakAndGoTo call from inside the callback does nothing.
				m_OnScreenLoaded = null;
				onScreenLoaded(null, null, null);
			}
		}

		public virtual void BreakAndGoTo(RData a_Screen, object aScreenInfos, System.Action<UIScreen> aCallback)
		{
			if ( m_OnScreenLoaded != null )
			{
				System.Action<RData, object, System.Action<UIScreen>> onScreenLoaded = m_OnScreenLoaded;
				m_OnScreenLoaded = null;
				onScreenLoaded(a_Screen, aScreenInfos, aCallback);
			}
		}
	}
}
