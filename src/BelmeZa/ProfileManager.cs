using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using OptimizedSerialization;
using ObreVik.IO;
using Directory = ObreVik.IO.Directory;

namespace BelmeZa
{
  /// <summary>
  /// Main class for the profile manager. Manage profiles, saves and managers callbacks.
  /// </summary>
  [AllalorManager]
  public class ProfileManager : UnityBehaviour
  {
    private static ProfileManager m_Instance = null;
    /// <summary>
    /// Stands for the current user's folder under PersistentUser in the user file paths.
    /// </summary>
    public const string m_RepertoryUser = "@CurUser"; // Profile name = user name 
    public const string m_ExtensionCopySave = "CopySave";
    /// <summary>
    /// The extension file, you can modify this if you need to encrypt with another type of file.
    /// </summary>
    public string m_ExtensionFile = ".svg";
    public string m_NameFileGlobalBase = "BaseGlobalFile";
    /// <summary>
    /// The save version for the manager that save the profile manager data. 
    /// </summary>
    public int m_SaveVersion = 1;
    private List<string> m_Profiles = new List<string>();
    /// <summary>
    /// Guest is the profile used until a load or a selection changes it.
    /// </summary>
    private string m_CurrentUser = m_StringGuest;
    private string m_Persistent = string.Empty;
    private string m_PersistentUser = string.Empty;
    private const string m_StringGuest = "Guest";
    private static SaveMethodQuick m_SaveMethodQuick = null;
    private static SaveMethodAdvanced m_SaveMethodAdvanced = null;
    // Marker to say that the game has been read at least one time and save error won't be a big issue
    private bool m_FirstLoadComplete = false;

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static ProfileManager Instance
    {
      // Set during Awake, so this stays null before any ProfileManager has awoken.
      get { return m_Instance; }
    }
    
    /// <summary>
    /// Gets the instance quick method.
    /// More quick because it's use less error checking
    /// </summary>
    /// <value>The instance.</value>
    public static SaveMethodQuick InstanceQuick
    {
      get
      {
        if (m_SaveMethodQuick == null)
        {
          m_SaveMethodQuick = new SaveMethodQuick();
        }
        
        return m_SaveMethodQuick;
      }
    }
    
    /// <summary>
    /// Gets the instance advanced method.
    /// Bigger in use error checking
    /// </summary>
    /// <value>The instance.</value>
    public static SaveMethodAdvanced InstanceAdvanced
    {
      get
      {
        if (m_SaveMethodAdvanced == null)
        {
          m_SaveMethodAdvanced = new SaveMethodAdvanced();
        }
        
        return m_SaveMethodAdvanced;
      }
    }
    
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="BelmeZa.ProfileManager"/> first load occurred.
    /// </summary>
    /// <value><c>true</c> if his first load is complete; otherwise, <c>false</c>.</value>
    public bool FirstLoadComplete
    {
      get { return m_FirstLoadComplete; }
      set { m_FirstLoadComplete = value; }
    }
    
    /// <summary>
    /// Gets the User profiles.
    /// </summary>
    /// <value>The User profiles.</value>
    public List<string> GetProfiles
    {
      get
      {
        // The list is refreshed from disk on each read, and the same list instance is returned to
        // the caller.
        LoadProfileList();
        return m_Profiles;
      }
    }
    
    
    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected void Awake()
    {
      if (m_Instance == null)
      {
        m_Instance = this;

      }
      else if (m_Instance != this)
      {
        // Enforces one instance; later duplicates destroy their own GameObject before any
        // initialization.
        DestroyImmediate(gameObject);
        return;
      }

      m_Persistent = Application.persistentDataPath;
      // The user folders sit under this "/User/" path: LoadProfileList lists them and DestroyProfile
      // deletes them.
      m_PersistentUser = Application.persistentDataPath + "/User/";

      // Initialize the read coding methods
      if (Application.isWebPlayer)
      {
        // Web builds keep all data in player preferences, so the read and write backend is chosen
        // here, before anything is loaded.
        SetReadWriteMethods(new ReadWriteDataWebPlayer());
      }
      else
      {
        SetReadWriteMethods(new ReadWriteData());
      }
      
      InitializeSelf();
    }
    
    
    /// <summary>
    /// Starts the Profile Manager save methods.
    /// </summary>
    [Obsolete("The ProfileManager is initialized itself at Awake time now." +
      "Use Load an save function from your registered managers to load and save your data when you want.")]
    public void InitSaveSettings()
    {
      // Initialize the profile manager with all general data.
      SaveMethodGlobal.RegisteredDataFile regFile = new SaveMethodGlobal.RegisteredDataFile(m_NameFileGlobalBase, "/", "ProfileManager",
        Load, Save, Reset, 0, false);
      InstanceAdvanced.Register(regFile);
    }
    

