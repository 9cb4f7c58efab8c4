/*
 * Keeps save callbacks for files in any folder, keyed by folder + file name + "_Ad" in either the
 * per-user or the global dictionary of SaveMethodGlobal. Each entry point rebuilds that key from
 * its arguments, picks a dictionary by the user flag, and hands the matching registration list to
 * the base helpers, which pass it on to the shared reader/writer. Calls on user files need a
 * current user, and loads, saves and resets need the same folder and name given at registration.
 */
using UnityEngine;

namespace BelmeZa
{
	/// <summary>
	/// Registers files under any folder; "_Ad" is appended to every file name so these keys stay
	/// apart from the quick ones.
	/// </summary>
	public class SaveMethodAdvanced: SaveMethodGlobal
	{
		const string m_SuffixeAdvanced = "_Ad";

		/// <summary>
		/// The key comes from a_Path and a_NameFile, not from the object's m_Path and m_File, so
		/// Unregister(RegisteredDataFile) only finds it when those fields hold the same values.
		/// </summary>
		[System.Obsolete("Use the method with the same name but parameter by default to register your file.")]
		public void Register(string a_Path, string a_NameFile, RegisteredDataFile a_InfoRegistration)
		{
			string nameFile = a_NameFile + m_SuffixeAdvanced;
			if(a_InfoRegistration.m_UserFolder)
			{
				RegisterDic(m_DicDatasUser, a_Path + nameFile, a_InfoRegistration);
			}
			else
			{
				RegisterDic(m_DicDatasGlobal, a_Path + nameFile, a_InfoRegistration);
			}
		}

		/// <summary>
		/// The key carries the "_Ad" suffix and the caller's object keeps its bare file name, so
		/// Unregister(RegisteredDataFile) builds the same key.
		/// </summary>
		public void Register(RegisteredDataFile a_InfoRegistration)
		{
			string nameFile = a_InfoRegistration.m_File + m_SuffixeAdvanced;
		
			if(a_InfoRegistration.m_UserFolder)
			{
				RegisterDic(m_DicDatasUser, a_InfoRegistration.m_Path + nameFile, a_InfoRegistration);
			}
			else
			{
				RegisterDic(m_DicDatasGlobal, a_InfoRegistration.m_Path + nameFile, a_InfoRegistration);
			}
		}


		/// <summary>
		/// A key or manager id that was never registered is ignored without a message.
		/// </summary>
		public void Unregister(string a_Path, string a_NameFile, string a_ManagerId, bool a_UserOnly)
		{
			string nameFile = a_NameFile + m_SuffixeAdvanced;
			if(a_UserOnly)
			{
				UnregisterDic(m_DicDatasUser, a_Path + nameFile, a_ManagerId);
			}
			else
			{
				UnregisterDic(m_DicDatasGlobal, a_Path + nameFile, a_ManagerId);
			}
		}

		public void Unregister(RegisteredDataFile a_InfoRegistration)
		{
			// m_UserFolder picks the dictionary here just as it does in Register.
			Unregister(a_InfoRegistration.m_Path, a_InfoRegistration.m_File, a_InfoRegistration.m_ManagerId, a_InfoRegistration.m_UserFolder);
		}




