/*
 * Simulates the IAP manager without a store. Initialization and purchases finish after fixed
 * delays in coroutines on the host passed to Initialize, and both always succeed. The available
 * product list is built from the configured IDs with placeholder prices, and purchases report
 * sample transaction data. The simulation keeps the same state flags and event order as the
 * store-backed manager, so callers see the same flow.
 */
using System.Collections.Generic;
using Galnovia.IAPs;
using UnityEngine.Purchasing;
using UnityEngine;
using Galnovia.Interfaces;

namespace Galnovia.IAPs
{
	public class IAPsManagerEditor : IAPsManager
	{
		private const bool IS_INITIALIZE_SUCCESSFUL = true;
		private const bool IS_PURCHASE_SUCCESSFUL = true;
		private const bool IS_AVAILABLE_PRODUCTS_QUERY_SUCCESSFUL = true;

		private const float INITIALIZATION_DELAY = 2f;
		private const float GET_PURCHASED_PRODUCTS_DELAY = 2f;
		private const float PURCHASE_DELAY = 2f;

		private IAPsManagerEditor()
		{

		}

		/// <summary>
		/// Uses the same shared slot as the other subclasses, so the first GetInstance called
		/// decides which type the slot holds.
		/// </summary>
		public static IAPsManager GetInstance()
		{
			if(IAPsManager.instance == null)
			{
				IAPsManager.instance = new IAPsManagerEditor();
			}

			return IAPsManager.instance;
		}

		public override bool Initialize(ICoroutable coroutinesHost, List<ProductVO> products)
		{
			if(_initializationInProgress == true) { return true; }
			if(_initialized == true) { DDebug.LogError("Attapmt to initialize IAPs that have already been initialized", LogTags.inAppPurchases); return true; }

			DDebug.LogWarning("Purchases on this platform aren't supported. Script will use fake data to simulate some behaviors.", LogTags.inAppPurchases);

			_coroutinesHost = coroutinesHost;
			_productsIDs = products;
			_productsPendingPurchase = new List<ProductVO>();
			_initializationInProgress = true;
			
			// The delay runs on the given coroutine host; until it fires, the in-progress flag
			// defers product queries, and the delayed callback then answers them.
			DelayedCall(INITIALIZATION_DELAY, delegate()
			{
				_initializationInProgress = false;
				_initialized = true;

				GenerateAvailableProducts();

				if(initializeSuccessEvent != null) { initializeSuccessEvent(); }

				if(_availableProductsQueryInProgress == true)
				{
					_availableProductsQueryInProgress = false;

					if(availableProductsReceivedEvent != null) { availableProductsReceivedEvent(_availableProducts);}
				}
			}
			);

			return true;
		}

		public override bool PurchaseProduct(string productID, bool consume=true, string transactionSource="", string transactionReason="")
		{
			if(_initialized == false) 
			{ 
				DDebug.LogError("Attempt to purchase: " + productID + " while IAPs not yet initialized", LogTags.inAppPurchases);
				if(purchaseFailedEvent != null) {purchaseFailedEvent("Can't purchase any products. IAPs not initialized yet.", productID, new IAPTransactionData(transactionSource, transactionReason, string.Empty, string.Empty, string.Empty));}

				return false; 
			}
			if(_purchaseInProgress == true) 
			{ 
				DDebug.LogWarning("Attempt to purchase: " + productID + " when another purchase is in progress", LogTags.inAppPurchases);
				if(purchaseFailedEvent != null) {purchaseFailedEvent("You need to wait till another purchase finish.", productID, new IAPTransactionData(transactionSource, transactionReason, string.Empty, string.Empty, string.Empty));}
				return false; 
			}

			// The pending entry stores empty source and reason; the success event takes them from
			// the captured parameters instead.
			_productsPendingPurchase.Add(new ProductVO(productID, consume, string.Empty, string.Empty));
			_purchaseInProgress = true;

			DelayedCall(PURCHASE_DELAY, delegate()
			{
				_purchaseInProgress = false;
				// The flag and the pending entry are cleared before the event fires, so a handler
				// can start another purchase.
				RemoveProductPendingPurchase(productID);

				if(purchaseSuccessEvent != null) { purchaseSuccessEvent(productID, new IAPTransactionData(transactionSource, transactionReason, "sampleTransactionID", "sampleReceipt", "sampleSignature"));}
			}
			);

			return true;
		}

		public override bool GetAvailableProducts()
		{
			if(_initialized == false && _initializationInProgress == false) 
			{ 
				DDebug.LogError("Attempt to get available products before initializing IAPs", LogTags.inAppPurchases);
				if(availableProductsFailedEvent != null) { availableProductsFailedEvent("No products available yet. IAPs not initialized.");} 
				return false;
			}

			if(_availableProductsQueryInProgress == true) { return true; }

			if(_initializationInProgress == true)
			{
				_availableProductsQueryInProgress = true;
				return true;
			}

			// Unlike the store-backed version, this returns true when no list exists and fires no
			// fail event.
			if(_availableProducts != null)
			{
				if(availableProductsReceivedEvent != null) { availableProductsReceivedEvent(_availableProducts);}
			}

			return true;
		}

		private void GenerateAvailableProducts()
		{
			_availableProducts = new List<StoreItemVO>();

			StoreItemVO newItem;
			int index = 0;
			foreach(var product in _productsIDs)
			{
				// Prices follow list position from 1: the third product gets price 3 and
				// formattedPrice 3.x, all in USD.
				index++;

				newItem = new StoreItemVO();
				newItem.price = index.ToString();
				newItem.formattedPrice = index.ToString() + ".x";
				newItem.currencyCode = "USD";
				newItem.currencySymbol = "$";
				newItem.itemID = product.itemID;

				_availableProducts.Add(newItem);
			}
		}
	}
}
