/*
 * Relays Unity's application log callback to every subscriber of the static HandleLogApplication
 * event.
 */
using UnityEngine;
using System;
namespace BelmeZa
{
	public class LogListenerApplication 
	{
		private static Action<string,string,LogType> m_HandleLogApplication;
		public static event Action<string,string,LogType> HandleLogApplication
		{
			add
			{
				m_HandleLogApplication += value;
			}
			remove
			{
				m_HandleLogApplication -= value;
			}
		}
		
		
		static LogListenerApplication ()
		{
			// Runs once, the first time the class is used, for example when a console subscribes.
			Application.RegisterLogCallback(CallHandleLogEditor);
		}
		
		private static void CallHandleLogEditor(string logString, string stackTrace,LogType type)
		{
			if(m_HandleLogApplication != null)
			{
				m_HandleLogApplication(logString,stackTrace,type);
			}
		}
	}
}
