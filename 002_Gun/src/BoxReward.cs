/*
 * Serializable data holder that pairs a reward prefab and display name with a collect callback and
 * an optional weapon, which defaults to null.
 */
using UnityEngine;




[System.Serializable]

public class BoxReward 
{

	public GameObject RewardPrefab;

	public string RewardName;

	public System.Action onCollect;

    public WeaponItem Weapon;



	public BoxReward(GameObject rewardPrefab, string name, System.Action onCollect, WeaponItem weapon = null)

	{

		RewardPrefab = rewardPrefab;

		RewardName = name;

		this.onCollect = onCollect;

		Weapon = weapon;

	}

}
