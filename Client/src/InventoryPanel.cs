/*
 * Lays out the army inventory as a horizontal row of pages inside an NGUI draggable panel, each
 * page one LocalUiWidth wide, with units read from ArmyManagementInventoryManager. Layout only
 * touches a buffer of pages around the current one, placing items and pooled InventorySlot
 * backgrounds there, while HandleScrollCompleted recycles whatever lies outside it. Paging comes
 * from arrow buttons that tween the scroll or from drags, and both end in HandleScrollCompleted,
 * which settles the page index, relayouts and recenters. Dragged items are dropped through
 * CheckInventoryItemCollision, which asks the manager to reorder, and every static member relies
 * on the Instance that Awake sets.
 */
using UnityEngine;
using System.Collections.Generic;

public class InventoryPanel : MonoBehaviour {

  public delegate void ButtonClickedDelegate();

  /// <summary>
  /// Assigned at the end of Awake; the static event, RecruitButtonSprite and static callers read
  /// it, so they need Awake to have run first.
  /// </summary>
  public static InventoryPanel Instance;

  public UIContainer InventoryItemContainer;
  public InventoryItem InventoryItemPrefab;

  [SerializeField] UILabel _inventoryTitle;
  [SerializeField] GameObject _previousPageButton;
  [SerializeField] GameObject _nextPageButton;
  [SerializeField] PageControl _pageControl;
  [SerializeField] Transform _pageCenterPlaceholderParent;
  [SerializeField] BoxCollider _inventoryCollider;

  /// <summary>
  /// Ease and duration of the tween that ScrollToPage runs when an arrow button is clicked.
  /// </summary>
  [SerializeField] iTween.EaseType _inventoryScrollEaseType = iTween.EaseType.easeInOutCubic;
  [SerializeField] float _inventoryScrollSeconds = 0.3f;

  /// <summary>
  /// The static event forwards to this instance field, so subscribers attach to whichever panel is
  /// Instance at that moment; HandleRecruitButtonClicked raises it.
  /// </summary>
  event ButtonClickedDelegate _recruitButtonClicked;
  public static event ButtonClickedDelegate RecruitButtonClicked {
    add { Instance._recruitButtonClicked += value; }
    remove { Instance._recruitButtonClicked -= value; }
  }

  const string kRecruitButtonPath = "UI/ArmyManagement/RecruitButton";
  const string kAddSlotButtonPath = "UI/ArmyManagement/AddSlotButton";

  const string kInventoryItemPrefabPath = "ArmyManagement/UI/InventoryItem";
  const string kInventorySlotPrefabPath = "ArmyManagement/UI/InventorySlot";

  /// <summary>
  /// Fraction of a page width the scroll must pass beyond the current page before
  /// _pageIndexFromScrollPosition moves one page.
  /// </summary>
  const float kMinSwipeFactor = 0.15f;

  UISprite _previousPageImage;
  UISprite _nextPageImage;
  
  UICenterOnChild _pageCenter;
  GameObject _addSlotButton;

  /// <summary>
  /// Active slot backgrounds keyed by absolute layout index; slots leaving layout go to
  /// _unusedSlots, and CreateInventorySlot reuses them from the end of that list.
  /// </summary>
  Dictionary<int, InventorySlot> _inventorySlots;
  List<InventorySlot> _unusedSlots;

  List<GameObject> _recruitButtons;

  GridLayout _gridLayout;
  public UIDraggablePanel DraggablePanel { get { return _draggablePanel; } }

  /// <summary>
  /// Overlap area that last triggered a reorder in CheckInventoryItemCollision; a new reorder needs
  /// the overlap to differ from it by more than a tenth of the item's area.
  /// </summary>
  float _previousMaxArea = 0;

  int _pageIndex = 0;

  UIDraggablePanel _draggablePanel;

  // The "end" marker is an invisible placeholder positioned after the last item
  UIWidget _pageEndMarker; 
  /// <summary>
  /// Target x and running flag of the arrow scroll tween; together they drop a repeated click for
  /// the same page and keep HandleScrollDragFinished from settling the page mid-tween.
  /// </summary>
  float _scrollTweenTargetX = 0f;
  bool _isScrollTweening = false;

