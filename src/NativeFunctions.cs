using System;
using UnityEngine;
public static class NativeFunctions
{
	private static string bundle = string.Empty;

	private static string app = string.Empty;

	/// <summary>
	/// Version is the first non-empty line of WebPlayerVersion. It is cached after the first read
	/// and reloaded on each call while the asset is missing.
	/// </summary>
	public static string GetBundleVersion()
	{
		if (bundle == string.Empty)
		{
			TextAsset textAsset = Resources.Load("WebPlayerVersion") as TextAsset;
			if (textAsset != null)
			{
				bundle = textAsset.text.Split(new string[1]
				{
					"\n"
				}, StringSplitOptions.RemoveEmptyEntries)[0];
			}
		}
		return bundle;
	}

	public static string GetApplicationName()
	{
		if (app == string.Empty)
		{
			TextAsset textAsset = Resources.Load("WebPlayerVersion") as TextAsset;
			if (textAsset != null)
			{
				// App name is the second non-empty line, so the file needs at least two.
				app = textAsset.text.Split(new string[1]
				{
					"\n"
				}, StringSplitOptions.RemoveEmptyEntries)[1];
			}
		}
		return app;
	}

	public static ulong GetStorageFreeSpace()
	{
		return 0uL;
	}
}
