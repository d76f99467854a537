/*
 * Gathers extension helpers in three groups: reflection access by name, camel-case to spaced text,
 * and rate-limited invocation. The rate limits are keyed by a string and timed by the clock from
 * GetTimeStamp. Each rate-limit helper reads the last stored time for its key, decides whether
 * enough time has passed, saves a new time and runs the action. While the clock is not
 * synchronised they decline. They can also register a one-shot "timeStampSync" listener that
 * retries once sync happens.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityHelpers;
using Action = System.Action;

public static class SystemExtensions
{
	/// <summary>
	/// Fields win over properties. A field whose value isn't a T falls through to a same-named
	/// property. A missing name, a null value or a mismatched type yields default(T) instead of an
	/// exception.
	/// </summary>
	public static T GetValue<T>(this object obj, string propertyName)
	{
		Type type = obj.GetType();
		FieldInfo field = type.GetField(propertyName);
		if (field != null)
		{
			object value = field.GetValue(obj);
			if (value is T)
			{
				return (T)value;
			}
		}
		PropertyInfo property = type.GetProperty(propertyName);
		if (property != null)
		{
			object value2 = property.GetValue(obj, null);
			if (value2 is T)
			{
				return (T)value2;
			}
		}
		return default(T);
	}

	public static void SetValue<T>(this object obj, string propertyName, T value)
	{
		Type type = obj.GetType();
		FieldInfo field = type.GetField(propertyName);
		if (field != null)
		{
			field.SetValue(obj, value);
			return;
		}
		PropertyInfo property = type.GetProperty(propertyName);
		if (property != null)
		{
			property.SetValue(obj, value, null);
		}
	}

	public static void Invoke(this object obj, string methodName, params object[] list)
	{
		// Only non-public instance methods are searched, so a public method of that name isn't
		// found and the call quietly does nothing; several non-public overloads with the name make
		// GetMethod throw an ambiguity exception.
		MethodInfo method = obj.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
		if (method != null)
		{
			method.Invoke(obj, new System.Collections.ArrayList(list).ToArray());
		}
	}

	public static string ToSentenceCase(this string str)
	{
		if (str.Length == 0)
		{
			return str;
		}
		char[] array = str.ToCharArray();
		array[0] = char.ToUpper(str[0]);
		str = new string(array);
		// Example: "maxAmmoCount" becomes "Max ammo count"; only lowercase-then-uppercase pairs
		// split, so "HTTPServer" is left unchanged.
		return Regex.Replace(str, "[a-z][A-Z]", (Match m) => m.Value[0] + " " + char.ToLower(m.Value[1]));
	}

	public static string ToTitleCase(this string str)
	{
		if (str.Length == 0)
		{
			return str;
		}
		char[] array = str.ToCharArray();
		array[0] = char.ToUpper(str[0]);
		str = new string(array);
		// Same split as ToSentenceCase but keeps the capital: "maxAmmoCount" becomes "Max Ammo
		// Count".
		return Regex.Replace(str, "[a-z][A-Z]", (Match m) => m.Value[0] + " " + m.Value[1]);
	}

	/// <summary>
	/// Answers whether InvokeNoMoreOftenThan would run right now without saving a time stamp, so
	/// repeated checks don't restart the interval; a key with no stored time counts as first use.
	/// </summary>
	public static bool CheckIfCanInvokeNoMoreOftenThan(string key, TimeSpan oftenThan, bool invokeFirstTime = true)
	{
		if (!MonoSingleton<GetTimeStamp>.instance.IsSync)
		{
			return false;
		}
		DateTime now = MonoSingleton<GetTimeStamp>.instance.Now;
		DateTime timeStampForKey = GetTimeStamp.GetTimeStampForKey(key);
		if (timeStampForKey == default(DateTime))
		{
			if (invokeFirstTime)
			{
				return true;
			}
			return false;
		}
		TimeSpan timeSpan = now.Subtract(timeStampForKey);
		// Example: with oftenThan one hour and a stamp of 10:00, at 10:59 nothing is allowed,
		// while at exactly 11:00 the span equals oftenThan and the call is allowed.
		if (timeSpan.CompareTo(oftenThan) >= 0)
		{
			return true;
		}
		return false;
	}

	public static bool InvokeNoMoreOftenThan(this Action action, string key, TimeSpan oftenThan, bool registerEvent = false, bool invokeFirstTime = true)
	{
		if (action == null)
		{
			DDebug.LogError("action is null");
			return false;
		}
		if (!MonoSingleton<GetTimeStamp>.instance.IsSync)
		{
			if (registerEvent)
			{
				// onEvent is assigned null first so the anonymous method can capture its own
				// delegate and unregister it.
				EvtDelegate onEvent = null;
				onEvent = delegate
				{
					InvokeNoMoreOftenThan(action, key, oftenThan);
					// Unregistering inside the listener is deferred by EvtBase until the dispatch
					// ends, and keeps the retry from running on later syncs.
					EvtBase<EvtDelegate>.Unregister("timeStampSync", onEvent);
				};
				EvtBase<EvtDelegate>.Register("timeStampSync", onEvent);
			}
			return false;
		}
		DateTime now = MonoSingleton<GetTimeStamp>.instance.Now;
		DateTime timeStampForKey = GetTimeStamp.GetTimeStampForKey(key);
		if (timeStampForKey == default(DateTime))
		{
			// First use stores the stamp even when invokeFirstTime is false, so the first real run
			// waits a full interval from here.
			GetTimeStamp.SaveTimeStampForKey(now, key);
			if (invokeFirstTime)
			{
				action();
				return true;
			}
			return false;
		}
		TimeSpan timeSpan = now.Subtract(timeStampForKey);
		if (timeSpan.CompareTo(oftenThan) >= 0)
		{
			// The stamp moves to now, not to the old stamp plus the interval, so a late call
			// pushes the next allowed time later too.
			GetTimeStamp.SaveTimeStampForKey(now, key);
			action();
			return true;
		}
		return false;
	}

	public static bool InvokeDaily(this Action action, string key, bool registerEvent = false, bool invokeFirstTime = true)
	{
		if (action == null)
		{
			DDebug.LogError("action is null");
			return false;
		}
		if (!MonoSingleton<GetTimeStamp>.instance.IsSync)
		{
			if (registerEvent)
			{
				EvtDelegate onEvent = null;
				onEvent = delegate
				{
					InvokeDaily(action, key);
					EvtBase<EvtDelegate>.Unregister("timeStampSync", onEvent);
				};
				EvtBase<EvtDelegate>.Register("timeStampSync", onEvent);
			}
			return false;
		}
		DateTime now = MonoSingleton<GetTimeStamp>.instance.Now;
		DateTime timeStampForKey = GetTimeStamp.GetTimeStampForKey(key);
		if (timeStampForKey == default(DateTime))
		{
			GetTimeStamp.SaveTimeStampForKey(now, key);
			if (invokeFirstTime)
			{
				action();
				return true;
			}
			return false;
		}
		// Only the day-of-year of the two times is compared, so 23:59 and 00:01 the next day count
		// as different days and crossing midnight is enough.
		if (now.DayOfYear != timeStampForKey.DayOfYear)
		{
			GetTimeStamp.SaveTimeStampForKey(now, key);
			action();
			return true;
		}
		return false;
	}

	/// <summary>
	/// The stored stamp is the start of the current window: Floor(now, timeSpan) plus
	/// startingOffset, moved back one timeSpan if that lands after now. The action then runs again
	/// once now is a full timeSpan past that stamp.
	/// </summary>
	public static bool InvokeOnceInTimeSpan(this Action action, string key, TimeSpan timeSpan, TimeSpan startingOffset, bool registerEvent = false)
	{
		if (action == null)
		{
			DDebug.LogError("action is null");
			return false;
		}
		if (!MonoSingleton<GetTimeStamp>.instance.IsSync)
		{
			if (registerEvent)
			{
				EvtDelegate onEvent = null;
				onEvent = delegate
				{
					InvokeOnceInTimeSpan(action, key, timeSpan, startingOffset);
					EvtBase<EvtDelegate>.Unregister("timeStampSync", onEvent);
				};
				EvtBase<EvtDelegate>.Register("timeStampSync", onEvent);
			}
			return false;
		}
		DateTime now = MonoSingleton<GetTimeStamp>.instance.Now;
		DateTime dateTime = GetTimeStamp.GetTimeStampForKey(key);
		bool flag = false;
		// On first use the action runs at once; the stamp saved here is recomputed and saved again
		// in the branch below.
		if (dateTime == default(DateTime))
		{
			flag = true;
			DateTime dateTime2 = GetTimeStamp.Floor(now, timeSpan);
			dateTime = dateTime2.Add(startingOffset);
			GetTimeStamp.SaveTimeStampForKey(dateTime, key);
		}
		if (flag || now.Subtract(dateTime).CompareTo(timeSpan) >= 0)
		{
			dateTime = GetTimeStamp.Floor(now, timeSpan).Add(startingOffset);
			if (dateTime > now)
			{
				// Example: with a 24 h span, if Floor(now, timeSpan) plus startingOffset is 06:00
				// today while now is 03:00, the stamp becomes 06:00 yesterday, so the next run is
				// allowed from 06:00 today.
				dateTime = dateTime.Subtract(timeSpan);
			}
			GetTimeStamp.SaveTimeStampForKey(dateTime, key);
			action();
			return true;
		}
		return false;
	}
}
