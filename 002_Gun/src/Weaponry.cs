using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's equipped weapons: per weapon its item, its runtime state (clip, shot delay) and,
/// once loaded, its object with the bullet sources, muzzle effects, sounds and special controller.
/// Weapons are known by their index in the equipped list.
/// </summary>
internal class Weaponry
{
    private readonly List<WeaponItem> _items;
    private readonly List<WeaponState> _states = new List<WeaponState>();
    private readonly List<WeaponObject> _objects = new List<WeaponObject>();
    private int _current;

    public Weaponry(List<WeaponItem> items, int currentIndex)
    {
        _items = new List<WeaponItem>(items);
        foreach (WeaponItem item in _items)
        {
            WeaponState state = new WeaponState();
            state.clipBulletsLeft = item.ClipCapacity;
            state.shootDelay = 1f / item.RateOfFire;
            _states.Add(state);
            _objects.Add(null);
        }
        _current = currentIndex;
    }

    public int CurrWeaponIndex
    {
        get { return _current; }
    }

    public WeaponItem CurrWeaponItem
    {
        get { return _items[_current]; }
    }

    public WeaponState CurrWeaponState
    {
        get { return _states[_current]; }
    }

    public IEnumerable<WeaponItem> AllEquippedWeaponItems
    {
        get { return _items; }
    }

    private WeaponObject CurrWeaponObject
    {
        get { return _objects[_current]; }
    }

    public GameObject CurrWeaponGO
    {
        get { return CurrWeaponObject != null ? CurrWeaponObject.gameObject : null; }
    }

    public WeaponSoundsSet CurrWeaponSounds
    {
        get { return CurrWeaponObject != null ? CurrWeaponObject.sounds : null; }
    }

    public GameObject CurrWeaponBulletSource
    {
        get { return CurrWeaponObject != null ? CurrWeaponObject.bulletSource : null; }
    }

    public GameObject CurrWeaponBulletSourceZoom
    {
        get { return CurrWeaponObject != null ? CurrWeaponObject.bulletSourceZoom : null; }
    }

    public GameObject CurrWeaponMuzzleFX
    {
        get { return CurrWeaponObject != null ? CurrWeaponObject.muzzleFX : null; }
    }

    public GameObject CurrWeaponMuzzleFXZoom
    {
        get { return CurrWeaponObject != null ? CurrWeaponObject.muzzleFXZoom : null; }
    }

    public SpecialWeaponController CurrWeaponScpecialController
    {
        get
        {
            WeaponObject weaponObject = CurrWeaponObject;
            if (weaponObject == null)
            {
                return null;
            }
            if (weaponObject.specialWeaponsController == null)
            {
                weaponObject.specialWeaponsController = weaponObject.GetComponentInChildren<SpecialWeaponController>(true);
            }
            return weaponObject.specialWeaponsController;
        }
    }

    /// <summary>
    /// The loaded objects come in the order of the equipped weapons; a weapon whose object failed
    /// to load is skipped in that list and keeps none.
    /// </summary>
    public void SetWeaponObjects(List<GameObject> weaponObjects)
    {
        int next = 0;
        for (int i = 0; i < _items.Count && next < weaponObjects.Count; i++)
        {
            _objects[i] = weaponObjects[next++].GetComponent<WeaponObject>();
        }
    }

    public bool IsWeaponIdexValid(int index)
    {
        return index >= 0 && index < _items.Count;
    }

    public void SetCurrWeapon(int index)
    {
        if (IsWeaponIdexValid(index))
        {
            _current = index;
        }
    }

    public WeaponItem GetWeaponItem(int index)
    {
        return IsWeaponIdexValid(index) ? _items[index] : null;
    }

    /// <summary>
    /// -1 when no equipped weapon has the key.
    /// </summary>
    public int GetWeaponIndex(string weaponKey)
    {
        return _items.FindIndex(item => item.itemKey == weaponKey);
    }

    public void Destroy()
    {
        for (int i = 0; i < _objects.Count; i++)
        {
            if (_objects[i] != null)
            {
                Object.Destroy(_objects[i].gameObject);
            }
            _objects[i] = null;
        }
    }
}
