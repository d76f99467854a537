/*
 * Fills a promotional shop button: product name, icon, a single centred price or a new/old price
 * pair, currency amounts and an optional countdown. The one-goods overload sets everything for a
 * single price. The two-goods overload calls it first, then hides the centred price and shows the
 * promo price against the base goods' price. SwapSprite uses an atlas sprite when one is found and
 * otherwise renders a weapon and skin as a gear preview.
 */
using System.Globalization;
using UnityEngine;

public class PurchaseButtonPromo : PurchaseButtonBase
{
    public UILabel productName;
    [SerializeField]
    private UILabel _ProductNameLonely;
    public UILabel oldPrice;
    public UILabel newPrice;
    public UILabel timer;

    public UISprite product;

    [SerializeField]
    private GameObject _HardCurrencyGO;
    [SerializeField]
    private GameObject _SoftCurrencyGO;

    [SerializeField]
    private UILabel _SoftCurrencyLabel;
    [SerializeField]
    private UILabel _HardCurrencyLabel;

    [SerializeField]
    private UIText _centerPrice;

    [SerializeField]
    private GameObject _singlePriceIconSoft;

    [SerializeField]
    private GameObject _singlePriceIconHard;

    [SerializeField]
    private GameObject _doublePriceIconSoft;

    [SerializeField]
    private GameObject _doublePriceIconHard;

    public override void SetTradableGoods(int buttonID, TradableGoods tradableGoods)
    {
        _buttonID = buttonID; 

        // Only empty packages look use the title. Otherwise everything is displayed in counters. (Well, unless the PackName is very long. Then the bloody bacground doesn't scale with it, which is kind of a problem.)
        if (tradableGoods.Goods.Gears.Length > 0 && tradableGoods.Goods.Gears[0] is WeaponItem)
        {
            // Both name labels get the same text; the end of this method decides which one shows,
            // based on whether the pack has currency.
            productName.text = _ProductNameLonely.text = Localization.Get("promoMaxPower") + " " + ((WeaponItem) tradableGoods.Goods.Gears[0]).MaxWeaponPower;
        }
        else
        {
            productName.text = _ProductNameLonely.text = tradableGoods.Goods.PackName;
        }

        SwapSprite(product, tradableGoods.Goods.CustomIconPath, tradableGoods);

        _centerPrice.gameObject.SetActive(true);
        // Real-money prices show their formatted string, or the localized word for the "BUY"
        // placeholder. In-game prices show the number and switch on the matching single-price
        // currency icon.
        if (tradableGoods.Price.CurrencyType == Currency.real)
        {
            if (tradableGoods.Price.FormattedStringValue == "BUY")
            {
                _centerPrice.text = Localization.Get("buy");
            }
            else
            {
                _centerPrice.text = tradableGoods.Price.FormattedStringValue;
            }
        }
        else
        {
            _centerPrice.text = tradableGoods.Price.Value.ToString("N0", CultureInfo.CreateSpecificCulture("sv-SE"));

            if (tradableGoods.Price.CurrencyType == Currency.soft)
            {
                _singlePriceIconSoft.SetActive(true);
            }
            else if (tradableGoods.Price.CurrencyType == Currency.hard)
            {
                _singlePriceIconHard.SetActive(true);
            }
        }

        float hardAmount = tradableGoods.Goods.HardCurrency;
        float softAmount = tradableGoods.Goods.SoftCurrency;

        // Each amount's group and label show only when it is positive, but both labels are filled
        // anyway, so a zero amount is formatted as 0.
        _HardCurrencyGO.SetActive(hardAmount > 0);
        _HardCurrencyLabel.gameObject.SetActive(hardAmount > 0);
        _SoftCurrencyGO.SetActive(softAmount > 0);
        _SoftCurrencyLabel.gameObject.SetActive(softAmount > 0);

        _SoftCurrencyLabel.text = BuildCurrencyLabel(softAmount, _softName);
        _HardCurrencyLabel.text = BuildCurrencyLabel(hardAmount, _hardName);

        bool hasCurrency = (hardAmount > 0 || softAmount > 0);
        // With no currency, only the lonely name label shows; otherwise the counter layout uses
        // productName.
        _ProductNameLonely.gameObject.SetActive(!hasCurrency);
        productName.gameObject.SetActive(hasCurrency);
    }

