// Stand-in for the Unity engine: the host's side. It keeps the scene, calls the script messages by name
// (Awake, Start, Update, OnGUI, OnDestroy) and runs frames on demand. Engine.Frame, Frames, RunUntil and Reset
// are the player's part that a built game's scene files would play.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> s_SceneObjects = new List<GameObject>();
		static readonly List<Object> s_PendingDestroy = new List<Object>();
		static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
		internal static readonly List<Action> s_NextFrame = new List<Action>();

		/// Runs one frame: time, Start, Update, coroutines, OnGUI, then the deferred destructions.
		public static void Frame()
		{
			Time.Advance();
			foreach (Action lAction in s_NextFrame.ToArray())
			{
				s_NextFrame.Remove(lAction);
				lAction();
			}
			List<MonoBehaviour> lBehaviours = Behaviours();
			for (int lPass = 0; lPass < 100; ++lPass)
			{
				bool lAny = false;
				foreach (MonoBehaviour lBehaviour in lBehaviours)
				{
					if (!lBehaviour.m_Started && lBehaviour.m_Awoken && Runs(lBehaviour))
					{
						lAny = true;
						lBehaviour.m_Started = true;
						System.Collections.IEnumerator lRoutine = CallMethod(lBehaviour, "Start", null) as System.Collections.IEnumerator;
						if (lRoutine != null)
							Scheduler.Start(lBehaviour, lRoutine, null);
					}
				}
				if (!lAny)
					break;
				lBehaviours = Behaviours();
			}
			// Only Update is called here. Unity also calls FixedUpdate and LateUpdate, which never
			// run in this stub.
			foreach (MonoBehaviour lBehaviour in lBehaviours)
			{
				if (lBehaviour.m_Started && Runs(lBehaviour))
					CallMethod(lBehaviour, "Update", null);
			}
			Scheduler.Step();
			GUILayout.BeginFrame();
			foreach (MonoBehaviour lBehaviour in Behaviours())
			{
				if (lBehaviour.m_Started && Runs(lBehaviour))
					CallMethod(lBehaviour, "OnGUI", null);
			}
			GUILayout.EndFrame();
			FlushDestroy();
		}

		public static void Frames(int a_Count)
		{
			for (int i = 0; i < a_Count; ++i)
				Frame();
		}

		/// Runs frames until a_Done answers true; false when a_MaxFrames passed first.
		public static bool RunUntil(Func<bool> a_Done, int a_MaxFrames)
		{
			for (int i = 0; i < a_MaxFrames; ++i)
			{
				if (a_Done())
					return true;
				Frame();
			}
			return a_Done();
		}

		/// Destroys every scene object and forgets registered assets and levels: an empty scene. Objects
		/// flagged DontSave are not the scene's: they stay, as they would for the rest of a run.
		public static void Reset()
		{
			foreach (GameObject lObject in s_SceneObjects.ToArray())
			{
				if (!lObject.m_Destroyed && lObject.transform.parent == null && (lObject.hideFlags & HideFlags.DontSave) == 0)
					DestroyNow(lObject);
			}
			s_PendingDestroy.Clear();
			s_NextFrame.Clear();
			Scheduler.Clear();
			Resources.Clear();
			Application.Clear();
			GUILayout.Clear();
		}

		static bool Runs(MonoBehaviour a_Behaviour)
		{
			return !a_Behaviour.m_Destroyed && a_Behaviour.enabled && a_Behaviour.gameObject.activeInHierarchy;
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> lResult = new List<MonoBehaviour>();
			foreach (GameObject lObject in s_SceneObjects.ToArray())
			{
				foreach (Component lComponent in lObject.m_Components)
				{
					if (lComponent is MonoBehaviour)
						lResult.Add((MonoBehaviour)lComponent);
				}
			}
			return lResult;
		}

		/// Live objects of a type: scene components and objects, then loaded assets when a_Assets.
		internal static IEnumerable<Object> LiveObjects(Type a_Type, bool a_Assets)
		{
			foreach (GameObject lObject in s_SceneObjects.ToArray())
			{
				if (lObject.m_Destroyed || (!a_Assets && !lObject.activeInHierarchy))
					continue;
				if (a_Type.IsInstanceOfType(lObject))
					yield return lObject;
				foreach (Component lComponent in lObject.m_Components.ToArray())
				{
					if (!lComponent.m_Destroyed && a_Type.IsInstanceOfType(lComponent))
						yield return lComponent;
				}
			}
			if (a_Assets)
			{
				foreach (Object lAsset in Resources.Assets())
				{
					if (!lAsset.m_Destroyed && a_Type.IsInstanceOfType(lAsset))
						yield return lAsset;
				}
			}
		}

		static MethodInfo FindMethod(Type a_Type, string a_Name)
		{
			string lKey = a_Type.AssemblyQualifiedName + ":" + a_Name;
			MethodInfo lMethod;
			if (!s_Methods.TryGetValue(lKey, out lMethod))
			{
				for (Type lType = a_Type; lType != null && lMethod == null; lType = lType.BaseType)
				{
					foreach (MethodInfo lCandidate in lType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (lCandidate.Name == a_Name && lCandidate.GetParameters().Length <= 1 && !lCandidate.IsGenericMethodDefinition)
						{
							lMethod = lCandidate;
							break;
						}
					}
				}
				s_Methods[lKey] = lMethod;
			}
			return lMethod;
		}

		/// Calls a script message by name, private too; an exception is logged as the engine does.
		internal static object CallMethod(Component a_Target, string a_Name, object a_Value)
		{
			MethodInfo lMethod = FindMethod(a_Target.GetType(), a_Name);
			if (lMethod == null)
				return null;
			try
			{
				return lMethod.Invoke(a_Target, lMethod.GetParameters().Length == 1 ? new object[] { a_Value } : null);
			}
			catch (TargetInvocationException lException)
			{
				Debug.LogException(lException.InnerException, a_Target);
				return null;
			}
		}

		internal static bool CallMessage(Component a_Target, string a_Name, object a_Value)
		{
			if (FindMethod(a_Target.GetType(), a_Name) == null)
				return false;
			CallMethod(a_Target, a_Name, a_Value);
			return true;
		}

		internal static void AwakeComponent(Component a_Component)
		{
			MonoBehaviour lBehaviour = a_Component as MonoBehaviour;
			if (lBehaviour == null || lBehaviour.m_Awoken)
				return;
			// Awake is never followed by OnEnable here, unlike Unity, which calls OnEnable after
			// Awake on an enabled behaviour.
			lBehaviour.m_Awoken = true;
			CallMethod(lBehaviour, "Awake", null);
		}

		internal static void AwakeHierarchy(GameObject a_Object)
		{
			if (!a_Object.activeInHierarchy)
				return;
			foreach (Component lComponent in a_Object.m_Components.ToArray())
			{
				if (!lComponent.m_Destroyed)
					AwakeComponent(lComponent);
			}
			foreach (Transform lChild in a_Object.transform.m_Children.ToArray())
				AwakeHierarchy(lChild.gameObject);
		}

		internal static void StopHierarchyCoroutines(GameObject a_Object)
		{
			foreach (Component lComponent in a_Object.m_Components)
			{
				if (lComponent is MonoBehaviour)
					Scheduler.Stop((MonoBehaviour)lComponent, null);
			}
			foreach (Transform lChild in a_Object.transform.m_Children)
				StopHierarchyCoroutines(lChild.gameObject);
		}

		/// An object parented under an asset becomes part of that asset: out of the scene, no more calls.
		internal static void MakeAsset(GameObject a_Object)
		{
			a_Object.m_IsAsset = true;
			s_SceneObjects.Remove(a_Object);
			StopHierarchyCoroutines(a_Object);
			foreach (Transform lChild in a_Object.transform.m_Children)
				MakeAsset(lChild.gameObject);
		}

		internal static void Destroy(Object a_Object, bool a_Immediate)
		{
			if (a_Object == null)
				return;
			if (a_Immediate)
			{
				DestroyNow(a_Object);
			}
			else if (!s_PendingDestroy.Contains(a_Object))
			{
				s_PendingDestroy.Add(a_Object);
			}
		}

		static void FlushDestroy()
		{
			while (s_PendingDestroy.Count > 0)
			{
				Object lObject = s_PendingDestroy[0];
				s_PendingDestroy.RemoveAt(0);
				if (!lObject.m_Destroyed)
					DestroyNow(lObject);
			}
		}

		/// Levels loaded later destroy the scene objects not kept by DontDestroyOnLoad.
		internal static void DestroyScene()
		{
			foreach (GameObject lObject in s_SceneObjects.ToArray())
			{
				if (!lObject.m_Destroyed && lObject.transform.parent == null && !lObject.m_DontDestroyOnLoad)
					DestroyNow(lObject);
			}
		}

		static void DestroyNow(Object a_Object)
		{
			GameObject lObject = a_Object as GameObject;
			Component lComponent = a_Object as Component;
			if (lObject != null)
			{
				lObject.m_BeingDestroyed = true;
				foreach (Transform lChild in lObject.transform.m_Children.ToArray())
					DestroyNow(lChild.gameObject);
				foreach (Component lEach in lObject.m_Components.ToArray())
					DestroyComponent(lEach);
				if (lObject.transform.m_Parent != null)
					lObject.transform.m_Parent.m_Children.Remove(lObject.transform);
				s_SceneObjects.Remove(lObject);
				lObject.m_Destroyed = true;
			}
			else if (lComponent != null)
			{
				DestroyComponent(lComponent);
				lComponent.gameObject.m_Components.Remove(lComponent);
			}
			else
			{
				a_Object.m_Destroyed = true;
			}
		}

		static void DestroyComponent(Component a_Component)
		{
			if (a_Component.m_Destroyed)
				return;
			MonoBehaviour lBehaviour = a_Component as MonoBehaviour;
			if (lBehaviour != null)
			{
				Scheduler.Stop(lBehaviour, null);
				// OnDestroy comes without the OnDisable that Unity calls first for an enabled,
				// active behaviour.
				if (lBehaviour.m_Awoken)
					CallMethod(lBehaviour, "OnDestroy", null);
				Scheduler.Stop(lBehaviour, null);
			}
			a_Component.m_Destroyed = true;
		}
	}
}
