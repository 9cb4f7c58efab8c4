/*
 * Fades a white sprite out by lowering its alpha 0.01 each frame, about 100 frames from full
 * opacity, then hides the white fade screen.
 */
using BelmeZa;
using System.Collections;
public class WhiteFade : UIScreen
{
	public UISprite m_WhiteBG;

	private void Start()
	{
		StartCoroutine(FadeOut());
	}

	private IEnumerator FadeOut()
	{
		while (true)
		{
			m_WhiteBG.alpha -= 0.01f;
			if (m_WhiteBG.alpha <= 0f)
			{
				break;
			}
			yield return null;
		}
		LegoScreenManager.Instance.HideScreen(GameEnums.SCREEN.WHITE_FADE.ToRData());
	}
}
