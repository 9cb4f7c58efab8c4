/*
 * Defines the base screen component. Its intro and outro collect one enumerator from every sibling
 * component that implements IUIScreenAnimation and run them all through StartCoroutines inside a
 * wrapper coroutine. The wrapper then calls the overridable OnAnimationDoneCall with the intro
 * flag. InitInfos is an empty hook through which subclasses receive setup data. Camera updates and
 * input restoration are forwarded to the ScreenManager instance, and a destroyed screen asks the
 * manager to hide it if the manager is enabled and still holds it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BelmeZa
{
	public interface IUIScreenAnimation
	{
		IEnumerator PlayIntro();
		IEnumerator PlayOutro();
	}

	[AddComponentMenu("")]
	[AllalorInspector("Ecran/Screen", sIsUniqueStack0 = true, sDisplayOnlyNativeCall = false)]
	public class UIScreen : UnityBehaviour
	{
		public List<Camera> m_ScreenCameras = null;

		public ScreenManager.Layer m_DefaultLayer = null;

		public virtual void InitInfos (object a_Infos)
		{}
		
		protected override void OnDestroy ()
		{
			base.OnDestroy ();

			if ( ScreenManager.IsEnabled )
			{
				if ( ScreenManager.Instance.ContainsScreen(this) )
					ScreenManager.Instance.HideScreen(this);
			}
		}

		public virtual Coroutine StartIntro()
		{
			// An inactive object gets null and no animation runs, so callers must accept a null
			// Coroutine, and OnAnimationDoneCall is not called in that case.
			if ( !gameObject.activeInHierarchy )
				return null;
			
			List<IEnumerator> animations = new List<IEnumerator>();
			foreach ( Component c in GetComponents<Component>() )
			{
				if ( c is IUIScreenAnimation )
				{
					animations.Add((c as IUIScreenAnimation).PlayIntro());
				}
			}
			
			return this.StartCoroutineAdvanced(PlayAnimations(animations, true));
		}
		
		public virtual Coroutine StartOutro()
		{
			if ( !gameObject.activeInHierarchy )
				return null;
			
			List<IEnumerator> animations = new List<IEnumerator>();
			foreach ( Component c in GetComponents<Component>() )
			{
				if ( c is IUIScreenAnimation )
				{
					animations.Add((c as IUIScreenAnimation).PlayOutro());
				}
			}

			return this.StartCoroutineAdvanced(PlayAnimations(animations, false));
		}
			
		public void UpdateScreenCameras()
		{
			ScreenManager.Instance.UpdateScreenCameras( this );
		}

		public void RestoreScreenCamerasInputs()
		{
			ScreenManager.Instance.RestoreScreenCamerasInputs( this );
		}

		private IEnumerator PlayAnimations( List<IEnumerator> animations, bool aIsIntro )
		{
			yield return this.StartCoroutines( animations.ToArray() );
			
			OnAnimationDoneCall(aIsIntro);
		}
		

		protected virtual void OnAnimationDoneCall( bool a_IsIntro ){}
	}
}
