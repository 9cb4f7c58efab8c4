// OptimizedSerialization: a small working replacement of outside code (a binary serializer library),
// written from its callers in this project only.
using System;
using System.Collections.Generic;
using System.IO;

namespace OptimizedSerialization
{
	/// <summary>
	/// The value formats: int (4 bytes), bool (1 byte), string and byte[] (a presence flag, then the
	/// string, or the length and the bytes), an IOptzSerializable class (a presence flag, then its
	/// own fields).
	/// </summary>
	internal static class OptzValue
	{
		public static void Write<T>(BinaryWriter a_Writer, T a_Value)
		{
			object value = a_Value;
			if (typeof(T) == typeof(int))
			{
				a_Writer.Write((int)value);
			}
			else if (typeof(T) == typeof(bool))
			{
				a_Writer.Write((bool)value);
			}
			else if (typeof(T) == typeof(string))
			{
				a_Writer.Write(value != null);
				if (value != null)
				{
					a_Writer.Write((string)value);
				}
			}
			else if (typeof(T) == typeof(byte[]))
			{
				byte[] bytes = (byte[])value;
				a_Writer.Write(bytes != null);
				if (bytes != null)
				{
					a_Writer.Write(bytes.Length);
					a_Writer.Write(bytes);
				}
			}
			else
			{
				throw new NotSupportedException("OptzSerializer: no format for " + typeof(T));
			}
		}

		public static T Read<T>(BinaryReader a_Reader)
		{
			object value = null;
			if (typeof(T) == typeof(int))
			{
				value = a_Reader.ReadInt32();
			}
			else if (typeof(T) == typeof(bool))
			{
				value = a_Reader.ReadBoolean();
			}
			else if (typeof(T) == typeof(string))
			{
				if (a_Reader.ReadBoolean())
				{
					value = a_Reader.ReadString();
				}
			}
			else if (typeof(T) == typeof(byte[]))
			{
				if (a_Reader.ReadBoolean())
				{
					int length = ReadCount(a_Reader);
					byte[] bytes = a_Reader.ReadBytes(length);
					if (bytes.Length != length)
					{
						throw new EndOfStreamException();
					}
					value = bytes;
				}
			}
			else
			{
				throw new NotSupportedException("OptzSerializer: no format for " + typeof(T));
			}
			return (T)value;
		}

		public static void WriteClass<T>(BinaryWriter a_Writer, T a_Value) where T : IOptzSerializable
		{
			a_Writer.Write(a_Value != null);
			if (a_Value != null)
			{
				a_Value.WriteBinary(a_Writer);
			}
		}

		public static T ReadClass<T>(BinaryReader a_Reader) where T : IOptzSerializable, new()
		{
			if (!a_Reader.ReadBoolean())
			{
				return default(T);
			}
			T value = new T();
			return (T)value.ReadBinary(a_Reader);
		}

		/// <summary>
		/// A list (or null): a presence flag, the count, the items.
		/// </summary>
		public static TList ReadList<TList, E>(BinaryReader a_Reader, Func<BinaryReader, E> a_ReadItem) where TList : List<E>, new()
		{
			if (!a_Reader.ReadBoolean())
			{
				return null;
			}
			int count = ReadCount(a_Reader);
			TList list = new TList();
			for (int i = 0; i < count; i++)
			{
				list.Add(a_ReadItem(a_Reader));
			}
			return list;
		}

		public static void WriteList<E>(BinaryWriter a_Writer, List<E> a_Value, Action<BinaryWriter, E> a_WriteItem)
		{
			a_Writer.Write(a_Value != null);
			if (a_Value != null)
			{
				a_Writer.Write(a_Value.Count);
				foreach (E item in a_Value)
				{
					a_WriteItem(a_Writer, item);
				}
			}
		}

		/// <summary>
		/// A dictionary (or null): a presence flag, the count, key and value pairs in the
		/// dictionary's order.
		/// </summary>
		public static TDict ReadDictionary<TDict, K, V>(BinaryReader a_Reader, Func<BinaryReader, K> a_ReadKey, Func<BinaryReader, V> a_ReadValue) where TDict : Dictionary<K, V>, new()
		{
			if (!a_Reader.ReadBoolean())
			{
				return null;
			}
			int count = ReadCount(a_Reader);
			TDict dict = new TDict();
			for (int i = 0; i < count; i++)
			{
				K key = a_ReadKey(a_Reader);
				if (key == null)
				{
					throw new IOException("OptzSerializer: null key");
				}
				dict.Add(key, a_ReadValue(a_Reader));
			}
			return dict;
		}

		public static void WriteDictionary<K, V>(BinaryWriter a_Writer, Dictionary<K, V> a_Value, Action<BinaryWriter, K> a_WriteKey, Action<BinaryWriter, V> a_WriteValue)
		{
			a_Writer.Write(a_Value != null);
			if (a_Value != null)
			{
				a_Writer.Write(a_Value.Count);
				foreach (KeyValuePair<K, V> pair in a_Value)
				{
					a_WriteKey(a_Writer, pair.Key);
					a_WriteValue(a_Writer, pair.Value);
				}
			}
		}

		/// <summary>
		/// A list or dictionary count, or a byte[] length. Every item takes at least one byte, so a
		/// negative count, or one above the bytes left, means broken data: it throws an IOException
		/// (what the callers catch) before anything is allocated.
		/// </summary>
		public static int ReadCount(BinaryReader a_Reader)
		{
			int count = a_Reader.ReadInt32();
			if (count < 0)
			{
				throw new IOException("OptzSerializer: negative count " + count);
			}
			Stream stream = a_Reader.BaseStream;
			if (stream.CanSeek && count > stream.Length - stream.Position)
			{
				throw new EndOfStreamException("OptzSerializer: count " + count + " goes past the end of the data");
			}
			return count;
		}
	}
}
