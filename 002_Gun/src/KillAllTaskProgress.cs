/*
 * Shows a kills-over-total counter in challenge missions whose main task is a collect event named
 * "ChallengeFinished", except shooting-range and pvp_sniper missions, where the object disables
 * itself. The total comes from the enemies-prespawned event, and the count grows on each kill
 * event for a Terrorist. Both handlers rewrite the label.
 */
using System;
using UnityEngine;

public class KillAllTaskProgress : MonoBehaviour
{
    public UILabel counter;
    
    private int _maxKills;
    private int _killCount;
    /// <summary>
    /// Set only when both listeners were added, so OnDestroy unregisters nothing for a disabled
    /// counter.
    /// </summary>
    private bool _registered;
    
    private void Awake()
    {
        ChallengeMission currentMission = UnityHelpers.MonoSingleton<ChallengeBalance>.instance.currentMission;
        TaskCollectEvent taskCollectEvent = currentMission.MainTask as TaskCollectEvent;
        if (taskCollectEvent != null && taskCollectEvent.eventName == "ChallengeFinished" &&
            currentMission.missionType != ChallengeMission.Type.shootingRange &&
            currentMission.missionType != ChallengeMission.Type.pvp_sniper)
        {
            _registered = true;
            EvtBase<EvtDelegate<int>>.Register("EnemiesPool.EnemiesPrespawned", new EvtDelegate<int>(OnEnemiesSpawned));
            EvtBase<EvtDelegate<WeaponItem, Enemy, bool, bool>>.Register("TaskKillEvent", new EvtDelegate<WeaponItem, Enemy, bool, bool>(OnEnemyKilled));
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (_registered)
        {
            // These new delegate instances compare equal to the registered ones because they bind
            // the same target and method.
            EvtBase<EvtDelegate<int>>.Unregister("EnemiesPool.EnemiesPrespawned", new EvtDelegate<int>(OnEnemiesSpawned));
            EvtBase<EvtDelegate<WeaponItem, Enemy, bool, bool>>.Unregister("TaskKillEvent", new EvtDelegate<WeaponItem, Enemy, bool, bool>(OnEnemyKilled));
        }
    }
    
    private void OnEnemyKilled(WeaponItem currentWeapon, Enemy enemy, bool headshot, bool barrel)
    {
        if (enemy.type == EnemyTypes.Terrorist)
        {
            ++_killCount;
            UpdateLabel();
        }
    }

    private void OnEnemiesSpawned(int count)
    {
        // The total stays 0 until this event arrives; e.g. 12 prespawned enemies after 3 kills
        // shows 3/12.
        _maxKills = count;
        UpdateLabel();
    }

    private void UpdateLabel()
    {
        counter.text = _killCount + "/" + _maxKills;
    }
}
