/*
 * Computes MD5 digests as lowercase hex text from a byte buffer, a file path, or a path resolved
 * against the folder above Application.dataPath. Each call creates and disposes its own hasher and
 * stream, sharing no state.
 */
using System.Security.Cryptography;
using System.IO;
using UnityEngine;
using System;

namespace ObreVik
{
    public class FilesUtils
    {

        public static string GetFileMD5(byte[] buffer)
        {
            string md5 = string.Empty;
            using (MD5 md = MD5.Create())
            {
                // Stripping BitConverter's dashes and lowercasing turns the 16-byte digest into 32
                // hex characters.
                md5 = BitConverter.ToString(md.ComputeHash(buffer)).Replace("-", "").ToLower();
            }

            return md5;
        }
        public static string GetFileMD5Editor(string filePath)
        {
            string md5 = string.Empty;

            using (MD5 md = MD5.Create())
            using (var fstreamRead = File.OpenRead(filePath))
            {
                md5 = BitConverter.ToString(md.ComputeHash(fstreamRead)).Replace("-", "").ToLower();
            }

            return md5;
        }


        public static string GetUnityFileMD5(string unityPath)
        {
            string md5 = string.Empty;

            using (MD5 md = MD5.Create())
            using (var fstreamRead = File.OpenRead(Application.dataPath + "/../" + unityPath))
            {
                md5 = BitConverter.ToString(md.ComputeHash(fstreamRead)).Replace("-", "").ToLower();
            }

            using (MD5 md = MD5.Create())
            using (var fstreamRead = File.OpenRead(Application.dataPath + "/../" + unityPath + ".meta"))
            {
                // The asset hash, a dash, then the .meta file's hash: 32 + 1 + 32 = 65 characters.
                md5 = md5 + "-" + BitConverter.ToString(md.ComputeHash(fstreamRead)).Replace("-", "").ToLower();
            }

            return md5;
        }

    }
}
