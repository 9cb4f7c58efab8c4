// The main build's symbol, so the logger calls below are kept or compiled out as in Game.csproj.
#define LOG_WARN
using System;
using System.Collections.Generic;
using BelmeZa;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ConsoleTests : TestScene
	{
		public override void Dispose()
		{
			// The console and alert settings are static, so each test restores them here before
			// TestScene's own teardown.
			ConsolePlusScreen.SetStackTraceActive(false, false, false);
			ConsolePlusScreen.HideScreen = false;
			ConsolePlusScreen.FocusLastEntry = false;
			ConsolePlusScreen.ActivateDebuggerDevice(false);
			ConsolePlusAlert.ActivateAlertError(false);
			base.Dispose();
		}

		static string Console()
		{
			// The console's log text is the last string it draws in a frame.
			IList<string> lDrawn = GUILayout.Drawn;
			return lDrawn[lDrawn.Count - 1];
		}

		static void Click(string a_Text)
		{
			GUILayout.Click(a_Text);
			// A click is only handled on the next frame, so one is run here.
			Engine.Frame();
		}

		[Fact]
		public void ConsoleScreen_ShowsEveryLogJoinedNewestLastAndItsButtonsWork()
		{
			ConsolePlusScreen.ActivateDebuggerDevice(true);
			Debug.Log("one");
			Debug.LogWarning("two");
			Engine.Frame();
			// The buttons are drawn first, in this order.
			Assert.Equal(new[] { "Hide", "Focus", "Clear", "Remove Screen" }, new List<string>(GUILayout.Drawn).GetRange(0, 4));
			Debug.LogError("three");
			Engine.Frame();
			// Each entry is "Type:message", oldest first, with entries joined by a separator that
			// starts "\n||" and ends "---\n".
			Assert.StartsWith("Log:one\n||---", Console());
			Assert.Contains("---\nWarning:two\n||---", Console());
			Assert.EndsWith("---\nError:three", Console());

			Click("Focus");
			Engine.Frame();
			// Focus toggles its own label to "No Focus".
			Assert.Contains("No Focus", GUILayout.Drawn);
			Click("Hide");
			Engine.Frame();
			// While hidden, only the Show button is drawn.
			Assert.Equal(new[] { "Show" }, GUILayout.Drawn);
			Click("Show");
			Click("Clear");
			Assert.Equal(string.Empty, Console());
			Click("Remove Screen");
			Assert.True(ConsolePlusScreen.Instance == null);
			// Logging after the screen is removed must not fail.
			Debug.Log("after");

			ConsolePlusScreen.ActivateDebuggerDevice(true);
			GameObject lScreen = ConsolePlusScreen.Instance.gameObject;
			// Deactivating destroys the console object; Unity's == shows it as null.
			ConsolePlusScreen.ActivateDebuggerDevice(false);
			Assert.True(lScreen == null);
		}

		[Fact]
		public void ConsoleScreen_AddsTheStackTraceForTheTypesTurnedOn()
		{
			ConsolePlusScreen.ActivateDebuggerDevice(true);
			// The three flags are for log, warning and error in that order: only warning b gets a
			// trace.
			ConsolePlusScreen.SetStackTraceActive(false, true, false);
			Debug.Log("a");
			Debug.LogWarning("b");
			Debug.LogError("c");
			ConsolePlusScreen.SetStackTrace(ConsolePlusScreen.Type.Error, true);
			// SetStackTrace changes one type afterwards; b keeps its trace, so the choice is made
			// when a message is logged.
			ConsolePlusScreen.SetStackTrace(ConsolePlusScreen.Type.Warning, false);
			Debug.LogWarning("d");
			Debug.LogError("e");
			Engine.Frame();
			// Traces are appended after the message, starting with this text.
			string lTrace = "\n   at ";
			Assert.StartsWith("Log:a\n||", Console());
			Assert.Contains("Warning:b" + lTrace, Console());
			Assert.Contains("Error:c\n||", Console());
			Assert.Contains("Warning:d\n||", Console());
			Assert.Contains("Error:e" + lTrace, Console());
		}

		[Fact]
		public void Logger_KeepsTheMainBuildLevelsOnTheirChannels()
		{
			LogWrapper lLogger = Debug.GetLogger();
			// Under LOG_WARN, Debug and Info are dropped, Warn logs as a warning, and Error and
			// Fatal both log as errors.
			lLogger.Debug("d");
			lLogger.Info("i");
			lLogger.Warn("w");
			lLogger.Error("e");
			lLogger.Fatal("f");
			// An empty GUID is refused with UnknowError and logs an error of its own, the fourth
			// logged message.
			Assert.Equal(RDataAddError.UnknowError, RDataDictionary.AddValue("", new RDataValue("Nowhere", "Nothing", typeof(GameObject))));
			Assert.Equal(new[] { "Warning:w", "Error:e", "Error:f" }, m_Logs.GetRange(0, 3));
			Assert.StartsWith("Error:You are trying to add a null GUID", m_Logs[3]);
		}

		[Fact]
		public void ConsoleAlert_ShowsEachErrorForTenSecondsThenTheNext()
		{
			ConsolePlusAlert.ActivateAlertError(true);
			Debug.LogError("first");
			Debug.LogWarning("ignored");
			Engine.Frame();
			// The alert draws "index / count", Close, a ten-second countdown, then the error with
			// its trace; warnings are not queued.
			Assert.Equal("1 / 1", GUILayout.Drawn[0]);
			Assert.Equal("Close", GUILayout.Drawn[1]);
			Assert.Equal("10.0", GUILayout.Drawn[2]);
			Assert.StartsWith("Error:first\n   at ", GUILayout.Drawn[3]);
			Debug.LogError("second");
			// After 590 frames the first error is still shown with the second queued, and within
			// 20 more frames the second replaces it.
			Engine.Frames(590);
			Assert.Equal("1 / 2", GUILayout.Drawn[0]);
			Assert.True(Engine.RunUntil(() => GUILayout.Drawn.Count > 0 && GUILayout.Drawn[0] == "2 / 2", 20));
			Assert.StartsWith("Error:second", GUILayout.Drawn[3]);

			GameObject lAlert = ConsolePlusAlert.Instance.gameObject;
			// Deactivating destroys the alert object.
			ConsolePlusAlert.ActivateAlertError(false);
			Assert.True(lAlert == null);
		}

		[Fact]
		public void ConsoleAlert_QueuesErrorsAndExceptionsAndPinsUntilClose()
		{
			ConsolePlusAlert.ActivateAlertError(true);
			Debug.LogError("first");
			Debug.Log("ignored");
			Debug.LogException(new InvalidOperationException("boom"));
			Engine.Frame();
			// Clicking the countdown pins the alert, so after 700 frames the first error is still
			// up and no countdown is drawn before its text.
			Click("10.0");
			Engine.Frames(700);
			Assert.Equal(new[] { "1 / 2", "Close" }, new List<string>(GUILayout.Drawn).GetRange(0, 2));
			Assert.StartsWith("Error:first", GUILayout.Drawn[2]);
			Click("Close");
			Engine.Frame();
			Assert.Equal("2 / 2", GUILayout.Drawn[0]);
			// An exception is queued as "Exception:<type>: <message>" followed by a newline.
			Assert.Equal("Exception:InvalidOperationException: boom\n", GUILayout.Drawn[3]);
			Click("Close");
			Engine.Frame();
			// Closing the last alert leaves nothing drawn.
			Assert.Empty(GUILayout.Drawn);
		}

		[Fact]
		public void ConsoleAlert_StaysHiddenWhileTheConsoleExists()
		{
			ConsolePlusAlert.ActivateAlertError(true);
			ConsolePlusScreen.ActivateDebuggerDevice(true);
			Debug.LogError("first");
			Engine.Frames(2);
			// While the console exists the alert is not drawn, though the error appears in the
			// console.
			Assert.DoesNotContain("1 / 1", GUILayout.Drawn);
			Assert.StartsWith("Error:first", Console());
			ConsolePlusScreen.ActivateDebuggerDevice(false);
			Engine.Frame();
			// Once the console is gone, the queued error appears as an alert.
			Assert.Equal("1 / 1", GUILayout.Drawn[0]);
		}
	}
}
