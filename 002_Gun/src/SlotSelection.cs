/*
 * Lets the player choose a slot for one weapon. Show stores the weapon and the two callbacks,
 * shows the currently equipped weapons on the slot buttons and wires each button to Select. Select
 * saves the choice through PersistentDataAccessors and then runs onSelected. Close runs onCancel
 * instead. Both go through Hide, which clears the stored callbacks and deactivates the object.
 */
using System;
using UnityEngine;
using UnityHelpers;
using Action = System.Action;

/// <summary>
/// Asks which slot a weapon goes to: the buttons show the weapons equipped now, and picking one
/// puts the weapon there. A weapon moved out of the other slot swaps places with the one it
/// replaces.
/// </summary>
public class SlotSelection : MonoBehaviour
{
    private const string PRIMARY_SLOT = "pistol";

    private const string SECONDARY_SLOT = "weapon";

    [SerializeField]
    private WeaponSlotButton _primarySlotButton;

    [SerializeField]
    private WeaponSlotButton _secondarySlotButton;

    [SerializeField]
    private GameObject _closeButton;

    private WeaponItem _weapon;

    private Action _onSelected;

    private Action _onCancel;

    /// <summary>
    /// onSelected runs after the weapon is equipped, onCancel when the player closes the popup.
    /// </summary>
    public void Show(WeaponItem weapon, Action onSelected, Action onCancel)
    {
        _weapon = weapon;
        _onSelected = onSelected;
        _onCancel = onCancel;

        SetSlotIcon(_primarySlotButton, EquipmentManager.Instance.GetPrimaryWeapon());
        SetSlotIcon(_secondarySlotButton, EquipmentManager.Instance.GetSecondaryWeapon());

        // Each button passes its own slot and the opposite one, so Select can tell whether the
        // weapon currently sits in the other slot.
        _primarySlotButton.gameObject.SafeComponent<UIButtonDelegate>().onClickHandler = () => Select(PRIMARY_SLOT, SECONDARY_SLOT);
        _secondarySlotButton.gameObject.SafeComponent<UIButtonDelegate>().onClickHandler = () => Select(SECONDARY_SLOT, PRIMARY_SLOT);
        if (_closeButton != null)
        {
            _closeButton.SafeComponent<UIButtonDelegate>().onClickHandler = Close;
        }

        gameObject.SetActive(true);
    }

    private void SetSlotIcon(WeaponSlotButton slotButton, WeaponItem equipped)
    {
        // An empty slot leaves the button showing whatever icon it already had.
        if (equipped != null)
        {
            slotButton.SetIcon(equipped);
        }
    }

    private void Select(string slot, string otherSlot)
    {
        string replacedKey = PersistentDataAccessors.GetEquippedItemInSlot(slot);
        // Picking the slot the weapon already fills saves nothing, but onSelected still runs.
        if (replacedKey != _weapon.itemKey)
        {
            // For example, with A in the secondary slot and B in the primary, picking primary for
            // A first moves B to the secondary slot, then puts A in the primary.
            if (PersistentDataAccessors.ItemIsEquippedInSlot(otherSlot, _weapon.itemKey) && !string.IsNullOrEmpty(replacedKey))
            {
                PersistentDataAccessors.EquipItemToSlot(otherSlot, replacedKey);
            }
            if (slot == PRIMARY_SLOT)
            {
                PersistentDataAccessors.EquipItemToPrimarySlot(_weapon.itemKey);
            }
            else
            {
                PersistentDataAccessors.EquipItemToSecondarySlot(_weapon.itemKey);
            }
        }

        // The callback is copied first because Hide clears the field, and a callback that calls
        // Show again keeps its new callbacks.
        Action onSelected = _onSelected;
        Hide();
        if (onSelected != null)
        {
            onSelected();
        }
    }

    private void Close()
    {
        Action onCancel = _onCancel;
        Hide();
        if (onCancel != null)
        {
            onCancel();
        }
    }

    private void Hide()
    {
        _onSelected = _onCancel = null;
        gameObject.SetActive(false);
    }
}
