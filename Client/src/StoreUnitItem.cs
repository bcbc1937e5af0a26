/*
 * Store tile for one unit, built on UnitItem. StorePanel creates it with Create, subscribes to
 * StoreItemClicked and hands it a unit. When the unit updates, HandleUnitUpdated sets the name,
 * portrait and tier and fills in the prices. Clicking the tile or its quick-buy button raises the
 * same StoreItemClicked event with this tile.
 */
using UnityEngine;


public class StoreUnitItem : UnitItem
{
	const string kPrefabPath = "UI/Store/StoreUnitItem";
	const string kStoreImageSuffix = "_R312x312";
	const string kMobileStoreImageSuffix = "_R200x190";
	public delegate void StoreItemDelegate(StoreUnitItem item);

    [SerializeField]
    private UISprite _itemSprite;
    [SerializeField]
    private TierSprite _tierIndicator;
    [SerializeField]
    private UILabel _battlePointsLabel;
    [SerializeField]
    private UILabel _quarkPointsLabel;

    public event StoreItemDelegate StoreItemClicked;	
	
	[SerializeField]
	private UIImageButton _quickBuyButton;
	
	[SerializeField]
	private GameObject _sizeObject;
	
	/// <summary>
	/// Taken from a sizing object's local scale; StorePanel uses it as the grid cell size.
	/// </summary>
	public override Vector2 Size { get { return _sizeObject.transform.localScale; } }

    /// <summary>
    /// Portrait sprites are looked up by unit name plus a size suffix, the smaller one on mobile.
    /// </summary>
    private static string _imageSuffix { get { return UI.IsForMobile ? kMobileStoreImageSuffix : kStoreImageSuffix; } }

	public static StoreUnitItem Create(UIGrid parent)
	{
        GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
        GameObject instantiated = (GameObject)Object.Instantiate(prefab);
		StoreUnitItem unitItem = instantiated.GetComponent<StoreUnitItem>();
		unitItem.transform.parent = parent.transform;
		unitItem.transform.localScale = prefab.transform.localScale;
		unitItem.transform.localPosition = Vector3.zero;
		
		return unitItem;
	}

	protected virtual void Start()
	{
		UIEventListener.Get(_quickBuyButton.gameObject).onClick += HandleBuyButtonClicked;
	}
	
	protected override void OnDestroy()
	{
		UIEventListener.Get(_quickBuyButton.gameObject).onClick -= HandleBuyButtonClicked;
		base.OnDestroy();
	}
	
	protected override void HandleUnitUpdated(Unit updatedUnit)
	{
		base.HandleUnitUpdated(updatedUnit);
		
		if (updatedUnit.ClientStats != null)
		{
			_unitLabel.SetFormat(Unit.GetDisplayName(updatedUnit.ClientStats));
			// For example, a unit named Knight on mobile uses the sprite Knight_R200x190.
			_portraitSprite.spriteName = updatedUnit.ClientStats.TickObjectName + _imageSuffix;
			_tierIndicator.ChangeToUnit(updatedUnit.ClientStats);
			HandlePricingChanged();
		}
	}

    protected override void HandlePricingChanged()
    {
	
        // No label changes until a unit with stats and a name is set.
        if (Unit != null && Unit.ClientStats != null && Unit.ClientStats.TickObjectName != null)
        {
            int epPrice = PricingUpgradeConf.BpPriceOfUnit(Unit.ClientStats.TickObjectName);
            int qpPrice = PricingUpgradeConf.QpPriceOfUnit(Unit.ClientStats.TickObjectName);

            // cannot display a unit that costs -1 battle points
            bool showUnit = (epPrice >= 0 && qpPrice >= 0);

            // Either price being negative hides both price labels together; the name label is
            // refreshed only when both are shown.
            _battlePointsLabel.gameObject.SetActive(showUnit);
            _quarkPointsLabel.gameObject.SetActive(showUnit);
			
            if (showUnit)
            {
                _battlePointsLabel.SetFormat("{0}{1}", "[ep_icon]", epPrice);
                _quarkPointsLabel.SetFormat("{0}{1}", "[qp_icon]", qpPrice);
                _unitLabel.SetFormat(Unit.GetDisplayName(Unit.ClientStats));
            }
        }
    }

	private void OnClick()
	{
		if (StoreItemClicked != null)
		{
			StoreItemClicked(this);   
		}
	}
	
	private void HandleBuyButtonClicked(GameObject clickedObject)
	{
		if (StoreItemClicked != null)
		{
			StoreItemClicked(this);
		}
	}
}
