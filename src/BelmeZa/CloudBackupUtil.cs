namespace BelmeZa
{
	public static class CloudBackupUtil
	{
		public static void SetNoBackupFlag(string a_Path)
		{
			// The "do not back up" file flag exists on iOS only, so on this platform there is nothing to set.
		}
	}
}
