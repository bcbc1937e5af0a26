/*
 * Builds one upgrade-page column for a possible upgrade of a base unit: name, image, tier icon and
 * a price line in two currencies. Create sizes the background, stroke and image from the column
 * width and stores the base unit and upgraded stats. The click handler later uses them to open a
 * unit detail overlay or a store purchase page. Prices are the base unit's tier multiplier times
 * each base price, rounded, computed the same way in both places.
 */
using System.Collections.Generic;
using JsonFx.Json;
using TickApi;
using TickShared;
using UnityEngine;

/// This is a single column on the Upgrade page.
/// It displays the upgraded unit's stats, and can has buttons for Info and Upgrade.
public class UpgradePageColumn : MonoBehaviour
{
	private const string kPrefabPath = "UI/Overlays/UnitDetail/UpgradePageColumn";

	/// <summary>
	/// Stroke inset on each side of the column; the price label's line width subtracts it only
	/// once.
	/// </summary>
	private const float kStrokePadding = 20f;
	private const float kLabelPadding = 10f;
	
	/// <summary>
	/// Set only in Create, and read later by the click handler.
	/// </summary>
	private Unit _baseUnit;
	private ClientUnitStats _upgradedUnitStats;
	
	[SerializeField] private UISlicedSprite _backgroundRect;
	[SerializeField] private UILabel _unitNameLabel;
	[SerializeField] private UISlicedSprite _stroke;
	[SerializeField] private UnitImage _unitImage;
	[SerializeField] private TierSprite _tierIcon;
	[SerializeField] private GameObject _infoButton;
	[SerializeField] private GameObject _upgradeButton;
	[SerializeField] private UILabel _priceLabel;
	
	public static UpgradePageColumn Create(
		Unit baseUnit, ClientUnitStats upgradedUnitStats, float width, GameObject parent)
	{
		
		GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		UpgradePageColumn upgradeColumn = NGUITools.AddChild(parent, prefab).GetComponent<UpgradePageColumn>();
		
		upgradeColumn._baseUnit = baseUnit;
		upgradeColumn._upgradedUnitStats = upgradedUnitStats;

		upgradeColumn._backgroundRect.transform.localScale = upgradeColumn._backgroundRect.transform.localScale.ModifyX(width); 
		upgradeColumn._unitNameLabel.SetFormat(Unit.GetDisplayName(upgradedUnitStats));

		// Example: a 400-wide column gives a 360-wide stroke.
		float actualStrokeWidth = width - 2f * kStrokePadding;
		upgradeColumn._stroke.transform.localScale = upgradeColumn._stroke.transform.localScale.ModifyX(actualStrokeWidth); 

		float imageWidth;
		float imageHeight;

		// Determine which image size to use by the column width
		if (UI.IsForMobile && width < 350)
		{
			imageWidth = 248f;
			imageHeight = 222f;
			upgradeColumn._unitImage.ChangeToUnit(upgradedUnitStats, UnitImage.Size.R248x222);
		}
		else if (UI.IsForMobile)
		{
			imageWidth = 350f;
			imageHeight = 222f;
			upgradeColumn._unitImage.ChangeToUnit(upgradedUnitStats, UnitImage.Size.R350x222);
		}
		else if (width - 2f * kStrokePadding > 200f)
		{
			// The desktop choice compares the stroke width: a 260-wide column gives 220, over 200,
			// so the wide image is used, while a 240-wide column gives exactly 200 and falls to
			// the square one.
			imageWidth = 328f;
			imageHeight = 200f;
			upgradeColumn._unitImage.ChangeToUnit(upgradedUnitStats, UnitImage.Size.R656x400);
		}
		else
		{
			imageWidth = 200f;
			imageHeight = 200f;
			upgradeColumn._unitImage.ChangeToUnit(upgradedUnitStats, UnitImage.Size.R400x400);
		}

		// The displayed size comes from the scale set here, not from the UnitImage.Size requested,
		// e.g. 328x200 for R656x400.
		upgradeColumn._unitImage.transform.localScale = new Vector3(imageWidth, imageHeight, 1f);

		if (UI.IsForMobile  && width < 350)
		{
			Utility.UpdateUIImageButton(upgradeColumn._upgradeButton.GetComponent<UIImageButton>(),
				"button_mini_red",
				"button_mini_red",
				"button_mini_red_d");
		}

		upgradeColumn._tierIcon.ChangeToUnit(upgradedUnitStats);
		// Example: a 328-wide image puts the tier icon at x 159.
		upgradeColumn._tierIcon.transform.localPosition = upgradeColumn._tierIcon.transform.localPosition.ModifyX(imageWidth / 2f - 5f);
		upgradeColumn._upgradeButton.GetComponentInChildren<UILabel>().SetFormat(
			"unit_page_upgrade_to", Unit.GetDisplayName(upgradedUnitStats));

		// Example: a base price of 100 with a multiplier of 1.25 shows 125; Mathf.RoundToInt sends
		// halves to the even number, so 2.5 becomes 2.
		float multiplier = PricingUpgradeConf.GetUpgradeCostMultiplierForTier(baseUnit.ClientStats.Tier);

		int bpCost = PricingUpgradeConf.BpUpgradePrice(
			baseUnit.ClientStats.TickObjectName, upgradedUnitStats.TickObjectName);
		int bpPriceWithMultiplier = Mathf.RoundToInt(bpCost * multiplier);

		int qpCost = PricingUpgradeConf.QpUpgradePrice(
			baseUnit.ClientStats.TickObjectName, upgradedUnitStats.TickObjectName);
		int qpPriceWithMultiplier = Mathf.RoundToInt(qpCost * multiplier);

		// The line shows one currency icon and price, a grey "or", then the other icon and price.
		upgradeColumn._priceLabel.lineWidth = Mathf.FloorToInt(width - kStrokePadding);
		upgradeColumn._priceLabel.SetFormat(
			"{0}{1}  [404040]{2}[-]  {3}{4}", "[ep_icon]", bpPriceWithMultiplier, "unit_page_or", "[qp_icon]", qpPriceWithMultiplier);

		return upgradeColumn;
	}
	
