/*
 * An inventory slot that shows a Unit's portrait and animates it with iTween. It slides to new
 * layout positions, scales the portrait in or out, and grows slightly while dragged. Each
 * animation sets its own flag and clears it in its completion callback. When a hide was requested
 * with destroy, the last callback to find no animation still running recycles the item by
 * deactivating it. ResetItem, which Awake also calls, returns the item to its starting state. The
 * portrait sprite follows the unit through its UnitUpdated event.
 */
using System;
using System.Collections;
using UnityEngine;

public class UnitItem : MonoBehaviour
{
    /// <summary>
    /// Zero scale is both where the expand animation starts and where the shrink animation ends.
    /// </summary>
    private readonly Vector3 kInventoryShrinkScale = Vector3.zero;
    /// <summary>
    /// Grows 10% in x and y while dragged and leaves z unchanged.
    /// </summary>
    private readonly Vector3 kInventoryDragExpandScale = new Vector3( 1.1f, 1.1f, 1.0f );

    [SerializeField]
    private float _inventoryShiftMoveSeconds = 0.3f;

    [SerializeField]
    private iTween.EaseType _inventoryShiftEaseType = iTween.EaseType.easeInOutCubic;

    private const string kMoveToTweenName = "MoveTo";
    private const string kShrinkExpandTweenName = "ShrinkExpand";
    private const float kInventoryExpandSeconds = 0.3f;
    private const iTween.EaseType kInventoryExpandEaseType = iTween.EaseType.easeOutExpo;
    private const float kInventoryDragExpandSeconds = 0.1f;

    protected Transform _thisTransform;

    [SerializeField]
    protected GameObject _portrait; //the thing to show/hide when the portrait should be visible
    
    [SerializeField]
    protected UILabel _unitLabel;

    [SerializeField]
    protected UISprite _portraitSprite;
    
    [SerializeField]
    private UISprite _highlightSprite;

    private bool _isMoveTweening;
    private bool _isShrinkExpandTweening;
    private bool _isDragExpandTweening;
    private bool _isShowingPortrait;
    private bool _hasLayout;
    private bool _destroyAfterAnimations;

    private Unit _unit;
    private Vector3 _desiredMovePosition;

    /// <summary>
    /// The portrait sprite's local scale is taken as the item's dimensions.
    /// </summary>
    virtual public Vector2 Size { get { Vector3 size = _portraitSprite.transform.localScale; return new Vector2( size.x, size.y ); } }
    public UISprite PortraitSprite { get { return _portraitSprite; } }
    public Unit Unit { get { return _unit; } }

    #region Updating Position with Tween
    public virtual void ResetItem()
    {
        UpdateUnit( null );

        // The MaxValue sentinel differs from any real layout position, so the next UpdatePosition
        // always counts as a change.
        _desiredMovePosition = new Vector3( float.MaxValue, float.MaxValue, float.MaxValue );
        _isShowingPortrait = false;
        _isMoveTweening = false;
        _isShrinkExpandTweening = false;
        _destroyAfterAnimations = false;
        // With no layout, the next position snaps into place instead of tweening.
        _hasLayout = false;
    }

    virtual public void UpdateUnit( Unit newUnit )
    {
        // Setting the same unit again does nothing, so event handlers are not subscribed twice.
        if( newUnit != _unit )
        {
            Unit oldUnit = _unit;
            _unit = newUnit;

            UnitChanged( oldUnit, _unit );
        }
    }

    virtual public void Recycle()
    {
        // Only deactivates the object; it does not clear any state.
        gameObject.SetActive( false );
    }

