/*
 * Fills a shop button from a TradableGoods offer: the price area, up to three info labels (eagles,
 * coins, item name), the icons, and the special-offer and best-value badges. SetTradableGoods
 * collects the labels it shows in a fixed order, sizes infoLabelsWidget to fit them, and picks an
 * icon layout from their count. It then sets the main icon, either from an atlas sprite or from a
 * rendered gear preview. For soft- or hard-priced boost packs it keeps the goods in lastGoods and
 * calls AddBoostData, which shows an owned count and registers for change events. OnDisable
 * removes those listeners and OnEnable restores them.
 */
using UnityEngine;
using UnityHelpers;

public class PurchaseButton : PurchaseButtonBase
{
    /// <summary>
    /// Sprite names for the hard and soft icons and for smallIcon. When a pack has both currencies,
    /// smallIcon ends up with the soft sprite because the soft branch runs second.
    /// </summary>
    private const string HARD_ICON_PATH = "Pile_of_Eagles";
    private const string SOFT_ICON_PATH = "Handfull_of_Coins";

    public CurrencyIcon currencyIcon;
    public Transform decorationContainer;

    /// <summary>
    /// Badges switched on only when the goods carry a non-empty SpecialOffer or BestValue text; the
    /// first child UILabel, if there is one, receives that text.
    /// </summary>
    public GameObject speciallOfer;
    public GameObject bestValue;

	public UIWidget mainWidget;
    public UISprite mainIcon;
    public UISprite softIcon;
    public UISprite hardIcon;
    public UISprite smallIcon;
    public BackgroundView background;
    public UILabel titleLabel; // this is the name of the offer - new tier, Grenade +10, ...
    public UILabel softLabel;
    public UILabel hardLabel;
    public UILabel itemNameLabel;
    public UILabel priceLabel;
    public UISprite softPriceIcon;
    public UISprite hardPriceIcon;

    public UILabel oldPrice;
    public UILabel newPrice;

    public UIWidget infoLabelsWidget;

    public UIPanel mainPanel;

    public UILabel aditionalInfo;

    /// <summary>
    /// Goods from the last soft- or hard-priced call. AddBoostData reads its PackName, and OnEnable
    /// only reaches AddBoostData once the owned label has been enabled, which already required
    /// lastGoods to be set.
    /// </summary>
    private TradableGoods lastGoods;
    /// <summary>
    /// True while the four boost-change listeners are registered, so repeated AddBoostData calls
    /// from events don't register them a second time.
    /// </summary>
    private bool _boostEventsAdded = false;

    public override void Awake()
    {
        base.Awake();
        // Default price text. aditionalInfo stays hidden until AddBoostData matches a boost pack.
        priceLabel.text = Localization.Get("buy");
        aditionalInfo.enabled = false;
    }

