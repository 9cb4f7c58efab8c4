using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hero's chosen customization: one piece index per CUSTOMIZATION_PART.
/// </summary>
public class CustomizationHandler : MonoBehaviour
{
	public List<int> m_ChosenPieces = new List<int>();

	/// <summary>
	/// Under each part object, named by GameEnums.GetCustomizationPartName, shows the chosen piece
	/// and hides the others. A part without a chosen index shows its first piece.
	/// </summary>
	public void LoadAndSetCustomization()
	{
		for (int i = 0; i < (int)GameEnums.CUSTOMIZATION_PART.COUNT; ++i)
		{
			Transform lPart = FindPart(transform, GameEnums.GetCustomizationPartName((GameEnums.CUSTOMIZATION_PART)i));
			if (lPart == null)
			{
				continue;
			}
			int lChosen = i < m_ChosenPieces.Count ? m_ChosenPieces[i] : 0;
			for (int j = 0; j < lPart.childCount; ++j)
			{
				lPart.GetChild(j).gameObject.SetActive(j == lChosen);
			}
		}
	}

	static Transform FindPart(Transform aRoot, string aName)
	{
		for (int i = 0; i < aRoot.childCount; ++i)
		{
			Transform lChild = aRoot.GetChild(i);
			if (lChild.name == aName)
			{
				return lChild;
			}
			Transform lFound = FindPart(lChild, aName);
			if (lFound != null)
			{
				return lFound;
			}
		}
		return null;
	}
}
