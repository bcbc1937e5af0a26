/*
 * Shows a unit's detail tab: a 3D model drawn by its own camera into a UI rect, a row of ability
 * buttons with a tooltip, and a stats panel that cross-fades with the abilities panel. Create
 * instantiates the tab prefab and a separate 3D root, fills labels and icons, and swaps character
 * shaders for transparent ones so the model can fade. Start hooks button and inventory events,
 * which OnDestroy unhooks, and starts a coroutine that frames the camera a few frames later.
 * Update turns the camera while a rotate button is held and fades the model in only while the tab
 * is active, its overlay depth matches the manager's minimum and stats are hidden.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TickShared;

public class UnitAbilitiesTab : OverlayTab {
  private const string kPrefabPath = "UI/Overlays/UnitDetail/UnitAbilitiesTab";
  private const string kUnit3dRootPrefabPath = "UI/Overlays/Tutorial/UnitAcquired3dRoot";

  [SerializeField] private GameObject _abilitiesDisplay;
  [SerializeField] private GameObject _statsDisplay;
  [SerializeField] private UIImageButton[] _abilityButtons;
  [SerializeField] private UISprite[] _abilityIconSprites;
  [SerializeField] private UIWidget _cameraRect;
  [SerializeField] private GameObject _rotateLeftButton;
  [SerializeField] private GameObject _rotateRightButton;
  [SerializeField] private UILabel _summaryLabel;
  [SerializeField] private UILabel _tooltipLabel;
  [SerializeField] private GameObject _statsButton;
  [SerializeField] private UILabel _classLabel;
  [SerializeField] private UILabel _statsLabel;
  
  private const float kRotationSpeed = 300f;
  /// <summary>
  /// Fraction added to the model's half-height when framing; 1 doubles it so the camera leaves
  /// equal space around the model.
  /// </summary>
  private static float _unitCameraPadding = 1f;
  
  private ClientUnitStats _unitStats;
  private GameObject _unit3dRoot;
  private Attributes _attributes;
  private Renderer[] _unitRenderers;
  private Camera _unitCamera;
  private bool _rotatingLeft;
  private bool _rotatingRight;
  /// <summary>
  /// Shared fade level in 0..1, written to the _Alpha of every renderer in _unitRenderers each
  /// frame.
  /// </summary>
  private float _unitAlpha;
  private bool _showingStats;
  private Unit _unit;
  /// <summary>
  /// Last selected button index, kept so HandleInventoryChanged can rebuild the same tooltip.
  /// </summary>
  private int _index;
  
  public static UnitAbilitiesTab Create(ClientUnitStats unitStats, bool showStats, Unit unit = null) {
    var prefabAsset = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
    var prefabInstance = (Instantiate(prefabAsset) as GameObject).GetComponent<UnitAbilitiesTab>();
    prefabInstance._unitStats = unitStats;
    prefabInstance._unit = unit;
    
    if (prefabInstance._summaryLabel != null) {
      prefabInstance._summaryLabel.SetFormat(unitStats.TickObjectName + "_description");
    }
    for (var i = 0; i < prefabInstance._abilityIconSprites.Length; ++i) {
      // Sprite i shows Abilities[i + 1], so Abilities needs at least one more entry than there are
      // sprites and entry 0 is never shown here.
      prefabInstance._abilityIconSprites[i].spriteName = unitStats.Abilities[i + 1].IconName;
    }
    // Runs before Start attaches listeners, so the tooltip and highlight are ready on the first
    // frame; button 2 maps to Abilities[3].
    prefabInstance.SwitchToAbility(2); // top ability
    
    var unit3DPrefabAsset = Resources.Load(UI.PathByScreen(kUnit3dRootPrefabPath)) as GameObject;
    prefabInstance._unit3dRoot = Instantiate(unit3DPrefabAsset) as GameObject;
    var attributes = Attributes.Create(unitStats.PrefabId, unitStats);
    attributes.transform.parent = prefabInstance._unit3dRoot.transform;
    attributes.transform.localPosition = Vector3.zero;
    // Faces the model toward negative z, the side where CenterOnUnit places the camera.
    attributes.transform.forward = new Vector3(0f, 0f, -1f);
    
    prefabInstance._unitRenderers = attributes.GetComponentsInChildren<Renderer>();
    foreach (var unitRenderer in prefabInstance._unitRenderers) {
      // Only this shader is replaced; renderers using other shaders keep them and still receive
      // the _Alpha value below.
      if (unitRenderer.material.shader.name == "Custom/Character") {
        unitRenderer.material.shader = Resources.Load("Shaders/CharacterTransparent") as Shader;
      }
      // Starts invisible; Update raises the alpha once the tab should show.
      unitRenderer.material.SetFloat("_Alpha", 0f);
    }
    prefabInstance._attributes = attributes;
    
    prefabInstance._unitCamera = prefabInstance._unit3dRoot.GetComponentInChildren<Camera>();
    prefabInstance._statsButton.SetActive(showStats);
    prefabInstance._classLabel.SetFormat(Unit.GetClassStats(unitStats));
    prefabInstance._statsLabel.SetFormat(Unit.GetFormattedStats(unitStats));
    // _showingStats is still false here, so the abilities panel starts active and the stats panel
    // inactive at zero alpha, ready for SwitchDisplay to fade it in.
    UI.SetAlphaRecursively(prefabInstance._statsDisplay, 0f);
    prefabInstance._abilitiesDisplay.SetActive(!prefabInstance._showingStats);
    prefabInstance._statsDisplay.SetActive(prefabInstance._showingStats);
    
    return prefabInstance;
  }
  
  protected virtual void Awake() {
    _unitAlpha = 0f;
    _index = 0;
  }
  
  protected virtual void Start() {
    // Turned off for the tab's lifetime and back on in OnDestroy.
    AudioManager.ToggleAttenuation(false);
    UIEventListener.Get(_rotateLeftButton).onPress += HandleOnPress;
    UIEventListener.Get(_rotateRightButton).onPress += HandleOnPress;
    ArmyManagement.InventoryChanged += HandleInventoryChanged;
    foreach (var button in _abilityButtons) {
      UIEventListener.Get(button.gameObject).onClick += HandleOnClick;
    }
    UIEventListener.Get(_statsButton).onClick += HandleOnClick;
    StartCoroutine(CenterOnUnit());
  }

  private IEnumerator CenterOnUnit() {
    // ugly workaround-
    // can't center the camera on the unit until it has been positioned in game & renderer bounds are correct
    SkinnedMeshRenderer unitRenderer = _attributes.GetComponentInChildren<SkinnedMeshRenderer>();
    // Keeps the skinned bounds updated even while the model is invisible and its camera disabled,
    // so the bounds read below follow the posed mesh.
    unitRenderer.updateWhenOffscreen = true;
    // Waits three frames before reading bounds.
    for (var i = 0; i < 3; ++i) {
      yield return null;
    }
    
    var unitY = unitRenderer.bounds.center.y;
    _unitCamera.transform.position = _unitCamera.transform.position.ModifyY(unitY);
    
    var height = unitRenderer.bounds.extents.y;
    // With padding 1, an extents.y of 0.8 becomes 1.6.
    height *= 1f + _unitCameraPadding;
    
    var fov = _unitCamera.fieldOfView;
    // Mathf.Tan takes radians while fieldOfView is in degrees, so half the angle is converted
    // first; e.g. extents.y 1 with padding gives height 2, and fov 60 gives z = -1 / tan(30 deg).
    var z = - height / 2f / Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
    _unitCamera.transform.localPosition = _unitCamera.transform.localPosition.ModifyZ(z);
  }

  protected virtual void Update() {
    // Reapplied every frame so the camera's viewport follows the widget if it moves or resizes.
    Coords.SetCameraViewportRect(_unitCamera, _cameraRect);
    
    // Both flags can be set at once, and the two rotations then cancel; speed is 300 degrees per
    // second around the model.
    if (_rotatingLeft) {
      _unitCamera.transform.RotateAround(_attributes.transform.position, Vector3.up, -kRotationSpeed * Time.deltaTime);
    }
    if (_rotatingRight) {
      _unitCamera.transform.RotateAround(_attributes.transform.position, Vector3.up, kRotationSpeed * Time.deltaTime);
    }
    
    var shouldShow = IsActive && OverlayManager.MinZDepth == ParentOverlayTabPage.ParentOverlay.DepthOffset && !_showingStats;
    
    // Frame time is capped at 0.05 s and scaled so a full fade takes at least 0.25 s; at 60 fps
    // each step is about 0.067, about 15 frames, and a 0.2 s hitch still moves only 0.2.
    var delta = Mathf.Min(Time.deltaTime, 0.05f) / 0.25f;
    delta *= shouldShow ? 1f : -1f;
    _unitAlpha = Mathf.Clamp01(_unitAlpha + delta);
    foreach (var unitRenderer in _unitRenderers) {
      unitRenderer.material.SetFloat("_Alpha", _unitAlpha);
    }
    
    // Camera rendering stops once fully faded out.
    _unitCamera.enabled = (_unitAlpha > 0f);
  }
  
  protected virtual void OnDisable() {
    // Resetting here makes a re-enabled tab fade in from zero rather than pop in.
    _unitAlpha = 0f;
    if (_unitCamera != null) {
      _unitCamera.enabled = false;
    }
  }
  
  protected virtual void OnDestroy() {
    AudioManager.ToggleAttenuation(true);
    UIEventListener.Get(_rotateLeftButton).onPress -= HandleOnPress;
    UIEventListener.Get(_rotateRightButton).onPress -= HandleOnPress;
    ArmyManagement.InventoryChanged -= HandleInventoryChanged;
    foreach (var button in _abilityButtons) {
      UIEventListener.Get(button.gameObject).onClick -= HandleOnClick;
    }
    UIEventListener.Get(_statsButton).onClick -= HandleOnClick;
    // The 3D root is a separate object created in Create, so it has to be destroyed here.
    Destroy(_unit3dRoot);
  }

  private void HandleOnClick(GameObject clickedObject) {
    if ( ! IsActive ) {
      return;
    }
    if (clickedObject == _statsButton) {
      SwitchDisplay();
    } else {
      for (var i = 0; i < _abilityButtons.Length; i++) {
        if (clickedObject == _abilityButtons[i].gameObject) {
          // Button i maps to Abilities[i + 1], the same offset PlayAnimationForAbility uses.
          SwitchToAbility(i);
          PlayAnimationForAbility(i);
        }
      }
    }
  }

  private void SwitchDisplay() {
    _showingStats = ! _showingStats;
    
    // The button text names the panel a click would switch to.
    _statsButton.GetComponentInChildren<UILabel>().SetFormat(_showingStats ? "unit_page_show_abilities" : "unit_page_show_stats");
    
    var showing = _showingStats ? _statsDisplay : _abilitiesDisplay;
    var hiding = _showingStats ? _abilitiesDisplay : _statsDisplay;

    var fadeOutArgs = new Hashtable();
    fadeOutArgs.Add("alpha", 0.0f);
    fadeOutArgs.Add("time", 0.5f);
    // iTween calls HandleFadedOut by name on this object; it recomputes the hidden panel from the
    // current _showingStats, so after a quick second toggle it deactivates the panel hidden by the
    // latest toggle.
    fadeOutArgs.Add("oncompletetarget", gameObject);
    fadeOutArgs.Add("oncomplete", "HandleFadedOut");
    iTween.FadeTo(hiding, fadeOutArgs);
    
    // Activated first so the fade-in is visible.
    showing.SetActive(true);
    var fadeInArgs = new Hashtable();
    fadeInArgs.Add("alpha", 1.0f);
    fadeInArgs.Add("time", 0.5f);
    iTween.FadeTo(showing, fadeInArgs);
  }
  
  private void HandleFadedOut() {
    var hiding = _showingStats ? _abilitiesDisplay : _statsDisplay;
    hiding.SetActive(false);
  }

  private void HandleOnPress(GameObject pressedObject, bool isDown) {
    // Releases are still handled while inactive, so a held rotate button always stops.
    if (isDown && !IsActive) {
      return;
    }
    
    if (pressedObject == _rotateLeftButton) {
      _rotatingLeft = isDown;
    } else if (pressedObject == _rotateRightButton) {
      _rotatingRight = isDown;
    }
  }
  
  private void SwitchToAbility(int index) {
    _index = index;
    
    var ability = _unitStats.Abilities[index + 1];
    float bonus;
    float gemBonus;
    string damageString;
    // Abilities without damage get the short tooltip with no type or damage.
    if (ability.DamageAmount > 0) {
      bonus = ability.DamageAmount;
      gemBonus = 0f;
      if (_unit != null) {
        // Example: damage 10, attack level bonus 2 and a physical ability with physical resist
        // level bonus 1 give "13"; a gem total of 3 appends " + 3" in green. Types other than the
        // three below add only the attack bonuses.
        bonus += _unit.LevelBonusForStat(UnitAttribute.UnitAttributeType.Attack);
        gemBonus += _unit.GemBonusForStat(UnitAttribute.UnitAttributeType.Attack);
        if (Ability.GetAbilityType(ability) == "ability_type_physical") {
          bonus += _unit.LevelBonusForStat(UnitAttribute.UnitAttributeType.PhysicalResist);
          gemBonus += _unit.GemBonusForStat(UnitAttribute.UnitAttributeType.PhysicalResist);
        } else if (Ability.GetAbilityType(ability) == "ability_type_magical") {
          bonus += _unit.LevelBonusForStat(UnitAttribute.UnitAttributeType.MagicalResist);
          gemBonus += _unit.GemBonusForStat(UnitAttribute.UnitAttributeType.MagicalResist);
        } else if (Ability.GetAbilityType(ability) == "ability_type_technical") {
          bonus += _unit.LevelBonusForStat(UnitAttribute.UnitAttributeType.TechnicalResist);
          gemBonus += _unit.GemBonusForStat(UnitAttribute.UnitAttributeType.TechnicalResist);
        }
      }
      damageString = bonus.ToString();
      if (gemBonus > 0) {
        damageString += "[83ff4d] + " + gemBonus + "[-]";
      }
      // Name in gold, then description, then the ability type tinted by the ability's color with
      // the damage string.
      _tooltipLabel.SetFormat(
        "[F8D637]{0}[-] - {1} [[{2}]{3}[-] - {4}]",
        Ability.GetAbilityName(ability),
        Ability.GetAbilityDescription(ability),
        Ability.GetAbilityColor(ability),
        Ability.GetAbilityType(ability),
        damageString);
    } else {
      _tooltipLabel.SetFormat("[F8D637]{0}[-] - {1}", Ability.GetAbilityName(ability), Ability.GetAbilityDescription(ability));
    }
    for (var i = 0; i < _abilityButtons.Length; i++) {
      // Only the button at index gets the selected images; the rest use the unselected background.
      var isTopRow = (index == i);
      var imagePath = isTopRow ? "abilities_selected" : "unselected_bg";
      var imagePressedPath = isTopRow ? "abilities_selected" : "ability_selected_bg";
      Utility.UpdateUIImageButton(_abilityButtons[i], imagePath, imagePath, imagePressedPath);
    }
  }

  private void PlayAnimationForAbility(int index) {
    // Same index + 1 offset as the tooltip.
    var animationType = AnimationController.TypeFromAbilityIndex(index + 1);
    _attributes.GetComponent<AnimationController>().PlayAnimation(animationType);
  }
  
  private void HandleInventoryChanged() {
    // Rebuilds the tooltip so changed level or gem bonuses show for the selected ability.
    SwitchToAbility(_index);
  }
}
