/*
 * Card for the day that can be claimed now. SetReward stores the popup and the claim callback,
 * then the base call runs DecodeReward. DecodeReward picks one thing to show, wires the button to
 * TakeReward and fires the popup's WeaponLoaded animation trigger. TakeReward advances the weekly
 * progress, records today's date, opens the rewards popup with this pack and asks the weekly popup
 * to rebuild its cards.
 */
using UnityEngine;
using System;
using Galnovia;
using UnityHelpers;
using Action = System.Action;

namespace Gun.Features.DailyRewards
{
	public class WeeklyRewardCurrentCard : WeeklyRewardCard
	{
		[SerializeField]
		private GameObject _normalReward;

		[SerializeField]
		private GameObject _weaponReward;

		[SerializeField]
		private UISprite _normalRewardIco;

		[SerializeField]
		private GameObject _previewContainer;

		[SerializeField]
		private UILabel _rewardAmount;
		[SerializeField]
		private UIButtonDelegate _btn;

		/// <summary>
		/// Kept from DecodeReward so that TakeReward grants the same pack.
		/// </summary>
		private VirtualGoodsPack reward;

		private WeeklyRewardsPopup _myPopup;
		private Action _onRewardClaimed;
		private int day;
		/// <summary>
		/// The popup and callback must be stored before base.SetReward, because that call runs
		/// DecodeReward, which dereferences _myPopup; the popup argument therefore must not be
		/// null.
		/// </summary>
		public override void SetReward(int day, VirtualGoodsPack reward, WeeklyRewardsPopup popup = null, Action onRewardClaimed = null)
		{
			_myPopup = popup;
			_onRewardClaimed = onRewardClaimed;
			this.day = day;
			base.SetReward(day, reward, popup, onRewardClaimed);
		}

		public override void DecodeReward(VirtualGoodsPack reward)
		{
			_btn.onClickHandler = TakeReward;
			this.reward = reward;
			string goodName = string.Empty;
			string spriteName = string.Empty;
			string amount = string.Empty;
			bool isWeapon = false;

			// The pack is shown by its first matching content, in this order: gears, skins, hard
			// currency, soft currency; a pack with none of these leaves the name, sprite and
			// amount empty.
			if (reward.Gears != null && reward.ContainsAnyGears()) {
				GearItem item = reward.Gears [0];
				goodName = Localization.Get ("item" + item.gearName);
				spriteName = string.Empty;
				if (item is WeaponItem) {
					isWeapon = true;
					goodName = item.gearName;
					var weaponItem = item as WeaponItem;
					spriteName = weaponItem.itemKey + "#weapon";

					if (reward.Skins != null && reward.Skins.Length > 0) {
						var skin = reward.Skins [0];
					} else {
						spriteName += weaponItem.defaultSkinMaterialName;
					}
				} else {
					spriteName = item.iconPath;
					// For non-weapon gear the amount is the number of gear items, so three items
					// show +3.
					amount = reward.Gears.Length.ToString();
				}
			} else if (reward.Skins != null && reward.Skins.Length > 0) {
				isWeapon = false;
				var skin = reward.Skins [0];
				amount = string.Empty;
				goodName = skin.displayName;
				if (EquipmentManager.Instance == null) {
					spriteName = string.Empty;
				} else {
					WeaponItem weaponItem = EquipmentManager.Instance.GetWeaponForSkin (skin);
					spriteName = weaponItem.itemKey + "#weapon" + skin.inGameMaterialName;
				}
			} else if (reward.HardCurrency > 0) {
				isWeapon = false;
				goodName = Localization.Get ("eagles");
				amount = reward.HardCurrency.ToString ();
				spriteName = "Case_of_Eagles";
			} else if (reward.SoftCurrency > 0) {
				isWeapon = false;
				goodName = Localization.Get ("coins");
				amount = reward.SoftCurrency.ToString ();
				spriteName = "Case_of_Coins";
			}

			// A custom icon path overrides whichever sprite was picked above.
			if (!string.IsNullOrEmpty(reward.CustomIconPath)) {
				spriteName = reward.CustomIconPath;
			}

			// Weapon rewards show the gear preview in _previewContainer instead of a sprite, and
			// the pack's first skin replaces the weapon's default skin; WeaponLoaded waits for the
			// preview's callback.
			if (isWeapon) {
				_normalReward.SetActive (false);
				_weaponReward.SetActive (true);


				var item = reward.Gears [0] as WeaponItem;
				spriteName = item.itemKey + "#weapon";

				var skin = item.defaultSkin;
				if (reward.Skins != null && reward.Skins.Length > 0) {
					skin = reward.Skins [0];
				}

				var preview = MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview (_previewContainer);
				preview.Display2DIcon (
					item,
					skin,
					GearIconMode.BigResolution | GearIconMode.Glow,
					2, //overlayTime,
					50, //spinDegreesPerSecond,
					default(Color?),
					() => {
						_myPopup.myAnim.SetTrigger("WeaponLoaded");
					},
					null);

				_previewContainer.transform.rotation = Quaternion.Euler (0, 0, 30);

				_rewardAmount.text = goodName.ToUpper();
			} else {
				// Non-weapon rewards trigger WeaponLoaded at once. The label becomes a
				// colour-tagged +amount followed by the upper-cased name, so 50 hard currency
				// shows +50 and then the localized eagles text.
				_myPopup.myAnim.SetTrigger("WeaponLoaded");
				_normalReward.SetActive (true);
				_weaponReward.SetActive (false);
				_normalRewardIco.spriteName = spriteName;
				_rewardAmount.text = "[F5C401]+" + amount + "[-] " + goodName.ToUpper();
			}
		}

		private void TakeReward()
		{
			_myPopup.closeBtn.gameObject.SetActive(true);
			// The counter goes up before the analytics event below, so a claim made when it is 2
			// sends dailyBonus_day3.
			WeeklyRewardsController.DaysCompletedForWeeklyReward++;
			var time = MonoSingleton<GetTimeStamp>.instance.Now;
			WeeklyRewardsController.CurrentDay = new DateTime(time.Year, MonoSingleton<GetTimeStamp>.instance.Now.Month, MonoSingleton<GetTimeStamp>.instance.Now.Day);

			var preview = MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(_previewContainer);
			GameObject.Destroy(_previewContainer);
			// Any loaded rewards popup is unloaded first, so the one requested next is set up with
			// this pack.
			PopupLoader.Instance.UnloadPopup<RewardsController>();
			PopupLoader.PopupDelegate<RewardsController> rewardsControllerCB = (rewardsController) => {
				rewardsController.SetCustomRewards(reward);
				rewardsController.Show(RewardsController.Type.justReward, false);
				if (_onRewardClaimed != null)
					_onRewardClaimed();
				Evt<string, VirtualGoodsPack>.Dispatch("GameAnalytics.VirtualGoodsBonus", "dailyBonus_day" + WeeklyRewardsController.DaysCompletedForWeeklyReward, reward);
			};
			PopupLoader.Instance.GetPopup<RewardsController> (rewardsControllerCB);
			_myPopup.AssignCards();
		}

		public void OnDestroy()
		{
			_onRewardClaimed = null;
		}
	}
}
