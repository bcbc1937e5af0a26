/*
 * Slides the tooltip and its linked offset objects vertically: y 0 is fully shown, the tooltip
 * height is subtracted when tooltips are off or no ability has been tapped, and the name strip
 * height when this instance has one and no character is selected. Awake snaps everything to the
 * fully hidden position; Update then moves it toward the target at a fixed speed. The tapped
 * ability is kept until another tap or a change to a different unit.
 */
using UnityEngine;

public class AbilityTooltipPositioning : MonoBehaviour {

	private const float kUnitNameHeight = 60.0f;
	private static float _tooltipHeight { get { return UI.IsForMobile ? 69.0f : 82.0f; } }
	private const float kTweenSpeed = 500f;

	[SerializeField] private GameObject[] offsets;

	[SerializeField] private bool _unitName;

	private Attributes _focusedUnit;
	private Ability _tooltipAbility;

	protected virtual void Awake () {
		// We always want to hide our tooltip unless we have an ability attached.
		float height = -_tooltipHeight - (_unitName ? kUnitNameHeight : 0.0f);
		transform.localPosition = new Vector3(0.0f, height, 0.0f);
		// Offsets get the same absolute y, not one relative to their own.
		foreach (GameObject go in offsets) {
			go.transform.localPosition = go.transform.localPosition.ModifyY(height);
		}
	}

	protected virtual void Start () {
		GameModel.Instance.UIController.SelectedUnitChanged += HandleSelectedUnitChanged;
		BarHudPanel.ButtonClicked += HandleAbilityTapped;
	}

	protected virtual void Update () {
		// Hide if no unit is selected, if the preference is off, or if there is no ability to show.
		Ability attachedAbility = _tooltipAbility;
		float tweenTarget = 0.0f;
		// Missing game model or controller counts as no selection.
		if (_unitName && (GameModel.Instance == null || GameModel.Instance.UIController == null || 
				GameModel.Instance.UIController.SelectedCharacter == null)) {
			tweenTarget -= kUnitNameHeight;
		}
		if (!Preferences.AbilityTooltipsEnabled || attachedAbility == null) {
			tweenTarget -= _tooltipHeight;
		}
		if (transform.localPosition.y != tweenTarget) {
			// Each step is capped by the remaining distance so it lands exactly on the target; at
			// 500 units/s, going from -129 to 0 takes about 0.26 s.
			float newHeight = transform.localPosition.y + (transform.localPosition.y < tweenTarget ? 1 : -1) * 
				Mathf.Min(kTweenSpeed * Time.deltaTime, Mathf.Abs(transform.localPosition.y - tweenTarget));
			// Keeps y between the fully hidden position and 0.
			newHeight = Mathf.Clamp (newHeight, -_tooltipHeight - (_unitName ? kUnitNameHeight : 0.0f), 0.0f);
			transform.localPosition = transform.localPosition.ModifyY(newHeight);
			foreach (GameObject go in offsets) {
				go.transform.localPosition = go.transform.localPosition.ModifyY(newHeight);
			}
		}
	}

	protected virtual void OnDestroy () {
		GameModel.Instance.UIController.SelectedUnitChanged -= HandleSelectedUnitChanged;
		BarHudPanel.ButtonClicked -= HandleAbilityTapped;
	}

	private void HandleSelectedUnitChanged (Attributes attributes, AbilityController abilities) {
		// Reselecting the same unit keeps the shown ability; a different unit clears it, which
		// slides the tooltip away.
		if (_focusedUnit != attributes) {
			_tooltipAbility = null;
		}
		_focusedUnit = attributes;
	}

	private void HandleAbilityTapped (Ability ability) {
		// A null ability is stored as is and hides the tooltip on the next Update.
		_tooltipAbility = ability;
	}
}
