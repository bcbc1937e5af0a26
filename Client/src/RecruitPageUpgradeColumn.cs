/*
 * Builds one upgrade column that offers turning an owned base unit into the unit being recruited,
 * and handles its upgrade button. Create stores both units and sizes the background, stroke and
 * price label from the width. It sets an upper image and tier icon for the upgraded unit and a
 * lower pair for the base unit, both sized alike. A click is accepted only while the top overlay's
 * top page is active; it pushes a store upgrade page priced by the base and upgraded unit pair and
 * sends an analytics event. Unlike the buy column, it raises no event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TickShared;

public class RecruitPageUpgradeColumn : MonoBehaviour {
	private const string kPrefabPath = "UI/Overlays/UnitDetail/RecruitPageUpgradeColumn";
	private const float kStrokePadding = 20.0f;
	private const float kLabelPadding = 10.0f;
	
	private Unit _baseUnit;
	private ClientUnitStats _upgradedUnitStats;
	
	[SerializeField] private UISlicedSprite _backgroundRect;
	[SerializeField] private UILabel _upgradeLabel;
	[SerializeField] private UISlicedSprite _stroke;
	[SerializeField] private UnitImage _upperUnitImage;
	[SerializeField] private TierSprite _upperTierIcon;
	[SerializeField] private UnitImage _lowerUnitImage;
	[SerializeField] private TierSprite _lowerTierIcon;
	[SerializeField] private GameObject _upgradeButton;
	[SerializeField] private UILabel _priceLabel;
	
	public static RecruitPageUpgradeColumn Create(Unit baseUnit, ClientUnitStats upgradedUnitStats, float width, GameObject parent) {
		
		GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		RecruitPageUpgradeColumn page = NGUITools.AddChild(parent, prefab).GetComponent<RecruitPageUpgradeColumn>();

		// The base unit itself, not just its stats, is kept because the click handler also needs
		// its Index.
		page._baseUnit = baseUnit;
		page._upgradedUnitStats = upgradedUnitStats;
		page._backgroundRect.transform.localScale = page._backgroundRect.transform.localScale.ModifyX(width);
		page._upgradeLabel.text = "UPGRADE FROM\n" + baseUnit.ClientStats.DisplayName.ToUpper();
		if(page._stroke != null) {
			float strokeWidth = width - 2 * kStrokePadding;
			page._stroke.transform.localScale = page._stroke.transform.localScale.ModifyX(strokeWidth);
		}
		
		float imageWidth, imageHeight;
		// Same width rules as the buy column, but with half-height images for the stacked pair.
		// Mobile under 350 gives 248x106 and other mobile gives 350x106. Desktop over 240 gives
		// 328x95, and the 240 desktop width gives 200x95.
		if(UI.IsForMobile && width < 350) {
			imageWidth = 248;
			imageHeight = 106;
			page._upperUnitImage.ChangeToUnit(upgradedUnitStats, UnitImage.Size.R248x222);
			page._lowerUnitImage.ChangeToUnit(baseUnit.ClientStats, UnitImage.Size.R248x222);
		} else if(UI.IsForMobile) {
			imageWidth = 350;
			imageHeight = 106;
			page._upperUnitImage.ChangeToUnit(upgradedUnitStats, UnitImage.Size.R350x106);
			page._lowerUnitImage.ChangeToUnit(baseUnit.ClientStats, UnitImage.Size.R350x106);
		} else if(width - 2 * kStrokePadding > 200) {
			imageWidth = 328;
			imageHeight = 95;
			page._upperUnitImage.ChangeToUnit(upgradedUnitStats, UnitImage.Size.R656x190);
			page._lowerUnitImage.ChangeToUnit(baseUnit.ClientStats, UnitImage.Size.R656x190);
		} else {
			imageWidth = 200;
			imageHeight = 95;
			page._upperUnitImage.ChangeToUnit(upgradedUnitStats, UnitImage.Size.R400x190);
			page._lowerUnitImage.ChangeToUnit(baseUnit.ClientStats, UnitImage.Size.R400x190);
		}
		
		if(UI.IsForMobile && width < 350) {
			Utility.UpdateUIImageButton(page._upgradeButton.GetComponent<UIImageButton>(),"button_mini_red","button_mini_red","button_mini_red_d");
		}
		
		// Both images and tier icons get the same scale and x offset, so the two rows line up. For
		// example, a 328-wide image puts each icon at x = 159.
		page._upperUnitImage.transform.localScale = new Vector3(imageWidth, imageHeight, 1.0f);
		page._upperTierIcon.ChangeToUnit(upgradedUnitStats);
		page._upperTierIcon.transform.localPosition = page._upperTierIcon.transform.localPosition.ModifyX(imageWidth/2 - 5);
		
		page._lowerUnitImage.transform.localScale = new Vector3(imageWidth, imageHeight, 1.0f);
		page._lowerTierIcon.ChangeToUnit(baseUnit.ClientStats);
		page._lowerTierIcon.transform.localPosition = page._lowerTierIcon.transform.localPosition.ModifyX(imageWidth/2 - 5);
		
		page._upgradeButton.GetComponentInChildren<UILabel>().text = "UPGRADE FROM\n" + baseUnit.ClientStats.DisplayName.ToUpper();
		
		page._priceLabel.lineWidth = Mathf.FloorToInt(width - kStrokePadding);
		// Both prices depend on the pair of base and upgraded unit names, not on the upgraded unit
		// alone.
		page._priceLabel.text = string.Format("[ep_icon]{0}  [404040]OR[-]  [qp_icon]{1} ", PricingUpgradeConf.BpUpgradePrice(baseUnit.ClientStats.TickObjectName,upgradedUnitStats.TickObjectName), PricingUpgradeConf.QpUpgradePrice(baseUnit.ClientStats.TickObjectName,upgradedUnitStats.TickObjectName));
		
		return page;
	}
	
	protected virtual void Start () {
		UIEventListener.Get(_upgradeButton).onClick += HandleOnClick;
	}
	
	protected virtual void OnDestroy () {
		UIEventListener.Get(_upgradeButton).onClick -= HandleOnClick;
	}
	
	private void HandleOnClick(GameObject clickedObject) {
		if(!OverlayManager.PeekOverlay().PeekPage().IsActive) {
			return;
		}

		if(clickedObject == _upgradeButton) {
		    GameObject itemImage = StoreBuyItemPage.CreateUnitItemImage(_upgradedUnitStats);
		    StoreUpgradeUnitItem upgradeUnitItem = new StoreUpgradeUnitItem();
			upgradeUnitItem.ItemId = _upgradedUnitStats.TickObjectName;
			upgradeUnitItem.UnitStats = _upgradedUnitStats;
			// Costs come from the same pair lookups that fill the price label.
			upgradeUnitItem.BpCost = PricingUpgradeConf.BpUpgradePrice(_baseUnit.ClientStats.TickObjectName, _upgradedUnitStats.TickObjectName);
			upgradeUnitItem.QpCost = PricingUpgradeConf.QpUpgradePrice(_baseUnit.ClientStats.TickObjectName, _upgradedUnitStats.TickObjectName);
			upgradeUnitItem.ItemImage = itemImage;
			upgradeUnitItem.HeaderText = "Upgrade with";
			upgradeUnitItem.ButtonText = "UPGRADE";
			upgradeUnitItem.PageTitle = string.Format("UPGRADE TO {0}", _upgradedUnitStats.DisplayName.ToUpper());
			upgradeUnitItem.BaseUnitStats = _baseUnit.ClientStats;
			// Passes the base unit's Index and stats along with the upgraded stats, which ties the
			// upgrade to that particular owned unit.
			upgradeUnitItem.UnitInventoryIndex =  _baseUnit.Index;
			StoreBuyItemPage storePage = StoreBuyItemPage.CreateStoreBuyItemPage(upgradeUnitItem);
			OverlayManager.PeekOverlay().PushPage(storePage);
			
			Dictionary<string, object> eventValues = new Dictionary<string, object>();
			// The unit and tier fields describe the base unit; unit_upgrade names the target.
			eventValues["unit"] = _baseUnit.ClientStats.DisplayName;
			eventValues["tier"] = _baseUnit.ClientStats.Tier;
			eventValues["unit_upgrade"] = _upgradedUnitStats.DisplayName;
			eventValues["click_from"] = "recruit";
			Analytics.SendEvent ("Store: Upgrade Unit BP-QP", eventValues);
		}
	}
}