  /// <summary>
  /// The recruit button list is empty until LayoutItems has run, in which case an error is logged
  /// and null returned.
  /// </summary>
  public static UISprite RecruitButtonSprite {
    get {
      if (Instance._recruitButtons.Count == 0) {
        Debug.LogError("No recruit button in InventoryPanel");
        return null;
      }
      return Instance._recruitButtons[0].GetComponentInChildren<UISprite>();
    }
  }

  /// <summary>
  /// Returns the laid-out item whose unit's TickObjectName equals unitName; if none matches, the
  /// second loop returns the item of the first key enumerated, and null only when nothing is laid
  /// out.
  /// </summary>
  static public InventoryItem InventoryItemForUnit(string unitName) {
    foreach (Unit unit in ArmyManagementInventoryManager.Instance.LaidOutItems.Keys) {
      if (unit.ClientStats.TickObjectName == unitName) {
        return ArmyManagementInventoryManager.Instance.LaidOutItems[unit];
      }
    }

    foreach (Unit unit in ArmyManagementInventoryManager.Instance.LaidOutItems.Keys) {
      return ArmyManagementInventoryManager.Instance.LaidOutItems[unit];
    }
    return null;
  }

  /// <summary>
  /// Only the item's pivot point is tested against the inventory collider, in x and y; when it is
  /// outside, the manager is asked to reorder with index -1, and the return value tells the caller
  /// whether the point was inside.
  /// </summary>
  public bool CheckInventoryItemCollision(InventoryItem item) {
    Vector2 containerMin = _inventoryCollider.bounds.min;
    Vector2 containerMax = _inventoryCollider.bounds.max;
    Vector2 itemPosition = item.transform.position;

    bool didCollide = itemPosition.x >= containerMin.x && itemPosition.x <= containerMax.x && 
        itemPosition.y >= containerMin.y && itemPosition.y <= containerMax.y;
    
    if (didCollide) {
      Bounds draggingUnitBounds = item.collider.bounds;
      Vector2 dragUnitMax = draggingUnitBounds.max;
      Vector2 dragUnitMin = draggingUnitBounds.min;

      // inventorySlotArea is the area of the dragged item's own collider, the reference for both
      // thresholds below.
      int maxAreaInventoryIndex = -1;
      float maxIntersectionArea = 0;
      float inventorySlotArea = draggingUnitBounds.size.x * draggingUnitBounds.size.y;
      
      // Scans only the current page's layout indices; indices without an active slot are skipped.
      for (int i = _pageIndex * _maxItemsPerPage; i < (_pageIndex+1) * _maxItemsPerPage; ++i) {
        InventorySlot inventorySlot;
        if (_inventorySlots.TryGetValue(i, out inventorySlot)) {
          Bounds bounds = inventorySlot.collider.bounds;
          Vector2 slotMin = bounds.min;
          Vector2 slotMax = bounds.max;

          // Overlap rectangle of the two boxes; a negative width or height means no overlap, and
          // two negatives would still give a positive area, so both sides are checked before the
          // area counts.
          Vector2 intersectionMin = Vector2.Max(dragUnitMin, slotMin); 
          Vector2 intersectionMax = Vector2.Min(dragUnitMax, slotMax);

          Vector2 intersectionDiff = intersectionMax - intersectionMin;
          float area = intersectionDiff.x * intersectionDiff.y;
          
          if (intersectionDiff.x > 0 && intersectionDiff.y > 0 && area > maxIntersectionArea) {
            maxIntersectionArea = area;
            maxAreaInventoryIndex = inventorySlot.InventoryIndex;
          }
          // Stops scanning at the first slot found covering more than half the item's area.
          if (maxIntersectionArea > 0.5f * inventorySlotArea) {
            break;
          }
        }
      }

      // Example: item area 100, last reorder at area 40, new best area 45 gives a change of 5, not
      // over 10, so no reorder happens.
      if (maxAreaInventoryIndex >= 0 && maxIntersectionArea > 0 && Mathf.Abs(maxIntersectionArea - _previousMaxArea) > inventorySlotArea * 0.1) {
        _previousMaxArea = maxIntersectionArea;
        // Keeps the target on the current page, allowing one past the last unit; with 8 items per
        // page, page 0 and 5 units, start is 0 and end 4, so a slot index of 7 becomes 5, the
        // append position.
        int newInventoryIndex = Mathf.Clamp(maxAreaInventoryIndex, _pageStartItemIndex, _pageEndItemIndex+1);
        // If letting go over the "invisible" last slot, let it pass to the last visible one
        if (newInventoryIndex >= _pageStartItemIndex + _maxItemsPerPage - 1) {
          newInventoryIndex = _pageEndItemIndex;
        }
        ArmyManagementInventoryManager.Instance.ReorderItem(item, newInventoryIndex);
      }
    } else {
      ArmyManagementInventoryManager.Instance.ReorderItem(item, -1);
    }
    
    return didCollide;
  }

