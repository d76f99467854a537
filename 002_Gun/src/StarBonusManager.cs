/*
 * Runs a star box that grants a reward once a cooldown from StarBonusTimeManager has ended and 12
 * stars are in the box. The star count is static, held in starsInBox, and saved encrypted after
 * each change. The box can be used in a mode without counting, copied from the serialized
 * withoutTimer in Start. In that mode stars are added while the cooldown is still running, the box
 * starts unlocked and the timer is not restarted on open. A click either opens the rewards popup
 * and empties the box or shows an info popup. StarsGathered is a separate saved total whose
 * increases feed achievements, lifetime stars and an event.
 */
using System;
using UnityEngine;

using Galnovia;
using UnityHelpers;


public class StarBonusManager : MonoBehaviour
{
    /// <summary>
    /// Box threshold and also the cap for both starsInBox and the saved StarsGathered value.
    /// </summary>
    public const int starsRequiredToGetBonus = 12;

    [SerializeField]
    bool withoutTimer;
    public static bool WithoutCounting;
    public static bool isBoxOpen { get; set; }
    /// <summary>
    /// Uses the unclamped time, which is 0 when there is no local timestamp and no server sync, so
    /// the cooldown then counts as ended without a timestamp being written.
    /// </summary>
    public static bool isTimeEnd { get { return StarBonusTimeManager.TimeUntilNextBonusUnclamped <= 0; } }

    public static int starsInBox;   
    static string _starsInBoxName = "starsInBox";

    private const string STARS_TO_ADD_KEY = "StarsGathered";

