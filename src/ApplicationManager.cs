using BelmeZa;

/// <summary>
/// Application wide state shared between the game's screens and levels.
/// </summary>
public class ApplicationManager : MonoSingleton<ApplicationManager>
{
	/// <summary>
	/// The screen the hero selector shows on the MainMenu layer.
	/// </summary>
	public RData m_UIToShowInHeroSelector;

	public bool IsFromHeroSelector { get; set; }
}
