/*
 * A three-way radio control for swipe sensitivity. Each "off" button stores its preset in
 * UserPreferences, sends a settings-change analytics event and redraws the buttons. SetRadioButton
 * reads the stored preference, resets all six objects, then shows "on" for 0.15 or 0.2 and treats
 * any other value as high. It runs on Start and on each enable, and does nothing unless all six
 * objects are assigned.
 */
using UnityEngine;
using UnityHelpers;

public class SwipeSensivitySwitcher : MonoBehaviour
{
	public GameObject lowBtnOn;
	public GameObject normalBtnOn;
	public GameObject highBtnOn;

	public GameObject lowBtnOff;
	public GameObject normalBtnOff;
	public GameObject highBtnOff;

	/// <summary>
	/// Presets are clamped to 0.1–0.35; 0.15, 0.2 and 0.3 all lie inside that range, so the clamp
	/// leaves them unchanged.
	/// </summary>
	private static float maxClamp = .35f;
	private static float minClamp = .1f;
	private static float currentValue = .15f;

	void Start()
	{
		SetRadioButton();

		lowBtnOff.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
		{
			currentValue = Mathf.Clamp(.15f, minClamp, maxClamp);
			UserPreferences.SwipeSensitivity = currentValue;
			NotifyAnalytics();
			SetRadioButton();
		};

		normalBtnOff.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
		{
			currentValue = Mathf.Clamp(.2f, minClamp, maxClamp);
			UserPreferences.SwipeSensitivity = currentValue;
			NotifyAnalytics();
			SetRadioButton();
		};

		highBtnOff.SafeComponent<UIButtonDelegate>().onClickHandler = () =>
		{
			currentValue = Mathf.Clamp(.3f, minClamp, maxClamp);
			UserPreferences.SwipeSensitivity = currentValue;
			NotifyAnalytics();
			SetRadioButton();
		};
	}



	void OnEnable()
	{
		SetRadioButton();
	}

	private void NotifyAnalytics()
	{
		Evt<string, string>.Dispatch("GameAnalytics.GameSettingsChange", "sensitivity", "user_change");
	}

	private void SetRadioButton()
	{
		if(lowBtnOff && normalBtnOff && highBtnOff && lowBtnOn && normalBtnOn && highBtnOn)
		{
			float sens = UserPreferences.SwipeSensitivity;
			
			// all off first
			lowBtnOff.SetActive(true);
			normalBtnOff.SetActive(true);
			highBtnOff.SetActive(true);
			
			lowBtnOn.SetActive(false);
			normalBtnOn.SetActive(false);
			highBtnOn.SetActive(false);
			
			// Approximately tolerates float rounding in the stored value; any other value, such as
			// 0.25, also shows as high.
			if(Mathf.Approximately(sens, .15f))
			{
				lowBtnOff.SetActive(false);
				lowBtnOn.SetActive(true);
			}
			else if(Mathf.Approximately(sens, .2f))
			{
				normalBtnOff.SetActive(false);
				normalBtnOn.SetActive(true);
			}
			else
			{
				highBtnOff.SetActive(false);
				highBtnOn.SetActive(true);
			}
		}
	}
}
