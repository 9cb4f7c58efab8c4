/*
 * Shows the given string in a label, then hides itself two seconds after Start runs.
 */
using BelmeZa;
using System.Collections;
using UnityEngine;
public class LabelNotificationScreen : UIScreen
{
	public UILabel m_TextLabel;

	public override void InitInfos(object a_Infos)
	{
		m_TextLabel.text = (string)a_Infos;
		base.InitInfos(a_Infos);
	}

	private IEnumerator Start()
	{
		yield return new WaitForSeconds(2f);
		ScreenManager.Instance.HideScreen(this);
	}
}
