using System;
using System.Collections.Generic;
using System.IO;
using BelmeZa;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// Each test starts from an empty scene with a persistent data folder of its own.
	public abstract class TestScene : IDisposable
	{
		protected readonly string m_DataPath;

		/// The test's log lines as "Type:message", heard through the project's own log listener.
		protected readonly List<string> m_Logs = new List<string>();

		protected TestScene()
		{
			Engine.Reset();
			Application.isWebPlayer = false;
			m_DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_DataPath);
			Application.persistentDataPath = m_DataPath;
			LogListenerApplication.HandleLogApplication += OnLog;
		}

		void OnLog(string a_Message, string a_StackTrace, LogType a_Type)
		{
			m_Logs.Add(a_Type + ":" + a_Message);
		}

		/// The messages logged with one of these types.
		protected List<string> Logged(params LogType[] a_Types)
		{
			List<string> lMessages = new List<string>();
			foreach (string lLine in m_Logs)
			{
				foreach (LogType lType in a_Types)
				{
					if (lLine.StartsWith(lType + ":"))
						lMessages.Add(lLine.Substring(lType.ToString().Length + 1));
				}
			}
			return lMessages;
		}

		public virtual void Dispose()
		{
			LogListenerApplication.HandleLogApplication -= OnLog;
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
