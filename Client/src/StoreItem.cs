/*
 * Shows one unit as a store tile, built on UnitItem. When the unit changes, it shows the unit's
 * upper-cased name, a portrait whose sprite name is the unit's object name plus a size suffix for
 * mobile or desktop, and its tier, then refreshes the prices. Clicking the tile raises
 * StoreItemClicked, and clicking the quick-buy button raises BuyItemClicked. Both events pass this
 * item.
 */
using UnityEngine;
using TickShared;

public class StoreItem : UnitItem {
	#region Classes
	public delegate void StoreItemDelegate(StoreItem item);
	#endregion // Classes
	
	#region Events
	public event StoreItemDelegate StoreItemClicked;
	public event StoreItemDelegate BuyItemClicked;
	#endregion // Events
	
	#region Consts
	private const string kStoreImageSuffix = "_R312x312";
	private const string kMobileStoreImageSuffix = "_R200x190";
	
	private static string _imageSuffix {
		get {
			// Chosen on each read, so a unit object named X gets the sprite X_R200x190 on mobile
			// and X_R312x312 otherwise.
			return UI.IsForMobile ? kMobileStoreImageSuffix : kStoreImageSuffix;
		}
	}
	#endregion // Consts
	
	#region Properties
	public override Vector2 Size {
		// Takes the x and y of the size object's local scale. Converting to Vector2 drops z.
		get { return _sizeObject.transform.localScale; }
	}	
	#endregion // Properties
	
	#region Exposed vars
	[SerializeField] private UISprite _itemSprite;
	[SerializeField] private TierSprite _tierIndicator;
	[SerializeField] private UILabel _battlePointsLabel;
	[SerializeField] private UILabel _quarkPointsLabel;
	[SerializeField] private UIImageButton _quickBuyButton;
	[SerializeField] private GameObject _sizeObject;
	#endregion // Exposed vars
	
	#region Unity
	protected virtual void Start() {
		UIEventListener.Get(_quickBuyButton.gameObject).onClick += HandleQuickBuyClicked;
	}

	protected override void OnDestroy() {
		// The click handler is removed before the base cleanup runs.
		UIEventListener.Get(_quickBuyButton.gameObject).onClick -= HandleQuickBuyClicked;
		base.OnDestroy();
	}
	#endregion // Unity
	
	#region Event handlers
	protected override void HandleUnitUpdated(Unit updatedUnit) {
		base.HandleUnitUpdated(updatedUnit);

		if (updatedUnit.ClientStats != null) {
			_unitLabel.text = updatedUnit.ClientStats.DisplayName.ToUpper();
			_portraitSprite.spriteName = updatedUnit.ClientStats.TickObjectName + _imageSuffix;
			_tierIndicator.ChangeToUnit(updatedUnit.ClientStats);
			HandlePricingChanged();
		}
	}
	
	protected override void HandlePricingChanged() {
		if (Unit != null && Unit.ClientStats != null && Unit.ClientStats.TickObjectName != null) {
			int bpCost = PricingUpgradeConf.BpPriceOfUnit(Unit.ClientStats.TickObjectName);
			int qpCost = PricingUpgradeConf.QpPriceOfUnit(Unit.ClientStats.TickObjectName);
			// Prices show only when both are non-negative. A battle-point cost of 300 with a
			// quark-point cost of -1 hides both labels.
			bool isVisible = (bpCost >= 0) && !(qpCost < 0);
			_battlePointsLabel.gameObject.SetActive(isVisible);
			_quarkPointsLabel.gameObject.SetActive(isVisible);
			if (isVisible) {
				_battlePointsLabel.text = string.Format("[ep_icon]{0}", bpCost);
				_quarkPointsLabel.text = string.Format("[qp_icon]{0}", qpCost);
				_unitLabel.text = Unit.ClientStats.DisplayName.ToUpper();
			}
		}
	}
	#endregion // Event handlers
	
	#region Click-handling
	/// <summary>
	/// NGUI calls this by message name on a click on this object, so no listener registration is
	/// needed.
	/// </summary>
	private void OnClick() {
		if (StoreItemClicked != null) {
			StoreItemClicked(this);
		}
	}
	
	private void HandleQuickBuyClicked(GameObject clickedObject) {
		if (BuyItemClicked != null) {
			BuyItemClicked(this);
		}
	}
	#endregion // Click-handling
	
}