  /// <summary>
  /// Appends at _units.Count when the current page has room, otherwise takes the current page's
  /// last index; with 8 per page on page 0, 5 units give end 4 &lt; 7 and index 5, while 12 units
  /// give end 7 and index 7.
  /// </summary>
  public void AddItem(InventoryItem item) {
    int inventoryIndex = _pageEndItemIndex;
    if (inventoryIndex < _pageStartItemIndex + _maxItemsPerPage - 1) {
      inventoryIndex = _units.Count;
    }
    ArmyManagementInventoryManager.Instance.ReorderItem(item, inventoryIndex);
  }

  /// <summary>
  /// Relayouts the previous, current and next pages; pageLimit is exclusive and not capped here,
  /// since the inner loops bound items by unit count and slots by total page capacity.
  /// </summary>
  public void LayoutItems() {
    LayoutItems(Mathf.Max(0, _pageIndex-1), _pageIndex+2);
  }

  protected virtual void Awake() {
    _isScrollTweening = false;
    
    // Kept disabled; paging recenters only through the Recenter call in HandleScrollCompleted.
    _pageCenter = _pageCenterPlaceholderParent.GetComponent<UICenterOnChild>();
    _pageCenter.enabled = false;

    _draggablePanel = InventoryItemContainer.GetComponent<UIDraggablePanel>();
    // Zero momentum makes the panel stop where the drag ends, so the release position alone
    // decides the page.
    _draggablePanel.onDragFinished += HandleScrollDragFinished;
    _draggablePanel.onDrag += HandleScrollDrag;
    _draggablePanel.momentumAmount = 0f;

    // Hidden sprite parented to the container; LayoutItems moves it to the start of the page after
    // the laid-out range.
    GameObject placeholderMarker = new GameObject("Placeholder");
    _pageEndMarker = placeholderMarker.AddComponent<UISprite>();
    _pageEndMarker.transform.parent = InventoryItemContainer.transform;
    _pageEndMarker.transform.localScale = Vector3.one;
    _pageEndMarker.enabled = false;

    GameObject genericInventoryItemPrefab = Resources.Load(UI.PathByScreen(kInventoryItemPrefabPath)) as GameObject;
    // Cell 0 of each page's grid holds the recruit button, leaving MaxItemsInGrid - 1 cells for
    // units.
    _gridLayout = new GridLayout(InventoryItemContainer.Size, genericInventoryItemPrefab.GetComponent<InventoryItem>().Size);

    _unusedSlots = new List<InventorySlot>();
    _inventorySlots = new Dictionary<int, InventorySlot>();
    _recruitButtons = new List<GameObject>();

    GameObject addSlotButtonPrefab = Resources.Load(UI.PathByScreen(kAddSlotButtonPath)) as GameObject;
    _addSlotButton = NGUITools.AddChild(InventoryItemContainer.gameObject, addSlotButtonPrefab);
    _addSlotButton.SetActive(false);
    UIEventListener.Get(_addSlotButton).onClick += HandleAddSlotButtonClicked;

    _previousPageImage = _previousPageButton.GetComponentInChildren<UISprite>();
    _nextPageImage = _nextPageButton.GetComponentInChildren<UISprite>();

    InventoryPanel.Instance = this;
  }

