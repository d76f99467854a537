using System;
using System.Collections;
using UnityEngine;
using UnityHelpers;

public class GetTimeStamp : MonoSingleton<GetTimeStamp>
{
	#region fields

	public static string configPath = "GetTimeStampConfig";

	private bool isSynnchronized;
	private bool synchronizeInProgress;
	private GetTimeStampConfig config;
	private System.Diagnostics.Stopwatch stopWatch;

	/// <summary>
	/// Both times start as local now, so Now is usable before any sync.
	/// </summary>
	private DateTime timeStamp = DateTime.Now;

	private DateTime localTimeStamp = DateTime.Now;

	/// <summary>
	/// Stays -1 until the first successful server reply.
	/// </summary>
	private long _timestamp = -1;

	#endregion

	#region properties

	public bool IsSync { get { return isSynnchronized; } }

	public DateTime TimeStamp { get { return timeStamp; }	}

	public long RawTimeStamp { get { return _timestamp; } }

	public DateTime Now
	{
		get
		{
			// While unsynchronized, this returns the local time captured at the last Refresh. Once
			// synced, local elapsed time is added to the server time: a server time of 12:00:00
			// received at local 09:00:00 gives 12:00:05 at local 09:00:05.
			return ( !isSynnchronized ) ?
				timeStamp : timeStamp.Add( DateTime.Now.Subtract(localTimeStamp) );
		}
	}

	#endregion

	#region methods

	public static DateTime UnixTimeStampToDateTime( double unixTimeStamp )
    {
        // Unix timestamp is seconds past epoch
        System.DateTime dtDateTime = new DateTime(1970,1,1,0,0,0,0);
        // The epoch is built with Unspecified kind, which ToLocalTime treats as UTC, so 0 becomes
        // the epoch in the device's time zone.
        return dtDateTime.AddSeconds(unixTimeStamp).ToLocalTime();
    }

	protected override void Awake()
	{
		base.Awake();
	}

	public void Refresh()
	{
		// Prevents a second request from starting while one is pending.
		if ( synchronizeInProgress ) return;

		// SyncLocalTime clears isSynnchronized, which SyncServerTime requires before it sends a
		// request.
		SyncLocalTime();
		SyncServerTime();
	}

	public static void SaveTimeStampForKey( DateTime timeStamp, string key )
	{
		// ToBinary packs ticks and DateTimeKind into one long, which is stored as text under
		// "_ts_" plus the key.
		Galnovia.PersistentData.SetString( "_ts_" + key, timeStamp.ToBinary().ToString(), true );
		Galnovia.PersistentData.Save();
	}

	public static DateTime GetTimeStampForKey( string key )
	{
		string timeString = Galnovia.PersistentData.GetString( "_ts_" + key, string.Empty, Galnovia.PersistentData.StartTrackMode.encrypted );
		// A missing key yields default(DateTime), which is 0001-01-01; stored text that is not a
		// valid long makes long.Parse throw.
		return string.IsNullOrEmpty(timeString) ? default(DateTime) : DateTime.FromBinary( long.Parse(timeString) );
	}

	public static DateTime Floor( DateTime dateTime, TimeSpan interval )
	{
		// Removes the remainder of the ticks; with a one-hour interval, 10:47 becomes 10:00.
		return dateTime.AddTicks(-(dateTime.Ticks % interval.Ticks));
	}
	
	public static DateTime Ceiling(DateTime dateTime, TimeSpan interval)
	{
		// Adds the distance to the next boundary: 10:47 becomes 11:00, and an exact boundary such
		// as 10:00 also moves a full interval, to 11:00.
		return dateTime.AddTicks(interval.Ticks - (dateTime.Ticks % interval.Ticks));
	}
	public static DateTime Round(DateTime dateTime, TimeSpan interval)
	{
		// Half the interval, rounded up in ticks. With one hour, 10:29 plus 30 minutes is 10:59,
		// and subtracting the 59-minute remainder gives 10:00, while 10:30 gives 11:00.
		var halfIntervalTicks = ( ( interval.Ticks + 1 ) >> 1 );
		
		return dateTime.AddTicks(halfIntervalTicks - ( ( dateTime.Ticks + halfIntervalTicks ) % interval.Ticks ));
	}

	public override void Init()
	{
		// The asset must load before Refresh, because SyncServerTime reads config.url.
		config = Resources.Load( configPath ) as GetTimeStampConfig;
		Refresh();
		DontDestroyOnLoad(gameObject);
	}

	void OnApplicationPause(bool pause)
	{
		if ( pause == false )
		{
			Refresh();
		}
	}

	private void SyncLocalTime()
	{
		timeStamp = DateTime.Now;
		localTimeStamp = DateTime.Now;
		isSynnchronized = false;
	}

	private void SyncServerTime()
	{
		if ( !isSynnchronized && !synchronizeInProgress)
		{
			// Times the request so that WaitForRequest can reject replies slower than 3 seconds.
			stopWatch = new System.Diagnostics.Stopwatch();
			stopWatch.Start();
			synchronizeInProgress = true;
			GET(config.url);
		}
	}

	private void HandleServerTimeStamp(DateTime newTimeStamp, long unixTimeStampL)
	{
		_timestamp = unixTimeStampL;
		synchronizeInProgress = false;
		timeStamp = newTimeStamp;
		localTimeStamp = DateTime.Now;
		isSynnchronized = true;
        // Also passes the raw seconds to DailyChallengeController before notifying listeners.
        DailyChallengeController.serverTimestamp = unixTimeStampL;
		Evt.Dispatch("timeStampSync");
	}

	private void GET( string url )
	{
		StartCoroutine( WaitForRequest(new WWW( url ) ) );
	}

	IEnumerator WaitForRequest(WWW www)
	{
		yield return www;
		stopWatch.Stop();
		// check for errors or timeout
		if (www.error == null && stopWatch.ElapsedMilliseconds < 3000 )
		{
			long unixTimeStampL = 0;
			// The body must be an integer count of seconds; any other text leads to the 1-second
			// retry.
			bool success = long.TryParse( www.text, out unixTimeStampL );
			if ( success )
			{
				HandleServerTimeStamp( UnixTimeStampToDateTime(unixTimeStampL), unixTimeStampL );
			}
			else
			{
				yield return new WaitForSeconds(1);
				RefreshOnFail();
			}

		}
		else
		{
			yield return new WaitForSeconds(1);
			RefreshOnFail();
		}
	}

	private void RefreshOnFail()
	{
		// The flag must be cleared first, or the guard in Refresh and SyncServerTime would block
		// the retry.
		synchronizeInProgress = false;
		Refresh();
	}


	public override void OnDestroy()
	{
		base.OnDestroy();
	}
    #endregion	
}
