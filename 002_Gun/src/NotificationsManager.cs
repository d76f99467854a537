/*
 * Schedules Android local reminder notifications while the app is paused, and cancels them when it
 * starts or resumes. Awake registers the single channel that every notification uses, then clears
 * any reminders left from before. On pause, RegisterLocalNotifications queues reminders for
 * energy, several timers, daily tasks, gear deals, daily rewards, upgrades and two weeks of
 * retention messages. SendLocalNotification appends each scheduled id to a semicolon-separated
 * string in ObscuredPrefs. CancelAllNotifications reads that string back to cancel each id and
 * then deletes the key, so both methods must keep the same format.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Gun.Features.DailyRewards;
using System;
using System.Collections.Generic;
using Unity.Notifications.Android;
using UnityEngine;
using Random = UnityEngine.Random;

public class NotificationsManager : MonoBehaviour {
	/// <summary>
	/// Seconds in one day, used to space repeated reminders one day apart.
	/// </summary>
	private const int TWENTY_FOUR_HOURS = 86400;
	private const string scheduledNotificationsIds = "scheduledNotificationsIds";
	private const string channelId = "reminders";

	//SOUNDS
	public string notificationSoundName = "notificationReloadSound.wav";

	/// <summary>
	/// The channel must exist before any SendLocalNotification call uses channelId.
	/// </summary>
	void Awake () {
		InitGcm();
		CancelAllNotifications();
	}

	/// <summary>
	/// Pausing cancels first, so rescheduling does not stack new reminders on top of the stored
	/// ids.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus == false) {
			CancelAllNotifications();
		} else {
			CancelAllNotifications();
			RegisterLocalNotifications();
		}
	}

	private void CancelAllNotifications() {
		DDebug.Log("Cancel All Notifications", LogTags.notifications);
		var ids = ObscuredPrefs.GetString(scheduledNotificationsIds, string.Empty);
		// The trailing ';' leaves an empty last entry, and a missing key yields one empty entry;
		// the check skips both.
		foreach (string id in ids.Split(';')) {
			if (!String.IsNullOrEmpty(id)) {
				CancelNotification(id);
			}
		}
		// Deleting the key lets the next round of sends start a fresh id list.
		ObscuredPrefs.DeleteKey(scheduledNotificationsIds);
	}

	/// <summary>
	/// Does nothing until the tutorial is passed. Delays are seconds from now, and most add 5 so
	/// the reminder fires just after the timer runs out.
	/// </summary>
	private void RegisterLocalNotifications() {
		if (!TutorialManager.TutorialPassed())
			return;

		DDebug.Log("Register Local Notifications", LogTags.notifications);

		if (DailyChallengeController.GetCurrentEnergy() <= 0) {
			// Covers the wait for the next unit plus full refill time for the other max-1 units.
			// Example: 300 until next, max 5, 30-minute refill gives 5 + 300 + 4*30*60 = 7505, and
			// the call adds 5 more.
			var energyToGive = 5 + DailyChallengeController.GetTimeUntilNextEnergy() + (DailyChallengeController.GetMaxEnergy() - 1) * DailyChallengeController.oneEnergyRefillTimeInMinutes * 60;
			SendLocalNotification("Major GUN", Localization.Get("PushEnergy", true), (int)(5 + energyToGive), notificationSoundName);
		}

		if (WeaponTrialMissionTimer.TimeUntilNextMission > 0) {
			SendLocalNotification("Major GUN", Localization.Get("weapontrialpush", true), (int)(5 + WeaponTrialMissionTimer.TimeUntilNextMission), notificationSoundName);
		}
		
		if(StarBonusTimeManager.TimeUntilNextBonus > 0) {
			SendLocalNotification("Major GUN", Localization.Get("starbonuspush", true), (int)(5 + StarBonusTimeManager.TimeUntilNextBonus), notificationSoundName);			
        }

        if (DailyRewardController.SecondsTillNextDailyReward > 0) {
            SendLocalNotification("Major GUN", Localization.Get("freeBonusPush", true), (int)(5 + DailyRewardController.SecondsTillNextDailyReward), notificationSoundName);
        }

        if (DailyTaskManager.Instance && DailyTaskManager.Instance.TasksToClaim > 0 ) {
            // Seven reminders, one per day, each set 2 hours before the daily tasks run out.
            // Example: 36000 left gives 5 + 36000 - 7200 = 28805 for day 0.
            for(int i = 0; i < 7; ++i) {
                SendLocalNotification("Major GUN", "Only 2h left to complete daily tasks. Don't miss your bonus", 5 + DailyTaskManager.GetTasksTimeLeft() - 2 * 3600 + i * TWENTY_FOUR_HOURS, notificationSoundName);
            }
        }

        var discounts = PeriodicalPromotions.GetCurrPromos();

        long currTime = DailyChallengeController.localTime;
        foreach (var d in discounts) {
            if (d.baseTradableGoods.Goods.ContainsAnyGears()) {
                // Only deals with more than 40 minutes left get a reminder, timed for when 30
                // minutes remain. Example: 3600 left gives a delay of 1800.
                long timeLeft = d.startTime + d.durationSecs - currTime;
                if (timeLeft > 40 * 60) {
                    SendLocalNotification("Major GUN", d.baseTradableGoods.Goods.Gears[0].gearName + " deal ends in 30min. Don't loose it", (int)timeLeft - 30 * 60, notificationSoundName);
                }
            }
        }
        
        SetDailyRewardReminder();

		var upgrades = DailyChallengeController.GetUpgradesDeliveryTimes();
		if (upgrades != null) {
			// Times are sorted so that any time within 60 of the last notified one shares its
			// reminder. Example: 100, 130 and 200 notify at 100 and 200 only.
			upgrades.Sort();
			long lastNotifatioTime = -1;
			foreach (var ut in upgrades) {
				if (lastNotifatioTime <= 0 || ut - lastNotifatioTime >= 60) {
					SendLocalNotification("Major GUN", Localization.Get("PushUpgradeReady", true), 5 + (int)ut, string.Empty);
					lastNotifatioTime = ut;
				}
			}
		}

		DateTime tomorrow = DateTime.Now.AddDays(1);
		// The first retention reminder falls at the start of the current hour tomorrow. Example:
		// at 14:37 that is 14:00 tomorrow, 84180 seconds away.
		DateTime tomorrowNotificationTime = new DateTime(tomorrow.Year, tomorrow.Month, tomorrow.Day, tomorrow.Hour, 0, 0);
		int notificationsCount = 14;
		int timeToFirstNotification = (int)(tomorrowNotificationTime.Subtract(DateTime.Now).TotalSeconds);
        int variantsCount = 5;
        
		List<int> notificationVariants = new List<int>();
		int[] notificationsDates = new int[notificationsCount];
		string[] notificationsMsg = new string[notificationsCount];
		for (int i = 0; i < notificationsCount; i++) {
			int initalCount = notificationVariants.Count;
			// When two or fewer message indices remain queued, indices 0 to 4 are inserted after
			// them in random order, leaving out the head index, so the message about to be used is
			// not repeated in the new batch.
			if (initalCount <= 2) {
                for (int j = 0; j < variantsCount; j++) {
					if (initalCount <= 0 || notificationVariants[0] != j) {
						notificationVariants.Insert(Random.Range(initalCount, notificationVariants.Count), j);
                    }
                }
			}

			notificationsDates[i] = timeToFirstNotification + i * TWENTY_FOUR_HOURS;
			// Each day takes the message at the head of the queue, which is then removed.
			notificationsMsg[i] = Localization.Get("retentionNotification" + notificationVariants[0], true);
			notificationVariants.RemoveAt(0);
		}

		string title = "Major GUN";
		// Of the 14 prepared days, only offsets 1, 3, ..., 13 are scheduled, giving seven
		// retention reminders.
		for (int i = 0; i < notificationsCount; i++) {
			if (i % 2 != 0) { //send notification only every second because rest of the win platforms limits schedule number to 20 :(
				SendLocalNotification(title, notificationsMsg[i], notificationsDates[i], notificationSoundName);
			}
		}
	}

	private void InitGcm () {
		AndroidNotificationCenter.RegisterNotificationChannel(new AndroidNotificationChannel(channelId, "Major GUN", "Reminders", Importance.Default));
	}

	private void SendLocalNotification(string title, string msg,int delayInSecounds, string soundName = "") {
		// The id returned for the scheduled notification is stored so that CancelAllNotifications
		// can cancel it later.
		int id = AndroidNotificationCenter.SendNotification(new AndroidNotification(title, msg, DateTime.Now.AddSeconds(delayInSecounds)), channelId);
		ObscuredPrefs.SetString(scheduledNotificationsIds, ObscuredPrefs.GetString(scheduledNotificationsIds, string.Empty) + id + ";");
	}

	private void CancelNotification(string id) {
		// Stored entries come from SendLocalNotification; int.Parse throws on any text that is not
		// a number.
		AndroidNotificationCenter.CancelScheduledNotification(int.Parse(id));
	}

	/// <summary>
	/// Runs only when the challenge data is synced and the weekly rewards instance exists, and it
	/// describes the current reward from the first-week or later-week pack.
	/// </summary>
	void SetDailyRewardReminder() {
		if (DailyChallengeController.isSync && WeeklyRewardsController.Instance != null) {
			// Index into the 7-day pack. Example: 9 days completed gives index 2.
			int daysForStantardWeek = WeeklyRewardsController.DaysCompletedForWeeklyReward % 7;
			var rewardPack = WeeklyRewardsController.IsFirstWeek ? WeeklyRewardsController.Instance.firstWeekDailyRewards : WeeklyRewardsController.Instance.nextWeekDailyRewards;
			var dailyReward = rewardPack[daysForStantardWeek];

			DateTime now = DateTime.Now;
			// If today's reward has already been taken, the reminders start tomorrow.
			DateTime notificationDate = WeeklyRewardsController.DailyRewardHasBeenTaken ? now.AddDays(1) : now;
			DateTime morningTime = new DateTime(notificationDate.Year, notificationDate.Month, notificationDate.Day, 10, 30, 5);
			DateTime nightTime = new DateTime(notificationDate.Year, notificationDate.Month, notificationDate.Day, 21, 30, 5);
			// Fixed at 10:30:05 and 21:30:05; the values are negative when those times have
			// already passed today.
			int morningSecsToNotification = (int)(morningTime.Subtract(now)).TotalSeconds;
			int nightSecsToNotification = (int)(nightTime.Subtract(now)).TotalSeconds;

			string are = " is ";
			string reward = "reward";

            // Checked in order: gear name, then skin, then hard currency, then soft currency; with
            // none of these the text stays "reward". The plural form applies only to several gears
            // that are not weapons.
            if (dailyReward.Gears != null && dailyReward.ContainsAnyGears()) {
                var gear = dailyReward.Gears[0];
                reward = gear.gearName;
                bool isPlural = !(gear is WeaponItem) && dailyReward.Gears.Length > 1;
                if (isPlural) {
                    reward += "s";
                    are = " are ";
				}
            } else if (dailyReward.Skins != null && dailyReward.Skins.Length > 0) {
                reward = dailyReward.Skins[0].displayName;
            } else if (dailyReward.HardCurrency > 0) {
                reward = "bonus of " + dailyReward.HardCurrency + " eagles";
			} else if (dailyReward.SoftCurrency > 0) {
				reward = "bonus of " + dailyReward.SoftCurrency + " coins";
			} 

			string rewardText = "Free " + reward + are + "waiting for you";

			// Uses days 0, 2, ..., 12 with two slots each, and skips any slot less than 10 minutes
			// away, such as today's slots that have already passed.
			for (int i = 0; i < 14; i++) {
				if (i % 2 == 0) { //send notification only every second because rest of the win platforms limits schedule number to 20 :(
					if (morningSecsToNotification + i*TWENTY_FOUR_HOURS > 10*60) { //>10 minutes
						SendLocalNotification("Major GUN", rewardText, morningSecsToNotification + i * TWENTY_FOUR_HOURS, notificationSoundName);
					}
					if (nightSecsToNotification + i*TWENTY_FOUR_HOURS > 10*60) { //>10 minutes
						SendLocalNotification("Major GUN", rewardText, nightSecsToNotification + i * TWENTY_FOUR_HOURS, notificationSoundName);
					}
				}
			}
		}
	}
}