  /// <summary>
  /// Without an inventory manager instance, no unit-change handler is attached and the panel does
  /// not follow unit changes.
  /// </summary>
  protected virtual void Start() {
    UIEventListener.Get(_previousPageButton).onClick += HandlePreviousPageClicked;
    UIEventListener.Get(_nextPageButton).onClick += HandleNextPageClicked;

    _pageCenter.onRecenterFinished += HandleRecenterFinished;
    _pageCenter.onRecenterFinishing += HandleRecenterFinishing;
    
    if (ArmyManagementInventoryManager.Instance != null) {
      ArmyManagementInventoryManager.Instance.UnitsChanged += HandleUnitsChanged;
    }
  }

  protected virtual void Update() {
    // A true result triggers a relayout, so resizing the container repositions the buffered pages.
    if (_gridLayout.UpdateContainerSize(InventoryItemContainer.Size)) {
      LayoutItems();
    }
  }

  protected virtual void OnDestroy() {
    UIEventListener.Get(_previousPageButton).onClick -= HandlePreviousPageClicked;
    UIEventListener.Get(_nextPageButton).onClick -= HandleNextPageClicked;

    if (ArmyManagementInventoryManager.Instance != null) {
      ArmyManagementInventoryManager.Instance.UnitsChanged -= HandleUnitsChanged;
    }
  }

  /// <summary>
  /// Live list owned by the manager; every absolute index in this class points into it.
  /// </summary>
  IList<Unit> _units {
    get { return ArmyManagementInventoryManager.Instance.InventoryUnits; }
  }
  
  int _pageStartItemIndex {
    get { return _pageIndex * _maxItemsPerPage; } 
  }

  /// <summary>
  /// Last unit index on the current page, or -1 when there are no units.
  /// </summary>
  int _pageEndItemIndex {
    get { return Mathf.Min(_pageStartItemIndex + _maxItemsPerPage - 1, _units.Count - 1); }
  }
  
  /// <summary>
  /// Ceiling of units over items per page, never below 1: with 8 per page, 0 units give (-1)/8+1 =
  /// 1 because C# division truncates toward zero, 16 give 2 and 17 give 3.
  /// </summary>
  int _numPages {
    get { int numUnits = _units.Count; 
      return (numUnits-1) / _maxItemsPerPage + 1; }
  }

  int _lastPageIndex {
    get { return _numPages - 1; }
  }

  /// <summary>
  /// One grid cell per page is taken by the recruit button.
  /// </summary>
  int _maxItemsPerPage {
    get { return _gridLayout.MaxItemsInGrid - 1; }
  }

  // The page index we're "nearest" to when dragging is done
  int _pageIndexFromScrollPosition { 
    // Moves at most one page from _pageIndex; on page 1, a clip x of 1.2 widths gives page 2, 0.9
    // gives page 0, and 1.1 stays on 1.
    get {
      float factor = _draggablePanel.panel.clipRange.x / Coords.LocalUiWidth;
      
      int pageIndex = _pageIndex;
      if (factor > _pageIndex + kMinSwipeFactor) {
        pageIndex++;
      }
      else if (factor < _pageIndex - kMinSwipeFactor) {
        pageIndex--;
      }
      return pageIndex;
    }
  }

