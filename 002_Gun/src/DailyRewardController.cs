/*
 * Gates a daily reward behind a 4-hour wait, measured as the elapsed seconds that
 * localOrServerTime reports since its saved timestamp. SaveDailyTime starts the wait, CheckDaily
 * opens the reward once it has passed, and TimeLabel shows what remains.
 */
using UnityEngine;
using UnityEngine.Assertions;

public class DailyRewardController : MonoBehaviour {

	const int WAIT_TIME_SECONDS = 4 * 60 * 60; //4hrs

	public static long SecondsTillNextDailyReward { get { return 14400 - localOrServerTime.WaitTime; } }

	public static LocalOrServerTime localOrServerTime = new LocalOrServerTime("dailyRewardTimeLocal",
	                                                                 "dailyRewardTimeServer");
	
	public static void SaveDailyTime(){
		localOrServerTime.SaveTimeStamp();
	}
	
	public static bool CheckDaily(){
		if (localOrServerTime.WaitTime > 4 * 60 * 60){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Remaining time floors at zero and shows as hours:minutes:seconds, so 3725 s reads 01:02:05.
	/// </summary>
	public static string TimeLabel(){
		long time = 4 * 60 * 60 - localOrServerTime.WaitTime;
		if (time < 0) time = 0;

		string timeLabel = string.Format ("{0:00}:{1:00}:{2:00}",
		                                  time / 3600,
		                                  time / 60 % 60,
		                                  time % 60
		                                  
		                                  );
		return timeLabel;
	}
	
	public static void ResetTimer(){
		localOrServerTime.ResetTimeStamps();
	}
}