	protected virtual void Start ()
	{
		UIEventListener.Get(_infoButton).onClick += HandleOnClick;
		UIEventListener.Get(_upgradeButton).onClick += HandleOnClick;
	}
	
	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_infoButton).onClick -= HandleOnClick;
		UIEventListener.Get(_upgradeButton).onClick -= HandleOnClick;
	}

    private void HandleOnClick(GameObject clickedObject)
    {
		// Clicks are ignored unless the top page of the top overlay is active, so a column covered
		// by another page does not react.
		if (!OverlayManager.PeekOverlay().PeekPage().IsActive)
		{
			return;
		}
		
		if (clickedObject == _infoButton)
		{
			UnitDetailOverlay newOverlay = UnitDetailOverlay.Create(_upgradedUnitStats);			
			UnitDetailPage leftPage = UnitDetailPage.Create(
				_upgradedUnitStats, 
				UnitDetailPage.StateEnum.UpgradeTo, 
				UnitDetailSidebar.TabIndex.Abilities,
				_baseUnit);
			float newDepthOffset = OverlayManager.PeekOverlay().DepthOffset;
			UnitDetailPage.SendAnalyticsEvent(_upgradedUnitStats, false, "Upgrade Page");
			// The detail overlay gets a depth offset 0.2 below the current top overlay's.
			OverlayManager.PushOverlay(newOverlay, leftPage, newDepthOffset - 0.2f, true);			
		}
		else if (clickedObject == _upgradeButton)
		{
			GameObject unitItemImage = StoreBuyItemPage.CreateUnitItemImage(_upgradedUnitStats);
			
			// Same steps as in Create; changing one without the other would make the shown price
			// differ from the price charged.
			float multiplier = PricingUpgradeConf.GetUpgradeCostMultiplierForTier(_baseUnit.ClientStats.Tier);
			
			int bpCost = PricingUpgradeConf.BpUpgradePrice(
				_baseUnit.ClientStats.TickObjectName, _upgradedUnitStats.TickObjectName);
			int bpPriceWithMultiplier = Mathf.RoundToInt(bpCost * multiplier);
			
			int qpCost = PricingUpgradeConf.QpUpgradePrice(
				_baseUnit.ClientStats.TickObjectName, _upgradedUnitStats.TickObjectName);
			int qpPriceWithMultiplier = Mathf.RoundToInt(qpCost * multiplier);
			
			// The item is keyed by the upgraded unit's object name and also carries the base
			// unit's stats and inventory index.
			StoreUpgradeUnitItem itemToBuy = new StoreUpgradeUnitItem();
			itemToBuy.ItemId = _upgradedUnitStats.TickObjectName;
			itemToBuy.UnitStats = _upgradedUnitStats;
			itemToBuy.BpCost = bpPriceWithMultiplier;
			itemToBuy.QpCost = qpPriceWithMultiplier;
			itemToBuy.ItemImage = unitItemImage;
			itemToBuy.HeaderText = "unit_page_upgrade_with";
			itemToBuy.ButtonText = "unit_page_upgrade";
			itemToBuy.PageTitle = "unit_page_upgrade_to_title";
			itemToBuy.PageValues = new object[] {Unit.GetDisplayName(_upgradedUnitStats)};
			itemToBuy.BaseUnitStats = _baseUnit.ClientStats;
			itemToBuy.UnitInventoryIndex = _baseUnit.Index;
			
			StoreBuyItemPage page = StoreBuyItemPage.CreateStoreBuyItemPage(itemToBuy);
			OverlayManager.PeekOverlay().PushPage(page);

			Dictionary<string, object> data = new Dictionary<string, object>();
			data["unit"] = _baseUnit.ClientStats.TickObjectName;
			data["tier"] = _baseUnit.ClientStats.Tier;
			data["unit_upgrade"] = _upgradedUnitStats.TickObjectName;
			data["click_from"] = "upgrade";
			Analytics.SendEvent("Store: Upgrade Unit BP-QP", data);

        }
    }
}
