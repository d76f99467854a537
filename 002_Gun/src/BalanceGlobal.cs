/*
 * Global tuning asset holding spawn, speed and unit-limit properties, headshot score multiplier
 * increases and the module ranges.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BalanceGlobal : Balance
{
	[SerializeField]
	public List<BalanceProperty> prop_spawnTimeModifier;

	[SerializeField]
	public List<BalanceProperty> prop_majorSpeedMultiplier;

	public float def_majorSpeedMultiplier = 1f;

	[SerializeField]
	public List<BalanceProperty> prop_maxUnitsLimit;

	public float def_maxUnitsLimit = 4f;

	[SerializeField]
	public List<int> scoreMultiplierIncreaseForHeadshots = new List<int>();

	[SerializeField]
	public List<BalanceProperty> prop_moduleRanges;

	/// <summary>
	/// Only the _from of each step is returned, and the values are ignored; returns null when there
	/// are no steps.
	/// </summary>
	public int[] GetModuleRanges()
	{
		if (prop_moduleRanges == null || prop_moduleRanges.Count == 0)
		{
			return null;
		}
		int[] array = new int[prop_moduleRanges.Count];
		for (int i = 0; i < prop_moduleRanges.Count; i++)
		{
			array[i] = prop_moduleRanges[i]._from;
		}
		return array;
	}
}
