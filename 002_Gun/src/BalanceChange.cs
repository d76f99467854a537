using System;
using UnityEngine;

/// <summary>
/// Steps must be sorted by ascending killThreshold, because the lookup stops at the first unmet
/// one.
/// </summary>
[Serializable]
internal class BalanceChange
{
	[Tooltip("If user killed more enemies than the threshold -> several modifications can be made")]
	public int killThreshold;

	[Tooltip("After reaching kill threshold the limit of max enemies on path will be increased by this value")]
	public int pathLimitIncrease;
}
