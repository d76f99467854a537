/*
 * On click, picks the player's current weapon if a player manager with a weapon exists, otherwise
 * the secondary weapon. It marks that weapon as the item to show and loads the main menu on the
 * arsenal view.
 */
using UnityEngine;

public class SwtichSceneAndShowUpgrades : MonoBehaviour
{
	private string viewName = "arsenalUI";

	private void OnClick()
	{
		GearItem gearItem = null;
		if (UnityHelpers.MonoSingleton<PlayerManager>.instance != null && UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon != null)
		{
			gearItem = UnityHelpers.MonoSingleton<PlayerManager>.instance.playerWeapon.CurrentWeapon;
		}
		else
		{
			gearItem = EquipmentManager.Instance.GetSecondaryWeapon();
		}
		if (gearItem != null)
		{
			EquipmentManager.Instance.itemToShow = gearItem;
		}
		SceneLoader.Instance.LoadMainMenu(viewName, true);
	}
}
