/*
 * Sends log messages at five severity levels to the Unity console, with each level's methods kept
 * or removed at compile time by conditional symbols. Debug and Info messages go through
 * UnityEngine.Debug.Log, Warn through LogWarning, and both Error and Fatal through LogError. Each
 * level accepts a plain message, a composite format string with arguments, an optional format
 * provider, or a Unity object as context. The symbols cascade: defining LOG_WARN keeps Warn, Error
 * and Fatal calls, while LOG_ALL or LOG_DEBUG keeps every level.
 */
using System;
using System.Diagnostics;
using UnityEngine;

namespace BelmeZa
{
	/// <summary>
	/// Holds no per-instance state, so any number of instances write to the same Unity console and
	/// behave identically.
	/// </summary>
	public class LogWrapper
	{
		private static Type		mThisType = typeof(LogWrapper);
		
		/// <summary>
		/// Is the logger configured to log debug events
		/// </summary>
		public bool IsDebugEnabled { get { return true; } }
		
		/// <summary>
		/// Is the logger configured to log info events
		/// </summary>
		public bool IsInfoEnabled { get { return true; } }
		
		/// <summary>
		/// Is the logger configured to log warn events
		/// </summary>
		public bool IsWarnEnabled { get { return true; } }
		
		/// <summary>
		/// Is the logger configured to log error events
		/// </summary>
		public bool IsErrorEnabled { get { return true; } }
		
		/// <summary>
		/// Is the logger configured to log fatal events
		/// </summary>
		public bool IsFatalEnabled { get { return true; } }
		
		#region Debug

		/// <summary>
		/// A call to a method with several Conditional attributes is compiled in if any one of the
		/// listed symbols is defined where the call is compiled. Otherwise the call is removed, and
		/// its argument expressions are not evaluated either.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		public void Debug(object aMessage)
		{
			// Passing an object rather than a string lets Unity convert it to text itself, so the
			// caller does not have to call ToString.
			UnityEngine.Debug.Log(aMessage);
		}
		
		/// <summary>
		/// The exception argument is accepted but not passed on; only aMessage reaches the console.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		public void Debug(object aMessage, Exception aException)
		{
			UnityEngine.Debug.Log(aMessage);
		}

		/// <summary>
		/// String.Format substitutes the arguments by index, so DebugFormat("{0} of {1}", 3, 10)
		/// logs "3 of 10". A placeholder index with no matching argument makes String.Format throw
		/// a FormatException before anything is logged.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		public void DebugFormat(string aFormat, params object[] aArgs)
		{
			UnityEngine.Debug.Log(String.Format(aFormat, aArgs));
		}
		
