/*
 * Runs a one-time relics tutorial after a match as a chain of TutorialStep objects, which the
 * inherited ChangeStep swaps between. HandleInventoryChanged starts it on the score screen when
 * three things hold: a unit in the active army has gained a level, that unit now has more gem
 * slots than gems, and some gem is unequipped. The steps lead the player from the score screen's
 * view button to the unit detail overlay, then through its stats and gem areas. They then go into
 * the equip tab to drag a gem and out through the overlay's close button. Every step reaches the
 * manager through the static _instance set in Awake.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class RelicsTutorialManager : LobbyTutorialManager {
  /// <summary>
  /// Highlights the view button of the score-screen display at _levelUpUnitIndex. It advances once
  /// OnUpdate, checked each frame, finds a UnitDetailOverlay on top of the overlay stack.
  /// </summary>
  public class ViewChampStep : TutorialStep {
    private int _levelUpUnitIndex;

    public ViewChampStep(int levelUpUnitIndex) {
      _levelUpUnitIndex = levelUpUnitIndex;
    }

    public override void OnInitialize() {
      _instance.StartCoroutine(DoOnInitialize());
    }

    public override void OnUpdate() {
      var current = OverlayManager.PeekOverlay();
      // Polling the overlay stack catches the overlay however it was opened. Restriction, arrow
      // and spotlight are cleared before the next step sets up its own.
      if (current != null && current is UnitDetailOverlay) {
        UiRestrictor.Unrestrict();
        TutorialArrow.Disable();
        ScreenSpotlight.FadeOut(1f);
        _instance.ChangeStep(new StatBonusStep());
      }
    }

    private IEnumerator DoOnInitialize() {
      Analytics.SendEvent("Leveling and Relics Start");
      // Defers one frame before touching the score-screen displays.
      yield return null;
      // The flag is set as soon as the tutorial starts, so an abort below still keeps it from
      // being offered again. UpgradeTutorialManager waits on this flag together with IsRunning.
      Preferences.RelicsTutorialFinished = true;
      var levelUpUnitDisplay = ScoreScreenPanel.LevelDisplays[_levelUpUnitIndex] as ScoreScreenUnitLevelDisplay;
      // The cast yields null when the display at that index is not a ScoreScreenUnitLevelDisplay,
      // and the tutorial then ends instead of pointing at nothing.
      if (levelUpUnitDisplay != null) {
        var viewButton = levelUpUnitDisplay.ViewButton.GetComponentInChildren<UISprite>();
        var rect = Coords.UiRectForWidget(viewButton);
        UiRestrictor.Restrict(rect);
        TutorialArrow.ShowAt2dPosition(new Vector2(rect.center.x, rect.center.y), -90f, false);
        ScreenSpotlight.FadeIn(1f, new Vector2(rect.center.x, rect.center.y), 100, 150, kSpotlightBackgroundColor, kSpotlightDepth);
      }
      else {
        Debug.LogError("Could not retrieve view champ button. Aborting Relics Tutorial.");
        _instance.EndTutorial();
      }
    }
  }

  /// <summary>
  /// Points at the stats area while a dialog explains it. The step leaves only through
  /// OnDialogButtonClicked.
  /// </summary>
  public class StatBonusStep : TutorialStep {
    public override void OnInitialize() {
      Vector2 dialogPosition = UI.IsForMobile ? new Vector2(-200f, -20f) : new Vector2(-50, -155);
      ArmyManagementTutorialDialog.Show("tutorial_leveling2", dialogPosition, _bubbleWidth, false, true);
      var statWidget = UnitOverviewTab.StatsDisplaySizeWidget;
      var statRect = Coords.UiRectForWidget(statWidget);
      TutorialArrow.ShowAt2dPosition(new Vector2(statRect.xMin, statRect.center.y), 0f, false);
      UiRestrictor.Restrict(new Rect(0, 0, 0, 0));
    }

    public override void OnDialogButtonClicked() {
      _instance.ChangeStep(new RelicSlotStep());
    }
  }

  /// <summary>
  /// Restricts input to the gem display area and waits, in OnUpdate, for the equip tab to become
  /// active.
  /// </summary>
  public class RelicSlotStep : TutorialStep {
    public override void OnInitialize() {
      Vector2 dialogPosition = UI.IsForMobile ? new Vector2(-200f, -20f) : new Vector2(-50, -155);
      ArmyManagementTutorialDialog.Show("tutorial_leveling3", dialogPosition, _bubbleWidth, false, false);
      var gemWidget = UnitOverviewTab.GemDisplaySizeWidget;
      var gemRect = Coords.UiRectForWidget(gemWidget);
      UiRestrictor.Restrict(gemRect);
      TutorialArrow.ShowAt2dPosition(new Vector2(gemRect.xMin, gemRect.center.y), 0f, false);
    }

    public override void OnUpdate() {
      if (EquipTab.Instance != null && EquipTab.Instance.IsActive) {
        ArmyManagementTutorialDialog.Hide(true);
        TutorialArrow.Disable();
        _instance.ChangeStep(new DragRelicStep());
      }
    }
  }

  public class DragRelicStep : TutorialStep {
    public override void OnInitialize() {
      _instance.StartCoroutine(DoOnInitialize());
    }

    private IEnumerator DoOnInitialize() {
      // Defers one frame before reading the equip tab's grid and slots.
      yield return null;
      // Subscribed before the drag hint is built, so any EquipGem response from the server ends
      // this step.
      GameSocket.FrameReceived += HandleFrameReceived;
      // The gem shown is the one at grid page 0, slot [0,0], and the target is whichever slot
      // FirstEmptySlot returns.
      var gemIcon = EquipTab.GridPages[0].Slots[0, 0].GemIcon;
      var gemRect = Coords.UiRectForWidget(gemIcon.GemImage.Sprite);
      var slot = EquipTabGemTileGrid.FirstEmptySlot();
      var slotRect = Coords.UiRectForWidget(slot.Sprite);

      UiRestrictor.Restrict(gemRect);

      // Centres the drag animation between gem and slot, turns it along the line joining them and
      // stretches it to span them. The angle is that of the slot-to-gem vector plus 90 degrees. A
      // gem straight right of the slot gives 0 + 90 = 90; a gem straight above gives 180.
      var midpoint = (gemRect.center + slotRect.center) / 2;
      var diff = gemRect.center - slotRect.center;
      var angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg + 90f;
      var originalLength = UI.IsForMobile ? 188 : 247;
      // Divides the gem-to-slot distance in local UI units by the animation's unscaled length, 188
      // on mobile and 247 otherwise. A 494-unit gap on desktop gives scale 2.
      var scale = Coords.UiToLocalUi(diff).magnitude / originalLength;
      var animatorTransform = EquipTab.DragAnimator.transform;
      // Takes x and y from the midpoint while passing in the animator's current z.
      animatorTransform.position = ((Vector3)midpoint).ModifyZ(animatorTransform.position.z);
      animatorTransform.localEulerAngles = animatorTransform.localEulerAngles.ModifyZ(angle);
      animatorTransform.localScale = new Vector3(scale, scale, 1);
      EquipTab.DragAnimator.SetActive(true);
    }

    private void HandleFrameReceived(TickApi.ServerOutbound frame) {
      // Only TickManager frames carrying an EquipGem response move the step on; other frames are
      // ignored.
      if (frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickManager &&
          frame.TickManager.Response == TickApi.TickManagerResponse.ResponseEnum.EquipGem) {
        // Unsubscribing first stops a later EquipGem frame from calling ChangeStep again after the
        // step has moved on.
        GameSocket.FrameReceived -= HandleFrameReceived;
        EquipTab.DragAnimator.SetActive(false);
        _instance.ChangeStep(new EndDialogStep());
      }
    }
  }

  /// <summary>
  /// Confines input to the close button of the topmost overlay and ends the tutorial once no
  /// overlays remain.
  /// </summary>
  public class EndDialogStep : TutorialStep {
    public override void OnInitialize() {
      Vector2 dialogPosition = UI.IsForMobile ? new Vector2(100f, -20f) : new Vector2(100, -155);
      ArmyManagementTutorialDialog.Show("tutorial_relics2", dialogPosition, _bubbleWidth, true, false);
      // Assumes an overlay is still open when this step starts.
      var closeSprite = OverlayManager.PeekOverlay().CloseButtonSprite;
      var closeRect = Coords.UiRectForWidget(closeSprite);
      UiRestrictor.Restrict(closeRect);
      TutorialArrow.ShowAt2dPosition(new Vector2(closeRect.center.x, closeRect.center.y), 135, false);
    }

    public override void OnUpdate() {
      if (OverlayManager.OverlayCount() == 0) {
        _instance.EndTutorial();
      }
    }
  }

  static private RelicsTutorialManager _instance;
  static public RelicsTutorialManager Instance { get { return _instance; } }
  /// <summary>
  /// IsRunning reads _instance directly and so needs Awake to have run. IsTutorialActive gives
  /// false when there is no instance. Both treat NotStartedStep and EndStep as idle.
  /// </summary>
  static public bool IsRunning { get { return !(_instance._step is NotStartedStep || _instance._step is EndStep); } }
  static public bool IsTutorialActive {
    get {
      return (_instance != null && !(_instance._step is NotStartedStep || _instance._step is EndStep));
    }
  }

  protected override void EndTutorial() {
    var dict = new Dictionary<String, object>();
    // Sends whole seconds since _startTime, truncated by the int cast: 95.7 seconds is sent as 95.
    dict["duration"] = (int)(DateTime.UtcNow - _startTime).TotalSeconds;
    Analytics.SendEvent("Leveling and Relics End", dict);
    base.EndTutorial();
  }

  protected override void Awake() {
    base.Awake();
    // The last manager to wake becomes the static instance every step uses.
    _instance = this;
  }

  protected override void Start() {
    base.Start();
    ArmyManagement.InventoryChanged += HandleInventoryChanged;
  }

  protected override void OnDestroy() {
    base.OnDestroy();
    ArmyManagement.InventoryChanged -= HandleInventoryChanged;
  }

  private void Initialize(int levelUpUnitIndex) {
    Initialize();
    ChangeStep(new ViewChampStep(levelUpUnitIndex));
  }

  /// <summary>
  /// Returns true as soon as any inventory gem has UnitIndexForGem equal to -1; an empty gem list
  /// gives false.
  /// </summary>
  private bool UnequippedGem() {
    foreach (var gem in ArmyManagement.Inventory.Gems) {
      if (GemData.UnitIndexForGem(gem) == -1) {
        return true;
      }
    }
    return false;
  }

  void HandleInventoryChanged() {
    if (ArmyManagementPageControl.Instance.CurrentPage != ArmyManagementPageControl.Page.ScoreScreen) {
      return;
    }
    // Unsubscribes on the first change seen on the score screen, before the remaining checks. This
    // evaluation therefore runs at most once per manager, whether or not the tutorial starts.
    ArmyManagement.InventoryChanged -= HandleInventoryChanged;

    if (Preferences.RelicsTutorialFinished) {
      return;
    }

    if (!UnequippedGem()) {
      return;
    }

    if (SceneManager.ArmyManagementInfo != null && SceneManager.ArmyManagementInfo.ScoreScreenInfo != null) {
      var scoreInfo = SceneManager.ArmyManagementInfo.ScoreScreenInfo;
      var newUnits = scoreInfo.Player.Units;
      // Compares at most the first six score-screen units. MatchManager.ActiveArmy maps each
      // score-screen position to an index in the inventory's unit list.
      var indexCount = Mathf.Min(newUnits.Count, 6);

      for (int i = 0; i < indexCount; ++i) {
        var inventoryIndex = MatchManager.ActiveArmy[i];
        var inventoryUnit = ArmyManagement.Inventory.Units[inventoryIndex];
        // The level for the score-screen unit's XP is compared with the level for the inventory
        // unit's XP, each at its own tier.
        var before = UnitLevelData.CurrentLevelForXp(ResourceManager.GetClientUnitStats(newUnits[i].Name).Tier, (int)newUnits[i].Xp);
        var after = UnitLevelData.CurrentLevelForXp(ResourceManager.GetClientUnitStats(inventoryUnit.UnitId).Tier, inventoryUnit.Xp);
        // For example, if the score-screen XP gives level 3 and the inventory XP gives level 4,
        // the unit qualifies when its gem slots, say 2, exceed its 1 equipped gem.
        if (after > before) {
          //increase gem slots after leveling up, tutorial
          var unit = Unit.CreateUnit(inventoryUnit);
          var gemSlots = UnitLevelData.GemSlotsForUnit(unit);
          var gemCount = inventoryUnit.GemIds.Count;
          if (gemSlots > gemCount) {
            Initialize(i);
          }
        }
      }
    }
  }
}
