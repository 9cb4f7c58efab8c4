/*
 * Lets an enum member carry an RData, built once from path, name and type; ToRData returns it, or
 * null when the member lacks the attribute.
 */
using System;
using ObreVik;
using UnityEngine;

namespace BelmeZa
{
	public class ERDataAttribute : Attribute
	{
		public RData mRData;

		public ERDataAttribute(string path, string name, Type type)
		{
			this.mRData = new RData(path, name, type);
		}
	}

	public static class ERDataUtil
	{
		public static RData ToRData(this Enum aEnumeration)
		{
			ERDataAttribute lAttribute = aEnumeration.GetAttribute<ERDataAttribute>();
			if(lAttribute != null)
			{
				return lAttribute.mRData;
			}
			return null;
		}
	}

}
