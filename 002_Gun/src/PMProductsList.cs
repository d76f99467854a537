/*
 * Fills an NGUI grid with store buttons for in-app products and timed promotions on the current
 * tab, and sends each click to either a virtual-currency trade or a real-money purchase. OnEnable,
 * and regaining focus when no purchase is running, register event handlers once and rebuild the
 * list. OnDisable and OnDestroy unregister them and cancel any pending retry. CreateButtons asks
 * GetAllGoodsToDisplay for the filtered goods and gives every button a sequential id, stored in
 * _productsToDisplay or _promotionsToDisplay so OnCurrButtonClick can find what was clicked.
 * Real-money buys first pass ValidatePurchase, which may park the product in productInfoPending
 * behind a confirm/cancel popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityHelpers;
using UnityEngine.Purchasing;
using Galnovia;

[RequireComponent(typeof (UIGrid))]
public class PMProductsList : MonoBehaviour
{
	/// <summary>
	/// Event names dispatched through Evt; PURCHASE_SUCCESS is sent after a virtual-currency
	/// product or IAP promo trade succeeds.
	/// </summary>
	public struct Event
	{
		public const string PURCHASE_SUCCESS = "PMProductsList.PURCHASE_SUCCESS";
	}

	private const float AVAILABLE_PRODUCTS_TIMEOUT = 10f;
	
	private const float PURCHASE_TIMEOUT = 10f;
	
	/// <summary>
	/// Delay in seconds before retrying a failed available-products request.
	/// </summary>
	private const float GET_AVAILABLE_PRODUCTS_INTERVAL = 2f;

	/// <summary>
	/// IAP promo ids whose buttons use specialPromoButtonPrefab instead of promoButtonPrefab.
	/// </summary>
	private readonly List<string> SPECIAL_PROMO_IDS = new List<string>{ "mobi.galnovia.gunreloaded.goldenakpromo" };

    /// <summary>
    /// Instantiated after all product and promo buttons on every rebuild and tracked in buttons, so
    /// they are destroyed with them; they get no id and no click routing.
    /// </summary>
    public GameObject[] extraItems;

    [SerializeField]
	private GameObject promoButtonPrefab;

	[SerializeField]
	private GameObject specialPromoButtonPrefab;

	/// <summary>
	/// Set by the OnTabChange event; the value 0 also turns on the weapon tier filter in
	/// GetAllGoodsToDisplay.
	/// </summary>
	public PMPurchaseController.TabType currentTabType;
	
	/// <summary>
	/// At most one scheduled retry exists; DelayedGetAvailableProducts and GetAvailableProducts
	/// abort the old one first.
	/// </summary>
	private Sequence delayedAvailableProductsRequest;

	/// <summary>
	/// Every GameObject this list instantiated (products, promos, extras); RemoveButtons destroys
	/// exactly these.
	/// </summary>
	private List<GameObject> buttons;
	
	/// <summary>
	/// Product held while a warning popup waits for an answer; both popup handlers reset it to
	/// null.
	/// </summary>
	private PMProductInfo productInfoPending;
	
	/// <summary>
	/// InitializeView runs from both OnEnable and OnApplicationFocus, so this flag keeps handlers
	/// from being registered twice; DisableView clears it.
	/// </summary>
	private bool eventsRegistered;

	/// <summary>
	/// Set in PurchaseProduct and cleared by the success and failure events; while set, a focus
	/// return does not rebuild the list.
	/// </summary>
	private bool purchaseInProgress;
	
	/// <summary>
	/// One counter in CreateButtons feeds both maps, so a button id appears in at most one of them.
	/// </summary>
	private Dictionary<int, PMProductInfo> _productsToDisplay;

	private Dictionary<int, TimePromotionData> _promotionsToDisplay;

	/// <summary>
	/// Unity calls Awake before the first OnEnable, so the collections exist before InitializeView
	/// touches them.
	/// </summary>
	private void Awake()
	{
		buttons = new List<GameObject>();
		
		_productsToDisplay = new Dictionary<int, PMProductInfo>();
		
		_promotionsToDisplay = new Dictionary<int, TimePromotionData>();

		HideSimpleMonit();
	}

	/// <summary>
	/// Both teardown paths go through DisableView; because it clears eventsRegistered, a later
	/// OnEnable registers again.
	/// </summary>
	private void OnDestroy()
	{
		DisableView();
	}

	private void OnDisable()
	{
		DisableView();
	}
	
	private void OnApplicationFocus(bool focus)
	{
		if (purchaseInProgress)
		{
			return;
		}

		if (focus)
		{
			InitializeView();
		}
	}

	private void OnEnable()
	{
		InitializeView();
	}

	/// <summary>
	/// The argument is ignored (InitializeView passes null); the list is rebuilt from
	/// PMPurchaseController state.
	/// </summary>
	private void OnAvailableProductsReceived(List<PMProductInfo> availableProducts)
	{
		HideSimpleMonit();

		CreateButtonsOnEvent();
	}
	
	/// <summary>
	/// Retries after GET_AVAILABLE_PRODUCTS_INTERVAL seconds, but only while the list is visible;
	/// DisableView aborts a pending retry.
	/// </summary>
	private void OnAvailableProductsFailed(string message)
	{
		HideSimpleMonit();
		
		if (gameObject.activeInHierarchy)
		{
			DelayedGetAvailableProducts(GET_AVAILABLE_PRODUCTS_INTERVAL);
		}
	}
	
	/// <summary>
	/// Rebuilds so the filters in GetAllGoodsToDisplay run again with the updated purchase state
	/// before the success popup appears.
	/// </summary>
	private void OnPurchaseSuccess(PMProductInfo productInfo, IAPTransactionData transactionData)
	{
		purchaseInProgress = false;
		
		CreateButtonsOnEvent();

		DisplayProductPurchased(productInfo);
	}
	
	private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData)
	{
		purchaseInProgress = false;
		
		DisplayConfirmPanel("Purchase failed", message);
	}
	
	private void OnTabChange(PMPurchaseController.TabType tabType)
	{
		currentTabType = tabType;

		CreateButtonsOnEvent();
	}
	
	/// <summary>
	/// Ids are looked up in the product map first, then the promo map; unknown ids do nothing.
	/// analyticsIdentifier stays empty unless the goods hold only virtual currencies.
	/// </summary>
	private void OnCurrButtonClick(int buttonID)
	{
		string analyticsIdentifier = string.Empty;

		PMProductInfo productInfo;

		if (_productsToDisplay.ContainsKey(buttonID))
		{
			productInfo = _productsToDisplay[buttonID];

			if (productInfo.TradableGoods.Goods.ContainsOnlyVirtualCurrencies())
				analyticsIdentifier = "VIRTUAL_CURRENCY_BOUGHT";

			// Virtual-currency products skip ValidatePurchase and are traded directly.
			if (productInfo.IsVirtualCurrencyProduct)
			{
				TradeSupport.BuyGoodsForVirtualCurrencyWithWarnings(productInfo.TradableGoods, analyticsIdentifier, () =>
				                                                    {
                    Evt.Dispatch(PMProductsList.Event.PURCHASE_SUCCESS);
				});

				return;
			}
			else
			{
				// A false result means a warning popup is open; the purchase resumes from
				// OnPendingPurchaseConfirmed.
				if (ValidatePurchase(productInfo))
				{
					PurchaseProduct(productInfo);
				}
			}
		}
		else if(_promotionsToDisplay.ContainsKey(buttonID))
		{
			// An IAP promo is resolved to its PMProductInfo by promoIAP_ID and then takes the same
			// path as a plain product.
			if (_promotionsToDisplay[buttonID].IsIAPPromo())
			{
				productInfo = PMPurchaseController.Instance.GetProductInfoForID(_promotionsToDisplay[buttonID].promoIAP_ID);

				if (productInfo == null)
				{
					DDebug.LogError("Cant buy promo IAP goods : " + _promotionsToDisplay[buttonID].promoIAP_ID + " because there is no PMProduct of such id");
					return;
				}

				if (productInfo.TradableGoods.Goods.ContainsOnlyVirtualCurrencies())
					analyticsIdentifier = "VIRTUAL_CURRENCY_BOUGHT";

				if (productInfo.IsVirtualCurrencyProduct)
				{
					TradeSupport.BuyGoodsForVirtualCurrencyWithWarnings(productInfo.TradableGoods, analyticsIdentifier, () =>
					{
						Evt.Dispatch(PMProductsList.Event.PURCHASE_SUCCESS);
					});
				}
				else
				{
					if (ValidatePurchase(productInfo))
					{
						PurchaseProduct(productInfo);
					}
				}
			}
			else 
			{
                // A non-IAP promo is paid in virtual currency; on success the promo is cleared.
                // The lambda reads _promotionsToDisplay[buttonID] when it runs, not when the click
                // happened.
                TradeSupport.BuyGoodsForVirtualCurrencyWithWarnings(_promotionsToDisplay[buttonID].promoTradableGoods, analyticsIdentifier, () =>
																	{
					PeriodicalPromotions.ClearPromo(_promotionsToDisplay[buttonID]);
                });
			}
		}
	}

	/// <summary>
	/// Buys the parked product, or shows a failure if none is parked. Then it drops the product and
	/// detaches both popup callbacks, so a later use of the shared popup does not call these
	/// handlers.
	/// </summary>
	private void OnPendingPurchaseConfirmed(GameObject go)
	{
		if (productInfoPending != null)
		{
			PurchaseProduct(productInfoPending);
		}
		else
		{
			DisplayConfirmPanel("Purchase failed", "Something went wrong, your purchase has been canceled");
		}
		
		productInfoPending = null;

		PopupLoader.Instance.GetPopup<ConfirmRejectMonit>((confirmRejectMonit) =>
		{
			confirmRejectMonit.onConfirmClick = null;
			confirmRejectMonit.onCancelClick = null;
		});
	}

	/// <summary>
	/// Drops the parked product and detaches the popup callbacks without buying.
	/// </summary>
	private void OnPendingPurchaseCanceled(GameObject go)
	{
		productInfoPending = null;

		PopupLoader.Instance.GetPopup<ConfirmRejectMonit>((confirmRejectMonit) =>
		                                                  {
			confirmRejectMonit.onConfirmClick = null;
			confirmRejectMonit.onCancelClick = null;
		});
	}

	/// <summary>
	/// Re-requests availability; the resulting received event rebuilds the list.
	/// </summary>
	private void OnProductRestored(PMProductInfo product, IAPTransactionData transactionData)
	{
		GetAvailableProducts();
	}
	
	/// <summary>
	/// Removes only the one button whose id maps to the cleared promo, instead of rebuilding; the
	/// map entry stays until the next CreateButtons.
	/// </summary>
	private void OnPromotionCleared(TimePromotionData promo)
	{
		if(_promotionsToDisplay.ContainsValue(promo))
		{
			foreach(KeyValuePair<int, TimePromotionData> pair in _promotionsToDisplay)
			{
				if(pair.Value == promo)
				{
					RemoveButton(GetButtonWithID(pair.Key));
					break;
				}
			}
		}
	}

	private void OnPromotionAdded(TimePromotionData arg1)
	{
		CreateButtonsOnEvent();
	}

	/// <summary>
	/// A promo button whose timer ran out gets its promo cleared through PeriodicalPromotions.
	/// </summary>
	private void OnPromotionButtonTimeOut(int buttonID)
	{
		if(_promotionsToDisplay.ContainsKey(buttonID))
		{
			PeriodicalPromotions.ClearPromo(_promotionsToDisplay[buttonID]);
		}
	}

	/// <summary>
	/// Once availability is known, the list is rebuilt at once. Otherwise it is built from all
	/// defined products and a request is sent; the received or failed event then drives a rebuild
	/// or a retry.
	/// </summary>
	private void InitializeView()
	{
		if (!eventsRegistered)
		{
			EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
			EvtBase<EvtDelegate<string>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_FAILED", OnAvailableProductsFailed);
			EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
			EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Register("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
			EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Register("PMPurchaseController.PRODUCT_RESTORED", OnProductRestored);

			EvtBase<EvtDelegate<PMPurchaseController.TabType>>.Register("OnTabChange", OnTabChange);

			EvtBase<EvtDelegate<TimePromotionData>>.Register("PeriodicalPromotions.IAP_PROMO_CLEARED", OnPromotionCleared);
			EvtBase<EvtDelegate<TimePromotionData>>.Register("PeriodicalPromotions.NEW_PROMO_ADDED", OnPromotionAdded);

			EvtBase<EvtDelegate<int>>.Register("PurchaseButtonBase.TIME_OUT", OnPromotionButtonTimeOut);

			eventsRegistered = true;
		}

		if (PMPurchaseController.AvailableProductsReceived)
		{
			OnAvailableProductsReceived(null);
		}
		else
		{
			CreateButtons();
			
			GetAvailableProducts();
		}
	}

	/// <summary>
	/// A null button, as GetButtonWithID returns on no match, is ignored. The object is deactivated
	/// first so it stops showing before the destroy takes effect.
	/// </summary>
	private void RemoveButton(PurchaseButtonBase btn)
	{
		if (btn == null)
		{
			return;
		}

		buttons.Remove(btn.gameObject);

		btn.gameObject.SetActive(false);
		NGUITools.Destroy(btn.gameObject);

		UIGridVariableSize grid = GetComponent<UIGridVariableSize>();

		// Repositions now and also flags a reposition for the grid's next update.
		grid.Reposition();
		grid.repositionNow = true;
	}

	/// <summary>
	/// Undoes every registration made in InitializeView, using the same names and handlers.
	/// </summary>
	private void DisableView()
	{
		EvtBase<EvtDelegate<List<PMProductInfo>>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED", OnAvailableProductsReceived);
		EvtBase<EvtDelegate<string>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_FAILED", OnAvailableProductsFailed);
		EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_SUCCESS", OnPurchaseSuccess);
		EvtBase<EvtDelegate<string, string, IAPTransactionData>>.Unregister("PMPurchaseController.PURCHASE_FAILED", OnPurchaseFailed);
		EvtBase<EvtDelegate<PMProductInfo, IAPTransactionData>>.Unregister("PMPurchaseController.PRODUCT_RESTORED", OnProductRestored);
		
		EvtBase<EvtDelegate<PMPurchaseController.TabType>>.Unregister("OnTabChange", OnTabChange);

		EvtBase<EvtDelegate<TimePromotionData>>.Unregister("PeriodicalPromotions.IAP_PROMO_CLEARED", OnPromotionCleared);

		EvtBase<EvtDelegate<TimePromotionData>>.Unregister("PeriodicalPromotions.NEW_PROMO_ADDED", OnPromotionAdded);

		EvtBase<EvtDelegate<int>>.Unregister("PurchaseButtonBase.TIME_OUT", OnPromotionButtonTimeOut);
		
		eventsRegistered = false;

		// Cancels the pending retry so no request fires while the list is hidden.
		KillDelayedGetAvailableProducts();

		HideSimpleMonit();
	}
	
	/// <summary>
	/// An immediate request replaces any scheduled retry.
	/// </summary>
	private void GetAvailableProducts()
	{
		DDebug.Log("Get Available Products for the list", LogTags.inAppPurchases);
		
		KillDelayedGetAvailableProducts();
		
		PMPurchaseController.Instance.RequestAvailableProducts();
	}
	
	private void DelayedGetAvailableProducts(float delay)
	{
		KillDelayedGetAvailableProducts();
		
		delayedAvailableProductsRequest = Delayed.Call(delay, GetAvailableProducts);
	}

	private void KillDelayedGetAvailableProducts()
	{
		if (delayedAvailableProductsRequest != null)
		{
			delayedAvailableProductsRequest.Abort();
			delayedAvailableProductsRequest = null;
		}
	}

    /// <summary>
    /// Picks the pack's strongest weapon by MaxWeaponPower; on a tie the first one is kept, since
    /// the comparison is strict. A pack with no weapon returns true. Any warning parks the product
    /// and returns false.
    /// </summary>
    private bool ValidatePurchase(PMProductInfo productInfo)
	{
		WeaponItem strongestWeaponInPack = null;

		foreach(GearItem item in productInfo.TradableGoods.Goods.Gears)
		{
            WeaponItem itemAsWeapon = item as WeaponItem;

			if (itemAsWeapon != null)
			{
				if (strongestWeaponInPack == null || strongestWeaponInPack.MaxWeaponPower < itemAsWeapon.MaxWeaponPower)
				{
					strongestWeaponInPack = itemAsWeapon;
				}
			}
		}

        if (strongestWeaponInPack != null)
        {
            List<GearItem> boughtWeapons = EquipmentManager.Instance.GetBoughtWeapons();

            // foreach casts each GearItem to WeaponItem, so the list must hold only weapons.
            foreach (WeaponItem boughtWeapon in boughtWeapons)
            {
                // Weapons count as the same when their itemKey matches.
                if (boughtWeapon.itemKey == strongestWeaponInPack.itemKey)
                {
					productInfoPending = productInfo;

					DisplayConfirmCancelPanel("Warning!", "This pack contains a weapon that you already owe. Are you sure you want to buy this pack?", OnPendingPurchaseConfirmed, OnPendingPurchaseCanceled);

					return false;
                }
            }
            
            // A sniper rifle is compared only with owned sniper rifles; any other category is
            // compared with every owned weapon.
            bool checkForCategory = strongestWeaponInPack.category == GearItem.GearItemCategory.SNIPER_RIFLE;

			foreach(WeaponItem boughtWeapon in boughtWeapons)
			{
				// The owned weapon's current power beats the pack weapon's base power. Example:
				// owned power 50 with max 80, pack base 40 with max 100 gives the "can be
				// upgraded" warning; with a pack max of 70 it gives the "stronger weapon" warning.
				if (boughtWeapon.WeaponPower > strongestWeaponInPack.weaponBasePower)
				{
					if (!checkForCategory || strongestWeaponInPack.category == boughtWeapon.category)
					{
						if (boughtWeapon.MaxWeaponPower < strongestWeaponInPack.MaxWeaponPower)
						{
							productInfoPending = productInfo;
							
							DisplayConfirmCancelPanel("Warning!", "You picked the weapon that is currently weaker than the best weapon you owe. It can be upgraded to aquire more total power, though. Do you want to proceed?", OnPendingPurchaseConfirmed, OnPendingPurchaseCanceled);
							
							return false;
						}
						else
						{
							productInfoPending = productInfo;
							
							DisplayConfirmCancelPanel("Warning!", "You owe stronger weapon than the one included in this pack! Are you sure you want to continue?", OnPendingPurchaseConfirmed, OnPendingPurchaseCanceled);
							
							return false;
						}
					}
				}
			}
        }

		// True means the caller may purchase without asking.
		return true;
    }

	private void RemoveButtons()
	{
		if (buttons != null && buttons.Count > 0)
		{
			foreach (GameObject button in buttons)
			{
				button.SetActive(false);
				NGUITools.Destroy(button);
			}	
			
			buttons.Clear();
		}
	}
	
	private void SetButtonsEnabled(bool value)
	{
		if (buttons != null)
		{
			foreach (GameObject button in buttons)
			{
                PurchaseButtonBase buttonHandler = button.GetComponent<PurchaseButtonBase>();
				if (buttonHandler != null)
				{
					buttonHandler.Enabled = value;
				}
			}	
		}
	}
	
	/// <summary>
	/// Events that arrive while the list is hidden are ignored; OnEnable rebuilds it anyway.
	/// </summary>
	private void CreateButtonsOnEvent()
	{
		if (gameObject.activeInHierarchy)
		{
			CreateButtons();
		}
	}

	/// <summary>
	/// Outputs products in display order, with the cash set (first All-tab product, or null) always
	/// at index 0. It also outputs the promos to show.
	/// </summary>
	void GetAllGoodsToDisplay(PMPurchaseController.TabType forTab, out List<PMProductInfo> pickedProducts, out List<TimePromotionData> pickedPromos)
	{
		List<TimePromotionData> currPromos = PeriodicalPromotions.GetCurrPromos();

		for (int i = currPromos.Count - 1; i > -1; i--)
		{
			TimePromotionData promo = currPromos[i];

			// Non-IAP promos are shown only when forTab is the enum's zero value.
			if (!promo.IsIAPPromo() && forTab != 0)
			{
				currPromos.Remove(promo);
			}
		}

		PMPurchaseController purchController = PMPurchaseController.Instance;

		// A copy, so removals here leave the controller's product list untouched.
		List<PMProductInfo> iAPProducts = new List<PMProductInfo>(purchController.GetAllDefinedProducts());

		for (int i = iAPProducts.Count - 1; i > -1; i--)
		{
            PMProductInfo product = iAPProducts[i];

            // All-tab products survive this check on every tab, even when not visible in the
            // store. Example: on the Coins tab, a visible product of another tab is removed.
            if ((!product.visibleInStore || product.tabType != forTab) && product.tabType != PMPurchaseController.TabType.All)
            {
                iAPProducts.Remove(product);
            }
            else if (!product.consumable && PersistentData.GetBool(product.productID, false, PersistentData.StartTrackMode.notEncrypted))
			{
				iAPProducts.Remove(product);
			}
			else if (PMPurchaseController.AvailableProductsReceived && !product.available)
			{
				iAPProducts.Remove(product);
			}

			//remove all non live IAP products or iap that is bound with actual promo
			for (int promoInd = currPromos.Count - 1; promoInd > -1; promoInd--)
			{
				TimePromotionData promo = currPromos[promoInd];
				
				//iap is bound with promo
				if (promo.promoIAP_ID == product.productID)
				{
					//promo is live
					if(iAPProducts.Contains(product))
					{
						promo.promoTradableGoods.Price = product.TradableGoods.Price;

						iAPProducts.Remove(product);
					}
					else		//promo not live
					{
						currPromos.Remove(promo);
					}
				}
			}
			
			// Reads currentTabType, not forTab. On tab 0 a pack is kept only if its strongest
			// weapon by base power has a tier equal to the 1-based index of the first uncompleted
			// mission set. Example: sets 0 and 1 done, set 2 open, so tier 3 is required; if all
			// sets are done, tier 1 is required.
			if (currentTabType == 0)
			{
				WeaponItem strongestWeaponItem = null;
				
				foreach(GearItem item in product.TradableGoods.Goods.Gears)
				{
					WeaponItem itemAsWeapon = item as WeaponItem;
					
					if (itemAsWeapon != null)
					{
						if (strongestWeaponItem == null || strongestWeaponItem.weaponBasePower < itemAsWeapon.weaponBasePower)
						{
							strongestWeaponItem = itemAsWeapon;
						}
					}
				}
				
				if (strongestWeaponItem != null)
				{
					//get MissionSets of weapon and compare to tutorial or adventure mission sets
					List<ChallengeMissionSet> worldMissionSets = UnityHelpers.MonoSingleton<PersistentAssets>.instance.allWorldsMissions.missionSets;
					
					// Indexing [0] needs at least one mission set.
					ChallengeMissionSet firstUncompletedMissionSet = worldMissionSets[0];
					
					for (int missionInd = 0; missionInd < worldMissionSets.Count; missionInd++)
					{
						if (!worldMissionSets[missionInd].Completed)
						{
							firstUncompletedMissionSet = worldMissionSets[missionInd];
							break;
						}
					}
					
					if (strongestWeaponItem.tier != (worldMissionSets.IndexOf(firstUncompletedMissionSet) + 1) && iAPProducts.Contains(product))
					{
						iAPProducts.Remove(product);
					}
				}
			}
		}

		//move cash sets to first place in all products to display
		PMProductInfo cashSet = iAPProducts.FirstOrDefault(x => x.tabType == PMPurchaseController.TabType.All);
		iAPProducts.Remove(cashSet);

		pickedProducts = new List<PMProductInfo>();
		pickedProducts.Add(cashSet);
		pickedProducts.AddRange(iAPProducts);

		pickedPromos = currPromos;
	}
	
	/// <summary>
	/// Children are unparented before destruction, so the grid and panel stop counting them during
	/// this rebuild.
	/// </summary>
	private void CreateButtons()
	{
		UIGridVariableSize grid = GetComponent<UIGridVariableSize>();
		// No sorting keeps creation order: cash set, promos, products, extras.
		grid.sorting = UIGrid.Sorting.None;
		
		foreach (Transform t in transform)
		{
			t.parent = null;
		}
		RemoveButtons();

		List<PMProductInfo> productsToShow;
		List<TimePromotionData> promosToShow;

		GetAllGoodsToDisplay(currentTabType, out productsToShow, out promosToShow);

		_productsToDisplay.Clear();

		int id = 0;

		PMProductInfo productInfo;

		// Index 0 is the cash-set slot. It becomes button id 0 only when the piggy bank is
		// visible; otherwise every All-tab product is removed, and products are shown from index
		// 0.
		if (productsToShow[id] != null && UserPreferences.PiggyBankVisible)
		{
			productInfo = productsToShow[id];

			_productsToDisplay.Add(id, productInfo);

            CreateButton(id, productInfo.buttonPrefab, productInfo.TradableGoods);

			id++;
		}
		//remove piggy 
		else if (!UserPreferences.PiggyBankVisible)
		{
			productsToShow.RemoveAll(delegate(PMProductInfo x) { return x.tabType == PMPurchaseController.TabType.All; });
		}
		//move all the purchases
		int startIndex = id; 

		int btnCount = promosToShow.Count;

		_promotionsToDisplay.Clear();

		for (int i = 0; i < btnCount; i++)
		{
			TimePromotionData promo = promosToShow[i];
			
			_promotionsToDisplay.Add(id, promo);
			
			GameObject currPromoPrefab = promoButtonPrefab;
			if (promo.IsIAPPromo() && SPECIAL_PROMO_IDS.Contains(promo.promoIAP_ID))
			{
				currPromoPrefab = specialPromoButtonPrefab;
			}

			PurchaseButtonBase button = CreateButton(id, currPromoPrefab, promo.promoTradableGoods, promo.baseTradableGoods);

			// The promo button counts down durationSecs from startTime.
			button.SetTimeout(promo.startTime, promo.durationSecs);
		
			// Buttons on the Coins tab get the tint (255, 64, 0).
			if (currentTabType == PMPurchaseController.TabType.Coins)
			{
				button.SetBackgroundTint(255, 64, 0);
			}
			
			id++;
		}

		btnCount = productsToShow.Count;
		for (int i = startIndex; i < btnCount; i++)
		{
			productInfo = productsToShow[i];		

			_productsToDisplay.Add(id, productInfo);

			PurchaseButtonBase button = CreateButton(id, productInfo.buttonPrefab, productInfo.TradableGoods);

			if (currentTabType == PMPurchaseController.TabType.Coins)
			{
				button.SetBackgroundTint(255, 64, 0);
			}

			id++;
		}
        
        for(int i =0; i<extraItems.Length; i++){

	        GameObject g = NGUITools.AddChild(this.gameObject, extraItems[i]);
	        
	        buttons.Add(g);
        }

		// Marks the panel dirty and resets the scroll view so the rebuilt list starts at its
		// beginning.
		transform.parent.GetComponent<UIPanel>().SetDirty();

		transform.parent.GetComponent<UIScrollView>().ResetPosition();

		
		grid.Reposition();
		grid.repositionNow = true;
	}
	
	/// <summary>
	/// Logs and returns null if the prefab cannot be instantiated or lacks PurchaseButtonBase.
	/// Promo buttons also get the base goods next to the promo goods.
	/// </summary>
	private PurchaseButtonBase CreateButton(int id, GameObject prefab, TradableGoods promoGoods, TradableGoods baseGoods = null)
	{
		GameObject button = NGUITools.AddChild(gameObject, prefab);
		if (button == null)
		{
			DDebug.LogError("Can't instationate products list button.");
			return null;
		}
		
		button.name = "Product";

		PurchaseButtonBase buttonHandler = button.GetComponent<PurchaseButtonBase>();
		if (buttonHandler == null)
		{
			DDebug.LogError("Invalid products list button prefab - missing PurchaseButton component.");
			return null;
		}

		if (baseGoods == null)
        {
			buttonHandler.SetTradableGoods(id, promoGoods);
		}
        else
        {
            buttonHandler.SetTradableGoods(id, promoGoods, baseGoods);
        }
		
		buttonHandler.AddClickHandler(OnCurrButtonClick);

		buttons.Add(button);

		return buttonHandler;
	}
	
	/// <summary>
	/// The flag is set before the request so a focus change mid-purchase does not rebuild the list.
	/// </summary>
	private void PurchaseProduct(PMProductInfo productInfo)
	{
		ShowOperationInProgressNotification();

		purchaseInProgress = true;
		PMPurchaseController.Instance.PurchaseProduct(productInfo, AppData.GetGameViewName(), string.Empty);
	}
	
	/// <summary>
	/// Checks the loader exists, because this runs from Awake and OnDestroy too.
	/// </summary>
	private void HideSimpleMonit()
	{
		if (PopupLoader.Instance)
		{
			PopupLoader.Instance.HidePopup<SimpleMonit>();
		}
	}

	private void ShowLoadingNotification()
	{
		PopupLoader.Instance.GetPopup<SimpleMonit>((simpleMonit) => 
		                                           {
			simpleMonit.Show(Localization.Get("operationInProgressHeader"), Localization.Get("PopupLoadingData"));
		});
	}
	
	private void ShowOperationInProgressNotification()
	{
	}
	
	private void HideConfirmPanel()
	{
		PopupLoader.Instance.HidePopup<ConfirmMonit>();
	}
	
	/// <summary>
	/// The popup arrives through a callback; the loading popup is hidden only once the confirm
	/// popup is shown.
	/// </summary>
	private void DisplayConfirmPanel(string title, string message)
	{
		PopupLoader.Instance.GetPopup<ConfirmMonit>((confirmMonit) => 
		                                            {
			confirmMonit.Show(title, message);
			HideSimpleMonit();
		});
	}
	
	private void DisplayProductPurchased(PMProductInfo productInfo)
	{
		PopupLoader.Instance.GetPopup<ConfirmMonit>((confirmMonit) => 
		                                            {
			confirmMonit.Show(Localization.Get("PopupPurchaseSucceedHeader"), productInfo.name + " " + Localization.Get("PopupPurchaseSucceedDescription"));
		});

		HideSimpleMonit();
	}

	/// <summary>
	/// Callbacks are attached to the shared ConfirmRejectMonit; the pending handlers set them back
	/// to null.
	/// </summary>
	private void DisplayConfirmCancelPanel(string title, string message, Action<GameObject> onConfirm = null, Action<GameObject> onCancel = null)
	{
		PopupLoader.Instance.GetPopup<ConfirmRejectMonit>((confirmRejectMonit) => 
		                                                  {
			confirmRejectMonit.onConfirmClick = onConfirm;
			confirmRejectMonit.onCancelClick = onCancel;
			confirmRejectMonit.Show(title, message);
			HideSimpleMonit();
		});
	}

	/// <summary>
	/// Linear search by ButtonID; objects without PurchaseButtonBase, such as extras, are skipped.
	/// Returns null when nothing matches.
	/// </summary>
	private PurchaseButtonBase GetButtonWithID(int id)
	{
		if(buttons == null || buttons.Count == 0)
		{
			return null;
		}

		foreach(GameObject button in buttons)
		{
			PurchaseButtonBase pbb = button.GetComponent<PurchaseButtonBase>();

			if (pbb != null && pbb.ButtonID == id)
			{
				return pbb;
			}
		}

		return null;
	}
}
