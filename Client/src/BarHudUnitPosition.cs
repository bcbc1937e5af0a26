/*
 * Moves this HUD node above the selected unit's health bar every LateUpdate. It converts the bar's
 * world position into the parent's local space and adds a vertical offset. Selection uses the same
 * filter as the bar panel. Deselecting keeps the last unit, so the node goes on following it.
 */
using UnityEngine;
using TickShared;

public class BarHudUnitPosition : MonoBehaviour {

	private const float kBarHudBackgroundHeight = 71.0f;

	private Attributes _focusedUnit;

	/// <summary>
	/// Runs in LateUpdate so it reads the health bar after this frame's movement.
	/// </summary>
	protected virtual void LateUpdate () {
		UpdatePosition ();
	}

	protected virtual void Start() {
		GameModel.Instance.UIController.SelectedUnitChanged += HandleSelectedCharacterChanged;
	}

	protected virtual void OnDestroy() {
		GameModel.Instance.UIController.SelectedUnitChanged -= HandleSelectedCharacterChanged;
	}
	
	private void HandleSelectedCharacterChanged (Attributes attributes, AbilityController abilites) {
		bool selected = attributes != null;
		selected = selected && (attributes.IsPlayerControlled() || Preferences.EnemyControlEnabled);
		if (selected && attributes.ForceSelectAbilityIndex < 0) { // Not forced
			_focusedUnit = attributes;
			// Repositions at once rather than waiting for the next frame.
			LateUpdate ();
		}
	}

	private void UpdatePosition () {
		if (_focusedUnit == null) {
			return;
		}
		UnitUI unitUI = UnitUIManager.Instance.UnitUIForUnit(_focusedUnit);
		SectionedBar healthBar = unitUI.HealthBar;

		float healthBarHeight = healthBar.Size.y;
		Vector3 healthBarPos = healthBar.gameObject.transform.position;
		Vector3 localHealthBarPos = transform.parent.InverseTransformPoint(healthBarPos);
		// Offset is half the 71-unit background scaled by DeviceScale.Scale plus the bar height;
		// e.g. scale 2 and height 10 give 81.
		Vector3 newPos = localHealthBarPos + new Vector3(0.0f, kBarHudBackgroundHeight / 2.0f * DeviceScale.Scale + healthBarHeight, 0.0f);
		// Keeps this node's own depth.
		newPos.z = transform.localPosition.z;
		transform.localPosition = newPos;
	}
}
