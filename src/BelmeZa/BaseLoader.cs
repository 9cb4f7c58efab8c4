/*
 * Default IDataLoader that Data puts on a hidden, persistent GameObject when no loader is
 * registered; it loads assets from Resources by ResourcesName and type, and scenes by name.
 */
using System.Collections.Generic;
using System.Collections;
using System;

using UnityEngine;

namespace BelmeZa
{
	class BaseLoader : MonoBehaviour, IDataLoader
	{
		public MonoBehaviour GetInstance()
		{
			return this;
		}
		public IEnumerator LoadResources(RData data)
		{
			UnityEngine.Object lObject = Resources.Load(data.ResourcesName, data.type);
			
			// The editor hook is used only when Resources finds nothing and a hook is set.
			if(lObject == null && Data.GetObjectInEditor != null)
			{
				lObject = Data.GetObjectInEditor.Invoke(data);
			}
			
			yield return lObject;
		}
		public IEnumerator LoadLevel(RData aData)
		{
			AsyncOperation lAsyncResult = Application.LoadLevelAsync(aData.name);
			yield return lAsyncResult;
		}
		public UnityEngine.Object GetResources(RData a_Data)
		{
			return Resources.Load(a_Data.ResourcesName, a_Data.type);
		}
	}
}
