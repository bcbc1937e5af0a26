/*
 * Fills the ability tooltip from two events: a selection change stores the focused unit and sets
 * its name, gem display and level, and an ability tap from the bar HUD sets the icon, the coloured
 * name and description, and the damage line. The damage line adds gem modifiers read from the
 * stored unit, so gem boosts only appear if a selection event came before the tap. Each frame,
 * Update shifts the description label past the icon and recomputes its wrap width from the
 * background and stroke. The whole object is switched on and off by the main top bar preference.
 */
using UnityEngine;
using TickShared;

public class AbilityTooltipDisplay : MonoBehaviour {
	private const float kDescriptionLabelPadding = 10.0f;
	private const float kAbilityIconPadding = 6.5f;

	[SerializeField] private UILabel _descriptionLabel;
	[SerializeField] private UISprite _abilityIcon;

	[SerializeField] private UILabel _unitNameLabel;

	[SerializeField] private UISprite _background;
	[SerializeField] private UISprite _stroke;

	[SerializeField] private UILabel _damageLabel;
	[SerializeField] private UILabel _damageNumber;

	[SerializeField] private SmallGemDisplay _gemDisplay;
	[SerializeField] private UILabel _levelLabel;

	private static float _damageSectionWidth {
		get { return UI.IsForMobile ? 190.0f : 123.0f; }
	}

	/// <summary>
	/// Replaced on every selection event, null included; SetDamageLabels reads its gems later, so
	/// after a deselection no boost is added.
	/// </summary>
	private Attributes _focusedUnit;

	protected virtual void Start(){
		GameModel.Instance.UIController.SelectedUnitChanged += HandleSelectedUnitChanged;
		BarHudPanel.ButtonClicked += HandleAbilityTapped;
		Preferences.MainGameTopBarEnabledChanged += HandleMainGameTopBarEnabledChanged;
		// Called once here so the active state matches the stored preference before any change
		// event arrives.
		HandleMainGameTopBarEnabledChanged(Preferences.MainGameTopBarEnabled);
	}

	protected virtual void Update(){
		float iconSpacing = kDescriptionLabelPadding;
		// The icon's x scale is used as its width; with no icon this is 0, which skips the offset
		// below and subtracts nothing from the width.
		float iconSpriteScale = _abilityIcon != null ? _abilityIcon.transform.localScale.x : 0.0f;
		if (iconSpriteScale > 0) {
			// Update the offset for the artwork of the ability description label
			_descriptionLabel.transform.localPosition = _descriptionLabel.transform.localPosition.ModifyX(iconSpriteScale + 13.0f);
		}
		// Wrap width is the background width plus the stroke offset, minus the icon and a padding
		// on each side; e.g. 300 + (-4) - 40 - 2*10 = 236.
		_descriptionLabel.lineWidth = Mathf.FloorToInt(_background.transform.localScale.x +
			                              _stroke.transform.localPosition.x - iconSpriteScale - iconSpacing * 2);
	}

	protected virtual void OnDestroy(){
		// Must mirror Start; BarHudPanel keeps the handler on its instance event and would go on
		// calling this destroyed component.
		GameModel.Instance.UIController.SelectedUnitChanged -= HandleSelectedUnitChanged;
		BarHudPanel.ButtonClicked -= HandleAbilityTapped;
		Preferences.MainGameTopBarEnabledChanged -= HandleMainGameTopBarEnabledChanged;
	}

	private void HandleMainGameTopBarEnabledChanged (bool newValue) {
		gameObject.SetActive(newValue);
	}

	/// <summary>
	/// On null only the field is cleared; the labels keep the previous unit's text.
	/// </summary>
	private void HandleSelectedUnitChanged (Attributes attributes, AbilityController abilities) {
		_focusedUnit = attributes;
		if (attributes != null) {
		
			if (_unitNameLabel != null) {
				_unitNameLabel.SetFormat(_focusedUnit != null ? Unit.GetDisplayName(_focusedUnit.ClientStats) : string.Empty);
			}

			if (_gemDisplay != null) {
				_gemDisplay.ShowForUnit(attributes.StartingUnit);
			}

			if (_levelLabel != null) {
				var startingUnit = _focusedUnit.StartingUnit;
				if (startingUnit != null) {
					// Level comes from the unit's tier and its starting unit's XP cast to int; a
					// unit with no starting unit gets an empty level label.
					_levelLabel.SetFormat("level_format", UnitLevelData.CurrentLevelForXp(_focusedUnit.ClientStats.Tier, (int)startingUnit.Xp));
				}
				else {
					_levelLabel.SetFormat(string.Empty);
				}
			}
		}
	}

