// Stand-in for the UniRate plugin's UniRate component: with no network and no store the rate prompt never
// shows, so none of the user's-choice events fire.
using UnityEngine;

public class UniRate : MonoBehaviour
{
    public delegate void OnUserAttemptToRateDelegate();
    public delegate void OnUserDeclinedToRateDelegate();
    public delegate void OnUserWantReminderToRateDelegate();

    private static UniRate _instance;

    public event OnUserAttemptToRateDelegate OnUserAttemptToRate;
    public event OnUserDeclinedToRateDelegate OnUserDeclinedToRate;
    public event OnUserWantReminderToRateDelegate OnUserWantReminderToRate;

    public static UniRate Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<UniRate>();
                if (_instance == null)
                {
                    GameObject go = new GameObject("UniRate");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<UniRate>();
                }
            }
            return _instance;
        }
    }

    public void PromptIfNetworkAvailable()
    {
        Debug.Log("[UniRate] no network: rate prompt not shown");
    }
}
