/*
 * Declares an empty UIScreen subclass, flagged obsolete, that adds nothing to its base behaviour.
 */
using UnityEngine;

namespace BelmeZa
{
	[System.Obsolete("Any UIScreen can be used as a ScreenTansition now.")]
	[AddComponentMenu("")]
	[AllalorInspector("Ecran/Transition/ScreenTransition", sIsUniqueStack0 = true, sDisplayOnlyNativeCall = false)]
	public class UIScreenTransition : UIScreen
	{

	}
}
