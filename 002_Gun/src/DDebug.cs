/*
 * Wraps Unity logging by prefixing each message with its tag and also sends the tag-only error to
 * Crashlytics. It derives a build timestamp from the executing assembly's version numbers.
 */
using UnityEngine;
using System.Reflection;
using System;

public static class DDebug
{
	private const int bufferCapacity = 100000;

	private const bool logsEnabled = true;
	private const bool logAll = true;


	static LogTags[] enabledTags = new LogTags[]{ LogTags.firebase, LogTags.firebaseDb };

	public static void Log(object message, LogTags tag = LogTags.defaultTag)
	{
		string s = tag + ": " + message.ToString();

		Debug.Log(s);
	}
	
	public static void LogWarning(object message, LogTags tag = LogTags.defaultTag)
	{
		string s = tag + ": " + message.ToString();
		
		Debug.LogWarning(s);
	}

	public static void LogWarning(object message, UnityEngine.Object context, LogTags tag = LogTags.defaultTag)
	{
		string s = tag + ": " + message.ToString();
		
		Debug.LogWarning(s, context);
	}
	
	public static void LogError(object message, LogTags tag = LogTags.defaultTag)
	{
		string s = tag + ": " + message.ToString();

		Debug.LogError(s);
		// Only this overload forwards to Crashlytics. The context overload appends the build
		// timestamp instead.
		Fabric.Crashlytics.Crashlytics.Log(s);
	}
	public static void LogError(object message, UnityEngine.Object context, LogTags tag = LogTags.defaultTag)
	{
		string s = tag + ": " + message.ToString() + " Build(" + GetBuildDate()+")";
		
		Debug.LogError(s, context);
	}

	public static void LogException(System.Exception exception)
	{
		// Only the message is kept, with the build timestamp added, in a new Exception.
		exception = new Exception(exception.Message + " Build(" + GetBuildDate()+")");

		Debug.LogException(exception);
	}


	public static string GetBuildDate()
	{
		Version v = Assembly.GetExecutingAssembly().GetName().Version;
		System.DateTime dtDateTime = new DateTime(2000, 1, 1, 0, 0, 0);
		// Treats the version's Build as days and its Revision as two-second steps after the base
		// date. For example, Build 3 with Revision 900 gives three days and 30 minutes later.
		TimeSpan ts = new TimeSpan(v.Build, 0, 0, v.Revision * 2);
		System.DateTime d = dtDateTime.Add(ts);
		
		// Formats as Day.Month.Year Hour:Minute with no zero padding, so five past nine prints as
		// 9:5.
		return d.Day.ToString() + "." + d.Month.ToString() + "." + d.Year.ToString() + " " + d.Hour.ToString() + ":" + d.Minute.ToString();
	}
	
	public static DateTime GetBuildDateAsDateTime()
	{
		Version v = Assembly.GetExecutingAssembly().GetName().Version;
		System.DateTime dtDateTime = new DateTime(2000, 1, 1, 0, 0, 0);
		TimeSpan ts = new TimeSpan(v.Build, 0, 0, v.Revision * 2);
		System.DateTime d = dtDateTime.Add(ts);
		return d;
	}

	public static int GetSecondsFrom1970ToBuildDate()
	{
		var date = GetBuildDateAsDateTime();
		TimeSpan t = date - new DateTime(1970, 1, 1);
		// Gives the seconds from 1970 to the build time, truncated to int. No time-zone conversion
		// is applied.
		int secondsSince = (int)t.TotalSeconds;

		return secondsSince;
	}
}
