/*
 * Popup that shows a currency reward and credits it when the player confirms. Show stores the
 * amount and whether it is soft currency, fills the texts, shows the matching icon and reports the
 * popup as opened. The confirm handler wired in Init adds the stored amount to the soft or hard
 * balance in UserPreferences, dispatches an analytics event, hides the popup and then runs
 * onBonusCollected. Hide deactivates the children and lets the base run its outro handling.
 */
using UnityEngine;
using UnityHelpers;

public class CurrencyBonusPopup : AbstractSingletonPopup<CurrencyBonusPopup> 
{
    public System.Action onBonusCollected = null;

	public GameObject confirmButtonGO = null;

	public UIText headerText = null;
	public UIText descriptionText = null;
	public UIText currencyAmountText = null;

	public GameObject hardCurrencyIcon = null;
	public GameObject softCurrencyIcon = null;

	private int _currencyAmount = 0;
	private bool _isCurrencySoft= false;

	public CurrencyBonusPopup()
	{
	}
		
	public override void Init()
	{
		base.Init ();
		// The handler reads _currencyAmount and _isCurrencySoft when clicked, so it credits
		// whatever the latest Show stored, not the values present at Init.
		confirmButtonGO.SafeComponent<UIButtonDelegate>().onClickHandler	= delegate()
		{
			if(_isCurrencySoft)
			{
				UserPreferences.SoftCurrency = UserPreferences.SoftCurrency + _currencyAmount;
			}
			else
			{
				UserPreferences.HardCurrency = UserPreferences.HardCurrency + _currencyAmount;
			}
            Evt<bool, int>.Dispatch("GameAnalytics.CurrencyBonusCollected", _isCurrencySoft, _currencyAmount);
			Hide();
            if (onBonusCollected != null)
            {
                onBonusCollected();
            }
		};
	}

	public virtual void Show(int currencyAmount, bool isCurrencySoft, string header, string message)
	{
		// When the base call returns false, nothing in the popup is set up or changed.
		if (!base.Show (true, currencyAmount, isCurrencySoft, header, message))
        {
			return;
		}
        // Unity's overloaded equality makes this true once the component has been destroyed, which
        // stops the UI writes below on a dead object.
        if (this == null)
        {
            return;
        }
		
		if(string.IsNullOrEmpty(header))
		{
			header = "BONUS";
		}
		
		if(string.IsNullOrEmpty(message))
		{
			message = "CONGRATULATIONS!";
		}


		for(int i = 0; i < transform.childCount; ++i)
		{
			transform.GetChild(i).gameObject.SetActive(true);
		}
		
		_currencyAmount = currencyAmount;
		_isCurrencySoft = isCurrencySoft;
		
		headerText.text = header;
		descriptionText.text = message;
		currencyAmountText.text = currencyAmount.ToString();

		// Both icons are cleared before one is turned back on, so exactly one is visible whatever
		// a previous Show left active.
		hardCurrencyIcon.SetActive (false);
		softCurrencyIcon.SetActive (false);

		if(isCurrencySoft)
		{
			softCurrencyIcon.SetActive (true);
		}
		else
		{
			hardCurrencyIcon.SetActive (true);
		}

        OnIntroFinish();
    }

    public override void Hide()
	{
		for(int i = 0; i < transform.childCount; ++i)
		{
			transform.GetChild(i).gameObject.SetActive(false);
		}
		
		OnOutroFinish();
    }

    /// <summary>
    /// Unpacks the four values that follow the leading flag passed to base.Show in Show, in the
    /// same order; a payload of any other length is ignored.
    /// </summary>
    protected override void ShowDequeuedPopup(object[] showParams)
    {
        if (showParams != null && showParams.Length == 4)
        {
            Show((int)showParams[0], (bool)showParams[1], (string)showParams[2], (string)showParams[3]);
        }
    }
}
