/*
 * Builds a text label for what the player is currently looking at. If UIMap has a current view,
 * the label is the active scene name plus that view. Otherwise it is the current challenge
 * mission's type name, or "unknown". The names of any displayed popups are then appended, all
 * joined by "->". For example, scene "Main", view "overview" and popup "Shop" give
 * "Main->overview->Shop".
 */
using UnityEngine;
using UnityHelpers;
using UnityEngine.SceneManagement;

public class AppData : MonoBehaviour
{
    private const string VIEW_SEPARATOR = "->";
    
    public static string GetGameViewName ()
    {
        string viewName = "unknown";
        if (MonoSingleton<UIMap>.instance)
        {
            viewName = MonoSingleton<UIMap>.instance.CurrentView;
            if (string.IsNullOrEmpty(viewName))
            {
                viewName = "unknown";
            }
        }

        // The scene prefix is added only when UIMap supplied a real view. The mission fallback is
        // used only when no view is known.
        if (viewName != "unknown")
        {
            Scene sceneName = SceneManager.GetActiveScene();
            viewName = sceneName.name + VIEW_SEPARATOR + viewName;
        }
        else if (MonoSingleton<ChallengeBalance>.instance)
        {
            ChallengeMission mission = MonoSingleton<ChallengeBalance>.instance.currentMission;
            if (mission != null)
            {
                viewName = mission.MissionTypeName;
            }
        }

        var complexName = AbstractPopup.GetCurrentlyDisplayedPopupsNames();
        if (complexName != null && complexName.Length > 0)
        {
            viewName = viewName + VIEW_SEPARATOR + string.Join(VIEW_SEPARATOR, complexName);
        }

        return viewName;
    }
}
