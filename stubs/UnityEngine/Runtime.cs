// Stand-in for the Unity engine: time, application, log, player preferences, profiler, quality and screen.
// Time advances by a fixed step a frame (Time.captureFramerate, 60 here) unless captureFramerate is 0.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static double s_Realtime;

		/// Frames per second of the fixed step; 0 makes time follow the clock.
		public static int captureFramerate = 60;
		public static float timeScale = 1f;

		public static int frameCount { get; private set; }
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }

		public static float realtimeSinceStartup
		{
			get { return (float)(captureFramerate > 0 ? s_Realtime : s_Realtime + s_Clock.Elapsed.TotalSeconds); }
		}

		internal static void Advance()
		{
			double lStep = captureFramerate > 0 ? 1.0 / captureFramerate : s_Clock.Elapsed.TotalSeconds;
			s_Clock.Restart();
			s_Realtime += lStep;
			frameCount++;
			unscaledDeltaTime = (float)lStep;
			deltaTime = (float)lStep * timeScale;
			time += deltaTime;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Application
	{
		public delegate void LogCallback(string a_Condition, string a_StackTrace, LogType a_Type);

		static readonly Dictionary<string, Action> s_Levels = new Dictionary<string, Action>();
		static string s_PersistentDataPath;
		internal static LogCallback s_LogCallback;

		public static bool isWebPlayer { get; set; }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string loadedLevelName { get; private set; }

		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); }
		}

		/// A folder of its own under the temp folder unless the host sets one.
		public static string persistentDataPath
		{
			get
			{
				if (s_PersistentDataPath == null)
					s_PersistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "persistent-" + Environment.ProcessId);
				System.IO.Directory.CreateDirectory(s_PersistentDataPath);
				return s_PersistentDataPath;
			}
			set { s_PersistentDataPath = value; }
		}

		public static void RegisterLogCallback(LogCallback a_Handler)
		{
			s_LogCallback = a_Handler;
		}

		/// Host side: the builder that makes a level's scene objects when it loads.
		public static void RegisterLevel(string a_Name, Action a_Build)
		{
			s_Levels[a_Name] = a_Build;
		}

		/// Done the next frame: the scene objects not kept are destroyed and the level is built.
		public static AsyncOperation LoadLevelAsync(string a_Name)
		{
			AsyncOperation lOperation = new AsyncOperation();
			Engine.s_NextFrame.Add(() =>
			{
				Engine.DestroyScene();
				Action lBuild;
				if (s_Levels.TryGetValue(a_Name, out lBuild))
					lBuild();
				loadedLevelName = a_Name;
				lOperation.isDone = true;
			});
			return lOperation;
		}

		internal static void Clear()
		{
			s_Levels.Clear();
			loadedLevelName = null;
		}
	}

	public static class Debug
	{
		public static void Log(object a_Message)
		{
			Write(LogType.Log, a_Message, null);
		}

		public static void Log(object a_Message, Object a_Context)
		{
			Write(LogType.Log, a_Message, null);
		}

		public static void LogWarning(object a_Message)
		{
			Write(LogType.Warning, a_Message, null);
		}

		public static void LogWarning(object a_Message, Object a_Context)
		{
			Write(LogType.Warning, a_Message, null);
		}

		public static void LogError(object a_Message)
		{
			Write(LogType.Error, a_Message, null);
		}

		public static void LogError(object a_Message, Object a_Context)
		{
			Write(LogType.Error, a_Message, null);
		}

		public static void LogException(Exception a_Exception)
		{
			Write(LogType.Exception, a_Exception.GetType().Name + ": " + a_Exception.Message, a_Exception.StackTrace ?? string.Empty);
		}

		public static void LogException(Exception a_Exception, Object a_Context)
		{
			LogException(a_Exception);
		}

		static void Write(LogType a_Type, object a_Message, string a_StackTrace)
		{
			string lMessage = a_Message == null ? "Null" : a_Message.ToString();
			Console.WriteLine(lMessage);
			if (Application.s_LogCallback != null)
				Application.s_LogCallback(lMessage, a_StackTrace ?? new StackTrace(2, false).ToString(), a_Type);
		}
	}

	/// Kept in memory for the life of the process.
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, string> s_Values = new Dictionary<string, string>();

		public static void SetString(string a_Key, string a_Value)
		{
			s_Values[a_Key] = a_Value;
		}

		public static string GetString(string a_Key)
		{
			string lValue;
			return s_Values.TryGetValue(a_Key, out lValue) ? lValue : string.Empty;
		}

		public static bool HasKey(string a_Key)
		{
			return s_Values.ContainsKey(a_Key);
		}
	}

	/// Sizes read from the .NET runtime.
	public static class Profiler
	{
		public static uint GetMonoUsedSize()
		{
			return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue);
		}

		public static uint GetMonoHeapSize()
		{
			// The runtime gives the heap size of the last collection (0 before the first): never below what is in use.
			return (uint)Math.Min(Math.Max(GC.GetGCMemoryInfo().HeapSizeBytes, GC.GetTotalMemory(false)), uint.MaxValue);
		}

		public static uint GetTotalAllocatedMemory()
		{
			return (uint)Math.Min(Process.GetCurrentProcess().PrivateMemorySize64, uint.MaxValue);
		}

		public static uint GetTotalReservedMemory()
		{
			return (uint)Math.Min(Process.GetCurrentProcess().WorkingSet64, uint.MaxValue);
		}

		/// The runtime size of the object's own fields, and of its components for a GameObject.
		public static int GetRuntimeMemorySize(Object a_Object)
		{
			int lSize = Serializer.ShallowSize(a_Object);
			GameObject lObject = a_Object as GameObject;
			if (lObject != null)
			{
				foreach (Component lComponent in lObject.m_Components)
					lSize += Serializer.ShallowSize(lComponent);
			}
			TextAsset lText = a_Object as TextAsset;
			if (lText != null)
				lSize += lText.bytes.Length;
			return lSize;
		}
	}

	public static class QualitySettings
	{
		static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int s_Level = s_Names.Length - 1;

		public static string[] names
		{
			get { return (string[])s_Names.Clone(); }
		}

		public static int GetQualityLevel()
		{
			return s_Level;
		}

		public static void SetQualityLevel(int a_Index)
		{
			s_Level = Math.Max(0, Math.Min(a_Index, s_Names.Length - 1));
		}
	}

	public static class Screen
	{
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}
}