    public static int StarsGathered
    {
        get { return PersistentData.GetInt(STARS_TO_ADD_KEY, 0, PersistentData.StartTrackMode.encrypted); }
        set
        {
            // The difference is taken from the stored value before the write. Setting 8 over a
            // stored 5 gives 3, and only positive differences reach achievements, lifetime stars
            // and the event.
            int diff = value - StarsGathered;

            if (diff > 0)
            {
                AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.stars20, diff);
                AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.stars100, diff);
                AchievementManager.IncrementAchievement(AchievementManager.AchievementKeys.stars500, diff);

                AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.stars20);
                AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.stars100);
                AchievementManager.IncrementAchievementFromCache(AchievementManager.AchievementKeys.stars500);

                UserPreferences.LifetimeStarsGathered += diff;
                Evt<int>.Dispatch("StarBonusManager.StarsCollected", diff);
            }

            // Storage changes only once the cooldown has ended, capped at 12: setting 15 stores
            // 12. While the cooldown runs, increases still count toward achievements but the saved
            // value stays as it was.
            if (isTimeEnd)
                PersistentData.SetInt(STARS_TO_ADD_KEY, value <= starsRequiredToGetBonus ? value : starsRequiredToGetBonus, true);
        }
    }

    public struct Events
    {
        public const string SET_ACTIVE = "StarBonusManager.SET_ACTIVE";
    }

    public void Awake()
    {
        EvtBase<EvtDelegate<bool>>.Register("StarBonusManager.SET_ACTIVE", OnSetActive);
        // Routes this object's button clicks to OnButtonClick.
        gameObject.SafeComponent<UIButtonDelegate>().onClickHandler = OnButtonClick;
    }
    void OnSetActive(bool value)
    {
        gameObject.SetActive(value);
    }
    public void OnDestroy()
    {
        EvtBase<EvtDelegate<bool>>.Unregister("StarBonusManager.SET_ACTIVE", OnSetActive);
    }

    void Start()
    {
        // Copied into a static field so the static AddStarInBox can read it, and every instance
        // shares the last value written.
        WithoutCounting     = withoutTimer;
        Initialize();
    }

    void Initialize()
    {
        starsInBox = PersistentData.GetInt(_starsInBoxName, 0, PersistentData.StartTrackMode.encrypted);
        
        // With counting off, the box starts unlocked and the cooldown preference is zeroed.
        if (WithoutCounting == true)
        {
            UnlockBOX();
            UserPreferences.TimeToNextStarBonus = 0;
        }
    }

    void OnButtonClick()
    {
        if(WithoutCounting == false)
        {
            // Opening needs both an ended cooldown and a full box. In timed mode an open also
            // restarts the cooldown, and anything else shows an info popup.
            if (IsBoxOpenDetected())
            {
                OpenBox();
                StarBonusTimeManager.ResetTimer();
                SetOrResetStarsInBox( value: 0 );
            }
            else
            {
                ClosedBox();
            }
        }
        else
        {
            // With counting off there is no timer restart, the glow is cleared instead, and a
            // click on a box that cannot open does nothing.
            if (IsBoxOpenDetected())
            {
                OpenBox();
                SetOrResetStarsInBox(value : 0);

                GlowStarBonus.isGlow = false;
            }
        }
    }

    /// <summary>
    /// In timed mode stars are ignored until the cooldown ends, and the count is capped: 11 plus 3
    /// gives 14, stored as 12.
    /// </summary>
    public static void AddStarInBox(int value = 1) // value default == 1
    {
        if (WithoutCounting == true)
        {
            starsInBox = starsInBox + value;

            if (starsInBox >= starsRequiredToGetBonus)
            {
                SetOrResetStarsInBox(value: starsRequiredToGetBonus);
            }   
            // Saves again after the cap, writing the capped value.
            PersistentData.SetInt(_starsInBoxName, starsInBox, true);
        }
        else        
        if ( HasStarBonusCooldownEnded() )
        {
            starsInBox = starsInBox + value;

            if (starsInBox >= starsRequiredToGetBonus)
            {
               SetOrResetStarsInBox(value: starsRequiredToGetBonus);
            }   
            PersistentData.SetInt(_starsInBoxName, starsInBox, true);
        }
    }

    /// <summary>
    /// Floors at zero: 1 minus 3 gives -2, which is reset to 0 and saved.
    /// </summary>
    public static void SubstractStarInBox(int value = 1)
    {
        starsInBox = starsInBox - value;

        if (starsInBox < 0)
        {
            SetOrResetStarsInBox(value: 0);
        }

        PersistentData.SetInt(_starsInBoxName, starsInBox, true);
    }

    public static void SetOrResetStarsInBox(int value = 0)
    {
        starsInBox = value;

        PersistentData.SetInt(_starsInBoxName, value, true);
    }

    public static bool IsBoxOpenDetected()
    {
        bool timeEnd        = StarBonusManager.isTimeEnd == true;
        bool fullStarLimit  = StarBonusManager.starsInBox >= starsRequiredToGetBonus;

        return timeEnd && fullStarLimit;
    }

    public static bool HasStarBonusCooldownEnded()
    {
        // Unlike isTimeEnd, this reads the clamped time, and that read writes a new timestamp when
        // none is stored.
        return StarBonusTimeManager.TimeUntilNextBonus <= 0 ? true : false;
    }

    void OpenBox()
    {
        // Clears the StarBonus notification marker before the reward is shown.
        Evt.Dispatch(NotificationMarkersController.GetNotificationDeavtivationEventName(NotificationType.StarBonus));

        PopupLoader.Instance.UnloadPopup<RewardsController>();
        var dele = new PopupLoader.PopupDelegate<RewardsController>(delegate (RewardsController reward)
        {
            reward.SetStarBonusRewards("starBonus");
            reward.Show(RewardsController.Type.basicBox, true);
            // Runs in the popup callback, so the star counter refreshes only once the rewards
            // popup is ready.
            ClockStarBonus.Instance.UpdateStarCounter();
        });
        PopupLoader.Instance.GetPopup<RewardsController>(dele);

        // The box locks as soon as the popup is requested, without waiting for the callback.
        LockBOX();
    }

    public static void UnlockBOX()
    {
        ClockStarBonus.unlockBox = true;
    }
    void LockBOX()
    {
        ClockStarBonus.unlockBox = false;
    }

    void ClosedBox()
    {
        // A running cooldown shows "check back later" with a live timer. Otherwise the cooldown is
        // over but the box is not full, and static text is shown with no timer.
        if (StarBonusTimeManager.TimeUntilNextBonus > 0)
        {
            PopupLoader.PopupDelegate<BonusInfoMonit> dele = (BonusInfoMonit info) =>
            {
                info.Show(Localization.Get("checkBackLater", true), string.Empty, false);
                info.timerFunction = () => StarBonusTimeManager.TimeUntilNextBonus;
            };
            PopupLoader.Instance.GetPopup(dele);
        }
        else
        {
            PopupLoader.PopupDelegate<BonusInfoMonit> dele = (BonusInfoMonit info) =>
            {
                 info.Show(Localization.Get("StarBonus", true), string.Empty, false);
                 info.timerFunction = null;
            };
            PopupLoader.Instance.GetPopup(dele);
        }
    }

}
