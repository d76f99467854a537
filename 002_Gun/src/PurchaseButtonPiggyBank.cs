/*
 * Shows the piggy bank's stashed coins, eagles and boosts and keeps its store pack in step. Awake
 * fetches the pack from PMPurchaseController, rewrites its currencies and gear from PiggyBank, and
 * saves it. It also registers a purchase-success listener that empties the piggy bank when this
 * product is bought. OnEnable refreshes the counts; SetTradableGoods rebuilds the pack again and
 * shows the price.
 */
using System.Collections.Generic;
using UnityEngine;

public class PurchaseButtonPiggyBank : PurchaseButtonBase
{
    [SerializeField]
    private UILabel stashedCoins;
    [SerializeField]
    private UILabel stashedEagles;
    [SerializeField]
    private UILabel stashedBoosts;
    [SerializeField]
    private UILabel price;
    [SerializeField]
    private UIButtonDelegate infoButton;

    [SerializeField]
    private GearItem adrenalineGear;
    [SerializeField]
    private GearItem medkitGear;
    [SerializeField]
    private GearItem grenadeGear;

    private const string piggyProductId = "mobi.galnovia.gunreloaded.piggybank";
    private const string piggyProductSaveKey = "piggyBank.productSaveKey";
    private VirtualGoodsPack piggyGoodsPack;

    public override void Awake()
    {
        base.Awake();
        infoButton.onClickHandler = OnInfoButtonClicked;
        // The pack object is fetched once and then rewritten in place by each SetStashedProduct
        // call.
        piggyGoodsPack = PMPurchaseController.Instance.GetProductInfoForID(piggyProductId).TradableGoods.Goods;
        SetStashedProduct();
        Evt<PMProductInfo, IAPTransactionData>.Register("PMPurchaseController.PURCHASE_SUCCESS", (info, data) =>
            {
                if(info.productID == piggyProductId)
                {
                    PiggyBank.EmptyPiggyBank();
                }
            }
            );
    }

    private void OnEnable()
    {
        SetStashedValues();
    }

    void OnDestroy()
    {
    }

    public void SetStashedValues()
    {
        stashedCoins.text = PiggyBank.SoftCurrencyGathered.ToString();
        stashedEagles.text = PiggyBank.HardCurrencyGathered.ToString();
        // The boost count is the sum of adrenalines, grenades and medkits.
        stashedBoosts.text = (PiggyBank.AdrenalinesGathered + PiggyBank.GrenadesGathered + PiggyBank.MedkitsGathered).ToString();
    }

    private void SetStashedProduct()
    {
        piggyGoodsPack.SoftCurrency = PiggyBank.SoftCurrencyGathered;
        piggyGoodsPack.HardCurrency = PiggyBank.HardCurrencyGathered;

        var gears = new List<GearItem>();
        // One gear entry per gathered boost, adrenalines first, then grenades, then medkits; for
        // example, 2 adrenalines and 1 medkit give three items.
        for (int i = PiggyBank.AdrenalinesGathered; i > 0; i--)
        {
            gears.Add(adrenalineGear);
        }
        for (int i = PiggyBank.GrenadesGathered; i > 0; i--)
        {
            gears.Add(grenadeGear);
        }
        for (int i = PiggyBank.MedkitsGathered; i > 0; i--)
        {
            gears.Add(medkitGear);
        }

        piggyGoodsPack.Gears = gears.ToArray();

        // Saved under piggyProductSaveKey after every rebuild.
        VirtualGoodsPack.Save(piggyGoodsPack, piggyProductSaveKey);
    }

    private void OnInfoButtonClicked()
    {
        PopupLoader.PopupDelegate<ConfirmMonit> show = delegate (ConfirmMonit confirmMonit)
        {
            confirmMonit.Show(Localization.Get("piggyBankInfoHeader"), Localization.Get("piggyBankInfoDesc"), false);
        };
        PopupLoader.Instance.GetPopup<ConfirmMonit>(show);
    }

    public override void SetTradableGoods(int buttonID, TradableGoods tradableGoods)
    {
        _buttonID = buttonID;
        SetStashedProduct();
        price.gameObject.SetActive(true);
        // The "BUY" placeholder is replaced by the localized word; any other price string is shown
        // as is.
        price.text = (tradableGoods.Price.FormattedStringValue == "BUY") ? Localization.Get("buy") : tradableGoods.Price.FormattedStringValue;
    }
}
