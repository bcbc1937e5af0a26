/*
 * Keeps the player's army split between an ordered inventory list and units placed on the 3D tile
 * grid, and moves units between the two by drag and drop. UpdateUnits merges a server unit list
 * into both places by matching each unit's Index, while ReorderItem and EndDragInteraction edit
 * the inventory order and raise UnitsChanged. A drag starts from a grid tile or from an inventory
 * item, and Update moves it each frame. EndDragInteraction finishes it, either dropping the unit
 * onto the tile under the last touch (swapping with any occupant) or returning it to the inventory
 * panel. InventoryItem views are pooled: CreateInventoryItem reuses recycled ones and records the
 * unit-to-item mapping in LaidOutItems.
 */
using FacebookPlatform;
using System;
using System.Collections.Generic;
using TickApi;
using UnityEngine;

public class ArmyManagementInventoryManager : MonoBehaviour
{
    #region Constants
    private const string kInventoryItemPrefabPath = "ArmyManagement/UI/InventoryItem";
    #endregion

    #region Singleton
    /// <summary>
    /// Assigned in Awake; InventoryItem reads it in Start and OnDestroy, so it must be set before
    /// items start.
    /// </summary>
    public static ArmyManagementInventoryManager Instance;
    #endregion

    #region Variables
    // Unsorted dudes
    public List<Unit> RawUnits;

    // Selected unit
    private Unit _selectedUnit;

    // Drag-and-drop
    private InventoryItem _draggedItem;

    // Inventory items
    private int _slotCount;
    /// <summary>
    /// Units currently in the inventory rather than on the grid, in display order; GetUnitAtIndex
    /// and DefaultSelection read it by position.
    /// </summary>
    private List<Unit> _inventoryUnits;
    /// <summary>
    /// Pool of recycled items; CreateInventoryItem takes from the end of this list.
    /// </summary>
    private List<InventoryItem> _unassignedItems;
    /// <summary>
    /// Maps each unit to the item most recently created for it; a newer item replaces the older
    /// entry.
    /// </summary>
    private Dictionary<Unit, InventoryItem> _laidOutItems;
    #endregion

    #region Events
    public delegate void UnitsDelegate(IList<Unit> units);
    /// <summary>
    /// Raised with the inventory list after reorders, and after UpdateUnits adds or removes units.
    /// </summary>
    public event UnitsDelegate UnitsChanged;

    public delegate void TileUnitDraggedDelegate();
    /// <summary>
    /// Raised when a drag ends over a grid tile while the match is not locked, before any units are
    /// moved.
    /// </summary>
    public event TileUnitDraggedDelegate TileUnitDragged;

    public delegate void SelectedUnitChangedDelegate(Unit unit);
    public event SelectedUnitChangedDelegate SelectedUnitChanged;
    #endregion

    #region Properties
    public InventoryItem DraggedItem
    {
        get { return _draggedItem; }
    }

    public List<Unit> InventoryUnits
    {
        get { return _inventoryUnits; }
    }

    public Dictionary<Unit, InventoryItem> LaidOutItems
    {
        get { return _laidOutItems; }
    }

    /// <summary>
    /// Counts every unit from the last UpdateUnits, including those placed on the grid.
    /// </summary>
    public int SlotCount
    {
        get { return RawUnits.Count; }
    }

    public Unit SelectedUnit
    {
        get { return _selectedUnit; }
        // Moves the deleted and updated subscriptions from the old unit to the new one.
        // SelectedUnitChanged is raised on every assignment, even when the value is unchanged.
        // Removing before adding means reassigning the same unit leaves exactly one handler of
        // each.
        set
        {
            if (_selectedUnit != null)
            {
                _selectedUnit.UnitDeleted -= HandleSelectedUnitDeleted;
                _selectedUnit.UnitUpdated -= HandleSelectedUnitUnitUpdated;
            }

            _selectedUnit = value;

            if (_selectedUnit != null)
            {
                _selectedUnit.UnitDeleted += HandleSelectedUnitDeleted;
                _selectedUnit.UnitUpdated += HandleSelectedUnitUnitUpdated;
            }

            if (SelectedUnitChanged != null)
            {
                SelectedUnitChanged(_selectedUnit);
            }
        }
    }

    #endregion

    #region Public methods
    public Unit GetUnitAtIndex(int index)
    {
        // Returns null for an index past the end of the inventory list.
        if (index < _inventoryUnits.Count)
        {
            return _inventoryUnits[index];
        }
        else
        {
            return null;
        }
    }

