/*
 * Drives a shop button that shows either the current timed promotion or a free-currency offer
 * earned by watching a rewarded advert, switching onClick between the two actions. While enabled,
 * it listens for promotions being added or cleared and for the outcome of the in-app product
 * request. It shows the first cached promotion only once product info is available or the request
 * has ended. A promotion view fills the name, a discount badge and an icon, and starts a
 * PromoTimer countdown whose end clears the promotion and returns to the free-currency view. The
 * last enabled-and-awake instance is published through the static Instance field.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class PromotionController : MonoBehaviour 
{
	/// <summary>
	/// Used only as the amount in the reward popup text; the advert success callback adds one unit
	/// to HardCurrency on its own.
	/// </summary>
	public const float EAGLES_FOR_ADVERT = 1f;
	static public PromotionController Instance;

	/// <summary>
	/// Current click action: SetPromo assigns ShowPromoGoods and SetFreeEagles assigns
	/// ShowAdvertToGetEagles; OnClick invokes whichever is set.
	/// </summary>
	[SerializeField] private System.Action 	onClick			= null;
	[SerializeField] private GameObject 	_FreeCurrencyGroup	= null;
	[SerializeField] private GameObject 	_PromoGroup			= null;
	[SerializeField] private UILabelExt		promotionName 		= null;	
	[SerializeField] private UILabelExt 	promotionTimeLeft 	= null;	
	[SerializeField] private PromoTimer	 	promoTimer 			= null;
	[SerializeField] private GameObject	 	_BadgeGroup 		= null;
	[SerializeField] private UILabelExt		_BadgeLabel 		= null;
	[SerializeField] private GameObject	 	_PromoMainIcon 		= null;

	/// <summary>
	/// The promotion currently shown; OnPromoCleared compares IDs against it, and a missing product
	/// keeps the old view only while this is set.
	/// </summary>
	private TimePromotionData _currPromoData;
	private UISprite 		_promoIconSprite;
	private UITexture		_promoIconTexture;
	private Vector3			_mainIconDefaultPos;

	/// <summary>
	/// _PromoMainIcon must carry a UISprite, whose position is read here; the UITexture is used
	/// later when the atlas refresh fails.
	/// </summary>
	void Awake()
	{
		Instance = this;
		_promoIconSprite	= _PromoMainIcon.GetComponent<UISprite>();
		_promoIconTexture 	= _PromoMainIcon.GetComponent<UITexture>();
		_mainIconDefaultPos	= _promoIconSprite.transform.localPosition;
	}

	/// <summary>
	/// When products are known, the free view is shown only if there is no cached promo. Otherwise
	/// the free view is shown right away, and the three IAP listeners replace it once a result
	/// arrives.
	/// </summary>
	public void OnEnable()
	{
		EvtBase<EvtDelegate<TimePromotionData>>.Register("PeriodicalPromotions.IAP_PROMO_CLEARED",	OnPromoCleared);
		EvtBase<EvtDelegate<TimePromotionData>>.Register("PeriodicalPromotions.NEW_PROMO_ADDED", OnPromoAdded);

		if (PMPurchaseController.AvailableProductsReceived)
		{
			List<TimePromotionData> currPromos = PeriodicalPromotions.GetCurrPromos();
			if (!DisplayCachedPromosIfAny())
			{
				SetFreeEagles();
			}
		}
		else
		{
			EvtBase<EvtDelegate<List<PMProductInfo>>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED",	OnAvailableProductsReceived);
			EvtBase<EvtDelegate<string>>.Register("PMPurchaseController.AVAILABLE_PRODUCTS_FAILED", OnAvailableProductsFailed);
			EvtBase<EvtDelegate<string>>.Register("PMPurchaseController.INITIALIZE_FAILED", OnIAPsInitializationFailed);

			if (PMPurchaseController.Instance)
			{
				PMPurchaseController.Instance.RequestAvailableProducts();
			}

			SetFreeEagles();
		}

	}

	public void OnDisable()
	{
		promoTimer.KillTimer();

		EvtBase<EvtDelegate<TimePromotionData>>.Unregister("PeriodicalPromotions.IAP_PROMO_CLEARED",	OnPromoCleared);
		EvtBase<EvtDelegate<TimePromotionData>>.Unregister("PeriodicalPromotions.NEW_PROMO_ADDED", OnPromoAdded);

		EvtBase<EvtDelegate<List<PMProductInfo>>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED",	OnAvailableProductsReceived);
	}

	private void OnPromoAdded(TimePromotionData promo)
	{
		if (promo == null)
		{
			return;
		}

		SetPromo(promo);
	}

	/// <summary>
	/// The check "this == null" uses Unity's overloaded equality, which is true after the component
	/// is destroyed, so late events are ignored. Only a clear of the promo being shown changes the
	/// display; the next current promo is then shown, or the free view is shown if none remain.
	/// </summary>
	private void OnPromoCleared(TimePromotionData promo)
	{
		if(this 			== null || 
		   _currPromoData 	== null)
		{
			return;
		}

		if (_currPromoData.ID == promo.ID)
		{	
			promoTimer.KillTimer();

			List<TimePromotionData> currPromos =  PeriodicalPromotions.GetCurrPromos();
			if(currPromos.Count > 0)
			{
				//Check if there are other periodcal promos that could be displayed
				SetPromo(currPromos[0]);
			}
			else
			{
				_currPromoData = null;
				//No other promos found, set free currency
				SetFreeEagles();
			}
		}
	}	

	public void OnDestroy()
	{
		Instance = null;
	}

	private void OnClick()
	{
		if(onClick != null)
		{
			onClick();
		}
	}

	/// <summary>
	/// Returns early without changing the groups or the timer when an IAP promo's product is
	/// unknown. The badge is the base price divided by the promo or product price, times 100,
	/// truncated; for example, a base of 10 and a price of 5 gives 2 × 100, shown as "200%".
	/// </summary>
	private void SetPromo(TimePromotionData data)
	{
		//Calcualte badge and set icon
		if(data.IsIAPPromo())
		{
			PMProductInfo iapInfo = PMPurchaseController.Instance.GetProductInfoForID(data.promoIAP_ID);
			if(iapInfo != null)
			{
				//Set badge
				if (data.IsDiscount() && 
					data.baseTradableGoods.Price.IsValueSet() &&
					iapInfo.TradableGoods.Price.IsValueSet())
				{
					SetBadge(true, ((int)((data.baseTradableGoods.Price.Value / iapInfo.TradableGoods.Price.Value) * 100)).ToString() + "%");
				}
				else
				{
					SetBadge(false, string.Empty);
				}			
				//Set icon
				if(!DisplayPromoMainIcon(string.Empty, data.promoTradableGoods.Goods))
				{
					DisplayPromoMainIcon(iapInfo.TradableGoods.Goods.CustomIconPath);
				}
			}
			else
			{
				DDebug.LogError("Request to promote product that doesnt exist");
				if (_currPromoData == null) 
				{
					SetFreeEagles();
				}
				return;
			}
		}
		else
		{
			//Set badge.
			if (data.IsDiscount() && 
				data.baseTradableGoods.Price.IsValueSet() && 
				data.promoTradableGoods.Price.IsValueSet())
			{
				SetBadge(true, ((int)((data.baseTradableGoods.Price.Value / data.promoTradableGoods.Price.Value *100))).ToString() + "%");
			}
			else
			{
				SetBadge(false, string.Empty);
			}
			//Set icon
			DisplayPromoMainIcon(string.Empty, data.promoTradableGoods.Goods);
		}
		
		_PromoGroup.SetActive(true);
		_FreeCurrencyGroup.SetActive(false);

		promotionName.text 		= data.promoTradableGoods.GoodsName.ToUpper();		
		onClick 				= ShowPromoGoods;
		_currPromoData			= data;

		// The finish lambda reads _currPromoData when the timer ends, not when it is set, so it
		// clears whichever promo is current at that moment.
		promoTimer.KillTimer();
		promoTimer.SetTimer(data.startTime,
						 	data.durationSecs,
						 	promotionTimeLeft,
							PromoTimer.DisplayMode.digital,				
							() => {	PeriodicalPromotions.ClearPromo(_currPromoData);
									SetFreeEagles();},
							string.Empty);
	}

	/// <summary>
	/// An explicit iconPath wins. Otherwise the first skin of the pack gives the icon, and the
	/// first WeaponItem gear gives the preview. With no skins, the first WeaponItem's first
	/// available skin supplies both. Returns false and hides the icon when no path results.
	/// </summary>
	private bool DisplayPromoMainIcon(string iconPath = "", VirtualGoodsPack goods = null)
	{
		WeaponSkin	itemSkin = null;
		WeaponItem 	gearItem = null;
		
		if(string.IsNullOrEmpty(iconPath) && goods == null)
		{
			_PromoMainIcon.SetActive(false);
			return false;
		}

		_PromoMainIcon.SetActive(true);
		
		if(string.IsNullOrEmpty(iconPath))
		{
			if(goods.Skins.Length > 0)
			{
				iconPath = goods.Skins[0].iconTextureName;
				itemSkin = goods.Skins[0];
				if(goods.Gears.Length > 0)
				{
					for(int i=0; i<goods.Gears.Length; i++)
					{
						if(goods.Gears[i] is WeaponItem)
						{
							gearItem = (WeaponItem)goods.Gears[i];
							break;
						}
					}
				}
			}
			else if(goods.Gears.Length > 0)
			{
				for(int i=0; i < goods.Gears.Length; i++)
				{
					if(goods.Gears[i] is WeaponItem)
					{
						iconPath = ((WeaponItem)goods.Gears[i]).availableSkins[0].iconTextureName;
						gearItem = (WeaponItem)goods.Gears[i];
						itemSkin = gearItem.availableSkins[0];
						break;
					}
				}
			}
		}

		if(string.IsNullOrEmpty(iconPath))
		{
			_PromoMainIcon.SetActive(false);
			return false;
		}

		int 	iconMaxWidth = 240;
		int 	iconMaxHeight = 125;
			
		_promoIconSprite.spriteName	= iconPath;	
		var autoAtlas = _PromoMainIcon.GetComponent<AutoAtlas>();
		if(autoAtlas.Refresh())
		{
			_promoIconSprite.enabled	= true;

			// Free aspect plus MakePixelPerfect gives the native size, then the width is fixed at
			// 240 with locked aspect. If the height then exceeds 125, it is clamped instead; for
			// example, native 300x200 becomes 240x160, then 125 high and about 187 wide.
			_promoIconSprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
			_promoIconSprite.MakePixelPerfect();
			_promoIconSprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;

			_promoIconSprite.width = iconMaxWidth;
			if(_promoIconSprite.height > iconMaxHeight)
			{
				_promoIconSprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
				_promoIconSprite.height = iconMaxHeight;
			} 
			


			_promoIconTexture.enabled = false;

			// The preview is cleared when no WeaponItem was found, so a preview from an earlier
			// promo does not stay visible.
			GearPreview promoPreview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(_PromoMainIcon.gameObject);
			if(gearItem != null)
			{
				promoPreview.transform.localPosition = new Vector3(23.3f, -3.4f, 0); //center
				promoPreview.Display2DIcon(gearItem, itemSkin, GearIconMode.SmallResolution | GearIconMode.Glow, 1.3f, 13);
			}
			else
			{
				promoPreview.ClearPreview();
			}
		}
		else
		{	
			// When the atlas refresh fails, the texture takes over at the sprite's depth and full
			// opacity.
			_promoIconSprite.enabled = false;
			
			_promoIconTexture.enabled	= true;
			_promoIconTexture.depth = _promoIconSprite.depth;
			_promoIconTexture.alpha = 1;


			Debug.Log("SPECJALPOROMO " + gearItem);
			GearPreview promoPreview = UnityHelpers.MonoSingleton<GearPreviewMeister>.instance.GetOrInstantiateGearPreview(_PromoMainIcon.gameObject);
			if(gearItem != null)
			{	
				promoPreview.transform.localPosition = new Vector3(23.3f, -3.4f, 0); //center
				promoPreview.Display2DIcon(gearItem, itemSkin, GearIconMode.SmallResolution | GearIconMode.Glow, 1.3f, 7);
			}
			else
			{
				promoPreview.ClearPreview();
			}
		}
		
		return true;
	}

	/// <summary>
	/// Starts at a quarter of the original scale and grows 4% per fixed step; since 1.04 to the
	/// power 36 first exceeds 4, it takes 36 steps, then snaps to the exact original.
	/// </summary>
	IEnumerator AnimateGameObject(GameObject obj)
	{
		Vector3 localScale = obj.transform.localScale;
		obj.transform.localScale /= 4;
		while (obj.transform.localScale.magnitude < localScale.magnitude) 
		{
			obj.transform.localScale *= 1.04f;
			yield return new WaitForFixedUpdate();
		}
		obj.transform.localScale = localScale;
		
	}

	/// <summary>
	/// With a badge visible, an icon wider than half of maxWidth is pushed right by the spare
	/// width; a narrower icon shifts by 60, or by the spare width if that is less. Without a badge,
	/// the icon is centered. For example, with max 240 and width 100, the shift is 60 with a badge
	/// or 70 without one. The result moves the texture transform, while the sprite is only reset.
	/// </summary>
	private void PositionMainIcon(int maxWidth, float currWidth)
	{
		_promoIconSprite.transform.localPosition = _mainIconDefaultPos;
		if (currWidth < maxWidth) 
		{
			Vector3 newPos = _mainIconDefaultPos;
			if (_BadgeGroup.activeSelf) 
			{
				int centerFromRight = 60;
				if (currWidth > maxWidth*0.5f ) 
				{
					newPos.x += maxWidth - currWidth;
				}
				else
				{
					newPos.x += (currWidth + centerFromRight > maxWidth) ? maxWidth - currWidth : centerFromRight;
				}
			}
			else
			{
				newPos.x += (maxWidth - currWidth)*0.5f;
			}

			_promoIconTexture.transform.localPosition = newPos;
		}	
	}

    /// <summary>
    /// The label text is left untouched when the badge is hidden.
    /// </summary>
    private void SetBadge(bool visible, string text="")
	{
		_BadgeGroup.SetActive(visible);
		if(visible)
		{
			_BadgeLabel.text = text;	
		}
	}

	private void SetFreeEagles()
	{
		_PromoGroup.SetActive(false);
        _FreeCurrencyGroup.SetActive(true);
        onClick = ShowAdvertToGetEagles;
	}

	private void ShowPacks()
	{
		UIMap.Show("packs");
	}

	private void ShowPromoGoods()
	{
		ShowPacks();
	}

	/// <summary>
	/// Without an Adverts instance, only the no-ad popup is shown. Otherwise, of the three
	/// callbacks given to the popup, the first grants one hard-currency unit, logs analytics and
	/// confirms. The second only restores the free view, and the third also reports that no ad is
	/// available.
	/// </summary>
	private void ShowAdvertToGetEagles()
	{
		if (UnityHelpers.MonoSingleton<Adverts>.instance == null)
		{
			OnRewardedAddsNotAvailable();
			return;
		}

		PopupLoader.PopupDelegate<AdvertPopup> onPopup = (AdvertPopup advert) => {
			advert.Show(Adverts.Type.rewarded, "<REWARDED_AD_UNIT_ID>", () => {
				UserPreferences.HardCurrency++;
				Evt<string, int, int>.Dispatch("GameAnalytics.Bonus", "eaglesForVideoBonus", 0, 1);
				OnRewardGranted();
			}, () => {
				SetFreeEagles();
			}, () => {
				OnRewardedAddsNotAvailable();
				SetFreeEagles();
			}, true);
		};

		PopupLoader.Instance.GetPopup(onPopup);
	}

	private void OnRewardGranted()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> onPopup = (confirmMonit) => {
			confirmMonit.Show(Localization.Get("VideoAdPopupHeader"), string.Format(Localization.Get("VideoAdPopupRewardEagles"), PromotionController.EAGLES_FOR_ADVERT.ToString()));
		};

		PopupLoader.Instance.GetPopup(onPopup);
	}

	private void OnRewardedAddsNotAvailable()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> onPopup = (confirmMonit) => {
			confirmMonit.Show(Localization.Get("VideoAdPopupHeader"), Localization.Get("VideoAdPopupNoAd"));
		};

		PopupLoader.Instance.GetPopup(onPopup);
	}

	private void OnFailToReward()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> onPopup = (confirmMonit) => {
			confirmMonit.Show(Localization.Get("VideoAdPopupHeader"), Localization.Get("VideoAdPopupNoReward"));
		};

		PopupLoader.Instance.GetPopup(onPopup);
	}

	#region IAP init related delegates

	/// <summary>
	/// Each IAP outcome, success or failure, unregisters all three listeners and then shows the
	/// first cached promo; if there is none, the free view set in OnEnable remains.
	/// </summary>
	void OnIAPsInitializationFailed(string message)
	{
		UnregisterIAPsListeners();
		DisplayCachedPromosIfAny();
	}

	void OnAvailableProductsFailed(string message)
	{
		UnregisterIAPsListeners();
		DisplayCachedPromosIfAny();
	}

	void OnAvailableProductsReceived(List<PMProductInfo> products)
	{
		UnregisterIAPsListeners();
		DisplayCachedPromosIfAny();
	}

	/// <summary>
	/// Shows only the first entry of the current list and reports whether anything was shown.
	/// </summary>
	bool DisplayCachedPromosIfAny()
	{
		List<TimePromotionData> currPromos = PeriodicalPromotions.GetCurrPromos();
		if (currPromos.Count > 0)
		{
			SetPromo(currPromos[0]);
			return true;
		}

		return false;
	}

	void UnregisterIAPsListeners()
	{
		EvtBase<EvtDelegate<List<PMProductInfo>>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED",	OnAvailableProductsReceived);
		EvtBase<EvtDelegate<string>>.Unregister("PMPurchaseController.AVAILABLE_PRODUCTS_FAILED", OnAvailableProductsFailed);
		EvtBase<EvtDelegate<string>>.Unregister("PMPurchaseController.INITIALIZE_FAILED", OnIAPsInitializationFailed);
	}

	#endregion IAP init related delegates
}
