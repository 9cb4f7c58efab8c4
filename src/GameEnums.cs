/*
 * Holds the game's shared enums and the lookups that turn them into names and counts. Attributes
 * attach a folder, a name and a type to each screen, hero and element member, and a layer name to
 * each screen. The lookup methods switch over the members and return a fallback value for any
 * member they do not list. The per-region level IDs are bit flags that can be combined into a
 * mask.
 */
using UnityEngine;
using BelmeZa;

public static class LegoExtension
{
	/// <summary>
	/// Handles each hero but COUNT; special heroes get an _Exclusive name, and COUNT or any cast
	/// value outside the enum falls back to "Master_Fire".
	/// </summary>
	public static string Prepend(this GameEnums.HEROES aHero)
	{
		switch( aHero)
		{
		case GameEnums.HEROES.TAHU_FIRE:          return "Master_Fire";
		case GameEnums.HEROES.TAHU_FIRE_SPECIAL:  return "Master_Fire_Exclusive";
		case GameEnums.HEROES.GALI_WATER:         return "Master_Water";
		case GameEnums.HEROES.LEWA_JUNGLE:        return "Master_Jungle";
		case GameEnums.HEROES.KOPAKA_ICE:         return "Master_Ice";
		case GameEnums.HEROES.KOPAKA_ICE_SPECIAL: return "Master_Ice_Exclusive";
		case GameEnums.HEROES.ONUA_EARTH:		  return "Master_Earth";
		case GameEnums.HEROES.ONUA_EARTH_SPECIAL: return "Master_Earth_Exclusive";
		case GameEnums.HEROES.POHATU_STONE: 	  return "Master_Stone";
		}
		return "Master_Fire";
	}
}

public class GameEnums
{	
	public enum AUDIO
	{
		MUSIC,
		SON
	}
	
