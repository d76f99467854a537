/*
 * Tracks the next weapon trial mission as a stored deadline. With DailyChallengeController synced,
 * ResetTimer writes current time plus an interval under both the server key and the local key.
 * Without sync, it drops the server key and writes only the local one. TimeUntilNextMission
 * subtracts the matching current time from the active deadline; the server deadline is used only
 * while its key exists and the controller is synced.
 */
using UnityEngine;

public class WeaponTrialMissionTimer : MonoBehaviour 
{
	public const string SERVER_TIMESTAMP_KEY = "WeaponTrialMissionTimer.ServerTimestamp";
	public const string LOCAL_TIMESTAMP_KEY = "WeaponTrialMissionTimer.LocalTimestamp";

	/// <summary>
	/// A value of -1 marks the cached server deadline as not yet read; the setter and ResetTimer
	/// keep it in step with storage.
	/// </summary>
	private static long _cachedServerTimestamp = -1;
	public const int timeToFirstMission = 0;

	public static long TimeUntilNextMission
	{
		get
		{ 
			if(UseServerTimeStamp) {
				// The result is clamped to the range 0 to WeaponTrialTimeToNextMission: a deadline
				// of 1000, a time of 400 and a limit of 3600 give 600, while a time of 1200 gives
				// 0.
				return Mathf.Clamp((int)(ActiveTimestamp - DailyChallengeController.serverTime), 0, UserPreferences.WeaponTrialTimeToNextMission);
			}
			return Mathf.Clamp((int)(ActiveTimestamp - DailyChallengeController.localTime), 0, UserPreferences.WeaponTrialTimeToNextMission);
		}
	}

	private static long ActiveTimestamp
	{
		get
		{
			if (UseServerTimeStamp) {
				return ServerTimestamp;
			} else { 
				if (Galnovia.PersistentData.HasKey (LOCAL_TIMESTAMP_KEY)) {
					return LocalTimestamp;
				} else {
					// With no local deadline stored, the timer is first reset to the first-mission
					// interval. This call returns now plus the next-mission interval, and later
					// calls read the stored value.
					ResetTimer (UserPreferences.WeaponTrialTimeToFirstMission);
					if (DailyChallengeController.isSync) {
						return DailyChallengeController.serverTime + UserPreferences.WeaponTrialTimeToNextMission;
					} else {
						return DailyChallengeController.localTime + UserPreferences.WeaponTrialTimeToNextMission;
					}
				}
			}
		}
	}
	private static bool UseServerTimeStamp
	{
		get
		{
			return Galnovia.PersistentData.HasKey(SERVER_TIMESTAMP_KEY) && DailyChallengeController.isSync;
		}
	}

	private static long ServerTimestamp{
		get{ 
			if(_cachedServerTimestamp < 0)
			{
				_cachedServerTimestamp = Galnovia.PersistentData.GetLong(SERVER_TIMESTAMP_KEY, long.MaxValue, Galnovia.PersistentData.StartTrackMode.encrypted);
			}
			return _cachedServerTimestamp;
		}
		set{
			Galnovia.PersistentData.SetLong(SERVER_TIMESTAMP_KEY, value);
			_cachedServerTimestamp = value;
		}
	}

	private static long LocalTimestamp{
		get{ 
			return Galnovia.PersistentData.GetLong(LOCAL_TIMESTAMP_KEY, long.MaxValue, Galnovia.PersistentData.StartTrackMode.encrypted);
		}
		set{
			Galnovia.PersistentData.SetLong(LOCAL_TIMESTAMP_KEY, value);
		}
	}

	public static void ResetTimer()
	{
		ResetTimer(UserPreferences.WeaponTrialTimeToNextMission);
	}

	public static void ResetTimer(int timeUntilNextMission)
	{
		if (DailyChallengeController.isSync)
		{
			ServerTimestamp = DailyChallengeController.serverTime + timeUntilNextMission;
			LocalTimestamp = DailyChallengeController.localTime + timeUntilNextMission;
		}
		else
		{
			Galnovia.PersistentData.DeleteKey(SERVER_TIMESTAMP_KEY);
			_cachedServerTimestamp = -1;
			LocalTimestamp = DailyChallengeController.localTime + timeUntilNextMission;
		}
	}

	public static void ResetTimerFirstTime()
	{
		if(!Galnovia.PersistentData.HasKey(LOCAL_TIMESTAMP_KEY)){
			// timeToFirstMission is 0, so a first reset makes the mission available at once.
			ResetTimer(timeToFirstMission);
		}
	}
}