    public void UpdatePosition( Vector3 newPosition )
    {
        // Repeating the current target is ignored, so repeated layout passes don't restart a
        // running slide.
        if( _desiredMovePosition != newPosition )
        {
            _desiredMovePosition = newPosition;

            if( _hasLayout )
            {
                // The running slide is stopped so two tweens don't fight over the position; the
                // new one starts from the current, possibly mid-way, position.
                iTween.StopByName( gameObject, kMoveToTweenName );

                Hashtable arguments = new Hashtable();
                arguments.Add( "name", kMoveToTweenName );
                arguments.Add( "from", _thisTransform.localPosition );
                arguments.Add( "to", _desiredMovePosition );
                arguments.Add( "time", _inventoryShiftMoveSeconds );
                arguments.Add( "easetype", _inventoryShiftEaseType );
                arguments.Add( "onupdate", "HandleShiftTweenUpdate" );
                arguments.Add( "oncomplete", "HandleShiftTweenComplete" );
                arguments.Add( "oncompletetarget", gameObject );
                arguments.Add( "ignoretimescale", true );

                // ValueTo only interpolates the Vector3; HandleShiftTweenUpdate applies each value
                // to the transform.
                iTween.ValueTo( gameObject, arguments );
                _isMoveTweening = true;
            }
            else
            {
                _thisTransform.localPosition = newPosition;
                // The first position after a reset is applied instantly, and only later changes
                // animate.
                _hasLayout = true;
            }
        }
    }
    #endregion
    
    #region Show/Hide Unit Portrait
    public void ShowUnitPortrait( bool show, bool animate, bool destroy )
    {
        // Showing requires a unit, but hiding is always allowed.
        if( show && Unit == null )
        {
            return;
        }

        if( show != _isShowingPortrait )
        {
            _isShowingPortrait = show;
            // destroy only applies when hiding; a show request clears any pending destroy.
            _destroyAfterAnimations = _isShowingPortrait == false && destroy;
            // Stops any shrink or expand in progress so the new request takes over.
            iTween.StopByName( gameObject, kShrinkExpandTweenName );

            if( animate )
            {
                _isShrinkExpandTweening = true;
                if( _isShowingPortrait )
                {
                    // The expand animation always starts from zero scale.
                    _portrait.transform.localScale = kInventoryShrinkScale;
                    _portrait.SetActive( true );

                    // The highlight is visible only when this item's unit is the inventory's
                    // selected unit.
                    ToggleSelectionHighlight( Unit != null && Unit == ArmyManagementInventoryManager.Instance.SelectedUnit );

                    Hashtable arguments = new Hashtable();
                    arguments.Add( "name", kShrinkExpandTweenName );
                    arguments.Add( "scale", Vector3.one );
                    arguments.Add( "time", kInventoryExpandSeconds );
                    arguments.Add( "easetype", kInventoryExpandEaseType );
                    arguments.Add( "ignoretimescale", true );
                    arguments.Add( "oncompletetarget", gameObject );
                    arguments.Add( "oncomplete", "HandleExpandTweenComplete" );

                    iTween.ScaleTo( _portrait, arguments );
                }
                else
                {
                    // The collider is disabled as soon as shrinking starts, while expanding
                    // re-enables it only after the animation completes.
                    collider.enabled = false;

                    Hashtable arguments = new Hashtable();
                    arguments.Add( "name", kShrinkExpandTweenName );
                    arguments.Add( "scale", kInventoryShrinkScale );
                    arguments.Add( "time", kInventoryExpandSeconds );
                    arguments.Add( "easetype", kInventoryExpandEaseType );
                    arguments.Add( "ignoretimescale", true );
                    arguments.Add( "oncompletetarget", gameObject );
                    arguments.Add( "oncomplete", "HandleShrinkTweenComplete" );

                    iTween.ScaleTo( _portrait, arguments );
                }
            }
            else
            {
                if( _isShowingPortrait )
                {
                    _portrait.transform.localScale = Vector3.one;
                }
                else
                {
                    _portrait.transform.localScale = kInventoryShrinkScale;
                }

                // Without animation, scale, collider and active state change at once, and no
                // completion callback runs.
                collider.enabled = _isShowingPortrait;
                _portrait.SetActive( _isShowingPortrait );

                ToggleSelectionHighlight( Unit != null && Unit == ArmyManagementInventoryManager.Instance.SelectedUnit );
            }
        }
    }

    public void ToggleSelectionHighlight( bool isVisible )
    {
        if( _highlightSprite != null )
        {
            _highlightSprite.enabled = isVisible;
        }
    }
    #endregion

