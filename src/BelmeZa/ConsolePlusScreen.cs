/*
 * Draws a full on-screen log console that collects the messages Unity reports. One instance,
 * created by ActivateDebuggerDevice, subscribes to LogListenerApplication. HandleLog formats each
 * message into m_Logs and attaches the stack trace when the static m_ShowStackTrace flag for its
 * category is set. OnGUI folds the pending entries into the single string m_Concat and draws it in
 * a scroll view with Show/Hide, Focus, Clear and Remove Screen buttons. The flags and the colour
 * are static, so they can be set before the screen exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
namespace BelmeZa
{
	public class ConsolePlusScreen : UnityBehaviour
	{

		private static ConsolePlusScreen m_Instance = null;
		private static bool m_HidePanel = false;
		private static bool m_focusNewLine = false;

		
		[NonSerialized]
		private int m_SizeScrool = 0;
		private Vector2 m_ScrollPos = Vector2.one;
		private static Color m_ColorText = Color.green;
		

		/// <summary>
		/// Stack-trace switches indexed by the Type enum: 0 for Log, 1 for Warning and Assert, 2
		/// for Error and Exception. All of them start false.
		/// </summary>
		private static bool[] m_ShowStackTrace = new bool[3];
		[NonSerialized]
		private string m_Concat = string.Empty;
		[NonSerialized]
		private float m_SizePanelLogWidth = Screen.width * .9f;
		[NonSerialized]
		private float m_SizePanelLogHeight = Screen.height * .85f;
		
		[NonSerialized]
		private string m_Separation = "\n||------------------------------------------------------------------------------------\n";
		[NonSerialized]
		private List<string> m_Logs;
		public enum Type
		{
			Log,
			Warning,
			Error
		}

		public static ConsolePlusScreen Instance {
			get {
				return m_Instance;
			}
		}

		public static bool HideScreen
		{
			set
			{
				ConsolePlusScreen.m_HidePanel = value;
			}
		}

		public static bool FocusLastEntry
		{
			set
			{
				ConsolePlusScreen.m_focusNewLine = value;
			}
		}
		
		public static Color ColorDebugLine
		{
			set
			{
				ConsolePlusScreen.m_ColorText = value;
			}
		}
		
		public static void SetStackTraceActive (bool a_Log,bool a_Warning,bool a_Error)
		{
			if(ConsolePlusScreen.m_ShowStackTrace == null)
			{
				ConsolePlusScreen.m_ShowStackTrace = new bool[]{a_Log,a_Warning,a_Error};
			}
			else
			{
				ConsolePlusScreen.m_ShowStackTrace[0] = a_Log;
				ConsolePlusScreen.m_ShowStackTrace[1] = a_Warning;
				ConsolePlusScreen.m_ShowStackTrace[2] = a_Error;
			}
		}
		
		/// <summary>
		/// The enum value is used as the array index, so the order of Type must match the slots of
		/// m_ShowStackTrace.
		/// </summary>
		public static void SetStackTrace (Type a_TypeLog,bool a_Activate)
		{
			ConsolePlusScreen.m_ShowStackTrace[(int)a_TypeLog] = a_Activate;
		}
		
		
		
		
		
	
		private void Awake()
		{
				
			
			if(m_Instance == null)
			{
				m_Instance = this;
			}
			else if(m_Instance != this)
			{
					DestroyImmediate(this.gameObject);
					return;
			}

			LogListenerApplication.HandleLogApplication += this.HandleLog;
			this.m_Logs = new List<string>();
			DontDestroyOnLoad(this.gameObject);
			
				
				
		}
		protected override void OnDestroy ()
		{
				LogListenerApplication.HandleLogApplication -= this.HandleLog;
				base.OnDestroy ();
		}
		
		
		private void OnGUI()
		{
				
				
			if(this.m_Logs != null && this.m_Logs.Count > 0)
			{
					// Prepending the previous text keeps the history in order: with m_Concat "A"
					// and pending ["B","C"], the result is "A", separator, "B", separator, "C",
					// and the list is then emptied.
					if(!string.IsNullOrEmpty(this.m_Concat))
					{
						this.m_Logs.Insert(0,this.m_Concat);
					}
					


					string[] _l_logsSorted =this.m_Logs.ToArray();

					this.m_Concat = string.Join(this.m_Separation,_l_logsSorted);

					this.m_Logs.Clear();

			}
			GUILayout.BeginVertical();
				
			GUILayout.BeginHorizontal();
			
			if(GUILayout.Button(m_HidePanel ? "Show" : "Hide"))
			{
				m_HidePanel = !m_HidePanel;
			}
				
				
			if(!m_HidePanel)
			{
				if(GUILayout.Button(m_focusNewLine ? "No Focus" : "Focus"))
				{
					m_focusNewLine = !m_focusNewLine;
				}
				
				if(GUILayout.Button("Clear"))
				{
					this.ClearLog();
				}
				
				// Returning right away skips the rest of the layout for the destroyed object, once
				// its open groups are closed.
				if(GUILayout.Button("Remove Screen"))
				{
					DestroyImmediate(this.gameObject);
					GUILayout.EndHorizontal();
					GUILayout.EndVertical();
					return;
				}
				

				GUILayout.EndHorizontal();
				if(m_focusNewLine)
				{
					// Moves the view 500 pixels down for each message received, e.g. 3 messages
					// give y = 1500, aiming at the newest lines.
					m_ScrollPos = new Vector2(0,m_SizeScrool * 500);
				}
				this.m_ScrollPos = GUILayout.BeginScrollView(this.m_ScrollPos,GUI.skin.box,GUILayout.Width(this.m_SizePanelLogWidth),GUILayout.Height(this.m_SizePanelLogHeight));
				
				GUIStyle _l_styleDebugLine = new  GUIStyle();
				
				_l_styleDebugLine.fontStyle = FontStyle.Bold;
				_l_styleDebugLine.fontSize = 15;
				_l_styleDebugLine.normal.textColor = m_ColorText;

				GUILayout.Label(m_Concat,_l_styleDebugLine);
				
				GUILayout.EndScrollView();
			}
			else
			{
				// When the panel is hidden, only the Show button is drawn, but the horizontal
				// group still has to be closed.
				GUILayout.EndHorizontal();
			}
			
			GUILayout.EndVertical();
		}
		
		
		
		/// <summary>
		/// Activates the debugger device.
		/// </summary>
		/// <param name="a_Activate">If set to <c>true</c> activate.</param>
		public static void ActivateDebuggerDevice(bool a_Activate)
		{
			// Only outside the editor; repeated activation is ignored while an instance exists.
			if(Instance == null && a_Activate && !Application.isEditor)
			{
				GameObject _l_debugScreen = new GameObject("_DebugScreen");
				_l_debugScreen.AddComponent<ConsolePlusScreen>();
			}
			
			if(!a_Activate && Instance != null)
			{
				DestroyImmediate(Instance.gameObject);
			}
		}

		
		
		
		
		private void HandleLog(string logString, string stackTrace,LogType type)
		{

			switch (type)
			{
				case LogType.Log:

					this.m_Logs.Add(type +":"  + logString +  (ConsolePlusScreen.m_ShowStackTrace[(int)Type.Log] ? "\n"+stackTrace : ""));
					break;

				case LogType.Assert:
				case LogType.Warning:

				this.m_Logs.Add(type +":"  + logString +  (ConsolePlusScreen.m_ShowStackTrace[(int)Type.Warning] ? "\n"+stackTrace : ""));
				break;

				case LogType.Error:
				case LogType.Exception:

					this.m_Logs.Add(type +":"  + logString +  (ConsolePlusScreen.m_ShowStackTrace[(int)Type.Error] ? "\n"+stackTrace : ""));
					break;
			}
			// Counted for every message, since each LogType value is handled above.
			this.m_SizeScrool++;
		}

		private void ClearLog()
		{
			// m_Logs needs no clearing here because OnGUI empties it after each merge.
			this.m_Concat = string.Empty;
			this.m_SizeScrool = 0;
		}

		
		

	}
	
}