    public override void SetTradableGoods(int buttonID, TradableGoods promoGoods, TradableGoods baseGoods)
    {
        // Runs the single-price setup first, so the name, icon and amounts come from promoGoods;
        // the centred price it enabled is then hidden.
        SetTradableGoods(buttonID, promoGoods);
        _centerPrice.gameObject.SetActive(false);

        newPrice.gameObject.SetActive(true);
        oldPrice.gameObject.SetActive(true);

        if (promoGoods.Price.CurrencyType == Currency.real)
        {
            if (promoGoods.Price.FormattedStringValue == "BUY")
            {
                newPrice.text = Localization.Get("buy");
            }
            else
            {
                newPrice.text = promoGoods.Price.FormattedStringValue;
            }

            // For real money, the old price is baseGoods' formatted text as it stands.
            oldPrice.text = baseGoods.Price.FormattedStringValue;
        }
        else
        {
            // Both prices use the same N0 sv-SE format; the icon follows the promo currency only.
            newPrice.text = promoGoods.Price.Value.ToString("N0", CultureInfo.CreateSpecificCulture("sv-SE"));
            oldPrice.text = baseGoods.Price.Value.ToString("N0", CultureInfo.CreateSpecificCulture("sv-SE"));

            if (promoGoods.Price.CurrencyType == Currency.soft)
            {
                _doublePriceIconSoft.SetActive(true);
            }
            else if (promoGoods.Price.CurrencyType == Currency.hard)
            {
                _doublePriceIconHard.SetActive(true);
            }
        }
    }

    public override void SetTimeout(long startTime, int duration)
    {
        // The timer's parent holds the countdown and is shown first; SetTimer does nothing without
        // a PromoTimer.
        timer.transform.parent.gameObject.SetActive(true);
        SetTimer(startTime, duration, timer);
    }

    /// <summary>
    /// An empty name leaves the sprite unchanged. After a successful atlas refresh with
    /// keepAspectRatio, the sprite is made pixel-perfect with a free ratio, locked to its height
    /// and given back its old height, so the width follows the new image. For example, an old
    /// height of 100 and a 200x50 image give 400x100.
    /// </summary>
    private void SwapSprite(UISprite sprite, string name, TradableGoods tradableGoods, bool keepAspectRatio = true)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        int oldSize = sprite.height;

        sprite.spriteName = name;
        var autoAtlas = sprite.GetComponent<AutoAtlas>();
        if (autoAtlas != null && autoAtlas.Refresh())
        {
            if (keepAspectRatio)
            {
                sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
                sprite.MakePixelPerfect();
                sprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
                sprite.height = oldSize;
            }
        }
        else
        {
            // Fallback: the first WeaponItem among the gears and the first skin go to the gear
            // preview, which is shifted 30 units right.
            WeaponSkin skin = null;
            WeaponItem weapon = null;
            if (tradableGoods.Goods.Gears.Length > 0)
            {
                for (int i = 0; i < tradableGoods.Goods.Gears.Length; i++)
                {
                    if (tradableGoods.Goods.Gears[i] is WeaponItem)
                    {
                        weapon = (WeaponItem) tradableGoods.Goods.Gears[i];
                        break;
                    }
                }
            }
            if (tradableGoods.Goods.Skins.Length > 0)
            {
                skin = tradableGoods.Goods.Skins[0];
            }
            Debug.Log("PurchaseButonPromo " + weapon);
            var preview =
                UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(sprite.gameObject);

            preview.Display2DIcon(weapon, skin, GearIconMode.BigResolution | GearIconMode.Glow, 2.3f, 13);
            var mainIconPos = sprite.transform.localPosition;
            mainIconPos.x += 30f;
            sprite.transform.localPosition = mainIconPos;
        }
    }
}
