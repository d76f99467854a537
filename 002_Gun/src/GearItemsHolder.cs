/*
 * Plain container pairing a gear category with its item list, a parent object and a loaded-weapon
 * counter.
 */
using UnityEngine;
using System.Collections.Generic;

public class GearItemsHolder
{
	public GearItem.GearItemCategory Category;
	public List<GearItem> items;
	public GameObject _weaponsParent;
	public int _countOfLoadedWeapons;

	public GearItemsHolder(GearItem.GearItemCategory category, GameObject parent)
	{
		Category = category;
		_weaponsParent = parent;
	}
}
