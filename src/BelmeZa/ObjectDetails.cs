/*
 * Formats an object entry as one indented text line of type, name and instance id, adding the byte
 * count only when Memory has a value.
 */
using System;

namespace BelmeZa
{
   public class ObjectDetails : Details
   {
		string mName;
		int mInstanceId;

		public ObjectDetails()
      {
      }

		public override string ToString()
		{
			// The id prints as eight hex digits, so 255 shows as 0x000000FF.
			if(Memory.HasValue)
				return string.Format("    {0}: {1}, 0x{2:X8}, {3:N0} bytes", Type, mName, mInstanceId, Memory);
			
			return string.Format("    {0}: {1}, 0x{2:X8}", Type, mName, mInstanceId);
		}

		public string Name
		{
			get { return mName; }
			internal set	{ mName = value; }
		}

		public int InstanceId
		{
			get { return mInstanceId; }
			internal set	{ mInstanceId = value; }
		}
	}
}
