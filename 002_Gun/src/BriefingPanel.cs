/*
 * Shows the briefing for one mission: its stars, energy and mission view, a start or locked
 * button, and arrows for stepping through a mission list. Show stores the mission, set and list in
 * fields, and Previous, Next and SetRandomMission all read those fields, so Show must run before
 * any of them. Each step sets MapView.CurrentMission and calls Show again with the new mission.
 * Stepping past a final boss mission dispatches STARS_FOR_LAST_MISSION_RECEIVED and moves nowhere.
 */
using UnityEngine;
using System.Collections.Generic;
using Gun.Map;
using Gun.Missions;
using UnityHelpers;

/// <summary>
/// Methods for animating and hiding/showing briefing
/// </summary>
public class BriefingPanel : MonoBehaviour
{

    #region EventsDefinition
    /// <summary>
    /// Briefing page events
    /// </summary>
    public struct Event
    {
        ///<summary>
        /// Dispatched when moving past the last mission of a collection that ends with a boss mission
        /// </summary>
        public const string STARS_FOR_LAST_MISSION_RECEIVED = "BriefingPanel.STARS_FOR_LAST_MISSION_RECEIVED";
    }
    #endregion

    public GameObject nextButton;
    public GameObject previousButton;
    public GameObject missionLockedButton;
    public GameObject missionStartButton;
    public GameObject newLabel;
    public Texture fallBackScreenshot;
    public MissionStarDisplay stars;
    public MissionEnergyDisplay energy;
    private UIButtonDelegate missionLockedButtonDelegate;

    public const string BOSS_LOCKED_STORY_TITLE_KEY = "bossLockedStoryTitleKey";
    public const string BOSS_LOCKED_STORY_DESCRIPTION_KEY = "bossLockedStoryDescriptionKey";
    public const string SPECOPS_LOCKED_STORY_TITLE_KEY = "specopsLockedStoryTitleKey";
    public const string SPECOPS_LOCKED_STORY_DESCRIPTION_KEY = "specopsLockedStoryDesciptionKey";

    void Awake() {
        // This is cached here because Show writes its click handler on every call. If
        // missionLockedButton has no UIButtonDelegate, Show throws a NullReferenceException.
        missionLockedButtonDelegate = missionLockedButton.GetComponent<UIButtonDelegate>();
    }

	void Start () {
	    if (previousButton != null) {
	        // The arrows are optional. When they are assigned, clicks go through the public
	        // Previous and Next, the same path code can call.
	        previousButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate() {
	            Previous();
	        };
	    }
	    if (nextButton != null) {
	        nextButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate() {
	            Next();
	        };
	    }
	}

    public void HideNewLabel()
    {
        if (newLabel)
        {
            newLabel.GetComponent<Animator>().SetTrigger("Hide");
        }
    }

    public void ShowNewLabel()
    {
        if (newLabel)
        {
            newLabel.GetComponent<Animator>().SetTrigger("Start");
        }
    }

	public void AnimateDescription() {
		previousButton.GetComponent<TriggerAnimations>().Trigger();
	}

    /// <summary>
    /// These fields are written only by Show and stay null until it first runs.
    /// </summary>
    ChallengeMission viewedMission;
    ChallengeMissionSet viewedSet;
    List<ChallengeMission> viewedMissionsArray;
    public void Previous()
    {
        ChallengeMission p = null;
        // At index 0, p stays null, and Show with a null mission deactivates the whole panel after
        // passing null to the star and energy displays.
        int currentIndex = viewedMissionsArray.IndexOf(viewedMission);
        if (currentIndex > 0)
        {
            p = viewedMissionsArray[currentIndex - 1];
        }
        MapView.CurrentMission = p;
        Show(p, viewedSet, viewedMissionsArray, false, false);
        HideNewLabel();
		previousButton.GetComponent<TriggerAnimations>().Trigger();
    }

