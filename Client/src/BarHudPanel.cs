/*
 * Singleton HUD bar with up to four ability buttons and a five-segment energy bar for the selected
 * unit. All static members go through Instance, which Awake sets, so they need Awake to have run
 * first. Selection changes show or hide the bar; each Update refreshes icons and energy fills, the
 * full-energy animation and the show/hide scale-and-fade. A click raises ButtonClicked with the
 * slot's ability, even for locked or empty slots, and then selects that ability if the slot is
 * unlocked and the unit may be controlled.
 */
using System.Collections;
using UnityEngine;
using TickShared;

public class BarHudPanel : MonoBehaviour {

	/// <summary>
	/// Assigned in Awake; the most recently awakened panel wins.
	/// </summary>
	public  static BarHudPanel Instance;

	private const int kPossibleEnergy = 5;       
	private const int kPossibleAbilities = 4;    
	private const float kBarBackgroundWidth = 245;
	/// <summary>
	/// 245 / 5 = 49 units per energy segment and per button step.
	/// </summary>
	private const float kSegmentWidth = kBarBackgroundWidth / kPossibleEnergy;
	/// <summary>
	/// Indexed by whole energy, so 6 entries for 0..5; e.g. energy 3.7 uses index 3, 0.594.
	/// </summary>
	private static readonly float[] kWholeEnergySpriteFillAmounts = new float[]{0.0f, 0.205f, 0.4f, 0.594f, 0.789f, 1.0f};
	private static readonly Vector3 kTutorialAnimationInitialScale = new Vector3(0.2f, 0.2f, 1.0f);
	private static readonly Vector3 kTutorialAnimationInitialOffset = new Vector3(0.0f, -50.0f, 0.0f);
	private const float kTutorialAnimationDuration = 0.25f;

	public delegate void ButtonClickedDelegate(Ability ability);
	/// <summary>
	/// Add and remove go straight to Instance, so subscribers must wait until Awake has set it.
	/// </summary>
	public static event ButtonClickedDelegate ButtonClicked { 
		add { Instance._buttonClicked += value; } 
		remove { Instance._buttonClicked -= value; }
	}
	private event ButtonClickedDelegate _buttonClicked;

	[SerializeField] private UISprite[] _abilityIcons;

	[SerializeField] private UISprite[] _chargedIcons;
	[SerializeField] private UISprite[] _disableIcons;

	[SerializeField] private GameObject[] _abilityButtons;

	[SerializeField] private UISprite[] _energyPulses;
	[SerializeField] private UIFilledSprite _wholeEnergySprite;
	[SerializeField] private UIFilledSprite _partialEnergySprite;
	[SerializeField] private UISprite _energyLine;

	[SerializeField] private UISpriteAnimation _maxSpriteAnimation;

	[SerializeField] private UISprite _backgroundSprite;

	[SerializeField] private GameObject _animationTweenNode;
	public static bool AnimationEnabled { 
		get { return Instance._animationEnabled; }
		set { Instance._animationEnabled = value; }
	}
	/// <summary>
	/// When true, Show grows and fades in from progress 0 and Hide fades out before deactivating;
	/// when false both are instant.
	/// </summary>
	private bool _animationEnabled = false;
	private float _animationProgress = 0.0f;
	private bool _showing = false;

	private Attributes _focusedUnit;

	/// <summary>
	/// Buttons at index &gt;= this keep a blank icon and a disabled collider, and their clicks
	/// never select an ability.
	/// </summary>
	private int _numAbilitiesShowing;

	public static Attributes FocusedUnit {
		get { return Instance._focusedUnit; }
	}

	public static void Restrict(int numAbilities) {
		HideAbilities(numAbilities);

		// Only show the partial energy bar in a full game
		bool showPartial = (numAbilities == kPossibleAbilities);
		Instance._partialEnergySprite.enabled = showPartial;
		Instance._energyLine.enabled = showPartial;
		Instance._maxSpriteAnimation.enabled = showPartial;
		foreach (UISprite pulse in Instance._energyPulses) {
			pulse.enabled = showPartial;
		}

		// Sprite names are built from the count, e.g. "barhud_2" and "barhud_fill_2".
		Instance._backgroundSprite.spriteName = "barhud_" + numAbilities;
		Instance._backgroundSprite.MakePixelPerfect();

		Instance._wholeEnergySprite.spriteName = "barhud_fill_" + numAbilities;
		Instance._wholeEnergySprite.MakePixelPerfect();

		// Move the buttons over so they're aligned with the new background.
		for (int i = 0; i < kPossibleAbilities; ++i) {
			// Centres the buttons on the new background; with 4 abilities the x values are -73.5,
			// 0, 49, 98, the first button using a half-segment offset.
			float posX = (i + 1 - (float)numAbilities / 2) * kSegmentWidth;
			if (i == 0) {
				posX = (i + 0.5f - (float)numAbilities / 2) * kSegmentWidth;
			}
			Instance._abilityButtons[i].transform.localPosition = Instance._abilityButtons[i].transform.localPosition.ModifyX(posX);
		}
	}