    public override string ToString()
    {
        return String.Format( "[Item: position:{0} portrait.position:{1} unit:{2}",
                              _thisTransform != null ? _thisTransform.position.ToString() : String.Empty,
                             _portrait.transform.position,
                             Unit );
    }

    #region Unity Functions
    virtual protected void UnitChanged( Unit oldUnit, Unit newUnit )
    {
        if( oldUnit != null )
        {
            oldUnit.UnitUpdated -= HandleUnitUpdated;
        }

        // Subscribes to the new unit and applies its data right away, so the sprite matches
        // without waiting for an update event.
        if( _unit != null )
        {
            _unit.UnitUpdated += HandleUnitUpdated;
            HandleUnitUpdated( _unit );
        }
    }

    virtual protected void HandleUnitUpdated( Unit updatedUnit )
    {
        // The sprite name is the unit's TickObjectName plus a size suffix, e.g. "_R200x130" on
        // mobile and "_R292x188" otherwise.
        _portraitSprite.spriteName = updatedUnit.ClientStats.TickObjectName + ( UI.IsForMobile ? "_R200x130" : "_R292x188" );
    }

    /// <summary>
    /// An empty hook, run when the store config changes, for subclasses to override.
    /// </summary>
    virtual protected void HandlePricingChanged() { }

    protected void ChangeDragExpanded( bool expand )
    {
        Vector3 target = expand ? kInventoryDragExpandScale : Vector3.one;
        // When the item is already at the target scale, no tween starts and the flag is cleared.
        bool wantsTween = _thisTransform.localScale != target;
        const string kAnimationName = "DragExpand";

        iTween.StopByName( kAnimationName );
        _isDragExpandTweening = wantsTween;

        if( wantsTween )
        {
            Hashtable arguments = new Hashtable();
            arguments.Add( "name", kAnimationName );
            arguments.Add( "scale", target );
            arguments.Add( "time", kInventoryDragExpandSeconds );
            arguments.Add( "easetype", kInventoryExpandEaseType );
            arguments.Add( "ignoretimescale", true );
            arguments.Add( "oncompletetarget", gameObject );
            arguments.Add( "oncomplete", "HandleDragExpandTweenComplete" );

            iTween.ScaleTo( gameObject, arguments );
        }
    }

    virtual protected void Awake()
    {
        _thisTransform = gameObject.transform;
        // Subscribed here and removed in OnDestroy.
        GlobalTickApiHandler.StoreConfigChanged += HandlePricingChanged;
        ResetItem();
    }

    virtual protected void OnDestroy()
    {
        GlobalTickApiHandler.StoreConfigChanged -= HandlePricingChanged;
    }
    #endregion

    /// <summary>
    /// Recycling waits until none of the three animations is in flight.
    /// </summary>
    bool IsTweening { get { return _isMoveTweening || _isShrinkExpandTweening || _isDragExpandTweening; } }

    void HandleShiftTweenUpdate( Vector3 value )
    {
        _thisTransform.localPosition = value;
    }

    void HandleShiftTweenComplete()
    {
        _isMoveTweening = false;

        // Each completion callback checks for recycling, because whichever animation finishes last
        // must trigger it.
        if( _destroyAfterAnimations && !IsTweening )
        {
            Recycle();
        }

        // After each slide, the portrait's local z is set back to 0.
        Vector3 p = _portrait.transform.localPosition;
        p.z = 0.0f;
        _portrait.transform.localPosition = p;
    }

    void HandleExpandTweenComplete()
    {
        _isShrinkExpandTweening = false;
        // Input returns only once the portrait is fully expanded.
        collider.enabled = true;
    }

    void HandleShrinkTweenComplete()
    {
        _isShrinkExpandTweening = false;
        // The portrait is deactivated after it reaches zero scale.
        _portrait.SetActive( false );

        if( _destroyAfterAnimations && !IsTweening )
        {
            Recycle();
        }
    }
    
    void HandleDragExpandTweenComplete()
    {
        _isDragExpandTweening = false;

        if( _destroyAfterAnimations && !IsTweening )
        {
            Recycle();
        }
    }
}
