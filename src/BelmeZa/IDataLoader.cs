/*
 * Contract Data uses to load assets and scenes, with a MonoBehaviour to host coroutines.
 */
using UnityEngine;
using System.Collections;

namespace BelmeZa
{
	public interface IDataLoader
	{
		MonoBehaviour GetInstance();
		
		IEnumerator	LoadResources(RData	data);
		
		IEnumerator	LoadLevel(RData	data);

		Object	GetResources(RData	data);
	}
}
