using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the arena gates and counts the enemies alive.
/// </summary>
public static class EnemyManager
{
	static List<GameObject> m_Gates = new List<GameObject>();

	public static void RegisterGate(GameObject aGate)
	{
		if (!m_Gates.Contains(aGate))
		{
			m_Gates.Add(aGate);
		}
	}

	public static void UnRegisterGate(GameObject aGate)
	{
		m_Gates.Remove(aGate);
	}

	/// <summary>
	/// The live scene objects tagged "Enemy".
	/// </summary>
	public static int EnemyCount()
	{
		return GameObject.FindGameObjectsWithTag("Enemy").Length;
	}
}
