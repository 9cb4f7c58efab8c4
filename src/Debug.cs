using System;
using BelmeZa;

/// <summary>
/// Every unqualified Debug call of the project binds to this class, since global members win over
/// using UnityEngine. Each call forwards to the engine's log; GetLogger gives the leveled logger.
/// </summary>
public static class Debug
{
	public static void Log(object aMessage)
	{
		UnityEngine.Debug.Log(aMessage);
	}

	public static void Log(object aMessage, UnityEngine.Object aContext)
	{
		UnityEngine.Debug.Log(aMessage, aContext);
	}

	public static void LogWarning(object aMessage)
	{
		UnityEngine.Debug.LogWarning(aMessage);
	}

	public static void LogWarning(object aMessage, UnityEngine.Object aContext)
	{
		UnityEngine.Debug.LogWarning(aMessage, aContext);
	}

	public static void LogError(object aMessage)
	{
		UnityEngine.Debug.LogError(aMessage);
	}

	public static void LogError(object aMessage, UnityEngine.Object aContext)
	{
		UnityEngine.Debug.LogError(aMessage, aContext);
	}

	public static void LogException(Exception aException)
	{
		UnityEngine.Debug.LogException(aException);
	}

	public static LogWrapper GetLogger()
	{
		return new LogWrapper();
	}
}
