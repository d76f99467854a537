using UnityHelpers;

/// <summary>
/// Lasting host of the timed upgrade deliveries: on start it re-arms the deliveries saved in an
/// earlier session, and their timers run on its GameObject.
/// </summary>
public class RestoreUpgradesDelivery : MonoSingleton<RestoreUpgradesDelivery>
{
    public override void Init()
    {
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        DailyChallengeController.RestoreUpgradesDeliveryTimes();
    }
}
