using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ObreVik.IO;
using OptimizedSerialization;
using Directory = ObreVik.IO.Directory;
using File = ObreVik.IO.File;

namespace BelmeZa
{
  /// <summary>
  /// Class containing all reading and writing methods
  /// </summary>
  public class ReadWriteData : SaveLoadMethods
  {
    /// <summary>
    /// Shared by every read and write below; each method reopens it and closes it before returning,
    /// so one instance must not run two operations at once.
    /// </summary>
    protected Stream m_FStream = null;

    /// <summary>
    /// Saves the Data To a file.
    /// </summary>
    /// <returns><c>true</c>, if Data To file was saved, <c>false</c> otherwise.</returns>
    /// <param name="a_Path">File path.</param>
    /// <param name="a_RegsData">All registered saving objects.</param>
    public bool SaveToFile(string a_Path, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
    {
      // Assure the directory where we are trying to write the file exist
      try
      {
        // GetDirectoryName drops the file name, so only the parent folder is checked and created;
        // a missing folder would make File.Create fail later.
        if (!Directory.Exists(Path.GetDirectoryName(a_Path)))
        {
          Directory.CreateDirectory(Path.GetDirectoryName(a_Path));
        }
      }
      catch (Exception e)
      {
        // A directory error aborts before any save callback runs, so no module state is
        // serialized.
        Debug.LogWarning("[ProfileManager] Directory error! Exception : " + e);
        return false;
      }

      // Dictionary with Key: manager Id, and byte[] compressed data
      Dictionary<string, byte[]> dicToSave = new Dictionary<string, byte[]>();

      // For all registered save methods in register order
      string Debug_CompressedFilePath = Path.GetFileNameWithoutExtension(a_Path);
      // Blobs are keyed by manager id, so two registrations with the same id make Dictionary.Add
      // throw and abort the whole save.
      for (int i = 0; i < a_RegsData.Count; i++)
      {
        // If it's a valid delegate
        if (a_RegsData[i].m_SaveFunction != null)
        {
          // we create memory and binary writer to store and save our data
          using (MemoryStream TempMemStream = new MemoryStream())
          {
            // Every blob starts with the module's version int, and the loaders read it back before
            // calling the load callback, so this order must stay the same on both sides.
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
          Debug.LogWarning("[ProfileManager] Save Callback file (" + Debug_CompressedFilePath +
            ") and manager (" + a_RegsData[i].m_ManagerId + ") is NULL");
          // One missing save callback cancels the whole file write, so the file on disk is left
          // untouched rather than written with some modules missing.
          return false;
        }
      }

      // The file is written only after every module has serialized, so a callback that throws
      // leaves the previous file in place.
      SaveFileCheck(a_Path, dicToSave);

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
      // Assure the directory where we are trying to write the file exist
      try
      {
        // A missing folder or file means no earlier file exists to merge into, so a full save of
        // all modules is written instead, yet the method still reports false.
        if (!Directory.Exists(Path.GetDirectoryName(a_Path)) || !File.Exists(a_Path))
        {
          // Write this temp file on the disk
          SaveToFile(a_Path, a_RegsData);
          // Then exit this method
          return false;
        }
      }
      catch (Exception e)
      {
        // Any directory exception is logged and reported as a failed save without touching the
        // file.
        Debug.LogWarning("[ProfileManager] Directory Error! Exception : " + e);
        return false;
      }

      // Open previously saved data
      try
      {
        // Open a file stream
        m_FStream = File.OpenRead(a_Path);
      }
      catch (Exception e)
      {
        // An open failure is logged as a missing file, though any open error ends up here.
        Debug.LogWarning("[ProfileManager] File " + a_Path + " doesn't exist Exception : " + e);
        return false;
      }

      // The file's current contents are loaded first so that only one module's blob is replaced
      // and every other module's data is kept unchanged.
      Dictionary<string, byte[]> dicToSave = new Dictionary<string, byte[]>();
      using (MemoryStream outMemStream = new MemoryStream())
      {
        try
        {
          // Use cryptography to decrypt the file
          EncryptData.Decrypt(m_FStream, outMemStream);

          using (BinaryReader binReader = new BinaryReader(outMemStream))
          {
            // Set the dictionary with the data in the current file
            OptimizedSerialization.OptzSerializer<Dictionary<string, byte[]>, string, byte[]>.Read(binReader, ref dicToSave);
          }
        }
        finally
        {
          // Closed on a damaged file too, so the file is not left open.
          m_FStream.Close();
        }

        string Debug_CompressedFilePath = Path.GetFileNameWithoutExtension(a_Path);
        // Only the first registration whose id matches is saved; if no id matches, the file is
        // rewritten with its contents unchanged.
        for (int i = 0; i < a_RegsData.Count; i++)
        {
          
          if (a_RegsData[i].m_ManagerId == a_ManagerId)
          {
            if (a_RegsData[i].m_SaveFunction != null)
            {
              // Set to write the data
              using (MemoryStream TempMemStream = new MemoryStream())
              {
                using (BinaryWriter TempBinWrite = new BinaryWriter(TempMemStream))
                {
                  // Save the version
                  OptimizedSerialization.OptzSerializer<int>.Write(TempBinWrite, a_RegsData[i].m_Version);
                  // Save the actual data in file
                  a_RegsData[i].m_SaveFunction(TempBinWrite);

                  // Modify the data in the dictionary, or add it if it doesn't exist
                  if (dicToSave.ContainsKey(a_ManagerId))
                  {
                    // Replacing the blob keeps modules that are not registered in this session,
                    // since their keys come from the decrypted file.
                    dicToSave[a_ManagerId] = TempMemStream.ToArray();
                  }
                  else
                  {
                    dicToSave.Add(a_ManagerId, TempMemStream.ToArray());
                  }
                }
              }
            }
            else
            {
              Debug.LogWarning("[ProfileManager] Save Callback file <" + Debug_CompressedFilePath +
                "> and manager <" + a_RegsData[i].m_ManagerId + "> is NULL");
              // Returning here skips SaveFileCheck, so the file on disk keeps its old contents.
              return false;
            }
            // Stops after the matching manager, so later registrations that share the id are never
            // saved.
            break;
          }
        }

        SaveFileCheck(a_Path, dicToSave);
      }

      return true;
    }


    /// <summary>
    /// Loads the Data from file.
    /// </summary>
    /// <returns><c>true</c>, if Data from file was loaded, <c>false</c> otherwise.</returns>
    /// <param name="a_Path">File Path.</param>
    /// <param name="a_RegsData">All registered saving objects.</param>
    public bool LoadFromFile(string a_Path, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData)
    {
      string Debug_CompressedFilePath = Path.GetFileNameWithoutExtension(a_Path);

      // Open a file stream
      try
      {
        // A failed open is treated like a first run: every module is reset below so that it does
        // not keep the previous profile's values in memory.
        m_FStream = File.OpenRead(a_Path);
      }
      catch (Exception e)
      {
        // If reset function is assigned, reset to initial state, variables might have previous users data
        for (int i = 0; i < a_RegsData.Count; i++)
        {
          // If it's a valid delegate
          if (a_RegsData[i].m_ResetFunction != null)
          {
            a_RegsData[i].m_ResetFunction();
          }
          else
          {
            Debug.LogWarning("[ProfileManager] Reset Callback file (" + Debug_CompressedFilePath +
              ") and manager (" + a_RegsData[i].m_ManagerId + ") is NULL Exception : " + e);
          }
        }
        // Reports false even after the reset, so callers can tell that nothing was read.
        return false;
      }

      if (m_FStream != null)
      {
        using (MemoryStream outMemStream = new MemoryStream())
        {
          try
          {
            // Use cryptography to decrypt the file
            EncryptData.Decrypt(m_FStream, outMemStream);

            // A suplementary level of dictionaries to assure that the data loaded is of the right manager.
            // If the manager has increased his data size or his variables content, we want the same manager to load new variables.
            Dictionary<string, byte[]> dicToLoad = new Dictionary<string, byte[]>();

            using (BinaryReader binReader = new BinaryReader(outMemStream))
            {
              // Set the dictionary with the data in the current file
              OptimizedSerialization.OptzSerializer<Dictionary<string, byte[]>, string, byte[]>.Read(binReader, ref dicToLoad);
            }

            // For all registered load methods
            for (int i = 0; i < a_RegsData.Count; i++)
            {
              // A module that has no entry in the file, for example one that was added after the
              // file was saved, is reset instead of loaded.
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
		                  // Reads the version that the save path wrote first, so that the load
		                  // callback can branch on older layouts.
		                  OptimizedSerialization.OptzSerializer<int>.Read(BinRead, ref version);
		                  // use the data within the file
		                  a_RegsData[i].m_LoadFunction(BinRead, version);
                    }
                  }
                }
                else
                {
                  Debug.LogWarning("[ProfileManager] Load Callback file (" + Debug_CompressedFilePath +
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
                  Debug.LogWarning("[ProfileManager] Reset Callback file (" + Debug_CompressedFilePath +
                    ") and manager (" + a_RegsData[i].m_ManagerId + ") is NULL");
                }
              }
            }
          }
          catch (Exception e)
          {
            // A decrypt or parse error can leave earlier modules loaded and later ones untouched,
            // because modules are processed in registration order.
            Debug.LogError("Some data can't be read in file : " + Debug_CompressedFilePath + "  Exception : " + e);
            return false;
          }
          finally
          {
            // Closes the stream on both the success path and the failure path.
            m_FStream.Close();
          }
        }
      }
      else
      {
        Debug.LogWarning("File " + a_Path + " doesn't exist.");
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
      // Open a file stream
      try
      {
        // Open a file stream
        m_FStream = File.OpenRead(a_Path);
      }
      catch (Exception e)
      {
        Debug.LogWarning("[ProfileManager] File " + a_Path + " doesn't exist. Exception : " + e);
        return false;
      }

      string fileName = Path.GetFileNameWithoutExtension(a_Path);

      if (m_FStream != null)
      {
        using (MemoryStream outMemStream = new MemoryStream())
        {
          try
          {
            // Use cryptography to decrypt the file
            EncryptData.Decrypt(m_FStream, outMemStream);

            // A suplementary level of dictionaries to assure that the data loaded is of the right manager.
            // If the manager has increased his data size or his variables content, we want the same manager to load new variables.
            Dictionary<string, byte[]> dicToLoad = new Dictionary<string, byte[]>();

            using (BinaryReader binReader = new BinaryReader(outMemStream))
            {
              // Set the dictionary with the data in the current file
              OptimizedSerialization.OptzSerializer<Dictionary<string, byte[]>, string, byte[]>.Read(binReader, ref dicToLoad);
            }

            // For all registered load methods
            for (int i = 0; i < a_RegsData.Count; i++)
            {
              // Only the first registration with this id is read; if the file has no entry for it,
              // the dictionary lookup throws and the catch reports false.
              if (a_RegsData[i].m_ManagerId == a_ManagerId)
              {
                // If it's a valid delegate
                if (a_RegsData[i].m_LoadFunction != null)
                {
                  // Set everything in place to read
		              using (MemoryStream StreamData = new MemoryStream(dicToLoad[a_RegsData[i].m_ManagerId]))
                  {
		                using(BinaryReader BinRead = new BinaryReader(StreamData))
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
                  Debug.LogWarning("[ProfileManager] Load Callback for file (" + fileName +
                    ") and manager (" + a_RegsData[i].m_ManagerId + ") is NULL");
                }
                break;
              }
            }
          }
          catch (Exception e)
          {
            Debug.LogError("Some data can't be read in file : " + fileName + " Exception : " + e);
            return false;
          }
          finally
          {
            m_FStream.Close();
          }
        }
      }
      else
      {
        Debug.LogWarning("File " + a_Path + " doesn't exist.");
        return false;
      }

      return true;
    }


    /// <summary>
    /// Check and make file saving
    /// </summary>
    protected void SaveFileCheck(string a_Path, Dictionary<string, byte[]> a_DicToSave)
    {
      // The backup name sits next to the save: for "dir/Save.svg" it becomes
      // "dir/SaveCopySave.svg" with the default extension.
      string fileCopyName = Path.GetDirectoryName(a_Path) + "/" +
          Path.GetFileNameWithoutExtension(a_Path) +
          ProfileManager.m_ExtensionCopySave +
          ProfileManager.Instance.m_ExtensionFile;

      // If a file with the same file name exist
      if (File.Exists(fileCopyName))
      {
        // The backup is refreshed only when one already exists, and it is refreshed before the
        // overwrite so that it holds the last contents that were written.
        File.Delete(fileCopyName);
        File.Copy(a_Path, fileCopyName, false);
      }

      WriteFile(a_Path, a_DicToSave);
    }


    /// <summary>
    /// Write a file
    /// </summary>
    protected void WriteFile(string a_Path, Dictionary<string, byte[]> a_DicToSave)
    {
      // The data is serialized into memory first and then encrypted into the file, so the file is
      // truncated by Create before any encrypted byte is written.
      using (MemoryStream outMemStream = new MemoryStream())
      {
        // Open a file stream
        using (m_FStream = File.Create(a_Path))
        {
          try
          {
            using (BinaryWriter writer = new BinaryWriter(outMemStream))
            {
              // The writer is not flushed before the seek, so this relies on BinaryWriter writing
              // straight into the MemoryStream.
              OptimizedSerialization.OptzSerializer<Dictionary<string, byte[]>, string, byte[]>.Write(writer, a_DicToSave);
              // Go back to the beginning of the stream
              outMemStream.Seek(0, SeekOrigin.Begin);
              // Use cryptography to protect the file
              EncryptData.Encrypt(outMemStream, m_FStream);
            }
          }
          catch (Exception e)
          {
            Debug.Log(e.Message);
            // After logging, the exception is rethrown, so save callers see the failure instead of
            // a true result.
            throw;
          }
        }
      }
    }
  }
}