    /// <summary>
    /// Initializes the profile manager
    /// </summary>
    private void InitializeSelf()
    {
      // Initialize the profile manager with all general data.
      SaveMethodGlobal.RegisteredDataFile regFile = new SaveMethodGlobal.RegisteredDataFile(m_NameFileGlobalBase, "/", "ProfileManager",
        Load, Save, Reset, 0, false);
      // Must be registered before the load below, because the load only runs callbacks that are
      // already registered.
      InstanceAdvanced.Register(regFile);
      
      // Once this is set, then we try to load the first time.
      if (!InstanceAdvanced.LoadDataFromFile("/", m_NameFileGlobalBase, false))
      {
        // If nothing could be loaded, the defaults are applied through the Reset callback.
        InstanceAdvanced.ResetDataFile("/", m_NameFileGlobalBase, false);
      }
    }

    /// <summary>
    /// Loads the manager data.
    /// </summary>
    public void LoadDataManager()
    {
      InstanceAdvanced.LoadDataFromFile("/", m_NameFileGlobalBase, false);
    }
    
    /// <summary>
    /// Saves the manager data.
    /// </summary>
    public void SaveDataManager()
    {
      InstanceAdvanced.SaveDataToFile("/", m_NameFileGlobalBase, false);
    }

    /// <summary>
    /// OnDestroy this instance.
    /// </summary>
    protected override void OnDestroy()
    {
      base.OnDestroy();

      // The registrations end with the manager that loads and saves them, so the next
      // ProfileManager starts with its own.
      if (m_Instance == this)
      {
        m_SaveMethodQuick = null;
        m_SaveMethodAdvanced = null;
      }
    }

    /// <summary>
    /// Raises the application focus event.
    /// </summary>
    /// <param name="a_Focus">If set to <c>true</c> a_ focus.</param>
    protected void OnApplicationFocus(bool a_Focus)
    {
    }

    /// <summary>
    /// Raises the application quit event.
    /// </summary>
    protected void OnApplicationQuit()
    {
    }

    /// <summary>
    /// Gets the persistent directory PC.
    /// </summary>
    /// <value>The persistent.</value>
    public string Persistent
    {
      get { return m_Persistent; }
    }

    /// <summary>
    /// Gets the persistent directory PC User
    /// </summary>
    /// <value>The persistent user.</value>
    public string PersistentUser
    {
      get { return m_PersistentUser; }
    }

    /// <summary>
    /// Gets the current user. The user name is the profile name as well.
    /// </summary>
    /// <value>The current user.</value>
    public string CurrentUser
    {
      get { return m_CurrentUser; }
    }

    /// <summary>
    /// Initializes the writing methods.
    /// </summary>
    public void SetReadWriteMethods(SaveLoadMethods a_ReadWriteInstance)
    {
      SaveMethodGlobal.ReadWriteInstance = a_ReadWriteInstance;
    }


    /// <summary>
    /// loads the game save.
    /// </summary>
    [Obsolete("Load data from your registered manager on your own, the profile manager will now settup itself on Awake")]
    public void InitProfileManager()
    {
      // Load the game data.
      InstanceAdvanced.LoadGlobalFiles();
    }
    

    /// <summary>
    /// Load a file data from buffer.
    /// </summary>
    /// <param name="a_Binread">The binary reader from the file.</param>
    /// <param name="a_Version">The file version.</param>
    public void Load(BinaryReader a_Binread, int a_Version)
    {
      int version = 0; // Old save version 
      // This inner version is written by Save separate from the outer registration version, and it
      // decides which fields follow.
      OptimizedSerialization.OptzSerializer<int>.Read(a_Binread, ref version);

      if (version >= 0)
      {
        OptimizedSerialization.OptzSerializer<bool>.Read(a_Binread, ref m_FirstLoadComplete);
        OptimizedSerialization.OptzSerializer<string>.Read(a_Binread, ref m_CurrentUser);
      }
      
      // Saves that were written before version 1 have no profile list, so the list keeps its
      // current contents.
      if (version >= 1)
      {
        OptimizedSerialization.OptzSerializer<List<string>, string>.Read(a_Binread, ref m_Profiles);
      }
    }

