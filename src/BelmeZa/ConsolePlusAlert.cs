/*
 * Shows error and exception messages one at a time in a timed popup across the top of the screen.
 * A single instance, created by ActivateAlertError, subscribes to LogListenerApplication, queues
 * each error with its stack trace in m_Logs, and survives scene loads. Update moves
 * m_CurrentLogDisplay to the next queued entry whenever the countdown has run out. OnGUI draws the
 * popup and also advances m_CurrentTime, so the two methods share the timer work. The popup stays
 * hidden while a ConsolePlusScreen exists.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
namespace BelmeZa
{
	public class ConsolePlusAlert : UnityBehaviour
	{

		private static ConsolePlusAlert m_Instance = null;
		
		private Vector2 m_ScrollPos = Vector2.one;
		private static Color m_ColorText = Color.red;
		[NonSerialized]
		private float m_SizePanelLogWidth = Screen.width;
		[NonSerialized]
		private float m_SizePanelLogHeight = Screen.height * 0.3f;

		
		[NonSerialized]
		private List<string> m_Logs;

		[NonSerialized]
		private float m_TimeDisplay = 10.0f;
		[NonSerialized]
		private float m_CurrentTime = 10.0f;

 		[NonSerialized]
		private float m_TimeRef = 0.0f;

		[NonSerialized]
		private bool m_KeepDisplay = false;
		[NonSerialized]
		private float m_SizeButton = Screen.height * 0.1f;
		
		[NonSerialized]
		private int m_CurrentLogDisplay = -1;
		
		[NonSerialized]
		private Texture2D m_ErrorIcone = null;

		public static ConsolePlusAlert Instance {
			get {
				return m_Instance;
			}
		}

		public static Color ColorAlertText
		{
			set
			{
				ConsolePlusAlert.m_ColorText = value;
			}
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


			this.m_ErrorIcone = new Texture2D(24,24);
			LogListenerApplication.HandleLogApplication += this.HandleLog;
			this.m_Logs = new List<string>();
			
			DontDestroyOnLoad(this.gameObject);
			
			
			
		}
		protected override void OnDestroy ()
		{
			LogListenerApplication.HandleLogApplication -= this.HandleLog;
			base.OnDestroy ();
		}

		private void Update()
		{
			// With no logs, -1 < 0 - 1 is false and nothing happens. After one error, -1 < 0
			// holds, so the index becomes 0 and the timer restarts at 0, giving that entry 10
			// seconds.
			if(this.m_CurrentTime >= this.m_TimeDisplay && !this.m_KeepDisplay && this.m_CurrentLogDisplay < this.m_Logs.Count - 1)
			{
				this.m_CurrentTime = 0;
				this.m_TimeRef = Time.realtimeSinceStartup;
				this.m_CurrentLogDisplay++;
			}

		}


		private void OnGUI()
		{

			if((this.m_CurrentTime < this.m_TimeDisplay || this.m_KeepDisplay) && ConsolePlusScreen.Instance == null)
			{


				// Elapsed time is measured only here, so while ConsolePlusScreen exists the timer
				// does not advance and Update keeps the same entry.
				this.m_CurrentTime = Time.realtimeSinceStartup - this.m_TimeRef;

				GUILayout.BeginHorizontal(GUI.skin.box,GUILayout.Height(this.m_SizePanelLogHeight),GUILayout.Width(this.m_SizePanelLogWidth));

			

				GUIStyle _l_stylecontentd = new GUIStyle();
				_l_stylecontentd.fontStyle = FontStyle.Bold;
				_l_stylecontentd.fontSize = 18;
				_l_stylecontentd.normal.textColor = ConsolePlusAlert.m_ColorText;
				
				GUILayout.BeginVertical();
				GUILayout.Label(new GUIContent((this.m_CurrentLogDisplay + 1) + " / " + this.m_Logs.Count, m_ErrorIcone),_l_stylecontentd);
			
					
				GUILayout.FlexibleSpace();
		
				
						
				
				if(GUILayout.Button("Close",GUILayout.Width(this.m_SizeButton),GUILayout.Height(this.m_SizeButton)))
				{
					// Forcing the timer to its end hides the popup and lets Update move on to the
					// next queued error.
					this.m_CurrentTime = this.m_TimeDisplay;
					this.m_KeepDisplay = false;
				}
				
					
				if(!this.m_KeepDisplay)
				{
					// Shows the remaining seconds, e.g. 10 - 3.24 gives "6.8"; pressing it pins
					// the popup until Close is pressed.
					if(GUILayout.Button("" + (this.m_TimeDisplay - this.m_CurrentTime).ToString("0.0"),GUILayout.Width(this.m_SizeButton),GUILayout.Height(this.m_SizeButton)))
					{
						this.m_KeepDisplay = true;
					}
				}

				GUILayout.EndVertical();
				_l_stylecontentd.fontSize = 15;

				this.m_ScrollPos = GUILayout.BeginScrollView(this.m_ScrollPos);
				GUILayout.Label(m_Logs[this.m_CurrentLogDisplay],_l_stylecontentd);
				GUILayout.EndScrollView();
				GUILayout.EndHorizontal();
			}
				
				

			



		}




		/// <summary>
		/// Activates the alert error.
		/// </summary>
		/// <param name="a_Activate">If set to <c>true</c> activate.</param>
		public static void ActivateAlertError(bool a_Activate)
		{
			// Only outside the editor; the new component's Awake registers it as Instance.
			if(Instance == null && a_Activate && !Application.isEditor)
			{
				GameObject _l_alertPopup = new GameObject("_AlertPopup");
				_l_alertPopup.AddComponent<ConsolePlusAlert>();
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
			// Only errors and exceptions are queued; other log types are ignored.
			case LogType.Error:
			case LogType.Exception:
				

				

				this.m_Logs.Add(type + ":" + logString + "\n" + stackTrace);
				break;
			}
		}



	}

}
