using BelmeZa;

/// <summary>
/// The game's screen manager extension: shows its screens on its own layer.
/// </summary>
public class LegoScreenManager : ScreenManagerExtention<LegoScreenManager>
{
	public void HideScreen(RData aScreen)
	{
		ScreenManager.Instance.HideScreen(aScreen);
	}
}
