/*
 * Keeps two registries, global and per-user, that map a folder-plus-name key to the managers whose
 * data share that file, and drives loading, saving and resetting over them. Subclasses add entries
 * with RegisterDic. The bulk methods split each key, rebuild a full disk path under
 * ProfileManager's persistent folder (the user folder for user files) and hand that path with the
 * whole manager list to the static ReadWriteInstance, which does the reading and writing. That
 * instance must be set before any load or save, or each call logs and returns false. User files
 * are handled only while ProfileManager.Instance.CurrentUser is non-empty, and resetting never
 * touches disk: it only calls each manager's reset callback.
 */
using UnityEngine;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace BelmeZa
{
	public abstract class SaveMethodGlobal
	{
		/// <summary>
		/// One manager's slot in a file: the callbacks the reader/writer and reset code call for
		/// that manager, plus its version and folder choice.
		/// </summary>
		public class RegisteredDataFile
		{
			public string		m_ManagerId		= string.Empty;							// The identifiant manager, used to split major file (config, tutorial, metrics, etc .... ).

			public string		m_File			= string.Empty;							// The file name (without extension)
			public string		m_Path			= string.Empty;							// The path of the file

			public Action<BinaryReader, int>	m_LoadFunction	= null;					// The pointer to the load function of data of the manager
			public Action<BinaryWriter>			m_SaveFunction	= null;					// The pointer to the save function of data of the manager
			public Action						m_ResetFunction = null;					// The pointer to the reset data function of the manager

			public bool		m_UserFolder	= false;								// If the file is stored in the user folder (to split the data between user)
			public int		m_Version		= 0;

			/// <summary>
			/// Leaves every callback null, so fields must be filled in afterwards; a reset with a
			/// null callback only logs a warning.
			/// </summary>
			public RegisteredDataFile() {}

			/// <summary>
			/// Leaves m_File and m_Path empty, so the two-argument RegisterDic overload would key
			/// this entry under an empty string.
			/// </summary>
			[Obsolete("Use constructor by default or with parameter file and path")]
			public RegisteredDataFile(string a_ManagerId, Action<BinaryReader, int> a_Load, Action<BinaryWriter> a_Save, Action a_Reset, int a_Version, bool a_Userfolder)
			{
				ErrorMessageDataFile(a_Load, a_Save, a_Reset);

				this.m_File = string.Empty;
				this.m_Path = string.Empty;

				this.m_ManagerId	= a_ManagerId;

				this.m_LoadFunction	= a_Load;
				this.m_SaveFunction	= a_Save;
				this.m_ResetFunction= a_Reset;
				this.m_Version		= a_Version;
				this.m_UserFolder	= a_Userfolder;
			}

			/// <summary>
			/// Stores every argument as given; null callbacks only produce a warning, and
			/// construction still succeeds.
			/// </summary>
			public RegisteredDataFile(string a_File, string a_Path, string a_ManagerId, Action<BinaryReader, int> a_Load, Action<BinaryWriter> a_Save, Action a_Reset, int a_Version, bool a_Userfolder)
			{
				ErrorMessageDataFile(a_Load, a_Save, a_Reset);

				this.m_File			= a_File;
				this.m_Path			= a_Path;
				this.m_ManagerId	= a_ManagerId;
				
				this.m_LoadFunction	= a_Load;
				this.m_SaveFunction	= a_Save;
				this.m_ResetFunction= a_Reset;
				this.m_Version		= a_Version;
				this.m_UserFolder	= a_Userfolder;
			}

			/// <summary>
			/// Checks in the order load, save, reset and logs only the first null found; with load
			/// and reset both null, only the load warning appears. It never throws.
			/// </summary>
			void ErrorMessageDataFile(Action<BinaryReader, int> a_Load, Action<BinaryWriter> a_Save, Action a_Reset)
			{
				if(a_Load == null)
				{
					Debug.LogWarning("Callback Load is null.");
				}
				else
				if(a_Save == null)
				{
					Debug.LogWarning("Callback Save is null.");
				}
				else
				if(a_Reset == null)
				{
					Debug.LogWarning("Callback Reset is null.");
				}
			}
		};

		/// <summary>
		/// Static, so one reader/writer is shared by every SaveMethodGlobal instance; the getter is
		/// private, so only this class reads it.
		/// </summary>
		public static SaveLoadMethods ReadWriteInstance 
		{ 
			private get
			{
				return m_ReadWriteData;
			}
			set
			{
				m_ReadWriteData = value;	
			}
		}

		/// <summary>
		/// The key is m_Path and m_File joined with no separator, e.g. "/" and "Config" give
		/// "/Config".
		/// </summary>
		protected void RegisterDic(Dictionary<string, List<RegisteredDataFile>> a_Dico, RegisteredDataFile a_InfoRegistration)
		{
			RegisterDic(a_Dico, a_InfoRegistration.m_Path + a_InfoRegistration.m_File, a_InfoRegistration);
		}

		/// <summary>
		/// Allows one entry per manager id under a key: a duplicate logs an error and the first
		/// registration stays. A new key gets a fresh list first.
		/// </summary>
		protected void RegisterDic(Dictionary<string, List<RegisteredDataFile>> a_Dico, string a_Path, RegisteredDataFile a_InfoRegistration)
		{
			if(a_Dico.ContainsKey(a_Path) == true && (a_Dico[a_Path].Find(x => x.m_ManagerId == a_InfoRegistration.m_ManagerId)) != null)
			{
				Debug.LogError(" you already have a manager "+ a_InfoRegistration.m_ManagerId + " register to the filepath => " + a_Path);
			}
			else
			{
				if(a_Dico.ContainsKey(a_Path) == false)
				{
					a_Dico.Add(a_Path, new List<RegisteredDataFile>());
				}
				a_Dico[a_Path].Add(a_InfoRegistration);
			}
		}

		/// <summary>
		/// Removes only the first entry with the matching id; the break matters because count was
		/// read before the removal shortened the list. The key stays even when its list empties, so
		/// bulk loads and saves still visit it. An unknown key or id does nothing.
		/// </summary>
		protected void UnregisterDic(Dictionary<string, List<RegisteredDataFile>> a_Dico, string a_Path, string a_ManagerId)
		{
			if(a_Dico.ContainsKey(a_Path) == true)
			{
				var list = a_Dico[a_Path];
				int count = a_Dico[a_Path].Count;
				for(int i = 0; i < count; ++i)
				{
					if(list[i].m_ManagerId == a_ManagerId)
					{
						list.Remove(list[i]);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Globals load first; user files load only when a current user exists and the globals
		/// succeeded, so one failure stops the rest.
		/// </summary>
		public bool LoadAllFiles()
		{
			bool loadCorrectly = true;
			loadCorrectly = loadCorrectly && LoadGlobalFiles();

			if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser)==false && loadCorrectly)
			{
				loadCorrectly = loadCorrectly && LoadUserFiles();
			}
			return loadCorrectly;
		}


		/// <summary>
		/// Stops at the first file that fails and returns false; files loaded before it keep their
		/// data. An empty registry returns true.
		/// </summary>
		public bool LoadGlobalFiles()
		{	
			foreach(string path in m_DicDatasGlobal.Keys)
			{
				// The key is split and rebuilt, e.g. "/Config_Qu" gives directory "/" and name
				// "Config_Qu", and GetPath keeps "/", so the lookup again finds "/Config_Qu". The
				// whole file name is kept, so a name with a dot rebuilds to its key too; keys of
				// other shapes may not, and the dictionary lookup further down then throws
				// KeyNotFoundException.
				if(LoadDataFromFileInternal(GetPath(Path.GetDirectoryName(path)), Path.GetFileName(path), false)==false)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Does not check for a user itself: with none set, the first key makes
		/// LoadDataFromFileInternal warn and return false, while an empty registry still returns
		/// true.
		/// </summary>
		public bool LoadUserFiles()
		{	
			foreach(string path in m_DicDatasUser.Keys)
			{
				if(LoadDataFromFileInternal(GetPath(Path.GetDirectoryName(path)), Path.GetFileName(path), true)==false)
					return false;
			}
			return true;
		}


		/// <summary>
		/// a_Path + a_NameFile must equal the registered key exactly, since it is used as the
		/// dictionary key here.
		/// </summary>
		protected bool LoadDataFromFileInternal(string a_Path, string a_NameFile, bool a_UserFile)
		{
			if(a_UserFile==true)
			{
				if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser) == false)
				{
					return LoadDataFromFile(SetPathUser(a_Path, a_NameFile), m_DicDatasUser[a_Path + a_NameFile]);
				}
				else
				{
					Debug.LogWarning("[IGLOO] ProfileManager: ProfileManager.Instance.CurrentUser == null");
					return false;
				}
			}
			else
			{
				return LoadDataFromFile(SetPath(a_Path, a_NameFile), m_DicDatasGlobal[a_Path + a_NameFile]);
			}
		}

		/// <summary>
		/// Passes the full list so the reader can serve every manager sharing the file from one
		/// read.
		/// </summary>
		protected bool LoadDataFromFile(string a_Path, List<RegisteredDataFile> a_RegsData)
		{
			if(ReadWriteInstance != null)
			{
				return ReadWriteInstance.LoadFromFile(a_Path, a_RegsData);
			}
			else
			{
				DisplayErrorInterface();
				return false;
			}
		}

		/// <summary>
		/// The manager id tells the reader which entry of the list to load from the file.
		/// </summary>
		protected bool LoadDataPartialFromFile(string a_Path, string a_ManagerId, List<RegisteredDataFile> a_RegsData)
		{
			if(ReadWriteInstance != null)
			{
				return ReadWriteInstance.LoadPartialFromFile(a_Path, a_ManagerId, a_RegsData); 
			}
			else
			{
				DisplayErrorInterface();
				return false;
			}
		}



		
		/// <summary>
		/// Mirrors LoadAllFiles: globals first, then user files only with a current user and after
		/// a global success.
		/// </summary>
		public bool SaveAll()
		{
			bool saveCorrectly = true;
			saveCorrectly = saveCorrectly && SaveGlobalFiles();

			if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser)==false && saveCorrectly)
			{
				saveCorrectly = saveCorrectly && SaveUserFiles();
			}
			return saveCorrectly;
		}


		/// <summary>
		/// Walks the pairs but rebuilds each key from its parts, so the lookup in
		/// SaveDataToFileInternal goes by the rebuilt string.
		/// </summary>
		public bool SaveGlobalFiles()
		{
			foreach(KeyValuePair<string, List<RegisteredDataFile>> pair in m_DicDatasGlobal)
			{
				if(SaveDataToFileInternal(GetPath(Path.GetDirectoryName(pair.Key)), Path.GetFileName(pair.Key), false) == false)
					return false;
			}
			return true;
		}

		public bool SaveUserFiles()
		{
			foreach(KeyValuePair<string, List<RegisteredDataFile>> pair in m_DicDatasUser)
			{
				if(SaveDataToFileInternal(GetPath(Path.GetDirectoryName(pair.Key)), Path.GetFileName(pair.Key), true) == false)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Same routing as LoadDataFromFileInternal, writing instead of reading.
		/// </summary>
		protected bool SaveDataToFileInternal(string a_Path, string a_NameFile, bool a_UserFile)
		{
			if(a_UserFile==true)
			{
				if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser) == false)
				{
					return SaveDataToFile(SetPathUser(a_Path, a_NameFile), m_DicDatasUser[a_Path + a_NameFile]);
				}
				else
				{
					Debug.LogWarning("[IGLOO] ProfileManager: ProfileManager.Instance.CurrentUser == null");
					return false;
				}
			}
			else
			{
				return SaveDataToFile(SetPath(a_Path, a_NameFile), m_DicDatasGlobal[a_Path + a_NameFile]);
			}
		}

		protected bool SaveDataToFile(string a_Path, List<RegisteredDataFile> a_RegsData)
		{
			if(ReadWriteInstance != null)
			{
				return ReadWriteInstance.SaveToFile(a_Path, a_RegsData);
			}
			else
			{
				DisplayErrorInterface();
				return false;
			}
		}

		/// <summary>
		/// Asks the writer to write only the named manager's part of the file.
		/// </summary>
		protected bool SaveDataPartialFile(string a_Path, string a_ManagerId, List<RegisteredDataFile> a_RegsData)
		{
			if(ReadWriteInstance != null)
			{
				return ReadWriteInstance.SavePartialToFile(a_Path, a_ManagerId, a_RegsData);
			}
			else
			{
				DisplayErrorInterface();
				return false;
			}
		}




		/// <summary>
		/// Only runs callbacks, so in-memory data is reset while files on disk stay as they were
		/// until the next save.
		/// </summary>
		public void ResetAllFiles()
		{
			ResetGlobalFiles();
			if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser) == false)
			{
				ResetUserFiles();
			}
		}

		public void ResetGlobalFiles()
		{
			foreach(string path in m_DicDatasGlobal.Keys)
			{
				ResetDataFile(path, m_DicDatasGlobal[path]);
			}
		}

		/// <summary>
		/// Unlike LoadUserFiles and SaveUserFiles, checks for a current user itself and silently
		/// does nothing without one.
		/// </summary>
		public void ResetUserFiles()
		{
			if(string.IsNullOrEmpty(ProfileManager.Instance.CurrentUser) == false)
			{
				foreach(string path in m_DicDatasUser.Keys)
				{
					ResetDataFile(path, m_DicDatasUser[path]);
				}
			}
		}

		/// <summary>
		/// a_Path is used only in the warning, e.g. "/Config_Qu" shows as "Config_Qu". A null
		/// callback is skipped with a warning and the loop goes on.
		/// </summary>
		protected void ResetDataFile(string a_Path, List<RegisteredDataFile> a_RegsData)
		{
			for(int i = 0; i < a_RegsData.Count; ++i)
			{
				if(a_RegsData[i].m_ResetFunction != null)
					a_RegsData[i].m_ResetFunction();
				else
					Debug.LogWarning("[ProfileManager] Reset Callback file (" + Path.GetFileNameWithoutExtension(a_Path) + ") and manager (" + a_RegsData[i].m_ManagerId + ") is NULL");	
			}
		}

		/// <summary>
		/// Resets only the first entry with the given id, then returns; with no match nothing
		/// happens.
		/// </summary>
		protected void ResetPartialFile(string a_Path, string a_ManagerId, List<RegisteredDataFile> a_RegsData)
		{
			int count = a_RegsData.Count;
			for(int i = 0; i < count; ++i)
			{
				if(a_RegsData[i].m_ManagerId == a_ManagerId)
				{
					if(a_RegsData[i].m_ResetFunction != null)
						a_RegsData[i].m_ResetFunction();
					else
						Debug.LogWarning("[ProfileManager] Reset Callback for file (" + Path.GetFileNameWithoutExtension(a_Path) + ") and manager (" + a_RegsData[i].m_ManagerId + ") is NULL");
					return;
				}
			}
		}


		/// <summary>
		/// Path.GetDirectoryName returns backslashes on Windows, e.g. "\" for "/Config_Qu"; this
		/// turns it back into "/" so the root test in GetPath and the Set methods matches.
		/// </summary>
		public static string PathToUnixFormat(string a_Path)
		{
			return a_Path.Replace("\\","/");
		}

		/// <summary>
		/// Builds the path with the placeholder ProfileManager.m_RepertoryUser, then replaces every
		/// occurrence of it in the whole string with the current user name, including any inside
		/// the file name or base folder.
		/// </summary>
		protected string SetPathUser(string a_Path, string a_NameFile)
		{
			a_Path = PathToUnixFormat(a_Path);

			if(a_Path == "/")
				return (ProfileManager.Instance.PersistentUser + ProfileManager.m_RepertoryUser + "/" + a_NameFile + ProfileManager.Instance.m_ExtensionFile).Replace(ProfileManager.m_RepertoryUser, ProfileManager.Instance.CurrentUser);
			else
				return (ProfileManager.Instance.PersistentUser + ProfileManager.m_RepertoryUser + "/" + a_Path + a_NameFile + ProfileManager.Instance.m_ExtensionFile).Replace(ProfileManager.m_RepertoryUser, ProfileManager.Instance.CurrentUser);
		}

		/// <summary>
		/// The root case avoids a doubled slash: "/" with "Config_Qu" gives Persistent +
		/// "/Config_Qu" + the extension.
		/// </summary>
		protected string SetPath(string a_Path, string a_NameFile)
		{
			a_Path = PathToUnixFormat(a_Path);

			if(a_Path == "/")
				return ProfileManager.Instance.Persistent + "/" + a_NameFile + ProfileManager.Instance.m_ExtensionFile;
			else
				return ProfileManager.Instance.Persistent+ "/" + a_Path + a_NameFile + ProfileManager.Instance.m_ExtensionFile;
		}

		/// <summary>
		/// Adds a trailing slash unless the folder is the root, e.g. "/Data" becomes "/Data/", so
		/// folder plus file name can be joined directly into a key.
		/// </summary>
		protected string GetPath(string a_Path)
		{
			a_Path = PathToUnixFormat(a_Path);

			if(a_Path == "/")
				return a_Path;
			else
				return a_Path + "/";
		}

		void DisplayErrorInterface()
		{
			Debug.Log("No script ReadWriteData initialize, use SetReadWriteMethods from ProfileManager.");
		}


		/// <summary>
		/// Backing store for ReadWriteInstance; stays null until a caller assigns it.
		/// </summary>
		private static SaveLoadMethods m_ReadWriteData = null;

		/// <summary>
		/// Key is folder plus file name; the list holds each manager saved in that file, written
		/// under the shared persistent folder.
		/// </summary>
		protected Dictionary<string, List<RegisteredDataFile>>	m_DicDatasGlobal	= new Dictionary<string, List<RegisteredDataFile>>();
		/// <summary>
		/// Same key shape as the global registry, but these files resolve under the current user's
		/// folder.
		/// </summary>
		protected Dictionary<string, List<RegisteredDataFile>>	m_DicDatasUser		= new Dictionary<string, List<RegisteredDataFile>>();

		protected List<string> m_Profiles = new List<string>();
	}
}