  /// <summary>
  /// Items are created through the manager for any unit in range that has none yet; items being
  /// dragged keep their position so the drag is not overridden.
  /// </summary>
  void LayoutItems(int pageStart, int pageLimit) {
    int itemStart = pageStart * _maxItemsPerPage;
    int itemLimit = pageLimit * _maxItemsPerPage;
    
    for (int i = itemStart; i < Mathf.Min(itemLimit, _units.Count); ++i) {
      Vector3 position = CalculateLayoutPosition(i);
      
      Unit unit = _units[i];

      InventoryItem item = null;
      if (!ArmyManagementInventoryManager.Instance.LaidOutItems.TryGetValue(unit, out item)) {
        item = ArmyManagementInventoryManager.Instance.CreateInventoryItem(unit);
        item.ShowUnitPortrait(true, false, false);
      }

      if (item != null && !item.IsDragging) {
        item.UpdatePosition(position);
      }
    }

    // Slots cover every index up to the full capacity of all pages, so the last page shows empty
    // slots after its units; indices beyond that lose their slot.
    int layoutItemLimit = _numPages * _maxItemsPerPage;
    for (int i = itemStart; i < itemLimit; ++i) {
      if (i < layoutItemLimit) {
        Vector3 position = CalculateLayoutPosition(i);
        // A z of 0.01 sets slots apart in depth from items, which stay at z 0.
        position.z = 0.01f;

        InventorySlot slot;
        if (!_inventorySlots.TryGetValue(i, out slot)) {
          slot = CreateInventorySlot(i);
        }
        slot.transform.localPosition = position;
      } else { // Recycle slots that might exist past the last layout limit position, due to units shifting to the right
        RecycleInventorySlotAtIndex(i);
      }
    }

    // Recruit buttons and center placeholders are rebuilt from pageStart through the last page,
    // not only up to pageLimit.
    LayoutRecruitButtons(pageStart, _numPages);
    LayoutCenterPlaceholders(pageStart, _numPages);

    // The end marker goes at grid cell 0 of page pageLimit, just past the laid-out range.
    Vector3 endPosition = Vector3Utility.ModifyX(_gridLayout.CalculateLayoutPosition(0), ScreenOriginXFromPageIndex(pageLimit));
    _pageEndMarker.transform.localPosition = endPosition;

    // Arrow buttons and page dots follow the current page.
    _nextPageButton.SetActive(_pageIndex < _lastPageIndex);
    _previousPageButton.SetActive(_pageIndex > 0);
    _pageControl.UpdatePageControl(_numPages, _pageIndex);
  }

  void LayoutAddSlotButton(int layoutLimit) {
    int slotCount = ArmyManagementInventoryManager.Instance.SlotCount;
    bool hasAddSlots = slotCount < layoutLimit;
    
    _addSlotButton.SetActive(hasAddSlots);

    if (hasAddSlots) {
      _addSlotButton.transform.localPosition = CalculateLayoutPosition(slotCount);
    }
  }

  /// <summary>
  /// Destroys and recreates every recruit button on each layout, one per page at grid cell 0,
  /// loading the prefab once per page.
  /// </summary>
  void LayoutRecruitButtons(int pageStart, int pageEndLimit) {
    _recruitButtons.ForEach(obj => Destroy(obj));
    _recruitButtons.Clear();
    for (int pageIndex = pageStart; pageIndex < pageEndLimit; ++pageIndex) {
      Vector2 recruitButtonPosition = _gridLayout.CalculateLayoutPosition(0);
      recruitButtonPosition.x += ScreenOriginXFromPageIndex(pageIndex);

      GameObject recruitButtonPrefab = Resources.Load(UI.PathByScreen(kRecruitButtonPath)) as GameObject;
      GameObject recruitButton = NGUITools.AddChild(InventoryItemContainer.gameObject, recruitButtonPrefab);
      recruitButton.transform.localPosition = recruitButtonPosition;
      UIEventListener.Get(recruitButton).onClick += HandleRecruitButtonClicked;
      _recruitButtons.Add(recruitButton);
    }
  }

  /// <summary>
  /// One empty object per page, named by its index and placed at that page's x origin; Unity's
  /// Destroy takes effect at the end of the frame, so the old children still exist while the new
  /// ones are added.
  /// </summary>
  void LayoutCenterPlaceholders(int pageStart, int pageEndLimit) {
    foreach (Transform child in _pageCenterPlaceholderParent) {
      Destroy(child.gameObject);
    }

    for (int pageIndex = pageStart; pageIndex < pageEndLimit; ++pageIndex) {
      GameObject placeholder = new GameObject(pageIndex.ToString());
      placeholder.transform.parent = _pageCenterPlaceholderParent;
      placeholder.transform.localScale = Vector3.one;
      placeholder.transform.localPosition = new Vector3(ScreenOriginXFromPageIndex(pageIndex), 0f, 0f);
    }
  }

  /// <summary>
  /// Clamps to existing pages and relayouts only when the index actually changes; returns whether
  /// it did.
  /// </summary>
  bool ChangePageIndex(int targetPageIndex) {
    targetPageIndex = Mathf.Clamp(targetPageIndex, 0, _lastPageIndex);
    bool didChange = targetPageIndex != _pageIndex;
    if (didChange) {
      _pageIndex = targetPageIndex;
      LayoutItems();
    }
    return didChange;
  }
  
