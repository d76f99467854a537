/*
 * Holds one gear category with its list of graphics objects, the index of the one shown, and a
 * flag for a switch in progress.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameObjectsHolder
{
    public GearItem.GearItemCategory Category;
    public List<GameObject> itemsGraphics;

    private int _currentItem;

    public int currentItem
    {
        get { return _currentItem; }
        set { _currentItem = value; }
    }

    public bool isSwitchInProgress;

    public GameObjectsHolder(GearItem.GearItemCategory category)
    {
        Category = category;
        // Every new holder starts at index 0 of itemsGraphics.
        currentItem = 0;
    }
}
