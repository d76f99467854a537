using UnityEngine;

/// <summary>
/// Opens the arsenal on a sniper rifle strong enough for a mission: the player's own if he has
/// one, else the weakest he could buy and upgrade to that power.
/// </summary>
public class ShowArmoryTabButton : MonoBehaviour
{
    public static void ShowFirstSniperRifleWithPower(int power)
    {
        GearItem rifle = EquipmentManager.Instance.GetFirstUnlockedSniperRifleWithTotalPower(power);
        if (rifle == null)
        {
            rifle = EquipmentManager.Instance.GetWeakestLockedSniperRifleWithMaxTotalPower(power);
        }
        UIMap.Show("arsenalUI");
        if (rifle != null && ArsenalUI.instance != null)
        {
            ArsenalUI.instance.Show(rifle);
        }
    }
}
