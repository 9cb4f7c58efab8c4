/*
 * Describes one bundle entry: its path, version, byte size and MD5 string and, when it is linked
 * to a streamed scene, that scene's size and MD5. Each entry is read and written field by field,
 * in one fixed order, through the optimized serializer. AssetBundeData.ComputeSize adds m_Size and
 * m_StreamedSceneSize into its total.
 */
using System.IO;

namespace BelmeZa
{

    public class BundleInfos : OptimizedSerialization.IOptzSerializable {
        public string m_Path;
        public int m_Version;
        public int m_Size;
        public string m_MD5;

        /// <summary>
        /// The parameterless constructor leaves m_StreamedSceneSize at 0 and m_SceneMD5 null. An
        /// unlinked entry therefore adds nothing extra to the total size.
        /// </summary>
        public bool m_LinkedToStreamedScene = false;
        public int m_StreamedSceneSize;
        public string m_SceneMD5;

        public BundleInfos() 
        { }

        public BundleInfos(string a_Path, int a_Version, int a_Size, string a_MD5, bool a_LinkedToStreamedScene, int a_StreamedSceneSize, string a_SceneMD5) { 
            m_Path = a_Path;
            m_Version = a_Version;
            m_Size = a_Size;
            m_MD5 = a_MD5;
            m_LinkedToStreamedScene = a_LinkedToStreamedScene;
            m_StreamedSceneSize = a_StreamedSceneSize;
            m_SceneMD5 = a_SceneMD5;
        }

        #region IOptzSerializable Members

        /// <summary>
        /// Reads all seven fields in exactly the order WriteBinary writes them. Adding or
        /// reordering a field means changing both methods together, or stored data is read into the
        /// wrong fields.
        /// </summary>
        OptimizedSerialization.IOptzSerializable OptimizedSerialization.IOptzSerializable.ReadBinary(BinaryReader aInput)
        {
            OptimizedSerialization.OptzSerializer<string>.Read(aInput, ref m_Path);
            OptimizedSerialization.OptzSerializer<int>.Read(aInput, ref m_Version);
            OptimizedSerialization.OptzSerializer<int>.Read(aInput, ref m_Size);
            OptimizedSerialization.OptzSerializer<string>.Read(aInput, ref m_MD5);
            OptimizedSerialization.OptzSerializer<bool>.Read(aInput, ref m_LinkedToStreamedScene);
            OptimizedSerialization.OptzSerializer<int>.Read(aInput, ref m_StreamedSceneSize);
            OptimizedSerialization.OptzSerializer<string>.Read(aInput, ref m_SceneMD5);
            return this;
        }

        /// <summary>
        /// The scene size and scene MD5 are written whatever the value of m_LinkedToStreamedScene,
        /// so every record has the same layout.
        /// </summary>
        void OptimizedSerialization.IOptzSerializable.WriteBinary(BinaryWriter aOutput)
        {
            OptimizedSerialization.OptzSerializer<string>.Write(aOutput, m_Path);
            OptimizedSerialization.OptzSerializer<int>.Write(aOutput, m_Version);
            OptimizedSerialization.OptzSerializer<int>.Write(aOutput, m_Size);
            OptimizedSerialization.OptzSerializer<string>.Write(aOutput, m_MD5);
            OptimizedSerialization.OptzSerializer<bool>.Write(aOutput, m_LinkedToStreamedScene);
            OptimizedSerialization.OptzSerializer<int>.Write(aOutput, m_StreamedSceneSize);
            OptimizedSerialization.OptzSerializer<string>.Write(aOutput, m_SceneMD5);
        }

        #endregion
    }
    
}
