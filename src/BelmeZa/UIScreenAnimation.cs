/*
 * Plays legacy Animation clips that designers list as a screen's intro or outro. Each entry that
 * has an Animation and a clip name found on it starts at once, either forward from time zero or
 * backward from its end at speed -1. The coroutine then waits for the longest clip length among
 * the started entries. Entries with a missing Animation, an empty name or an unknown clip are
 * skipped.
 */
using System.Collections;
using UnityEngine;

namespace BelmeZa
{
	[RequireComponent (typeof (Animation))]
	[AddComponentMenu("")]
	[AllalorInspector("Ecran/Animations/ScreenAnimation", sDisplayOnlyNativeCall = false)]
	public class UIScreenAnimation : UnityBehaviour, IUIScreenAnimation
	{
		public enum AnimationMode
		{
			Forward = 0,
			Reverse = 1,
		}

		[System.Serializable]
		public class UIScreenAnimationInfos
		{
			public Animation m_Animation = null;
			public string m_AnimationName = null;
			public AnimationMode m_AnimationMode = AnimationMode.Forward;
		}

		/// Definition des champs "visibles" par les designers
		public  System.Collections.Generic.List<UIScreenAnimationInfos> m_AnimationsIn = null;
		public  System.Collections.Generic.List<UIScreenAnimationInfos> m_AnimationsOut = null;

		public IEnumerator PlayIntro()
		{
			if ( m_AnimationsIn != null )
			{
				float maxWaitingTime = 0f;
				foreach ( UIScreenAnimationInfos infos in m_AnimationsIn )
				{
					if ( infos.m_Animation != null && !string.IsNullOrEmpty(infos.m_AnimationName) )
					{
						AnimationState state = infos.m_Animation[infos.m_AnimationName];
						if ( state != null )
						{
							state.speed = (infos.m_AnimationMode == AnimationMode.Forward ? 1f: -1f);
							// Reverse starts at state.length so the negative speed runs the clip
							// back to zero; for example, a 1.5 s clip plays from 1.5 down to 0.
							state.time = (infos.m_AnimationMode == AnimationMode.Forward ? 0f : state.length );
							
							infos.m_Animation.Play(infos.m_AnimationName);
							if ( maxWaitingTime < state.length )
								maxWaitingTime = state.length;
						}
					}
				}
				
				// Clips of 0.5 and 1.2 s give a 1.2 s wait; with no playable entries the wait is
				// zero, and a null list yields nothing.
				yield return new WaitForSeconds( maxWaitingTime );
			}
		}

		public IEnumerator PlayOutro()
		{
			if ( m_AnimationsOut != null )
			{
				float maxWaitingTime = 0f;
				foreach ( UIScreenAnimationInfos infos in m_AnimationsOut )
				{
					if ( infos.m_Animation != null && !string.IsNullOrEmpty(infos.m_AnimationName) )
					{
						AnimationState state = infos.m_Animation[infos.m_AnimationName];
						if ( state != null )
						{
							state.speed = (infos.m_AnimationMode == AnimationMode.Forward ? 1f: -1f);
							state.time = (infos.m_AnimationMode == AnimationMode.Forward ? 0f : state.length );
							
							infos.m_Animation.Play(infos.m_AnimationName);
							if ( maxWaitingTime < state.length )
								maxWaitingTime = state.length;
						}
					}
				}
				
				yield return new WaitForSeconds( maxWaitingTime );
			}
		}
	}
}
