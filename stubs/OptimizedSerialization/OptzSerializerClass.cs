// OptimizedSerialization: a small working replacement of outside code (a binary serializer library),
// written from its callers in this project only.
using System.Collections.Generic;
using System.IO;

namespace OptimizedSerialization
{
	/// <summary>
	/// One IOptzSerializable object (or null): a presence flag, then its own fields.
	/// </summary>
	public abstract class OptzSerializerClass<T> where T : IOptzSerializable, new()
	{
		public static void Read(BinaryReader a_Reader, out T a_Value)
		{
			a_Value = OptzValue.ReadClass<T>(a_Reader);
		}

		public static void Write(BinaryWriter a_Writer, T a_Value)
		{
			OptzValue.WriteClass(a_Writer, a_Value);
		}
	}

	/// <summary>
	/// Holds the out form of Read for OptzSerializerClass&lt;TList, E&gt; (see OptzSerializerOut).
	/// </summary>
	public abstract class OptzSerializerClassOut<TList, E>
		where TList : List<E>, new()
		where E : IOptzSerializable, new()
	{
		public static void Read(BinaryReader a_Reader, out TList a_Value)
		{
			TList list = null;
			if (a_Reader.ReadBoolean())
			{
				int count = OptzValue.ReadCount(a_Reader);
				list = new TList();
				for (int i = 0; i < count; i++)
				{
					list.Add(OptzValue.ReadClass<E>(a_Reader));
				}
			}
			a_Value = list;
		}
	}

	/// <summary>
	/// A list (or null) of IOptzSerializable objects (each may be null).
	/// </summary>
	public abstract class OptzSerializerClass<TList, E> : OptzSerializerClassOut<TList, E>
		where TList : List<E>, new()
		where E : IOptzSerializable, new()
	{
		public static void Read(BinaryReader a_Reader, ref TList a_Value)
		{
			TList list;
			OptzSerializerClassOut<TList, E>.Read(a_Reader, out list);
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
					OptzValue.WriteClass(a_Writer, a_Value[i]);
				}
			}
		}
	}

	/// <summary>
	/// A dictionary (or null) whose keys are plain values and whose values are IOptzSerializable
	/// objects (each may be null).
	/// </summary>
	public abstract class OptzSerializerClassValue<TDict, K, V>
		where TDict : Dictionary<K, V>, new()
		where V : IOptzSerializable, new()
	{
		public static void Read(BinaryReader a_Reader, out TDict a_Value)
		{
			TDict dict = null;
			if (a_Reader.ReadBoolean())
			{
				int count = OptzValue.ReadCount(a_Reader);
				dict = new TDict();
				for (int i = 0; i < count; i++)
				{
					K key = OptzValue.Read<K>(a_Reader);
					dict.Add(key, OptzValue.ReadClass<V>(a_Reader));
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
					OptzValue.WriteClass(a_Writer, pair.Value);
				}
			}
		}
	}

	/// <summary>
	/// A dictionary (or null) whose keys are IOptzSerializable objects and whose values are plain
	/// values.
	/// </summary>
	public abstract class OptzSerializerClassKey<TDict, K, V>
		where TDict : Dictionary<K, V>, new()
		where K : IOptzSerializable, new()
	{
		public static void Read(BinaryReader a_Reader, out TDict a_Value)
		{
			TDict dict = null;
			if (a_Reader.ReadBoolean())
			{
				int count = OptzValue.ReadCount(a_Reader);
				dict = new TDict();
				for (int i = 0; i < count; i++)
				{
					K key = OptzValue.ReadClass<K>(a_Reader);
					if (key == null)
					{
						throw new IOException("OptzSerializerClassKey: null key");
					}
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
					OptzValue.WriteClass(a_Writer, pair.Key);
					OptzValue.Write(a_Writer, pair.Value);
				}
			}
		}
	}
}
