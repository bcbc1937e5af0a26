/*
 * Runs a one-time upgrade tutorial for a tier-1 unit whose XP has reached max level.
 * HandleInventoryChanged only records which score-screen position holds such a unit. Update then
 * polls each frame and starts the steps once nothing blocks them, including an unfinished or
 * running relics tutorial. The steps highlight the unit's view button, then the upgrade button on
 * the unit detail page, then show two dialogs, each advancing through ChangeStep on the static
 * _instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

public class UpgradeTutorialManager : LobbyTutorialManager {
  /// <summary>
  /// Advances from a click handler added to the view button's UIEventListener, instead of polling
  /// overlays as the relics tutorial does.
  /// </summary>
  public class ScoreScreenStep : TutorialStep {
    private ScoreScreenUnitLevelDisplay _levelUpUnitDisplay;

    public override void OnInitialize() {
      _instance.StartCoroutine(DoOnInitialize());
    }

    private IEnumerator DoOnInitialize() {
      // Defers one frame before reading the score-screen displays.
      yield return null;
      Analytics.SendEvent("Upgrade start");
      // A display that is not a ScoreScreenUnitLevelDisplay casts to null and ends the tutorial.
      _levelUpUnitDisplay = ScoreScreenPanel.LevelDisplays[_instance._levelUpUnitIndex] as ScoreScreenUnitLevelDisplay;
      if (_levelUpUnitDisplay != null) {
        var viewButton = _levelUpUnitDisplay.ViewButton.GetComponentInChildren<UISprite>();
        var rect = Coords.UiRectForWidget(viewButton);
        UiRestrictor.Restrict(rect);
        TutorialArrow.ShowAt2dPosition(new Vector2(rect.center.x, rect.center.y), -90f, false);
        ScreenSpotlight.FadeIn(1f, new Vector2(rect.center.x, rect.center.y), 100, 150, kSpotlightBackgroundColor, kSpotlightDepth);
        UIEventListener.Get(_levelUpUnitDisplay.ViewButton).onClick += HandleButtonClicked;
      }
      else {
        Debug.LogError("Could not retrieve view champ button. Aborting Upgrade Tutorial.");
        _instance.EndTutorial();
      }
    }

    private void HandleButtonClicked(GameObject button) {
      // Removes the handler before changing step, so a second click cannot start UpgradeStep
      // again.
      UIEventListener.Get(_levelUpUnitDisplay.ViewButton).onClick -= HandleButtonClicked;
      UiRestrictor.Unrestrict();
      ScreenSpotlight.FadeOut(1f);
      TutorialArrow.Disable();
      _instance.ChangeStep(new UpgradeStep());
    }
  }

  public class UpgradeStep : TutorialStep {
    private UnitDetailPage _page;

    public override void OnInitialize() {
      _instance.StartCoroutine(DoOnInitialize());
    }

    private IEnumerator DoOnInitialize() {
      // Defers one frame before taking the page at the top of the topmost overlay.
      yield return null;
      _page = OverlayManager.PeekOverlay().PeekPage() as UnitDetailPage;
      // Without a UnitDetailPage on top, or without its upgrade button sprite, the tutorial ends
      // instead of pointing at nothing.
      if (_page != null && _page.UpgradeButtonSprite != null) {
        _page.UpgradeButtonClicked += HandleButtonClicked;
        Vector2 dialogPosition = UI.IsForMobile ? new Vector2(-195f, -20f) : new Vector2(-225f, -155f);
        ArmyManagementTutorialDialog.Show("tutorial_upgrade2", dialogPosition, _bubbleWidth, false, false);
        var rect = Coords.UiRectForWidget(_page.UpgradeButtonSprite);
        // The spotlight sizes, 200 and 300, are double those used around the view button, 100 and
        // 150.
        ScreenSpotlight.FadeIn(1f, new Vector2(rect.center.x, rect.center.y), 200, 300, kSpotlightBackgroundColor, kSpotlightDepth);
        TutorialArrow.ShowAt2dPosition(new Vector3(rect.center.x, rect.center.y), 270f, false);
        UiRestrictor.Restrict(rect);
      }
      else {
        Debug.LogError("Could not retrieve Tutorial UI Element. Aborting Upgrade Tutorial.");
        _instance.EndTutorial();
      }
    }

    private void HandleButtonClicked() {
      // Unhooks before changing step so a repeated upgrade click cannot advance twice.
      _page.UpgradeButtonClicked -= HandleButtonClicked;
      TutorialArrow.Disable();
      UiRestrictor.Unrestrict();
      ScreenSpotlight.FadeOut(1f);
      _instance.ChangeStep(new UpgradeExplainStep());
    }
  }

  /// <summary>
  /// Explains the upgrade in a dialog and moves on only when its button is pressed.
  /// </summary>
  public class UpgradeExplainStep : TutorialStep {
    public override void OnInitialize() {
      Vector2 dialogPosition = UI.IsForMobile ? new Vector2(-195f, -20f) : new Vector2(-225f, -155f);
      ArmyManagementTutorialDialog.Show("tutorial_upgrade3", dialogPosition, _bubbleWidth, false, true);
      UiRestrictor.Restrict(new Rect(0, 0, 0, 0));
    }

    public override void OnDialogButtonClicked() {
      _instance.ChangeStep(new RememberStep());
    }
  }

  public class RememberStep : TutorialStep {
    public override void OnInitialize() {
      // Mirrors the earlier dialog's x offset, -195 or -225 becoming 195 or 225. This step's
      // dialog button ends the tutorial.
      Vector2 dialogPosition = UI.IsForMobile ? new Vector2(195f, -20f) : new Vector2(225f, -155f);
      ArmyManagementTutorialDialog.Show("tutorial_upgrade4", dialogPosition, _bubbleWidth, true, true);
      UiRestrictor.Restrict(new Rect(0, 0, 0, 0));
    }

    public override void OnDialogButtonClicked() {
      _instance.EndTutorial();
    }
  }

  static private UpgradeTutorialManager _instance;
  static public UpgradeTutorialManager Instance { get { return _instance; } }
  static public bool IsTutorialActive {
    get {
      return (_instance != null && !(_instance._step is NotStartedStep || _instance._step is EndStep));
    }
  }

  /// <summary>
  /// Stays -1 until HandleInventoryChanged finds a qualifying unit; Update waits for a non-negative
  /// value.
  /// </summary>
  int _levelUpUnitIndex = -1;

  protected override void EndTutorial() {
    var dict = new Dictionary<String, object>();
    dict["duration"] = (int)(DateTime.UtcNow - _startTime).TotalSeconds;
    Analytics.SendEvent("Upgrade end", dict);
    base.EndTutorial();
  }

  protected override void Awake() {
    base.Awake();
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

  protected override void Update() {
    // The relics tutorial sets its finished flag when it starts, so the IsRunning check is what
    // holds this tutorial back until relics ends.
    if (_levelUpUnitIndex >= 0 &&
        !IsTutorialActive &&
          Preferences.RelicsTutorialFinished &&
          !RelicsTutorialManager.IsRunning &&
          !Preferences.UpgradeTutorialFinished &&
          _instance != null &&
          OverlayManager.OverlayCount() == 0 &&
          AuthenticationManager.IsAuthenticated) {
      // Setting the flag before Initialize makes this condition false from the next frame on, so
      // the tutorial starts once.
      Preferences.UpgradeTutorialFinished = true;
      _instance.Initialize();
    }
  }

  protected override void Initialize() {
    base.Initialize();
    ChangeStep(new ScoreScreenStep());
  }

  void HandleInventoryChanged() {
    // This handler stays subscribed and reruns on every inventory change seen on the score screen.
    if (ArmyManagementPageControl.Instance.CurrentPage == ArmyManagementPageControl.Page.ScoreScreen) {
      var scoreInfo = SceneManager.ArmyManagementInfo.ScoreScreenInfo;
      var newUnits = scoreInfo.Player.Units;
      // Bounded by the smallest of the score-screen unit count, the level display count and the
      // active army size, so index i is valid in all three.
      var indexCount = Mathf.Min(new[] { newUnits.Count, ScoreScreenPanel.LevelDisplays.Length, MatchManager.ActiveArmy.Count });

      for (int i = 0; i < indexCount; ++i) {
        var inventoryIndex = MatchManager.ActiveArmy[i];
        var inventoryUnit = ArmyManagement.Inventory.Units[inventoryIndex];

        // Takes the first position whose score-screen unit is tier 1 and whose inventory XP is max
        // level for tier 1. A later change can overwrite it, and finding none keeps the earlier
        // value.
        if (ResourceManager.GetClientUnitStats(newUnits[i].Name).Tier == 1 && UnitLevelData.IsMaxLevelForXp(1, inventoryUnit.Xp)) {
          _levelUpUnitIndex = i;
          break;
        }
      }
    }
  }
}
