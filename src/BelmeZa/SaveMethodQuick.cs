/*
 * Quick registration of single-manager files in the root folder under one fixed manager id, adding
 * "_Qu" to each name so the key becomes "/" + name + "_Qu"; it then loads, saves or resets a file
 * by that name through the base class.
 */
using UnityEngine;

namespace BelmeZa
{
	public class SaveMethodQuick : SaveMethodGlobal
	{
		const string m_SuffixeQuick		= "_Qu";
		const string m_PathFolderBase	= "/";
		const string m_NameManagerDefault= "QuickManagerId";

		/// <summary>
		/// The entry keeps the bare name while the key gets the suffix: "Config" is keyed
		/// "/Config_Qu" and saved as Persistent + "/Config_Qu" + the extension. Registering the
		/// same name twice on one side logs an error, since the manager id never changes.
		/// </summary>
		public void Register(string a_NameFile, System.Action<System.IO.BinaryReader, int> a_Load, System.Action<System.IO.BinaryWriter> a_Save, System.Action a_Reset, int a_Version, bool a_Userfolder = false)
		{
			string nameFile = a_NameFile + m_SuffixeQuick;
			RegisteredDataFile infoReg = new RegisteredDataFile(a_NameFile, m_PathFolderBase, m_NameManagerDefault, a_Load, a_Save, a_Reset, a_Version, a_Userfolder);

			if(a_Userfolder)
			{
				RegisterDic(m_DicDatasUser, m_PathFolderBase + nameFile, infoReg);
			}
			else
			{
				RegisterDic(m_DicDatasGlobal, m_PathFolderBase + nameFile, infoReg);
			}
		}

		/// <summary>
		/// Removes from only one registry, chosen by a_UserOnly.
		/// </summary>
		public void Unregister(string a_NameFile, bool a_UserOnly)
		{
			string nameFile = a_NameFile + m_SuffixeQuick;
			if(a_UserOnly)
			{
				UnregisterDic(m_DicDatasUser, m_PathFolderBase + nameFile, m_NameManagerDefault);
			}
			else
			{
				UnregisterDic(m_DicDatasGlobal, m_PathFolderBase + nameFile, m_NameManagerDefault);
			}
		}
	
		/// <summary>
		/// a_UserFile must match the side used at registration; a name never registered there
		/// throws KeyNotFoundException from the dictionary indexer.
		/// </summary>
		public bool LoadDataFromFile(string a_NameFile, bool a_UserFile = false)
		{
			string nameFile = a_NameFile + m_SuffixeQuick;
			if(a_UserFile)
			{
				if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser) == false)
				{
					return LoadDataFromFile(SetPathUser(m_PathFolderBase, nameFile), m_DicDatasUser[m_PathFolderBase + nameFile]);
				}
				else
				{
					Debug.LogWarning("[IGLOO] ProfileManager: ProfileManager.Instance.CurrentUser == null");
					return false;
				}
			}
			else
			{
				return LoadDataFromFile(SetPath(m_PathFolderBase, nameFile), m_DicDatasGlobal[m_PathFolderBase + nameFile]);
			}
		}

		/// <summary>
		/// Same lookup rules as LoadDataFromFile, writing instead of reading.
		/// </summary>
		public bool SaveDataToFile(string a_NameFile, bool a_UserFile = false)
		{
			string nameFile = a_NameFile + m_SuffixeQuick;
			if(a_UserFile)
			{
				if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser) == false)
				{
					return SaveDataToFile(SetPathUser(m_PathFolderBase, nameFile), m_DicDatasUser[m_PathFolderBase + nameFile]);
				}
				else
				{
					Debug.LogWarning("[IGLOO] ProfileManager: ProfileManager.Instance.CurrentUser == null");
					return false;
				}
			}
			else
			{
				return SaveDataToFile(SetPath(m_PathFolderBase, nameFile), m_DicDatasGlobal[m_PathFolderBase + nameFile]);
			}
		}

		/// <summary>
		/// Without a current user the user branch does nothing and, unlike load and save, logs no
		/// warning.
		/// </summary>
		public void ResetDataFile(string a_NameFile, bool a_UserFile)
		{
			string nameFile = a_NameFile + m_SuffixeQuick;
			if(a_UserFile)
			{
				if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser) == false)
				{
					ResetDataFile(m_PathFolderBase + nameFile, m_DicDatasUser[m_PathFolderBase + nameFile]);
				}
			}
			else
			{
				ResetDataFile(m_PathFolderBase + nameFile, m_DicDatasGlobal[m_PathFolderBase + nameFile]);
			}
		}
	};
}
