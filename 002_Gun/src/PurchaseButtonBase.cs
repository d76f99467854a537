/*
 * Shared base for shop buttons: it holds the button ID and click handler, loads the currency names
 * in Awake, and provides formatting and promo-timer helpers. Subclasses fill the display through
 * the SetTradableGoods overloads, which do nothing here. OnClick reports _buttonID to the single
 * registered handler while Enabled is true.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityHelpers;

public abstract class PurchaseButtonBase : MonoBehaviour
{
    [SerializeField]
    private PromoTimer promoTimer;

    protected Action<int> clickHandler;

    protected int _buttonID;
    protected bool _enabled = true;

    protected string _softName = string.Empty;
    protected string _hardName = string.Empty;

    public bool Enabled
    {
        get { return _enabled; }
        set { _enabled = value; }
    }

    public int ButtonID
    {
        get { return _buttonID; }
    }

    public virtual void Awake()
    {
        _softName = Localization.Get("coins");
        _hardName = Localization.Get("eagles");
    }

    public virtual void SetTradableGoods(int buttonID, TradableGoods goods) { }

    public virtual void SetTradableGoods(int buttonID, TradableGoods promoGoods, TradableGoods baseGoods) { }

    public virtual void SetBackgroundTint(byte r = 255, byte g = 64, byte b = 0) { }

    public virtual void SetTimeout(long startTime, int duration) { }

    /// <summary>
    /// Replaces any earlier handler; only one is kept.
    /// </summary>
    public void AddClickHandler(Action<int> clickHandler)
    {
        this.clickHandler = clickHandler;
    }

    public void OnClick()
    {
        if (clickHandler != null && _enabled)
        {
            clickHandler(_buttonID);
        }
    }

    /// <summary>
    /// Does nothing without a serialized PromoTimer. When the timer expires, it dispatches TIME_OUT
    /// with this button's ID.
    /// </summary>
    protected void SetTimer(long promotionStartTime, int promotionDuration, UILabel timeDisplay)
    {
        if (promoTimer != null)
        {
            promoTimer.SetTimer(promotionStartTime, promotionDuration, timeDisplay, PromoTimer.DisplayMode.labeled, 
            delegate ()
            {
                Evt<int>.Dispatch(Events.TIME_OUT, _buttonID);
            });
        }
    }

    /// <summary>
    /// Yellow amount, then a white space and the name, in colour tags. N0 under sv-SE drops
    /// decimals and groups digits with that culture's space separator, for example 12 500.
    /// </summary>
    protected string BuildCurrencyLabel(float value, string name)
    {
        var softColor = (Color)PredefinedColor.GetColor(PredefinedColor.COLOR.YELLOW);
        var hardColor = Color.white;
        string softHex = "[" + softColor.ToHexString() + "]";
        string hardHex = "[" + hardColor.ToHexString() + "] ";

        return softHex + value.ToString("N0", CultureInfo.CreateSpecificCulture("sv-SE")) + hardHex + name;
    }

    public struct Events
    {
        public const string TIME_OUT = "PurchaseButtonBase.TIME_OUT";
    }
}
