/*
 * Runs the weapon skin panel: it fills up to ten prebuilt skin buttons for the gear shown by the
 * parent navigator, previews the chosen skin on that gear's 3D model, and offers equip or buy for
 * it. Init caches each button's parts once, whether Awake or OnEnable runs first; each OnEnable
 * then rebuilds the panel through ShowSkinsPanel. ButtonPressed stores the selected skin in _skin,
 * and the equip and buy handlers act on that field. A purchase goes through one or two popups and,
 * if it succeeds, ends in EquipCurrentSkin. OnExitFormSkins puts the equipped skin back on the
 * model.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkinsUI : MonoBehaviour
{
    private SwitchNavigatorClass _navigator;
    [SerializeField] private GameObject _SkinsButtonsParent;
    [SerializeField] private Button BuySkinButton, EquipSkinButton;
    [SerializeField] private Text SkinCostText;
    [SerializeField] private GameObject SoftCurrencyIcon, HardCurrencyIcon;
    public Color greyColor, orangeColor;
    /// <summary>
    /// Number of buttons the last ShowSkinsPanel made visible; it is 0 when the weapon has a single
    /// skin.
    /// </summary>
    public int _CurrentButtonsCount;

    /// <summary>
    /// Preview of the gear on screen. ShowSkinsPanel replaces it from the navigator's current
    /// graphic each time it runs.
    /// </summary>
    public GearPreview _conteiner;


    public WeaponItem _weapon;
    private WeaponSkin _skin;
    private Vector3 _scrollPanelStartPosition;
    private bool inited;
    /// <summary>
    /// Index of the highlighted container. Its border turns grey again on each rebuild and on the
    /// next press.
    /// </summary>
    private int _currentPressedButton;
    private int currentWeaponPrice;

    /// <summary>
    /// Ten fixed slots, bound in Init to the first ten children of _SkinsButtonsParent in order, so
    /// a weapon's skins must fit in them.
    /// </summary>
    private SkinsButtons[] skinsButtonsContainers = new SkinsButtons[10];
    /// <summary>
    /// A value of -1 means no price is saved, so SetOriginalItemPrice has nothing to restore.
    /// </summary>
    private int originalItemPrice = -1;

    /// <summary>
    /// ButtonPressed ignores clicks until EnableScrollRect sets this true at the end of a rebuild.
    /// </summary>
    private bool _canPutOnSkin;

    void Awake()
    {
        Init();
    }

    void OnDestroy()
    {
    }

    private void Init()
    {
        // The flag lets Awake and OnEnable both call Init while the lookups run only once.
        if (!inited)
        {
            inited = true;
            _navigator = transform.GetComponentInParent<SwitchNavigatorClass>();
            _scrollPanelStartPosition = _SkinsButtonsParent.GetComponent<RectTransform>().localPosition;
            for (int i = 0; i < skinsButtonsContainers.Length; i++)
            {
                skinsButtonsContainers[i] = new SkinsButtons(i);
                skinsButtonsContainers[i].SkinButton = _SkinsButtonsParent.transform.GetChild(i).GetComponent<Button>();
                skinsButtonsContainers[i].SkinNameText = skinsButtonsContainers[i].SkinButton.transform.GetComponentInChildren<Text>();
                // Children are found by name, so each button needs "BackgroundBorder" and
                // "PlaceForWeapon" children.
                skinsButtonsContainers[i].BorderImage = skinsButtonsContainers[i].SkinButton.transform.FindChild("BackgroundBorder").GetComponent<Image>();
                skinsButtonsContainers[i].PlaceForWeapon = skinsButtonsContainers[i].SkinButton.transform.FindChild("PlaceForWeapon").gameObject;
            }
        }
    }

    private void ClearSkinsButtonsContainers()
    {
        for (int i = 0; i < skinsButtonsContainers.Length; i++)
        {
            // Hiding all ten slots means only the slots ShowSkinsPanel fills again become visible.
            skinsButtonsContainers[i].Skin = null;
            skinsButtonsContainers[i].SkinButton.gameObject.SetActive(false);
        }
    }

    private void ReleasePreviousSkins(int count)
    {
    }

    private void OnEnable()
    {
        if (!inited)
        {
            Init();
        }
        ShowSkinsPanel();
    }

    void UpdateStatusAllButtonsForCurrentWeapon()
    {
        // Container j holds skin j, because ShowSkinsPanel fills the containers in the order of
        // availableSkins.
        for (int j = 0; j < _weapon.availableSkins.Length; j++)
        {
            CheckAndUpdateButtonStatus(skinsButtonsContainers[j].SkinButton.gameObject, skinsButtonsContainers[j].Skin);
        }
    }

    void CheckAndUpdateButtonStatus(GameObject button, WeaponSkin skin)
    {
        // The status label shows only when the skin is unlocked and the weapon itself is bought.
        // It reads "arsenalequipped" for the equipped skin and "owned" for any other unlocked
        // skin.
        if (!PersistentDataAccessors.IsSkinLocked(skin.uniqueKey) && PersistentDataAccessors.ItemIsBought(_weapon))
        {
            button.transform.FindChild("SkinStatus").gameObject.SetActive(true);
            if (PersistentDataAccessors.GetEquippedSkinItem(_weapon) == skin)
            {
                button.transform.FindChild("SkinStatus").GetComponentInChildren<UUIExtendedLocalize>().SetKey("arsenalequipped");
            }
            else
            {
                button.transform.FindChild("SkinStatus").GetComponentInChildren<UUIExtendedLocalize>().SetKey("owned");
            }
        }
        else
        {
            button.transform.FindChild("SkinStatus").gameObject.SetActive(false);
        }
    }

    IEnumerator EnableScrollRect()
    {
        // The scroll rect is turned back on before skin presses are accepted again.
        _canPutOnSkin = false;
        _SkinsButtonsParent.transform.parent.GetComponent<ScrollRect>().enabled = true;
        _canPutOnSkin = true;
        yield break;
    }

    void ShowSkinsPanel()
    {
        // Scrolling stays off while the buttons and content size are rebuilt, and EnableScrollRect
        // turns it on at the end.
        _SkinsButtonsParent.transform.parent.GetComponent<ScrollRect>().enabled = false;
        if (_weapon != null)
        {
            // Before switching to the navigator's current gear, the previous preview gets its
            // equipped skin back, which drops any skin shown only as a preview.
            _conteiner.Change3DModelSkinTo(PersistentDataAccessors.GetEquippedSkinItem(_weapon));
            if (_weapon != _conteiner.CurrentGear)
            {
                ReleasePreviousSkins(_weapon.availableSkins.Length);
            }
        }
        _conteiner = _navigator.CurrentItemGraphic.GetComponent<GearPreview>();
        _weapon = _conteiner.CurrentGear as WeaponItem;
        ClearSkinsButtonsContainers();
        
        // The highlight from the last selection is cleared, and no button is highlighted until the
        // next press.
        skinsButtonsContainers[_currentPressedButton].BorderImage.color = greyColor;
        
        // The first skin is unlocked whenever it is found locked, so every weapon has at least one
        // skin it can show as owned or equipped.
        if (PersistentDataAccessors.IsSkinLocked(_weapon.availableSkins[0].uniqueKey))
        {
            PersistentDataAccessors.UnlockSkin(_weapon.availableSkins[0].uniqueKey);
        }

        // Buy and equip stay hidden until a skin is pressed, because ButtonPressed picks which one
        // applies.
        BuySkinButton.gameObject.SetActive(false);
        EquipSkinButton.gameObject.SetActive(false);


        var actualButtonCount = 0;
        // A weapon with only one skin gets no buttons, and the count stays 0.
        if (_weapon.availableSkins.Length > 1)
        {
            foreach (var skin in _weapon.availableSkins)
            {
                skinsButtonsContainers[actualButtonCount].SkinButton.gameObject.SetActive(true);
                skinsButtonsContainers[actualButtonCount].SkinNameText.text = skin.displayName.ToUpper();

                var backgroundPanel = skinsButtonsContainers[actualButtonCount].PlaceForWeapon;
                Image im = backgroundPanel.GetComponent<Image>();
                // The icon stays transparent with no sprite until the icon callback delivers a
                // texture. A null texture leaves it that way.
                im.sprite = null;
                im.color = new Color(0, 0, 0, 0);
                UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetGearIcon(_weapon, skin.inGameMaterialName, GearIconMode.SmallResolution | GearIconMode.Clamped,
                (weapon, glow) =>
                {                   
                  // Each iteration declares its own im, so every callback writes to its own
                  // button's image even if the icons arrive after the loop.
                  if (weapon != null)
                  {                    
                    im.sprite = Sprite.Create(weapon, new Rect(0,0,weapon.width, weapon.height), Vector3.zero);
                    im.color = Color.white;
                  }
                } );
                skinsButtonsContainers[actualButtonCount].Skin = skin;
                // The skin is stored in the container first, so the status check and later presses
                // see this skin.
                CheckAndUpdateButtonStatus(skinsButtonsContainers[actualButtonCount].SkinButton.gameObject, skin);
                // The button is switched off and on across one frame, after its text and status
                // are set.
                StartCoroutine(HideAndShowNGUI(skinsButtonsContainers[actualButtonCount].SkinButton.gameObject));
                actualButtonCount++;
            }
        }
        _CurrentButtonsCount = actualButtonCount;
        // The right offset of the content grows with the button count and is clamped to 0..10000.
        // For example, 5 buttons give 430*5-1600+20 = 570, while 3 buttons give -290, which is
        // clamped to 0.
        _SkinsButtonsParent.GetComponent<RectTransform>().offsetMax = new Vector2(Mathf.Clamp(430 * _CurrentButtonsCount - 1600+20, 0, 10000), 0);
        _SkinsButtonsParent.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        StartCoroutine(EnableScrollRect());
    }

    IEnumerator HideAndShowNGUI(GameObject objectWithNGUI)
    {
        // Disabling and then re-enabling after one yielded frame runs the object's disable and
        // enable handlers again on its new content.
        objectWithNGUI.SetActive(false);
        yield return null;
        objectWithNGUI.SetActive(true);
    }

    public void ButtonPressed(int number)
    {
        // Presses that arrive before a rebuild finishes are dropped.
        if (!_canPutOnSkin)
        {
            return;

        }
        NGUITools.PlaySound(UUI.instance.Menu01ButtonSound);
        // The old button turns grey and the new one turns orange, so only one border is
        // highlighted.
        skinsButtonsContainers[_currentPressedButton].BorderImage.color = greyColor;
        skinsButtonsContainers[number].BorderImage.color = orangeColor;
        _currentPressedButton = number;
        _conteiner.Change3DModelSkinTo(skinsButtonsContainers[number].Skin);
        _skin = skinsButtonsContainers[number].Skin;
        
        // Buy and equip are offered only when the weapon is bought. The equipped skin gets neither
        // button, an unlocked skin gets equip, and a locked skin gets buy with its price and the
        // icon for its currency.
        if (PersistentDataAccessors.ItemIsBought(_weapon))
        {
            if (PersistentDataAccessors.GetEquippedSkinItem(_weapon) == _skin)
            {
                BuySkinButton.gameObject.SetActive(false);
                EquipSkinButton.gameObject.SetActive(false);
            }
            else if (!PersistentDataAccessors.IsSkinLocked(_skin.uniqueKey))
            {
                BuySkinButton.gameObject.SetActive(false);
                EquipSkinButton.gameObject.SetActive(true); 
            }
            else
            {
                SoftCurrencyIcon.gameObject.SetActive(_skin.CurrencyTypeIsSoft);
                HardCurrencyIcon.gameObject.SetActive(!_skin.CurrencyTypeIsSoft);
                SkinCostText.text = _skin.Price.ToString();
                BuySkinButton.gameObject.SetActive(true);
                EquipSkinButton.gameObject.SetActive(false);
            }
        }
        else
        {
            BuySkinButton.gameObject.SetActive(false);
            EquipSkinButton.gameObject.SetActive(false);
        }
    }

    public void OnExitFormSkins()
    {
        // The check skips the restore when the panel was never filled, because _conteiner or
        // _weapon may still be null.
        if (_conteiner != null && _weapon != null)
        {
            _conteiner.Change3DModelSkinTo(PersistentDataAccessors.GetEquippedSkinItem(_weapon));
        }
    }

    public void OnEquipeButtonPressed()
    {
        NGUITools.PlaySound(UUI.instance.Menu01ButtonSound);
        EquipCurrentSkin();
    }

    private void EquipCurrentSkin()
    {
        EquipSkinButton.gameObject.SetActive(false);
        BuySkinButton.gameObject.SetActive(false);

        // The selected skin is saved as the weapon's equipped skin before the slot is written
        // again.
        PersistentDataAccessors.SetEquippedSkin(_weapon.itemKey, _skin.uniqueKey);
     
        // If the weapon is the one EquipmentManager reports as primary, it is written to the
        // "pistol" slot. If it is the secondary, it is written to the "weapon" slot. Otherwise no
        // slot is touched.
        if (EquipmentManager.Instance.GetPrimaryWeapon() == _weapon)
        {
            PersistentDataAccessors.EquipItemToSlot("pistol", _weapon.itemKey);
        }
        else if (EquipmentManager.Instance.GetSecondaryWeapon() == _weapon)
        {
            PersistentDataAccessors.EquipItemToSlot("weapon", _weapon.itemKey);
        }

        // The labels on all buttons are refreshed so that the new skin reads as equipped and the
        // old one as owned.
        UpdateStatusAllButtonsForCurrentWeapon();
    }


    public void OnBuyButtonPressed()
    {
        NGUITools.PlaySound(UUI.instance.Menu01ButtonSound);
        var isItemPromoted = false;
        var currentSkinPrice = _skin.Price;
        // The handler is bound to EquipCurrentSkin, which acts on _skin at the moment it runs.
        EvtDelegate onSuccess = EquipCurrentSkin;
        // The balance is read from whichever currency the skin is priced in.
        float currencyInPossesion = (_skin.CurrencyTypeIsSoft) ? UserPreferences.SoftCurrency : UserPreferences.HardCurrency;
        // With enough currency, only the confirmation popup is shown. A confirmed purchase that
        // succeeds equips the skin, and cancelling restores any saved price.
        if (currentSkinPrice <= currencyInPossesion)
        {
            PopupLoader.Instance.GetPopup<ConfirmationPopup>(popup =>
            {
                if (isItemPromoted)
                {
                    SetItemPromoPrice(currentSkinPrice, _skin);
                }
                popup.Show(_skin, (() =>
                {
                    if (PersistentDataAccessors.BuyItem(_skin))
                    {
                        onSuccess();
                    }
                }), () => SetOriginalItemPrice(_skin));
            });
        }
        else if (_skin.CurrencyTypeIsSoft && UserPreferences.CanGoldBeBoughtForEagles)
        {
            PopupLoader.Instance.GetPopup<ConfirmRejectMonit>(popup =>
            {
                popup.onConfirmClick = g =>
                {
                    UIMap.Show("coins", null);
                };
                // The message states the shortfall. For example, a price of 500 against 320 coins
                // shows 180. Confirming opens the "coins" screen.
                string body =
                    Localization.Get("notEnoughResource")  + (currentSkinPrice - currencyInPossesion) +
                    Localization.Get("shortOfCoins") + "\n" + Localization.Get("wantSomeMore").ToUpper();
                popup.Show(Localization.Get("balancepopupcoinsheader"),
                    body, false);
                popup.SetConfirmButtonLabel(Localization.Get("menuButtonOffers"));
            });

        }
        else
        {
            // Without enough currency and with no coin offer, a purchase popup comes first, and
            // its completion opens the same confirmation flow.
            PopupLoader.Instance.GetPopup<PurchasePopup>(purchasePopup =>
            {
                PurchasePopup.Instance.Show(currentSkinPrice, _skin.CurrencyTypeIsSoft, "BUY_SKIN", () =>
                {
                    PopupLoader.Instance.GetPopup<ConfirmationPopup>(popup =>
                    {
                        if (isItemPromoted)
                        {
                            SetItemPromoPrice(currentSkinPrice, _skin);
                        }
                        popup.Show(_skin, (() =>
                        {
                            if (PersistentDataAccessors.BuyItem(_skin))
                            {
                                onSuccess();
                            }
                            else
                            {
                                // A purchase that fails also restores any saved price.
                                SetOriginalItemPrice(_skin);
                            }
                        }), () => SetOriginalItemPrice(_skin));
                    });
                });
            });
        }
    }

    private void SetItemPromoPrice(int price, WeaponSkin item)
    {
        // The item's current price is saved in originalItemPrice before the given price replaces
        // it.
        originalItemPrice = item.Price;
        item.Price = price;
    }

    private void SetOriginalItemPrice(WeaponSkin item)
    {
        // The method returns early when nothing was saved. After a restore the marker goes back to
        // -1, so a second call does nothing.
        if (originalItemPrice < 0) return;
        item.Price = originalItemPrice;
        originalItemPrice = -1;
    }
}