		/// <summary>
		/// The folder must match the one used at registration exactly, because the key is a_Path +
		/// a_NameFile + "_Ad"; an unknown key throws KeyNotFoundException.
		/// </summary>
		public bool LoadDataFromFile(string a_Path, string a_NameFile, bool a_UserFile)
		{
			string fileName = a_NameFile + m_SuffixeAdvanced;
			if(a_UserFile)
			{
				if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser) == false)
				{
					// For a_Path "Levels/" and a_NameFile "Stats", the key is "Levels/Stats_Ad";
					// SetPathUser builds the disk path and puts the current user name in place of
					// ProfileManager.m_RepertoryUser.
					return LoadDataFromFile(SetPathUser(a_Path, fileName), m_DicDatasUser[a_Path + fileName]);
				}
				else
				{
					Debug.LogWarning("[IGLOO] ProfileManager: ProfileManager.Instance.CurrentUser == null");
					return false;
				}
			}
			else
			{
				// SetPath turns "Levels/" and "Stats_Ad" into Persistent + "/Levels/Stats_Ad" +
				// the extension; a path of "/" gives Persistent + "/Stats_Ad" + the extension.
				return LoadDataFromFile(SetPath(a_Path, fileName), m_DicDatasGlobal[a_Path + fileName]);
			}
		}

		public bool LoadPartialFromFile(string a_Path, string a_NameFile, string a_ManagerId, bool a_UserFile)
		{
			string fileName = a_NameFile + m_SuffixeAdvanced;
			if(a_UserFile)
			{
				if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser) == false)
				{
					// The whole registration list goes to the reader together with a_ManagerId;
					// ReadWriteInstance decides which entries are read.
					return LoadDataPartialFromFile(SetPathUser(a_Path, fileName), a_ManagerId, m_DicDatasUser[a_Path + fileName]);
				}
				else
				{
					Debug.LogWarning("[IGLOO] ProfileManager: ProfileManager.Instance.CurrentUser == null");
					return false;
				}
			}
			else
			{
				return LoadDataPartialFromFile(SetPath(a_Path, fileName), a_ManagerId, m_DicDatasGlobal[a_Path + fileName]);
			}
		}

		public bool SaveDataToFile(string a_Path, string a_NameFile, bool a_UserFile)
		{
			string fileName = a_NameFile + m_SuffixeAdvanced;
			if(a_UserFile)
			{
				if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser) == false)
				{
					// Like loading, this throws KeyNotFoundException when the key was never
					// registered, before any file is written.
					return SaveDataToFile(SetPathUser(a_Path, fileName), m_DicDatasUser[a_Path + fileName]);
				}
				else
				{
					Debug.LogWarning("[IGLOO] ProfileManager: ProfileManager.Instance.CurrentUser == null");
					return false;
				}
			}
			else
			{
				return SaveDataToFile(SetPath(a_Path, fileName), m_DicDatasGlobal[a_Path + fileName]);
			}
		}

		public bool SavePartialFile(string a_Path, string a_NameFile, string a_ManagerId, bool a_UserFile)
		{
			string fileName = a_NameFile + m_SuffixeAdvanced;
			if(a_UserFile)
			{
				if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser) == false)
				{
					return SaveDataPartialFile(SetPathUser(a_Path, fileName), a_ManagerId, m_DicDatasUser[a_Path + fileName]);
				}
				else
				{
					Debug.LogWarning("[IGLOO] ProfileManager: ProfileManager.Instance.CurrentUser == null");
					return false;
				}
			}
			else
			{
				return SaveDataPartialFile(SetPath(a_Path, fileName), a_ManagerId, m_DicDatasGlobal[a_Path + fileName]);
			}
		}

		/// <summary>
		/// Without a current user, the user-file branch does nothing and gives no warning, unlike
		/// load and save.
		/// </summary>
		public void ResetDataFile(string a_Path, string a_NameFile, bool a_UserFile)
		{
			string fileName = a_NameFile + m_SuffixeAdvanced;
			if(a_UserFile)
			{
				if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser) == false)
				{
					// The key is passed instead of a disk path; the base method uses it only to
					// name the file in its warning and just runs the reset callbacks.
					ResetDataFile(a_Path + fileName, m_DicDatasUser[a_Path + fileName]);
				}
			}
			else
			{
				ResetDataFile(a_Path + fileName, m_DicDatasGlobal[a_Path + fileName]);
			}
		}

		public void ResetPartialFile(string a_Path, string a_NameFile, string a_ManagerId, bool a_UserFile)
		{
			string fileName = a_NameFile + m_SuffixeAdvanced;
			if(a_UserFile)
			{
				if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser) == false)
				{
					// Only the first registration whose manager id matches is reset; with no match
					// nothing happens.
					ResetPartialFile(a_Path + fileName, a_ManagerId, m_DicDatasUser[a_Path + fileName]);
				}
			}
			else
			{
				ResetPartialFile(a_Path + fileName, a_ManagerId, m_DicDatasGlobal[a_Path + fileName]);
			}
		}
	};
}
