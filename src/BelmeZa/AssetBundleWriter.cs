using System.IO;
using UnityEngine;

namespace BelmeZa
{

    class AssetBundleWriter : IAssetBundleWriter {
        public void WriteOnDisk(string filePath, byte[] bytes) {

            // Creates the parent folder first so the write below does not fail on a fresh install.
            if (!ObreVik.IO.Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                ObreVik.IO.Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }

            ObreVik.IO.File.CreateAndWriteAllBytes(filePath, bytes);

            // Only iOS gets the no-backup flag here, while Move below sets it on every platform.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                //on iOs we're adding a flag to avoid the OS erased the folder during a backup
                CloudBackupUtil.SetNoBackupFlag(filePath);
            }
        }

        public void Move(string aFilePath, string aDestinationPath)
        {
            if (!ObreVik.IO.Directory.Exists(Path.GetDirectoryName(aDestinationPath)))
            {
                ObreVik.IO.Directory.CreateDirectory(Path.GetDirectoryName(aDestinationPath));
            }

            // Removes any existing file at the destination before moving, so an older copy of the
            // package is replaced.
            if (ObreVik.IO.File.Exists(aDestinationPath))
            {
                ObreVik.IO.File.Delete(aDestinationPath);
            }

            ObreVik.IO.File.Move(aFilePath, aDestinationPath);

            //adding a flag to avoid the OS erased the folder during a backup
            CloudBackupUtil.SetNoBackupFlag(aDestinationPath);
        }

        public void Delete(string aFilePath){
            if (ObreVik.IO.File.Exists(aFilePath)){
                ObreVik.IO.File.Delete(aFilePath);
            }
        } 
    }
}
