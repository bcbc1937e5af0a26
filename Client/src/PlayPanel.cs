/*
 * Drives the play tab: the PvP and bot-match buttons with their locks, the challenge button, and a
 * scrolling list of campaign mission buttons. Start subscribes to campaign, config, page, tutorial
 * and PvP-toggle events, each of which refreshes part of the display. A PvE-only mode hides the
 * right panel and swaps the background. UpdateMissionList keeps _missionButtons in the same order
 * as the campaign missions, so HandleButtonClicked finds a clicked mission by its index in that
 * list. The static MissionButtons property exposes the last instance's buttons, so it needs an
 * Awake to have run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TickCore;
using TickApi;

public class PlayPanel : MonoBehaviour
{
  private const string kUnlockFormat = "play_page_campaign_unlock";
  private const string kUnlockFormatMobile = "play_page_campaign_unlock_mobile";

  /// <summary>
  /// Set in Awake, so MissionButtons reads whichever panel woke most recently.
  /// </summary>
  private static PlayPanel _instance;

  [SerializeField] private GameObject _findMatchButton;
  [SerializeField] private GameObject _playBotsButton;
  [SerializeField] private GameObject _challengeButton;

  [SerializeField] private GameObject _findMatchLock;
  [SerializeField] private UILabel _findMatchLockLabel;

  [SerializeField] private GameObject _playBotsLock;
  [SerializeField] private UILabel _playBotsLockLabel;

  [SerializeField] private UIGrid _singlePlayerLevelParent;
  [SerializeField] private UIDraggablePanel _draggablePanel;

  [SerializeField] private UILabel _completedLabel;

  [SerializeField] private UILabel _pvpGateLabel;

  [SerializeField] private UICenterOnChild _centerOnChild;

  [SerializeField] private UIAnchor _leftCenterAnchor;
  [SerializeField] private UIWidget _leftSide;
  [SerializeField] private UIWidget _rightSide;
  [SerializeField] private GameObject _rightPanel;
  [SerializeField] private UITexture _background;
  /// <summary>
  /// The background texture from before PvE-only mode, saved so it can be restored when PvP
  /// returns.
  /// </summary>
  Texture _defaultTexture;

  private List<MissionButton> _missionButtons;
  /// <summary>
  /// The mission last scrolled to. The list scrolls only when this changes, so a refresh does not
  /// undo the player's own scrolling.
  /// </summary>
  private int _selectedIndex;

  private bool _pveOnly;
  
  public static List<MissionButton> MissionButtons
  {
    get { return _instance._missionButtons; }
  }

  protected virtual void Awake()
  {
    _instance = this;
    _missionButtons = new List<MissionButton>();
    _selectedIndex = -1;
    _pveOnly = false;
  }

  protected virtual void Start()
  {
    UIEventListener.Get(_findMatchButton).onClick += HandleButtonClicked;
    UIEventListener.Get(_playBotsButton).onClick += HandleButtonClicked;
    UIEventListener.Get(_challengeButton).onClick += HandleButtonClicked;

    CampaignManager.CampaignDataChanged += HandleCampaignDataChanged;
    ConfigManager.ConfigChanged += HandleConfigChanged;
    ArmyManagementPageControl.Instance.CurrentPageChanged += HandleCurrentPageChanged;

    Preferences.PlayFlowTutorialFinishedChanged += HandlePlayFlowTutorialFinishedChanged;
    // The handler is called once with the current value, so dragging starts out matching the
    // tutorial state.
    HandlePlayFlowTutorialFinishedChanged(Preferences.PlayFlowTutorialFinished);

    // _pveOnly starts false, so this call changes the layout only if the config already says PvE
    // only.
    UpdatePveOnly(ConfigManager.PveOnly);
    ConfigManager.PvpToggled += HandlePvpToggled;

    CampaignManager.RequestMissionResults();
    UpdateDisplay();
    UpdatePvpDescriptionLabel();
  }

  protected virtual void OnDestroy()
  {
    UIEventListener.Get(_findMatchButton).onClick -= HandleButtonClicked;
    UIEventListener.Get(_playBotsButton).onClick -= HandleButtonClicked;
    UIEventListener.Get(_challengeButton).onClick -= HandleButtonClicked;

    CampaignManager.CampaignDataChanged -= HandleCampaignDataChanged;
    ConfigManager.ConfigChanged -= HandleConfigChanged;
    ArmyManagementPageControl.Instance.CurrentPageChanged -= HandleCurrentPageChanged;
    Preferences.PlayFlowTutorialFinishedChanged -= HandlePlayFlowTutorialFinishedChanged;

    _missionButtons.ForEach(button =>
    {
      UIEventListener.Get(button.Button).onClick -= HandleButtonClicked;
    });

    ConfigManager.PvpToggled -= HandlePvpToggled;
  }

  private void HandlePvpToggled(bool enabled)
  {
    UpdatePveOnly(!enabled);
  }

  private void UpdatePveOnly(bool pveOnly)
  {
    // The layout is changed only on a real switch. This also makes sure _defaultTexture is saved
    // exactly when leaving the normal layout and restored when returning to it.
    if (pveOnly != _pveOnly)
    {
      _pveOnly = pveOnly;
      UIStretch stretch = _background.GetComponent<UIStretch>();

      if (_pveOnly)
      {
        _leftCenterAnchor.widgetContainer = _rightSide;
        _rightPanel.SetActive(false);
        stretch.style = UIStretch.Style.BasedOnHeight;
        // In PvE-only mode the background is sized from the screen height, 2.466 times as wide as
        // tall, instead of from the width.
        stretch.relativeSize = new Vector2(2.466f, 1f);
        _defaultTexture = _background.mainTexture;
        Texture texture = Resources.Load("UI/Play/pve_bg") as Texture;
        _background.mainTexture = texture;
      }
      else
      {
        _leftCenterAnchor.widgetContainer = _leftSide;
        _rightPanel.SetActive(true);
        stretch.style = UIStretch.Style.BasedOnWidth;
        stretch.relativeSize = new Vector2(1f, 0.75f);
        _background.mainTexture = _defaultTexture;
      }
    }
  }

  private void HandlePlayFlowTutorialFinishedChanged(bool finished)
  {
    // The mission list cannot be dragged until the play-flow tutorial is finished.
    _draggablePanel.enabled = finished;
  }

  private void HandleCurrentPageChanged(ArmyManagementPageControl.Page page)
  {
    if (page == ArmyManagementPageControl.Page.Play)
    {
      Analytics.SendEvent("Play");

      UpdateDisplay();
    }
  }

  private void HandleConfigChanged(List<ConfigKey> changedConfigs)
  {
    if (changedConfigs.Contains(ConfigKey.ArmyConstraintsConf))
    {
      UpdatePvpDescriptionLabel();
    }
  }

  private void UpdatePvpDescriptionLabel()
  {
    // The label starts as the plain PvP description. Each tier-2 entry in MaxUnits appends "{1}"
    // after a newline, or a space on mobile, and adds its unit-limit argument. For example, one
    // tier-2 limit of 3 gives the format "{0}\n{1}" with the description and the limit text.
    string format = "{0}";
    List<object> args = new List<object>();
    args.Add("play_page_pvp_description");

    ConfigValue configValue = ConfigManager.GetConfig(ConfigKey.ArmyConstraintsConf);
    if (configValue != null)
    {
      TickApi.ArmyConstraints conf = configValue.Value as TickApi.ArmyConstraints;
      if (conf != null)
      {
        foreach (TickApi.MaxUnitsByTier maxUnitsByTier in conf.MaxUnits)
        {
          if (maxUnitsByTier.Tier == 2)
          {
            format = format + (UI.IsForMobile ? " " : "\n") + "{1}";
            args.Add(new LanguageFormat("play_page_tier_limit", maxUnitsByTier.MaxUnits));
          }
        }
      }
    }
    _pvpGateLabel.SetFormat(format, args.ToArray());
  }

  private void HandleCampaignDataChanged()
  {
    UpdateDisplay();
  }

  private void UpdateDisplay()
  {
    UpdateLocks();
    UpdateMissionList();
  }

  private void UpdateLocks()
  {
    // When a mode is not enabled, its lock shows the mission that unlocks it, and the button's
    // collider is turned off so it cannot be clicked.
    _findMatchLock.SetActive(!CampaignManager.PvpEnabled);
    _findMatchLockLabel.SetFormat(kUnlockFormat, CampaignManager.Instance.Data.PvpLockMissionId);
    _findMatchButton.collider.enabled = CampaignManager.PvpEnabled;

    _playBotsLock.SetActive(!CampaignManager.PveEnabled);
    _playBotsLockLabel.SetFormat(UI.IsForMobile ? kUnlockFormatMobile : kUnlockFormat, CampaignManager.Instance.Data.PveLockMissionId);
    _playBotsButton.collider.enabled = CampaignManager.PveEnabled;
  }

  private void UpdateMissionList()
  {
    List<MissionData> missions = CampaignManager.Instance.Data.Missions;

    int completedMissions = 0;
    int currentIndex = -1;

    for (int i = 0; i < missions.Count; i++)
    {
      MissionData missionData = missions[i];

      MissionButton button = null;
      // Existing buttons are reused in order, and new ones are created only when there are more
      // missions than buttons.
      if (i < _missionButtons.Count)
      {
        button = _missionButtons[i];
      }
      else
      {
        button = MissionButton.Create(_singlePlayerLevelParent);

        UIEventListener.Get(button.Button).onClick += HandleButtonClicked;
        _missionButtons.Add(button);
      }

      button.UpdateDisplay(missionData);
      button.UpdateTint(false);

      // This keeps the last mission that is completed or has no unmet prerequisites, so the
      // current mission is the furthest one the player can play.
      if (missionData.Completed || missionData.UnmetPrereqs.Length == 0)
      {
        currentIndex = i;
      }

      completedMissions += missionData.Stars;
    }

    _singlePlayerLevelParent.Reposition();

    // With no playable mission, no button is highlighted and the list does not scroll.
    if (currentIndex >= 0)
    {
      _missionButtons[currentIndex].UpdateTint(true);
      
      if (_selectedIndex != currentIndex)
      {
        _selectedIndex = currentIndex;
        // The list scrolls one row above the current mission, so the previous mission stays
        // visible. At index 0 the target is clamped to 0.
        ScrollToMissionIndex(Mathf.Max(0, currentIndex - 1));
      }
    }

    // Each mission can earn up to 3 stars. For example, 4 missions with 7 stars earned shows 7 of
    // 12.
    _completedLabel.SetFormat("play_page_stars", completedMissions, missions.Count * 3);
  }

  void OnEnable()
  {
    StartCoroutine(DoOnEnable());
  }

  IEnumerator DoOnEnable()
  {
    // Waits one frame after the panel is enabled before turning on centering.
    yield return null;

    _centerOnChild.enabled = true;
  }

  private void ScrollToMissionIndex(int index)
  {
    // The list scrolls down by whole cell heights. For example, index 2 with a cell height of 100
    // scrolls to -200.
    _draggablePanel.ScrollVerticalAbsolute(-_singlePlayerLevelParent.cellHeight * index);
  }

  private void HandleButtonClicked(GameObject clickedObject)
  {
    if (clickedObject == _findMatchButton)
    {
      MatchManager.EnterPvPGame();
    }
    else if (clickedObject == _playBotsButton)
    {
      MatchManager.EnterAiGame();
    }
    else if (clickedObject == _challengeButton)
    {
      OverlayManager.PushOverlay(BlankOverlay.Create(), ChallengeRequestPage.Create());
    }
    else
    {
      List<MissionData> missions = CampaignManager.Instance.Data.Missions;

      int matchIndex = _missionButtons.FindIndex(button => button.Button == clickedObject);

      // A mission button shares this handler. Its position in _missionButtons is its mission
      // index, and the bounds check skips buttons with no matching mission.
      if (matchIndex >= 0 && matchIndex < missions.Count)
      {
        MissionData missionData = missions[matchIndex];
        OverlayManager.PushOverlay(BlankOverlay.Create(), MissionDetailPage.Create(missionData));

        Dictionary<string, object> properties = new Dictionary<string, object>();
        properties["level"] = missionData.MissionId;
        properties["stars"] = missionData.Stars;
        
        Analytics.SendEvent("Play: Level Details", properties);
      }
    }
  }
}
