/*
 * Inventory tile for one unit that turns touch gestures into either a unit drag or a scroll of the
 * inventory panel. A press starts a short hold timer. Holding, or dragging within 45 degrees of
 * straight up, hands the item to ArmyManagementInventoryManager as the dragged item; other drags
 * scroll the panel, and a plain tap selects the unit. The manager moves the item each frame
 * through MoveDrag and ends the drag on release. The item also mirrors the manager's selection,
 * refreshes its labels when its unit updates, and raises Recycled so the manager can pool it.
 */
using UnityEngine;
using System.Collections;
using FacebookPlatform;

public class InventoryItem : UnitItem
{
    #region Constants
    /// <summary>
    /// Angles are measured from straight up; drags in [0, 45) degrees start a unit drag, and larger
    /// ones scroll.
    /// </summary>
    private const float kMinScrollAngle = 0;
    private const float kMaxScrollAngle = 45;

    /// <summary>
    /// Hold time before a press turns into a drag.
    /// </summary>
    private const float kDragHoldSeconds = .15f;

    /// <summary>
    /// Horizontal gap between the tier sprite and the upgrade arrow: 10 on mobile, 5 elsewhere.
    /// </summary>
    private static float _upgradeArrowPadding
    {
        get 
        {
            return UI.IsForMobile ? 10 : 5;
        }
    }
    #endregion

    #region Events
    public delegate void InventoryItemDelegate(InventoryItem item);
    public event InventoryItemDelegate Recycled;
    #endregion

    #region Variables
    [HideInInspector]
    public Tile SourceTile;
    
    // Upgrade arrow
    [SerializeField]
    UISprite _upgradableSprite;
    
    // Upgrade arrow and tier text
    [SerializeField]
    TierSprite _tierSprite;

    // Level
    [SerializeField]
    UILabel _levelLabel;

    private Vector3 _dragPositionOffset;
    private bool _scrollStarted;
    #endregion

    #region Properties
    public bool IsDragging
    {
        // Asks the manager rather than keeping a flag, so it is false when no manager exists.
        get { return ArmyManagementInventoryManager.Instance != null && ArmyManagementInventoryManager.Instance.IsDraggingItem(this); }
    }
    #endregion

    #region PublicMethods
    public override string ToString()
    {
        return string.Format("[{1}, IsDragging={0}]", IsDragging, base.ToString());
    }

    public override void ResetItem()
    {        
        SourceTile = null;
        base.ResetItem();
    }

    /// <summary>
    /// Lifts the item out of the scroll container into its parent and pushes it to z -10 (portrait
    /// to -1) so it draws over the list. With centerOnFinger the item sits on the touch point;
    /// otherwise its offset from the touch is kept, in the screen plane only.
    /// </summary>
    public void StartDrag(bool centerOnFinger)
    {
        if (Unit != null)
        {
            _thisTransform.parent = InventoryPanel.Instance.InventoryItemContainer.transform.parent;
            var newPos = _thisTransform.localPosition;
            newPos.z = -10;
            _thisTransform.localPosition = newPos;

            newPos = _portrait.transform.localPosition;
            newPos.z = -1;
            _portrait.transform.localPosition = newPos;

            var startPos = UICamera.currentCamera.ScreenToWorldPoint(UICamera.lastTouchPosition);

            if (centerOnFinger)
            {
                _dragPositionOffset = Vector3.zero;
            }
            else
            {
                _dragPositionOffset = _thisTransform.position - startPos;
                _dragPositionOffset.z = 0;
            }

            UpdatePosition(_thisTransform.localPosition);

            ChangeDragExpanded(true);
        }
    }

    public void MoveDrag()
    {
        // Follows the last touch plus the stored offset, keeping the item's current depth.
        var newPos = UICamera.currentCamera.ScreenToWorldPoint(UICamera.lastTouchPosition);
        newPos.z = _thisTransform.position.z;
        _thisTransform.position = newPos + _dragPositionOffset;
    }

    public void EndDrag()
    {
        // Returns the item to the scroll container it left in StartDrag.
        _thisTransform.parent = InventoryPanel.Instance.InventoryItemContainer.transform;
        ChangeDragExpanded(false);
    }

    public override void Recycle()
    {
        // Base recycling runs first; the event then lets the manager pool and reset the item.
        base.Recycle();

        if (Recycled != null)
        {
            Recycled(this);
        }
    }
    #endregion

    #region Unity lifecycle
    protected virtual void Start()
    {
        // Requires the manager's Awake to have run already.
        ArmyManagementInventoryManager.Instance.SelectedUnitChanged += HandleSelectedUnitChanged;
    }

    protected override void OnDestroy()
    {
        ArmyManagementInventoryManager.Instance.SelectedUnitChanged -= HandleSelectedUnitChanged;
        base.OnDestroy();
    }
    #endregion

