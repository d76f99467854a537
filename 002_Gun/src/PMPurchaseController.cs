using System.Collections.Generic;
using UnityEngine;
using Galnovia;
using Galnovia.IAPs;
using Galnovia.Interfaces;

/// <summary>
/// The store: keeps the defined products, runs them through the IAPs manager and announces every
/// result as a PMPurchaseController.* event. Goods of a product are handed out only once the store
/// reports it bought (or restored).
/// </summary>
public class PMPurchaseController : MonoBehaviour, ICoroutable
{
    /// <summary>
    /// Store tab a product is listed under; All is 0 and shows in every tab.
    /// </summary>
    public enum TabType
    {
        All = 0,
        Coins,
        Boosts
    }

    public struct Events
    {
        public const string INITIALIZE_FAILED = "PMPurchaseController.INITIALIZE_FAILED";
        public const string AVAILABLE_PRODUCTS_RECEIVED = "PMPurchaseController.AVAILABLE_PRODUCTS_RECEIVED";
        public const string AVAILABLE_PRODUCTS_FAILED = "PMPurchaseController.AVAILABLE_PRODUCTS_FAILED";
        public const string PURCHASE_SUCCESS = "PMPurchaseController.PURCHASE_SUCCESS";
        public const string PURCHASE_FAILED = "PMPurchaseController.PURCHASE_FAILED";
        public const string PRODUCT_RESTORED = "PMPurchaseController.PRODUCT_RESTORED";
        public const string RESTORE_SUCCESS = "PMPurchaseController.RESTORE_SUCCESS";
        public const string RESTORE_FAILED = "PMPurchaseController.RESTORE_FAILED";
    }

    private const string GOLDEN_AK_PROMO_ID = "mobi.galnovia.gunreloaded.goldenakpromo";

    public static PMPurchaseController Instance { get; private set; }

    /// <summary>
    /// True once the store has answered with its product list in this session.
    /// </summary>
    public static bool AvailableProductsReceived { get; private set; }

    [SerializeField]
    private List<PMProductInfo> _products = new List<PMProductInfo>();

    private IAPsManager _iaps;

    private bool _initializing;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        AvailableProductsReceived = false;
        DontDestroyOnLoad(gameObject);

        // Saved pack values (changed by engage configs) are brought back before anyone reads them.
        foreach (PMProductInfo product in _products)
        {
            product.UpdateProductData();
        }

