using System;
using System.Collections;
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;

namespace BelmeZa
{
	/// <summary>
	/// The tester that the quality test item and the FPS saturator prefabs hold: each
	/// GenerateObjects adds m_ObjectCount copies of m_TestObject under itself, one a frame, and
	/// StopTest and StartTest deactivate and activate all the copies made.
	/// </summary>
	public class	QualityTester : UnityBehaviour, IQualityTester
	{
		#region Fields
		public GameObject	m_TestObject = null;
		public int			m_ObjectCount = 10;

		private List<GameObject>	m_Objects = new List<GameObject>();
		#endregion


		public IEnumerator	GenerateObjects(Action<float> a_TimeToProcess)
		{
			float	l_StartTime = Time.realtimeSinceStartup;

			for (int i = 0; i < this.m_ObjectCount; i++)
			{
				GameObject	l_Object = Instantiate(this.m_TestObject) as GameObject;
				l_Object.transform.parent = this.transform;
				this.m_Objects.Add(l_Object);
				yield return null;
			}

			a_TimeToProcess(Time.realtimeSinceStartup - l_StartTime);
		}

		public void	StartTest()
		{
			for (int i = 0; i < this.m_Objects.Count; i++)
			{
				this.m_Objects[i].SetActive(true);
			}
		}

		public void	StopTest()
		{
			for (int i = 0; i < this.m_Objects.Count; i++)
			{
				this.m_Objects[i].SetActive(false);
			}
		}
	}
}