	/// <summary>
	/// BarHudPanel passes null for a button with no matching ability; that leaves the tooltip as it
	/// was.
	/// </summary>
	private void HandleAbilityTapped (Ability ability) {
		if (ability != null) {

			if (_abilityIcon != null) {
				_abilityIcon.spriteName = ability.AbilityIcon;
				_abilityIcon.MakePixelPerfect();
			}

			// The name is wrapped in NGUI colour markup ([F8D637]…[-]) and followed by the
			// description.
			_descriptionLabel.SetFormat(
				(ability != null ? "[F8D637]{0}[-] - {1}" : string.Empty),
				Ability.GetAbilityName(ability.ClientStats),
				Ability.GetAbilityDescription(ability.ClientStats));

			SetDamageLabels(ability);	
		}
	}

	/// <summary>
	/// The shown number is the base damage plus the sum of gem modifiers for power and for the
	/// attribute tied to the damage type; e.g. a Physical ability of 12 with a power +2 and a
	/// maxHealth +5 gem shows "12" plus a green "+7".
	/// </summary>
	private void SetDamageLabels(Ability ability) {
		if ((ability != null) && (ability.DamageAmount > 0)){
			float damageToDisplay = ability.DamageAmount;
			float storedDamageToBoost = 0.0f;
			// gainedXp marks "no aligned attribute" for damage types other than the three below,
			// so only power gems count for them.
			UnitAttribute.UnitAttributeType alignmentType = UnitAttribute.UnitAttributeType.gainedXp;
			if (ability.DamageType == ClientAbilityStats.DamageType.Physical) {
				alignmentType = UnitAttribute.UnitAttributeType.maxHealth;
			} else if (ability.DamageType == ClientAbilityStats.DamageType.Magic) {
				alignmentType = UnitAttribute.UnitAttributeType.power;
			} else if (ability.DamageType == ClientAbilityStats.DamageType.Ranged) {
				alignmentType = UnitAttribute.UnitAttributeType.speed;
			}
			// If this character has gems in it and those gems boost damage, write in the number.
			if (_focusedUnit != null && _focusedUnit.StartingUnit != null && _focusedUnit.StartingUnit.Gems != null) {
				foreach (Gem gem in _focusedUnit.StartingUnit.Gems) {
					// For each gem in this character, if it is a raw power gem or a matching alignment gem, grab that value.
					foreach (var attr in gem.Attributes) {
						// One attribute is added at most once; for Magic the alignment is power
						// too, and the short-circuit keeps it from counting twice.
						if (attr.Id == UnitAttribute.UnitAttributeType.power ||
							(attr.Id == alignmentType && alignmentType != UnitAttribute.UnitAttributeType.gainedXp)
						   ) {
							storedDamageToBoost += attr.Modifier;
						}
					}
				}
			}
			string damageLabel = damageToDisplay.ToString();
			// Zero or negative totals add no "+" part.
			if (storedDamageToBoost > 0) {
				damageLabel += "[83ff4d]+" + storedDamageToBoost;
			}

			_damageLabel.SetFormat(Ability.GetAbilityType(ability.ClientStats));
			// The whole text is wrapped in the ability's colour; the green boost tag sits nested
			// inside it.
			_damageNumber.SetFormat("[{0}]{1}[-]", Ability.GetAbilityColor(ability.ClientStats), damageLabel);

		}
		else {
			// Zero or negative damage shows these two format keys in place of a number.
			_damageLabel.SetFormat("ability_type_damage");
			_damageNumber.SetFormat("no_numeric_value");	
		}
	}
}