        _iaps = IAPsManagerAndroid.GetInstance();
        _iaps.initializeSuccessEvent = OnInitializeSuccess;
        _iaps.initializeFailEvent = OnInitializeFailed;
        _iaps.availableProductsReceivedEvent = OnAvailableProductsReceived;
        _iaps.availableProductsFailedEvent = OnAvailableProductsFailed;
        _iaps.purchaseSuccessEvent = OnPurchaseSuccess;
        _iaps.purchaseFailedEvent = OnPurchaseFailed;
        _iaps.productRestoredEvent = OnProductRestored;
        _iaps.restoreSuccessEvent = OnRestoreSuccess;
        _iaps.restoreFailedEvent = OnRestoreFailed;
    }

    private void Start()
    {
        InitializeIAPs();
    }

    private void OnDestroy()
    {
        if (Instance != this)
        {
            return;
        }
        Instance = null;
        AvailableProductsReceived = false;
        if (_iaps != null)
        {
            _iaps.Destroy();
        }
    }

    public static string TabType2String(TabType tabType)
    {
        return tabType.ToString();
    }

    public List<PMProductInfo> GetAllDefinedProducts()
    {
        return _products;
    }

    /// <summary>
    /// Null when no defined product has the id.
    /// </summary>
    public PMProductInfo GetProductInfoForID(string productID)
    {
        return _products.Find(product => product.productID == productID);
    }

    /// <summary>
    /// Answers with AVAILABLE_PRODUCTS_RECEIVED or AVAILABLE_PRODUCTS_FAILED; a list already
    /// received is sent again at once.
    /// </summary>
    public void RequestAvailableProducts()
    {
        if (AvailableProductsReceived)
        {
            Evt<List<PMProductInfo>>.Dispatch(Events.AVAILABLE_PRODUCTS_RECEIVED, GetAvailableProducts());
            return;
        }

        // A failed initialization is tried again, so the request is queued behind it.
        if (!_iaps.IsInitialized && !_initializing)
        {
            InitializeIAPs();
        }
        _iaps.GetAvailableProducts();
    }

    /// <summary>
    /// Only real-money products go through here; the result comes as PURCHASE_SUCCESS or
    /// PURCHASE_FAILED.
    /// </summary>
    public void PurchaseProduct(PMProductInfo productInfo, string transactionSource, string transactionReason = "")
    {
        if (productInfo == null)
        {
            DDebug.LogError("Attempt to purchase a null product", LogTags.inAppPurchases);
            return;
        }
        DDebug.Log("Purchase product: " + productInfo.productID, LogTags.inAppPurchases);
        _iaps.PurchaseProduct(productInfo.productID, productInfo.consumable, transactionSource, transactionReason);
    }

    public void RestorePurchases()
    {
        _iaps.RestoreProducts();
    }

    /// <summary>
    /// Reward for the videos watched for the golden AK: its promo pack is handed out as if bought,
    /// without a store transaction.
    /// </summary>
    public void VideoReward_Ak47()
    {
        PMProductInfo product = GetProductInfoForID(GOLDEN_AK_PROMO_ID);
        if (product == null)
        {
            DDebug.LogError("No product defined for the video reward: " + GOLDEN_AK_PROMO_ID, LogTags.inAppPurchases);
            return;
        }
        PersistentDataAccessors.AbsorbBoughtProduct(product);
    }

    /// <summary>
    /// Reward for the boosts video: the goods of the first pack in the boosts tab.
    /// </summary>
    public void VideoReward_Boosts()
    {
        PMProductInfo product = _products.Find(p => p.tabType == TabType.Boosts);
        if (product == null)
        {
            DDebug.LogError("No boosts pack defined for the video reward", LogTags.inAppPurchases);
            return;
        }
        TradeSupport.AbsorbGoods(product.TradableGoods.Goods);
        Adunion4Unity.Instance.Toast("Get " + product.TradableGoods.GoodsName + "!");
    }

    private void InitializeIAPs()
    {
        if (_iaps.IsInitialized || _initializing)
        {
            return;
        }
        List<ProductVO> productVOs = new List<ProductVO>();
        foreach (PMProductInfo product in _products)
        {
            // Products priced in game currency never reach the store.
            if (!product.IsVirtualCurrencyProduct)
            {
                productVOs.Add(new ProductVO(product.productID, product.consumable));
            }
        }
        _initializing = true;
        _iaps.Initialize(this, productVOs);
    }

    private List<PMProductInfo> GetAvailableProducts()
    {
        return _products.FindAll(product => product.available);
    }

    private void OnInitializeSuccess()
    {
        _initializing = false;
        DDebug.Log("IAPs initialized", LogTags.inAppPurchases);
    }

    private void OnInitializeFailed(string message)
    {
        _initializing = false;
        Evt<string>.Dispatch(Events.INITIALIZE_FAILED, message);
    }

    /// <summary>
    /// Real-money products take the store's price; game-currency products are always available.
    /// </summary>
    private void OnAvailableProductsReceived(List<StoreItemVO> storeItems)
    {
        foreach (PMProductInfo product in _products)
        {
            StoreItemVO storeItem = storeItems.Find(item => item.itemID == product.productID);
            if (storeItem != null)
            {
                product.FillWithProduct(storeItem);
            }
            product.available = storeItem != null || product.IsVirtualCurrencyProduct;
        }
        AvailableProductsReceived = true;
        Evt<List<PMProductInfo>>.Dispatch(Events.AVAILABLE_PRODUCTS_RECEIVED, GetAvailableProducts());
    }

    private void OnAvailableProductsFailed(string message)
    {
        DDebug.LogWarning("Available products failed: " + message, LogTags.inAppPurchases);
        Evt<string>.Dispatch(Events.AVAILABLE_PRODUCTS_FAILED, message);
    }

    private void OnPurchaseSuccess(string productID, IAPTransactionData transactionData)
    {
        PMProductInfo product = GetProductInfoForID(productID);
        if (product == null)
        {
            DDebug.LogError("Purchased product is not defined: " + productID, LogTags.inAppPurchases);
            return;
        }
        PersistentDataAccessors.AbsorbBoughtProduct(product);
        Evt<PMProductInfo, IAPTransactionData>.Dispatch(Events.PURCHASE_SUCCESS, product, transactionData);
        Evt.Dispatch(Events.PURCHASE_SUCCESS);
    }

    private void OnPurchaseFailed(string message, string productID, IAPTransactionData transactionData)
    {
        Evt<string, string, IAPTransactionData>.Dispatch(Events.PURCHASE_FAILED, message, productID, transactionData);
    }

    /// <summary>
    /// A purchase the store reports without a pending request: a consumable whose delivery was
    /// interrupted, or a non-consumable owned on another install. Owned non-consumables are not
    /// handed out twice.
    /// </summary>
    private void OnProductRestored(string productID, IAPTransactionData transactionData)
    {
        PMProductInfo product = GetProductInfoForID(productID);
        if (product == null)
        {
            DDebug.LogError("Restored product is not defined: " + productID, LogTags.inAppPurchases);
            return;
        }
        if (product.consumable || !PersistentData.GetBool(product.productID, false, PersistentData.StartTrackMode.notEncrypted))
        {
            PersistentDataAccessors.AbsorbBoughtProduct(product);
        }
        Evt<PMProductInfo, IAPTransactionData>.Dispatch(Events.PRODUCT_RESTORED, product, transactionData);
    }

    private void OnRestoreSuccess()
    {
        Evt.Dispatch(Events.RESTORE_SUCCESS);
    }

    private void OnRestoreFailed(string message)
    {
        Evt<string>.Dispatch(Events.RESTORE_FAILED, message);
    }
}
