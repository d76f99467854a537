/*
 * Holds an ordered list of rank thresholds, each with its own rewards. It maps an experience value
 * to a rank index, to the distance to the next rank, and to that rank's name, icon and rewards.
 * Most index lookups clamp an index past the end to the last rank. GrantRewardsForAquiredRanks
 * walks every rank up to the player's current one and hands out gun rewards the player does not
 * yet own.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class RanksDefinition : ScriptableObject
{
    public List<Rank> ranks;
    public GameObject prefab;

    [System.Serializable]
    public class Rank
    {
        public string textureName = string.Empty;
        public string rankName = "rank 0";
        public int valueRequired = 0;
        public int hardCurrencyAdd = 2;
        public bool energyReward = true;
        public bool grenadeReward = true;

        public bool equipOnReward = false;
        public WeaponItem gunReward = null;
    }

    /// <summary>
    /// Scans ranks in list order and returns the last index whose threshold is at or below value,
    /// stopping at the first threshold above it, so thresholds are expected to ascend. With
    /// thresholds 0, 100, 250: value 180 gives 1, value 300 gives 2, and a value below the first
    /// threshold still gives 0. Returns -1 only for a null or empty list.
    /// </summary>
    public int GetRank(int value)
    {
        if (ranks == null || ranks.Count <= 0)
        {
            return -1;
        }

        var rankIndex = 0;
        for (var i = 0; i < ranks.Count; i++)
        {
            if (value >= ranks[i].valueRequired)
            {
                rankIndex = i;
            }
            else
            {
                return rankIndex;
            }
        }

        return rankIndex;
    }

    public int GetXpForRankIndex(int index)
    {
        if (index >= ranks.Count)
        {
            return ranks[ranks.Count - 1].valueRequired;
        }

        return ranks[index].valueRequired;
    }

    public WeaponItem GetGunReward(int index)
    {
        return index < ranks.Count ? ranks[index].gunReward : null;
    }

    /// <summary>
    /// Returns how far value is from the first threshold above it; with thresholds 0, 100, 250 and
    /// value 180 that is 70. Returns 0 once value reaches the last threshold, and -1 for a null or
    /// empty list.
    /// </summary>
    public int GetRemainingValue(int value)
    {
        if (ranks == null || ranks.Count <= 0)
        {
            return -1;
        }

        for (var i = 0; i < ranks.Count; i++)
        {
            if (value < ranks[i].valueRequired)
            {
                return ranks[i].valueRequired - value;
            }
        }

        return 0;
    }

    /// <summary>
    /// Creates a new instance of prefab on every call, which the caller then holds, and adds either
    /// an NGUI UITexture or a uGUI Image before requesting the rank texture from the ranks bundle.
    /// </summary>
    public GameObject GetRankIconPrefab(int index, bool ngui = true)
    {
        if (ranks == null || ranks.Count <= 0 || index < 0)
        {
            return null;
        }

        var go = Instantiate(prefab);
        go.name = "rank-" + index;
        if (ngui)
        {
            var texture = go.AddComponent<UITexture>();
            TextureLoader.ActiveInstance.LoadAndSetTexture(texture, ranks[index].textureName,
                GameConsts.RANKS_BUNDLE_NAME);
        }
        else
        {
            var textureImage = go.AddComponent<UnityEngine.UI.Image>();
            // The Image keeps its RGB values but is made fully transparent before the texture is
            // requested.
            textureImage.color = new Color(textureImage.color.r, textureImage.color.g, textureImage.color.b, 0f);
            TextureLoader.ActiveInstance.LoadAndSetTexture(textureImage, ranks[index].textureName,
                GameConsts.RANKS_BUNDLE_NAME);
        }

        return go;
    }

    /// <summary>
    /// Indices past the end fall back to the last rank's localized name; a null or empty list or a
    /// negative index gives an empty string.
    /// </summary>
    public string GetRankName(int index)
    {
        if (ranks == null || ranks.Count <= 0 || index < 0)
        {
            return string.Empty;
        }

        if (index >= ranks.Count)
        {
            return Localization.Get(ranks[ranks.Count - 1].rankName);
        }

        return Localization.Get(ranks[index].rankName);
    }

    /// <summary>
    /// Same clamping as GetRankName; returns 0 when there is no rank to read.
    /// </summary>
    public int GetHardCurrency(int pRankIndex)
    {
        if (ranks == null || ranks.Count <= 0 || pRankIndex < 0)
        {
            return 0;
        }

        if (pRankIndex >= ranks.Count)
        {
            return ranks[ranks.Count - 1].hardCurrencyAdd;
        }

        return ranks[pRankIndex].hardCurrencyAdd;
    }

    /// <summary>
    /// Defaults to true, not false, when the list is null or empty or the index is negative;
    /// indices past the end read the last rank.
    /// </summary>
    public bool GetEnergyReward(int pRankIndex)
    {
        if (ranks == null || ranks.Count <= 0 || pRankIndex < 0)
        {
            return true;
        }

        if (pRankIndex >= ranks.Count)
        {
            return ranks[ranks.Count - 1].energyReward;
        }

        return ranks[pRankIndex].energyReward;
    }

    /// <summary>
    /// Same defaults and clamping as GetEnergyReward.
    /// </summary>
    public bool GetGrenadeReward(int pRankIndex)
    {
        if (ranks == null || ranks.Count <= 0 || pRankIndex < 0)
        {
            return true;
        }

        if (pRankIndex >= ranks.Count)
        {
            return ranks[ranks.Count - 1].grenadeReward;
        }

        return ranks[pRankIndex].grenadeReward;
    }

    /// <summary>
    /// For each rank index from 0 through the rank for the stored XP count, the gun reward is
    /// granted free unless the bought-weapons list already holds an item with the same itemKey.
    /// </summary>
    public void GrantRewardsForAquiredRanks()
    {
        var aquiredWeapons = EquipmentManager.Instance.GetBoughtWeapons();

        var playerRank = GetRank(UserPreferences.XpCount);
        for (var i = 0; i <= playerRank; i++)
        {
            var rewardWeapon = ranks[i].gunReward;
            if (rewardWeapon == null)
            {
                continue;
            }

            // This flag is set when the reward is already owned, and that rank is then skipped.
            var needReward = false;
            foreach (var aquiredWeapon in aquiredWeapons)
            {
                if (aquiredWeapon.itemKey != rewardWeapon.itemKey)
                {
                    continue;
                }

                needReward = true;
                break;
            }

            if (needReward)
            {
                continue;
            }

            PersistentDataAccessors.AddItemFree(rewardWeapon, 1);

            var secondaryWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
            var primaryWeapon = EquipmentManager.Instance.GetPrimaryWeapon();

            // A newly granted gun goes to the "weapon" slot if it beats the current secondary
            // weapon's power; otherwise to the "pistol" slot if there is no primary weapon or it
            // beats the primary's power. If neither holds, the gun is added but not equipped.
            if (rewardWeapon.WeaponPower > secondaryWeapon.WeaponPower)
            {
                PersistentDataAccessors.EquipItemToSlot("weapon", rewardWeapon.itemKey);
            }
            else if (primaryWeapon == null || rewardWeapon.WeaponPower > primaryWeapon.WeaponPower)
            {
                PersistentDataAccessors.EquipItemToSlot("pistol", rewardWeapon.itemKey);
            }
        }
    }
}