		/// <summary>
		/// Each fixed-arity overload forwards its arguments to the matching String.Format overload,
		/// so callers with one to three values do not have to build an argument array.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		public void DebugFormat(string aFormat, object aArg0)
		{
			UnityEngine.Debug.Log(String.Format(aFormat, aArg0));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		public void DebugFormat(string aFormat, object aArg0, object aArg1)
		{
			UnityEngine.Debug.Log(String.Format(aFormat, aArg0, aArg1));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		public void DebugFormat(string aFormat, object aArg0, object aArg1, object aArg2)
		{
			UnityEngine.Debug.Log(String.Format(aFormat, aArg0, aArg1, aArg2));
		}
		
		/// <summary>
		/// The provider controls culture-specific formatting. For example, "{0:N1}" with 1234.5
		/// gives "1,234.5" under an English culture and "1.234,5" under a German one.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		public void DebugFormat(IFormatProvider aProvider, string aFormat, params object[] aArgs)
		{
			UnityEngine.Debug.Log(String.Format(aProvider, aFormat, aArgs));
		}
		
		/// <summary>
		/// Unity links the console entry to aContext, so selecting the entry highlights that object
		/// in the editor.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		public void Debug(object aMessage, UnityEngine.Object aContext)
		{
			UnityEngine.Debug.Log(aMessage, aContext);
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		public void Debug(object aMessage, UnityEngine.Object aContext, Exception aException)
		{
			UnityEngine.Debug.Log(aMessage, aContext);
		}

		#endregion Debug

		#region Info

		/// <summary>
		/// Info is kept under LOG_INFO as well as under the two broader symbols, so a build
		/// defining only LOG_INFO keeps Info, Warn, Error and Fatal calls but drops Debug calls.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		public void Info(object aMessage)
		{
			// Info writes through the same Unity call as Debug, so the two levels look the same in
			// the console and differ only in which symbols keep them.
			UnityEngine.Debug.Log(aMessage);
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		public void Info(object aMessage, Exception aException)
		{
			UnityEngine.Debug.Log(aMessage);
		}

		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		public void InfoFormat(string aFormat, params object[] aArgs)
		{
			UnityEngine.Debug.Log(String.Format(aFormat, aArgs));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		public void InfoFormat(string aFormat, object aArg0)
		{
			UnityEngine.Debug.Log(String.Format(aFormat, aArg0));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		public void InfoFormat(string aFormat, object aArg0, object aArg1)
		{
			UnityEngine.Debug.Log(String.Format(aFormat, aArg0, aArg1));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		public void InfoFormat(string aFormat, object aArg0, object aArg1, object aArg2)
		{
			UnityEngine.Debug.Log(String.Format(aFormat, aArg0, aArg1, aArg2));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		public void InfoFormat(IFormatProvider aProvider, string aFormat, params object[] aArgs)
		{
			UnityEngine.Debug.Log(String.Format(aProvider, aFormat, aArgs));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		public void Info(object aMessage, UnityEngine.Object aContext)
		{
			UnityEngine.Debug.Log(aMessage, aContext);
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		public void Info(object aMessage, UnityEngine.Object aContext, Exception aException)
		{
			UnityEngine.Debug.Log(aMessage, aContext);
		}

		#endregion Info

		#region Warn

		/// <summary>
		/// Warn adds LOG_WARN to the symbol list, extending the cascade one level down.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		public void Warn(object aMessage)
		{
			// LogWarning marks the entry as a warning in the Unity console, separating it from
			// Debug and Info output.
			UnityEngine.Debug.LogWarning(aMessage);
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		public void Warn(object aMessage, Exception aException)
		{
			UnityEngine.Debug.LogWarning(aMessage);
		}

		/// <summary>
		/// Same formatting path as DebugFormat, with the result written as a warning.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		public void WarnFormat(string aFormat, params object[] aArgs)
		{
			UnityEngine.Debug.LogWarning(String.Format(aFormat, aArgs));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		public void WarnFormat(string aFormat, object aArg0)
		{
			UnityEngine.Debug.LogWarning(String.Format(aFormat, aArg0));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		public void WarnFormat(string aFormat, object aArg0, object aArg1)
		{
			UnityEngine.Debug.LogWarning(String.Format(aFormat, aArg0, aArg1));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		public void WarnFormat(string aFormat, object aArg0, object aArg1, object aArg2)
		{
			UnityEngine.Debug.LogWarning(String.Format(aFormat, aArg0, aArg1, aArg2));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		public void WarnFormat(IFormatProvider aProvider, string aFormat, params object[] aArgs)
		{
			UnityEngine.Debug.LogWarning(String.Format(aProvider, aFormat, aArgs));
		}
		
		/// <summary>
		/// The context object is passed through with the warning, so selecting the console entry
		/// points to that object.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		public void Warn(object aMessage, UnityEngine.Object aContext)
		{
			UnityEngine.Debug.LogWarning(aMessage, aContext);
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		public void Warn(object aMessage, UnityEngine.Object aContext, Exception aException)
		{
			UnityEngine.Debug.LogWarning(aMessage, aContext);
		}

		#endregion Warn

		#region Error

		/// <summary>
		/// Error adds LOG_ERROR, so a build defining only LOG_ERROR keeps Error and Fatal calls and
		/// drops everything below.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		public void Error(object aMessage)
		{
			// LogError marks the entry as an error in the Unity console.
			UnityEngine.Debug.LogError(aMessage);
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		public void Error(object aMessage, Exception aException)
		{
			UnityEngine.Debug.LogError(aMessage);
		}

		/// <summary>
		/// A format string that does not match its arguments throws from String.Format inside this
		/// call, so the error message itself is never logged.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		public void ErrorFormat(string aFormat, params object[] aArgs)
		{
			UnityEngine.Debug.LogError(String.Format(aFormat, aArgs));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		public void ErrorFormat(string aFormat, object aArg0)
		{
			UnityEngine.Debug.LogError(String.Format(aFormat, aArg0));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		public void ErrorFormat(string aFormat, object aArg0, object aArg1)
		{
			UnityEngine.Debug.LogError(String.Format(aFormat, aArg0, aArg1));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		public void ErrorFormat(string aFormat, object aArg0, object aArg1, object aArg2)
		{
			UnityEngine.Debug.LogError(String.Format(aFormat, aArg0, aArg1, aArg2));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		public void ErrorFormat(IFormatProvider aProvider, string aFormat, params object[] aArgs)
		{
			UnityEngine.Debug.LogError(String.Format(aProvider, aFormat, aArgs));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		public void Error(object aMessage, UnityEngine.Object aContext)
		{
			UnityEngine.Debug.LogError(aMessage, aContext);
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		public void Error(object aMessage, UnityEngine.Object aContext, Exception aException)
		{
			UnityEngine.Debug.LogError(aMessage, aContext);
		}

		#endregion Error

		#region Fatal

		/// <summary>
		/// Fatal carries all six symbols, so it is the only level kept when just LOG_FATAL is
		/// defined.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		[Conditional("LOG_FATAL")]
		public void Fatal(object aMessage)
		{
			// Fatal writes through the same LogError call as Error, so the console shows no
			// difference between the two levels.
			UnityEngine.Debug.LogError(aMessage);
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		[Conditional("LOG_FATAL")]
		public void Fatal(object aMessage, Exception aException)
		{
			UnityEngine.Debug.LogError(aMessage);
		}

		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		[Conditional("LOG_FATAL")]
		public void FatalFormat(string aFormat, params object[] aArgs)
		{
			UnityEngine.Debug.LogError(String.Format(aFormat, aArgs));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		[Conditional("LOG_FATAL")]
		public void FatalFormat(string aFormat, object aArg0)
		{
			UnityEngine.Debug.LogError(String.Format(aFormat, aArg0));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		[Conditional("LOG_FATAL")]
		public void FatalFormat(string aFormat, object aArg0, object aArg1)
		{
			UnityEngine.Debug.LogError(String.Format(aFormat, aArg0, aArg1));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		[Conditional("LOG_FATAL")]
		public void FatalFormat(string aFormat, object aArg0, object aArg1, object aArg2)
		{
			UnityEngine.Debug.LogError(String.Format(aFormat, aArg0, aArg1, aArg2));
		}
		
		/// <summary>
		/// Uses the same provider-based formatting as the other Format methods, with the result
		/// written as an error.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		[Conditional("LOG_FATAL")]
		public void FatalFormat(IFormatProvider aProvider, string aFormat, params object[] aArgs)
		{
			UnityEngine.Debug.LogError(String.Format(aProvider, aFormat, aArgs));
		}
		
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		[Conditional("LOG_FATAL")]
		public void Fatal(object aMessage, UnityEngine.Object aContext)
		{
			UnityEngine.Debug.LogError(aMessage, aContext);
		}
		
		/// <summary>
		/// As with the other exception overloads, only the message and context reach the console.
		/// </summary>
		[Conditional("LOG_ALL")]
		[Conditional("LOG_DEBUG")]
		[Conditional("LOG_INFO")]
		[Conditional("LOG_WARN")]
		[Conditional("LOG_ERROR")]
		[Conditional("LOG_FATAL")]
		public void Fatal(object aMessage, UnityEngine.Object aContext, Exception aException)
		{
			UnityEngine.Debug.LogError(aMessage, aContext);
		}

		#endregion Fatal
	}
}
