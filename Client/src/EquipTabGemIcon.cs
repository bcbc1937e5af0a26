/*
 * A gem icon that can sit in a grid, tile or sell slot and be dragged between them. Presses on
 * grid slots are shared with the scrolling grid panel: a mostly vertical drag or holding for
 * kDragTimeWindow starts a gem drag, a fast horizontal drag passes the motion to the panel, and a
 * plain release selects the gem. Releasing a drag places the icon in the slot under the touch,
 * swapping with any icon already there. Each Update follows the touch while dragging and eases the
 * scale toward the slot's scale.
 */
using System.Collections;
using UnityEngine;

public class EquipTabGemIcon : MonoBehaviour
{
	private static float _gemScale = UI.IsForMobile ? 1.6f : 0.8f;
	private const string kPrefabPath = "UI/Overlays/UnitDetail/EquipTabGemIcon";
	private const float kDragAngleThreshold = 80f;
	private const float kDragTimeWindow = .1f;
	private const float kScrollSpeedThreshold = 500f;
	private const float kGemScaleSpeed = 3f;

	/// <summary>
	/// Index of the unit in the inventory wearing this gem, or -1; Create sets -1 when it is the
	/// unit being edited, so only gems on other units are dimmed and labelled.
	/// </summary>
	[HideInInspector] public int EquippedUnitIndex;
	[HideInInspector] public TickApi.Gem Gem;
	
	private EquipTabGemSlot _slot;
	private bool _dragging;
	private bool _scrolling;

	#pragma warning disable 109
	[SerializeField] private GemImage _gemImage;
	[SerializeField] private UILabel _equippedLabel;
	#pragma warning restore 109

	public bool BeingClicked { get { return _dragging || _scrolling;  } }
	public GemImage GemImage { get { return _gemImage; } }
	public TickApi.Unit EquippedUnit { get { return ArmyManagement.Inventory.Units[EquippedUnitIndex]; } }
	private float _targetScale { get { return _dragging ? _gemScale : _slot.GemScale; } }

	public static EquipTabGemIcon Create(TickApi.Gem gem, GameObject parent)
	{
		GameObject prefab = Resources.Load(kPrefabPath) as GameObject;
		EquipTabGemIcon icon = NGUITools.AddChild(parent, prefab).GetComponent<EquipTabGemIcon>();
		
		icon.Gem = gem;
		icon._gemImage.Set(gem);
		icon.EquippedUnitIndex = GemData.UnitIndexForGem(gem);
		if (icon.EquippedUnitIndex == EquipTab.Unit.Index) {
			icon.EquippedUnitIndex = -1;
		}

		return icon;
	}

	public void PlaceInSlot(EquipTabGemSlot slot, bool instantScale = false, bool equip = true)
	{
		_slot = slot;
		transform.position = _slot.GemLocation.position;
		// Grid slots are parented to the grid panel so they scroll with it; other slots go on the
		// dragging panel.
		slot.SetGem(this, equip);
		EquipTab.UpdateHighlightedSlot(null);
		if (_slot is EquipTabGemGridSlot) {
			transform.parent = EquipTab.GridPanel.transform;
		} else {
			transform.parent = EquipTab.DraggingPanel.transform;
		}
		_gemImage.CheckParent();
		_equippedLabel.CheckParent();
		if (instantScale) {
			transform.localScale = new Vector3(slot.GemScale, slot.GemScale, 1);
		}
	}

	protected virtual void Update()
	{
		if (EquippedUnitIndex != -1) {
			_equippedLabel.gameObject.SetActive(true);
			_gemImage.Sprite.alpha = .5f;
		} else {
			_equippedLabel.gameObject.SetActive(false);
			_gemImage.Sprite.alpha = 1f;
		}

		if (_dragging) {
			Vector3 mouseWorld = UICamera.currentCamera.ScreenToWorldPoint(UICamera.lastTouchPosition);
			transform.position = mouseWorld;
			EquipTab.UpdateHighlightedSlot(null);
		}

		// Keeps z at 0 after following the touch so the icon stays on its panel's plane.
		transform.localPosition = Vector3Utility.ModifyZ(transform.localPosition, 0);

		if (_dragging) {
			_gemImage.Sprite.depth = 3;
		} else if (_slot != null && _slot is EquipTabGemTileGridSlot) {
			EquipTabGemTileGridSlot slot = (_slot as EquipTabGemTileGridSlot);
			_gemImage.Sprite.depth = slot.SpriteDepth;
		} else {
			_gemImage.Sprite.depth = 0;
		}

		// Eases scale at kGemScaleSpeed per second; e.g. going from 0.8 to 1.6 takes about 0.27 s.
		float scale = transform.localScale.x;
		if (scale < _targetScale) {
			scale = Mathf.Min(scale + kGemScaleSpeed * Time.deltaTime, _targetScale);
		} else if (scale > _targetScale) {
			scale = Mathf.Max(scale - kGemScaleSpeed * Time.deltaTime, _targetScale);
		}
		transform.localScale = new Vector3(scale, scale, 1);
	}

