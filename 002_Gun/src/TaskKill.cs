/*
 * Counts enemy kills reported by "TaskKillEvent", filtered by enemy type, slow motion, headshot,
 * barrel, weapon and enemy name. When inARow is set, the count resets to zero on a missed shot, on
 * an exploding-object hit, or on a kill that fails the first checks.
 */
using UnityEngine;

[System.Serializable]
public class TaskKill : TaskWithAmount
{
    private PlayerWeapon playerWeapon;

    [SerializeField] public WeaponItem weapon;
    [SerializeField] public string enemyPrefabName;
    [SerializeField] public bool headshotRequired;
    [SerializeField] public bool barrelRequired;
    [SerializeField] public bool slowMotionRequired;
    [SerializeField] public bool inARow;

    protected override void RegisterTaskEvent()
    {
        if (inARow)
        {
            Evt.Register("PlayerWeapon.ShotMissed", Cancel);
            Evt.Register("PlayerWeapon.ExplodingObjectHit", Cancel);
        }

        Evt.Register<WeaponItem, Enemy, bool, bool>("TaskKillEvent", HandleTaskKillEvent);
    }

    protected override void UnregisterTaskEvent()
    {
        if (inARow)
        {
            Evt.Unregister("PlayerWeapon.ShotMissed", Cancel);
            Evt.Unregister("PlayerWeapon.ExplodingObjectHit", Cancel);
        }

        Evt.Unregister<WeaponItem, Enemy, bool, bool>("TaskKillEvent", HandleTaskKillEvent);
    }

    private void HandleTaskKillEvent(WeaponItem data, Enemy enemy, bool headshot, bool barrel)
    {
        if (playerWeapon == null)
        {
            var p = PlayerManager.instance;
            if (p)
            {
                playerWeapon = p.CameraControllerOwner.GetComponent<PlayerWeapon>();
            }
        }

        // Kills that fail the type or required conditions go to Cancel, which resets the count
        // only when inARow is set; otherwise they are simply ignored.
        if (enemy.type != EnemyType.Chekist ||
            (slowMotionRequired && !PlayerManager.instance.slowMotionIsApplied) ||
            (headshotRequired && !headshot) ||
            (barrelRequired && !barrel)
        )
        {
            Cancel();
            return;
        }

        // Kills that pass the first checks but fail the weapon or name filter neither count nor
        // reset.
        if (weapon != null || enemyPrefabName != null)
        {
            // Matching is by substring: a weapon named X matches any item whose name contains X,
            // and the same holds for the enemy name.
            var weaponCheck = weapon == null || (data != null && data.name.Contains(weapon.name));
            var weaponPrefabCheck = string.IsNullOrEmpty(enemyPrefabName) || (enemy.name.Contains(enemyPrefabName));
            if (weaponCheck)
            {
                if (weaponPrefabCheck)
                {
                    Accept();
                }
            }
        }
        else
        {
            Accept();
        }
    }

    /// <summary>
    /// True when the count is at least increaseAmount - 1 and the enemy passes the type and name
    /// checks; with increaseAmount 5, a count of 4 qualifies. Headshot, barrel, slow motion and
    /// weapon are not checked here.
    /// </summary>
    public bool IsLastEnemyToKill(Enemy enemy)
    {
        var currentCount = GetAmount();
        if (currentCount < increaseAmount - 1)
        {
            return false;
        }

        if (enemy.type != EnemyType.Chekist)
        {
            return false;
        }

        return string.IsNullOrEmpty(enemyPrefabName) || enemy.name.Contains(enemyPrefabName);
    }

    private void Cancel()
    {
        if (inARow)
        {
            SetAmount(0);
        }
    }

    private void Accept()
    {
        HandleTaskEvent();
    }
}
