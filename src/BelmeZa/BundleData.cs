/*
 * Pairs an RData value with an optional streamed-scene file name, and reads or writes both in
 * binary through the optimized serializer.
 */
using System;
using System.IO;


namespace BelmeZa
{
    [Serializable]
    public class BundleData : OptimizedSerialization.IOptzSerializable {
        public RData m_RData;
        /// <summary>
        /// Stays an empty string when the bundle has no scene, which happens with the parameterless
        /// and one-argument constructors.
        /// </summary>
        public string m_StreamedSceneFile = string.Empty;



        public BundleData() { }
        public BundleData(RData a_RData) {
            m_RData = a_RData;
        }
        public BundleData(RData a_RData, string a_StreamedSceneFile) {
            m_RData = a_RData;
            m_StreamedSceneFile = a_StreamedSceneFile;
        }

		#region IOptzSerializable Members

		/// <summary>
		/// m_RData is read first and then the scene name, the same order WriteBinary uses. Reading
		/// through an out parameter replaces m_RData rather than filling the existing object.
		/// </summary>
		OptimizedSerialization.IOptzSerializable OptimizedSerialization.IOptzSerializable.ReadBinary(BinaryReader aInput)
		{
			OptimizedSerialization.OptzSerializerClass<RData>.Read(aInput, out m_RData);
			OptimizedSerialization.OptzSerializer<string>.Read(aInput, ref m_StreamedSceneFile);
			return this;
		}

		void OptimizedSerialization.IOptzSerializable.WriteBinary(BinaryWriter aOutput)
		{
			OptimizedSerialization.OptzSerializerClass<RData>.Write(aOutput, m_RData);
			OptimizedSerialization.OptzSerializer<string>.Write(aOutput, m_StreamedSceneFile);
		}

		#endregion
	}
}
