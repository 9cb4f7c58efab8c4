// Stand-in for the Unity engine (a host that is not rebuilt here): the base of every engine object.
// No rendering: it keeps names, ids, destruction and the engine's fake null, as the project's code relies on.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSave = 4,
		NotEditable = 8,
		/// <summary>
		/// In this stub DontSave is 4 and HideAndDontSave is 13 (HideInHierarchy, DontSave and
		/// NotEditable); Unity's values are larger, because its DontSave combines further flags.
		/// </summary>
		HideAndDontSave = 13
	}

	public class Object
	{
		static int s_NextInstanceID = 0;
		readonly int m_InstanceID = ++s_NextInstanceID;
		internal bool m_Destroyed;
		string m_Name = string.Empty;

		public HideFlags hideFlags { get; set; }

		public virtual string name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public int GetInstanceID()
		{
			return m_InstanceID;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object a_Other)
		{
			Object lOther = a_Other as Object;
			if (lOther == null && a_Other != null && !(a_Other is Object))
				return false;
			return this == lOther;
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		static bool IsNull(Object a_Object)
		{
			return (object)a_Object == null || a_Object.m_Destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool lANull = IsNull(a);
			bool lBNull = IsNull(b);
			if (lANull || lBNull)
				return lANull && lBNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object a_Object)
		{
			return !IsNull(a_Object);
		}

		public static Object Instantiate(Object a_Original)
		{
			return Serializer.Instantiate(a_Original);
		}

		public static Object Instantiate(Object a_Original, Vector3 a_Position, Quaternion a_Rotation)
		{
			Object lClone = Serializer.Instantiate(a_Original);
			Transform lTransform = lClone is GameObject ? ((GameObject)lClone).transform : lClone is Component ? ((Component)lClone).transform : null;
			if (lTransform != null)
			{
				lTransform.position = a_Position;
				lTransform.rotation = a_Rotation;
			}
			return lClone;
		}

		public static void Destroy(Object a_Object)
		{
			Engine.Destroy(a_Object, false);
		}

		/// <summary>
		/// The delay is ignored and the object is destroyed as by Destroy(a_Object); Unity waits
		/// a_Delay seconds first.
		/// </summary>
		public static void Destroy(Object a_Object, float a_Delay)
		{
			Engine.Destroy(a_Object, false);
		}

		public static void DestroyImmediate(Object a_Object)
		{
			Engine.Destroy(a_Object, true);
		}

		public static void DontDestroyOnLoad(Object a_Target)
		{
			GameObject lObject = a_Target is Component ? ((Component)a_Target).gameObject : a_Target as GameObject;
			if (lObject != null)
				lObject.transform.root.gameObject.m_DontDestroyOnLoad = true;
		}

		public static Object FindObjectOfType(Type a_Type)
		{
			foreach (Object lObject in Engine.LiveObjects(a_Type, false))
				return lObject;
			return null;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string a_MenuName)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type m_Type0;

		public RequireComponent(Type a_Type)
		{
			m_Type0 = a_Type;
		}
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ContextMenu : Attribute
	{
		public ContextMenu(string a_ItemName)
		{
		}
	}
}
