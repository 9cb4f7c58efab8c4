/*
 * Keeps one static table that maps each event name to a single multicast delegate, shared by every
 * caller for the whole process. AddListener combines a handler into that name's delegate.
 * RemoveListener takes the handler out and drops the name once no handlers remain. Broadcast casts
 * the stored delegate to Action or Action<T> and invokes it, and does nothing for a name that has
 * no listeners.
 */
using System;
using System.Collections.Generic;

namespace BelmeZa
{
	/// <summary>
	/// Named events: listeners are added and removed by event name, and a broadcast calls every
	/// listener of that name with its argument, if any.
	/// </summary>
	public static class Messenger
	{
		static Dictionary<string, Delegate> m_EventTable = new Dictionary<string, Delegate>();

		public static void AddListener(string aEventType, Action aHandler)
		{
			Add(aEventType, aHandler);
		}

		public static void AddListener<T>(string aEventType, Action<T> aHandler)
		{
			Add(aEventType, aHandler);
		}

		public static void RemoveListener(string aEventType, Action aHandler)
		{
			Remove(aEventType, aHandler);
		}

		public static void RemoveListener<T>(string aEventType, Action<T> aHandler)
		{
			Remove(aEventType, aHandler);
		}

		public static void Broadcast(string aEventType)
		{
			Delegate lHandlers;
			if (m_EventTable.TryGetValue(aEventType, out lHandlers))
			{
				((Action)lHandlers)();
			}
		}

		public static void Broadcast<T>(string aEventType, T aArg)
		{
			Delegate lHandlers;
			if (m_EventTable.TryGetValue(aEventType, out lHandlers))
			{
				((Action<T>)lHandlers)(aArg);
			}
		}

		static void Add(string aEventType, Delegate aHandler)
		{
			Delegate lHandlers;
			m_EventTable.TryGetValue(aEventType, out lHandlers);
			// Adding a handler of another delegate type under a name already in use makes
			// Delegate.Combine throw, and a handler added twice runs twice per broadcast.
			m_EventTable[aEventType] = Delegate.Combine(lHandlers, aHandler);
		}

		static void Remove(string aEventType, Delegate aHandler)
		{
			Delegate lHandlers;
			if (m_EventTable.TryGetValue(aEventType, out lHandlers))
			{
				lHandlers = Delegate.Remove(lHandlers, aHandler);
				if (lHandlers == null)
				{
					m_EventTable.Remove(aEventType);
				}
				else
				{
					m_EventTable[aEventType] = lHandlers;
				}
			}
		}
	}
}
