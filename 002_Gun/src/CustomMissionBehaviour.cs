using UnityEngine;
using UnityHelpers;

/// <summary>
/// Rules of a mission kind that the plain waves don't cover (PvP, shooting range). Set up while
/// enabled; the events of the running mission are registered by the subclass through
/// RegisterEvents. FinishMission ends the mission like the player's last checkpoint does.
/// </summary>
public abstract class CustomMissionBehaviour : MonoBehaviour
{
    protected bool _eventsRegistered;

    public abstract void InitializeBehaviour();

    public abstract void DestroyBehaviour();

    protected virtual void RegisterEvents()
    {
        _eventsRegistered = true;
    }

    protected virtual void UnregisterEvents()
    {
        _eventsRegistered = false;
    }

    protected virtual void FinishMission()
    {
        MonoSingleton<PlayerManager>.instance.PlayerFinishedChallenge();
    }

    private void OnEnable()
    {
        InitializeBehaviour();
    }

    private void OnDisable()
    {
        DestroyBehaviour();
    }
}
