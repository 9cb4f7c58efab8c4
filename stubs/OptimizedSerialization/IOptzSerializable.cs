// OptimizedSerialization: a small working replacement of outside code (a binary serializer library),
// written from its callers in this project only.
using System.IO;

namespace OptimizedSerialization
{
	/// <summary>
	/// A class that writes and reads its own fields. ReadBinary returns the object it filled
	/// (itself), WriteBinary writes the same fields in the same order.
	/// </summary>
	public interface IOptzSerializable
	{
		IOptzSerializable ReadBinary(BinaryReader a_Reader);

		void WriteBinary(BinaryWriter a_Writer);
	}
}