  /// <summary>
  /// Example with 5 pages of 8 on page 2: the buffer is pages 1 to 3 (limit 4) and the last page's
  /// limit is 5, so indices 0-7 and 32-39 are recycled.
  /// </summary>
  void HandleScrollCompleted() { 
    // Change to whatever page we ended up on 
    int targetPageIndex = Mathf.Clamp(_pageIndexFromScrollPosition, 0, _lastPageIndex);
    ChangePageIndex(targetPageIndex);

    // Go through any page range that's not inside the new page index, and de-cycle those items
    int pageStart, pageEndLimit;
    BufferedPageLayoutRange(_pageIndex, out pageStart, out pageEndLimit);

    int lastPageStart, lastPageEndLimit;
    BufferedPageLayoutRange(_lastPageIndex, out lastPageStart, out lastPageEndLimit);

    RecycleItemsInRange(0, pageStart * _maxItemsPerPage);
    RecycleItemsInRange(pageEndLimit * _maxItemsPerPage, lastPageEndLimit * _maxItemsPerPage);

    _pageCenter.Recenter(targetPageIndex);
  }

  /// <summary>
  /// Recycles the item at each index that has a laid-out unit, and frees the slot at every index
  /// whether or not a unit is there.
  /// </summary>
  void RecycleItemsInRange(int layoutItemStart, int layoutItemLimit) {
    for (int layoutIndex = layoutItemStart; layoutIndex < layoutItemLimit; ++layoutIndex) {
      if (layoutIndex < _units.Count) {
          Unit unit = _units[layoutIndex];
          InventoryItem item;
          if (ArmyManagementInventoryManager.Instance.LaidOutItems.TryGetValue(unit, out item)) { 
            item.Recycle();
          }
      }
      RecycleInventorySlotAtIndex(layoutIndex);
    }
  }
  
