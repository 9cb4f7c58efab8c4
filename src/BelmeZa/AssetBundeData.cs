/*
 * Holds the list of bundle entries, a minimum app version, a bundle version and a total byte size,
 * and reads and writes them in binary through the optimized serializer. ComputeSize rebuilds the
 * total from the entries, so it should run before WriteBinary whenever the list has changed.
 */
using System.Collections.Generic;
using System.IO;

namespace BelmeZa
{

    public class AssetBundeData :  OptimizedSerialization.IOptzSerializable {
		#region Members
		public List<BundleInfos> m_AssetBundleInfos = new List<BundleInfos>();
        public int m_MinimumAppVersion = 0;
        public int m_TotalSize = 0;
        public int m_BundleVersion = 0;
		#endregion
		#region Methods
		public AssetBundeData() { }


        /// <summary>
        /// Adds each entry's bundle size and streamed-scene size. An empty list gives 0, and
        /// entries of (100, 0) and (50, 20) give 170.
        /// </summary>
        public void ComputeSize() {
            m_TotalSize = 0;
            for (int i = 0; i < m_AssetBundleInfos.Count; i++) {
                m_TotalSize += (m_AssetBundleInfos[i].m_Size + m_AssetBundleInfos[i].m_StreamedSceneSize);
            }
        }

		#region IOptzSerializable Members
		/// <summary>
		/// The fields are read in the same order WriteBinary writes them, so the two methods must
		/// change together.
		/// </summary>
		OptimizedSerialization.IOptzSerializable OptimizedSerialization.IOptzSerializable.ReadBinary(BinaryReader aInput) {
			OptimizedSerialization.OptzSerializer<int>.Read(aInput, ref m_TotalSize);
			OptimizedSerialization.OptzSerializerClass<List<BundleInfos>, BundleInfos>.Read(aInput, ref m_AssetBundleInfos);
			OptimizedSerialization.OptzSerializer<int>.Read(aInput, ref m_MinimumAppVersion);
			OptimizedSerialization.OptzSerializer<int>.Read(aInput, ref m_BundleVersion);
			return this;
		}

		void OptimizedSerialization.IOptzSerializable.WriteBinary(BinaryWriter aOutput) {
			OptimizedSerialization.OptzSerializer<int>.Write(aOutput, m_TotalSize);
			OptimizedSerialization.OptzSerializerClass<List<BundleInfos>, BundleInfos>.Write(aOutput, m_AssetBundleInfos);
			OptimizedSerialization.OptzSerializer<int>.Write(aOutput, m_MinimumAppVersion);
			OptimizedSerialization.OptzSerializer<int>.Write(aOutput, m_BundleVersion);
		}
		#endregion
		#endregion
	}
}
