/*
 * Shows its game object only while the player can afford an upgrade for the primary or secondary
 * weapon, chosen by isPrimary, rechecking on enable and on every soft-currency spend or earn
 * event.
 */
using UnityEngine;

public class CanBuyUpgradeIndicator : MonoBehaviour
{
    public bool isPrimary;

    private void Awake()
    {
        // Registering in Awake keeps the events arriving while the object is hidden, so Refresh
        // can switch it back on.
        EvtBase<EvtDelegate<int>>.Register("SpendSoftCurrency", OnBalanceChanged);
        EvtBase<EvtDelegate<int>>.Register("EarnSoftCurrency", OnBalanceChanged);
    }

    private void OnEnable()
    {
        Refresh();
    }

    private void OnDestroy()
    {
        EvtBase<EvtDelegate<int>>.Unregister("SpendSoftCurrency", OnBalanceChanged);
        EvtBase<EvtDelegate<int>>.Unregister("EarnSoftCurrency", OnBalanceChanged);
    }

    private void OnBalanceChanged(int value)
    {
        Refresh();
    }

    public void Refresh()
    {
        WeaponItem weaponToBeUpdated = (!isPrimary) ? EquipmentManager.Instance.GetSecondaryWeapon() : EquipmentManager.Instance.GetPrimaryWeapon();
        ((Component)this).gameObject.SetActive(EquipmentManager.Instance.HasMoneyForWeaponUpgrade(weaponToBeUpdated));
    }
}
