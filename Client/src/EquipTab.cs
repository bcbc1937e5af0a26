/*
 * Builds and runs the gem equip screen for one unit: Create loads the prefab, sizes the grid area
 * from the screen, splits the unit-free inventory gems into side-by-side grid pages and fills the
 * unit's tile grid. One live instance is kept in a static field, and the static accessors expose
 * its panels and slots to the gem icons. Dragging or arrow clicks scroll the grid panel between
 * pages with a spring, and each LateUpdate hides grid slots that are scrolled out of view. Slot
 * lookup and highlighting search grid pages first, then the tile grid, then the sell slot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EquipTab : OverlayTab
{
	private const string kPrefabPath = "UI/Overlays/UnitDetail/EquipTab";
	private const float kSpringStrength = 10f;
	private const float kSwipeThreshold = 40f;
	/// <summary>
	/// Set in Awake, which Unity runs during Instantiate for an active prefab, so the static
	/// accessors below work while Create is still populating pages; each accessor dereferences it
	/// without a null check.
	/// </summary>
	private static EquipTab _instance;
	private EquipTabGemGrid[] _gridPages;
	private int _currentPage;
	/// <summary>
	/// Holds only the most recent drag delta; ClosestPage reads its x to bias the snap.
	/// </summary>
	private Vector3 _dragMomentum;
	private Unit _unit;

	#pragma warning disable 109
	[SerializeField] private UIDragPanelContents _dragBounds;
	[SerializeField] private UIPanel _gridPanel;
	[SerializeField] private GameObject _leftButton;
	[SerializeField] private GameObject _rightButton;
	[SerializeField] private EquipTabGemSellSlot _sellSlot;
	[SerializeField] private EquipTabGemTileGrid _tileGrid;
	[SerializeField] private UIWidget _gridWidgetContainer;
	[SerializeField] private UIPanel _draggingPanel;
	[SerializeField] private GameObject _dragAnimator;
	#pragma warning restore 109

	public static EquipTab Instance
	{
		get
		{
			return _instance;
		}
	}

	public static GameObject DragAnimator
	{
		get
		{
			return _instance._dragAnimator;
		}
	}

	public static EquipTabGemGrid[] GridPages
	{
		get
		{
			return _instance._gridPages;
		}
	}

	public static UIPanel DraggingPanel
	{
		get
		{
			return _instance._draggingPanel;
		}
	}

	public static UIPanel GridPanel
	{
		get
		{
			return _instance._gridPanel;
		}
	}

	public static UIDraggablePanel GridDraggablePanel
	{
		get
		{
			return _instance._gridPanel.GetComponent<UIDraggablePanel>();
		}
	}

	public static Unit Unit
	{
		get
		{
			return _instance._unit;
		}
	}

	public static EquipTab Create(Unit unit)
	{
		GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		EquipTab tab = (Instantiate(prefab) as GameObject).GetComponent<EquipTab>();
		tab._unit = unit;
	
		// Runs each UIStretch once now so stretched children are sized before the layout below,
		// not on their first frame.
		UIStretch[] stretches = tab.GetComponentsInChildren<UIStretch>();
		foreach (UIStretch stretch in stretches) {
			stretch.Update();
		}

		// The container's localScale is used as its pixel size, read back through _gridWidth and
		// _gridHeight.
		float gridWidth = Coords.LocalUiWidth - _gridPadding.x;
		float gridHeight = Coords.LocalUiHeight - _gridPadding.y;
		tab._gridWidgetContainer.transform.localScale = Vector3Utility.ModifyX(tab._gridWidgetContainer.transform.localScale, gridWidth);
		tab._gridWidgetContainer.transform.localScale = Vector3Utility.ModifyY(tab._gridWidgetContainer.transform.localScale, gridHeight);

		// The clip area is centred horizontally on 0 and hangs down from y = 0, matching slot
		// positions that start at -SlotSize/2 and go down.
		tab._gridPanel.clipRange = new Vector4(0f, -tab._gridHeight / 2f, tab._gridWidth, tab._gridHeight);
		tab._dragBounds.GetComponent<BoxCollider>().center = new Vector2(0f, -tab._gridHeight / 2f);
		tab._dragBounds.GetComponent<BoxCollider>().size = new Vector2(tab._gridWidth, tab._gridHeight);

		// Works on a copy of the inventory minus gems whose ids match the unit's gem ids byte for
		// byte, so the unit's own gems show only in the tile grid.
		List<TickApi.Gem> gems = new List<TickApi.Gem>(ArmyManagement.Inventory.Gems);
		foreach (byte[] gemId in unit.ServerUnit.GemIds) {
			gems.RemoveAll((TickApi.Gem gem) => gem.Id.SequenceEqual(gemId));
		}
		gems.Sort(GemComparer);

		// Pages are sized for the grid gems plus the unit's equipped gems; e.g. 20 grid gems, 5
		// equipped and capacity 12 give ceil(25 / 12) = 3 pages, and an empty inventory still gets
		// one page.
		int equippedGems = unit.ServerUnit.GemIds.Count;
		int gemCount = gems.Count + equippedGems;
		int capacity = EquipTabGemGrid.Capacity(tab._gridWidgetContainer);
		int pages = Mathf.CeilToInt((float)gemCount / capacity);
		pages = Mathf.Max(pages, 1);
	
		tab._gridPages = new EquipTabGemGrid[pages];
		for (int i = 0; i < pages; ++i) {
			tab._gridPages[i] = EquipTabGemGrid.Create(tab._gridWidgetContainer, tab._gridPanel.gameObject);

			// Pages sit side by side one grid width apart; ScrollToPage moves the panel by the
			// negative of the same offset.
			float offset = i * tab._gridWidth;
			tab._gridPages[i].transform.localPosition = Vector3Utility.ModifyX(tab._gridPages[i].transform.localPosition, offset);
		}

		// Each Populate call removes the gems it places from the front of this list, so later
		// pages continue where the previous one stopped.
		LinkedList<TickApi.Gem> sortedGems = new LinkedList<TickApi.Gem>(gems);
		foreach (EquipTabGemGrid page in tab._gridPages) {
			if (sortedGems.Count == 0) {
				break;
			}
			page.Populate(sortedGems);
		}
		tab._tileGrid.PopulateFromUnit(unit);

		tab.UnhighlightAll();
		// Called once directly so offscreen slots are already hidden before the first frame.
		tab.LateUpdate();
		EquipTabGemFocus.DisplayForGem(null);

		return tab;
	}
	
	public static EquipTabGemSlot SlotAtCurrentPosition()
	{
		// Touch position in world space; grid pages win over the tile grid, which wins over the
		// sell slot, and null means nothing is under the touch.
		Vector2 position = UICamera.currentCamera.ScreenToWorldPoint(UICamera.lastTouchPosition);
		foreach (EquipTabGemGrid grid in _instance._gridPages) {
			EquipTabGemSlot slot = grid.SlotAtPosition(position);
			if (slot != null) {
				return slot;
			}
		}
		EquipTabGemSlot tileSlot = _instance._tileGrid.SlotAtPosition(position);
		if (tileSlot != null) {
			return tileSlot;
		}
		if (_instance._sellSlot.CollisionCheck(position)) {
			return _instance._sellSlot;
		}
		return null;
	}

	public static void UpdateHighlightedSlot(EquipTabGemSlot slot)
	{
		// A null argument means the slot under the current touch; at most one slot stays
		// highlighted and every other slot is unhighlighted.
		EquipTabGemSlot highlightedSlot = slot == null ? SlotAtCurrentPosition() : slot;
		foreach (EquipTabGemSlot s in _instance.AllSlots()) {
			if (s == highlightedSlot) {
				s.Highlight();
			} else {
				s.Unhighlight();
			}
		}
	}

	/// <summary>
	/// Gems equipped to any unit sort after unequipped ones, gems of different types sort by
	/// descending position in GemData.GemTypes, and ties fall back to the suffix visual and then
	/// the prefix visual string.
	/// </summary>
	private static int GemComparer(TickApi.Gem a, TickApi.Gem b)
	{
		bool aEquipped = GemData.UnitIndexForGem(a) != -1;
		bool bEquipped = GemData.UnitIndexForGem(b) != -1;
		if (aEquipped && !bEquipped) {
			return 1;
		} else if (!aEquipped && bEquipped) {
			return -1;
		}
		int gemComparison = GemData.GemTypes.IndexOf(a.Type) - GemData.GemTypes.IndexOf(b.Type);
		if (gemComparison != 0) {
			return GemData.GemTypes.IndexOf(b.Type) - GemData.GemTypes.IndexOf(a.Type);
		}
		string aSuffixVisual = GemData.GetAttributeOfGem(a, "suffix").Visual;
		string bSuffixVisual = GemData.GetAttributeOfGem(b, "suffix").Visual;
		if (aSuffixVisual != bSuffixVisual) {
			return string.Compare(aSuffixVisual, bSuffixVisual);
		}
		string aPrefixVisual = GemData.GetAttributeOfGem(a, "prefix").Visual;
		string bPrefixVisual = GemData.GetAttributeOfGem(b, "prefix").Visual;
		return string.Compare(aPrefixVisual, bPrefixVisual);
	}

	private void UnhighlightAll()
	{
		foreach (EquipTabGemSlot slot in AllSlots()) {
			slot.Unhighlight();
		}
	}

	/// <summary>
	/// Builds a new list on each call: every grid slot of every page, then the tile grid slots,
	/// then the sell slot.
	/// </summary>
	private List<EquipTabGemSlot> AllSlots()
	{
		List<EquipTabGemSlot> slots = new List<EquipTabGemSlot>();
		foreach (EquipTabGemGrid page in _gridPages) {
			EquipTabGemGridSlot gridSlot;
			EquipTabGemGridSlot[,] gridSlots = page.Slots;
			for (int i = 0, iEnd = gridSlots.GetLength(0); i < iEnd; i++) {
				for (int j = 0, jEnd = gridSlots.GetLength(1); j < jEnd; ++j) {
					gridSlot = gridSlots[i, j];
					slots.Add(gridSlot);
				}
			}
		}
		slots.AddRange(_tileGrid.Slots);
		slots.Add(_sellSlot);
		return slots;
	}

	protected virtual void Awake()
	{
		_instance = this;
	}

	protected virtual void Start()
	{
		UIEventListener.Get(_leftButton).onClick += HandleOnClick;
		UIEventListener.Get(_rightButton).onClick += HandleOnClick;
		UIEventListener.Get(_dragBounds.gameObject).onDrag += HandleOnDrag;
		// Handlers added here are removed in OnDestroy so the shared panel and listeners keep no
		// references to a destroyed tab.
		GridDraggablePanel.onDragFinished += HandleOnDragFinished;
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_leftButton).onClick -= HandleOnClick;
		UIEventListener.Get(_rightButton).onClick -= HandleOnClick;
		UIEventListener.Get(_dragBounds.gameObject).onDrag -= HandleOnDrag;
		GridDraggablePanel.onDragFinished -= HandleOnDragFinished;
	}

	private void HandleOnDrag(GameObject draggedObject, Vector2 delta)
	{
		_dragMomentum = delta;
	}

	private void HandleOnClick(GameObject clickedObject)
	{
		if (clickedObject == _leftButton) {
			ScrollLeft();
		} else if (clickedObject == _rightButton) {
			ScrollRight();
		}
	}

	private void HandleOnDragFinished()
	{
		ScrollToPage(ClosestPage(true));
	}

	/// <summary>
	/// Springs the panel so the page lines up with the view; e.g. a grid width of 600 and page 2
	/// give a panel x of -1200.
	/// </summary>
	private void ScrollToPage(int pageIndex)
	{
		_currentPage = pageIndex;
		float offset = -pageIndex * _gridWidth;
		Vector3 destination = Vector3Utility.ModifyX(_gridPanel.transform.localPosition, offset);
		SpringPanel.Begin(_gridPanel.gameObject, destination, kSpringStrength);
	}

	/// <summary>
	/// Scrolling left from the first page wraps to the last one, and ScrollRight wraps the other
	/// way.
	/// </summary>
	private void ScrollLeft()
	{
		if (_currentPage > 0) {
			ScrollToPage(_currentPage - 1);
		} else if (_currentPage == 0) {
			ScrollToPage(_gridPages.Length - 1);
		}
	}

	private void ScrollRight()
	{
		if (_currentPage < _gridPages.Length - 1) {
			ScrollToPage(_currentPage + 1);
		} else if (_currentPage == _gridPages.Length - 1) {
			ScrollToPage(0);
		}
	}

	protected virtual void LateUpdate()
	{	
		// Disable offscreen slots.
		for (int i = 0; i < _gridPages.Length; i++) {
			EquipTabGemGridSlot gridSlot;
			EquipTabGemGridSlot[,] gridSlots = _gridPages[i].Slots;
			for (int j = 0, jEnd = gridSlots.GetLength(0); j < jEnd; ++j) {
				for (int k = 0, kEnd = gridSlots.GetLength(1); k < kEnd; ++k) {
					gridSlot = gridSlots[j, k];
					// A slot is kept while its centre is within half a grid width plus half a slot
					// of the view centre; e.g. width 600 and slot size 70 give bounds of plus or
					// minus 335. Icons that are being dragged or scrolled stay active so they do
					// not vanish under the finger.
					float leftEnd = -(_gridWidth / 2) - EquipTabGemGrid.SlotSize / 2;
					float rightEnd = (_gridWidth / 2) + EquipTabGemGrid.SlotSize / 2;
					float globalPositionX = gridSlot.transform.localPosition.x + (i * _gridWidth) + _gridPanel.transform.localPosition.x;
					if (globalPositionX < leftEnd || globalPositionX > rightEnd) {
						gridSlot.gameObject.SetActive(false);
						if (gridSlot.GemIcon != null && !gridSlot.GemIcon.BeingClicked) {
							gridSlot.GemIcon.gameObject.SetActive(false);
						}
					} else {
						gridSlot.gameObject.SetActive(true);
						if (gridSlot.GemIcon != null) {
							gridSlot.GemIcon.gameObject.SetActive(true);
						}
					}
				}
			}
		}
	}

	private int ClosestPage(bool momentum)
	{
		// Panel position in page units; a swipe beyond kSwipeThreshold shifts it half a page in
		// the swipe direction, e.g. panel x -250 with width 600 gives 0.417, which rounds to page
		// 0, or to page 1 after a leftward swipe adds 0.5. The result is clamped to a valid page.
		float position = -_gridPanel.transform.localPosition.x / _gridWidth;
		if (momentum) {
			if (_dragMomentum.x < -kSwipeThreshold) {
				position += 0.5f;
			} else if (_dragMomentum.x > kSwipeThreshold) {
				position -= 0.5f;
			}
		}
		int closestPage = Mathf.RoundToInt(position);
		return Mathf.Clamp(closestPage, 0, _gridPages.Length - 1);
	}
	
	/// <summary>
	/// Space around the grid subtracted from the local UI size in Create, with separate values for
	/// mobile and desktop layouts.
	/// </summary>
	private static Vector2 _gridPadding {
		get {
			if (UI.IsForMobile) {
				return new Vector2(420f, 470f);
			} else {
				return new Vector2(341f, 530f);
			}
		}
	}

	private float _gridWidth {
		get {
			return _gridWidgetContainer.transform.localScale.x;
		}
	}

	private float _gridHeight {
		get {
			return _gridWidgetContainer.transform.localScale.y;
		}
	}
}