    public override void SetTradableGoods(int buttonID, TradableGoods tradableGoods)
    {
        // Kept for OnClick, which passes this ID to the click handler.
        _buttonID = buttonID;
        // Shown info labels in the order hard, soft, item name. Their count and their first and
        // last entries drive the widget size and icon layout further down.
        var activeLabels = new System.Collections.Generic.List<UILabel>();
        UIRect.AnchorPoint iconAnchor = new UIRect.AnchorPoint();
        UIRect.AnchorPoint leftAnchor = new UIRect.AnchorPoint();
        UIRect.AnchorPoint rightAnchor = new UIRect.AnchorPoint();

        // Width of the widest shown label; it becomes the width of infoLabelsWidget.
        int newWidgetWidth = 0;

        titleLabel.text = tradableGoods.Goods.PackName;

        // The price display is chosen in a fixed order: the literal "BUY" placeholder, then a
        // special offer with new and old price, then soft or hard currency, then any other price
        // shown as plain text.
        if (tradableGoods.Price.FormattedStringValue == "BUY")
        {
            priceLabel.text = Localization.Get("buy");
            newPrice.gameObject.SetActive(false);
            oldPrice.gameObject.SetActive(false);
        }
        else if (!string.IsNullOrEmpty(tradableGoods.Goods.SpecialOffer))
        {
            priceLabel.gameObject.SetActive(false);
            newPrice.text = tradableGoods.Price.FormattedStringValue;
            // Old price is derived from the gear count, not from a base price. Integer division
            // first: 10 gears gives 4 * 2 - 0.01 = 7.99; with fewer than 5 gears it is hidden.
            oldPrice.text = (4 * (tradableGoods.Goods.Gears.Length/5) - .01).ToString();
            oldPrice.gameObject.SetActive(tradableGoods.Goods.Gears.Length >= 5);
        }
        else if (tradableGoods.Price.CurrencyType == Currency.hard ||
		         tradableGoods.Price.CurrencyType == Currency.soft)
        {

            if (tradableGoods.Price.CurrencyType == Currency.soft)
            {
                softPriceIcon.enabled = true;
            }
            if (tradableGoods.Price.CurrencyType == Currency.hard)
            {
                hardPriceIcon.enabled = true;
            }

            // Only in-game-currency prices track the owned boost count; lastGoods is stored so the
            // event callbacks can reread the pack name.
            lastGoods = tradableGoods;
            AddBoostData();
            priceLabel.text = tradableGoods.Price.FormattedStringValue;
            newPrice.gameObject.SetActive(false);
            oldPrice.gameObject.SetActive(false);
        }
        else
        {
            priceLabel.text = tradableGoods.Price.FormattedStringValue;
            newPrice.gameObject.SetActive(false);
            oldPrice.gameObject.SetActive(false);
        }
        // With no hard currency, the soft label takes over the hard label's bottom anchor so the
        // column closes up. The soft branch below does the same for the item name label.
        if (tradableGoods.Goods.HardCurrency <= 0)
        {
            hardLabel.gameObject.SetActive(false);
            softLabel.bottomAnchor = hardLabel.bottomAnchor;
        }
        else
        {
            activeLabels.Add(hardLabel);
            hardLabel.gameObject.SetActive(true);
            hardLabel.text = BuildCurrencyLabel(tradableGoods.Goods.HardCurrency, _hardName);
            smallIcon.spriteName = HARD_ICON_PATH;
            newWidgetWidth = hardLabel.width;
        }
        if (tradableGoods.Goods.SoftCurrency <= 0)
        {
            softLabel.gameObject.SetActive(false);
            itemNameLabel.bottomAnchor = softLabel.bottomAnchor;
        }
        else
        {
            activeLabels.Add(softLabel);
            softLabel.gameObject.SetActive(true);
            softLabel.text = BuildCurrencyLabel(tradableGoods.Goods.SoftCurrency, _softName);
            smallIcon.spriteName = SOFT_ICON_PATH;
            if (newWidgetWidth < softLabel.width)
            {
                newWidgetWidth = softLabel.width;
            }
        }

        // Fixed translucent blue tint; a later SetBackgroundTint call replaces it.
        background.SetBackgroundColor(new Color32(19, 143, 255, 158));

        if (tradableGoods.Goods.Gears.Length == 0)
        {
            itemNameLabel.gameObject.SetActive(false);
        }
        else
        {
            activeLabels.Add(itemNameLabel);
            itemNameLabel.gameObject.SetActive(true);

            // A weapon as first gear shows its max power. Other gear shows the pack name split
            // after the first 'X', so "5X GRENADE" becomes a yellow "5X" and a white " GRENADE".
            // With no 'X', IndexOf returns -1, the first part is empty and the whole name is
            // white.
            if (tradableGoods.Goods.Gears.Length > 0 && tradableGoods.Goods.Gears[0] is WeaponItem)
            {
                itemNameLabel.text = Localization.Get("promoMaxPower") + " " +
                                      ((WeaponItem) tradableGoods.Goods.Gears[0]).MaxWeaponPower;
            }
            else if (tradableGoods.Goods.Gears.Length > 0 && tradableGoods.Goods.Gears[0] != null)
            {
                var gearColor = (Color)PredefinedColor.GetColor(PredefinedColor.COLOR.YELLOW);
                var softColor = Color.white;
                string productHex = "[" + gearColor.ToHexString() + "]";
                string currencyHex = "[" + softColor.ToHexString() + "]";

                itemNameLabel.text = productHex + tradableGoods.Goods.PackName.Substring(0, tradableGoods.Goods.PackName.IndexOf('X') + 1) + currencyHex + tradableGoods.Goods.PackName.Substring(tradableGoods.Goods.PackName.IndexOf('X')+1);
            }
            else
            {
                itemNameLabel.text = tradableGoods.Goods.PackName;
            }

            if (newWidgetWidth < itemNameLabel.width)
            {
                newWidgetWidth = itemNameLabel.width;
            }
        }

        // With no label shown, returning here skips all layout, the main icon and the badges.
        if (activeLabels.Count == 0)
        {
            return;
        }

        UILabel firstLabel = activeLabels[0];
        UILabel lastLabel = activeLabels[activeLabels.Count - 1];

        if (activeLabels.Count != 1)
        {
            // Height is n label heights plus n-1 gaps, with the gap taken from the last label's
            // bottom anchor offset; for example, 3 labels of 40 with an offset of 10 give 140. A
            // single label keeps the widget's current height.
            infoLabelsWidget.height = firstLabel.height * activeLabels.Count + lastLabel.bottomAnchor.absolute * (activeLabels.Count - 1);
        }

        infoLabelsWidget.width = newWidgetWidth;

        // These anchors span the parent's full width; only the single-label case below attaches
        // them to a label.
        rightAnchor.absolute = 0;
        rightAnchor.relative = 1f;

        leftAnchor.absolute = 0;
        leftAnchor.relative = 0;

        // Layout by label count: two labels get the small icon, three get both big currency icons,
        // and one label gets no icon and is centred across mainWidget with a 10 px inset and font
        // size 35.
        switch (activeLabels.Count)
        {
            case 2:
                hardIcon.gameObject.SetActive(false);
                softIcon.gameObject.SetActive(false);
                smallIcon.gameObject.SetActive(true);
                iconAnchor.target = smallIcon.transform;
                iconAnchor.rect = smallIcon;
                break;
            case 3:
                hardIcon.gameObject.SetActive(true);
                softIcon.gameObject.SetActive(true);
                smallIcon.gameObject.SetActive(false);
                iconAnchor.target = softIcon.transform;
                iconAnchor.rect = softIcon;
                break;
            default:
                hardIcon.gameObject.SetActive(false);
                softIcon.gameObject.SetActive(false);
                smallIcon.gameObject.SetActive(false);

                iconAnchor.target = activeLabels[0].transform;
                iconAnchor.rect = activeLabels[0];
                activeLabels[0].pivot = UIWidget.Pivot.Center;

                leftAnchor.target = mainWidget.transform;
                leftAnchor.rect = mainWidget;

                rightAnchor.target = mainWidget.transform;
                rightAnchor.rect = mainWidget;

                activeLabels[0].leftAnchor = leftAnchor;
                activeLabels[0].rightAnchor = rightAnchor;

                activeLabels[0].leftAnchor.absolute = 10;
                activeLabels[0].rightAnchor.absolute = -10;

                activeLabels[0].alignment = NGUIText.Alignment.Center;
                activeLabels[0].fontSize = 35;
                break; 
        }

        mainIcon.spriteName = tradableGoods.Goods.CustomIconPath;
        softIcon.spriteName = SOFT_ICON_PATH;
        hardIcon.spriteName = HARD_ICON_PATH;
        // The main icon's Refresh result chooses the branch below: true sizes the atlas sprite
        // itself, false renders a gear preview in its place.
        var swappedWithCustom = mainIcon.GetComponent<AutoAtlas>().Refresh();
        softIcon.GetComponent<AutoAtlas>().Refresh();
        hardIcon.GetComponent<AutoAtlas>().Refresh();
        smallIcon.GetComponent<AutoAtlas>().Refresh();

        if (swappedWithCustom)
        {
            mainIcon.MakePixelPerfect();
            mainIcon.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;

            // The inset shrinks as the pixel-perfect area grows, with the area factor capped at 5.
            // For example, aspect 1 and 200x200 give a factor of 4 and an inset of 87 on every
            // side of the parent.
            int size = (int) ( 350f * mainIcon.aspectRatio /  Mathf.Min(mainIcon.width*mainIcon.height/10000f,5) );
            mainIcon.SetAnchor(mainIcon.transform.parent.gameObject, size, size, -size, -size);
            mainIcon.ResetAnchors(true);
            mainIcon.UpdateAnchors();
            // Places the icon vertically halfway between the title and the first info label;
            // activeLabels is known to be non-empty here.
            mainIcon.transform.position = new Vector3(mainIcon.transform.position.x, titleLabel.transform.position.y - ( titleLabel.transform.position.y - activeLabels[0].transform.position.y) * 0.5f, mainIcon.transform.position.z);
        }
        else
        {
            WeaponSkin skin = null;
            WeaponItem weapon = null;
            if (tradableGoods.Goods.Gears.Length > 0)
            {
                // Uses the first WeaponItem among the gears and the first skin; either may stay
                // null and is passed to the preview as is.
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
            var preview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(mainIcon.gameObject);
            
            preview.Display2DIcon(weapon, skin, GearIconMode.BigResolution | GearIconMode.Glow, 2.3f, 13);
            var mainIconPos = mainIcon.transform.localPosition;
            // Nudges the rendered preview 30 units right and up.
            mainIconPos.x += 30f;
            mainIconPos.y += 30f;
            mainIcon.transform.localPosition = mainIconPos;

            //panel
            var panel = new GameObject("MainIconPanel");
            // The icon is moved under a new child UIPanel one depth above mainPanel so that it
            // draws over the button.
            UIPanel pc = panel.AddComponent<UIPanel>();
            pc.depth = mainPanel.depth + 1;
            panel.transform.parent = transform;
            mainIcon.transform.parent = panel.transform;
        }

        // Badges are only switched on here, and only for non-empty texts.
        if (!string.IsNullOrEmpty(tradableGoods.Goods.SpecialOffer))
        {
            speciallOfer.SetActive(true);
            var speciallOferOff = speciallOfer.GetComponentInChildren<UILabel>();
            if (speciallOferOff != null)
            {
                speciallOferOff.text = tradableGoods.Goods.SpecialOffer;
            }
        }

        if (!string.IsNullOrEmpty(tradableGoods.Goods.BestValue))
        {
            bestValue.SetActive(true);
            var bestValueLabel = bestValue.GetComponentInChildren<UILabel>();
            if (bestValueLabel != null)
            {
                bestValueLabel.text = tradableGoods.Goods.BestValue;
            }
        }
    }

    /// <summary>
    /// Boost listeners are removed on disable and _boostEventsAdded is cleared, so AddBoostData
    /// registers them again when the button is re-enabled.
    /// </summary>
    private void OnDisable()
    {
        Evt.Unregister("UserPreferences.GrenadeValueChanged", AddBoostData);
        Evt.Unregister("UserPreferences.AdrenalineValueChanged", AddBoostData);
        Evt.Unregister("UserPreferences.MedkitValueChanged", AddBoostData);
        Evt.Unregister(UserPreferences.Event.SPOTTER_VALUE_CHANGED, AddBoostData);
        _boostEventsAdded = false;
    }

    /// <summary>
    /// Re-registers the listeners after a disable, but only if the owned label was shown, which
    /// means lastGoods holds a boost pack.
    /// </summary>
    private void OnEnable()
    {
        if (aditionalInfo != null && aditionalInfo.enabled)
        {
            AddBoostData();
        }
    }

    /// <summary>
    /// Matches lastGoods by exact pack name. Any of the four change events refreshes the count,
    /// whichever boost this button shows. Other packs leave the label hidden and register nothing.
    /// </summary>
    private void AddBoostData()
    {
        bool shouldAdd = false;
        if (lastGoods.Goods.PackName == "1X ADRENALINE")
        {
            shouldAdd = true;
            SetAdditionalInfoText(UserPreferences.Adrenalines);
        }
        else if (lastGoods.Goods.PackName == "1X GRENADE")
        {
            shouldAdd = true;
            SetAdditionalInfoText(UserPreferences.Grenades);
        }
        else if (lastGoods.Goods.PackName == "1X MEDKIT")
        {
            shouldAdd = true;
            SetAdditionalInfoText(UserPreferences.Medkits);
        }

        else if (lastGoods.Goods.PackName == "1X SPOTTER")
        {
            shouldAdd = true;
            SetAdditionalInfoText(UserPreferences.Spotters);
        }

        if (shouldAdd && !_boostEventsAdded)
        {

            Evt.Register("UserPreferences.GrenadeValueChanged", AddBoostData);
            Evt.Register("UserPreferences.AdrenalineValueChanged", AddBoostData);
            Evt.Register("UserPreferences.MedkitValueChanged", AddBoostData);
            Evt.Register(UserPreferences.Event.SPOTTER_VALUE_CHANGED, AddBoostData);

            _boostEventsAdded = true;

        }

    }

    private void SetAdditionalInfoText(int count)
    {
        // The text is the localized word, a colon and the count, for example followed by ": 3".
        aditionalInfo.text = Localization.Get("owned") + ": " + count;
        aditionalInfo.enabled = true;
    }

    /// <summary>
    /// Replaces the fixed blue tint from SetTradableGoods with an opaque colour; the defaults give
    /// (255, 64, 0).
    /// </summary>
    public override void SetBackgroundTint(byte r = 255, byte g = 64, byte b = 0)
    {

        background.SetBackgroundColor(new Color32(r, g, b, 255));
    }
}
