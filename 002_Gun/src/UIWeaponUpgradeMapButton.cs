/*
 * A map button that, after an optional sprite blink, selects a weapon for the arsenal screen and
 * then runs the base click. With upgradePistol false it picks the secondary weapon, and with true
 * the primary; it sets both the item to show and its category, and disables weapon animation.
 */
using Galnovia.AnimEngine;
using UnityHelpers;

public class UIWeaponUpgradeMapButton : UIMapButton
{
	public bool upgradePistol;
	public bool blink = true;
	
	public override void OnClick()
	{
		if (blink)
		{
			UISpriteBlink blinkAnimation = gameObject.SafeComponent<UISpriteBlink>();
			blinkAnimation.OnFinished = () => GoToUpgrade();
			blinkAnimation.SetAnimationParams(gameObject);
			blinkAnimation.Play();
		}
		else
		{
			GoToUpgrade();
		}
	}
	
	private void GoToUpgrade()
	{
		GearItem.GearItemCategory category = !upgradePistol ? 
			EquipmentManager.Instance.GetSecondaryWeapon().category : EquipmentManager.Instance.GetPrimaryWeapon().category;
		EquipmentManager.Instance.itemToShow = !upgradePistol ? EquipmentManager.Instance.GetSecondaryWeapon() : EquipmentManager.Instance.GetPrimaryWeapon();
		UUI.instance.GetArsenalWeaponController().SetCurrentCattegory(category);
		UUI.instance.GetArsenalWeaponController().IsWeaponAnimatingAllow = false;
		base.OnClick();
	}
}
