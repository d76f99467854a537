/*
 * Wraps Unity IAP behind a singleton base class that reports every outcome through public delegate
 * fields rather than return values. Initialize registers the configured product IDs with the
 * purchasing module. The store then calls back OnInitialized or OnInitializeFailed, which fill the
 * cached product list and answer any product query that arrived while initialization was pending.
 * PurchaseProduct records a pending entry and allows only one purchase at a time. ProcessPurchase
 * or OnPurchaseFailed later match that entry by ID to recover its source and reason for the
 * transaction data. Platform subclasses supply the singleton instance and the receipt parsing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Galnovia.Interfaces;
using Galnovia.IAPs;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Galnovia.IAPs
{
	/// <summary>
	/// Implements IStoreListener itself, so the same object passed to UnityPurchasing.Initialize
	/// receives the store callbacks; the constructor is protected, so instances come from subclass
	/// GetInstance methods.
	/// </summary>
	public abstract class IAPsManager : IStoreListener
	{
		/// <summary>
		/// User-facing messages that the store failure callbacks map their enum reasons onto; they
		/// travel as the first argument of the fail events.
		/// </summary>
		public struct Error
		{
			public const string APP_NOT_KNOWN = "Unknown application.";
			public const string NO_PRODUCTS_AVAILABLE = "No products available.";
			public const string CANT_MAKE_PAYMENTS = "You need to enable payments in your device settings.";
			public const string ANOTERR_PURCHASE_PENDING = "Another purchse pending.";
			public const string PAYMENT_DECLINED = "Payment declined.";
			public const string PRODUCT_NOT_AVAILABLE = "Product not available for purchase.";
			public const string PURCHASING_UNAVAILABLE = "Purchasing not available.";
			public const string PURCHASE_CANCELED = "Purchase has been canceled by the user.";
			public const string IAP_VERIFICATION_ERROR = "Iap verification failed.";
			public const string IAP_SERVER_VERIFICATION_ERROR = "Iap server verification failed. ";
		}

		public bool IsInitialized { get { return _initialized; } }

		/// <summary>
		/// Callers subscribe by assigning or combining these delegates; each invocation below is
		/// null-checked, so an unassigned event is skipped.
		/// </summary>
		public System.Action initializeSuccessEvent;
		public System.Action<string> initializeFailEvent;
		public System.Action<List<StoreItemVO>> availableProductsReceivedEvent;
		public System.Action<string> availableProductsFailedEvent;
		public System.Action<string, IAPTransactionData> purchaseSuccessEvent;
		/// <summary>
		/// Arguments are the error message, the product ID and the transaction data.
		/// </summary>
		public System.Action<string, string, IAPTransactionData> purchaseFailedEvent;
		public System.Action restoreSuccessEvent;
		public System.Action<string> restoreFailedEvent;
		public System.Action<string, IAPTransactionData> productRestoredEvent;

		/// <summary>
		/// Product list passed to Initialize; when validation is on, ProcessPurchase checks
		/// purchased IDs against it.
		/// </summary>
		protected List<ProductVO> _productsIDs;
		protected ICoroutable _coroutinesHost;
		/// <summary>
		/// Null until initialization succeeds; holds only the products the store reports as
		/// available to purchase.
		/// </summary>
		protected List<StoreItemVO> _availableProducts;
		/// <summary>
		/// Purchases started in this session; whether an entry is present when the store reports a
		/// purchase separates a new purchase from a restored one.
		/// </summary>
		protected List<ProductVO> _productsPendingPurchase;
		protected bool _initializationInProgress;
		protected bool _initialized;
		protected bool _purchaseInProgress;
		/// <summary>
		/// Set when GetAvailableProducts is called during initialization, so the init callbacks
		/// answer the query once they finish.
		/// </summary>
		protected bool _availableProductsQueryInProgress;

		/// <summary>
		/// Shared singleton slot that subclass GetInstance methods fill and Destroy clears.
		/// </summary>
		protected static IAPsManager instance = null;
		protected IStoreController _storeController;
		protected IExtensionProvider _storeExtensionProvider;


		protected IAPsManager()
		{

		}

		public virtual bool Initialize(ICoroutable coroutinesHost, List<ProductVO> productsIDs)
		{
			// A second call while the store is still initializing counts as success and does not
			// register the products again.
			if(_initializationInProgress == true) { return true; }
			if(_initialized == true) { DDebug.LogError("Attapmt to initialize IAPs that have already been initialized", LogTags.inAppPurchases); return true; }

			_coroutinesHost = coroutinesHost;
			_productsIDs = productsIDs;
			_initializationInProgress = true;

			_productsPendingPurchase = new List<ProductVO>();

			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

			for(int i=0; i<productsIDs.Count; i++)
			{
				var product = productsIDs[i];
				// Each product is registered by its itemID, and the consumable flag chooses
				// Consumable or NonConsumable.
				builder.AddProduct(product.itemID, product.consumable?ProductType.Consumable:ProductType.NonConsumable);
			}

			// Asynchronous: the result arrives later through OnInitialized or OnInitializeFailed,
			// so true here only means the request was sent.
			UnityPurchasing.Initialize(this, builder);
			return true;
		}

		public virtual bool PurchaseProduct(string productID, bool consume=true, string transactionSource="", string transactionReason="")
		{
			// Failure is reported through both the return value and the fail event; that
			// transaction data carries only the caller's source and reason.
			if(_initialized == false) 
			{ 
				DDebug.LogError("Attempt to purchase: " + productID + " while IAPs not yet initialized", LogTags.inAppPurchases);
				if(purchaseFailedEvent != null) {purchaseFailedEvent("Can't purchase any products. IAPs not initialized yet.", productID, new IAPTransactionData(transactionSource, transactionReason, string.Empty, string.Empty, string.Empty));}
	
				return false; 
			}
			// Only one purchase may be in flight; ResolvePurchaseResults or OnPurchaseFailed
			// clears the flag.
			if(_purchaseInProgress == true) 
			{ 
				DDebug.LogWarning("Attempt to purchase: " + productID + " when another purchase is in progress", LogTags.inAppPurchases);
				if(purchaseFailedEvent != null) {purchaseFailedEvent("You need to wait till another purchase finish.", productID, new IAPTransactionData(transactionSource, transactionReason, string.Empty, string.Empty, string.Empty));}
				return false; 
			}

			// This pending entry lets the store callback recover the source and reason, and tells
			// this purchase apart from a restore.
			_productsPendingPurchase.Add(new ProductVO(productID, consume, transactionSource, transactionReason));
			_purchaseInProgress = true;
			_storeController.InitiatePurchase(productID);
			return true;
		}

		/// <summary>
		/// Answers right away through the events or, while initialization runs, defers the answer
		/// to the init callbacks; it returns false only on the two error paths.
		/// </summary>
		public virtual bool GetAvailableProducts()
		{
			if(_initialized==false && _initializationInProgress==false) 
			{ 
				DDebug.LogError("Attempt to get available products before initializing IAPs", LogTags.inAppPurchases);
				if(availableProductsFailedEvent!=null) { availableProductsFailedEvent("No products available yet. IAPs not initialized.");} 
				return false;
			}

			// Repeated calls while a query is deferred collapse into the single answer the init
			// callback will send.
			if(_availableProductsQueryInProgress == true) { return true; }

			if(_initializationInProgress == true)
			{
				_availableProductsQueryInProgress = true;
				return true;
			}

			// After a successful init the cached list is sent; it is empty if the store marked
			// nothing as available.
			if(_availableProducts != null)
			{
				if(availableProductsReceivedEvent != null) { availableProductsReceivedEvent(_availableProducts);}
				return true;
			}
			else
			{
				DDebug.LogError("Something went wrong - initialization complete but no available products", LogTags.inAppPurchases);
				if(availableProductsFailedEvent != null) { availableProductsFailedEvent("No products available");}
				return false;
			}
		}

		public virtual void RestoreProducts()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Clears the singleton so the next GetInstance builds a fresh instance, and swaps the
		/// events reset in NeutralizeEvents for empty delegates so later calls reach none of the
		/// old subscribers.
		/// </summary>
		public virtual void Destroy()
		{
			NeutralizeEvents();
			instance = null;
		}


		#region IStoreListener

		public virtual void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			// The flags change before any event fires, so a handler that calls PurchaseProduct or
			// GetAvailableProducts already sees the manager as initialized.
			_initialized = true;
			_initializationInProgress = false;

			_storeController = controller;
			_storeExtensionProvider = extensions;

			_availableProducts = new List<StoreItemVO>();

			StoreItemVO newItem;
			foreach(var product in controller.products.all)
			{
				if(product.availableToPurchase == false) {continue;}

				newItem = new StoreItemVO();
				// Both price fields get the localized price string; itemID takes the
				// store-specific ID, which can differ from the ID the product was registered
				// under.
				newItem.price = product.metadata.localizedPriceString;
				newItem.formattedPrice = product.metadata.localizedPriceString;
				newItem.currencyCode = product.metadata.isoCurrencyCode;
				newItem.itemID = product.definition.storeSpecificId;

				_availableProducts.Add(newItem);
			}

			if(initializeSuccessEvent != null) { initializeSuccessEvent(); }

			// Answers a GetAvailableProducts call that arrived while initialization was running.
			if(_availableProductsQueryInProgress == true)
			{
				_availableProductsQueryInProgress = false;

				if(availableProductsReceivedEvent != null) { availableProductsReceivedEvent(_availableProducts);}
			}
		}

		public virtual void OnInitializeFailed (InitializationFailureReason error)
		{
			var strError = string.Empty;
			// Maps the store's reason to a message; any reason without its own case gets a generic
			// text.
			switch(error)
			{
				case InitializationFailureReason.AppNotKnown:
				{
					strError = Error.APP_NOT_KNOWN;
					break;
				}
				case InitializationFailureReason.NoProductsAvailable:
				{
					strError = Error.NO_PRODUCTS_AVAILABLE;
					break;
				}
				case InitializationFailureReason.PurchasingUnavailable:
				{
					strError = Error.CANT_MAKE_PAYMENTS;
					break;
				}
				default:
				{
					strError = "Reason unknown";
					break;
				}
			}
			DDebug.Log("IAPs failed\n" + strError, LogTags.inAppPurchases);

			_initializationInProgress = false;
			// Both flags end false, so a later Initialize call can try again.
			_initialized = false;
			if(initializeFailEvent != null) { initializeFailEvent(strError);}

			// A deferred product query fails with the same message as initialization.
			if(_availableProductsQueryInProgress == true)
			{
				_availableProductsQueryInProgress = false;

				if(availableProductsFailedEvent != null) { availableProductsFailedEvent(strError);}
			}
		}

		/// <summary>
		/// The store calls this for each transaction it delivers; one with no matching pending
		/// entry is reported as a restore by ResolvePurchaseResults.
		/// </summary>
		public virtual PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
		{
			Product purchasedProduct = args.purchasedProduct;
			bool validPurchase = true;

			// With validation off every purchase counts as valid; with it on, either a receipt
			// that fails local validation or an ID outside the configured list marks it invalid.
			if(UserPreferences.AreIAPsValidated == true)
			{
				var validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);

				try
				{
					// Validate throws IAPSecurityException for a receipt it rejects, and only that
					// exception is caught here.
					var result = validator.Validate(purchasedProduct.receipt);
				}
				catch (IAPSecurityException)
				{
					Debug.Log("Invalid receipt, not unlocking content");
					validPurchase = false;
				}

				//check if product id is from our ids list
				if(IsProductIDValid(purchasedProduct.definition.id) == false)
				{
					validPurchase = false;
				}
			}

			return ResolvePurchaseResults(validPurchase, purchasedProduct);
		}

		public virtual void OnPurchaseFailed (Product product, PurchaseFailureReason failureReason)
		{
			var strError = string.Empty;
			// Maps the failure reason to a message before clearing the in-progress flag, so a new
			// purchase can start, and dropping the pending entry.
			switch(failureReason)
			{
				case PurchaseFailureReason.PurchasingUnavailable:
				{
					strError = Error.PURCHASING_UNAVAILABLE;
					break;
				}
				case PurchaseFailureReason.ProductUnavailable:
				{
					strError = Error.PRODUCT_NOT_AVAILABLE;
					break;
				}
				case PurchaseFailureReason.PaymentDeclined:
				{
					strError = Error.PAYMENT_DECLINED;
					break;
				}
				case PurchaseFailureReason.UserCancelled:
				{
					strError = Error.PURCHASE_CANCELED;
					break;
				}
				case PurchaseFailureReason.ExistingPurchasePending:
				{
					strError = Error.ANOTERR_PURCHASE_PENDING;
					break;
				}
				case PurchaseFailureReason.SignatureInvalid:
				{
					strError = Error.IAP_VERIFICATION_ERROR;
					break;
				}
				case PurchaseFailureReason.Unknown:
				{
					strError = "Purchase failed due to unknown reason";
					break;
				}
				default:
				{
					strError = "Reason unknown";
					break;
				}
			}
			DDebug.LogWarning("Purchase fail with message: " + strError, LogTags.inAppPurchases);
			_purchaseInProgress = false;

			// productVO is null when no entry matched, and then the source and reason become
			// undefined.
			var productVO = RemoveProductPendingPurchase(product.definition.id);
			if(purchaseFailedEvent != null) { purchaseFailedEvent(strError, product.definition.id, BuildIAPTransactionData(product, productVO));}
		}

		#endregion


		/// <summary>
		/// Clears the in-progress flag and the pending entry on every outcome, then routes the
		/// result: valid with a pending entry is a purchase, valid without one is a restore, and
		/// invalid reports a verification failure.
		/// </summary>
		protected virtual PurchaseProcessingResult ResolvePurchaseResults(bool localValidationSuccess, Product purchasedProduct)
		{
			_purchaseInProgress = false;
			var productVO = RemoveProductPendingPurchase(purchasedProduct.definition.id);
			var iapTransactionData = BuildIAPTransactionData(purchasedProduct, productVO);

			if(localValidationSuccess == true)
			{
				// For example, a purchase started by PurchaseProduct("gems") finds its entry and
				// fires purchaseSuccessEvent, while a "gems" transaction arriving without that
				// call finds none and fires productRestoredEvent.
				bool restored = productVO == null;

				if(restored)
				{
					if(productRestoredEvent != null) { productRestoredEvent(purchasedProduct.definition.id, iapTransactionData); }
				}
				else
				{
					if(purchaseSuccessEvent != null) { purchaseSuccessEvent(purchasedProduct.definition.id, iapTransactionData); }
				}
			}
			else
			{
				if(purchaseFailedEvent != null) { purchaseFailedEvent(Error.IAP_VERIFICATION_ERROR, purchasedProduct.definition.id, iapTransactionData); }
			}

			// Complete is returned even for invalid purchases, so the store treats the transaction
			// as finished.
			return PurchaseProcessingResult.Complete;
		}

		#region DelayedCalls

		/// <summary>
		/// The DelayedCall overloads run a callback after a delay through coroutines on the host
		/// given to Initialize, so Initialize must run first.
		/// </summary>
		protected Coroutine DelayedCall(float delay, System.Action call)
		{
			return _coroutinesHost.StartCoroutine(DelayingCoroutine(delay, call));
		}

		protected Coroutine DelayedCall<T>(float delay, System.Action<T> call, T param)
		{
			return _coroutinesHost.StartCoroutine(DelayingCoroutine(delay, call, param));
		}

		protected Coroutine DelayedCall<T1, T2>(float delay, System.Action<T1, T2> call, T1 param1, T2 param2)
		{
			return _coroutinesHost.StartCoroutine(DelayingCoroutine(delay, call, param1, param2));
		}

		private IEnumerator DelayingCoroutine(float delay, System.Action callback)
		{
			// WaitForSeconds counts scaled time, so the delay stretches with Time.timeScale.
			yield return new WaitForSeconds(delay);

			callback();
		}

		private IEnumerator DelayingCoroutine<T>(float delay, System.Action<T> callback, T param)
		{
			yield return new WaitForSeconds(delay);

			callback(param);
		}

		private IEnumerator DelayingCoroutine<T1, T2>(float delay, System.Action<T1, T2> callback, T1 param1, T2 param2)
		{
			yield return new WaitForSeconds(delay);

			callback(param1, param2);
		}

		/// <summary>
		/// Stops a routine started by DelayedCall, which cancels its callback if it has not fired
		/// yet.
		/// </summary>
		protected void KillDelayedCall(Coroutine routine)
		{
			_coroutinesHost.StopCoroutine(routine);
		}

		#endregion

		private void NeutralizeEvents()
		{
			initializeSuccessEvent = delegate(){};
			initializeFailEvent = delegate(string a){};
			availableProductsReceivedEvent = delegate(List<StoreItemVO> a){};
			availableProductsFailedEvent = delegate(string a){};
			restoreSuccessEvent = delegate(){};
			restoreFailedEvent = delegate(string a){};
			purchaseSuccessEvent = delegate(string a, IAPTransactionData b){};
			purchaseFailedEvent = delegate(string a, string b, IAPTransactionData c){};
		}

		/// <summary>
		/// Scans backwards so removing while iterating skips nothing; every entry with the ID is
		/// removed, and the one returned is the earliest added, because it is found last.
		/// </summary>
		protected ProductVO RemoveProductPendingPurchase(string productID)
		{
			ProductVO removedProduct = null;
			ProductVO pendingProduct = null;
			for(int i=_productsPendingPurchase.Count-1; i>=0; i--)
			{
				pendingProduct = _productsPendingPurchase[i];
				if(pendingProduct.itemID == productID)
				{
					_productsPendingPurchase.Remove(pendingProduct);
					removedProduct = pendingProduct;
				}
			}

			return removedProduct;
		}

		/// <summary>
		/// Linear search over the configured IDs; it compares against the registered ID, not the
		/// store-specific one.
		/// </summary>
		protected bool IsProductIDValid(string id)
		{
			foreach(var product in _productsIDs)
			{
				if(product.itemID == id){return true;}
			}

			return false;
		}

		/// <summary>
		/// Source and reason come from the pending entry or become undefined; the transaction ID
		/// and receipt fields are filled only when a product is given and otherwise stay empty
		/// strings.
		/// </summary>
		protected IAPTransactionData BuildIAPTransactionData(Product product=null, ProductVO productVO=null)
		{ 
			var iapData = new IAPTransactionData(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
			iapData.transactionSource = productVO == null? "undefined" : productVO.transactionSource;
			iapData.transactionReason = productVO == null? "undefined" : productVO.transactionReason;

			if(product != null)
			{
				iapData.transactionID = product.transactionID;

				if(product.hasReceipt == true && !string.IsNullOrEmpty(product.receipt))
				{
					// Receipt parsing goes to the overridable hooks below, which return empty
					// strings unless a subclass overrides them.
					iapData.receipt = GetReceiptForDDNA(product.receipt);
					iapData.receiptSignature = GetReceiptSignature(product.receipt);
				}
				else
				{
					iapData.receipt = "undefined";
					iapData.receiptSignature = "undefined";
				}
			}

			return iapData;
		}

		protected virtual string GetReceiptSignature(string json)
		{
			return string.Empty;
		}

		protected virtual string GetReceiptForDDNA(string json)
		{
			return string.Empty;
		}
	}
}
