using System;
public class ConfirmationPopup : PopupScreen
{
	private Action<bool> m_Callback;

	public override void InitInfos(object a_Infos)
	{
		// Expects object[] { Action<bool> callback, string text }. The text goes on to the base
		// label.
		object[] array = (object[])a_Infos;
		m_Callback = (Action<bool>)array[0];
		base.InitInfos(array[1]);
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
