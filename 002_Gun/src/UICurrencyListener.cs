/*
 * Shows the player's soft or hard currency, chosen by the soft flag, as a whole number. The
 * displayed number eases toward the stored value over about 0.2 seconds instead of jumping.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICurrencyListener : MonoBehaviour {
    public bool soft;
    public GameObject icon;
    [SerializeField]
    Text text;

	Vector3 originalScale;
	Vector3 originalIconPosition = Vector3.zero;

	/// <summary>
	/// Reads the chosen currency from UserPreferences and rounds it to the nearest integer.
	/// </summary>
	private int Currency {
        get {
            if (soft)
                return Mathf.RoundToInt(UserPreferences.SoftCurrency);
            else
                return Mathf.RoundToInt(UserPreferences.HardCurrency);
        }
    }

    private int theValue = -1;
    private float currentValue;
    private float velocity;
	int refreshOnEnable = 0;

    void OnEnable() {
        // The scale and icon position are recorded again on each enable. The text and the eased
        // value snap to the current amount, so the count does not animate up from an old number.
        originalScale = transform.localScale;
        if (icon != null)
            originalIconPosition = icon.transform.localPosition;
        text.text = Currency.ToString();
        currentValue = Currency;
        refreshOnEnable = 0;
    }

    void OnDisable() {
		
    }

    void OnDestroy() {
        
    }

	void Update(){
		// SmoothDamp keeps its speed in velocity between frames, so a change from 100 to 200
		// counts up smoothly.
		currentValue = Mathf.SmoothDamp(currentValue,Currency,ref velocity,0.2f);
		text.text = Mathf.RoundToInt(currentValue).ToString();
	}
    void UpdateCurrency(int newValueInt) {
        // While the object is inactive in the hierarchy, the value is kept in refreshOnEnable;
        // otherwise it goes into theValue.
        if(!gameObject.activeInHierarchy)
        {
            refreshOnEnable = newValueInt;
            return;
        }

		if (theValue != newValueInt) {
            theValue = newValueInt;
		}
    }
}
