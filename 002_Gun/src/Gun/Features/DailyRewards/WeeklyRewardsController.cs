/*
 * Decides when to open the weekly rewards popup automatically. Finishing the tutorial, switching
 * the map to "worldView" and resuming the app all lead to CheckIfPlayerCanCollectDaily. That check
 * opens the popup only when at least one whole day has passed since the stored CurrentDay
 * timestamp, sync is done and the tutorial has been passed. When not synced, a single coroutine
 * polls once a second and re-runs the check. The static properties persist the claim timestamp and
 * the completed-day count, and the popup and button read them too.
 */
using System;
using System.Collections;
using Galnovia;
using UnityEngine;

namespace Gun.Features.DailyRewards
{
    public class WeeklyRewardsController : MonoBehaviour
    {
        /// <summary>
        /// Filled lazily by Instance through FindObjectOfType on first access.
        /// </summary>
        private static WeeklyRewardsController _instance;
        public const string BONUS_NAME_PREFIX = "dailyBonus_day";
        /// <summary>
        /// 24 hours, or 86400 seconds; the button uses the same period as a literal.
        /// </summary>
        public const int PERIOD_SECONDS = 24 * 60 * 60;
        /// <summary>
        /// The popup indexes these by card position, so each array needs an entry for every card.
        /// </summary>
        public VirtualGoodsPack[] firstWeekDailyRewards;
        public VirtualGoodsPack[] nextWeekDailyRewards;
        public static WeeklyRewardsController Instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<WeeklyRewardsController>();
                return _instance;
            }
        }

        /// <summary>
        /// Persisted under the key "weeklyRewards" and always compared against GetTimeStamp's Now.
        /// </summary>
        public static DateTime CurrentDay
        {
            get { return GetTimeStamp.GetTimeStampForKey("weeklyRewards"); }
            set { GetTimeStamp.SaveTimeStampForKey(value, "weeklyRewards"); }
        }

        /// <summary>
        /// Stored encrypted. The popup takes it modulo 7 for the position within the week, and
        /// IsFirstWeek compares it with 7.
        /// </summary>
        public static int DaysCompletedForWeeklyReward
        {
            get
            {
                return PersistentData.GetInt("WeeklyTaskManager.DaysCompletedForWeeklyReward", 0,
                    PersistentData.StartTrackMode.encrypted);
            }
            set
            {
                PersistentData.SetInt("WeeklyTaskManager.DaysCompletedForWeeklyReward", value, true);
            }
        }

        /// <summary>
        /// Days truncates toward zero, so 23h59m since CurrentDay gives 0 (taken) and 24h gives 1
        /// (available). A clock up to a day behind the stamp also reads as taken.
        /// </summary>
        public static bool DailyRewardHasBeenTaken
        {
            get
            {
                UnityEngine.Debug.Log("Days difference: " +
                                      UnityHelpers.MonoSingleton<GetTimeStamp>.instance.Now.Subtract(CurrentDay).Days);
                return UnityHelpers.MonoSingleton<GetTimeStamp>.instance.Now.Subtract(CurrentDay).Days == 0;
            }
        }

        /// <summary>
        /// Both blockers are blocked and locked before the delay. WeeklyRewardsPopup.Hide releases
        /// them. The popup is shown with a 3 s call-to-action delay and a 1.4 s sound delay.
        /// </summary>
        public static void DisplayWeeklyRewardsPopup(GameObject killActionObject, float delay = 0f)
        {
            PopupCanvasBlocker.Block();
            MenuScreenBlocker.Block();
            PopupCanvasBlocker.Lock();
            MenuScreenBlocker.Lock();
            UnityHelpers.Delayed.Call(delay,
                new UnityHelpers.Call.Delegate(() => { PopupLoader.Instance.GetPopup<WeeklyRewardsPopup>(
                    onFound =>
                {
                    onFound.Show(3f, 1.4f);
                }); }), killActionObject);
        }

        public static bool IsFirstWeek
        {
            get
            {
                // 0 to 6 completed days use firstWeekDailyRewards, and 7 or more use
                // nextWeekDailyRewards.
                return DaysCompletedForWeeklyReward < 7;
            }
        }

        /// <summary>
        /// The same two handlers are unregistered in OnDestroy.
        /// </summary>
        public void Awake()
        {
            Evt.Register("TutorialManager.TUTORIAL_FINISHED", OnTutorialFinished);
            Evt.Register<string>("UIMapShowNode", NodeChanged);
        }

        private void OnDestroy()
        {
            Evt.Unregister<string>("UIMapShowNode", NodeChanged);
            Evt.Unregister("TutorialManager.TUTORIAL_FINISHED", OnTutorialFinished);
        }

        void OnApplicationPause(bool isPaused)
        {
            // On resume the time source is refreshed first. The check runs after a 1 s delay, and
            // only while the map shows "worldView".
            if (!isPaused)
            {
                UnityHelpers.MonoSingleton<GetTimeStamp>.instance.Refresh();
                UnityHelpers.Delayed.Call(1f, () =>
                {
                    if (UnityHelpers.MonoSingleton<UIMap>.instance != null &&
                        UnityHelpers.MonoSingleton<UIMap>.instance.CurrentView == "worldView")
                    {
                        CheckIfPlayerCanCollectDaily();
                    }
                });
            }
        }

        private void CheckIfPlayerCanCollectDaily()
        {
            Debug.LogFormat("===> Last took {0}, current {1}, diff {2}", CurrentDay,
                UnityHelpers.MonoSingleton<GetTimeStamp>.instance.Now,
                UnityHelpers.MonoSingleton<GetTimeStamp>.instance.Now.Subtract(CurrentDay).Days);
            // Returns early when less than a day has passed since the last claim.
            if (DailyRewardHasBeenTaken) return;

           
            // Without sync the result is not decided yet. The handle field ensures only one
            // waiting coroutine runs, however often the check is triggered.
            if (!DailyChallengeController.isSync)
            {
                if (_internetWaitingCoroutine == null)
                    _internetWaitingCoroutine = StartCoroutine(WaitForInternet());
                return;
            }
            // Needs a strictly positive day difference, so a negative difference (clock earlier
            // than the stamp) never opens the popup.
            if (UnityHelpers.MonoSingleton<GetTimeStamp>.instance.Now.Subtract(CurrentDay).Days > 0 &&
                TutorialManager.TutorialPassed())
                DisplayWeeklyRewardsPopup(gameObject, 1f);
        }

        private Coroutine _internetWaitingCoroutine;

        private void NodeChanged(string node)
        {
            if (node == "worldView")
                CheckIfPlayerCanCollectDaily();
        }

        private void OnTutorialFinished()
        {
            CheckIfPlayerCanCollectDaily();
        }

        IEnumerator WaitForInternet()
        {
            while (!DailyChallengeController.isSync)
            {
                yield return new WaitForSeconds(1f);
            }

            // Clears the handle so a later unsynced check can start a fresh wait, then re-runs the
            // full check.
            if (_internetWaitingCoroutine != null)
                StopCoroutine(_internetWaitingCoroutine);
            _internetWaitingCoroutine = null;
            CheckIfPlayerCanCollectDaily();
            yield break;
        }

    }
}
