/// <summary>
/// The names of the events sent through the Messenger.
/// </summary>
public static class EventConstants
{
	public const string HERO_SELECTOR_HERO_CHANGED = "HERO_SELECTOR_HERO_CHANGED";
	public const string LEVEL_SELECTED = "LEVEL_SELECTED";
	public const string MANUALLY_DELOAD_HERO_SELECTOR = "MANUALLY_DELOAD_HERO_SELECTOR";
	public const string KILL_COMPASS = "KILL_COMPASS";
}
