using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using OptimizedSerialization;

namespace BelmeZa
{
  /// <summary>
  /// Class containing all reading and writing methods
  /// </summary>
  public class ReadWriteDataWebPlayer : SaveLoadMethods
  {
    /// <summary>
    /// Saves the Data To a file.
    /// </summary>
    /// <returns><c>true</c>, if Data To file was saved, <c>false</c> otherwise.</returns>
    /// <param name="a_Path">File path.</param>
    /// <param name="a_RegsData">All registered saving objects.</param>
    public bool SaveToFile(string a_Path, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
    {
      // Each module is stored under its own preference key, the path followed by the id, so there
      // is no shared file to merge into.
      try
      {
        // Dictionary with Key: manager Id, and byte[] compressed data
        Dictionary<string, byte[]> dicToSave = new Dictionary<string, byte[]>();

        // For all registered save methods in register order
        string Debug_CompressedFilePath = Path.GetFileNameWithoutExtension(a_Path);
        for (int i = 0; i < a_RegsData.Count; i++)
        {
          // If it's a valid delegate
          if (a_RegsData[i].m_SaveFunction != null)
          {
            // we create memory and binary writer to store and save our data
            using (MemoryStream TempMemStream = new MemoryStream())
            {
              using (BinaryWriter TempBinWrite = new BinaryWriter(TempMemStream))
              {
                // Save the version
                OptimizedSerialization.OptzSerializer<int>.Write(TempBinWrite, a_RegsData[i].m_Version);
                // Save the actual data in file
                a_RegsData[i].m_SaveFunction(TempBinWrite);

                // Add the data to the dictionnary
                dicToSave.Add(a_RegsData[i].m_ManagerId, TempMemStream.ToArray());
              }
            }
          }
          else
          {
            // Unlike the file version, a missing save callback only skips that module, and the
            // others are still stored.
            Debug.LogWarning("[ProfileManager] Save Callback file (" + Debug_CompressedFilePath +
              ") and manager (" + a_RegsData[i].m_ManagerId + ") is NULL");
          }
        }

        // Preferences hold only strings, so each blob is stored as Base64; with 3 bytes becoming 4
        // characters, a 300-byte blob takes 400 characters.
        foreach (KeyValuePair<string, byte[]> data in dicToSave)
        {
          // Transform byte array in string
          string store = Convert.ToBase64String(data.Value);
          // Set the binary data from file in player preferences
          PlayerPrefs.SetString(a_Path + data.Key, store);
        }
      }
      catch (Exception e)
      {
        // Any failure, including a duplicate manager id, is logged as a missing file and reported
        // as false.
        Debug.LogWarning("[ProfileManager] File " + a_Path + " doesn't exist. Exception : " + e);
        return false;
      }

      return true;
    }


    /// <summary>
    /// Saves this manager data in the given file.
    /// </summary>
    /// <returns>If the executation succeeds.</returns>
    /// <param name="a_Path">File path.</param>
    /// <param name="a_ManagerId">Manager id.</param>
    /// <param name="a_RegsData">All Registered managers callbacks.</param>
    public bool SavePartialToFile(string a_Path, string a_ManagerId, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
    {
      // Each module has its own preference key, so only this manager's is written.
      return SaveToFile(a_Path, a_RegsData.FindAll(x => x.m_ManagerId == a_ManagerId));
    }


    /// <summary>
    /// Loads the Data from file.
    /// </summary>
    /// <returns><c>true</c>, if Data from file was loaded, <c>false</c> otherwise.</returns>
    /// <param name="a_Path">File Path.</param>
    /// <param name="a_RegsData">All registered saving objects.</param>
    public bool LoadFromFile(string a_Path, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
    {
      try
      {
        Dictionary<string, byte[]> dicToLoad = new Dictionary<string, byte[]>();

        // The same prefix plus id rule as the save path must hold, or the keys will not be found.
        foreach (SaveMethodGlobal.RegisteredDataFile regFile in a_RegsData)
        {
          // Get the key we need
          if (PlayerPrefs.HasKey(a_Path + regFile.m_ManagerId))
          {
            // Get the string from player preferences
            string store = PlayerPrefs.GetString(a_Path + regFile.m_ManagerId);
            // Transform string in byte array
            byte[] comp = Convert.FromBase64String(store);
            // Add throws on duplicate ids, and the catch then reports the whole load as failed.
            dicToLoad.Add(regFile.m_ManagerId, comp);
          }
        }

        // For all registered load methods
        for (int i = 0; i < a_RegsData.Count; i++)
        {
          // A module with no stored key is reset so that it does not keep the previous user's
          // values.
          if (dicToLoad.ContainsKey(a_RegsData[i].m_ManagerId))
          {
            // If it's a valid delegate
            if (a_RegsData[i].m_LoadFunction != null)
            {
              // Set everything in place to read
              using (MemoryStream StreamData = new MemoryStream(dicToLoad[a_RegsData[i].m_ManagerId]))
              {
                using (BinaryReader BinRead = new BinaryReader(StreamData))
                {
                  // gets the version
                  int version = 0;
                  OptimizedSerialization.OptzSerializer<int>.Read(BinRead, ref version);

                  // use the data within the file
                  a_RegsData[i].m_LoadFunction(BinRead, version);
                }
              }
            }
            else
            {
              Debug.LogWarning("[ProfileManager] Load Callback file (" + a_Path +
                ") and manager (" + a_RegsData[i].m_ManagerId + ") is NULL");
            }
          }
          else
          {
            // If reset function is assigned, reset to initial state, variables might have previous users data
            if (a_RegsData[i].m_ResetFunction != null)
            {
              a_RegsData[i].m_ResetFunction();
            }
            else
            {
              Debug.LogWarning("[ProfileManager] Reset Callback file (" + a_Path +
                ") and manager (" + a_RegsData[i].m_ManagerId + ") is NULL");
            }
          }
        }
      }
      catch (Exception e)
      {
        Debug.LogWarning("[ProfileManager] File " + a_Path + " doesn't exist. Exception : " + e);
        return false;
      }

      return true;
    }


    /// <summary>
    /// Loads the data from the given file.
    /// </summary>
    /// <returns><c>true</c>, if from file was partially loaded, <c>false</c> otherwise.</returns>
    /// <param name="a_Path">File Path.</param>
    /// <param name="a_ManagerId">manager id.</param>
    /// <param name="a_RegsData">Regs data.</param>
    public bool LoadPartialFromFile(string a_Path, string a_ManagerId, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
    {
      // Only this manager is reloaded or reset; the others keep their live state.
      return LoadFromFile(a_Path, a_RegsData.FindAll(x => x.m_ManagerId == a_ManagerId));
    }
   }
}
