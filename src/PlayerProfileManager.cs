using BelmeZa;

/// <summary>
/// The player's current hero and what derives from it.
/// </summary>
public class PlayerProfileManager : MonoSingleton<PlayerProfileManager>
{
	public GameEnums.HEROES m_CurrentHero = GameEnums.HEROES.TAHU_FIRE;

	public GameEnums.HEROES GetCurrentHero()
	{
		return m_CurrentHero;
	}

	public RData GetCurrentHeroRData()
	{
		return m_CurrentHero.ToRData();
	}

	/// <summary>
	/// Special variants share their base hero's element.
	/// </summary>
	public GameEnums.ELEMENTS GetHeroElement(GameEnums.HEROES aHero)
	{
		switch (aHero)
		{
		case GameEnums.HEROES.KOPAKA_ICE:
		case GameEnums.HEROES.KOPAKA_ICE_SPECIAL:	return GameEnums.ELEMENTS.ICE;
		case GameEnums.HEROES.ONUA_EARTH:
		case GameEnums.HEROES.ONUA_EARTH_SPECIAL:	return GameEnums.ELEMENTS.EARTH;
		case GameEnums.HEROES.GALI_WATER:			return GameEnums.ELEMENTS.WATER;
		case GameEnums.HEROES.POHATU_STONE:			return GameEnums.ELEMENTS.STONE;
		case GameEnums.HEROES.LEWA_JUNGLE:			return GameEnums.ELEMENTS.JUNGLE;
		}
		return GameEnums.ELEMENTS.FIRE;
	}
}
