/*
 * Drives a single boost button: clicking it opens the powerup selection popup, UsePowerup starts a
 * chosen powerup, and the button follows it through events named after the item key. On the
 * "_timeUpdate" event it drains a progress bar; on "_end" it unsubscribes, shows the buy icon
 * again and runs a 10-second cooldown. The use price and the remaining cooldown are static, so
 * every instance shares them.
 */
using UnityEngine;

public class PowerupButton : MonoBehaviour
{
	public const int boostPriceIncreaseFactor = 2;

	public const int maxBoostUsePrice = 16;

	public const int boostStaringPrice = 2;

	public const int boostCooldown = 10;

	/// <summary>
	/// Doubles with each use and is capped at 16: 2, 4, 8, 16, 16.
	/// </summary>
	public static int boostUsePrice = 2;

	/// <summary>
	/// Shared cooldown in seconds; clicks are ignored until it reaches zero or below.
	/// </summary>
	public static float boostCooldownLeft;

	public UISprite progressBar;

	public UISprite buyPowerupIcon;

	public UISprite immortalityIcon;

	public UISprite slowMotionIcon;

	public UISprite doubleDamageIcon;

	public UISprite unlimitedAmmoIcon;

	public UISprite cooldownIcon;

	public GameObject powerupPopup;

	private PowerupItem powerup;

	private bool usingBoost;

	private void Start()
	{
		EnableBuyIcon();
		usingBoost = false;
	}

	private void OnDestroy()
	{
		if (powerup != null)
		{
			Evt.Unregister<float>(powerup.itemKey + "_timeUpdate", UpdateProgress);
			Evt.Unregister(powerup.itemKey + "_end", PowerupFinished);
		}
	}

	private void UpdateProgress(float timeElapsed)
	{
		// timeElapsed is treated as a fraction, so 0.25 leaves the bar 0.75 full.
		progressBar.fillAmount = 1f - timeElapsed;
	}

	private void PowerupFinished()
	{
		Evt.Unregister<float>(powerup.itemKey + "_timeUpdate", UpdateProgress);
		Evt.Unregister(powerup.itemKey + "_end", PowerupFinished);
		EnableBuyIcon();
		usingBoost = false;
		boostCooldownLeft = 10f;
		// Ticks every 0.02 seconds, but each tick subtracts Time.deltaTime, so the real frame time
		// sets the countdown speed.
		InvokeRepeating("CoolingDown", 0.02f, 0.02f);
	}

	private void CoolingDown()
	{
		if (base.gameObject == null)
		{
			CancelInvoke("CoolingDown");
		}
		else if (boostCooldownLeft <= 0f)
		{
			cooldownIcon.fillAmount = 1f;
			CancelInvoke("CoolingDown");
		}
		else
		{
			boostCooldownLeft -= Time.deltaTime;
			// Fill grows from 0 to 1 as the cooldown drains; with 4 seconds left it is (10 - 4) /
			// 10 = 0.6.
			cooldownIcon.fillAmount = (10f - boostCooldownLeft) / 10f;
		}
	}

	private void OnClick()
	{
		// UsePowerup also sets the cooldown to 10, so while a powerup runs the button is blocked
		// by both conditions.
		if (!usingBoost && boostCooldownLeft <= 0f)
		{
			Evt.Dispatch("BoostSelectionButtonClicked");
			powerupPopup.gameObject.SetActive(value: true);
		}
	}

	public void UsePowerup(GearItem powerup)
	{
		PowerupItem powerupItem = powerup as PowerupItem;
		NGUITools.PlaySound(powerupItem.powerupSound);
		EquipmentManager.Instance.UseInventoryItem(powerup);
		Evt.Dispatch("BoostButtonClicked");
		this.powerup = powerup as PowerupItem;
		usingBoost = true;
		EnablePowerupIcon(powerup.itemKey);
		boostCooldownLeft = 10f;
		cooldownIcon.fillAmount = 0f;
		// The price rises when the powerup is used, not when it is bought.
		boostUsePrice = Mathf.Min(boostUsePrice * 2, 16);
		// Event names are the item key plus a suffix; PowerupFinished and OnDestroy remove these
		// same two handlers.
		Evt.Register<float>(powerup.itemKey + "_timeUpdate", UpdateProgress);
		Evt.Register(powerup.itemKey + "_end", PowerupFinished);
	}

	private void EnableBuyIcon()
	{
		// Unity's overloaded equality makes this true once the component is destroyed, so no
		// destroyed icons are touched.
		if (!(this == null))
		{
			progressBar.gameObject.SetActive(value: false);
			// While the component is enabled only the buy icon is shown; while it is disabled all
			// four powerup icons are shown instead.
			buyPowerupIcon.gameObject.SetActive(base.enabled);
			immortalityIcon.gameObject.SetActive(!base.enabled);
			slowMotionIcon.gameObject.SetActive(!base.enabled);
			doubleDamageIcon.gameObject.SetActive(!base.enabled);
			unlimitedAmmoIcon.gameObject.SetActive(!base.enabled);
		}
	}

	private void EnablePowerupIcon(string key)
	{
		progressBar.gameObject.SetActive(value: true);
		buyPowerupIcon.gameObject.SetActive(value: false);
		immortalityIcon.gameObject.SetActive(value: false);
		slowMotionIcon.gameObject.SetActive(value: false);
		doubleDamageIcon.gameObject.SetActive(value: false);
		unlimitedAmmoIcon.gameObject.SetActive(value: false);
		// A key matching none of these four strings leaves only the progress bar visible.
		if (key == "slowMotion")
		{
			slowMotionIcon.gameObject.SetActive(value: true);
		}
		else if (key == "die_hard")
		{
			immortalityIcon.gameObject.SetActive(value: true);
		}
		else if (key == "awesome_ammo")
		{
			doubleDamageIcon.gameObject.SetActive(value: true);
		}
		else if (key == "mega_clip")
		{
			unlimitedAmmoIcon.gameObject.SetActive(value: true);
		}
	}
}