    public void DefaultSelection()
    {
        // Selects the first inventory unit, or clears the selection when the inventory is empty.
        if (_inventoryUnits.Count > 0)
        {
            SelectedUnit = _inventoryUnits[0];
        }
        else
        {
            SelectedUnit = null;
        }
    }

    /// <summary>
    /// Moves the item's unit to newIndex, clamped to the list's end after removal; a negative
    /// newIndex only removes it. Example with [A,B,C]: moving A to 2 removes it to give [B,C], then
    /// inserts at Min(2,2)=2 for [B,C,A]. Moving A to -1 leaves [B,C].
    /// </summary>
    public void ReorderItem(InventoryItem item, int newIndex)
    {
        var currentIndex = -1;
        if (item.Unit != null)
        {
            currentIndex = _inventoryUnits.IndexOf(item.Unit);
        }

        // When the unit is absent and newIndex is -1, both values are -1 and nothing changes or is
        // raised.
        if (currentIndex != newIndex)
        {
            var hasChanged = false;

            if (currentIndex >= 0)
            {
                _inventoryUnits.RemoveAt(currentIndex);
                hasChanged = true;
            }

            if (newIndex >= 0)
            {
                _inventoryUnits.Insert(Mathf.Min(newIndex, _inventoryUnits.Count), item.Unit);
                hasChanged = true;
            }

            if (hasChanged && UnitsChanged != null)
            {
                UnitsChanged(_inventoryUnits);
            }
        }
    }

    /// <summary>
    /// Starts a drag of the unit on sourceTile and takes that unit off the grid. Returns null for a
    /// null or empty tile, or when that unit is already being dragged.
    /// </summary>
    public InventoryItem StartDragInteractionFrom3D(Tile sourceTile)
    {
        if (sourceTile == null)
        {
            return null;
        }

        var unit = TileGrid.Instance.GetUnitAtTile(sourceTile);
        if (unit == null)
        {
            return null;
        }

        if (_draggedItem != null)
        {
            if (_draggedItem.Unit == unit)
            {
                return null;
            }

            // Ending the current drag can drop its unit onto a tile and swap units, so the unit on
            // sourceTile is read again. If the tile is now empty, no new drag starts and null is
            // returned.
            EndDragInteraction();
            unit = TileGrid.Instance.GetUnitAtTile(sourceTile);
        }

        if (unit != null)
        {
            // A fresh item is built for the grid unit and centred on the finger. It remembers its
            // source tile so a later drop can send a displaced unit back there.
            _draggedItem = CreateInventoryItem(unit);
            _draggedItem.ShowUnitPortrait(true, true, false);
            _draggedItem.SourceTile = sourceTile;
            _draggedItem.StartDrag(true);

            TileGrid.Instance.RemoveUnitFromTile(sourceTile);
        }

        return _draggedItem;
    }

    public InventoryItem StartDragInteractionFromItem(InventoryItem item)
    {
        // Refuses while any drag is already in progress, or when the item has no unit.
        if (_draggedItem != null || _draggedItem == item)
        {
            return null;
        }

        if (item.Unit == null)
        {
            return null;
        }

        _draggedItem = item;
        _draggedItem.StartDrag(true);

        return _draggedItem;
    }

    public void EndDragInteraction()
    {
        if (_draggedItem == null)
        {
            return;
        }

        // _draggedItem is cleared before EndDrag so IsDragging is already false for this item
        // during the drop.
        var item = _draggedItem;
        _draggedItem = null;
        item.EndDrag();

        Tile sourceTile;
        // The drop target is the grid tile under the last touch; the local named sourceTile holds
        // that target, not the item's origin.
        var screenPos = UICamera.lastTouchPosition;
        var ray = Camera.main.ScreenPointToRay(screenPos);
        TileGrid.Instance.RaycastTileGrid(ray, out sourceTile);
        TileGrid.Instance.HighlightTile(sourceTile);

        // Any unit already on the target goes to the dragged item's source tile when the drag
        // began on the grid; otherwise it gets a new inventory item. The dragged unit is then
        // placed, its portrait hidden, and ReorderItem(item, -1) takes it out of the inventory
        // list.
        if (sourceTile != null && !MatchManager.LockedForMatch)
        {
            if (TileUnitDragged != null)
            {
                TileUnitDragged();
            }

            var draggedUnit = item.Unit;

            var replacedUnit = TileGrid.Instance.GetUnitAtTile(sourceTile);
            if (replacedUnit != null)
            {
                if (item.SourceTile != null)
                {
                    TileGrid.Instance.PlaceUnitAtTile(replacedUnit, item.SourceTile);
                }
                else
                {
                    var replacedItem = CreateInventoryItem(replacedUnit);
                    InventoryPanel.Instance.AddItem(replacedItem);
                    replacedItem.ShowUnitPortrait(true, true, false);
                }

                TileGrid.Instance.RemoveUnitFromTile(sourceTile);
            }

            TileGrid.Instance.PlaceUnitAtTile(draggedUnit, sourceTile);
            item.ShowUnitPortrait(false, true, true);
            ReorderItem(item, -1);
        }
        else
        {
            // Dropped off the grid, or while the match is locked: a unit missing from the
            // inventory list (it came from the grid) has its item added to the panel, and one
            // already listed is just laid out again.
            if (_inventoryUnits.IndexOf(item.Unit) < 0)
            {
                InventoryPanel.Instance.AddItem(item);
            }
            else
            {
                // Force a re-layout since we didn't change anything but do not desire that the item remain at the drop position
                InventoryPanel.Instance.LayoutItems();
            }
        }

        // Cleared so the item carries no stale origin into its next drag or reuse.
        item.SourceTile = null;
    }

