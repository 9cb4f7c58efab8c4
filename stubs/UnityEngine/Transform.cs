// Stand-in for the Unity engine: Transform, the local pose and the parent link, world pose derived from them.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? localRotation : m_Parent.rotation * localRotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale); }
		}

		public Vector3 TransformPoint(Vector3 a_Point)
		{
			return position + rotation * Vector3.Scale(lossyScale, a_Point);
		}

		public Vector3 InverseTransformPoint(Vector3 a_Point)
		{
			Vector3 lLocal = Quaternion.Inverse(rotation) * (a_Point - position);
			Vector3 lScale = lossyScale;
			return new Vector3(lScale.x == 0f ? 0f : lLocal.x / lScale.x, lScale.y == 0f ? 0f : lLocal.y / lScale.y, lScale.z == 0f ? 0f : lLocal.z / lScale.z);
		}

		/// Setting the parent keeps the world position and rotation, as the engine does.
		public Transform parent
		{
			get { return m_Parent; }
			set
			{
				if (m_Parent == value)
					return;
				// Only the world position and rotation are saved and restored; Unity's parent
				// setter also changes localScale to keep the world scale, which this stub leaves
				// as it was.
				Vector3 lPosition = position;
				Quaternion lRotation = rotation;
				if (m_Parent != null)
					m_Parent.m_Children.Remove(this);
				m_Parent = value;
				if (value != null)
				{
					value.m_Children.Add(this);
					if (value.gameObject.m_IsAsset)
						Engine.MakeAsset(gameObject);
				}
				position = lPosition;
				rotation = lRotation;
				if (value != null && gameObject.activeInHierarchy)
					Engine.AwakeHierarchy(gameObject);
				else if (value != null && !value.gameObject.m_IsAsset)
					Engine.StopHierarchyCoroutines(gameObject);
			}
		}

		public Transform root
		{
			get { return m_Parent == null ? this : m_Parent.root; }
		}

		public int childCount
		{
			get { return m_Children.Count; }
		}

		public Transform GetChild(int a_Index)
		{
			return m_Children[a_Index];
		}

		/// A child by name, or by a path of names separated by slashes.
		public Transform Find(string a_Name)
		{
			Transform lCurrent = this;
			foreach (string lPart in a_Name.Split('/'))
			{
				Transform lFound = null;
				foreach (Transform lChild in lCurrent.m_Children)
				{
					if (lChild.name == lPart)
					{
						lFound = lChild;
						break;
					}
				}
				if (lFound == null)
					return null;
				lCurrent = lFound;
			}
			return lCurrent;
		}
	}
}
