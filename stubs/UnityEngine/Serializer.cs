// Stand-in for the Unity engine: the serialized state of objects. Instantiate copies it like the engine
// (public and [SerializeField] fields; lists, arrays and [Serializable] values deep-copied; references into
// the copied tree pointing at the copies), and .json assets of the Resources folder fill it by field name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace UnityEngine
{
	internal static class Serializer
	{
		/// <summary>
		/// Nesting stops at seven levels in this stub, while Unity's serializer allows ten.
		/// </summary>
		const int MAX_DEPTH = 7;
		const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object a_Original)
		{
			if (a_Original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject lSource = a_Original is Component ? ((Component)a_Original).gameObject : a_Original as GameObject;
			Dictionary<object, object> lMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (lSource == null)
			{
				Object lCopy = (Object)Create(a_Original.GetType());
				CopyFields(a_Original, lCopy, lMap, 0);
				lCopy.name = a_Original.name + "(Clone)";
				return lCopy;
			}
			GameObject lClone = CloneTree(lSource, null, lMap);
			lClone.name = lSource.name + "(Clone)";
			foreach (KeyValuePair<object, object> lPair in new List<KeyValuePair<object, object>>(lMap))
			{
				if (lPair.Key is Component && !(lPair.Key is Transform))
					CopyFields(lPair.Key, lPair.Value, lMap, 0);
			}
			Register(lClone);
			Engine.AwakeHierarchy(lClone);
			return (Object)lMap[a_Original];
		}

		static GameObject CloneTree(GameObject a_Source, Transform a_Parent, Dictionary<object, object> a_Map)
		{
			GameObject lClone = new GameObject(a_Source.name, true);
			lClone.tag = a_Source.tag;
			lClone.m_ActiveSelf = a_Source.m_ActiveSelf;
			lClone.hideFlags = a_Source.hideFlags;
			a_Map[a_Source] = lClone;
			Transform lTransform = lClone.transform;
			a_Map[a_Source.transform] = lTransform;
			lTransform.localPosition = a_Source.transform.localPosition;
			lTransform.localRotation = a_Source.transform.localRotation;
			lTransform.localScale = a_Source.transform.localScale;
			if (a_Parent != null)
			{
				lTransform.m_Parent = a_Parent;
				a_Parent.m_Children.Add(lTransform);
			}
			foreach (Component lComponent in a_Source.m_Components)
			{
				if (lComponent is Transform || lComponent.m_Destroyed)
					continue;
				Component lCopy = (Component)Create(lComponent.GetType());
				lCopy.m_GameObject = lClone;
				lClone.m_Components.Add(lCopy);
				a_Map[lComponent] = lCopy;
			}
			foreach (Transform lChild in a_Source.transform.m_Children)
				CloneTree(lChild.gameObject, lTransform, a_Map);
			return lClone;
		}

		static void Register(GameObject a_Object)
		{
			a_Object.m_IsAsset = false;
			Engine.s_SceneObjects.Add(a_Object);
			foreach (Transform lChild in a_Object.transform.m_Children)
				Register(lChild.gameObject);
		}

		static object Create(Type a_Type)
		{
			if (a_Type.IsArray)
				return Array.CreateInstance(a_Type.GetElementType(), 0);
			if (a_Type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(a_Type, true);
			return RuntimeHelpers.GetUninitializedObject(a_Type);
		}

		/// The fields the engine serializes: public or [SerializeField], not static, readonly or [NonSerialized].
		static IEnumerable<FieldInfo> SerializedFields(Type a_Type)
		{
			for (Type lType = a_Type; lType != null && lType != typeof(Object); lType = lType.BaseType)
			{
				foreach (FieldInfo lField in lType.GetFields(FIELDS))
				{
					if (lField.IsInitOnly || lField.IsNotSerialized || typeof(Delegate).IsAssignableFrom(lField.FieldType))
						continue;
					if ((lField.IsPublic || lField.IsDefined(typeof(SerializeField), false)) && IsSerializable(lField.FieldType))
						yield return lField;
				}
			}
		}

		static bool IsList(Type a_Type)
		{
			return a_Type.IsGenericType && a_Type.GetGenericTypeDefinition() == typeof(List<>);
		}

		static bool IsSerializableClass(Type a_Type)
		{
			return a_Type.IsClass && !typeof(Object).IsAssignableFrom(a_Type) && a_Type != typeof(string) && a_Type.IsSerializable && !a_Type.IsAbstract && !typeof(IEnumerable).IsAssignableFrom(a_Type);
		}

		static bool IsSerializable(Type a_Type)
		{
			if (a_Type.IsPrimitive || a_Type.IsEnum || a_Type == typeof(string) || typeof(Object).IsAssignableFrom(a_Type))
				return true;
			if (a_Type.IsArray)
				return a_Type.GetArrayRank() == 1 && IsSerializable(a_Type.GetElementType());
			if (IsList(a_Type))
				return IsSerializable(a_Type.GetGenericArguments()[0]);
			if (a_Type.IsValueType)
				return a_Type.Namespace == "UnityEngine" || a_Type.IsSerializable;
			return IsSerializableClass(a_Type);
		}

		static bool IsContainer(Type a_Type)
		{
			return a_Type.IsArray || IsList(a_Type) || IsSerializableClass(a_Type);
		}

		static void CopyFields(object a_Source, object a_Target, Dictionary<object, object> a_Map, int a_Depth)
		{
			foreach (FieldInfo lField in SerializedFields(a_Source.GetType()))
				lField.SetValue(a_Target, CopyValue(lField.GetValue(a_Source), lField.FieldType, a_Map, a_Depth));
		}

		static object CopyValue(object a_Value, Type a_Type, Dictionary<object, object> a_Map, int a_Depth)
		{
			if (a_Value == null || (a_Value is Object && ((Object)a_Value).m_Destroyed))
				return a_Value == null && IsContainer(a_Type) && a_Depth < MAX_DEPTH ? Fill(Create(a_Type), a_Depth + 1) : null;
			if (a_Value is Object)
			{
				object lMapped;
				return a_Map.TryGetValue(a_Value, out lMapped) ? lMapped : a_Value;
			}
			if (a_Depth >= MAX_DEPTH)
				return null;
			if (a_Type.IsArray)
			{
				Array lSource = (Array)a_Value;
				Array lCopy = Array.CreateInstance(a_Type.GetElementType(), lSource.Length);
				for (int i = 0; i < lSource.Length; ++i)
					lCopy.SetValue(CopyValue(lSource.GetValue(i), a_Type.GetElementType(), a_Map, a_Depth + 1), i);
				return lCopy;
			}
			if (IsList(a_Type))
			{
				IList lCopy = (IList)Create(a_Type);
				foreach (object lItem in (IList)a_Value)
					lCopy.Add(CopyValue(lItem, a_Type.GetGenericArguments()[0], a_Map, a_Depth + 1));
				return lCopy;
			}
			// The copy is made from the value's own runtime type, so a derived instance stays
			// derived; Unity serializes by the field's declared type and would keep only that
			// type's fields.
			if (IsSerializableClass(a_Value.GetType()))
			{
				object lCopy = Create(a_Value.GetType());
				CopyFields(a_Value, lCopy, a_Map, a_Depth + 1);
				return lCopy;
			}
			return a_Value;
		}

		/// Serialized fields of list, array or [Serializable] class type left null are created empty.
		static object Fill(object a_Value, int a_Depth)
		{
			if (a_Value == null || !IsSerializableClass(a_Value.GetType()))
				return a_Value;
			foreach (FieldInfo lField in SerializedFields(a_Value.GetType()))
			{
				if (lField.GetValue(a_Value) == null && IsContainer(lField.FieldType) && a_Depth < MAX_DEPTH)
					lField.SetValue(a_Value, Fill(Create(lField.FieldType), a_Depth + 1));
			}
			return a_Value;
		}

		/// A ScriptableObject from a .json asset: "m_Script" names its class, the other keys its fields.
		internal static Object FromJson(string a_Json)
		{
			using (JsonDocument lDocument = JsonDocument.Parse(a_Json))
			{
				JsonElement lRoot = lDocument.RootElement;
				JsonElement lScript;
				if (!lRoot.TryGetProperty("m_Script", out lScript))
					return null;
				Type lType = FindType(lScript.GetString());
				if (lType == null || !typeof(ScriptableObject).IsAssignableFrom(lType))
					return null;
				return (Object)ReadObject(lRoot, lType, 0);
			}
		}

		static Type FindType(string a_Name)
		{
			foreach (Assembly lAssembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type lType = lAssembly.GetType(a_Name);
				if (lType != null)
					return lType;
			}
			return null;
		}

		static object ReadObject(JsonElement a_Element, Type a_Type, int a_Depth)
		{
			object lResult = Create(a_Type);
			Dictionary<string, FieldInfo> lFields = new Dictionary<string, FieldInfo>();
			foreach (FieldInfo lField in SerializedFields(a_Type))
			{
				if (!lFields.ContainsKey(lField.Name))
					lFields.Add(lField.Name, lField);
			}
			foreach (JsonProperty lProperty in a_Element.EnumerateObject())
			{
				FieldInfo lField;
				if (lFields.TryGetValue(lProperty.Name, out lField))
					lField.SetValue(lResult, ReadValue(lProperty.Value, lField.FieldType, a_Depth + 1));
			}
			if (!(lResult is Object))
				return Fill(lResult, a_Depth);
			foreach (FieldInfo lField in lFields.Values)
			{
				if (lField.GetValue(lResult) == null && IsContainer(lField.FieldType))
					lField.SetValue(lResult, Fill(Create(lField.FieldType), a_Depth + 1));
			}
			return lResult;
		}

		static object ReadValue(JsonElement a_Element, Type a_Type, int a_Depth)
		{
			// A reference to an engine object in a .json asset always reads as null here, while
			// Unity's assets keep such references.
			if (a_Element.ValueKind == JsonValueKind.Null || typeof(Object).IsAssignableFrom(a_Type))
				return null;
			if (a_Type == typeof(string))
				return a_Element.GetString();
			if (a_Type.IsEnum)
				return a_Element.ValueKind == JsonValueKind.String ? Enum.Parse(a_Type, a_Element.GetString()) : Enum.ToObject(a_Type, a_Element.GetInt64());
			if (a_Type == typeof(bool))
				return a_Element.GetBoolean();
			if (a_Type.IsPrimitive)
				return Convert.ChangeType(a_Element.GetDouble(), a_Type);
			if (a_Type.IsArray || IsList(a_Type))
			{
				Type lItemType = a_Type.IsArray ? a_Type.GetElementType() : a_Type.GetGenericArguments()[0];
				IList lItems = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(lItemType));
				foreach (JsonElement lItem in a_Element.EnumerateArray())
					lItems.Add(ReadValue(lItem, lItemType, a_Depth + 1));
				if (!a_Type.IsArray)
					return lItems;
				Array lArray = Array.CreateInstance(lItemType, lItems.Count);
				lItems.CopyTo(lArray, 0);
				return lArray;
			}
			return ReadObject(a_Element, a_Type, a_Depth);
		}

		/// What the runtime keeps for the object itself: a header and its fields, strings and arrays counted.
		internal static int ShallowSize(object a_Object)
		{
			int lSize = 2 * IntPtr.Size;
			for (Type lType = a_Object.GetType(); lType != null; lType = lType.BaseType)
			{
				foreach (FieldInfo lField in lType.GetFields(FIELDS))
				{
					object lValue = lField.GetValue(a_Object);
					if (lField.FieldType.IsValueType)
						lSize += lField.FieldType.IsPrimitive || lField.FieldType.IsEnum ? System.Runtime.InteropServices.Marshal.SizeOf(lField.FieldType.IsEnum ? Enum.GetUnderlyingType(lField.FieldType) : lField.FieldType) : 4 * sizeof(float);
					else
						lSize += IntPtr.Size + (lValue is string ? 2 * ((string)lValue).Length : lValue is Array && ((Array)lValue).Length > 0 ? ((Array)lValue).Length * IntPtr.Size : 0);
				}
			}
			return lSize;
		}
	}
}
