/*
 * Base popup that shows the passed string in its label and hides itself through the screen manager
 * when closed.
 */
using BelmeZa;
public class PopupScreen : UIScreen
{
	public UILabel m_TextLabel;

	public override void InitInfos(object a_Infos)
	{
		m_TextLabel.text = (string)a_Infos;
		base.InitInfos(a_Infos);
	}

	protected void OnClickClose()
	{
		ScreenManager.Instance.HideScreen(this);
	}
}
