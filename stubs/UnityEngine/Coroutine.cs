// Stand-in for the Unity engine: coroutines and what they can wait on. A started coroutine runs at once up
// to its first yield; each frame resumes those whose wait is over. They belong to the behaviour that
// started them and stop with it; a stopped coroutine is never done, so whoever waits on it waits forever.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_Name;
		internal object m_Wait;
		internal int m_ResumeFrame;
		internal float m_ResumeTime;
		internal bool m_Done;
		internal bool m_Stopped;
		internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float a_Seconds)
		{
			m_Seconds = a_Seconds;
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }

		/// <summary>
		/// Only 0 or 1 here, whereas Unity also reports progress while the operation runs.
		/// </summary>
		public float progress
		{
			get { return isDone ? 1f : 0f; }
		}
	}

	internal static class Scheduler
	{
		static readonly List<Coroutine> s_Running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour a_Owner, IEnumerator a_Routine, string a_Name)
		{
			if (!a_Owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + a_Owner.name + "' is inactive!");
				return null;
			}
			Coroutine lCoroutine = new Coroutine { m_Owner = a_Owner, m_Routine = a_Routine, m_Name = a_Name };
			s_Running.Add(lCoroutine);
			Advance(lCoroutine);
			return lCoroutine;
		}

		internal static void Stop(MonoBehaviour a_Owner, string a_Name)
		{
			foreach (Coroutine lCoroutine in s_Running.ToArray())
			{
				if (ReferenceEquals(lCoroutine.m_Owner, a_Owner) && (a_Name == null || lCoroutine.m_Name == a_Name))
				{
					lCoroutine.m_Stopped = true;
					s_Running.Remove(lCoroutine);
				}
			}
		}

		internal static void Clear()
		{
			foreach (Coroutine lCoroutine in s_Running)
				lCoroutine.m_Stopped = true;
			s_Running.Clear();
		}

		/// Resumes, once this frame, every coroutine whose wait is over.
		internal static void Step()
		{
			foreach (Coroutine lCoroutine in s_Running.ToArray())
			{
				if (!lCoroutine.m_Stopped && !lCoroutine.m_Done && Ready(lCoroutine))
					Advance(lCoroutine);
			}
		}

		static bool Ready(Coroutine a_Coroutine)
		{
			object lWait = a_Coroutine.m_Wait;
			if (lWait is Coroutine)
				return false;
			if (lWait is WWW)
				return ((WWW)lWait).isDone;
			if (lWait is AsyncOperation)
				return ((AsyncOperation)lWait).isDone;
			if (lWait is WaitForSeconds)
				return Time.time >= a_Coroutine.m_ResumeTime;
			return Time.frameCount >= a_Coroutine.m_ResumeFrame;
		}

		static void Advance(Coroutine a_Coroutine)
		{
			bool lMoved;
			try
			{
				lMoved = a_Coroutine.m_Routine.MoveNext();
			}
			catch (Exception lException)
			{
				Debug.LogException(lException, a_Coroutine.m_Owner);
				lMoved = false;
			}
			if (a_Coroutine.m_Stopped)
				return;
			if (!lMoved)
			{
				Finish(a_Coroutine);
				return;
			}
			object lWait = a_Coroutine.m_Routine.Current;
			a_Coroutine.m_Wait = lWait;
			a_Coroutine.m_ResumeFrame = Time.frameCount + 1;
			if (lWait is WaitForSeconds)
			{
				a_Coroutine.m_ResumeTime = Time.time + ((WaitForSeconds)lWait).m_Seconds;
			}
			else if (lWait is Coroutine)
			{
				Coroutine lOther = (Coroutine)lWait;
				if (lOther.m_Done)
					a_Coroutine.m_Wait = null;
				else
					lOther.m_Waiters.Add(a_Coroutine);
			}
		}

		static void Finish(Coroutine a_Coroutine)
		{
			a_Coroutine.m_Done = true;
			s_Running.Remove(a_Coroutine);
			foreach (Coroutine lWaiter in a_Coroutine.m_Waiters.ToArray())
			{
				if (!lWaiter.m_Stopped && ReferenceEquals(lWaiter.m_Wait, a_Coroutine))
				{
					lWaiter.m_Wait = null;
					Advance(lWaiter);
				}
			}
			a_Coroutine.m_Waiters.Clear();
		}
	}
}
