/*
 * Shows a column of status-effect buttons for the currently selected unit, plus a description
 * bubble for one clicked button. Start subscribes to GameModel's selection, effect-applied and
 * effect-removed events. A selection change rebuilds the whole column, while effect events add or
 * remove single buttons for the selected unit only. _buttons keeps display order, and
 * PositionForButton maps each index to a slot, so a removal slides later buttons into the freed
 * slots with tweens. _selectedEffectButton records which button owns the bubble, and the bubble
 * moves along with that button.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StatusEffectHudManager : MonoBehaviour
{
    /// <summary>
    /// Distance between adjacent slots.
    /// </summary>
    private const float kButtonSpacing = 40f;
    private const float kMoveTime = 0.5f;
    /// <summary>
    /// Reference height that the bubble is centred against; the border height is added to the
    /// measured text height.
    /// </summary>
    private const float kDefaultBubbleHeight = 60f;
    private const float kBubbleBorderHeight = 15f;

    [SerializeField] GameObject _buttonsOffset;
    [SerializeField] GameObject _descriptionBubble;
    [SerializeField] UISlicedSprite _bubbleSprite;
    [SerializeField] UILabel _descriptionLabel;

    /// <summary>
    /// Buttons in on-screen order; the button at index i sits at PositionForButton(i), so index 2
    /// is at y = -80 when _verticalDown is true.
    /// </summary>
    private List<StatusEffectHudButton> _buttons;
    private Attributes _selectedUnit;
    /// <summary>
    /// Null whenever no bubble is shown.
    /// </summary>
    private StatusEffectHudButton _selectedEffectButton;

    /// <summary>
    /// True for non-mobile layouts, where the column grows downward and the bubble sprite is not
    /// flipped.
    /// </summary>
    private static bool _verticalDown {
        get { return !UI.IsForMobile; }
    }

    protected virtual void Awake()
    {
        _buttons = new List<StatusEffectHudButton>();
        _selectedEffectButton = null;
    }

    protected virtual void Start()
    {
        // These subscriptions are paired with the removals in OnDestroy; without those removals
        // GameModel's events would keep references to the destroyed manager.
        GameModel.Instance.UIController.SelectedUnitChanged += HandleSelectedUnitChanged;
        GameModel.Instance.EffectApplied += HandleEffectApplied;
        GameModel.Instance.EffectRemoved += HandleEffectDeactivated;

        _descriptionBubble.SetActive(false);
    }

    protected virtual void OnDestroy()
    {
        // Detaches click handlers and hides the bubble before the event handlers are removed.
        HideAll();
        GameModel.Instance.UIController.SelectedUnitChanged -= HandleSelectedUnitChanged;
        GameModel.Instance.EffectApplied -= HandleEffectApplied;
        GameModel.Instance.EffectRemoved -= HandleEffectDeactivated;
    }

    private void HandleSelectedUnitChanged(Attributes attributes, AbilityController abilities)
    {
        // Selecting the same unit again changes nothing, so its buttons are not duplicated.
        if (attributes != _selectedUnit) {
            // Buttons exist only for a selected unit, so when nothing was selected there is
            // nothing to clear.
            if (_selectedUnit != null) {
                HideAll();
            }

            // Deselecting (null) leaves the column empty.
            if (attributes != null) {
                foreach (var effect in attributes.Effects()) {
                    AddButtonForEffect(effect);
                }
            }

            _selectedUnit = attributes;
        }
    }

    private Vector3 PositionForButton(int index)
    {
        // The sign makes indices stack downward on non-mobile: index 3 gives y = -120, or +120 on
        // mobile.
        var verticalScale = _verticalDown ? -1 : 1;
        return new Vector3(0f, verticalScale * index * kButtonSpacing, 0f);
    }

    private void AddButtonForEffect(LogicEffect effect)
    {
        // Create can return null; in that case nothing is added and existing indices are
        // unchanged.
        var hudButton = StatusEffectHudButton.Create(effect, _buttonsOffset);

        if (hudButton != null) {
            UIEventListener.Get(hudButton.gameObject).onClick += HandleStatusButtonClicked;
            // The new button takes the next free slot, which is the count before it is added.
            hudButton.transform.localPosition = PositionForButton(_buttons.Count);
            _buttons.Add(hudButton);
            hudButton.Show(true);
        }
    }

    private void HandleEffectApplied(ILogicEffectReceiver receiver, LogicEffect effect)
    {
        Attributes attributes = receiver as Attributes;
        // Effects on other units, or on receivers that are not Attributes, are ignored.
        if (attributes != null && _selectedUnit == attributes) {
            AddButtonForEffect(effect);
        }
    }

    private void HandleEffectDeactivated(ILogicEffectReceiver receiver, LogicEffect effect)
    {
        Attributes attributes = receiver as Attributes;
        if (attributes != null && _selectedUnit == attributes) {
            // Matches on the effect reference; only the first matching button is removed.
            var effectIndex = _buttons.FindIndex(obj => obj.Effect == effect);
            if (effectIndex >= 0) {
                var hudButton = _buttons[effectIndex];
                // The bubble belongs to the departing button, so it is closed first.
                if (hudButton == _selectedEffectButton) {
                    HideBubble();
                }
                hudButton.Hide(true);
                UIEventListener.Get(hudButton.gameObject).onClick -= HandleStatusButtonClicked;
                _buttons.RemoveAt(effectIndex);

                // Every later button moves up one slot: removing index 1 of 4 sends the former
                // buttons 2 and 3 to slots 1 and 2.
                for (var i = effectIndex; i < _buttons.Count; ++i) {
                    MoveButtonToIndex(_buttons[i], i);
                }
            }
        }
    }

    private void MoveButtonToIndex(StatusEffectHudButton button, int index)
    {
        // A tween still running from an earlier removal is stopped, so the new move starts from
        // the button's current position.
        iTween.Stop(button.gameObject, "move_button");

        var args = new Hashtable();
        args.Add("name", "move_button");
        args.Add("from", button.transform.localPosition);
        args.Add("to", PositionForButton(index));
        args.Add("time", kMoveTime);
        args.Add("easetype", iTween.EaseType.linear);
        // No onupdatetarget is given, so iTween sends this update message to the button's own
        // GameObject, not to this manager.
        args.Add("onupdate", "HandleButtonTweenUpdate");
        // Keeps moving even when the time scale is zero.
        args.Add("ignoretimescale", true);
        iTween.ValueTo(button.gameObject, args);

        // The bubble gets the same duration and easing as the button, so the two stay aligned
        // during the slide.
        if(button == _selectedEffectButton) {
            iTween.Stop(_descriptionBubble.gameObject, "move_bubble");

            var bubblePosition = PositionForButton(index);
            // Centres the bubble's current height against the default: a sprite height of 90
            // shifts y by (60 - 90) / 2 = -15.
            bubblePosition.y += (kDefaultBubbleHeight - _bubbleSprite.transform.localScale.y)/2;

            args = new Hashtable();
            args.Add("name", "move_bubble");
            args.Add("from", _descriptionBubble.transform.localPosition);
            args.Add("to", bubblePosition);
            args.Add("time", kMoveTime);
            args.Add("easetype", iTween.EaseType.linear);
            args.Add("onupdate", "HandleBubbleTweenUpdate");
            // Routes updates to this manager, where HandleBubbleTweenUpdate applies each position.
            args.Add("onupdatetarget", gameObject);
            args.Add("ignoretimescale", true);
            iTween.ValueTo(_descriptionBubble.gameObject, args);
        }
    }
    
    private void HandleBubbleTweenUpdate(Vector3 position)
    {
        _descriptionBubble.transform.localPosition = position;
    }

    /// <summary>
    /// Detaching the handlers stops hidden buttons from reaching HandleStatusButtonClicked;
    /// HideBubble also resets the selected button.
    /// </summary>
    private void HideAll()
    {
        foreach (var button in _buttons) {
            UIEventListener.Get(button.gameObject).onClick -= HandleStatusButtonClicked;
            button.Hide(true);
        }

        _buttons.Clear();
        HideBubble();
    }

    private void HandleStatusButtonClicked(GameObject clickedObject)
    {
        var effectButton = clickedObject.GetComponent<StatusEffectHudButton>();
        // Clicks from objects without a StatusEffectHudButton are ignored.
        if (effectButton == null) {
            return;
        }

        // Clicking the selected button again toggles its bubble off.
        if (_selectedEffectButton == effectButton) {
            _selectedEffectButton = null;
            HideBubble();
        }
        else {
            _selectedEffectButton = effectButton;
            // The text key is the effect's TickObjectName plus "_description", and the bubble is
            // anchored at the button's current local position.
            UpdateDescriptionBubble(effectButton.Effect.ClientStats.TickObjectName + "_description", effectButton.transform.localPosition);
        }
    }

    private void UpdateDescriptionBubble(string description, Vector3 bubblePosition)
    {
        // Opposite sign to PositionForButton's scale.
        var verticalScale = _verticalDown ? 1 : -1;

        _descriptionLabel.SetFormat(description);
        // Activated before the label bounds are measured below.
        _descriptionBubble.SetActive(true);

        var scale = _bubbleSprite.transform.localScale;
        // Width is kept positive so the height derived from it is positive.
        scale.x = Mathf.Abs(scale.x);
        var bounds = NGUIMath.CalculateRelativeWidgetBounds(_descriptionLabel.transform);
        // Height follows the label's aspect ratio at the bubble width, plus the border: a 200x50
        // label at width 240 gives 240 * 0.25 + 15 = 75.
        scale.y = (bounds.size.y/bounds.size.x)*scale.x + kBubbleBorderHeight;

        // With that height of 75 on non-mobile, y shifts by (60 - 75) / 2 = -7.5.
        bubblePosition.y += verticalScale * (kDefaultBubbleHeight - scale.y)/2;

        // On mobile the bubble is also raised by its height minus one spacing, for example 75 - 40
        // = 35, pairing with the 180° flip applied below.
        if (!_verticalDown) {
            bubblePosition.y += scale.y - kButtonSpacing;
        }

        _descriptionBubble.transform.localPosition = bubblePosition;

        _bubbleSprite.transform.localScale = scale;
        _bubbleSprite.transform.localEulerAngles = new Vector3(_verticalDown ? 0 : 180, 0, 0);
    }

    /// <summary>
    /// Clearing the selection means the next click on any button opens the bubble again.
    /// </summary>
    private void HideBubble()
    {
        _selectedEffectButton = null;
        _descriptionBubble.SetActive(false);
    }
}