    public void Next()
    {
        ChallengeMission n = null;
        int currentIndex = viewedMissionsArray.IndexOf(viewedMission);
        // Example: with 5 missions at index 4 there is no next. If that mission is a boss, only
        // the event is sent, with no animation. Otherwise n stays null and only the button
        // animation plays.
        if (currentIndex < viewedMissionsArray.Count - 1)
        {
            n = viewedMissionsArray[currentIndex + 1];
        }
        else
        {
            // Just viewed last mission in the collection
            if (viewedMission.missionType == ChallengeMission.Type.boss)
            {
                // Received star for last mission
                Evt.Dispatch(Event.STARS_FOR_LAST_MISSION_RECEIVED);
                return;
            }
        }

        if (n != null)
        {
            MapView.CurrentMission = n;
            Show(n, viewedSet, viewedMissionsArray, false, false);
        }
		nextButton.GetComponent<TriggerAnimations>().Trigger();
    }

    public void SetRandomMission()
    {
        ChallengeMission p = null;

        // The integer Random.Range excludes its maximum, so any index from 0 to Count - 1 can be
        // picked, including the mission already shown. On an empty list this returns 0 and the
        // indexer throws.
        p = viewedMissionsArray[UnityEngine.Random.Range(0, viewedMissionsArray.Count)]; 
        

        if (p != null)
        {
            MapView.CurrentMission = p;
            Show(p, viewedSet, viewedMissionsArray, false, false);
        }
    }

    /// <summary>
    /// Records the state that navigation depends on, then refreshes the displays, chooses between
    /// the start and locked buttons, builds the MissionView, and sets arrow visibility from the
    /// mission's position in missionsArray.
    /// </summary>
    public void Show(ChallengeMission mission, ChallengeMissionSet set, List<ChallengeMission> missionsArray, bool disableArrows = false, bool locked = false) {
        viewedSet = set;
        viewedMission = mission;
        viewedMissionsArray = missionsArray;

        HideNewLabel();

        // An empty delegate clears whatever action an earlier call left on the locked button.
        UIButtonDelegate.UIDelegate onClickHandler = delegate { };
        missionLockedButtonDelegate.onClickHandler = onClickHandler;


        // The displays are updated before the null check below, so they receive null when the
        // panel is about to be hidden.
        if (stars)
        {
            stars.gameObject.SetActive(true);
            stars.SetStars(mission);
        }
        if (energy)
        {
            energy.SetEnergy(mission);
        }

        if (mission == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // Survival and weapon trial missions stay startable even when Locked is set. The locked
        // argument forces the locked button regardless of the mission.
        if ((mission.Locked && !mission.IsSurvivalOrWeaponTrial) || locked)
        {
            missionLockedButton.SetActive(true);
            missionStartButton.SetActive(false);
        }
        else
        {
            missionLockedButton.SetActive(false);
            missionStartButton.SetActive(true);
        }

        MissionView.instance.CreateMissionView(mission,set, viewedMissionsArray);
        gameObject.SetActive(true);

        // A one-mission list has nowhere to step, so the arrows are hidden.
        if (viewedMissionsArray != null && viewedMissionsArray.Count == 1)
            disableArrows = true;

        // Both buttons must exist for this branch. If either is missing, the else branch handles
        // each one separately.
        if (disableArrows && (previousButton != null) && (nextButton != null))
        {
            previousButton.SetActive(false);
            nextButton.SetActive(false);

            if (mission.IsSurvivalOrWeaponTrial)
            {
                // Survival and trial missions are numbered as the next run. For example, with 3
                // finished, missionIndex becomes 4. This happens only when the arrows are
                // disabled.
                var missionNumber = set.SurvivalMissionFinishedCount + 1;
                mission.missionIndex = missionNumber;
            }
        }
        else
        {
            // This branch requires a non-null list, and the mission's position in it decides which
            // arrows appear.
            int index = viewedMissionsArray.IndexOf(viewedMission);
            if (previousButton != null)
            {
                // Survival and weapon trial missions never show arrows, whatever their position.
                previousButton.SetActive(index != 0 && !mission.IsSurvivalOrWeaponTrial);
            }

            if (nextButton != null)
            {
                if (index == viewedMissionsArray.Count - 1)
                {
                    nextButton.SetActive(false);
                }
                else
                {
                    nextButton.SetActive(!mission.IsSurvivalOrWeaponTrial);
                }
            }
        } 
    } 
	
	public void Hide () {
		gameObject.SetActive(false);
	}
}
