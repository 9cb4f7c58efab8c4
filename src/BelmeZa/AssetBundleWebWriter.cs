/*
 * Writer whose methods do nothing, so writes, moves and deletes leave the disk unchanged.
 */
using UnityEngine;

namespace BelmeZa
{
    class AssetBundleWebWriter : IAssetBundleWriter
    {
		#region IAssetBundleWriter Members
		public void WriteOnDisk(string filePath, byte[] bytes)
		{
			//Do Nothing
		}

		public void Move(string aFilePath, string aDestinationPath)
		{
			//Do Nothing
		}

		public void Delete(string aFilePath)
		{
			//Do Nothing
		}
		#endregion
	}
}