	protected virtual void OnPress(bool isPressed)
	{
		// Icons outside the grid drag right away, since there is no panel scroll to tell apart.
		if (!(_slot is EquipTabGemGridSlot)) {
			if (isPressed) {
				StartDragging();
			} else {
				StopDragging();
			}
			return;
		}
		EquipTab.GridDraggablePanel.Press(isPressed);
		if (isPressed) {
			_dragging = false;
			_scrolling = false;
			// Started and stopped by name, so the release below cancels the pending hold-to-drag.
			StartCoroutine("TransitionToDrag");
		} else {
			StopCoroutine("TransitionToDrag");
			if (_dragging) {
				StopDragging();
			} else if (!_scrolling) {
				Select();
			}
		}
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (_scrolling) {
			EquipTab.GridDraggablePanel.Drag(delta);
		}
		if (_dragging || _scrolling) {
			return;
		}
		// Angle from vertical; e.g. a delta of (10, 1) is about 84 degrees, so no drag, and at a
		// frame time of 0.016 s its speed of 625 makes it a scroll.
		float angle = Mathf.Min(Mathf.Abs(Vector2.Angle(new Vector2(0, 1), delta)), Mathf.Abs(Vector2.Angle(new Vector2(0, -1), delta)));
		if (angle <= kDragAngleThreshold) {
			StartDragging();
			return;
		}
		float speed = Mathf.Abs(delta.x / Time.deltaTime);
		if (speed >= kScrollSpeedThreshold) {
			_scrolling = true;
			return;
		}
	}

	private IEnumerator TransitionToDrag()
	{
		yield return new WaitForSeconds(kDragTimeWindow);
		if (!_dragging && !_scrolling) {
			StartDragging();
		}
	}

	private void Select()
	{
		EquipTabGemFocus.DisplayForGem(Gem);
		EquipTab.UpdateHighlightedSlot(_slot);
		AudioManager.PlaySound("Audio/UI/sfx_ui_item_pickup");
	}

	private void StartDragging()
	{
		Select();
		_dragging = true;
		transform.parent = EquipTab.DraggingPanel.transform;
		_gemImage.CheckParent();
		_equippedLabel.CheckParent();
	}

	private void StopDragging()
	{
		// No target returns the gem to its slot without equipping, and moving onto an empty grid
		// slot from a grid slot also snaps back.
		EquipTabGemSlot newSlot = EquipTab.SlotAtCurrentPosition();
		if (newSlot == null) {
			PlaceInSlot(_slot, false, false);
		} else if (_slot is EquipTabGemGridSlot && newSlot is EquipTabGemGridSlot && newSlot.GemIcon == null) {
			PlaceInSlot(_slot, false, false);
			newSlot.Unhighlight();
		} else {
			// A swap between two tile grid slots passes equip = false to the slots; any other move
			// passes true, and the displaced icon takes this icon's old slot.
			bool swappable = newSlot is EquipTabGemTileGridSlot && _slot is EquipTabGemTileGridSlot;
			bool equip = !swappable;
			_slot.ReleaseGem(equip);
			if (newSlot.GemIcon != null) {
				EquipTabGemIcon otherGemIcon = newSlot.GemIcon;
				newSlot.ReleaseGem(equip);
				otherGemIcon.PlaceInSlot(_slot, false, equip);
			}
			PlaceInSlot(newSlot, false, equip);
		}
		_dragging = false;
		AudioManager.PlaySound("Audio/UI/sfx_ui_item_drop");
	}
}
