/*
 * Reads the bundle version and application name from the first and second non-empty lines of a
 * text resource, and caches each value after the first successful load.
 */
using System;
using UnityEngine;
public static class NativeFunctions
{
	private static string m_BundleVersion = string.Empty;

	private static string m_ApplicationName = string.Empty;

	public static string GetBundleVersion()
	{
		// An empty value means not loaded yet, so a missing resource returns empty and the load is
		// retried on the next call.
		if (m_BundleVersion == string.Empty)
		{
			TextAsset textAsset = Resources.Load("WebPlayerVersion") as TextAsset;
			if (textAsset != null)
			{
				m_BundleVersion = textAsset.text.Split(new string[1]
				{
					"\n"
				}, StringSplitOptions.RemoveEmptyEntries)[0];
			}
		}
		return m_BundleVersion;
	}

	public static string GetApplicationName()
	{
		if (m_ApplicationName == string.Empty)
		{
			TextAsset textAsset = Resources.Load("WebPlayerVersion") as TextAsset;
			if (textAsset != null)
			{
				// The resource needs at least two non-empty lines, or this index throws.
				m_ApplicationName = textAsset.text.Split(new string[1]
				{
					"\n"
				}, StringSplitOptions.RemoveEmptyEntries)[1];
			}
		}
		return m_ApplicationName;
	}

	public static ulong GetStorageFreeSpace()
	{
		return 0uL;
	}
}
