/*
 * Contract for a load generator: spawn objects, then bracket each FPS sample.
 */
using System;
using System.Collections;

namespace BelmeZa
{
	public interface IQualityTester
	{
		IEnumerator	GenerateObjects(Action<float> a_TimeToProcess);
		void		StartTest();
		void		StopTest();
	}
}