    public bool IsDraggingItem(InventoryItem item)
    {
        return item != null && _draggedItem == item;
    }

    /// <summary>
    /// Reuses the last pooled item when one exists; otherwise it instantiates the prefab and hooks
    /// its Recycled event once, so reused items never gain a second handler. The item is parented
    /// under the panel's container with the prefab's scale, and the unit's LaidOutItems entry is
    /// replaced by this item.
    /// </summary>
    public InventoryItem CreateInventoryItem(Unit unit)
    {
        InventoryItem item = null;

        var prefab = Resources.Load(UI.PathByScreen(kInventoryItemPrefabPath)) as GameObject;

        if (_unassignedItems.Count == 0)
        {
            item = (Instantiate(prefab) as GameObject).GetComponent<InventoryItem>();
            item.Recycled += HandleInventoryItemRecycled;
        }
        else
        {
            item = _unassignedItems[_unassignedItems.Count - 1];
            _unassignedItems.RemoveAt(_unassignedItems.Count - 1);
        }

        item.transform.parent = InventoryPanel.Instance.InventoryItemContainer.transform;
        item.transform.localScale = prefab.transform.localScale;

        if(_laidOutItems.ContainsKey(unit))
        {
            _laidOutItems.Remove(unit);
        }
        _laidOutItems.Add(unit, item);
        item.gameObject.SetActive(true);
        item.UpdateUnit(unit);

        return item;
    }

    /// <summary>
    /// Merges a server unit list by position. Entry i gets Index i and is matched to an existing
    /// unit with the same Index, first in the inventory and then on the grid. A deleted entry
    /// raises UnitDeleted on its match and drops it from the inventory. A new entry is placed on
    /// the tile at i's position in MatchManager.ActiveArmy, or added to the inventory when absent:
    /// with ActiveArmy [3, 0], entry 0 goes to Tiles[1] and entry 5 to the inventory.
    /// </summary>
    public void UpdateUnits(List<TickApi.Unit> responseUnits)
    {
        var newUnits = responseUnits.ConvertAll<Unit>(obj => Unit.CreateUnit(obj));
        RawUnits = newUnits;

        bool didAddNewDudes = false;
        var activeArmyIndices = MatchManager.ActiveArmy;

        for (var i = 0; i < newUnits.Count; i++)
        {
            newUnits[i].Index = i;

            // Get the old representation
            Unit currentUnit = null;
            // The predicate reads i when FindIndex runs in this same iteration, so it matches the
            // current entry.
            Predicate<Unit> IndexIsMatchingPred = u => u != null && u.Index == i;
            var iU = _inventoryUnits.FindIndex(IndexIsMatchingPred);
            if (iU >= 0)
            {
                currentUnit = _inventoryUnits[iU];
            }
            else
            {
                iU = TileGrid.Instance.Units.FindIndex(IndexIsMatchingPred);
                if (iU >= 0)
                {
                    currentUnit = TileGrid.Instance.Units[iU];
                }
            }

            var newUnit = newUnits[i];

            // Remove deleted units
            if (newUnit.ServerUnit.Deleted)
            {
                if (currentUnit != null)
                {
                    currentUnit.RaiseUnitDeleted();
                    // The grid takes its own unit off on UnitDeleted.
                    _inventoryUnits.Remove(currentUnit);
                    didAddNewDudes = true;
                }
            }
            else
            {
                // Create a new unit
                if (currentUnit == null)
                {
                    currentUnit = new Unit();
                    currentUnit.Index = i;
                    currentUnit.ClientStats = newUnit.ClientStats;

                    var iUnit = activeArmyIndices.IndexOf(i);
                    if (iUnit >= 0)
                    {
                        TileGrid.Instance.PlaceUnitAtTile(currentUnit, TileGrid.Instance.Tiles[iUnit]);
                    }
                    else
                    {
                        _inventoryUnits.Add(currentUnit);
                    }

                    didAddNewDudes = true;
                }

                // Every surviving unit, old or new, takes the latest server data and raises
                // UnitUpdated.
                currentUnit.ServerUnit = newUnit.ServerUnit;
                currentUnit.ClientStats = newUnit.ClientStats;
                currentUnit.RaiseUnitUpdated();
            }
        }

        // Only additions and deletions raise UnitsChanged and refresh the owned counts; an update
        // that only changes data does neither.
        if (didAddNewDudes)
        {
            if (UnitsChanged != null)
            {
                UnitsChanged(_inventoryUnits);
            }

            // Update preferences -- for the GA (see HasUserArmyAnalytics in Preferences.cs)
            Preferences.ChampsOwned = RawUnits.Count;
            // Tier counts come from RawUnits, so grid and inventory units are both included.
            Preferences.ChampsOwnedTier1 = RawUnits.FindAll(unit => unit.ClientStats.Tier == 1).Count;
            Preferences.ChampsOwnedTier2 = RawUnits.FindAll(unit => unit.ClientStats.Tier == 2).Count;
            Preferences.HasUserArmyAnalytics = true;
        }
    }
    #endregion

