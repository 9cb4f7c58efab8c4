using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// Each test starts from an empty scene with a persistent data folder of its own.
	public abstract class TestScene : IDisposable
	{
		protected readonly string m_DataPath;

		protected TestScene()
		{
			Engine.Reset();
			Application.isWebPlayer = false;
			m_DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_DataPath);
			Application.persistentDataPath = m_DataPath;
		}

		public virtual void Dispose()
		{
			Engine.Reset();
			try
			{
				Directory.Delete(m_DataPath, true);
			}
			catch (IOException)
			{
			}
		}

		/// A scene object built as the engine loads one: inactive, given its fields, then activated.
		protected static T Build<T>(string a_Name, Action<T> a_Setup = null) where T : Component
		{
			GameObject lObject = new GameObject(a_Name);
			lObject.SetActive(false);
			T lComponent = lObject.AddComponent<T>();
			if (a_Setup != null)
				a_Setup(lComponent);
			lObject.SetActive(true);
			return lComponent;
		}

		/// A prefab asset at a path with one component set up by a_Setup.
		protected static T Prefab<T>(string a_Path, Action<T> a_Setup = null) where T : Component
		{
			T lComponent = Resources.NewPrefab(a_Path).AddComponent<T>();
			if (a_Setup != null)
				a_Setup(lComponent);
			return lComponent;
		}
	}

	/// A plain behaviour to run coroutines on.
	public class Runner : MonoBehaviour
	{
	}
}
