/*
 * Fills the map's mission panel for one selected mission and decides what its play button does.
 * CreateMissionView stores the mission and set in instance fields, fills the labels, weapon icons
 * and rewards, then wires playOnlyButton either to weapon power checks that may show a
 * MissionWarningPopup or, when the scene bundle is not available, to a download prompt. Every
 * accepted path ends in the static PlayMission, which checks weapon bundles, the weapon trial
 * timer and energy, spends energy, records the mission on MapView and loads its scene, by default
 * after a one-second delay. A static loading flag blocks a second start while one is pending, and
 * the static LastMissionPlayed steers which mission CurrentMission suggests. Equipping an item
 * while the panel is active redraws the weapon icons.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Galnovia;
using AssetBundles;
using Gun.SimpleComponents;
using UnityEngine;
using UnityEngine.UI;
using UnityHelpers;

namespace Gun.Map
{
	public class MissionView : MonoBehaviour
	{
        /// <summary>
        /// How far the recommended power may exceed a weapon's power before its button turns red
        /// instead of yellow: against a weapon of power 10, recommended 12 gives yellow and 13
        /// gives red.
        /// </summary>
        public const int redIconThreshold = 2;

        public static char sep = Path.AltDirectorySeparatorChar;
        /// <summary>
        /// Built with '/' separators, giving Prefabs/GUI/items/ with a trailing separator.
        /// </summary>
        public static string pathToNametags = "Prefabs" + sep + "GUI" + sep + "items" + sep;

        /// <summary>
        /// Static, so it is shared by every panel. PlayMission sets it when it starts a load and
        /// clears it on each early return and after the scene load is requested; CreateMissionView
        /// also clears it. While it is set, further PlayMission calls return false and do nothing.
        /// </summary>
        static bool missionLoading = false;
        /// <summary>
        /// Written when a play button is tapped and again when a non-weapon-trial mission actually
        /// starts; CurrentMission uses it to pick the set to continue in.
        /// </summary>
        public static ChallengeMission LastMissionPlayed;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it refers to the most recently awakened panel.
        /// </summary>
        public static MissionView instance;

        public ProgressBarUnderMissionName progress;

        public UILabel missionName;
        public UILabel missionDescription;
        public UILabel missionCounter;

        public Color okColor, warningColor, badColor;

        public UILabel primaryPower;
        public UISprite primaryPowerBg;
        public UITexture primaryIcon;

        public UILabel secondaryPower;
        public UISprite secondaryPowerBg;
        public UITexture secondaryIcon;

        public UILabel missionRecommendedPower;
        public UISprite totalPowerBarBg;

        public UIText rewardCounter;

        public UILabel xpCounterLabel;

        public UILabel weaponTrialTimer;

		public Task defaultStarTask;

		public GameObject playOnlyButton;

		public UIWidget completedIndicator;

		public GameObject rewardGroup;

		public BriefingPanel briefing;
		
		/// <summary>
		/// Read by SetWeaponIcons, SetSimpleWeaponButton and the parameterless PlayMission;
		/// PlayMission(set, mission) can replace it without touching lastViewedMission.
		/// </summary>
		private ChallengeMission viewedMission;
		private ChallengeMissionSet viewedSet;
		
		private ChallengeMission lastViewedMission;

		
		public ChallengeMission LastViewedMission
		{
			get { return lastViewedMission; }
		}

        /// <summary>
        /// Suggests the next mission. Reading it clears LastMissionPlayed when that was a PvP
        /// sniper or shooting range mission, so those never anchor the choice. With a last mission
        /// its set is used; otherwise the first set in allWorldsMissions that is not Completed, or
        /// the last set when all are. Within the set it returns the first unfinished primary
        /// mission, then the first unfinished spec op, then the first boss, and otherwise the last
        /// primary mission.
        /// </summary>
        public static ChallengeMission CurrentMission
        {
            get
            {

                ChallengeMissionSet challengeMissionSet = null;
                if (LastMissionPlayed != null)
                {
                    if (LastMissionPlayed.missionType == ChallengeMission.Type.pvp_sniper || LastMissionPlayed.missionType == ChallengeMission.Type.shootingRange)
                    {
                        LastMissionPlayed = null;
                    }
                }
                int length;
                if (LastMissionPlayed != null)
                {
                    challengeMissionSet = LastMissionPlayed.missionSet;
                }
                else
                {
                    List<ChallengeMissionSet> currentWorldMissions = PersistentAssets.instance.allWorldsMissions.missionSets;
                    // by default this is a boss mission
                    challengeMissionSet = currentWorldMissions.Last();
                    // if that boss mission is not completed - just select it
                    // if not - check if some of misisons is not done
                    for (int i = 0; i < currentWorldMissions.Count; i++)
                    {
                        if (!currentWorldMissions[i].Completed)
                        {
                            challengeMissionSet = currentWorldMissions[i];
                            break;
                        }
                    }
                }

                
                List<ChallengeMission> currentWorldMissionsArray = challengeMissionSet.missions;
                length = currentWorldMissionsArray.Count;
                for (int i = 0; i < length; i++)
                {
                    if (!currentWorldMissionsArray[i].Finished)
                    {
                        return currentWorldMissionsArray[i];
                    }
                }

                List<ChallengeMission> currentWorldMissionsSpecOpsArray = challengeMissionSet.specOps;
                length = currentWorldMissionsSpecOpsArray.Count;
                for (int i = 0; i < length; i++)
                {
                    if (!currentWorldMissionsSpecOpsArray[i].Finished)
                    {
                        return currentWorldMissionsSpecOpsArray[i];
                    }
                }

                if (challengeMissionSet.boss.Count > 0)
                {
                    return challengeMissionSet.boss.First();
                }
                else
                {
                    return currentWorldMissionsArray.Last();
                }

            }
        }

		void Awake()
		{
			instance = this; 
		}

		/// <summary>
		/// Keeps the weapon buttons in step with the loadout while the panel exists.
		/// </summary>
		void OnEnable()
		{
			Reg.EvtS<string,string>("PersistentDataAccessors.ITEM_EQUIPPED_TO_SLOT", OnItemEquippedToSlot);
		}

		public void OnDestroy()
		{
			Unreg.EvtS<string,string>("PersistentDataAccessors.ITEM_EQUIPPED_TO_SLOT", OnItemEquippedToSlot);
			instance = null;
		}

		void OnItemEquippedToSlot(string key, string slot)
	    {
			// The this != null test uses Unity's overloaded comparison, which is false once the
			// component has been destroyed; inactive panels skip the redraw.
			if(this != null && gameObject.activeInHierarchy)
	    		SetWeaponIcons();
	    }
		
		/// <summary>
		/// Colours the background through SetSimpleWeaponButton, shows the weapon's current power,
		/// and draws its icon on a preview fetched or created for the icon's GameObject, using the
		/// equipped skin or the weapon's default skin when none is equipped.
		/// </summary>
		void SetWeaponButton(int recommendedPower, WeaponItem weapon, UILabel powerLabel, UISprite background, UITexture weaponIcon)
		{
			SetSimpleWeaponButton(recommendedPower, weapon, background);
			
			powerLabel.text = weapon.WeaponPower.ToString();
			
			string equipedSkin = PersistentDataAccessors.GetEquippedSkin(weapon.itemKey);
			GearPreview preview = GearPreviewMeister.instance.GetOrInstantiateGearPreview(weaponIcon.gameObject);
			if(string.IsNullOrEmpty(equipedSkin))
			{
				 preview.Display2DIcon(weapon, weapon.defaultSkin, GearIconMode.SmallResolution | GearIconMode.Glow, 1.2f);
			}
			else
			{
				preview.Display2DIcon(weapon, weapon.GetSkinWithId(equipedSkin), GearIconMode.SmallResolution | GearIconMode.Glow, 1.2f);
			}


		}

		/// <summary>
		/// Red when recommendedPower exceeds power by more than redIconThreshold, yellow when the
		/// viewed mission's recommended power exceeds power at all, green otherwise. With power 10:
		/// 13 gives red, 11 yellow, 10 green. The yellow test reads viewedMission rather than the
		/// parameter; SetWeaponIcons passes viewedMission's value, so the two agree there.
		/// </summary>
		void SetSimpleWeaponButton(int recommendedPower, WeaponItem weapon, UISprite background)
		{
			int weaponPower = weapon.WeaponPower;
			if (recommendedPower > weaponPower + redIconThreshold)
			{
				background.color = PredefinedColor.GetColor(PredefinedColor.COLOR.RED);
			}
			else if (viewedMission.RecommendedWeaponPower > weaponPower)
			{
				background.color = PredefinedColor.GetColor(PredefinedColor.COLOR.YELLOW);
			}
			else
			{ 
				background.color = PredefinedColor.GetColor(PredefinedColor.COLOR.GREEN);
			}
		}


		/// <summary>
		/// Fields are assigned first because SetWeaponIcons and the play button handlers read
		/// viewedMission and viewedSet. Clearing missionLoading here means a flag left set by an
		/// earlier start cannot block this panel.
		/// </summary>
		public void CreateMissionView(ChallengeMission mission, ChallengeMissionSet set, List<ChallengeMission> missionsArray)
	    {
	        viewedMission = mission;
			lastViewedMission = mission;
	        viewedSet = set;
	        missionLoading = false;
			
			missionName.text = mission.LocalizedName;
			// Hides the trial timer before SetMissionLabels, which turns it back on only for
			// weapon trial missions; reversing the two calls would leave it hidden for trials.
			CheckWeaponTrialTimer();
		    SetWeaponIcons();
			SetMissionLabels(mission);
			if(rewardGroup) rewardGroup.SetActive(true);
			SetRewardsAndXp(mission, set);
			// Bundle checks in CheckMissionCanBePlayed compare against this lower-cased scene
			// name.
			string bundleName = mission.SceneName.ToLower();
			CheckMissionCanBePlayed(mission, set, missionsArray, bundleName);

			if(briefing != null)
				briefing.Show(mission, set, missionsArray);
	    }

		
		/// <summary>
		/// Finished missions show only the main reward and hide XP. Unfinished ones add
		/// rewardForStar for each star not yet earned: main reward 100, rewardForStar 20, headshot
		/// star missing, health star earned shows 120, along with the expected XP. Survival and
		/// weapon trials show "upTo" plus kills times (per-kill reward + headshot bonus); with 20
		/// enemies, 10 per kill and a bonus of 5 that is 300.
		/// </summary>
		void SetRewardsAndXp(ChallengeMission mission, ChallengeMissionSet set)
		{
		    if (!mission.IsSurvivalOrWeaponTrial)
		    {
		        // set currency reward
 				if(mission.Finished)
				{
					rewardCounter.text = mission.GetMainReward().ToString();
                    xpCounterLabel.gameObject.SetActive(false);
				}
                else
                {
					int maxReward = 0;
					if(!mission.HasStarHeadshots)
						maxReward += set.rewardForStar;
					if(!mission.HasStarHealth)
						maxReward += set.rewardForStar;
					
					rewardCounter.text = (mission.GetMainReward() + maxReward).ToString();
    
	                xpCounterLabel.gameObject.SetActive(true);
					xpCounterLabel.text = mission.GetExpectedXP().ToString();
                }
 
		    }
		    else
		    {
                rewardCounter.text = Localization.Get("upTo", true) + " " +
                                     (set.survivalRewardForKills * (GameConsts.SURVIVAL_ENEMIES_COUNT) +
                                     GameConsts.SURVIVAL_ENEMIES_COUNT * DailyChallengeController.headshotBonus);

                xpCounterLabel.gameObject.SetActive(false);
            }
			
			
		}


		/// <summary>
		/// The mission counts as available when its set is not bundled, or its scene bundle ships
		/// in streaming assets or is already cached. Each call replaces the button's click handler,
		/// so only the last viewed mission responds to a tap.
		/// </summary>
		void CheckMissionCanBePlayed(ChallengeMission mission, ChallengeMissionSet set, List<ChallengeMission> missionsArray, string bundleName)
		{
			if (!mission.missionSet.IsBundled || BundleDownloadManager.StreamingAssetsBundleNames.Contains(bundleName)
                || AssetBundleManager.IsBundleCached(bundleName) 
                )
            {
                playOnlyButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate ()
                {
                    LastMissionPlayed = mission;

                    // With a briefing panel, a tap only shows the briefing and returns without any
                    // checks or PlayMission.
                    if (briefing != null)
                    {
                        briefing.Show(mission, set, missionsArray);
                        return;
                    }

                    // Sniper missions look for an equipped sniper rifle, secondary slot first,
                    // then primary.
                    if (mission.missionType == ChallengeMission.Type.sniper || mission.requiredGearItemCategory == GearItem.GearItemCategory.SNIPER_RIFLE || mission.missionType == ChallengeMission.Type.pvp_sniper)
                    {
                        WeaponItem weapon = EquipmentManager.Instance.GetSecondaryWeapon();
                        if(weapon.category != GearItem.GearItemCategory.SNIPER_RIFLE)
                        {
                            weapon = EquipmentManager.Instance.GetPrimaryWeapon();
                            if(weapon.category != GearItem.GearItemCategory.SNIPER_RIFLE)
                            {
                                weapon = null;
                            }
                        }

                        // With no sniper rifle the popup's callback is the button's ClickButton,
                        // so continuing runs this handler again and repeats every check against
                        // the current loadout.
                        if (weapon == null)
						{
							PopupLoader.PopupDelegate<MissionWarningPopup> del = delegate (MissionWarningPopup warning)
							{
								warning.Show(MissionWarningPopup.PopupType.cannotPlay_armory, mission, set, playOnlyButton.SafeComponent<UIButtonDelegate>().ClickButton);
							};
							
							PopupLoader.Instance.GetPopup(del);
						}
                        else if (mission.RecommendedWeaponPower > weapon.MaxWeaponPower)
						{
							PopupLoader.PopupDelegate<MissionWarningPopup> del = delegate (MissionWarningPopup warning)
							{
								warning.Show(MissionWarningPopup.PopupType.canPlay_armory, mission, set, () => PlayMission());
							};
							
							PopupLoader.Instance.GetPopup(del);
						}
                        else if (mission.RecommendedWeaponPower > weapon.WeaponPower)
						{
							PopupLoader.PopupDelegate<MissionWarningPopup> del = delegate (MissionWarningPopup warning)
							{
								warning.Show(MissionWarningPopup.PopupType.canPlay_upgrade, mission, set, () => PlayMission());
							};
							
							PopupLoader.Instance.GetPopup(del);
                        }
                        else PlayMission();
                    }
                    else if (!mission.IsWeaponTrial)
                    {
                        // Picks the weapon to compare: if both are sniper rifles, the stronger
                        // one; if only one is, the other one; otherwise the stronger one, with
                        // ties going to the secondary. Primary rifle 15 and secondary pistol 12
                        // compare 15, so recommended 15 plays at once and 16 shows a warning.
                        WeaponItem primary = EquipmentManager.Instance.GetPrimaryWeapon();
                        WeaponItem secondary = EquipmentManager.Instance.GetSecondaryWeapon();

                        WeaponItem potentialWeapon;
                        if (primary.category == GearItem.GearItemCategory.SNIPER_RIFLE)
                        {
                            if (secondary.category == GearItem.GearItemCategory.SNIPER_RIFLE)
                            {
                                potentialWeapon = primary.WeaponPower <= secondary.WeaponPower ? secondary : primary;
                            }
                            else
                            {
                                potentialWeapon = secondary;
                            }
                        }
                        else
                        {
                            if (secondary.category == GearItem.GearItemCategory.SNIPER_RIFLE)
                            {
                                potentialWeapon = primary;
                            }
                            else
                            {
                                potentialWeapon = primary.WeaponPower > secondary.WeaponPower ? primary : secondary;
                            }
                        }

                        if (mission.RecommendedWeaponPower <= potentialWeapon.WeaponPower)
                        {
                            PlayMission();
                        }
                        else
                        {
							PopupLoader.PopupDelegate<MissionWarningPopup> del = delegate (MissionWarningPopup warning)
							{

                                // Chooses between armory and upgrade warnings by maximum power:
                                // the primary's maximum when it is neither pistol nor sniper
                                // rifle, otherwise the secondary's. If that is 0, the larger
                                // maximum of both is used. Primary pistol with secondary maximum
                                // 30 gives 30, so recommended 25 shows the upgrade warning and 35
                                // the armory warning.
                                int maxPrimaryFirstpowerIfNotPistol = 0;
                                if (primary != null)
                                {
                                    if (primary.category != GearItem.GearItemCategory.PISTOL && primary.category != GearItem.GearItemCategory.SNIPER_RIFLE)
                                        maxPrimaryFirstpowerIfNotPistol = primary.MaxWeaponPower;
                                }

                                int maxSecondaryPowerIfPistol = (primary.category == GearItem.GearItemCategory.PISTOL) || (primary.category == GearItem.GearItemCategory.SNIPER_RIFLE) ?
                                    secondary.MaxWeaponPower : 0;

                                int maxPowerFound = Mathf.Max(maxPrimaryFirstpowerIfNotPistol, maxSecondaryPowerIfPistol);

                                if (maxPowerFound == 0) maxPowerFound = Mathf.Max(
                                    primary != null ? primary.MaxWeaponPower : 0,
                                    secondary.MaxWeaponPower);

                                if (mission.RecommendedWeaponPower > maxPowerFound)
                                {
                                    warning.Show(MissionWarningPopup.PopupType.canPlay_armory, mission, set, () => PlayMission());
                                }
                                else
                                {
                                    warning.Show(MissionWarningPopup.PopupType.canPlay_upgrade, mission, set, () => PlayMission());

                                }

							};
							
							PopupLoader.Instance.GetPopup(del);
                            
                        }
                    }
                    else
                    {
                        // Weapon trials skip the power checks here.
                        PlayMission();
                    }
                };
            }
            else
            {
                // The bundle was missing when the panel was built; the tap rechecks the cache
                // because a download may have finished since. Confirming the prompt only starts
                // the scene and world downloads with a progress bar; the mission itself is not
                // started from this handler.
                playOnlyButton.SafeComponent<UIButtonDelegate>().onClickHandler = delegate ()
                {
                    LastMissionPlayed = mission;

                    if (!AssetBundleManager.IsBundleCached(bundleName))
                    {
						PopupLoader.PopupDelegate<ConfirmRejectMonit> del = delegate (ConfirmRejectMonit confirm)
						{
							confirm.onConfirmClick = delegate (GameObject go)
							{
								AssetBundleManager.PreLoadAssetBundle(bundleName);
								BundleDownloadManager.Instance.PreloadWorld(set);
								DownloadProgressBar.StartDownload();
							};
							
							confirm.Show(Localization.Get("popupDownloadMissionHeader"), Localization.Get("popupDownloadMissionDsc"), false);
						};
						
						PopupLoader.Instance.GetPopup(del);
					}
                    else
                    {
                        PlayMission();
                    }
                };
            }
		}



        /// <summary>
        /// Locked bosses show their real name; locked spec ops and sniper missions show a generic
        /// title while the set's first primary mission is also locked, and other locked missions
        /// keep the name set by CreateMissionView. Counters and the bar need progress to be
        /// assigned and are skipped for bosses.
        /// </summary>
        void SetMissionLabels(ChallengeMission mission)
        {
			if(mission.Locked)
			{
				if(mission.missionType == ChallengeMission.Type.boss)
				{
					missionName.text = mission.LocalizedName;
				}
				else if(mission.missionType == ChallengeMission.Type.specOp && mission.missionSet.missions[0].Locked)
				{
					missionName.text = Localization.Get("missionpanelspecops");
				}
				else if(mission.missionType == ChallengeMission.Type.sniper && mission.missionSet.missions[0].Locked)
				{
					missionName.text = Localization.Get("missionpanelsniper");
				}
			}
			
            if (mission.missionType != ChallengeMission.Type.boss && progress)
            {
                if (mission.missionType == ChallengeMission.Type.primary)
                {
					// A zero-based index of 2 in a set of 5 primary missions shows 3/5 inside NGUI
					// colour markup closed by [-], and fills the bar to 3 of 5.
					missionCounter.text = "[F67B01] " + Localization.Get("mapprimary") + " " + (mission.missionIndex + 1) + "/" + mission.missionSet.missions.Count + "[-]";

					progress.SetProgressBar(mission.missionIndex + 1, mission.missionSet.missions.Count);
					
					float map = mission.missionIndex + (1 / mission.missionSet.missions.Count);

					// The stored value, read as -1 when absent, is written only when it differs
					// from the new one.
					if (Galnovia.PersistentData.GetFloat("ProgressBarUnderMissionName", -1f,
						Galnovia.PersistentData.StartTrackMode.notEncrypted) != map)
					{
						PersistentData.SetFloat("ProgressBarUnderMissionName", map);
					}
				}
                else if (mission.missionType == ChallengeMission.Type.specOp)
                {
					missionCounter.text = "[F67B01] " + Localization.Get("mapspecops") + " " + (mission.missionIndex + 1) + "/" + mission.missionSet.specOps.Count + "[-]";
                    progress.SetProgressBar(mission.missionIndex + 1, mission.missionSet.specOps.Count);
                }
                else if (mission.missionType == ChallengeMission.Type.sniper)
                {
					missionCounter.text = "[F67B01] " + Localization.Get("mapsniper") + " " + (mission.missionIndex + 1) + "/" + mission.missionSet.sniper.Count + "[-]";
                    progress.SetProgressBar(mission.missionIndex + 1, mission.missionSet.sniper.Count);
                }
                else 
                {
                    // Types without their own counter, such as weapon trials, get an empty counter
                    // and a full bar.
                    if (mission.missionType == ChallengeMission.Type.weaponTrial)
                    {
						if(weaponTrialTimer != null)
                        	weaponTrialTimer.gameObject.SetActive(true);
                    }
					missionCounter.text = string.Empty;
                    progress.SetProgressBar(1, 1);
                }
            }
			missionRecommendedPower.text = mission.RecommendedWeaponPower.ToString();
        }


        void CheckWeaponTrialTimer()
        {
			if(weaponTrialTimer != null)
                weaponTrialTimer.gameObject.SetActive(false);
        }
        /// <summary>
        /// Returns early when no mission has been shown yet, since equipment events can arrive
        /// before CreateMissionView runs.
        /// </summary>
        void SetWeaponIcons()
        {
			if (viewedMission == null) 
				return;

            WeaponItem primaryWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
		    if (primaryWeapon != null)
		    {
		        SetWeaponButton(viewedMission.RecommendedWeaponPower, primaryWeapon, primaryPower, primaryPowerBg, primaryIcon);
		    }

            SetWeaponButton(viewedMission.RecommendedWeaponPower, EquipmentManager.Instance.GetSecondaryWeapon(), secondaryPower,
                secondaryPowerBg, secondaryIcon);
        }
		
		
        /// <summary>
        /// Used by the warning popup callbacks to start the mission stored in the panel.
        /// </summary>
        public bool PlayMission()
        {
            return PlayMission(viewedMission, viewedSet);
        }
		
		/// <summary>
		/// Takes the set first, unlike the static overload, and stores both values in the panel
		/// before starting.
		/// </summary>
		public bool PlayMission(ChallengeMissionSet set, ChallengeMission mission)
		{
			viewedSet = set;
			viewedMission = mission;
			return PlayMission(mission, set);
			
		}
		
		/// <summary>
		/// Returns true only when a scene load is scheduled or run; a shown popup, a pending load,
		/// a running trial cooldown or missing energy all return false. Checks run in order: trial
		/// weapon bundles, equipped weapon bundles, the loading flag, trial cooldown, energy; only
		/// then is energy spent and the load started.
		/// </summary>
		public static bool PlayMission(ChallengeMission mission, ChallengeMissionSet set, bool pIsInMission = false, bool delay = true)
		{
			string internetrequiredheader = "internetRequiredHeader";
			if(mission.missionType == ChallengeMission.Type.weaponTrial && !BundleDownloadManager.AreWeaponBundlesCached() && !Application.isEditor)
			{
				PopupLoader.PopupDelegate<ConfirmRejectMonit> del = delegate(ConfirmRejectMonit confirm)
				{
					confirm.onConfirmClick = delegate(GameObject go) {
						// Once the weapon bundles are downloaded this calls itself with the same
						// arguments, so every check runs again.
						BundleDownloadManager.Instance.PreloadWeapons(delegate()
						{
							PlayMission(mission, set, pIsInMission, delay);
						});
						DownloadProgressBar.StartDownload();
					};
					confirm.Show(Localization.Get("downloadweaponbundleheader"), Localization.Get("downloadAllWeaponBundlesDesc"));
				};
				PopupLoader.Instance.GetPopup(del);
				return false;
			}

			// Bundle names are "weapon_" plus the lower-cased item key, so a key Rifle01 gives
			// weapon_rifle01.
			if ( 
                !AssetBundleManager.IsBundleCached("weapon_" + EquipmentManager.Instance.GetPrimaryWeapon().itemKey.ToLower()) 
                || !AssetBundleManager.IsBundleCached("weapon_" + EquipmentManager.Instance.GetSecondaryWeapon().itemKey.ToLower()))
			{
			   // In the editor missing weapon bundles do not stop the start.
			   if(!Application.isEditor)
			   {
					PopupLoader.PopupDelegate<ConfirmMonit> del = delegate(ConfirmMonit confirmMonit)
					{
						confirmMonit.Show(Localization.Get(internetrequiredheader), Localization.Get("downloadWeaponBundleDesc"), Localization.Get("okbutton"));
						confirmMonit.SetConfirmButtonColor(PredefinedColor.GetColor(PredefinedColor.COLOR.NAVI_BUTTONS));
					};
					PopupLoader.Instance.GetPopup(del);
					return false;
				}
			}
			
			if (!missionLoading)
            {
                missionLoading = true;
								

                // A weapon trial still cooling down is rejected without any popup.
                if (mission.missionType == ChallengeMission.Type.weaponTrial && (WeaponTrialMissionTimer.TimeUntilNextMission > 0))
                {
					missionLoading = false;
					return false;
                }

                // Weapon trials never need energy; other missions show a popup with the required
                // amount.
                if (DailyChallengeController.GetCurrentEnergy() < mission.energyRequired &&
                    mission.missionType != ChallengeMission.Type.weaponTrial)
                {
					if (pIsInMission)
					{
						PopupLoader.PopupDelegate<NotEnoughEnergyPopup> del = delegate (NotEnoughEnergyPopup energy)
						{
							energy.Show(mission.energyRequired);
						};
						
						PopupLoader.Instance.GetPopup(del);
					}
					else
					{
						PopupLoader.PopupDelegate<NotEnoughEnergyPopup> del = delegate (NotEnoughEnergyPopup energy)
						{
							energy.Show(mission.energyRequired);
						};
			
						PopupLoader.Instance.GetPopup(del);
					}
					
                    missionLoading = false;
                    return false;
                }

                // Energy is spent here, before the optional delay, while weapon trials restart
                // their cooldown timer instead.
                if (mission.missionType != ChallengeMission.Type.weaponTrial)
                {
                    LastMissionPlayed = mission;
                    DailyChallengeController.UseEnergy(mission.energyRequired);
                }
                else
                {
                    WeaponTrialMissionTimer.ResetTimer();
                }
											
				// PvP sniper missions leave MapView's current mission and set as they were.
				if(mission.missionType != ChallengeMission.Type.pvp_sniper)
				{
                	MapView.CurrentMission = mission;
                	MapView.Instance.CurrentSet = set;
				}
				// Loads balance data, resets the score, skips the intro movie when started from
				// inside a mission, stores checkpoint and scene names, dispatches analytics
				// (except for PvP sniper) and a loading event, then loads the scene and clears the
				// loading flag.
				UnityHelpers.Call.Delegate loadMission = delegate()
				{
					if (set != null && mission != null)
					{
						ChallengeBalance.instance.LoadChallenge(mission, set);

						if(ScoreManager.Instance != null)
							ScoreManager.Instance.Reset(false);

						if (pIsInMission)
							UserPreferences.SkipMovie = true;

						UserPreferences.SelectedCheckpointName = mission.CheckpointName;
						UserPreferences.ChallengeMissionLevelName = mission.SceneName;
						
						if(mission.missionType != ChallengeMission.Type.pvp_sniper)
							Evt<ChallengeMission>.Dispatch("GameAnalytics.MissionSelected", mission);
						
						Evt.Dispatch("StartedLoadingMission");
						
						SceneLoader.Instance.LoadScene(mission.SceneName);
						missionLoading = false;
					}
					else
					{
						DDebug.LogError("Set (" + set + ") or Mission(" + mission + ") is null!", LogTags.defaultTag);
					}
				};
				
				// With a delay the menu is blocked and the load runs one second later; true is
				// returned right away in both cases.
				if(delay)
				{
					MenuScreenBlocker.Block();
					Delayed.Call(1.0f, loadMission);
				}
				else
				{
					loadMission();
				}
				return true;
                    }
			// Reached when another load is already pending.
			return false;
            }
	}

}
