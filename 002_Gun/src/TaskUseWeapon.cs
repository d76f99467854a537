/// <summary>
/// Counts "PlayerWeapon.WeaponSwitch" events whose string equals the configured weapon's itemKey,
/// or every switch when no weapon is set, until the target is reached.
/// </summary>
[System.Serializable]
public class TaskUseWeapon : TaskWithAmount
{
    [UnityEngine.SerializeField] public WeaponItem weapon;

    protected override void RegisterTaskEvent()
    {
        Evt.Register<string>("PlayerWeapon.WeaponSwitch", HandleWeaponSwitch);
    }

    protected override void UnregisterTaskEvent()
    {
        Evt.Unregister<string>("PlayerWeapon.WeaponSwitch", HandleWeaponSwitch);
    }

    private void HandleWeaponSwitch(string data)
    {
        if (weapon == null || data == weapon.itemKey)
        {
            HandleTaskEvent();
        }
    }
}
