/*
 * Declares the file operations an asset bundle writer must provide: writing bytes to a path,
 * moving a file, and deleting one.
 */
namespace BelmeZa
{
	internal interface IAssetBundleWriter
	{
		//--------------------------------------------------------------------------
		//	METHODS
		//--------------------------------------------------------------------------
		void WriteOnDisk(string filePath, byte[] bytes);
		void Move(string aFilePath, string aDestinationPath);
		void Delete(string aFilePath);
	}
}
