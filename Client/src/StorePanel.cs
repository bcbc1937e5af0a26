/*
 * Store window that fills a grid with chest or unit tiles for the selected category. Category
 * names come from PricingUpgradeConf. The tab bar's TabChanged rebuilds the grid through
 * UpdateStoreItems, and a store config change rebuilds both tabs and grid from the first category.
 * The live instance is kept in a static field, so the static members work only after Awake has
 * run. Clicking a unit tile opens its detail overlay and then raises ItemButtonClicked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StorePanel : Window
{
	public static StorePanel Instance;
	/// <summary>
	/// Category requested through ChangeSelectedTab; Start uses it instead of the first category if
	/// it is one of the store's categories.
	/// </summary>
	private static string _startingTab;
	
	const float kGridPadding = 25f;
	
	public delegate void ButtonClickedDelegate();
	/// <summary>
	/// Static front for the current instance's event; subscribing before any StorePanel has run
	/// Awake would dereference a null Instance.
	/// </summary>
	public static event ButtonClickedDelegate ItemButtonClicked
	{
		add
		{
			Instance._itemButtonClicked += value;
		}
		remove
		{
			Instance._itemButtonClicked -= value;
		}
	}
	private event ButtonClickedDelegate _itemButtonClicked;
	
	[SerializeField]
	private UIGrid _itemGrid;
	
	[SerializeField]
	private UIDraggablePanel _draggablePanel;
	
	[SerializeField]
	private StoreTabBarPanel _tabPanel;

	private List<StoreUnitItem> _storeItems;
	private List<StoreChestItem> _storeChestItems;

	/// <summary>
	/// Returns null until a unit category has been built, and while a chest category is showing,
	/// since switching categories clears the unit list.
	/// </summary>
	public static StoreUnitItem StoreItemForUnit(string unitName)
	{
		if (Instance._storeItems == null)
		{
			return null;
		}

		return Instance._storeItems.Find(i => i.Unit.ClientStats.TickObjectName == unitName);
	}
	
	public static void ChangeSelectedTab(string tab)
	{
		_startingTab = tab;
		Instance._tabPanel.SelectTab(tab);
	}
	protected virtual void Awake()
	{
		Instance = this;

		ChangeIsVisible(false);
	}
	
	protected virtual void Start()
	{
		GlobalTickApiHandler.StoreConfigChanged += HandleStoreConfigChanged;

		List<string> categories = PricingUpgradeConf.StoreCategories;
		_tabPanel.UpdateTabBar(categories);

		string category = null;
		if (categories != null && categories.Count > 0)
		{
			if (!string.IsNullOrEmpty(_startingTab) && categories.Contains(_startingTab))
			{
				category = _startingTab;
			}
			else
			{
				category = categories[0];
			}
		}
		// Called directly because UpdateTabBar does not raise TabChanged, and the handler is
		// attached only afterwards.
		UpdateStoreItems(category);

		_tabPanel.TabChanged += UpdateStoreItems;
		
		UIEventListener.Get(_tabPanel.QpButton.Button.gameObject).onClick += HandleQPButtonClicked;
	}
	
	protected virtual void OnDestroy()
	{
		GlobalTickApiHandler.StoreConfigChanged -= HandleStoreConfigChanged;

		_tabPanel.TabChanged -= UpdateStoreItems;

		UIEventListener.Get(_tabPanel.QpButton.gameObject).onClick -= HandleQPButtonClicked;	
	}

	private void HandleStoreConfigChanged()
	{
		List<string> categories = PricingUpgradeConf.StoreCategories;
		_tabPanel.UpdateTabBar(categories);
		UpdateStoreItems(categories != null && categories.Count > 0 ? categories[0] : null);
	}

	private void HandleQPButtonClicked(GameObject clickedObject)
	{
		LobbyTopBar.ShowIapPage("store tab");
	}
	
	private void UpdateStoreItems(string category)
	{
		// Old tiles are destroyed before new ones are made, so only one category's tiles exist at
		// a time.
		RemoveStoreItems();
		
		Vector2 maxSize = Vector2.zero;
		
		string type = PricingUpgradeConf.GetCategoryType(category);
		if (type.Equals("chest_conf"))
		{
			List<string> chests = PricingUpgradeConf.StoreItemsForCategory(category);
			chests = chests.FindAll((string obj) => PricingUpgradeConf.ItemAvailable(obj, type));
			
			_storeChestItems = new List<StoreChestItem>();
			foreach (string chest in chests)
			{
	        	StoreChestItem chestItem = StoreChestItem.Create(_itemGrid);
				chestItem.UpdateChest(chest);
				_storeChestItems.Add(chestItem);
				// Overwritten per tile, so the grid cell takes the size of the last tile created.
				// With no tiles it stays zero and the grid layout below is skipped.
				maxSize = chestItem.Size;
			}
		}
		else if(type.Equals("unit_conf"))
		{
			List<string> units = PricingUpgradeConf.StoreItemsForCategory(category);
			if (units == null || units.Count == 0)
			{
				units = PricingUpgradeConf.AllUnits();
			}
			
			units = units.FindAll((string obj) => PricingUpgradeConf.UnitAvailable(obj));
			
			_storeItems = new List<StoreUnitItem>();
			foreach (string unit in units)
			{
	        	StoreUnitItem item = StoreUnitItem.Create(_itemGrid);
				item.StoreItemClicked += HandleItemStoreItemClicked;
				item.ShowUnitPortrait(true, false, false);
				item.UpdateUnit(Unit.CreateUnit(unit));
				_storeItems.Add(item);
				maxSize = item.Size;
			}
		}
		
		if (maxSize.magnitude > 0)
		{
			_itemGrid.cellWidth = maxSize.x;
			_itemGrid.cellHeight = maxSize.y;
			// The column count is the number of whole cells that fit in the clip width. The grid
			// is then shifted left by half the span between the first and last column centres to
			// centre the row. For example, a 1000-wide clip with 300-wide cells gives 3 columns
			// and an X of -300.
			_itemGrid.maxPerLine = Mathf.FloorToInt(_draggablePanel.panel.clipRange.z / maxSize.x);
			_itemGrid.transform.localPosition = _itemGrid.transform.localPosition.ModifyX(-1f * _itemGrid.cellWidth * (_itemGrid.maxPerLine - 1) / 2f);
		}
		
		// Repositioning and the scroll reset run even when no tiles were made.
		_itemGrid.repositionNow = true;
		_draggablePanel.ResetPosition();
	}
	
	private void RemoveStoreItems()
	{
		if (_storeItems != null)
		{
			foreach (StoreUnitItem item in _storeItems)
			{
				item.StoreItemClicked -= HandleItemStoreItemClicked;
				NGUITools.Destroy(item.gameObject);
			}
			_storeItems = null;
		}
		if (_storeChestItems != null)
		{
			foreach (StoreChestItem chestItem in _storeChestItems)
			{
				NGUITools.Destroy(chestItem.gameObject);
			}
			_storeChestItems = null;
		}
	}
	
	/// <summary>
	/// Opens the unit in the store state on its abilities tab. The analytics call runs before the
	/// overlay is pushed, and listeners of ItemButtonClicked are told last.
	/// </summary>
	private void HandleItemStoreItemClicked(StoreUnitItem item)
	{
		Unit unit = item.Unit;
		UnitDetailOverlay overlay = UnitDetailOverlay.Create(unit.ClientStats);
		UnitDetailPage page = UnitDetailPage.Create(unit.ClientStats, UnitDetailPage.StateEnum.Store, UnitDetailSidebar.TabIndex.Abilities);
		UnitDetailPage.SendAnalyticsEvent(unit.ClientStats, false, "Store");
		OverlayManager.PushOverlay(overlay, page);
		
		if (_itemButtonClicked != null)
		{
			_itemButtonClicked();
		}
	}
}
