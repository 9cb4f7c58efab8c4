// Stand-in for the Unity engine: components (Transform, behaviours, camera, renderer, animation and the rest).
// Nothing is drawn or simulated: each keeps the state that the project's code sets and reads.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject.transform; }
		}

		public override string name
		{
			get { return m_GameObject.name; }
			set { m_GameObject.name = value; }
		}

		public string tag
		{
			get { return m_GameObject.tag; }
			set { m_GameObject.tag = value; }
		}

		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public Component GetComponent(Type a_Type)
		{
			return m_GameObject.GetComponent(a_Type);
		}

		public T[] GetComponents<T>()
		{
			return m_GameObject.GetComponents<T>();
		}

		public T GetComponentInParent<T>()
		{
			return m_GameObject.GetComponentInParent<T>();
		}

		public void SendMessage(string a_MethodName)
		{
			m_GameObject.SendMessage(a_MethodName);
		}

		public void SendMessage(string a_MethodName, object a_Value)
		{
			m_GameObject.SendMessage(a_MethodName, a_Value);
		}
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field here: changing it calls no OnEnable or OnDisable, which Unity calls when a
		/// behaviour is enabled or disabled.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;

		public Coroutine StartCoroutine(IEnumerator a_Routine)
		{
			return Scheduler.Start(this, a_Routine, null);
		}

		public Coroutine StartCoroutine(string a_MethodName)
		{
			return StartCoroutine(a_MethodName, null);
		}

		public Coroutine StartCoroutine(string a_MethodName, object a_Value)
		{
			IEnumerator lRoutine = Engine.CallMethod(this, a_MethodName, a_Value) as IEnumerator;
			if (lRoutine == null)
			{
				Debug.LogError("Coroutine '" + a_MethodName + "' couldn't be started!");
				return null;
			}
			return Scheduler.Start(this, lRoutine, a_MethodName);
		}

		public void StopCoroutine(string a_MethodName)
		{
			Scheduler.Stop(this, a_MethodName);
		}

		public void StopAllCoroutines()
		{
			Scheduler.Stop(this, null);
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)Activator.CreateInstance(typeof(T), true);
		}
	}

	public class TextAsset : Object
	{
		internal byte[] m_Bytes = new byte[0];

		public string text
		{
			get { return System.Text.Encoding.UTF8.GetString(m_Bytes); }
		}

		public byte[] bytes
		{
			get { return m_Bytes; }
		}
	}

	public class Texture2D : Object
	{
		/// <summary>
		/// Width and height are ignored here, whereas Unity makes a texture of that size.
		/// </summary>
		public Texture2D(int a_Width, int a_Height)
		{
		}
	}

	public class Collider : Component
	{
	}

	public class Rigidbody : Component
	{
	}

	public class Shader : Object
	{
		public int maximumLOD = -1;
	}

	public class Material : Object
	{
		public Shader shader = new Shader();
	}

	public class Renderer : Component
	{
		public Material material = new Material();
	}

	public class Camera : Behaviour
	{
		public float depth;
		public float fieldOfView = 60f;

		/// The first enabled camera tagged "MainCamera" in the active scene.
		public static Camera main
		{
			get
			{
				foreach (Camera lCamera in Engine.LiveObjects(typeof(Camera), false))
				{
					if (lCamera.enabled && lCamera.tag == "MainCamera")
						return lCamera;
				}
				return null;
			}
		}
	}

	public class AnimationClip : Object
	{
		public float length;
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float speed = 1f;
		public float time;

		public float length
		{
			get { return clip.length; }
		}
	}

	/// Clips with a length; Play records the clip played last.
	public class Animation : Behaviour
	{
		public List<AnimationClip> m_Clips = new List<AnimationClip>();
		readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
		string m_LastPlayed;

		public AnimationState this[string a_Name]
		{
			get
			{
				AnimationState lState;
				if (!m_States.TryGetValue(a_Name, out lState))
				{
					AnimationClip lClip = m_Clips.Find(c => c != null && c.name == a_Name);
					if (lClip == null)
						return null;
					lState = new AnimationState { name = a_Name, clip = lClip };
					m_States[a_Name] = lState;
				}
				return lState;
			}
		}

		public bool Play(string a_Name)
		{
			if (this[a_Name] == null)
				return false;
			m_LastPlayed = a_Name;
			return true;
		}

		/// <summary>
		/// Stays true for the clip played last until another Play, since nothing advances time
		/// here; Unity's turns false when the clip ends.
		/// </summary>
		public bool IsPlaying(string a_Name)
		{
			return m_LastPlayed == a_Name;
		}
	}
}