	/// <summary>
	/// Only stores the count and toggles colliders; UpdateIcons swaps locked icons to the blank
	/// sprite.
	/// </summary>
	public static void HideAbilities(int numAbilities) {
		Instance._numAbilitiesShowing = numAbilities;
		for(int i = 0; i < Instance._abilityButtons.Length; i++) {
			Instance._abilityButtons[i].GetComponent<BoxCollider>().enabled = (i < numAbilities);
		}
	}

	public static UISprite IconAtIndex(int index) {
		return Instance._abilityIcons[index];
	}

	protected virtual void Awake () {
		Instance = this;
		_numAbilitiesShowing = kPossibleAbilities;
		_animationEnabled = false;
	}

	protected virtual void Start() {
		if (GameModel.Instance != null) {
			GameModel.Instance.UIController.SelectedUnitChanged += HandleSelectedCharacterChanged;
			GameModel.Instance.GameEnded += HandleGameEnded;
		}
		foreach(GameObject go in _abilityButtons) {
			UIEventListener.Get(go).onClick += HandleButtonClicked;
		}
		// Start off hidden.
		gameObject.SetActive(false);
		foreach(UISprite sprite in _energyPulses) {
			// Pulses stay transparent until UpdateIcons flashes one and fades it out.
			sprite.alpha = 0.0f;
		}
	}

	protected virtual void OnDestroy() {
		if (GameModel.Instance != null) {
			GameModel.Instance.UIController.SelectedUnitChanged -= HandleSelectedCharacterChanged;
			GameModel.Instance.GameEnded -= HandleGameEnded;
		}
		foreach(GameObject go in _abilityButtons) {
			UIEventListener.Get(go).onClick -= HandleButtonClicked;
		}
	}

	/// <summary>
	/// Fraction of the five-segment bar, e.g. 2.5 energy gives 0.5.
	/// </summary>
	private float CalculateFillAmount(float energy) {
		return energy / kPossibleEnergy;
	}

	private void HandleSelectedCharacterChanged (Attributes attributes, AbilityController abilites) {
		bool selected = attributes != null;
		selected = selected && (attributes.IsPlayerControlled() || Preferences.EnemyControlEnabled);
		// A unit with a forced ability index hides the bar, just like no selection. Update runs
		// before Show so icons and fills are current on the first visible frame.
		if (selected && attributes.ForceSelectAbilityIndex < 0) { // Not forced
			_focusedUnit = attributes;
			Update ();
			Show();
		} 
		else {
			Hide();
		}
	}

	protected virtual void Update() {
		UpdateIcons();
		UpdateMaxSpriteAnimation();
		UpdateTutorialAnimation();
	}

	private void Show() {
		gameObject.SetActive(true);
		// Progress 1 shows the bar at full size and alpha at once.
		_animationProgress = _animationEnabled ? 0.0f : 1.0f;
		_showing = true;
		Update ();
	}

	/// <summary>
	/// With animation on, only the flag changes; UpdateTutorialAnimation deactivates the object
	/// when progress reaches 0.
	/// </summary>
	public static void Hide() {
		if (Instance._animationEnabled) {
			Instance._showing = false;
		} else {
			Instance.gameObject.SetActive(false);
		}
	}

	private void UpdateTutorialAnimation () {
		// Progress 0 puts the node at (0, -50) with scale 0.2; progress 1 puts it at the origin
		// with scale 1.
		_animationTweenNode.transform.localPosition = Vector3.Lerp(kTutorialAnimationInitialOffset, Vector3.zero, _animationProgress);
		_animationTweenNode.transform.localScale = Vector3.Lerp(kTutorialAnimationInitialScale, Vector3.one, _animationProgress);
		foreach (var icon in _abilityIcons) {
			icon.alpha = _animationProgress;
		}
		if (_showing) {
			// Full travel takes 0.25 s either way.
			_animationProgress += Time.deltaTime / kTutorialAnimationDuration;
		} else {
			_animationProgress -= Time.deltaTime / kTutorialAnimationDuration;
			// Deactivating stops Update, so progress stays clamped at 0 until the next Show.
			if (_animationProgress <= 0.0f) {
				gameObject.SetActive(false);
			}
		}
		_animationProgress = Mathf.Clamp01(_animationProgress);
	}

