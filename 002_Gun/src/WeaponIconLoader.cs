/*
 * Keeps a static reference to the most recently awakened instance and clears it on destroy.
 * LoadAll steps through every skin of each weapon in _allWeapons, yielding one frame per skin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WeaponIconLoader : MonoBehaviour
{
    public static WeaponIconLoader ActiveInstance { get; private set; }

    private List<WeaponItem> _allWeapons;

    void Awake()
    {
        ActiveInstance = this;
    }

    void OnDestroy()
    {
        ActiveInstance = null;
    }

    public IEnumerator LoadAll()
    {
        
        foreach(WeaponItem wpn in _allWeapons)
        {
            WeaponSkin[] allSkins = wpn.availableSkins;
            foreach(WeaponSkin skn in allSkins)
            {
                yield return null;
            }
        }
    }
}
