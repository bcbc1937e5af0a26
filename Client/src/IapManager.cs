using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IapManager : MonoBehaviour {
    public delegate void PurchaseFinished(bool success, string error, string debugString);
    public delegate void PurchaseCancelled();
    
    // Completed initially, but then event based
    private static event PurchaseFinished _finished;
    private static event PurchaseCancelled _cancelled;
    public static event PurchaseFinished Finished {
        add { IapManager._finished += value; }
        remove { IapManager._finished -= value; }
    }
    public static event PurchaseCancelled Cancelled {
        add { IapManager._cancelled += value; }
        remove { IapManager._cancelled -= value; }
    }
    
    private const float kIapTimeout = 90f;
    private static Dictionary<string, IapProduct> _products;
    private static List<string> _iapOrder;
    private static IapManager _instance;
    
    private enum IapStep {
        NotPurchasing,
        PurchaseInitialized,
        MakingPurchase,
        SendingReceipt,
    }
    
    // Used for server responses
    // In case the server responds with an error (i.e. duplicate),
    // we use this to remove the receipt so we do not resend it.
    private static List<string> _processedReceipts;
    // We do the same with data because the duplicate detection
    // can be done with receipt and data.
    private static List<string> _processedData;
    // this is to make it easier to debug which step we failed on
    private static IapStep _currentStep;

    private static bool _isShowingNativePurchasePopup;
    public static bool IsShowingNativePurchasePopup
    {
        get { return _isShowingNativePurchasePopup; }
    }

    public static List<IapProduct> Products {
        get {
            List<IapProduct> validProducts = new List<IapProduct>();
            // Order comes from server config and prices from the store; a product missing either
            // is skipped, so the list is empty until both have arrived.
            if (_iapOrder.Count == 0) {
                              return validProducts;
            } else {
                              foreach (string sku in _iapOrder) {
                    IapProduct product;
                    // Price is only set from the market, so server-only products stay hidden.
                    if (_products.TryGetValue(sku, out product) && product.Price != null) {
                                              validProducts.Add(product);
                    }
                }
                              return validProducts;
            }
        }
    }
    
    public static void PurchaseItem(string id) {        
        // Purchases are refused during a match and reported through Finished with an error key.
        if (!MatchManager.InMatch) {
            PurchasableItem item = Unibiller.GetPurchasableItemById(id);
            if (item != null) {
                // Stop queueing for matches so we don't get disconnected
                MatchManager.ExitMatchQueue();
                // Kick-off timeout for purchase flow
                _instance.StartCoroutine("IapTimeout");
                _isShowingNativePurchasePopup = true;
                // Set step
                _currentStep = IapStep.PurchaseInitialized;
                Unibiller.initiatePurchase(item);
            } else if (_finished != null) {
                // If things go wrong.
                _finished(false, "toast_iap_no_item", _currentStep.ToString());
            }
        } else if (_finished != null) {
            _finished(false, "toast_iap_entering_match", _currentStep.ToString());
        }
    }
    
    
	protected void Awake () {
        _instance = this;
        _iapOrder = new List<string>();
        _products = new Dictionary<string, IapProduct>();
        _processedReceipts = new List<string>();
        _processedData = new List<string>();
        _currentStep = IapStep.NotPurchasing;
    }
    
    protected void Start () {
        GameSocket.FrameReceived += HandleFrameReceived;
        ConfigManager.ConfigChanged += HandleConfigChanged;
        // Fired right after subscribing so a config that is already loaded fills the product order
        // at once.
        ConfigManager.Fire(ConfigKey.IapConf);
        AuthenticationManager.AuthenticationChanged += HandleAuthenticationChanged;
        Unibiller.onBillerReady += OnInitialised;
        Unibiller.onPurchaseComplete += OnPurchased;
        Unibiller.onPurchaseFailed += OnPurchaseFailed;
        Unibiller.onPurchaseCancelled += OnPurchaseCancelled;
        Unibiller.Initialise();
    }

    protected void OnDestroy() {
        GameSocket.FrameReceived -= HandleFrameReceived;
        ConfigManager.ConfigChanged -= HandleConfigChanged;
        AuthenticationManager.AuthenticationChanged -= HandleAuthenticationChanged;
        Unibiller.onBillerReady -= OnInitialised;
        Unibiller.onPurchaseComplete -= OnPurchased;
        Unibiller.onPurchaseFailed -= OnPurchaseFailed;
        Unibiller.onPurchaseCancelled -= OnPurchaseCancelled;
    }
    
    private void HandleConfigChanged(List<ConfigKey> changedConfigs) {
        if (changedConfigs.Contains(ConfigKey.IapConf)) {
            IapConfigValue conf = ConfigManager.GetConfig(ConfigKey.IapConf) as IapConfigValue;
            if (conf != null && conf.Value != null) {
                List<TickApi.IapProduct> products = (List<TickApi.IapProduct>) conf.Value;
                // Order is rebuilt from scratch, but old products stay in the dictionary so market
                // prices are kept.
                _iapOrder.Clear();
                foreach (TickApi.IapProduct serverData in products) {
                    IapProduct product = null;
                    if (!_products.TryGetValue(serverData.Sku, out product)) {
                        product = new IapProduct();
                        _products[serverData.Sku] = product;
                    }
                    product.ModifyProductFromServer(serverData);
                    // Uses Id, which was just set from the Sku, so it matches the dictionary key.
                    _iapOrder.Add(product.Id);
                }
            }
        }
    }
    
    private void HandleAuthenticationChanged(bool isAuthenticated) {
        if (isAuthenticated) {
            string[] receipts = Preferences.Receipts;
            string[] purchursesData = Preferences.PurchasesData;
            for (int i = 0; i < receipts.Length; i++) {
                // Receipts and purchase data are paired by position; data is only stored when not
                // empty, so a shorter data array falls back to an empty string, and pairs can
                // shift if an earlier purchase had no data.
                SendReceipt(receipts[i], (purchursesData.Length > i) ? purchursesData[i] : string.Empty);
            }
        }
    }
    
    private void HandleFrameReceived(TickApi.ServerOutbound frame) {
        // Only successful module responses are handled; any other response leaves the timeout
        // running until it fires.
        if ((frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickIap) &&
            (frame.TickIap.Response == TickApi.TickIap.ResponseEnum.Success)) {
            // Stop timeout
            StopCoroutine("IapTimeout");
            // ClientIndex echoes the position this receipt got in _processedReceipts when it was
            // sent, so the same index finds both the receipt and its data to drop from storage.
            int index = (int)frame.TickIap.SubmitPurchase.ClientIndex;
            // Guarded because the lists start empty on every Awake, so an index from an earlier
            // session may fall outside them.
            if (index < _processedReceipts.Count) {
                Preferences.RemoveReceipt(_processedReceipts[index]);
            }
            if (index < _processedData.Count) {
                Preferences.RemovePurchaseData(_processedData[index]);
            }
            if (frame.TickIap.SubmitPurchase.Result) {
                // Completed.
                if (_finished != null) {
                    _finished(true, null, null);
                }
                // Refresh user info to get new amount of gold
                GameSocket.Send(RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.RetrieveStats));
            } else if (_finished != null) {
                // Something went wrong.
                _finished(false, GenerateServerErrorText(frame.TickIap.SubmitPurchase.Error), _currentStep.ToString());
            }
            // Reset after reporting, so the step passed to listeners above is the one that was
            // active.
            _currentStep = IapStep.NotPurchasing;
        }
    }

    private string GenerateServerErrorText(TickApi.SubmitPurchaseResponse.ErrorEnum error) {
        switch (error) {
        case TickApi.SubmitPurchaseResponse.ErrorEnum.BadMarket:
            return "toast_submit_purchase_bad_market";
        case TickApi.SubmitPurchaseResponse.ErrorEnum.DuplicateReceipt:
            return "toast_submit_purchase_duplicate_receipt";
        case TickApi.SubmitPurchaseResponse.ErrorEnum.InvalidReceipt:
            return "toast_submit_purchase_invalid_receipt";
        }
        return "toast_submit_purchase_error";
    }

    // Called after Unibiller.Initialise() completes, and we are ready to go.
    // This function happens asynchronously. This procedures runs after
    // billing services have been initialzed.
    private void OnInitialised(UnibillState result) {
        // Any state but a critical error still loads items and their prices.
        if (result != UnibillState.CRITICAL_ERROR) {
            PurchasableItem[] items = Unibiller.AllPurchasableItems;
            if (items.Length > 0) {
                foreach(PurchasableItem buyable in Unibiller.AllPurchasableItems) {
                    IapProduct product = null;
                    if (!_products.TryGetValue(buyable.Id, out product)) {
                        product = new IapProduct();
                        _products[buyable.Id] = product;
                    }
                    product.ModifyProductFromMarket(buyable);
                }
            }
        }
    }
    
    // Called after purchase is successfully completed.
    // Note that, if there were any errors we would
    // have gotten it in one of the other callbacks.
    private void OnPurchased(PurchasableItem item) {
        // Popup is closing so set popup property to false
        _isShowingNativePurchasePopup = false;
        // Cancel timeout because the game should revert to a playable, non-buggy state
        StopCoroutine("IapTimeout");
        // Starting timeout because past observation of funky Unibill behaviors
        // indicates there is something in the call stack that may not finish.
        StartCoroutine("IapTimeout");
        
        Unibill.Purchase[] receipts = Unibiller.GetAllPurchaseReceipts(item);
        if (receipts.Length > 0) {
            // 'item' may have purchased multiple times on Android,
            // so the only way of recovering the most recent purchase is to look at the
            // actual 'receipts' returned by unibill.
            Unibill.Purchase receipt = receipts[(receipts.Length - 1)];
            // Save the most recent receipt to processing it even if app goes into background
            string rawReceipt = receipt.receipt;
            // Saved before sending so the receipt survives the app closing and is resent after the
            // next login.
            Preferences.AddReceipt(rawReceipt);
            if (!string.IsNullOrEmpty(receipt.purchaseData)) {
                Preferences.AddPurchaseData(receipt.purchaseData);
            }
            _currentStep = IapStep.SendingReceipt;
            SendReceipt(rawReceipt, receipt.purchaseData);
        } else {
            if (_finished != null) {
                // Means that unibill must have changed their API.
                _finished(false, "toast_iap_no_receipt", _currentStep.ToString());
            }
            _currentStep = IapStep.NotPurchasing;
        }
    }
    
    private void OnPurchaseFailed(PurchasableItem item) {
        // Popup is closing so set popup property to false
        _isShowingNativePurchasePopup = false;
        // Cancel timeout because the game should revert to a playable, non-buggy state
        StopCoroutine("IapTimeout");
        if (_finished != null) {
            // Finished purchase but we failed somewhere.
            // Happens when:
            // 1) Google play has a problem making the purchase
            // 2) The device has an issue.  Like insufficient disk space.
            _finished(false, "toast_iap_failed", _currentStep.ToString());
        }
        _currentStep = IapStep.NotPurchasing;
    }
    
    private void OnPurchaseCancelled(PurchasableItem item) {
        // Popup is closing so set popup property to false
        _isShowingNativePurchasePopup = false;
        // Cancel timeout because the game should revert to a playable, non-buggy state
        StopCoroutine("IapTimeout");
        if (_cancelled != null) {
            _cancelled();
        }
        _currentStep = IapStep.NotPurchasing;
    }
    
    // Sends the purchase data stored in the receipt to the server for processing.
    private static void SendReceipt(string receipt, string data) {
        TickApi.ServerInbound frame = RequestFactory.CreateIapRequest(TickApi.TickIap.FunctionEnum.SubmitPurchase);
        // The market is always sent as Google, with the receipt carried as the signature.
        frame.TickIap.SubmitPurchase.Market = TickApi.MarketEnum.Google;
        TickApi.GooglePurchase googlePurchase = new TickApi.GooglePurchase();
        googlePurchase.PurchaseSignature = receipt;
        if (!string.IsNullOrEmpty(data)) {
            googlePurchase.PurchaseData = data;
        }
        frame.TickIap.SubmitPurchase.GooglePurchase = googlePurchase;
        // The index is taken before the Add calls below, so it equals the position the receipt and
        // data are about to occupy; swapping the order would shift every index by one.
        frame.TickIap.SubmitPurchase.GooglePurchase.ClientIndex = (uint)_processedReceipts.Count;
        // Data is added even when empty, keeping _processedData aligned index for index with
        // _processedReceipts.
        _processedData.Add(data);
        _processedReceipts.Add(receipt);
        GameSocket.Send(frame);
    }
    
    /// <summary>
    /// Reports a timeout after 90 seconds unless a store callback or server response stops it
    /// first.
    /// </summary>
    private IEnumerator IapTimeout() {
        yield return new WaitForSeconds(kIapTimeout);
        // Does not clear the native popup flag.
        if (_finished != null) {
            _finished(false, "toast_iap_timed_out", _currentStep.ToString());
        }
        _currentStep = IapStep.NotPurchasing;
    }
}
