/*
 * A shop entry for one gear item. On enable it shows the price and the owned count, and it hides
 * the buy button once the count reaches maxQuantity; clicking the entry opens an info popup.
 * Buying opens a confirmation popup that buys the powerup and refreshes the count and the button.
 * With too little hard currency a purchase popup comes first, and its success callback opens the
 * same confirmation.
 */
using UnityEngine;
using System.IO;

public class BoostItem : MonoBehaviour
{
	public static char sep = Path.AltDirectorySeparatorChar;
	/// <summary>
	/// AltDirectorySeparatorChar is '/', giving "Prefabs/GUI/items/".
	/// </summary>
	public static string pathToNametags = "Prefabs" + sep + "GUI" + sep + "items" + sep;
	
	[TextArea]
	public string itemDescription;
	public GearItem itemType;
	public int maxQuantity = 5;
	
	public UILabel priceLabel;
	public UILabel currentQuantity;
	public UIButtonDelegate buyButton;
	
	

	void OnEnable()
	{
		// Assigned rather than added, so repeated enables keep a single handler.
		buyButton.onClickHandler = BuyItem;
		priceLabel.text = itemType.Price.ToString();
		
		SetQuantity();
		CheckIfMax();
	}
	
	void OnClick()
	{
		ShowItemInfo();
	}
	
	void ShowItemInfo()
	{
		PopupLoader.PopupDelegate<ConfirmMonit> showInfo = delegate(ConfirmMonit confirmMonit)
		{
			confirmMonit.Show(Localization.Get(Localization.Get("InfoPopupHeader")), Localization.Get(itemDescription), false);
		};
		
		PopupLoader.Instance.GetPopup(showInfo);
	}
	
	void SetQuantity()
	{
		currentQuantity.text = EquipmentManager.Instance.GetInventoryItemCount(itemType).ToString();
	}
	
	void CheckIfMax()
	{
		if(EquipmentManager.Instance.GetInventoryItemCount(itemType) >= maxQuantity)
		{
			buyButton.gameObject.SetActive(false);
		}
		else
		{
			buyButton.gameObject.SetActive(true);
		}
	}
	
	void BuyItem()
	{
		if(UserPreferences.HardCurrency >= itemType.Price)
		{
			PopupLoader.PopupDelegate<ConfirmationPopup> showPopup = delegate(ConfirmationPopup popup)
			{
				popup.Show(itemType, delegate{
					PersistentDataAccessors.BuyPowerup(itemType as PowerupItem);
					// Refreshes after the purchase so the button hides once the new count reaches
					// maxQuantity.
					CheckIfMax();
					SetQuantity();
				});
			};

			PopupLoader.Instance.GetPopup(showPopup);
		}
		else
		{
			PopupLoader.PopupDelegate<PurchasePopup> showPurchase = delegate(PurchasePopup purchasePopup)
			{
				purchasePopup.Show(itemType.Price, false, "BUY_BOOST", delegate {

					PopupLoader.PopupDelegate<ConfirmationPopup> showConfirm = delegate(ConfirmationPopup popup)
					{
						popup.Show(itemType, delegate{
							PersistentDataAccessors.BuyPowerup(itemType as PowerupItem);
							CheckIfMax();
							SetQuantity();
						});
					};
					
					PopupLoader.Instance.GetPopup(showConfirm);
					
				});
			};
			
			PopupLoader.Instance.GetPopup(showPurchase);
		}
		
	}
}
