/*
 * Yes/No popup: InitInfos expects an object array holding the result callback first and the label
 * text second, and either button reports its choice before hiding the popup.
 */
using System;
public class ConfirmationPopup : PopupScreen
{
	private Action<bool> m_Callback;

	public override void InitInfos(object a_Infos)
	{
		object[] infos = (object[])a_Infos;
		m_Callback = (Action<bool>)infos[0];
		base.InitInfos(infos[1]);
	}

	protected override void OnDestroy()
	{
		m_Callback = null;
		base.OnDestroy();
	}

	private void OnClickYes()
	{
		m_Callback(true);
		OnClickClose();
	}

	private void OnClickNo()
	{
		m_Callback(false);
		OnClickClose();
	}
}