    /// <summary>
    /// Save the specified data in a file.
    /// </summary>
    /// <param name="a_Binwrite">The binary writer supply by the save function.</param>
    public void Save(BinaryWriter a_Binwrite)
    {
      // The write order must match Load: version, then flag, then user, then list.
      OptimizedSerialization.OptzSerializer<int>.Write(a_Binwrite, m_SaveVersion);

      OptimizedSerialization.OptzSerializer<bool>.Write(a_Binwrite, m_FirstLoadComplete);
      OptimizedSerialization.OptzSerializer<string>.Write(a_Binwrite, m_CurrentUser);

      OptimizedSerialization.OptzSerializer<List<string>, string>.Write(a_Binwrite, m_Profiles);
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    public void Reset()
    {
      // Init the value
      m_FirstLoadComplete = false;
      m_CurrentUser = m_StringGuest;
      m_Profiles.Clear();
    }

    /// <summary>
    /// Selects the profile. If the profile doesn't exist, a new one with the same name will be created
    /// </summary>
    /// <param name="a_ProfileName">Profile name.</param>
    public void SelectProfile(string a_ProfileName)
    {
      LoadProfileList();
      
      string findProfile = m_Profiles.Find(user => user == a_ProfileName);
      // Find returns null when the name is not present, and that case means the profile is new.
      if (findProfile == null) // We create a new profile
      {
        m_Profiles.Add(a_ProfileName);
        m_CurrentUser = a_ProfileName;
        // Reset the user data since this is a totally new profile
        InstanceAdvanced.ResetUserFiles();
      }
      else
      {
        m_CurrentUser = a_ProfileName;
        InstanceAdvanced.LoadUserFiles();
      }
      
      // Save the profile manager files
      InstanceAdvanced.SaveDataToFile("/", m_NameFileGlobalBase, false);
    }
    
    /// <summary>
    /// Destroies the profile, saves the profile manager data. 
    /// </summary>
    /// <returns>The profile done or not.</returns>
    /// <param name="a_ProfileName">Profile name.</param>
    public bool DestroyProfile(string a_ProfileName)
    {
      // Remove the profile from game
      if (m_Profiles.Remove(a_ProfileName))
      {
        if (m_CurrentUser == a_ProfileName)
        {
          // Deleting the active profile leaves no current user, not Guest.
          m_CurrentUser = string.Empty;
        }
        
        // Make sure the directory exist
        if (Directory.Exists(m_PersistentUser + a_ProfileName))
        {
          // Delete the directory and its file
          Directory.Delete(m_PersistentUser + a_ProfileName, true);
        }
        
        // Force writting to file
        InstanceAdvanced.SaveDataToFile("/", m_NameFileGlobalBase, false);
        return true;
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Resets the profiles.
    /// </summary>
    public void ResetProfiles()
    {
      if (m_Profiles == null)
      {
        m_Profiles = new List<string>();
      }
      else
      {
        m_Profiles.Clear();
      }
    }

    /// <summary>
    /// Loads the profile list.
    /// </summary>
    private void LoadProfileList()
    {
      // We assure that this is not called by WebPlayer, because webplayer do not have the same save system
      // The Webplayer is mainly used for web showcase.
      if (!Application.isWebPlayer)
      {
        // If the user path exist
        if (Directory.Exists(m_PersistentUser))
        {
          // Find the directories in this path
          string[] directories = Directory.GetDirectories(m_PersistentUser);

          // For all of them
          foreach (string dir in directories)
          {
            // Get only the directory name. Since this is the profile name
            string profileName = Path.GetFileName(dir);

            // Assure that we don't have this profile already and add it in the game
            if (!m_Profiles.Contains(profileName))
            {
              // Profiles are only added here, never removed, so in-memory names whose folder is
              // gone stay listed.
              m_Profiles.Add(profileName);
            }
          }
        }
      }
    }
  }
}
