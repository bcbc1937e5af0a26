/*
 * Builds one recruit column from a prefab under the given parent and handles its recruit button.
 * Create sizes the background, stroke, unit image, tier icon and price label from the column width
 * and platform, and fills the labels with BP and QP prices. A click is accepted only while the top
 * overlay's top page is active. It then builds a store buy item, pushes a store page onto that
 * overlay, sends an analytics event and raises RecruitButtonClicked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TickShared;

public class RecruitPageBuyColumn : MonoBehaviour {
	public delegate void ButtonClickedDelegate();
	
	private const string kPrefabPath = "UI/Overlays/UnitDetail/RecruitPageBuyColumn";
	private const float kStrokePadding = 20.0f;
	private const float kLabelPadding = 10.0f;
	
	private ClientUnitStats _unitStats;
	
	[SerializeField] private UISlicedSprite _backgroundRect;
	[SerializeField] private UILabel _recruitLabel;
	[SerializeField] private UISlicedSprite _stroke;
	[SerializeField] private UnitImage _unitImage;
	[SerializeField] private TierSprite _tierIcon;
	[SerializeField] private GameObject _recruitButton;
	[SerializeField] private UILabel _priceLabel;
	
	/// <summary>
	/// Subscribers are kept in the private event below, which HandleOnClick raises after the store
	/// page is pushed.
	/// </summary>
	public event ButtonClickedDelegate RecruitButtonClicked {
		add { _recruitButtonClicked += value; }
		remove { _recruitButtonClicked -= value; }
	}
	
	public UISprite RecruitButtonSprite {
		get { return _recruitButton.GetComponentInChildren<UISprite>(); }
	}
	
	private event ButtonClickedDelegate _recruitButtonClicked;
	
	public static RecruitPageBuyColumn Create(ClientUnitStats unitStats, float width, GameObject parent) {
		
		GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		RecruitPageBuyColumn page = NGUITools.AddChild(parent, prefab).GetComponent<RecruitPageBuyColumn>();
		
		page._unitStats = unitStats;
		page._backgroundRect.transform.localScale = page._backgroundRect.transform.localScale.ModifyX(width);
		page._recruitLabel.text = "RECRUIT NEW\n" + unitStats.DisplayName.ToUpper();
		if(page._stroke != null) {
			// The stroke is inset by kStrokePadding on each side, so a 368 column gives 328.
			float strokeWidth = width - 2 * kStrokePadding;
			page._stroke.transform.localScale = page._stroke.transform.localScale.ModifyX(strokeWidth);
		}
		
		float imageWidth, imageHeight;
		// Mobile columns under 350 (the 270 three-column width) get 248x222, and other mobile
		// columns get 350x222. On desktop, widths over 240 get 328x200. The 240 three-column width
		// leaves exactly 200 after padding, so it falls to the square 200x200 image.
		if(UI.IsForMobile && width < 350) {
			imageWidth = 248;
			imageHeight = 222;
			page._unitImage.ChangeToUnit(unitStats, UnitImage.Size.R248x222);
		} else if(UI.IsForMobile) {
			imageWidth = 350;
			imageHeight = 222;
			page._unitImage.ChangeToUnit(unitStats, UnitImage.Size.R350x222);
		} else if(width - 2 * kStrokePadding > 200) {
			imageWidth = 328;
			imageHeight = 200;
			page._unitImage.ChangeToUnit(unitStats, UnitImage.Size.R656x400);
		} else {
			imageWidth = 200;
			imageHeight = 200;
			page._unitImage.ChangeToUnit(unitStats, UnitImage.Size.R400x400);
		}
		page._unitImage.transform.localScale = new Vector3(imageWidth, imageHeight, 1.0f);
		
		if(UI.IsForMobile && width < 350) {
			Utility.UpdateUIImageButton(page._recruitButton.GetComponent<UIImageButton>(),"button_mini_red","button_mini_red","button_mini_red_d");
		}
		
		page._tierIcon.ChangeToUnit(unitStats);
		// Places the tier icon at x = imageWidth/2 - 5, so a 328-wide image gives 159.
		page._tierIcon.transform.localPosition = page._tierIcon.transform.localPosition.ModifyX(imageWidth/2 - 5);
		
		page._recruitButton.GetComponentInChildren<UILabel>().text = "RECRUIT NEW\n" + unitStats.DisplayName.ToUpper();
		
		// The line width subtracts the padding once, so a 368 column wraps at 348.
		page._priceLabel.lineWidth = Mathf.FloorToInt(width - kStrokePadding);
		page._priceLabel.text = string.Format("[ep_icon]{0}  [404040]OR[-]  [qp_icon]{1} ", PricingUpgradeConf.BpPriceOfUnit(unitStats.TickObjectName), PricingUpgradeConf.QpPriceOfUnit(unitStats.TickObjectName));
		
		return page;
	}
	
	protected virtual void Start () {
		UIEventListener.Get(_recruitButton).onClick += HandleOnClick;
	}
	
	protected virtual void OnDestroy () {
		UIEventListener.Get(_recruitButton).onClick -= HandleOnClick;
	}
	
	private void HandleOnClick(GameObject clickedObject) {
		// Clicks are dropped unless the top page of the topmost overlay reports IsActive.
		if(!OverlayManager.PeekOverlay().PeekPage().IsActive) {
			return;
		}

		if(clickedObject == _recruitButton) {
		    GameObject itemImage = StoreBuyItemPage.CreateUnitItemImage(_unitStats);
		    StoreBuyUnitItem buyUnitItem = new StoreBuyUnitItem();
			buyUnitItem.ItemId = _unitStats.TickObjectName;
			buyUnitItem.UnitStats = _unitStats;
			// Prices are looked up again at click time with the same calls that filled the price
			// label.
			buyUnitItem.BpCost = PricingUpgradeConf.BpPriceOfUnit(_unitStats.TickObjectName);
			buyUnitItem.QpCost = PricingUpgradeConf.QpPriceOfUnit(_unitStats.TickObjectName);
			buyUnitItem.ItemImage = itemImage;
			buyUnitItem.HeaderText = "Recruit with";
			buyUnitItem.ButtonText = "RECRUIT";
			buyUnitItem.PageTitle = _unitStats.DisplayName.ToUpper();
			StoreBuyItemPage storePage = StoreBuyItemPage.CreateStoreBuyItemPage(buyUnitItem);
			OverlayManager.PeekOverlay().PushPage(storePage);
		
			Dictionary<string, object> eventValues = new Dictionary<string, object>();
			eventValues["unit"] = _unitStats.DisplayName;
			eventValues["tier"] = _unitStats.Tier;
			eventValues["click_from"] = "recruit";
			Analytics.SendEvent ("Store: Buy Unit BP-QP", eventValues);

			if(_recruitButtonClicked != null) {
				_recruitButtonClicked();
			}
		}
	}
}
