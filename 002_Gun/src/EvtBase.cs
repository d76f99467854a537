/*
 * Holds, for each delegate type DT, a static map from event name to listener list, and shields
 * that list from changes while it is being walked. Enumerate raises a counter for the length of an
 * iteration, and Register and Unregister calls made meanwhile are queued rather than applied. When
 * the counter returns to zero, the duringEnumerate setter replays queued removals first, then
 * queued additions.
 */
using System.Collections.Generic;

public class EvtBase<DT>
{
	private class EventPair
	{
		public string eventName;

		public DT listener;
	}

	private static Dictionary<string, List<DT>> listeners = new Dictionary<string, List<DT>>();

	private static List<EventPair> toRegister = new List<EventPair>();

	private static List<EventPair> toUnregister = new List<EventPair>();

	private static int _duringEnumerate = 0;

	private static int duringEnumerate
	{
		get
		{
			return _duringEnumerate;
		}
		set
		{
			_duringEnumerate = value;
			if (_duringEnumerate == 0)
			{
				// Removals run before additions, so a listener removed and then re-added during
				// one dispatch ends up registered.
				foreach (EventPair item in toUnregister)
				{
					Unregister(item.eventName, item.listener);
				}
				toUnregister.Clear();
				foreach (EventPair item2 in toRegister)
				{
					Register(item2.eventName, item2.listener);
				}
				toRegister.Clear();
			}
		}
	}

	public static void Register(string eventName, DT listener)
	{
		// A counter rather than a flag lets dispatches nest; queued changes apply only when the
		// outermost one ends.
		if (_duringEnumerate > 0)
		{
			EventPair item = new EventPair
			{
				eventName = eventName,
				listener = listener
			};
			toRegister.Add(item);
			return;
		}
		List<DT> value;
		if (!listeners.TryGetValue(eventName, out value))
		{
			value = new List<DT>();
			listeners.Add(eventName, value);
		}
		if (!value.Contains(listener))
		{
			value.Add(listener);
		}
	}

	public static void Unregister(string eventName, DT listener)
	{
		if (_duringEnumerate > 0)
		{
			EventPair item = new EventPair
			{
				eventName = eventName,
				listener = listener
			};
			toUnregister.Add(item);
		}
		else
		{
			List<DT> value;
			if (listeners.TryGetValue(eventName, out value))
			{
				value.Remove(listener);
			}
		}
	}

	protected static IEnumerable<DT> Enumerate(string eventName)
	{
		List<DT> list;
		duringEnumerate++;
		try
		{
			if (listeners.TryGetValue(eventName, out list))
			{
				for (int i = list.Count - 1; i >= 0; i--)
				{
					yield return list[i];
				}
			}
		}
		finally
		{
			// Reached when the enumeration ends or is disposed early, including when a listener throws.
			duringEnumerate--;
		}
	}
}
