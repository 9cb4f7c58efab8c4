// OptimizedSerialization: a small working replacement of outside code (a binary serializer library),
// written from its callers in this project only.
using System.Collections.Generic;
using System.IO;

namespace OptimizedSerialization
{
	/// <summary>
	/// Holds the out form of Read for OptzSerializer&lt;T&gt;: one class cannot overload on ref and
	/// out alone, and the call binds to whichever form fits its argument.
	/// </summary>
	public abstract class OptzSerializerOut<T>
	{
		public static void Read(BinaryReader a_Reader, out T a_Value)
		{
			a_Value = OptzValue.Read<T>(a_Reader);
		}
	}

	/// <summary>
	/// int, bool and string values (a string may be null).
	/// </summary>
	public abstract class OptzSerializer<T> : OptzSerializerOut<T>
	{
		public static void Read(BinaryReader a_Reader, ref T a_Value)
		{
			a_Value = OptzValue.Read<T>(a_Reader);
		}

		public static void Write(BinaryWriter a_Writer, T a_Value)
		{
			OptzValue.Write(a_Writer, a_Value);
		}
	}

	/// <summary>
	/// A list (or null) of plain values.
	/// </summary>
	public abstract class OptzSerializer<TList, E> where TList : List<E>, new()
	{
		public static void Read(BinaryReader a_Reader, ref TList a_Value)
		{
			a_Value = OptzValue.ReadList<TList, E>(a_Reader, OptzValue.Read<E>);
		}

		public static void Write(BinaryWriter a_Writer, TList a_Value)
		{
			OptzValue.WriteList<E>(a_Writer, a_Value, OptzValue.Write<E>);
		}
	}

	/// <summary>
	/// A dictionary (or null) of plain keys and values.
	/// </summary>
	public abstract class OptzSerializer<TDict, K, V> where TDict : Dictionary<K, V>, new()
	{
		public static void Read(BinaryReader a_Reader, ref TDict a_Value)
		{
			a_Value = OptzValue.ReadDictionary<TDict, K, V>(a_Reader, OptzValue.Read<K>, OptzValue.Read<V>);
		}

		public static void Write(BinaryWriter a_Writer, TDict a_Value)
		{
			OptzValue.WriteDictionary<K, V>(a_Writer, a_Value, OptzValue.Write<K>, OptzValue.Write<V>);
		}
	}
}
