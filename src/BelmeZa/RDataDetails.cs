/*
 * Holds a resource record with name, path, count and load flag, and renders it as one indented
 * line that ends with (loading...) while Loaded is false.
 */
using System;

namespace BelmeZa
{
   public class RDataDetails : Details
   {
		string mGUID;
		string mName;
		string mPath;
		int mCount;
		bool mLoaded;

		public RDataDetails()
      {
      }

		public override string ToString()
		{
			// Memory ?? 0 cannot fall back here since HasValue was checked; N0 groups digits by
			// the current culture, so a count of 1500 prints as r:1,500 in en-US.
			if(Memory.HasValue)
				return string.Format("    {0}: {1} [{2}], r:{3:N0}, {4:N0} bytes {5}", Type, mName, mPath, mCount, Memory ?? 0, (mLoaded ? "" : "(loading...)") );
			
			return string.Format("    {0}: {1} [{2}], r:{3:N0}, {4}", Type, mName, mPath, mCount, (mLoaded ? "" : "(loading...)"));
		}

		/// <summary>
		/// ToString never prints GUID.
		/// </summary>
		public string GUID
		{
			get { return mGUID; }
			internal set	{ mGUID = value; }
		}

		public string Name
		{
			get { return mName; }
			internal set	{ mName = value; }
		}

		public string Path
		{
			get { return mPath; }
			internal set	{ mPath = value; }
		}

		public int Count
		{
			get { return mCount; }
			internal set	{ mCount = value; }
		}

		public bool Loaded
		{
			get { return mLoaded; }
			internal set	{ mLoaded = value; }
		}
	}
}
