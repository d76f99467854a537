/*
 * Shows two equipped weapons in a top and a bottom half. Refresh puts the secondary weapon on top
 * and the primary weapon below, and fills each half's power, max power, name, upgrade marker and
 * skin icon. Refresh runs whenever the panel is enabled. It also runs after the switch button
 * swaps the items stored in the "weapon" and "pistol" slots.
 */
using UnityEngine;

public class OverviewPanel : MonoBehaviour {
	/// <summary>
	/// Size limits passed to the texture loader for both weapon icons.
	/// </summary>
	const int maxIconWidth = 512;
	const int maxIconHeight = 330;
	private WeaponItem bottomWeapon;
	private WeaponItem topWeapon;
	
	public UILabelExt bottomName, bottomTotalPowerValue, bottomMaxPowerValue;
	public UILabelExt topName, topTotalPowerValue, topMaxPowerValue;
	
	public UITexture bottomIcon;
	public UITexture topIcon;
	
	public GameObject topUpgradeIcon;
	public GameObject bottomUpgradeIcon;
	
	public UIButtonDelegate switchButton;


	void Awake(){
		// The swap must run before Refresh, so the labels read the slots after the change.
		switchButton.onClickHandler = () => {
			SwitchWeapons ();
			Refresh ();
		};
	}

	void OnEnable(){
		Refresh ();
	}

	void SwitchWeapons(){
		// Both items are read before either write, because writing "weapon" first would otherwise
		// lose its previous item.
		var tempTopWeapon = PersistentDataAccessors.GetEquippedItemInSlot("weapon");
		var tempBottomWeapon = PersistentDataAccessors.GetEquippedItemInSlot("pistol");

		PersistentDataAccessors.EquipItemToSlot("weapon", tempBottomWeapon);
		PersistentDataAccessors.EquipItemToSlot("pistol", tempTopWeapon);
	}
	public void Refresh(){
		topWeapon = EquipmentManager.Instance.GetSecondaryWeapon();
		bottomWeapon = EquipmentManager.Instance.GetPrimaryWeapon();
		topTotalPowerValue.text = topWeapon.WeaponPower.ToString();
		topMaxPowerValue.text = "/" + topWeapon.MaxWeaponPower.ToString();
		topName.text = topWeapon.LocalizedName;
		
		// The upgrade marker shows only while the player can afford this weapon's upgrade.
		topUpgradeIcon.SetActive(EquipmentManager.Instance.HasMoneyForWeaponUpgrade(topWeapon));
		
		// The bottom weapon is optional; when it is null, the bottom labels and marker keep
		// whatever they showed before.
		if(bottomWeapon != null){
			bottomTotalPowerValue.text = bottomWeapon.WeaponPower.ToString();
			bottomMaxPowerValue.text = "/" + bottomWeapon.MaxWeaponPower.ToString();
			bottomName.text = bottomWeapon.LocalizedName;
			
			bottomUpgradeIcon.SetActive(EquipmentManager.Instance.HasMoneyForWeaponUpgrade(bottomWeapon));
		}
		
		var iconTexName = PersistentDataAccessors.GetEquippedSkin(topWeapon.itemKey);
		
		//default to the first one
		if(string.IsNullOrEmpty(iconTexName) && topWeapon.availableSkins.Length > 0){
			iconTexName = topWeapon.availableSkins[0].uniqueKey;
		}
		
		
		// Turns the skin key into that skin's texture name. If no skin matches the key, the icon
		// keeps its previous texture.
		if(!string.IsNullOrEmpty(iconTexName)){
			foreach(var skin in topWeapon.availableSkins){
				if(skin.uniqueKey == iconTexName) {
					iconTexName = skin.iconTextureName;
					
					if(!string.IsNullOrEmpty(iconTexName)){
						// Alpha is zeroed so the old image is hidden until the loader's
						// TweenAlphaOnLoaded callback runs after the new texture arrives.
						topIcon.alpha = 0;
						TextureLoader.ActiveInstance.SetTexture(topIcon, iconTexName, maxIconWidth, maxIconHeight, TextureLoader.ActiveInstance.TweenAlphaOnLoaded);
					}
					break;
				}
			}
		}
		
		if(bottomWeapon){
			iconTexName = PersistentDataAccessors.GetEquippedSkin(bottomWeapon.itemKey);
			
			//default to the first one
			if(string.IsNullOrEmpty(iconTexName) && bottomWeapon.availableSkins.Length > 0){
				iconTexName = bottomWeapon.availableSkins[0].uniqueKey;
			}
			
			
			if(!string.IsNullOrEmpty(iconTexName)){
				foreach(var skin in bottomWeapon.availableSkins){
					if(skin.uniqueKey == iconTexName) {
						iconTexName = skin.iconTextureName;
						
						if(!string.IsNullOrEmpty(iconTexName)){
							bottomIcon.alpha = 0;
							TextureLoader.ActiveInstance.SetTexture(bottomIcon, iconTexName, maxIconWidth, maxIconHeight, TextureLoader.ActiveInstance.TweenAlphaOnLoaded);
						}
						break;
					}
				}
			}
		}
	}
}
