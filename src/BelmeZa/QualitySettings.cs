/*
 * One quality level's data: a shader LOD cap, an asset suffix, and the name of an engine quality
 * level, which is resolved to an index on first use.
 */
using UnityEngine;

namespace BelmeZa
{
	[System.Serializable]
	public class	QualitySettings : ScriptableObject
	{
		#region Editable Fields
		public int		m_ShaderLOD = 100;
		public string	m_RDataSuffix = string.Empty;
		public string	m_UnityQualitySettings = "Good";
		#endregion

		#region Private Fields
		/// <summary>
		/// -1 means not yet resolved; a name with no match keeps -1, so the search reruns on every
		/// call and -1 is returned.
		/// </summary>
		private int	m_CachedUnityQualitySettings = -1;
		#endregion


		public int		GetUnityQualitySettings()
		{
			if (this.m_CachedUnityQualitySettings == -1)
			{
				for (int i = 0; i < UnityEngine.QualitySettings.names.Length; i++)
				{
					if (UnityEngine.QualitySettings.names[i].CompareTo(this.m_UnityQualitySettings) == 0)
					{
						this.m_CachedUnityQualitySettings = i;
						break ;
					}
				}
			}
			return (this.m_CachedUnityQualitySettings);
		}
	}
}
