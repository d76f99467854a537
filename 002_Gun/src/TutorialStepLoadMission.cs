/*
 * Loads a mission's scene after setting up the game state for it, and ends on the first
 * sceneLoaded event that follows. Entering records the mission as last played, loads its challenge
 * balance and resets the score. It also stores the checkpoint and level names in UserPreferences
 * and dispatches the analytics and loading events.
 */
using System;
using Gun.Map;
using UnityEngine.SceneManagement;
using UnityHelpers;
using Galnovia;

public class TutorialStepLoadMission : TutorialStepSceneLoader
{
    private ChallengeMission _mission;

    public TutorialStepLoadMission(ChallengeMission mission, bool isChallenge = false)
    {
        _mission = mission;

        // Any loaded scene ends the step, because the scene is not checked.
        UnityEngine.Events.UnityAction<Scene, LoadSceneMode> onSceneLoaded = delegate (Scene scene, LoadSceneMode mode)
        {
			Exit();
		};



        OnEnter += () =>
        {
            if (isChallenge)
            {
                // This changes the type on the mission object itself.
                mission.missionType = ChallengeMission.Type.weaponTrial;
            }

            MissionView.LastMissionPlayed = mission;

            ChallengeBalance.instance.LoadChallenge(mission, mission.missionSet);

            if (ScoreManager.Instance != null)
            {
                ScoreManager.Instance.Reset(false);
            }

            UserPreferences.SelectedCheckpointName = mission.CheckpointName;
            UserPreferences.ChallengeMissionLevelName = mission.SceneName;

            Evt<ChallengeMission>.Dispatch("GameAnalytics.MissionSelected", mission);

			Evt.Dispatch("StartedLoadingMission");

            SceneManager.sceneLoaded += onSceneLoaded;

            SceneLoader.Instance.LoadScene(mission.SceneName);
        };

        OnExit += () =>
        {
            SceneManager.sceneLoaded -= onSceneLoaded;
        };
        
    }

    public override string SceneName
    {
        get
        {
            return _mission.SceneName;
        }
    }
}
