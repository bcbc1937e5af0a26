/*
 * Builds the QP store page: one QpStoreItem button per IAP product, plus an offerwall button first
 * when the flag or A/B toggle enables it. A click on a button with no product opens the offerwall.
 * A click on a product locks this page and its parent overlay, shows a processing popup,
 * subscribes to IapManager's Finished and Cancelled events, and starts the purchase. Exactly one
 * of the two completion handlers then unsubscribes both events. Success sends tracking and
 * analytics and pops the overlay. Failure or cancel reopens the page through RestoreOnNoPurchase.
 */
using UnityEngine;
using System.Collections.Generic;

public class QpStoreOverlayPage : OverlayPage
{
	#region Constants
	private const string kPrefabPath = "UI/Overlays/StorePages/QpStoreOverlayPage";

	#endregion // Constants
	#region Variables

	private TickShared.ClientUnitStats _unitStats;

	[SerializeField] private UIGrid _grid;
	[SerializeField] private UIAnchor _bottomAnchor;
	[SerializeField] private UIAnchor _topAnchor;
	[SerializeField] private UISprite[] _gradients;

	private int _activeTabIndex = 0;
	private int _prePurchaseQp;
	/// <summary>
	/// This is base plus bonus of the product last clicked, or 0 when no product has been selected
	/// yet.
	/// </summary>
	private int _productQpTotal { get { return (_product != null) ? _product.BaseQuantity + _product.BonusQuantity : 0; } }
	private List<GameObject> _buttons;
	private ProcessingPopup _processingPopup;

	private IapProduct _product;

	#endregion // Variables

	#region Overlay Implementation

	public override bool ShouldShowBackButton()
	{
		return false;
	}

	#endregion // Overlay Implementation

	#region Public Methods

	public static QpStoreOverlayPage Create()
	{
		var prefab = Resources.Load(kPrefabPath) as GameObject;
		var page = (Instantiate(prefab) as GameObject).GetComponent<QpStoreOverlayPage>();
		return page;
	}

	/// <summary>
	/// This static overload is separate from the private three-argument instance overload below.
	/// The purchase flow calls the instance one, which needs _product to be set.
	/// </summary>
	public static void SendAnalyticsEvent(string clickedFrom, int count=0)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>()
		{
			{"click_from"       ,clickedFrom},
			{"iap_count"        ,count},
		};