    #region Unity lifecycle
    /// <summary>
    /// All collections are created here, so other scripts must not call into the manager before its
    /// Awake.
    /// </summary>
    protected virtual void Awake()
    {
        Instance = this;

        RawUnits = new List<Unit>();
        _selectedUnit = null;

        _inventoryUnits = new List<Unit>();

        _unassignedItems = new List<InventoryItem>();
        _laidOutItems = new Dictionary<Unit, InventoryItem>();
    }

    protected virtual void Start()
    {
        // If we need to reveal a unit, then just fake the response from the server as a gift!
        if (!Preferences.ArmyManagementTutorialFinished)
        {
            var responseUnits = CreateStartingUnits();
            UpdateUnits(responseUnits);
        }
    }

    protected virtual void Update()
    {
        MoveDraggedItem();
    }
    #endregion

    #region Helpers
    /// <summary>
    /// Builds six server-side units that carry only a UnitId; repeated names still become separate
    /// units at indices 0 to 5.
    /// </summary>
    private List<global::TickApi.Unit> CreateStartingUnits()
    {
        string[] startingUnitNames = { "unit_15", "unit_10", "unit_15", "unit_0", "unit_0", "unit_10" };
        var startingUnits = new List<global::TickApi.Unit>(
            Array.ConvertAll(startingUnitNames, unitName => new global::TickApi.Unit()
            { UnitId = unitName }));
        return startingUnits;
    }

    private void HandleSelectedUnitDeleted(Unit unit)
    {
        // Clears the selection when the selected unit is deleted.
        SelectedUnit = null;
    }

    private void HandleSelectedUnitUnitUpdated(Unit unit)
    {
        // Reassigning the same unit re-raises SelectedUnitChanged so listeners refresh after the
        // update.
        SelectedUnit = unit;
    }

    /// <summary>
    /// Drops the mapping only if it still points to this item, so recycling an older item doesn't
    /// remove a newer item's entry for the same unit. The item then goes back to the pool and is
    /// reset.
    /// </summary>
    private void HandleInventoryItemRecycled(InventoryItem item)
    {
        InventoryItem itemFound;
        if(_laidOutItems.TryGetValue(item.Unit, out itemFound))
        {
            if(itemFound == item)
            {
                _laidOutItems.Remove(item.Unit);
            }
        }
        _unassignedItems.Add(item);
        item.ResetItem();
    }

    /// <summary>
    /// Runs each frame during a drag. Over the inventory panel the grid highlight is cleared;
    /// otherwise the tile under the touch is highlighted, unless the match is locked.
    /// </summary>
    private void MoveDraggedItem()
    {
        if (_draggedItem == null)
        {
            return;
        }

        _draggedItem.MoveDrag();

        if (InventoryPanel.Instance.CheckInventoryItemCollision(_draggedItem))
        {
            TileGrid.Instance.HighlightTile(null);
        }
        else if (!MatchManager.LockedForMatch)
        {
            var pos = UICamera.lastTouchPosition;
            var cam = Camera.main;
            Tile tile = null;

            var ray = cam.ScreenPointToRay(pos);
            TileGrid.Instance.RaycastTileGrid(ray, out tile);
            TileGrid.Instance.HighlightTile(tile);
        }
    }
    #endregion
}
