/*
 * Shows the target only while the announced loading screen's name is in its list. The event
 * subscription lasts from Awake until the component is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnableOnLoadingScreenEvent : MonoBehaviour
{
    public GameObject target;
    public List<string> loadingScreens;

    private void Awake()
    {
        EvtBase<EvtDelegate<string>>.Register("Advisor.EnableLoadingScreen", OnEnableLoadingScreenEvent);
    }

    void OnDestroy()
    {
        EvtBase<EvtDelegate<string>>.Unregister("Advisor.EnableLoadingScreen", OnEnableLoadingScreenEvent);
    }

    private void OnEnableLoadingScreenEvent(string loadingScreenName)
    {
        // Any name not in the list hides the target.
        target.SetActive(loadingScreens.Contains(loadingScreenName));
    }
}
