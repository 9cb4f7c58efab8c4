// Stand-in for the Unity engine: GameObject, the holder of components, with activation and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		internal bool m_DontDestroyOnLoad;
		internal bool m_BeingDestroyed;
		readonly Transform m_Transform;

		/// <summary>
		/// Any string is accepted here, whereas Unity rejects a tag that is not defined in the
		/// project.
		/// </summary>
		public string tag = "Untagged";

		public GameObject(string a_Name) : this(a_Name, false)
		{
		}

		internal GameObject(string a_Name, bool a_IsAsset)
		{
			name = a_Name;
			m_IsAsset = a_IsAsset;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (!m_IsAsset)
				Engine.s_SceneObjects.Add(this);
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf || m_IsAsset || m_BeingDestroyed)
					return false;
				Transform lParent = m_Transform.parent;
				return lParent == null || lParent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool a_Value)
		{
			if (m_ActiveSelf == a_Value)
				return;
			// Activation wakes the hierarchy and deactivation stops its coroutines, but OnEnable
			// and OnDisable are never called, unlike Unity.
			m_ActiveSelf = a_Value;
			if (a_Value)
				Engine.AwakeHierarchy(this);
			else
				Engine.StopHierarchyCoroutines(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type a_Type)
		{
			foreach (RequireComponent lRequire in a_Type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(lRequire.m_Type0) == null)
					AddComponent(lRequire.m_Type0);
			}
			Component lComponent = (Component)Activator.CreateInstance(a_Type, true);
			lComponent.m_GameObject = this;
			m_Components.Add(lComponent);
			if (activeInHierarchy)
				Engine.AwakeComponent(lComponent);
			return lComponent;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type a_Type)
		{
			foreach (Component lComponent in m_Components)
			{
				if (!lComponent.m_Destroyed && a_Type.IsInstanceOfType(lComponent))
					return lComponent;
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> lResult = new List<T>();
			foreach (Component lComponent in m_Components)
			{
				if (!lComponent.m_Destroyed && lComponent is T)
					lResult.Add((T)(object)lComponent);
			}
			return lResult.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform lCurrent = m_Transform; lCurrent != null; lCurrent = lCurrent.parent)
			{
				if (lCurrent.gameObject.activeInHierarchy || lCurrent.gameObject.m_IsAsset)
				{
					Component lFound = lCurrent.gameObject.GetComponent(typeof(T));
					if (lFound != null)
						return (T)(object)lFound;
				}
			}
			return default(T);
		}

		public void SendMessage(string a_MethodName)
		{
			SendMessage(a_MethodName, null);
		}

		/// Calls the method on every script of the object; an error when none has it.
		public void SendMessage(string a_MethodName, object a_Value)
		{
			bool lReceived = false;
			foreach (Component lComponent in m_Components.ToArray())
			{
				if (lComponent is MonoBehaviour && !lComponent.m_Destroyed)
					lReceived |= Engine.CallMessage(lComponent, a_MethodName, a_Value);
			}
			if (!lReceived)
				Debug.LogError("SendMessage " + a_MethodName + " has no receiver!");
		}

		/// <summary>
		/// An undefined tag just gives an empty array here, whereas Unity throws for it.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string a_Tag)
		{
			List<GameObject> lResult = new List<GameObject>();
			foreach (GameObject lObject in Engine.s_SceneObjects)
			{
				if (!lObject.m_Destroyed && lObject.activeInHierarchy && lObject.tag == a_Tag)
					lResult.Add(lObject);
			}
			return lResult.ToArray();
		}

		/// Active scene objects only; a name with slashes is a path from a root object.
		public static GameObject Find(string a_Name)
		{
			string[] lParts = a_Name.Trim('/').Split('/');
			foreach (GameObject lObject in Engine.s_SceneObjects.ToArray())
			{
				if (lObject.m_Destroyed || !lObject.activeInHierarchy || lObject.name != lParts[0])
					continue;
				if (lParts.Length > 1 && lObject.transform.parent != null)
					continue;
				Transform lFound = lObject.transform;
				for (int i = 1; i < lParts.Length && lFound != null; ++i)
					lFound = lFound.Find(lParts[i]);
				if (lFound != null && lFound.gameObject.activeInHierarchy)
					return lFound.gameObject;
			}
			return null;
		}
	}
}
