/*
 * Keeps one instantiated copy of a loadable asset as a child of this object and reloads it at
 * start, when a new asset is assigned, and whenever the quality level changes. Each reload runs
 * UpdateMesh as a coroutine, which waits for RData.Load and hands the loaded target to
 * Data_OnMeshLoaded. That callback replaces the child only when the loaded asset's name differs
 * from the current one. The static quality event is subscribed in Start and removed in OnDestroy,
 * because the event outlives this component.
 */
using System;
using System.Collections;
using BelmeZa;
using UnityEngine;

namespace BelmeZa
{
	internal class MeshQuality : UnityBehaviour
	{
		#region Fields
		public RData	m_BaseMesh;

		private Transform	m_CurrentMesh = null;
		#endregion

		
		#region UnityMethods
		private void	Start()
		{
			QualityManager.OnQualityChange += this.QualityManager_OnQualityChange;
            
            MonoBehaviourExt.StartCoroutineAdvanced(this, this.UpdateMesh());
		}

        private IEnumerator UpdateMesh()
        {
            yield return this.m_BaseMesh.Load();
            this.Data_OnMeshLoaded(this.m_BaseMesh.target);
            yield break;
        }

		protected override void	OnDestroy()
		{
			base.OnDestroy();
			this.m_BaseMesh.Dispose();

			QualityManager.OnQualityChange -= this.QualityManager_OnQualityChange;
		}
		#endregion


		#region Methods
		public void	SetMesh(RData a_NewMesh)
		{
			this.m_BaseMesh.Dispose();
			this.m_BaseMesh = a_NewMesh;

            MonoBehaviourExt.StartCoroutineAdvanced(this, this.UpdateMesh());
		}
		#endregion


		#region Callbacks
		private void	QualityManager_OnQualityChange(int a_NewQuality, QualitySettings a_NewQualitySettings)
		{
			// The same RData is disposed and loaded again, so its target is fetched anew after the
			// level switch.
			this.m_BaseMesh.Dispose();
			MonoBehaviourExt.StartCoroutineAdvanced(this, this.UpdateMesh());
		}

		private void	Data_OnMeshLoaded(UnityEngine.Object a_MeshObject)
		{
			if (a_MeshObject == null)
			{
				Debug.LogWarning("Unable to load the RData : " + this.m_BaseMesh, this.gameObject);
			}
			else
			{
				// Instances are matched by name: a reload that yields an asset with the current
				// child's name keeps the existing instance and creates nothing.
				if (this.m_CurrentMesh == null || this.m_CurrentMesh.name.CompareTo(a_MeshObject.name) != 0)
				{
					if (this.m_CurrentMesh != null)
					{
						UnityEngine.Object.Destroy(this.m_CurrentMesh.gameObject);
					}

					// Expects the loaded object to be a GameObject.
					this.m_CurrentMesh = (Instantiate(a_MeshObject) as GameObject).transform;

					{
						// The instance's world values right after instantiation (the prefab's own,
						// since it has no parent yet) are reapplied as local values, so the
						// prefab's transform becomes relative to this object.
						Vector3	l_Position = this.m_CurrentMesh.position;
						Vector3	l_Scale = this.m_CurrentMesh.lossyScale;
						Quaternion	l_Rotation = this.m_CurrentMesh.rotation;

						this.m_CurrentMesh.name = a_MeshObject.name;
						this.m_CurrentMesh.parent = this.transform;
						this.m_CurrentMesh.localPosition = l_Position;
						this.m_CurrentMesh.localScale = l_Scale;
						this.m_CurrentMesh.localRotation = l_Rotation;
					}
				}
			}
		}
		#endregion
	}
}
