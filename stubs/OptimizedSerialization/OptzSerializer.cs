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
	/// A list (or null) of plain values: a presence flag, the count, the elements.
	/// </summary>
	public abstract class OptzSerializer<TList, E> where TList : List<E>, new()
	{
		public static void Read(BinaryReader a_Reader, ref TList a_Value)
		{
			TList list = null;
			if (a_Reader.ReadBoolean())
			{
				int count = OptzValue.ReadCount(a_Reader);
				list = new TList();
				for (int i = 0; i < count; i++)
				{
					list.Add(OptzValue.Read<E>(a_Reader));
				}
			}
			a_Value = list;
		}

		public static void Write(BinaryWriter a_Writer, TList a_Value)
		{
			a_Writer.Write(a_Value != null);
			if (a_Value != null)
			{
				a_Writer.Write(a_Value.Count);
				for (int i = 0; i < a_Value.Count; i++)
				{
					OptzValue.Write(a_Writer, a_Value[i]);
				}
			}
		}
	}

	/// <summary>
	/// A dictionary (or null) of plain keys and values: a presence flag, the count, key and value
	/// pairs in the dictionary's order.
	/// </summary>
	public abstract class OptzSerializer<TDict, K, V> where TDict : Dictionary<K, V>, new()
	{
		public static void Read(BinaryReader a_Reader, ref TDict a_Value)
		{
			TDict dict = null;
			if (a_Reader.ReadBoolean())
			{
				int count = OptzValue.ReadCount(a_Reader);
				dict = new TDict();
				for (int i = 0; i < count; i++)
				{
					K key = OptzValue.Read<K>(a_Reader);
					dict.Add(key, OptzValue.Read<V>(a_Reader));
				}
			}
			a_Value = dict;
		}

		public static void Write(BinaryWriter a_Writer, TDict a_Value)
		{
			a_Writer.Write(a_Value != null);
			if (a_Value != null)
			{
				a_Writer.Write(a_Value.Count);
				foreach (KeyValuePair<K, V> pair in a_Value)
				{
					OptzValue.Write(a_Writer, pair.Key);
					OptzValue.Write(a_Writer, pair.Value);
				}
			}
		}
	}
}