	/// <summary>
	/// Every screen loads from the "Screens" folder as a GameObject. HERO_SELECTOR_BACKGROUND is
	/// the only one on the "Background" layer, POP_UP and TERMS_OF_USE use "PopUp", and all the
	/// others use "MainMenu".
	/// </summary>
	public enum SCREEN
	{
		[ERData("Screens", "HeroSelector2", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		HERO_SELECTOR,

		[ERData("Screens", "HeroSelector_BG", typeof(GameObject))]
		[EScreenLayer("Background")]
		HERO_SELECTOR_BACKGROUND,

		[ERData("Screens", "Hud", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		HUD,

		[ERData("Screens", "LoadingCOMIC", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		LOADING_COMIC,

		[ERData("Screens", "LoadingGENERIC", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		LOADING_GENERIC,

		[ERData("Screens", "LoadingPREGAME", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		LOADING_PREGAME,

		[ERData("Screens", "MapDetailViewEarth", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		MAP_EARTH,

		[ERData("Screens", "MapDetailViewFire", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		MAP_FIRE,

		[ERData("Screens", "MapDetailViewIce", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		MAP_ICE,

		[ERData("Screens", "MapDetailViewJungle", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		MAP_JUNGLE,

		[ERData("Screens", "MapDetailViewStone", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		MAP_STONE,

		[ERData("Screens", "MapDetailViewWater", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		MAP_WATER,

		[ERData("Screens", "MapDetailViewRuinedCity", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		MAP_RUINED_CITY,

		[ERData("Screens", "MapRegion", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		MAP_REGION,

		[ERData("Screens", "ResultScreen", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		RESULT_SCREEN,
		
		[ERData("Screens", "SettingPage", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		SETTING,

		[ERData("Screens", "HowToPlay", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		HOW_TO_PLAY,

		[ERData("Screens", "Tutorial", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		TUTORIAL,

		[ERData("Screens", "Customization", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		CUSTOMIZATION,

		[ERData("Screens", "PauseMenu", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		PAUSE,

		[ERData("Screens", "WhiteFade", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		WHITE_FADE,

		[ERData("Screens", "TitleScreen", typeof(GameObject))]
		[EScreenLayer("MainMenu")]
		TITLE_SCREEN,

		[ERData("Screens", "PopUp", typeof(GameObject))]
		[EScreenLayer("PopUp")]
		POP_UP,

		[ERData("Screens", "TermsOfUse", typeof(GameObject))]
		[EScreenLayer("PopUp")]
		TERMS_OF_USE
	}


	/// <summary>
	/// The six base heroes have the same numeric values as their ELEMENTS members, e.g. GALI_WATER
	/// and WATER are both 3. The three special heroes reuse their base hero's prefab name and
	/// differ only through Prepend.
	/// </summary>
	public enum HEROES
	{
		[ERDataAttribute("Prefabs/Toas", "Tahu", typeof(GameObject))]
		TAHU_FIRE,

		[ERDataAttribute("Prefabs/Toas", "Kopaka", typeof(GameObject))]
		KOPAKA_ICE,

		[ERDataAttribute("Prefabs/Toas", "Onua", typeof(GameObject))]
		ONUA_EARTH,

		[ERDataAttribute("Prefabs/Toas", "Gali", typeof(GameObject))]
		GALI_WATER,

		[ERDataAttribute("Prefabs/Toas", "Pohatu", typeof(GameObject))]
		POHATU_STONE,

		[ERDataAttribute("Prefabs/Toas", "Lewa", typeof(GameObject))]
		LEWA_JUNGLE,

		[ERDataAttribute("Prefabs/Toas", "Tahu", typeof(GameObject))]
		TAHU_FIRE_SPECIAL,

		[ERDataAttribute("Prefabs/Toas", "Kopaka", typeof(GameObject))]
		KOPAKA_ICE_SPECIAL,

		[ERDataAttribute("Prefabs/Toas", "Onua", typeof(GameObject))]
		ONUA_EARTH_SPECIAL,

        /// <summary>
        /// Equals 9, the number of heroes including the special ones.
        /// </summary>
        COUNT
	}

	public enum ELEMENTS
	{
		[ERDataAttribute("", "Fire", typeof(GameObject))]
		FIRE,

        [ERDataAttribute("", "Ice", typeof(GameObject))]
		ICE,

        [ERDataAttribute("", "Earth", typeof(GameObject))]
		EARTH,
		
		[ERDataAttribute("", "Water", typeof(GameObject))]
		WATER,

        [ERDataAttribute("", "Stone", typeof(GameObject))]
		STONE,
		
		[ERDataAttribute("", "Jungle", typeof(GameObject))]
		JUNGLE,

		/// <summary>
		/// The only element without a hero.
		/// </summary>
		[ERDataAttribute("", "RuinedCity", typeof(GameObject))]
		RUINED_CITY		
	}

	public enum ATTACK_TYPES
	{
		Normal,
		PowerAttack
	}

	public enum TUTORIAL
	{
		BASIC_MOVE,
		BASIC_ATTACK,
		COMBO_STREAK,
		SIGNATURE_MOVE,
		PROTECTOR,
		MASK,

		/// <summary>
		/// Equals 6, the number of tutorial steps.
		/// </summary>
		COUNT
	}

	public enum CUSTOMIZATION_PART
	{
		LEFT_UPPER_ARM,
		LEFT_FOREARM,
		LEFT_THIGH,
		LEFT_LEG,

		/// <summary>
		/// The only part without a left and a right member.
		/// </summary>
		FOOT,

		RIGHT_UPPER_ARM,
		RIGHT_FOREARM,
		RIGHT_THIGH,
		RIGHT_LEG,

		/// <summary>
		/// Equals 9, the number of parts.
		/// </summary>
		COUNT
	}

	/// <summary>
	/// An instance field rather than a constant, so reading it needs a GameEnums object. Its value
	/// matches the water entry in GetHighestMapLevel.
	/// </summary>
	public int MAX_WATER_LEVEL = 4;

	/// <summary>
	/// Each level has its own bit starting at bit 1 (value 2), so IDs combine with | into masks,
	/// e.g. FIRE_01 | FIRE_03 gives 2 | 8 = 10. Bit 0 is never used.
	/// </summary>
	public enum FIRE_LEVEL_ID
	{
		FIRE_01 = 1 << 1,
		FIRE_02 = 1 << 2,
		FIRE_03 = 1 << 3,		
		FIRE_04 = 1 << 4,
		FIRE_ENDLESS = 1 << 5,
	};

	public enum WATER_LEVEL_ID
	{
		WATER_01 = 1 << 1,
		WATER_02 = 1 << 2,
		WATER_03 = 1 << 3,
		WATER_04 = 1 << 4,
		WATER_ENDLESS = 1 << 5,
	};

    public enum EARTH_LEVEL_ID
	{
		EARTH_01 = 1 << 1,
		EARTH_02 = 1 << 2,
		EARTH_03 = 1 << 3,
		EARTH_04 = 1 << 4,
        EARTH_ENDLESS = 1 << 5,
	};

    public enum RUINED_CITY_LEVEL_ID
	{
		RUINED_CITY_01 = 1 << 1,
		RUINED_CITY_02 = 1 << 2,
		RUINED_CITY_03 = 1 << 3,
		RUINED_CITY_04 = 1 << 4,
		RUINED_CITY_05 = 1 << 5,
        /// <summary>
        /// Ruined city has five numbered levels, so its endless bit moves up to 1 &lt;&lt; 6 = 64.
        /// </summary>
        RUINED_CITY_ENDLESS = 1 << 6,
	};

    public enum JUNGLE_LEVEL_ID
	{
		JUNGLE_01 = 1 << 1,
		JUNGLE_02 = 1 << 2,
		JUNGLE_03 = 1 << 3,
		JUNGLE_04 = 1 << 4,
        JUNGLE_ENDLESS = 1 << 5,
	};
		
    public enum ICE_LEVEL_ID
	{
		ICE_01 = 1 << 1,
		ICE_02 = 1 << 2,
		ICE_03 = 1 << 3,
		ICE_04 = 1 << 4,
        ICE_ENDLESS = 1 << 5,
	};

    public enum STONE_LEVEL_ID
	{
		STONE_01 = 1 << 1,
		STONE_02 = 1 << 2,
		STONE_03 = 1 << 3,
		STONE_04 = 1 << 4,
        STONE_ENDLESS = 1 << 5,
	};

	/// <summary>
	/// RUINED_CITY has no case and returns "ERROR".
	/// </summary>
	public static string GetLevelName(ELEMENTS m_RegionElementId)
	{
		switch(m_RegionElementId)
		{
		case ELEMENTS.EARTH:	return "Earth";
		case ELEMENTS.FIRE:		return "Fire";
		case ELEMENTS.ICE:		return "Ice";
		case ELEMENTS.JUNGLE:	return "Jungle";
		case ELEMENTS.STONE:	return "Stone";
		case ELEMENTS.WATER:	return "Water";
		}

		return "ERROR";
	}

	/// <summary>
	/// Gives the same strings that Prepend gives for the base heroes. RUINED_CITY falls back to
	/// "Master_Fire".
	/// </summary>
	public static string GetHeroNameByElement(ELEMENTS aElement)
	{
		switch(aElement)
		{
		case ELEMENTS.FIRE:		return "Master_Fire";
		case ELEMENTS.WATER:	return "Master_Water";

		case ELEMENTS.JUNGLE:	return "Master_Jungle";
		case ELEMENTS.ICE:		return "Master_Ice";
		case ELEMENTS.EARTH:	return "Master_Earth";

		case ELEMENTS.STONE:	return "Master_Stone";
		}

		return "Master_Fire";
	}

	public static string GetCustomizationPartName(CUSTOMIZATION_PART aPartId)
	{
		switch (aPartId)
		{
		case CUSTOMIZATION_PART.LEFT_FOREARM:		return "LowArm_L";
		case CUSTOMIZATION_PART.LEFT_LEG:			return "LowLeg_L";
		case CUSTOMIZATION_PART.LEFT_THIGH:			return "HighLeg_L";
		case CUSTOMIZATION_PART.LEFT_UPPER_ARM:		return "HighArm_L";

		case CUSTOMIZATION_PART.RIGHT_FOREARM:		return "LowArm_R";
		case CUSTOMIZATION_PART.RIGHT_LEG:			return "LowLeg_R";
		case CUSTOMIZATION_PART.RIGHT_THIGH:		return "HighLeg_R";
		case CUSTOMIZATION_PART.RIGHT_UPPER_ARM:	return "HighArm_R";
		// The foot maps to the right-side name only.
		case CUSTOMIZATION_PART.FOOT:				return "Foot_R";

		// Builds the text from the member name, e.g. COUNT gives
		// "ERROR_GetCustomizationPartNameCOUNT".
		default:									return "ERROR_GetCustomizationPartName" + aPartId.ToString();
		}
	}

	public enum TIME_SCALE_SETTER
	{
		NONE,
		GAMEPLAY,
		TUTORIAL,
		PAUSE_MENU,
		START_LEVEL
	}

	/// <summary>
	/// Returns each region's count of numbered levels, matching its level ID enum: 5 for ruined
	/// city and 4 for the others. Any value not listed gives 0.
	/// </summary>
	internal static int GetHighestMapLevel(ELEMENTS aElementId)
	{
		switch( aElementId)
		{
		case ELEMENTS.EARTH:	return 4;
		case ELEMENTS.FIRE:		return 4;
		case ELEMENTS.ICE:		return 4;
		case ELEMENTS.JUNGLE:	return 4;
		case ELEMENTS.RUINED_CITY: return 5;
		case ELEMENTS.STONE:	return 4;
		case ELEMENTS.WATER:	return 4;
		}

		return 0;
	}

	public enum FXIntensity
	{
		NONE,
		NORMAL,
		SIGNATURE_ONE_READY,
		SIGANTURE_TWO_READY,
		DASH_TRAIL
	}
}
