/*
 * On click, dispatches a clicked event and, once the tutorial is passed, loads the main menu with
 * a map view. The view is either the fixed viewName or one taken from the current mission. The
 * static SwitchScene lets other code trigger the same switch without this component.
 */
using UnityEngine;

public class SwitchSceneMapButton : MonoBehaviour
{
	public struct Events
	{
		public const string CLICKED = "SwitchSceneMapButton.CLICKED";
	}

	[Tooltip("when this field is checked - 'View Name' is ignored")]
	public bool mapCurrWorld = false;
	public string viewName = string.Empty;

	private void OnClick()
	{
		SwitchScene(mapCurrWorld, viewName);
	}

	public static void SwitchScene(bool mapCurrWorld, string viewName)
	{
		// The clicked event is dispatched even when the tutorial is not passed and no scene loads.
		Evt.Dispatch(Events.CLICKED);

		if(TutorialManager.TutorialPassed())
		{
            string chosenMap = string.Empty;
			
			if(mapCurrWorld)
			{
                
				ChallengeMission curMission = ChallengeBalance.instance.currentMission;
				if(curMission != null)
				{
                    // After a finished boss mission or a completed set, the next set's view is
                    // used when one exists; otherwise the current set's view is used. With no
                    // current mission, chosenMap stays empty.
                    if ((curMission.missionType == ChallengeMission.Type.boss && curMission.Finished)
                        || curMission.missionSet.Completed)
                    {
                        if (curMission.missionSet.nextMissionSet != null)
                            chosenMap = ChallengeBalance.instance.currentMission.missionSet.nextMissionSet.missionViewName;
                        else
                            chosenMap = ChallengeBalance.instance.currentMission.missionSet.missionViewName;
                    }
                    else
                        chosenMap = ChallengeBalance.instance.currentMission.missionSet.missionViewName;
                }
			}
			else
			{
				chosenMap = viewName;
			}

			SceneLoader.Instance.LoadMainMenu(chosenMap);
		}
	}
}
