/*
 * Wraps Unity IAP as a single persistent store manager: Start registers the products, and
 * OnInitialized stores the controller that price lookups and buy calls need. A buy call raises
 * OnNeedToHideScreen and starts the store purchase. ProcessPurchase leaves every purchase pending
 * and passes matching ones to InAppVerifier. Its success callback confirms the purchase and grants
 * coins, an offer or ad removal through BuyProduct, while the failure and server-error callbacks
 * only reveal the screen again. Granted rewards are written into DataManager and announced through
 * the static events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using  UnityEngine.Purchasing;
using Facebook.Unity;


public class InAppManager : MonoBehaviour, IStoreListener
{
    public  static InAppManager instance = null;

    /// <summary>
    /// False until OnInitialized runs; the buy methods return silently while it is false.
    /// </summary>
    public bool InfoRecieved { get { return _infoRecieved; } }

    /// <summary>
    /// Raised in pairs around a purchase or restore so UI can be covered while the store works; the
    /// matching unhide comes from a verify callback, OnPurchaseFailed or the restore callback.
    /// </summary>
    public event Action OnNeedToHideScreen;
    public event Action OnNeedToUnHideScreen;
    public  static event Action<int> OnBoughtCoins;
    public static event Action<int, int, int> OnBoughtOffer;
    public  static event Action OnBoughtAds;
    public event Action OnPurchaseFailedAction;

    [SerializeField] private bool _testSubsMode;

    [SerializeField] private InAppVerifier _verifier;

    private DataManager dm;

    /// <summary>
    /// Returned as the price text while the store controller is not yet available.
    /// </summary>
    private const string kDefaultPriceString = "$";

    private bool _infoRecieved;
    private IStoreController _controller;
    private IExtensionProvider _extensions;

    private ConfigurationBuilder _builder;

    private Product _lastProduct;

    /// <summary>
    /// Coin and offer product IDs are these prefixes followed by an index, such as the coins prefix
    /// plus 2; the ads product ID is its prefix alone.
    /// </summary>
    public readonly string kCoinsIAPProductIDPrefix = "com.ralnolor.tg.iap.coins";
    public readonly string kOfferIAPProductIDPrefix = "com.ralnolor.tg.iap.offer";
    public readonly string kAdsIAPProductIDPrefix = "com.ralnolor.tg.iap.noads";

    #region UNITY MONO METHODS

    void Awake()
    {
        if (instance == null) instance = this;
        else { Destroy(gameObject); return; }

        DontDestroyOnLoad(this.gameObject);
    }

    void Start()
    {
        dm = DataManager.instance;
        BuildConfiguration();
    }

    #endregion

    #region PUBLIC METHODS

    public float GetNumberPriceForCoinsInApp(int coinsInAppIndex)
    {
        return GetNumberPriceForProductID(kCoinsIAPProductIDPrefix + coinsInAppIndex.ToString());
    }

    public float GetNumberPriceForAdsInApp()
    {
        return GetNumberPriceForProductID(kAdsIAPProductIDPrefix);
    }

    public string GetISOForCoinsInApp(int coinsInAppIndex)
    {
        return GetISOPriceForProductID(kCoinsIAPProductIDPrefix + coinsInAppIndex.ToString());
    }

    public string GetPriceForCoinsInApp(int coinsInAppIndex)
    {
        return GetPriceForProductID(kCoinsIAPProductIDPrefix + coinsInAppIndex.ToString());
    }

    public string GetPriceForAdsInApp()
    {
        return GetPriceForProductID(kAdsIAPProductIDPrefix);
    }

    public float GetNumberPriceForOfferInApp(int offerInAppIndex)
    {
        return GetNumberPriceForProductID(kOfferIAPProductIDPrefix + offerInAppIndex.ToString());
    }

    /// <summary>
    /// Scales the coin count up by the discount and rounds up to a multiple of 5. For example, 100
    /// coins at 0.25 gives 133.33, rounded to 133, units 3, so 135; at 0.4 it gives 167, units 7,
    /// so 170. A value ending in 0 or 5 is kept.
    /// </summary>
    public int CalcCoinsNumberBySpecialOfferDiscount(int standartCoinsNumber, float discount)
    {
        float tempNubmer = (float)standartCoinsNumber / (1 - discount);
        int numberToRound = Mathf.RoundToInt(tempNubmer);
        int decades = numberToRound / 10;
        int units = numberToRound % 10;

        if (units > 5 && units <= 9)
        {
            decades++;
            numberToRound = decades * 10;
        }
        else if (units <= 5 && units >= 1)
        {
            numberToRound = decades * 10 + 5;
        }

        return numberToRound;
    }

    public void RestorePurchases()
    {
        NotifyIAPNeedToHideScreen();
        // Uses the Apple extension, so it needs OnInitialized to have set _extensions; the screen
        // stays hidden until the restore callback runs.
        _extensions.GetExtension<IAppleExtensions>()
            .RestoreTransactions((result) =>
                {
                    if (result)
                    {
                        // This does not mean anything - result is false if transactions are restored
                        // and they are zero. Either does not indicate the state of the user's
                        // validation.
                        Log.Red("InAppManager: Success restoration");
                    }
                    else
                    {
                        Log.Red("InAppManager: Failed restoration");
                        // Restoration failed.
                    }

                    NotifyIAPNeedToUnHideScreen();
                });
    }

    public void BuyCoinsByInAppIndex(int coinsInAppIndex)
    {
        if (!InfoRecieved)
        {
            return;
        }

        BuyItem(_controller.products.WithID(kCoinsIAPProductIDPrefix + coinsInAppIndex.ToString()));
    }

    public void BuyOfferByInAppIndex(int offerInAppIndex)
    {
        if (!InfoRecieved)
        {
            return;
        }

        BuyItem(_controller.products.WithID(kOfferIAPProductIDPrefix + offerInAppIndex.ToString()));
    }

    public void BuyAdsByInApp()
    {
        if (!InfoRecieved)
        {
            return;
        }

        BuyItem(_controller.products.WithID(kAdsIAPProductIDPrefix));
    }

    #endregion

    #region PURCHASING CALLBACKS    

    /// <summary>
    /// Grants the reward for a verified product, choosing the branch by which prefix the ID
    /// contains, checked in the order coins, offer, ads. Outside debug builds each branch logs the
    /// purchase and, when IAPCheckStrengthDroid is above 1, also registers it with ParseManager.
    /// </summary>
    void BuyProduct(Product product)
    {
        _lastProduct = product;

        string productID = product.definition.id;


        Log.Red("PID");


        if (productID.Contains(kCoinsIAPProductIDPrefix))
        {
            if (!Debug.isDebugBuild)
            {
                LogPurchase(product);
            }
            if (!Debug.isDebugBuild && dm.IAPCheckStrengthDroid > 1)
            {
                ParseManager.instance.RegisterPurchase((float) product.metadata.localizedPrice,
                    product.metadata.isoCurrencyCode, productID);
            }

            // Takes everything after the prefix as the index: the coins prefix plus 2 yields 2,
            // which Int32.Parse turns into the index for PurchaseCoins; a non-numeric remainder
            // makes Parse throw.
            string cIndex = productID.Substring(kCoinsIAPProductIDPrefix.Length,
                productID.Length - kCoinsIAPProductIDPrefix.Length);

            dm.LogEventWithParams(LogKeys.CoinsBuyComplete, cIndex);

            int finalCoinIndex = Int32.Parse(cIndex);

            PurchaseCoins(finalCoinIndex);
        }
        else if (productID.Contains(kOfferIAPProductIDPrefix))
        {
            if (!Debug.isDebugBuild)
            {
                LogPurchase(product);
            }
            if (!Debug.isDebugBuild && dm.IAPCheckStrengthDroid > 1)
            {
                ParseManager.instance.RegisterPurchase((float) product.metadata.localizedPrice,
                    product.metadata.isoCurrencyCode, productID);
            }

            string oIndex = productID.Substring(kOfferIAPProductIDPrefix.Length,
                productID.Length - kOfferIAPProductIDPrefix.Length);

            dm.LogEventWithParams(LogKeys.OfferBuyComplete, oIndex);

            int finalOfferIndex = Int32.Parse(oIndex);

            PurchaseOffer(finalOfferIndex);
        }
        else if (productID.Contains(kAdsIAPProductIDPrefix))
        {
            if (!Debug.isDebugBuild)
            {
                LogPurchase(product);
            }
            if (!Debug.isDebugBuild && dm.IAPCheckStrengthDroid > 1)
            {
                ParseManager.instance.RegisterPurchase((float) product.metadata.localizedPrice,
                    product.metadata.isoCurrencyCode, productID);
            }
            dm.LogEvent(LogKeys.AdsBuyComplete);
            // Marks the user as paying before notifying listeners of ad removal.
            dm.userPaying = true;
            if (OnBoughtAds != null)
            {
                OnBoughtAds();
            }
        }
    }

    /// <summary>
    /// Confirming ends the pending transaction so the store stops delivering it, but nothing is
    /// granted.
    /// </summary>
    public void OnVerifyFail(Product product)
    {
        _controller.ConfirmPendingPurchase(product);
        NotifyIAPNeedToUnHideScreen();
    }

    public void OnVerifySuccess(Product product)
    {
        // Confirmed before the reward is granted, so the transaction is closed even if granting
        // throws.
        _controller.ConfirmPendingPurchase(product);
        Log.Red("InAppManager: Purchasing after validate");
        _lastProduct = product;
        BuyProduct(product);
        NotifyIAPNeedToUnHideScreen();
    }

    /// <summary>
    /// The purchase is not confirmed here, so it stays pending with the store.
    /// </summary>
    public void OnVerifyServerError(Product product)
    {
        NotifyIAPNeedToUnHideScreen();
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _controller = controller;
        _extensions = extensions;
        _infoRecieved = true;
        Debug.Log("InAppManager: Init OK");


        // Deferred purchases, such as those awaiting approval, are only written to the console.
        extensions.GetExtension<IAppleExtensions>().RegisterPurchaseDeferredListener((product) =>
        {
            Console.WriteLine(product.definition.id);
        });

        _builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("InAppManager: Initialization error!");
    }

    /// <summary>
    /// Always returns Pending, so no purchase is completed here; completion waits for
    /// ConfirmPendingPurchase in a verify callback. A product whose ID matches none of the three
    /// prefixes is neither verified nor confirmed and stays pending.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        Log.Red("InAppManager: Processing incoming purchase");
        Product product = e.purchasedProduct;
        ReceiptInfo receiptInfo = JsonUtility.FromJson<ReceiptInfo>(product.receipt);
        string payload = receiptInfo.Payload;

        if (
            product.definition.id.Contains(kCoinsIAPProductIDPrefix) ||
            product.definition.id.Contains(kOfferIAPProductIDPrefix) ||
            product.definition.id.Contains(kAdsIAPProductIDPrefix)
        )
        {
            Log.Red("InAppManager: Validating purchase, Starting server verifier");
            Debug.Log("InAppManager: Validating purchase, Starting server verifier");
            // The verification strength comes from dm.IAPCheckStrengthDroid, cast directly to the
            // verifier's enum.
            _verifier.VerifyPurchaseAndroidGoogle(product,
                new InAppVerifier.VerifySuccess(OnVerifySuccess),
                new InAppVerifier.VerifyFail(OnVerifyFail),
                new InAppVerifier.VerifyServerError(OnVerifyServerError),
                (InAppVerifier.VerificationStrenght) dm.IAPCheckStrengthDroid
            );
        }

        Log.Red("InAppManager: Purchase pending for check");
        return PurchaseProcessingResult.Pending;
    }

    public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
    {
        Log.Red("InAppManager: Error purchasing: " + p.ToString());
        NotifyIAPNeedToUnHideScreen();
        if (OnPurchaseFailedAction != null)
        {
            OnPurchaseFailedAction();
        }
    }

    #endregion

    #region PRIVATE METHODS

    /// <summary>
    /// Field names match the keys of the Unity IAP receipt JSON, which JsonUtility maps by name.
    /// </summary>
    [Serializable]
    public class ReceiptInfo
    {
        public string Store;
        public string TransactionID;
        public string Payload;
    }

    /// <summary>
    /// Before initialization the price helpers return fixed defaults: 0, an empty ISO code, or the
    /// dollar sign.
    /// </summary>
    float GetNumberPriceForProductID(string productID)
    {
        if (_controller != null)
        {
            return (float) _controller.products.WithID(productID).metadata.localizedPrice;
        }

        return 0.0f;
    }

    string GetISOPriceForProductID(string productID)
    {
        if (_controller != null)
        {
            return _controller.products.WithID(productID).metadata.isoCurrencyCode;
        }

        return string.Empty;
    }

    string GetPriceForProductID(string productID)
    {
        if (_controller != null)
        {
            return _controller.products.WithID(productID).metadata.localizedPriceString;
        }

        return kDefaultPriceString;
    }

    /// <summary>
    /// The screen is hidden first; it is only shown again by a verify callback or OnPurchaseFailed.
    /// </summary>
    void BuyItem(Product product)
    {
        NotifyIAPNeedToHideScreen();
        _controller.InitiatePurchase(product);
    }

    private void PurchaseCoins(int coinsInAppIndex)
    {
        // allCoinsAmmount is indexed by the same number that ends the coins product ID.
        int newCoinsAmmount = dm.allCoinsAmmount[coinsInAppIndex];
        dm.curCoins += newCoinsAmmount;
        if (OnBoughtCoins != null)
        {
            OnBoughtCoins(newCoinsAmmount);
        }
    }

    /// <summary>
    /// Finds the SpecialOffer entry whose OfferLvl equals the index plus 1 and reads its OfferStr,
    /// a list of kind-amount items separated by '|'. For example, 'coin-500|box-2' adds 500 to
    /// curCoins and reports 2 boxes. With no matching entry the string stays empty, no item
    /// matches, and the event reports zeros.
    /// </summary>
    private void PurchaseOffer(int offerInAppIndex)
    {
        string offerContent = string.Empty;
        for (int i = 0; i < dm.SpecialOffer.Count; i++)
        {
            if ((int)dm.SpecialOffer[i]["OfferLvl"] == (offerInAppIndex + 1))
            {
                offerContent = dm.SpecialOffer[i]["OfferStr"] as string;
                break;
            }
        }
        int newCoinsAmmount = 0;
        int newBoxesAmmount = 0;
        string[] content = offerContent.Split('|');
        for (int i = 0; i < content.Length; i++)
        {
            string[] itemContent = content[i].Split('-');
            if (itemContent[0] == "coin")
            {
                newCoinsAmmount = int.Parse(itemContent[1]);
                // Each coin item is added to curCoins, but only the last one's amount is kept for
                // the event.
                dm.curCoins += newCoinsAmmount;
            }
            else if (itemContent[0] == "box")
            {
                newBoxesAmmount = int.Parse(itemContent[1]);
            }
        }
        if (OnBoughtOffer != null)
        {
            OnBoughtOffer(newCoinsAmmount, newCoinsAmmount, newBoxesAmmount);
        }
    }

    /// <summary>
    /// Registers coin products with indices 0 to 2 as consumables and the ads product as
    /// non-consumable; initialization is asynchronous and ends in OnInitialized or
    /// OnInitializeFailed.
    /// </summary>
    private void BuildConfiguration()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        for (int i = 0; i < 3; i++)
        {
            builder.AddProduct(kCoinsIAPProductIDPrefix + i.ToString(), ProductType.Consumable);
        }
        builder.AddProduct(kAdsIAPProductIDPrefix, ProductType.NonConsumable);
        UnityPurchasing.Initialize(this, builder);
    }

    void LogPurchase(Product p)
    {
        string currency = p.metadata.isoCurrencyCode;
        float price = (float) p.metadata.localizedPrice;
        // The reported price is 70 percent of the localized price, so 1.99 becomes 1.393, sent to
        // Facebook with the current coin count.
        price *= 0.7f;

        var parameters = new Dictionary<string, object>();
        parameters["curCoins"] = dm.curCoins;

        FB.LogPurchase(price, currency, parameters);

        Dictionary<string, string> afParams = new Dictionary<string, string>();
        afParams.Add("af_currency", currency);
        afParams.Add("af_revenue", price.ToString());
        afParams.Add("af_quantity", "1");
    }

    private void NotifyIAPNeedToHideScreen()
    {
        Log.Red("InAppManager: Hiding screen");
        if (OnNeedToHideScreen != null)
        {
            OnNeedToHideScreen();
        }
    }

    private void NotifyIAPNeedToUnHideScreen()
    {
        Log.Red("InAppManager: Unhiding screen");
        if (OnNeedToUnHideScreen != null)
        {
            OnNeedToUnHideScreen();
        }
    }

    #endregion
}