  /// <summary>
  /// Moves an active slot to the pool and hides it; does nothing for an index without one.
  /// </summary>
  void RecycleInventorySlotAtIndex(int layoutIndex) {
    InventorySlot slot;
    if (_inventorySlots.TryGetValue(layoutIndex, out slot)) {
      _inventorySlots.Remove(layoutIndex);
      _unusedSlots.Add(slot);
      slot.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Current page plus one neighbour on each side, clipped to existing pages; pageEndLimit is
  /// exclusive.
  /// </summary>
  void BufferedPageLayoutRange(int pageIndex, out int startPageIndex, out int pageEndLimit) {
    startPageIndex = Mathf.Max(0, pageIndex-1);
    pageEndLimit = Mathf.Min(pageIndex+2, _numPages);
  }

  /// <summary>
  /// Maps an absolute index to its page and grid cell, skipping cell 0; with 8 per page, index 10
  /// is page 1, cell 10 % 8 + 1 = 3, shifted right by one LocalUiWidth.
  /// </summary>
  Vector3 CalculateLayoutPosition(int absoluteIndex) {
    int pageOffset = absoluteIndex / _maxItemsPerPage;
    
    int relativeIndex = (absoluteIndex % _maxItemsPerPage) + 1;
    Vector2 layoutPosition = _gridLayout.CalculateLayoutPosition(relativeIndex);
    layoutPosition.x += ScreenOriginXFromPageIndex(pageOffset);
    return new Vector3(layoutPosition.x, layoutPosition.y, 0);
  }

  float ScreenOriginXFromPageIndex(int pageOffset) {
    return Coords.LocalUiWidth * pageOffset;
  }

  /// <summary>
  /// Reuses the most recently pooled slot when any exist, otherwise instantiates the prefab under
  /// the container; the index must not already have a slot or Dictionary.Add throws, which
  /// LayoutItems avoids by checking first.
  /// </summary>
  InventorySlot CreateInventorySlot(int layoutIndex) {
    InventorySlot slot;
    if (_unusedSlots.Count > 0) {
      slot = _unusedSlots[_unusedSlots.Count - 1];
      _unusedSlots.RemoveAt(_unusedSlots.Count - 1);
    } else {
      GameObject inventorySlotPrefab = Resources.Load(UI.PathByScreen(kInventorySlotPrefabPath)) as GameObject;
      slot = NGUITools.AddChild(InventoryItemContainer.gameObject, inventorySlotPrefab).GetComponent<InventorySlot>();
      slot.transform.parent = InventoryItemContainer.transform;
    }
    slot.InventoryIndex = layoutIndex;
    _inventorySlots.Add(layoutIndex, slot);
    slot.gameObject.SetActive(true);
    return slot;
  }

  void HandlePreviousPageClicked(GameObject clickedObject) {
    ScrollToPage(_pageIndex - 1);
  }

  void HandleNextPageClicked(GameObject clickedObject) {
    ScrollToPage(_pageIndex + 1);
  }

  /// <summary>
  /// A click for the page already being tweened to is ignored, while any other stops the running
  /// tween and starts a new one from the current clip x; the target is not clamped here, as
  /// HandleScrollCompleted clamps the settled page.
  /// </summary>
  void ScrollToPage(int targetPageIndex) {
    float endValue = ScreenOriginXFromPageIndex(targetPageIndex);
    if (_isScrollTweening && endValue == _scrollTweenTargetX) return;
    _isScrollTweening = true;

    float startValue = _draggablePanel.panel.clipRange.x;
    _scrollTweenTargetX = endValue;
    iTween.Stop(gameObject);
    // iTween calls the update and complete handlers by name, so renaming those methods breaks the
    // scroll.
    iTween.ValueTo(gameObject, iTween.Hash(
      "from", startValue,
      "to", endValue,
      "time", _inventoryScrollSeconds,
      "easetype", _inventoryScrollEaseType,
      "onupdate", "HandleScrollTween",
      "onupdatetarget", gameObject,
      "oncomplete", "HandleScrollTweenComplete",
      "oncompletetarget", gameObject
      ));
    
    // Hides the arrows as a drag does; HandleRecenterFinished shows them again.
    HandleScrollDrag();
  }

  void HandleScrollTween(float tweenValue) {
    _draggablePanel.ScrollHorizontalAbsolute(tweenValue);
  }

  void HandleScrollTweenComplete() {
    _isScrollTweening = false;
    HandleScrollCompleted();
  }

  void HandleScrollDrag() {
    _previousPageImage.alpha = 0f;
    _nextPageImage.alpha = 0f;
  }

  void HandleScrollDragFinished() {
    // While a button tween runs, its completion handler settles the page instead.
    if (!_isScrollTweening) {
      HandleScrollCompleted();
    }
  }

  void HandleRecenterFinished() {
    _previousPageImage.alpha = 1f;
    _nextPageImage.alpha = 1f;
  }

  /// <summary>
  /// Arrows reappear as soon as recentering is nearly done, not only at its end.
  /// </summary>
  void HandleRecenterFinishing() {
    HandleRecenterFinished();
  }

  /// <summary>
  /// Reads the count from the manager rather than the argument; if the scroll position now maps
  /// past the last page, as after removing the only unit of the last page, it scrolls back one
  /// page, otherwise it relayouts in place.
  /// </summary>
  void HandleUnitsChanged(IList<Unit> unitList) {
    _inventoryTitle.SetFormat("army_page_reserve", _units.Count);
    if (_pageIndexFromScrollPosition >= _numPages) {
      ScrollToPage(_pageIndex - 1);
    } else {
      LayoutItems();
    }
  }

  /// <summary>
  /// Opens the store's "all_champs" tab, logs the click, then raises RecruitButtonClicked for any
  /// subscribers.
  /// </summary>
  void HandleRecruitButtonClicked(GameObject clickedObject) {
    StorePanel.ChangeSelectedTab("all_champs");
    LobbyTopBar.TransitionToPage(ArmyManagementPageControl.Page.Store);

    Dictionary<string, object> analyticsParameters = new Dictionary<string, object>();
    analyticsParameters ["click_from"] = "recruit button";
    Analytics.SendEvent ("Store", analyticsParameters);

    if (_recruitButtonClicked != null) {
      _recruitButtonClicked();
    }
  }

  void HandleAddSlotButtonClicked(GameObject clickedObject) {
    Debug.Log("TODO: show add slot popup");
  }
}