		Analytics.SendEvent("Store: Buy Currency", properties);
	}
	#endregion //Public Methods

	#region MonoBehaviour

	protected virtual void Start()
	{
		_topAnchor.depthOffset -= 0.1f;
		_bottomAnchor.depthOffset -= 0.1f;

		_buttons = new List<GameObject>();
		List<IapProduct> products = IapManager.Products;

		// The config flag counts only when it exists and is true. An existing A/B toggle then
		// overrides it either way, so a true flag with a false toggle leaves the offerwall off.
		bool bOfferwallEnabled = FlagConf.ContainsFlag("offers.hooks.qp_purchase") && FlagConf.GetBooleanFlag("offers.hooks.qp_purchase");
		if (AbTestManager.ContainsToggle("offers.hooks.qp_purchase"))
		{
			bOfferwallEnabled = AbTestManager.GetBooleanToggle("offers.hooks.qp_purchase");
		}

		if (bOfferwallEnabled)
		{
			// The offerwall button gets a null Product, and HandleOnClick relies on that null to
			// tell it apart from real products.
			var offerwallButtonPrefab = Resources.Load("UI/Overlays/StorePages/QpStoreItem") as GameObject;
			var offerwallButton = NGUITools.AddChild(_grid.gameObject, offerwallButtonPrefab);
			QpStoreItem offerwallStoreItem = offerwallButton.GetComponent<QpStoreItem>();
			offerwallStoreItem.Product = null;
			UIEventListener.Get(offerwallButton.gameObject).onClick += HandleOnClick;
			_buttons.Add(offerwallButton);
		}

		foreach (IapProduct product in products)
		{
			var button = NGUITools.AddChild(_grid.gameObject, (Resources.Load("UI/Overlays/StorePages/QpStoreItem") as GameObject));
			QpStoreItem item = button.GetComponent<QpStoreItem>();
			item.Product = product;
			UIEventListener.Get(button.gameObject).onClick += HandleOnClick;
			_buttons.Add(button);
		}

		// Each gradient is stretched to the full local UI width. On mobile its height is also
		// halved.
		foreach (var gradient in _gradients)
		{
			Vector3 localScale = gradient.transform.localScale;

			localScale.x = Coords.LocalUiWidth;

			if (UI.IsForMobile)
			{
				localScale.y /= 2;
			}

			gradient.transform.localScale = localScale;
		}

		// This asks the grid to lay out the buttons that were added above.
		_grid.repositionNow = true;
	}

	protected virtual void OnDestroy()
	{
		foreach (GameObject button in _buttons)
		{
			UIEventListener.Get(button.gameObject).onClick -= HandleOnClick;	
		}
	}

	#endregion // Monobehaviour

	#region Event Handlers

	/// <summary>
	/// The click is ignored while the page is inactive, which is also the state throughout a
	/// pending purchase.
	/// </summary>
	void HandleOnClick(GameObject clickedObject)
	{
		if(!IsActive) 
		{ 
			return;
		}

		QpStoreItem item = clickedObject.GetComponent<QpStoreItem>();
		_product = item.Product;

		if (_product == null)
		{
			OfferwallManager.ShowOfferwall();
			return;
		}

		// Deactivating this page and its parent blocks further clicks until RestoreOnNoPurchase or
		// the success path runs.
		IsActive = false;
		ParentOverlay.IsActive = false;

		_processingPopup = ProcessingPopup.AddProcessingPopupToUIAtPosition(_bottomAnchor.gameObject, new Vector2(0.0f, 73.0f));
		
		// Both handlers subscribe on every purchase and unsubscribe in whichever completion
		// handler fires, so each purchase is handled once.
		IapManager.Finished += HandleIAPFinished;
		IapManager.Cancelled += HandleIAPCancelled;

		// The balance is taken before buying so that success events can report the old balance
		// plus the product total.
		_prePurchaseQp = Preferences.Qp;
		SendAnalyticsEvent("Store: Buy QP", _prePurchaseQp, null);
		IapManager.PurchaseItem(_product.Id);
	}

	void HandleIAPFinished(bool success, string error, string debugString)
	{				
		IapManager.Finished -= HandleIAPFinished;
		IapManager.Cancelled -= HandleIAPCancelled;

		if (success)
		{
			string skuId = _product.Id;
			// Both this double.Parse and the int.Parse below expect the text after the last '.' of
			// the product Id to be numeric. For example, an Id ending in ".500" yields 500 for
			// both; any other suffix throws.
			MobileAppTracking.TrackInAppPurchase(skuId, double.Parse(skuId.Substring(skuId.LastIndexOf(".") + 1)), 1, "USD");
			SendAnalyticsEvent("Store: Buy QP Success", _prePurchaseQp + _productQpTotal, error + " : " + debugString);
			int qpPurchased = int.Parse(_product.Id.Substring(_product.Id.LastIndexOf(".") + 1));

			Preferences.TotalSpend += qpPurchased;
			Analytics.IncrementProfileProperty("Total Spend", qpPurchased);
			Dictionary<string, object> transaction = new Dictionary<string, object>();
			// The timestamp is written as a UTC ISO-8601 string, for example 2000-01-01T12:00:00Z.
			transaction.Add("$time", System.DateTime.UtcNow.ToString("yyyy-MM-dd\\THH:mm:ss\\Z"));
			transaction.Add("$amount", (int)qpPurchased);
			Analytics.AppendProfileProperty("$transactions", transaction);

			ToastManager.ShowMessage("success_icon", "toast_buy_qp_success");
			OverlayManager.PopOverlay();
		}
		else
		{
			SendAnalyticsEvent("Store: Buy QP Fail", _prePurchaseQp, error + " : " + debugString);
			ToastManager.ShowMessage ("notification_error_img", error);
			RestoreOnNoPurchase();
		}
	}
	
	void HandleIAPCancelled()
	{
		IapManager.Finished -= HandleIAPFinished;
		IapManager.Cancelled -= HandleIAPCancelled;
		
		RestoreOnNoPurchase();
		SendAnalyticsEvent("Store: Buy QP Canceled", _prePurchaseQp, null);
	}

    #endregion // Event Handlers

    #region Private Methods

    /// <summary>
    /// This undoes the locking done in HandleOnClick. It relies on _processingPopup having been
    /// created there.
    /// </summary>
    private void RestoreOnNoPurchase()
    {
        ParentOverlay.IsActive = true;
        IsActive = true;
        Destroy(_processingPopup.gameObject);
    }

    #endregion // Private Methods
	
	#region Analytics Methods

	/// <summary>
	/// Each event carries the current product's SKU, price and QP total. An error entry is added
	/// only when the caller passes one.
	/// </summary>
	private void SendAnalyticsEvent(string eventName, int qpBalance, string error)
	{
		Dictionary<string, object> properties = new Dictionary<string, object>()
		{
			{"sku"          ,_product.Id},
			{"price"        ,_product.Price},
			{"amount"       ,_productQpTotal},
			{"qp_balance"   ,qpBalance},
		};
		if (error != null)
		{
			properties.Add("error", error);
		}

		Analytics.SendEvent(eventName, properties);
	}

	#endregion // Analytics Methods
}
