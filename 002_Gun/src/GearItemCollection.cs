/*
 * A list of gear items with a linear lookup by itemKey. GetGearIndex returns -1 when no item
 * matches, and GetByName turns that into null.
 */
using UnityEngine;
using System.Collections.Generic;

public class GearItemCollection : ScriptableObject
{
    public List<GearItem> items = new List<GearItem>();

    public GearItem GetByName(string name)
    {
        int index = GetGearIndex(name);

        if (index < 0)
            return null;

        return items[index];
    }

    public int GetGearIndex(string name)
    {
        int cnt = items.Count;

        for (int i = 0; i < cnt; i++)
        {
            // The first match wins, so a later item with the same key is never returned.
            if (name == items[i].itemKey)
                return i;
        }

        return -1;
    }
}