    #region UnitItem implementations
    /// <summary>
    /// Moves the UnitDeleted handler to the new unit, resets and hides the portrait, and updates
    /// the selection highlight.
    /// </summary>
    protected override void UnitChanged(Unit oldUnit, Unit newUnit)
    {
        base.UnitChanged(oldUnit, newUnit);

        if (oldUnit != null)
        {
            oldUnit.UnitDeleted -= HandleUnitDeleted;
        }

        if (newUnit != null)
        {
            newUnit.UnitDeleted += HandleUnitDeleted;
            _portrait.transform.localScale = Vector3.one;
            _portrait.gameObject.SetActive(false);
        }

        ToggleSelectionHighlight(Unit != null && Unit == ArmyManagementInventoryManager.Instance.SelectedUnit);
    }

    /// <summary>
    /// Units without ClientStats get only the base update.
    /// </summary>
    protected override void HandleUnitUpdated(Unit updatedUnit)
    {
        base.HandleUnitUpdated(updatedUnit);

        if (updatedUnit.ClientStats == null)
        {
            return;
        }

        _unitLabel.SetValue(global::Unit.GetDisplayName(updatedUnit.ClientStats));
        _tierSprite.ChangeToUnit(updatedUnit.ClientStats);

        var newLocalPosition = _tierSprite.transform.localPosition;
        // The arrow sits right of the tier sprite by its x scale plus padding: a tier sprite at x
        // 20 with scale 30 on mobile puts the arrow at x 60.
        newLocalPosition.x += _tierSprite.transform.localScale.x + _upgradeArrowPadding;
        _upgradableSprite.transform.localPosition = newLocalPosition;
        _upgradableSprite.enabled = PricingUpgradeConf.CanSpecialize(updatedUnit.ClientStats);

        // Level is derived from the unit's tier and XP.
        _levelLabel.SetFormat("level_format", UnitLevelData.CurrentLevelForXp(updatedUnit.ClientStats.Tier, (int)updatedUnit.ServerUnit.Xp));

        _upgradableSprite.gameObject.SetActive(false);
    }

    protected override void HandlePricingChanged()
    {
        base.HandlePricingChanged();

        if (Unit != null)
        {
            _upgradableSprite.enabled = PricingUpgradeConf.CanSpecialize(Unit.ClientStats);
        }
    }
    #endregion

    #region Helper methods
    /// <summary>
    /// Forwards the press to the scroll panel. On release the hold timer stops, and then an active
    /// drag ends, or the unit is selected if no scroll happened. _scrollStarted is reset after
    /// every press and release.
    /// </summary>
    private void OnPress(bool isDown)
    {
        InventoryPanel.Instance.DraggablePanel.Press(isDown);

        if (isDown)
        {
            StartCoroutine("TransitionToDrag");
        }
        else
        {
            StopCoroutine("TransitionToDrag");

            if (IsDragging)
            {
                ArmyManagementInventoryManager.Instance.EndDragInteraction();
            }
            else if (!_scrollStarted)
            {
                ArmyManagementInventoryManager.Instance.SelectedUnit = Unit;
            }
        }

        _scrollStarted = false;
    }

    private void OnDrag(Vector2 delta)
    {
        if (IsDragging)
        {
            return;
        }

        // Vector2.Angle returns 0 to 180 degrees: delta (1, 3) is about 18 degrees and starts a
        // drag, (3, 1) is about 72 and scrolls, and any downward drag scrolls.
        var angle = Mathf.Abs(Vector2.Angle(new Vector2(0, 1), delta));

        if (!_scrollStarted && angle >= kMinScrollAngle && angle < kMaxScrollAngle)
        {
            ArmyManagementInventoryManager.Instance.SelectedUnit = Unit;
            ArmyManagementInventoryManager.Instance.StartDragInteractionFromItem(this);
        }
        else
        {
            // Once scrolling begins, further moves keep scrolling until release and the selection
            // stays cleared.
            _scrollStarted = true;
            ArmyManagementInventoryManager.Instance.SelectedUnit = null;
            InventoryPanel.Instance.DraggablePanel.Drag(delta);
        }
    }

    /// <summary>
    /// After the hold delay, unless a scroll began, the panel press is released so it stops
    /// scrolling, and the unit is selected and dragged.
    /// </summary>
    private IEnumerator TransitionToDrag()
    {
        yield return new WaitForSeconds(kDragHoldSeconds);

        if (!_scrollStarted)
        {
            InventoryPanel.Instance.DraggablePanel.Press(false);
            ArmyManagementInventoryManager.Instance.SelectedUnit = Unit;
            ArmyManagementInventoryManager.Instance.StartDragInteractionFromItem(this);
        }
    }

    private void HandleUnitDeleted(Unit unit)
    {
        // Hides the portrait once the unit is deleted.
        ShowUnitPortrait(false, true, true);
    }

    private void HandleSelectedUnitChanged(Unit selectedUnit)
    {
        // Highlights only when this item holds the newly selected unit; a null selection clears
        // every highlight.
        ToggleSelectionHighlight(Unit != null && Unit == selectedUnit);
    }
    #endregion
}
