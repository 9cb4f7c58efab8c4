/*
 * Plain path, name and type triple behind each RData, with the type kept as an assembly-qualified
 * name string so both Unity and the binary serializer can store it. Equality compares all three
 * strings, and the hash is built from their concatenation.
 */
using System;
using System.IO;
using OptimizedSerialization;
using UnityEngine;
namespace BelmeZa
{
	[Serializable]
	public class RDataValue : IOptzSerializable
	{
		public string name;
		public string path;
		public string type;

		/// <summary>
		/// Defaults to empty path and name with type GameObject, as the two-argument constructor
		/// also does for its type.
		/// </summary>
		public RDataValue()
		{
			path = String.Empty;
			name = String.Empty;
			type = typeof(GameObject).AssemblyQualifiedName;
		}
		public RDataValue(string path,string name)
		{
			this.path = path;
			this.name = name;
			type = typeof(GameObject).AssemblyQualifiedName;
		}
		public RDataValue(string path,string name,System.Type type)
		{
			this.path = path;
			this.name = name;
			this.type = type.AssemblyQualifiedName;
		}	
		public RDataValue(string path,string name,string type)
		{
			this.path = path;
			this.name = name;
			this.type = type;
		}	
		
		/// <summary>
		/// Two nulls are equal and one null is unequal; the object casts compare references instead
		/// of re-entering this operator.
		/// </summary>
		public static bool operator == (RDataValue a,RDataValue b)
		{
			if((object)a != null && (object)b != null)
			{
				return a.name == b.name && a.path == b.path && a.type == b.type;
			}		
			else
			{
				return (object)a == (object)b;
			}
		}
		public static bool operator != (RDataValue a,RDataValue b)
		{
			if((object)a != null && (object)b != null)
			{
				return a.name != b.name || a.path != b.path || a.type != b.type;
			}
			else
			{
				return (object)a != (object)b;
			}
		}
		
		public override bool Equals (object obj)
		{
			if(obj is RDataValue)
			{
				return this == (RDataValue)obj;
			}
			return base.Equals (obj);
		}
		
		public override int GetHashCode ()
		{
			// Concatenation lets name "ab" with path "c" and name "a" with path "bc" share a hash;
			// Equals still tells them apart field by field.
			return (name + path + type).GetHashCode();
		}

		
		public override string ToString ()
		{
			return string.Format("[RData: path={0}, name={1}, type={2}]",path,name,type);
		}

		/// <summary>
		/// Field order is path, name, type, matching WriteBinary; changing one without the other
		/// breaks stored data.
		/// </summary>
		public IOptzSerializable ReadBinary(BinaryReader aInput)
		{
			OptimizedSerialization.OptzSerializer<System.String>.Read(aInput, out path);
			OptimizedSerialization.OptzSerializer<System.String>.Read(aInput, out name);
			OptimizedSerialization.OptzSerializer<System.String>.Read(aInput, out type);
			return this;
		}
		
		public void WriteBinary(BinaryWriter aOutput)
		{
			OptimizedSerialization.OptzSerializer<System.String>.Write(aOutput, path);
			OptimizedSerialization.OptzSerializer<System.String>.Write(aOutput, name);
			OptimizedSerialization.OptzSerializer<System.String>.Write(aOutput, type);
		}
	}
}