	private void UpdateIcons () {
		if (_focusedUnit == null) {
			return;
		}
		float energy = _focusedUnit.Energy;
		AbilityController abilityController = _focusedUnit.GetComponent<AbilityController>();
		Ability[] abilities = abilityController.Abilities;
		
		for(int i = 0; i < _abilityIcons.Length; i++) {
			// Slots past the unit's ability count are deactivated, so they cannot be clicked.
			if (i >= abilities.Length) {
				_abilityIcons[i].enabled = false;
				_abilityButtons[i].SetActive(false);
			}
			else {
				_abilityIcons[i].enabled = true;
				_abilityButtons[i].SetActive(true);
				Ability ability = abilities[i];

				string displayedIcon = ability.AbilityIcon;
				if (i >= _numAbilitiesShowing) { // Locked out card
					displayedIcon = "blank_ability";
				}
				_abilityIcons[i].spriteName = displayedIcon;
				
				_disableIcons[i].enabled = ability.IsDisabled;

				// Charged icons are shifted by one: slot i uses _chargedIcons[i - 1], so slot 0
				// never gets one; it is lit for abilities with zero energy cost.
				if (i > 0 && i <= _chargedIcons.Length) {
					_chargedIcons[i - 1].enabled = (ability.ClientStats.EnergyCost == 0);
				}
			}
		}

		// update energy pulses based on change in full energy
		float oldFillAmount = _wholeEnergySprite.fillAmount;
		// Whole fill snaps to the segment for floor(energy), while the partial fill below is
		// linear; e.g. energy 3.7 gives 0.594 and 0.74.
		_wholeEnergySprite.fillAmount = kWholeEnergySpriteFillAmounts[Mathf.FloorToInt(energy)];

		// partial
		_partialEnergySprite.fillAmount = CalculateFillAmount(energy);

		// -122.5 is half of 245, so the line runs from the bar's left edge to its right; 0.74 puts
		// it at about 58.8.
		float lineX = -122.5f + _partialEnergySprite.fillAmount * kBarBackgroundWidth;
		_energyLine.transform.localPosition = new Vector3(lineX, _energyLine.transform.localPosition.y, _energyLine.transform.localPosition.z);
		// The line is hidden once the partial bar is full.
		_energyLine.alpha = _partialEnergySprite.fillAmount >= 1 ? 0 : 1;

		// A pulse plays only when whole energy changes; e.g. going from 2.9 to 3.1 flashes pulse
		// 2, and reaching 0 gives index -1, which plays none.
		if (oldFillAmount != _wholeEnergySprite.fillAmount) {
			// pulse
			int pulseInd = Mathf.FloorToInt(energy) - 1; // zero index
			if (pulseInd >= 0 && pulseInd < _energyPulses.Length) {
				var currentPulse = _energyPulses[pulseInd];
				currentPulse.alpha = 1;
				iTween.FadeTo(currentPulse.gameObject, new Hashtable {
					{"alpha", 0f},
					{"time", 0.5f},
					{"easetype", iTween.EaseType.linear}
				});
			}
		}
	}


	private void UpdateMaxSpriteAnimation() {
		// Active only at 5 or more energy with all four abilities unlocked.
		_maxSpriteAnimation.gameObject.SetActive(_focusedUnit != null && _focusedUnit.Energy >= kPossibleEnergy && _numAbilitiesShowing == kPossibleAbilities);
	}

	private Ability AbilityForIndex(int index) {
		// Also turns the -1 from IndexOfButton into null.
		if (_focusedUnit == null || index >= _focusedUnit.GetComponent<AbilityController>().Abilities.Length || index < 0) {
			return null;
		}
		return _focusedUnit.GetComponent<AbilityController>().Abilities[index];
	}

	private void HandleButtonClicked (GameObject clickedObject) {
		if (GameModel.Instance.UIController.SelectedCharacter == null) {
			return;
		}

		int index = IndexOfButton(clickedObject);
		Ability ability = AbilityForIndex(index);

		// The event fires before the lock check so the tooltip updates for locked and empty slots
		// too.
		if (_buttonClicked != null) {
			_buttonClicked(ability);
		}
		if (index >= _numAbilitiesShowing) {
			return;
		}

		Attributes unitAttributes = GameModel.Instance.UIController.SelectedAttributes;
		if (Preferences.EnemyControlEnabled || unitAttributes.IsPlayerControlled()) {
			// Selecting the ability hides the bar; otherwise the reason from CheckUnitRequirements
			// floats at the button.
			if (ability.IsSelectable) {
				GameModel.Instance.UIController.SelectedAbility = ability;
				Hide();
			} else {				
				UIController.ShowTargetabilityFloatingText(ability.CheckUnitRequirements(), clickedObject.transform.position, true);
			}
		}
	}

	private void HandleGameEnded (GameStateChange stateChange) {
		// Forces the animated hide so the bar fades out when the game ends.
		AnimationEnabled = true;
		Hide();
	}

	private int IndexOfButton(GameObject button) {
		for (int i = 0; i < _abilityButtons.Length; i++) {
			if (button == _abilityButtons[i]) {
				return i;
			}
		}
		Debug.LogError("Ability button not found");
		return -1;
	}
}
