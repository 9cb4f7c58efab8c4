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
			a_Value = OptzValue.ReadList<TList, E>(a_Reader, OptzValue.ReadClass<E>);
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
			a_Value = OptzValue.ReadList<TList, E>(a_Reader, OptzValue.ReadClass<E>);
		}

		public static void Write(BinaryWriter a_Writer, TList a_Value)
		{
			OptzValue.WriteList<E>(a_Writer, a_Value, OptzValue.WriteClass<E>);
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
			a_Value = OptzValue.ReadDictionary<TDict, K, V>(a_Reader, OptzValue.Read<K>, OptzValue.ReadClass<V>);
		}

		public static void Write(BinaryWriter a_Writer, TDict a_Value)
		{
			OptzValue.WriteDictionary<K, V>(a_Writer, a_Value, OptzValue.Write<K>, OptzValue.WriteClass<V>);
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
			a_Value = OptzValue.ReadDictionary<TDict, K, V>(a_Reader, OptzValue.ReadClass<K>, OptzValue.Read<V>);
		}

		public static void Write(BinaryWriter a_Writer, TDict a_Value)
		{
			OptzValue.WriteDictionary<K, V>(a_Writer, a_Value, OptzValue.WriteClass<K>, OptzValue.Write<V>);
		}
	}
}
