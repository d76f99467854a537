/*
 * Popup singleton that grants rewards and then animates them one by one. The Set* builders make a
 * list of BoxReward entries, each holding a prefab, a label, a grant action and an optional
 * weapon, and each usually also returns a VirtualGoodsPack describing the same goods. SetRewards
 * runs every grant action at once and keeps the list for display. Show picks the visuals for a
 * Type and wires the two buttons. The rewards button starts the ShowRewards coroutine, which steps
 * through the list in step with the animator's "NextReward" state. The collect button drops
 * entries until none are left, then either runs the next action from the static RewardsSchedule or
 * closes the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using UnityEngine;
using Galnovia;
using Gun;
using Gun.PvP;


public class RewardsController : AbstractSingletonPopup<RewardsController>
{
    /// <summary>
    /// Static queue of follow-up actions, shared by every instance. StartSchedule runs and removes
    /// the front entry. The collect handler calls StartSchedule when a popup finishes and entries
    /// remain. OnDestroy empties the list, because a static list outlives the destroyed object.
    /// </summary>
    public static List<System.Action> RewardsSchedule = new List<System.Action>();

    /// <summary>
    /// Values are explicit and start at 1. A value is passed into base.Show, and ShowDequeuedPopup
    /// later casts the single boxed parameter back to this enum.
    /// </summary>
    public enum Type
    {
        rankUp = 1,
        basicBox = 2,
        specialBox = 3,
        weaponBox = 4,
        pvpNewLeague = 5,
        justReward = 6
    }

    /// <summary>
    /// SHOWN is dispatched at the end of every Show that gets past base.Show.
    /// SUMMARY_POPUPS_DISPLAYED is dispatched when the collect handler closes the popup with an
    /// empty schedule.
    /// </summary>
    public struct Events
    {
        public const string SUMMARY_POPUPS_DISPLAYED = "PanelLevelSummary.SUMMARY_POPUPS_DISPLAYED";
        public const string SHOWN                    = "PanelLevelSummary.SHOWN";
    }
    #region Settings

    public UIButtonDelegate RewardsButton;
    public UIButtonDelegate CollectButton;

    public UITexture RankIcon;
    public UILabelExt RankUpMessage;
    public UILabelExt RankUpDescription;
    [SerializeField]
    private UISprite _PvPLeagueBadge;
    [SerializeField]
    private UILabel _PvPSubleagueNumber;
    /// <summary>
    /// Serves as the parent transform for each reward instance that ShowRewards spawns.
    /// </summary>
    public GameObject RewardPrefab;
    public UILabelExt RewardLabel;

    /// <summary>
    /// Templates that ShowRewards instantiates one at a time. GetRewardPrefabForGear and the Set*
    /// builders choose among them.
    /// </summary>
    public GameObject EaglesRewardPrefab;
    public GameObject EnergyRewardPrefab;
    public GameObject MedkitRewardPrefab;
    public GameObject SpotterRewardPrefab;
    public GameObject GrenadeRewardPrefab;
    public GameObject AdrenalineRewardPrefab;
    public GameObject CoinRewardPrefab;
    public GameObject GunRewardPrefab;

    public AudioClip boxOpenSound;
    public AudioClip boxOpenedSound;
    public AudioClip RankUpSound;
    public AudioClip boxFlyInSound;
    public AudioClip anotherOpenedSound;
    /// <summary>
    /// Indexed by Show: 0 for basicBox and justReward, 1 for specialBox, 2 for weaponBox. Indexes
    /// are clamped to the last element, so the array needs at least one texture.
    /// </summary>
    public Texture[] crateTextures;
    public Renderer crateRenderer;
    
    /// <summary>
    /// Weapon rewards overwrite this label with the "actionEquip" text. Nothing shown here sets it
    /// back.
    /// </summary>
    public UILabelExt collectButtonText;

    #endregion

    /// <summary>
    /// Rewards still to be displayed, in order. SetRewards replaces the list, and both ShowRewards
    /// and the collect handler remove entries from the front.
    /// </summary>
    private List<BoxReward> BoxRewards = new List<BoxReward>();
    /// <summary>
    /// Every instance ShowRewards creates. CleanupAfterShow destroys them.
    /// </summary>
    private List<GameObject> spawnedPrefabs = new List<GameObject>();
    private Animator animator;
    private AudioSource audioSource;

    /// <summary>
    /// Awake sets this to empty. When it is non-empty, the final collect loads the main menu with
    /// it instead of hiding the popup.
    /// </summary>
    private string view;
    /// <summary>
    /// Handle to the running ShowRewards pass, so that CleanupAfterShow can stop it before a new
    /// pass starts.
    /// </summary>
    private Coroutine showRewardsCoroutine;
    /// <summary>
    /// Set by SkipDelay 0.7 s after Show. Until then OnClick ignores taps.
    /// </summary>
    private bool skipDelayDone;

    /// <summary>
    /// Counts PlayBoxOpenedSound calls since the last reset. The collect handler resets it when a
    /// popup closes, and so does the re-armed open handler.
    /// </summary>
    private int openedSoundCounter;

    #region Main Logic

    /// <summary>
    /// Clicks in the first 0.7 s after Show do nothing. Later clicks fire the animator's Skip
    /// trigger.
    /// </summary>
    private void OnClick()
    {
        if (skipDelayDone)
            animator.SetTrigger("Skip");
    }

    /// <summary>
    /// Caches the AudioSource and Animator that sit on this same GameObject. Every sound and
    /// trigger call later in the file needs them.
    /// </summary>
    protected override void Awake()
    {
        view = string.Empty;
        audioSource = GetComponent<AudioSource>();
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Stops any earlier ShowRewards pass, clears a pending Collect trigger left from it, and
    /// destroys its spawned instances, so a new pass starts from a clean animator and scene.
    /// </summary>
    void CleanupAfterShow()
    {
        if (showRewardsCoroutine != null)
        {
            StopCoroutine(showRewardsCoroutine);
        }
        animator.ResetTrigger("Collect");
        foreach (GameObject item in spawnedPrefabs)
        {
            UnityEngine.Object.Destroy(item);
        }

    }

    /// <summary>
    /// Plays the list from the front. For each entry it waits until the animator leaves
    /// "NextReward", spawns the prefab, shows the label, waits until the animator enters
    /// "NextReward" again, then destroys the instance. The grants themselves already ran in
    /// SetRewards, so this pass is visual only. If the list is empty at start, it goes straight to
    /// the fade-out.
    /// </summary>
    IEnumerator ShowRewards()
    {
        while (BoxRewards.Count > 0)
        {
            // Waits here so the previous reward's "NextReward" state ends before the next prefab
            // appears. Without this, one animation cycle would cover two rewards.
            while (animator.GetCurrentAnimatorStateInfo(0).IsName("NextReward"))
            {
                yield return null;
            }

            var currReward = BoxRewards[0];

            var rewardInstance = (GameObject) GameObject.Instantiate(currReward.RewardPrefab);
            spawnedPrefabs.Add(rewardInstance);
            var origPosition = rewardInstance.transform.position;
            var origScale = rewardInstance.transform.localScale;

            // The weapon icon is drawn on the instance's first child, so the gun prefab must have
            // at least one child transform.
            if (currReward.Weapon != null && GearPreviewMeister.instance != null)
            {
                var skin = currReward.Weapon.defaultSkin;
                GearPreview gearPreview = GearPreviewMeister.instance.GetOrInstantiateGearPreview(rewardInstance.transform.GetChild(0).gameObject);
                gearPreview.Display2DIcon(currReward.Weapon, skin, GearIconMode.BigResolution | GearIconMode.Glow, 5f, 13);
            }

            // Setting parent keeps the world pose. Writing the prefab's own position and scale
            // back as local values then places the instance relative to RewardPrefab.
            rewardInstance.transform.parent = RewardPrefab.transform;
            rewardInstance.transform.localPosition = origPosition;
            rewardInstance.transform.localScale = origScale;

            RewardLabel.text = currReward.RewardName;

            // Entering "NextReward" marks the end of this reward's display.
            while (!animator.GetCurrentAnimatorStateInfo(0).IsName("NextReward"))
            {
                yield return null;
            }

            Destroy(rewardInstance);

            // The collect handler may already have removed this entry with RemoveAt(0). Removing
            // by reference after a Contains check keeps the next reward from being dropped twice.
            if (BoxRewards.Contains(currReward))
            {
                BoxRewards.Remove(currReward);
            }
        }

        // here we should fadeout box and wait till animations would finished

        animator.SetTrigger("FadeOut");

        // Waits for the length of the state the animator reports right now. Then it runs the
        // collect handler, which, with the list empty, closes the popup or starts the next
        // scheduled action.
        yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);

        CollectButton.onClickHandler();
    }

    IEnumerator SkipDelay()
    {
        yield return new WaitForSeconds(0.7f);
        skipDelayDone = true;
    }

    /// <summary>
    /// Dispatched by the collect handler only when no scheduled action remains.
    /// </summary>
    private void OnPopupsDisplayed()
    {
        Evt.Dispatch(Events.SUMMARY_POPUPS_DISPLAYED);
    }
    #endregion

    public void OnDestroy()
    {
        RewardsSchedule.Clear();  
    }

    /// <summary>
    /// The front action runs before it is removed, so an action that looks at RewardsSchedule still
    /// sees itself at index 0. An empty schedule does nothing.
    /// </summary>
    public void StartSchedule()
    {
        if (RewardsSchedule.Count > 0)
        {
            RewardsSchedule[0]();
            RewardsSchedule.RemoveAt(0);
        }

    }

    /// <summary>
    /// Only deactivates the object. It does not stop coroutines or destroy spawned instances;
    /// CleanupAfterShow does that.
    /// </summary>
    public override void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// For chest-based types (basicBox, specialBox, weaponBox, justReward) the rewards must already
    /// be set with a Set* method. justReward starts ShowRewards at once, and ShowRewards reads
    /// BoxRewards on its first step.
    /// </summary>
    public void Show(RewardsController.Type popupType, bool  enqueue = true)
    {

        // When base.Show returns false, nothing is activated or wired. A queued call comes back
        // later through ShowDequeuedPopup.
        if (!base.Show(enqueue, popupType))
            return;


        gameObject.SetActive(true);
        StartCoroutine(SkipDelay());

        // Handlers must be assigned before the switch, because the justReward case calls
        // RewardsButton's handler directly.
        AssignClickHandlers();

        switch (popupType)
        {
            case Type.rankUp:
                
                RanksDefinition lRanksDef = PersistentAssets.instance.ranks;

                // GetRank gives a zero-based index into ranks. For example, index 4 is shown as
                // "Rank 5" on the next lines.
                int rank = lRanksDef.GetRank(UserPreferences.XpCount);

                TextureLoader.ActiveInstance.LoadAndSetTexture(RankIcon, lRanksDef.ranks[rank].textureName,
                    GameConsts.RANKS_BUNDLE_NAME, 160, 160);

                RankUpMessage.text = Localization.Get("missionRewardsRank") + " " + (rank + 1);
                RankUpDescription.text = string.Format(Localization.Get("missionRewardsPromotion"), 
                    lRanksDef.GetRankName(rank).ToUpper());
                animator.SetTrigger("Start");
                break;

            case Type.pvpNewLeague:
                PvPRank newRank = PvPRankManager.Instance.GetCurrentRankData();

                _PvPLeagueBadge.gameObject.SetActive(true);
                _PvPLeagueBadge.spriteName = newRank.rankBadge;
                _PvPSubleagueNumber.text = newRank.RankNumber;
                RankUpMessage.text = string.Empty;
                // HexColor opens an NGUI color tag around the league name, and "[-]" closes it.
                // The whole format string is upper-cased before substitution.
                RankUpDescription.text = string.Format(Localization.Get("pvpNewLeaguePromotion").ToUpper(), newRank.HexColor + newRank.LocalizedName.ToUpper() + "[-]");
                animator.SetTrigger("Start");
                break;

            case RewardsController.Type.basicBox:
                {
                    // Min clamps the index to the last texture. With only two textures,
                    // weaponBox's index 2 becomes 1.
                    int i = Mathf.Min(0, crateTextures.Length - 1);
                    crateRenderer.material.mainTexture = crateTextures[i];
                    animator.SetTrigger("OnlyBox");
                }
                break;
            case RewardsController.Type.specialBox:
                {
                    int i = Mathf.Min(1, crateTextures.Length - 1);
                    crateRenderer.material.mainTexture = crateTextures[i];
                    animator.SetTrigger("OnlyBox");
                }
                break;
            case RewardsController.Type.weaponBox:
                {
                    int i = Mathf.Min(2, crateTextures.Length - 1);
                    crateRenderer.material.mainTexture = crateTextures[i];
                    animator.SetTrigger("OnlyBox");
                }
                break;
            case RewardsController.Type.justReward:
                {
                    int i = Mathf.Min(0, crateTextures.Length - 1);
                    crateRenderer.material.mainTexture = crateTextures[i];
                    // No chest is shown. Calling the open handler here starts the reward sequence
                    // without a tap.
                    animator.SetTrigger("DontShowChest");
                    RewardsButton.onClickHandler();
                }
                break;

        }

        // Runs for every type, including types that matched no case.
        OnIntroFinish();

        Evt.Dispatch(Events.SHOWN);
    }

    private void AssignClickHandlers()
    {
        // Opening plays the sound and fires "OpenBox". It then swaps itself for a no-op, so
        // further taps cannot start a second ShowRewards pass while one runs.
        RewardsButton.onClickHandler = () =>
        {
            animator.SetTrigger("OpenBox");
            audioSource.clip = boxOpenSound;
            audioSource.Play();

            RewardsButton.onClickHandler = () => { };

            CleanupAfterShow();
            showRewardsCoroutine = StartCoroutine(ShowRewards());
        };

        // Each collect fires "Collect" and drops the front entry. While entries remain it returns.
        // ShowRewards also calls this handler once the list is empty, which closes the popup or
        // moves on.
        CollectButton.onClickHandler = () =>
        {
            if (BoxRewards.Count > 0)
            {
                animator.SetTrigger("Collect");
                BoxRewards.RemoveAt(0);
                if (BoxRewards.Count >= 1)
                    return;
            }
            // With nothing scheduled, the handler disables itself and either loads the main menu
            // with view or hides the popup and ends the outro. It then dispatches
            // SUMMARY_POPUPS_DISPLAYED.
            if (RewardsSchedule.Count < 1)
            {
                CollectButton.onClickHandler = () => { };
                if (!string.IsNullOrEmpty(view))
                {
                    SceneLoader.Instance.LoadMainMenu(view);
                }
                else
                {
                    Hide();
                    OnOutroFinish();
                }
                OnPopupsDisplayed();
                openedSoundCounter = 0;
            }
            else 
            {
                // The open handler replaced itself with a no-op, so it is re-armed here for the
                // next scheduled popup. Its counter reset makes that popup's first opened sound
                // the main clip again.
                RewardsButton.onClickHandler = () =>
                {
                    openedSoundCounter = 0;

                    animator.SetTrigger("OpenBox");
                    audioSource.clip = boxOpenSound;
                    audioSource.Play();

                    RewardsButton.onClickHandler = () => { };

                    CleanupAfterShow();
                    showRewardsCoroutine = StartCoroutine(ShowRewards());
                };

                // OnOutroFinish runs before the scheduled action, so the action starts only after
                // this popup's outro has been reported.
                OnOutroFinish();
                StartSchedule();
            }
        };

    }

    /// <summary>
    /// Builds up to three rewards for reaching newRank: an optional energy refill, an optional
    /// grenade, and then either the rank's gun or its hard currency. It grants them through
    /// SetRewards and returns the pack, which lists the grenade, gun or currency but not the energy
    /// refill.
    /// </summary>
    public VirtualGoodsPack SetRankUpReward(int newRank)
    {

        VirtualGoodsPack vgoodsPack = new VirtualGoodsPack();
        RanksDefinition lRanksDef = PersistentAssets.instance.ranks;

        float prizeForLevelUp = 0f;
        List<BoxReward> rewards = new List<BoxReward>();

        if (lRanksDef.GetEnergyReward(newRank))
        {
            rewards.Add(new BoxReward(EnergyRewardPrefab, "[E7B008]100%[-] " + Localization.Get("missionRewardsEnergy"), () => DailyChallengeController.RefillEnergyToMax(), null));
        }

        if (lRanksDef.GetGrenadeReward(newRank))
        {
            vgoodsPack.AddGear(EquipmentManager.Instance.GrenadeItem, 1);
            rewards.Add(new BoxReward(GrenadeRewardPrefab, "[E7B008]+1[-] " + Localization.Get("itemGrenade"), () => UserPreferences.Grenades++, null));
            
        }

        WeaponItem gunReward = lRanksDef.GetGunReward(newRank);

        // The bundle is preloaded before the ownership check, so an owned gun's bundle is still
        // requested.
        if (gunReward)
            AssetBundleManager.PreLoadAssetBundle(gunReward.WeaponBundleName);

        // A gun the player already bought is replaced by the rank's hard-currency prize in the
        // else branch.
        if (EquipmentManager.Instance.GetBoughtWeapons().Contains(gunReward))
        {
            gunReward = null;
        }

        if (gunReward != null)
        {
            vgoodsPack.AddGear(gunReward);

            rewards.Add(new BoxReward(GunRewardPrefab, gunReward.LocalizedName.ToUpper(), () =>
            {
                // The grant marks the gun as owned under its itemKey. It equips the gun to the
                // "pistol" slot only when that rank's equipOnReward is set.
                PersistentData.SetInt(gunReward.itemKey, 1);

                if (lRanksDef.ranks[newRank].equipOnReward)
                {
                    PersistentDataAccessors.EquipItemToSlot("pistol", gunReward.itemKey);
                }
            }, gunReward));
        }
        else
        {
            prizeForLevelUp = lRanksDef.GetHardCurrency(newRank);
            vgoodsPack.HardCurrency = prizeForLevelUp;
            rewards.Add(new BoxReward(EaglesRewardPrefab, "[E7B008]+" + prizeForLevelUp + "[-] " + Localization.Get("eagles"),
                () => UserPreferences.HardCurrency += prizeForLevelUp, null));
        }


        // SetRewards runs every grant immediately, so the player has the goods even if the popup
        // is never opened.
        SetRewards(rewards.ToArray());

        return vgoodsPack;
    }

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so itemIndex is 0 to 3. Each of
    /// the four boosts has a 1-in-4 chance.
    /// </summary>
    public static GearItem GetRandomBoost()
    {
        int itemIndex = UnityEngine.Random.Range(0, 4);
        if (itemIndex == 0)
        {
            return EquipmentManager.Instance.GrenadeItem;
        }
        else if (itemIndex == 1)
        {
            return EquipmentManager.Instance.MedkitItem;
        }
        else if (itemIndex == 2)
        {
            return EquipmentManager.Instance.AdrenalineItem;
        }
        else if (itemIndex == 3)
        {
            return EquipmentManager.Instance.SpotterItem;
        }
        else
        {
            return EquipmentManager.Instance.MedkitItem;
        }
    }

    /// <summary>
    /// Returns an index drawn in proportion to weights, using cumulative sums. For {90,100,90} the
    /// sums are {90,190,280} and rnd lies in 0..280. Values 0–90 give 0 (91 outcomes), 91–190 give
    /// 1, and 191–280 give 2. An empty array makes Aggregate throw. If every weight is zero, the
    /// result is 0.
    /// </summary>
    public static int GetRandomReward(int[] weights)
    {
        int nWeights = weights.Aggregate((a, b) => a + b);
        int[] weightSum = new int[weights.Length];
        // The +1 makes nWeights itself a possible value. The total therefore has nWeights+1
        // outcomes, and index 0 gets the extra one.
        int rnd = UnityEngine.Random.Range(0, nWeights + 1);
        int sortedIndex = 0;

        weightSum[0] = weights[0];
        for (int i = 1; i < weights.Length; i++)
            weightSum[i] = weightSum[i - 1] + weights[i];

        // Stops at the first cumulative sum that is at least rnd. The length check keeps the index
        // in range.
        while (rnd > weightSum[sortedIndex] && sortedIndex != weights.Length - 1)
            ++sortedIndex;

        return sortedIndex;
    }

    /// <summary>
    /// Turns an existing pack into display and grant entries: one per distinct gear with its count,
    /// then coins and eagles. The pack itself is returned unchanged.
    /// </summary>
    public VirtualGoodsPack SetCustomRewards(VirtualGoodsPack rewardsPack)
    {
        List<BoxReward> rewards = new List<BoxReward>();

        var countedGears = rewardsPack.GetCountedGears();

        foreach (var gear in countedGears)
        {
            int count = gear.Value;
            GearItem currGear = gear.Key;
            bool isWeapon = currGear is WeaponItem;
            WeaponItem currWeapon = isWeapon ? currGear as WeaponItem : null;
            // Weapons are labelled by name alone, and other gear by count and name. For example, 3
            // medkits read "+3" followed by the medkit's name.
            string gearNameForButton = isWeapon?currGear.LocalizedName.ToUpper(): "[E7B008]+" + gear.Value + "[-] "+currGear.LocalizedName;

            if (isWeapon)
                AssetBundleManager.PreLoadAssetBundle(currWeapon.WeaponBundleName);

            // count and currGear are locals declared inside the loop, so each closure grants its
            // own gear and amount.
            rewards.Add(new BoxReward(
                    GetRewardPrefabForGear(currGear), gearNameForButton,
                    () => EquipGear(currGear, count),
                    isWeapon ? currWeapon : null
                    ));
        }

        // Currency is truncated to int before the check, so a value such as 0.9 adds no entry.
        int coins = (int) rewardsPack.SoftCurrency;
        if (coins > 0)
        {
            rewards.Add(new BoxReward(
                CoinRewardPrefab, "[E7B008]+" + coins + "[-] " + Localization.Get("coins"),
                () => UserPreferences.SoftCurrency += coins,
                null
                ));
        }

        int eagles = (int) rewardsPack.HardCurrency;
        if (eagles > 0)
        {
            rewards.Add(new BoxReward(
                EaglesRewardPrefab, "[E7B008]+" + rewardsPack.HardCurrency + "[-] " + Localization.Get("eagles"),
                () => UserPreferences.HardCurrency += eagles,
                null
                ));
        }

        SetRewards(rewards.ToArray());
        return rewardsPack;
    }

    /// <summary>
    /// Consumables are matched by reference against EquipmentManager's items. Any other non-weapon
    /// gear logs an error and returns null, and ShowRewards then tries to instantiate that null
    /// prefab.
    /// </summary>
    private GameObject GetRewardPrefabForGear(GearItem gearItem)
    {
        if (gearItem is WeaponItem)
        {
            return GunRewardPrefab;
        }

        EquipmentManager eqManager = EquipmentManager.Instance;
        if (gearItem == eqManager.GrenadeItem)
        {
            return GrenadeRewardPrefab;
        }

        if (gearItem == eqManager.MedkitItem)
        {
            return MedkitRewardPrefab;
        }

        if (gearItem == eqManager.AdrenalineItem)
        {
            return AdrenalineRewardPrefab;
        }

        if (gearItem == eqManager.SpotterItem)
        {
            return SpotterRewardPrefab;
        }

        DDebug.LogError("Gear not handled by rewards controller: " + gearItem.itemKey);
        return null;
    }


    /*
     * Grants the gear: a weapon is added and equipped, consumables get count units added
     */
    private void EquipGear(GearItem gearItem, int count)
    {
        if (gearItem is WeaponItem)
        {
            PersistentDataAccessors.AddItemFree(gearItem, 1);
            // The current secondary weapon is written back into "pistol" before the new item takes
            // the "weapon" slot.
            PersistentDataAccessors.EquipItemToSlot("pistol", EquipmentManager.Instance.GetSecondaryWeapon().itemKey);
            PersistentDataAccessors.EquipItemToSlot("weapon", gearItem.itemKey);
            return;
        }

        EquipmentManager eqManager = EquipmentManager.Instance;
        if (gearItem == eqManager.GrenadeItem)
        {
            UserPreferences.Grenades+=count;
            return;
        }

        if (gearItem == eqManager.MedkitItem)
        {
            UserPreferences.Medkits+=count;
            return;
        }

        if (gearItem == eqManager.AdrenalineItem)
        {
            UserPreferences.Adrenalines+=count;
            return;
        }

        if (gearItem == eqManager.SpotterItem)
        {
            UserPreferences.Spotters+=count;
            return;
        }
        DDebug.LogError("Gear not handled by rewards controller: " + gearItem.itemKey);
    }

    /// <summary>
    /// Always grants three rewards: one boost type, coins and eagles. It returns no pack and
    /// reports the reason and currency amounts to analytics.
    /// </summary>
    public void SetStarBonusRewards(string bonusReason)
    {
        int[] eagleValues = new int[] { 1, 2, 3 };
        int[] eagleWeights = new int[] { 90, 100, 90 };
        int[] coinValues = new int[] { 2800, 2850, 2900, 2950, 3000, 3050, 3100 };
        int[] coinWeights = new int[] { 1, 1, 1, 1, 1, 1, 1 };
        int[] boostAmount = new int[] { 1, 2, 3 };
        int[] boostWeight = new int[] { 50, 5, 1 };

        // With weights {90,100,90}, 2 eagles is the most likely result (100 of 281 outcomes). The
        // seven coin values are close to even, and index 0 has 2 of 8 outcomes.
        int eagles = eagleValues[GetRandomReward(eagleWeights)];
        int coins = coinValues[GetRandomReward(coinWeights)];
        int boostAmout = boostAmount[GetRandomReward(boostWeight)];
        // Range(0,3) gives 0, 1 or 2. Here 0 is grenade, 1 is medkit, and 2 keeps the adrenaline
        // defaults set just below.
        int boostType = UnityEngine.Random.Range(0, 3);

        string boostText = "itemAdrenaline";
        GameObject boostPrefab = AdrenalineRewardPrefab;
        if (boostType == 0)
        {
            boostText = "itemGrenade";
            boostPrefab = GrenadeRewardPrefab;
        }
        else if(boostType == 1)
        {
            boostText = "itemMedkit";
            boostPrefab = MedkitRewardPrefab;
        }
        SetRewards(new BoxReward[] 
        { 
            new BoxReward(boostPrefab, "[E7B008]+" + boostAmout + "[-] " + Localization.Get(boostText), () => {
                if (boostType == 0)
                {
                    UserPreferences.Grenades += boostAmout;
                }
                else if (boostType == 1)
                {
                    UserPreferences.Medkits += boostAmout;
                }
                else
                {
                    UserPreferences.Adrenalines += boostAmout;
                }
            }),
            new BoxReward(CoinRewardPrefab, "[E7B008]+" + coins + "[-] " + Localization.Get("coins"), () => UserPreferences.SoftCurrency += coins),
            new BoxReward(EaglesRewardPrefab, "[E7B008]+" + eagles + "[-] " + Localization.Get("eagles"), () => UserPreferences.HardCurrency += eagles) 
        });

        Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", bonusReason, coins, eagles);

    }

    /// <summary>
    /// Same shape as the star bonus, but the returned pack mirrors the granted coins, eagles and
    /// boost.
    /// </summary>
    public VirtualGoodsPack SetBasicCrateRewards()
    {
        VirtualGoodsPack vgoodsPack = new VirtualGoodsPack();

        int[] eagleValues = new int[] { 1, 2, 3, 5, 10 };
        // The sums are {100,150,160,165,166} over 167 outcomes, so 1 eagle comes up 101 times in
        // 167, and 10 eagles once.
        int[] eagleWeights = new int[] { 100, 50, 10, 5, 1 };
        int[] coinValues = new int[] { 600, 650, 700, 750, 800, 850, 900 };
        int[] coinWeights = new int[] { 1, 1, 1, 1, 1, 1, 1 };
        int[] boostAmount = new int[] { 1, 2, 3 };
        int[] boostWeight = new int[] { 100, 5, 1 };

        int eagles = eagleValues[GetRandomReward(eagleWeights)];
        int coins = coinValues[GetRandomReward(coinWeights)];
        int boostAmout = boostAmount[GetRandomReward(boostWeight)];
        int boostType = UnityEngine.Random.Range(0, 3);


        vgoodsPack.SoftCurrency = coins;
        vgoodsPack.HardCurrency = eagles;

        string boostText = "itemAdrenaline";
        GameObject boostPrefab = AdrenalineRewardPrefab;
        if (boostType == 0)
        {
            boostText = "itemGrenade";
            boostPrefab = GrenadeRewardPrefab;
            vgoodsPack.AddGear(EquipmentManager.Instance.GrenadeItem, boostAmout);
        }
        else if (boostType == 1)
        {
            boostText = "itemMedkit";
            boostPrefab = MedkitRewardPrefab;
            vgoodsPack.AddGear(EquipmentManager.Instance.MedkitItem, boostAmout);
        }
        else
        {
            vgoodsPack.AddGear(EquipmentManager.Instance.AdrenalineItem, boostAmout);
        }

        SetRewards(new BoxReward[]
        {
            new BoxReward(boostPrefab, "[E7B008]+" + boostAmout + "[-] " + Localization.Get(boostText), () => {
                if (boostType == 0)
                {
                    UserPreferences.Grenades += boostAmout;
                }
                else if (boostType == 1)
                {
                    UserPreferences.Medkits += boostAmout;
                }
                else
                {
                    UserPreferences.Adrenalines += boostAmout;
                }
            }),
            new BoxReward(CoinRewardPrefab, "[E7B008]+" + coins + "[-] " + Localization.Get("coins"), () => UserPreferences.SoftCurrency += coins),
            new BoxReward(EaglesRewardPrefab, "[E7B008]+" + eagles + "[-] " + Localization.Get("eagles"), () => UserPreferences.HardCurrency += eagles) 
        });

        return vgoodsPack;
    }

    /// <summary>
    /// Same structure as the basic crate with larger tables.
    /// </summary>
    public VirtualGoodsPack SetSpecialCrateRewards(bool cheapCurrencyRewards)
    {
        VirtualGoodsPack vgoodsPack = new VirtualGoodsPack();

        int[] eagleValues = new int[] { 5, 10, 25, 30, 60 };
        int[] eagleWeights = new int[] { 70, 60, 25, 20, 1 };
        int[] coinValues = new int[] { 3000, 3500, 4000, 5000, 7500, 10000 };
        int[] coinWeights = new int[] { 50, 40, 30, 20, 5, 1 };
        int[] boostAmount = new int[] { 1, 2, 3 };
        int[] boostWeight = new int[] { 50, 5, 1 };

        // Cheap mode swaps only the eagle tables. The coin tables stay at their higher values.
        if (cheapCurrencyRewards)
        {
            eagleValues = new int[] { 1, 2, 3, 5, 10 };
            eagleWeights = new int[] { 15, 60, 25, 15, 6 };
        }

        int eagles = eagleValues[GetRandomReward(eagleWeights)];
        int coins = coinValues[GetRandomReward(coinWeights)];
        int boostAmout = boostAmount[GetRandomReward(boostWeight)];
        int boostType = UnityEngine.Random.Range(0, 3);

        vgoodsPack.SoftCurrency = coins;
        vgoodsPack.HardCurrency = eagles;

        string boostText = "itemAdrenaline";
        GameObject boostPrefab = AdrenalineRewardPrefab;
        if (boostType == 0)
        {
            boostText = "itemGrenade";
            boostPrefab = GrenadeRewardPrefab;
            vgoodsPack.AddGear(EquipmentManager.Instance.GrenadeItem, boostAmout);
        }
        else if (boostType == 1)
        {
            boostText = "itemMedkit";
            boostPrefab = MedkitRewardPrefab;
            vgoodsPack.AddGear(EquipmentManager.Instance.MedkitItem, boostAmout);
        }
        else
        {
            vgoodsPack.AddGear(EquipmentManager.Instance.AdrenalineItem, boostAmout);
        }

        SetRewards(new BoxReward[]
        {
            new BoxReward(boostPrefab, "[E7B008]+" + boostAmout + "[-] " + Localization.Get(boostText), () => {
                if (boostType == 0)
                {
                    UserPreferences.Grenades += boostAmout;
                }
                else if (boostType == 1)
                {
                    UserPreferences.Medkits += boostAmout;
                }
                else
                {
                    UserPreferences.Adrenalines += boostAmout;
                }
            }),
            new BoxReward(CoinRewardPrefab, "[E7B008]+" + coins + "[-] " + Localization.Get("coins"), () => UserPreferences.SoftCurrency += coins),
            new BoxReward(EaglesRewardPrefab, "[E7B008]+" + eagles + "[-] " + Localization.Get("eagles"), () => UserPreferences.HardCurrency += eagles) 
        });

        return vgoodsPack;
    }

    /// <summary>
    /// Fixed amounts of 10 medkits and 10 spotters, plus a weighted eagle roll that uses the same
    /// cheap-mode switch as the special crate.
    /// </summary>
    public VirtualGoodsPack SetPvpBoostPackCrate(bool cheapCurrencyRewards)
    {
        VirtualGoodsPack vgoodsPack = new VirtualGoodsPack();

        int[] eagleValues = new int[] { 5, 10, 25, 30, 60 };
        int[] eagleWeights = new int[] { 70, 60, 25, 20, 1 };

        if (cheapCurrencyRewards)
        {
            eagleValues = new int[] { 1, 2, 3, 5, 10 };
            eagleWeights = new int[] { 15, 60, 25, 15, 6 };
        }

        int eagles = eagleValues[GetRandomReward(eagleWeights)];
        vgoodsPack.HardCurrency = eagles;

        int medkitBoostAmount = 10;
        int spotterBoostAmount = 10;
        vgoodsPack.AddGear(EquipmentManager.Instance.MedkitItem, medkitBoostAmount);
        vgoodsPack.AddGear(EquipmentManager.Instance.SpotterItem, spotterBoostAmount);

        SetRewards(new BoxReward[]
        {
            new BoxReward(MedkitRewardPrefab, "[E7B008]+" + medkitBoostAmount + "[-] " + Localization.Get("itemMedkit"), () => {
                UserPreferences.Medkits += medkitBoostAmount;
            }),
            new BoxReward(SpotterRewardPrefab, "[E7B008]+" + spotterBoostAmount + "[-] " + Localization.Get("itemSpotter"), () =>
            {
                UserPreferences.Spotters += spotterBoostAmount;
            }),
            new BoxReward(EaglesRewardPrefab, "[E7B008]+" + eagles + "[-] " + Localization.Get("eagles"), () => UserPreferences.HardCurrency += eagles) 
        });

        return vgoodsPack;
    }

    public VirtualGoodsPack SetWeaponCrateRewards()
    {
        VirtualGoodsPack vgoodsPack = new VirtualGoodsPack();

        WeaponItem weapon = EquipmentManager.Instance.GetRandomWeaponForCrate() as WeaponItem;

        // Random.value can return exactly 1, so the currency branch runs when no crate weapon is
        // available or on that single value.
        if (weapon == null || UnityEngine.Random.value >= 1f)
        {
            int[] eagleValues = new int[] { 10, 15, 25, 30, 50, 100 };
            int[] eagleWeights = new int[] { 30, 25, 15, 15, 5, 1 };
            int[] coinValues = new int[] { 3000, 3500, 4000, 5000, 15000, 20000 };
            int[] coinWeights = new int[] { 25, 20, 20, 15, 5, 1 };
            int[] boostAmount = new int[] { 1, 2, 3 };
            int[] boostWeight = new int[] { 50, 5, 1 };

            int eagles = eagleValues[GetRandomReward(eagleWeights)];
            int coins = coinValues[GetRandomReward(coinWeights)];

            vgoodsPack.SoftCurrency = coins;
            vgoodsPack.HardCurrency = eagles;

            // Five entries: adrenaline, grenade and medkit, each with its own independent amount
            // roll, then coins and eagles.
            BoxReward[] rewards = new BoxReward[5];

            //------
            string boostText = "itemAdrenaline";
            GameObject boostPrefab = AdrenalineRewardPrefab;
            int boostAmount1 = boostAmount[GetRandomReward(boostWeight)];
            vgoodsPack.AddGear(EquipmentManager.Instance.AdrenalineItem, boostAmount1);
            rewards[0] = new BoxReward(boostPrefab, "[E7B008]+" + boostAmount1 + "[-] " + Localization.Get(boostText), () =>
            {
                UserPreferences.Adrenalines += boostAmount1;
            });
            //------

            //------
            boostText = "itemGrenade";
            boostPrefab = GrenadeRewardPrefab;
            int boostAmount2 = boostAmount[GetRandomReward(boostWeight)];
            vgoodsPack.AddGear(EquipmentManager.Instance.GrenadeItem, boostAmount2);
            rewards[1] = new BoxReward(boostPrefab, "[E7B008]+" + boostAmount2 + "[-] " + Localization.Get(boostText), () =>
            {
                UserPreferences.Grenades += boostAmount2;
            });
            //------

            //------
            boostText = "itemMedkit";
            boostPrefab = MedkitRewardPrefab;
            int boostAmount3 = boostAmount[GetRandomReward(boostWeight)];
            vgoodsPack.AddGear(EquipmentManager.Instance.MedkitItem, boostAmount3);
            rewards[2] = new BoxReward(boostPrefab, "[E7B008]+" + boostAmount3 + "[-] " + Localization.Get(boostText), () =>
            {
                UserPreferences.Medkits += boostAmount3;
            });
            //------

            rewards[3] = new BoxReward(CoinRewardPrefab, "[E7B008]+" + coins + "[-] " + Localization.Get("coins"), () => UserPreferences.SoftCurrency += coins);
            rewards[4] = new BoxReward(EaglesRewardPrefab, "[E7B008]+" + eagles + "[-] " + Localization.Get("eagles"), () => UserPreferences.HardCurrency += eagles);

            SetRewards(rewards);
        }
        else
        {
            vgoodsPack.AddGear(weapon);

            AssetBundleManager.PreLoadAssetBundle(weapon.WeaponBundleName);

            // Relabels the collect button. Nothing in this method sets it back for later popups.
            collectButtonText.text = Localization.Get("actionEquip");

            BoxReward[] rewards = new BoxReward[1];

            //------
            rewards[0] = new BoxReward(GunRewardPrefab, weapon.LocalizedName.ToUpper(), () =>
            {
                // just to persist gun ownership
                PersistentDataAccessors.AddItemFree(weapon, 1);
                PersistentDataAccessors.EquipItemToSlot("pistol", EquipmentManager.Instance.GetSecondaryWeapon().itemKey);
                PersistentDataAccessors.EquipItemToSlot("weapon", weapon.itemKey);
            },weapon);
            //------

            SetRewards(rewards);
        }

        return vgoodsPack;
    }


    /// <summary>
    /// Grants boostAmount of each of three boosts: grenade, medkit and adrenaline. It reports the
    /// reason to analytics with zero currency.
    /// </summary>
    public void SetBoostRewards(string bonusReason, int boostAmount = 1)
    {
        BoxReward[] rewards = new BoxReward[3];
        //------
        string boostText = "itemGrenade";
        GameObject boostPrefab = GrenadeRewardPrefab;
        rewards[0] = new BoxReward(boostPrefab, "[E7B008]+" + boostAmount + "[-] " + Localization.Get(boostText), () =>
        {
            UserPreferences.Grenades += boostAmount;
        });
        //------

        //------
        boostText = "itemMedkit";
        boostPrefab = MedkitRewardPrefab;
        rewards[1] = new BoxReward(boostPrefab, "[E7B008]+" + boostAmount + "[-] " + Localization.Get(boostText), () =>
        {
            UserPreferences.Medkits += boostAmount;
        });
        //------

        //------
        boostText = "itemAdrenaline";
        boostPrefab = AdrenalineRewardPrefab;
        rewards[2] = new BoxReward(boostPrefab, "[E7B008]+" + boostAmount + "[-] " + Localization.Get(boostText), () =>
        {
            UserPreferences.Adrenalines += boostAmount;
        });
        //------

        SetRewards(rewards);

        Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", bonusReason, 0, 0);
    }

    /// <summary>
    /// Grants and equips the given weapon as a single reward and reports it as "weaponBonus".
    /// </summary>
    public void SetGunReward(WeaponItem weapon)
    {
        collectButtonText.text = Localization.Get("actionEquip");

        BoxReward[] rewards = new BoxReward[1];

        //------
        rewards[0] = new BoxReward(GunRewardPrefab, weapon.LocalizedName.ToUpper(), () =>
        {
            // Unlike the crate path, this marks ownership directly through AvailableInArsenal and
            // a persisted flag, not through AddItemFree.
            weapon.AvailableInArsenal = true;
            PersistentData.SetInt(weapon.itemKey, 1);
            PersistentDataAccessors.EquipItemToSlot("pistol", EquipmentManager.Instance.GetSecondaryWeapon().itemKey);
            PersistentDataAccessors.EquipItemToSlot("weapon", weapon.itemKey);
        }, weapon);

        //------

        SetRewards(rewards);
        Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "weaponBonus", 0, 0);
    }


    /// <summary>
    /// Every builder ends here. The call counts one opened box, replaces the display list and
    /// grants every entry at once. onCollectAll then runs after all grants.
    /// </summary>
    public void SetRewards(BoxReward[] rewards, Action onCollectAll = null)
    {
        UserPreferences.LifeTimeBoxesOpened++;

        BoxRewards = rewards.ToList();
        CollectRewards(onCollectAll);
    }

    /// <summary>
    /// Uses the atlas sprite when the atlas has one with that name, sized to the given height with
    /// its aspect ratio kept. Otherwise it hides the sprite and loads the icon into a UITexture
    /// from the weapon-icon bundle.
    /// </summary>
    private void SetIconSize(UISprite sprite, string spriteName, int size = 50)
    {
        if (sprite == null)
        {
            DDebug.LogError("Something went wrong, sprite is null in SetIconSize");
            return;
        }

        sprite.spriteName = spriteName;
        if (sprite != null && sprite.atlas != null && sprite.atlas.GetSprite(spriteName) != null)
        {
            // The aspect mode is switched to Free for MakePixelPerfect so the native size is
            // taken. Switching back to BasedOnHeight before setting height then scales the width
            // to match.
            sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
            sprite.MakePixelPerfect();
            sprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
            sprite.height = size;
            UITexture texture = sprite.gameObject.GetComponent<UITexture>();
            
            if (texture != null)
            {
                texture.enabled = false;
            }
        }
        else {
            int textureResolution = 512;
            sprite.enabled = false;
            // A UITexture is added on every call that takes this branch. It starts fully
            // transparent and fades in through TweenAlphaOnLoaded once loaded.
            UITexture texture = sprite.gameObject.AddComponent<UITexture>();
            texture.depth = sprite.depth;
            texture.alpha = 0f;
            UnityEngine.Debug.Log("REWARD : " + spriteName);
            TextureLoader.ActiveInstance.LoadAndSetTexture(texture, spriteName, GameConsts.WEAPON_ICONS_BUNDLE_NAME,
                textureResolution, size, TextureLoader.ActiveInstance.TweenAlphaOnLoaded);
        }
    }

    /// <summary>
    /// Expects exactly one parameter, the stored Type. It calls Show with enqueue true. Any other
    /// count only logs an error.
    /// </summary>
    protected override void ShowDequeuedPopup(object[] showParams)
    {
        if (showParams.Length == 1)
        {
            Type popupType = (Type)showParams[0];
            Show(popupType, true);
        }
        else
        {
            DDebug.LogError("Trying to show dequeued popup with wrong number of params");
        }

    }

    /// <summary>
    /// Runs each entry's onCollect in list order, then the optional callback. Calling this twice
    /// grants everything twice.
    /// </summary>
    public void CollectRewards(Action onCollectAll = null)
    {

        
        foreach (var reward in BoxRewards)
        {
            reward.onCollect();
        }

        if (onCollectAll != null)
        {
            onCollectAll();
        }
    }

    /// <summary>
    /// Plays RankUpSound, the same clip as PlayRankUpSound.
    /// </summary>
    public void PlayBoxOpenedSoundForce()
    {
        audioSource.clip = RankUpSound;
        audioSource.Play();
    }

    public void PlayRankUpSound()
    {
        audioSource.clip = RankUpSound;
        audioSource.Play();
    }

    /// <summary>
    /// The first call after a reset replaces the source clip with boxOpenedSound. Later calls use
    /// PlayOneShot, so anotherOpenedSound layers over whatever is playing.
    /// </summary>
    public void PlayBoxOpenedSound()
    {
        if (openedSoundCounter == 0)
        {
            audioSource.clip = boxOpenedSound;
            audioSource.Play();
        }
        else
        {
            audioSource.PlayOneShot(anotherOpenedSound);
        }
        openedSoundCounter++;
    }

    public void PlayBoxFlyInSound()
    {
        audioSource.clip = boxFlyInSound;
        audioSource.Play();
    }

}
