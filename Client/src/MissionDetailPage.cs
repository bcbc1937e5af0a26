/*
 * Shows the detail overlay for one mission. Create instantiates the page, stores the mission and
 * fills the unit icons straight away. Start fills the stars, play button label, title values and
 * description from that mission. Clicking Play raises PlayButtonClicked, then starts the campaign
 * match through MatchManager.
 */
using UnityEngine;

public class MissionDetailPage : OverlayPage {
  
  private const string kPrefabPath = "UI/Overlays/SinglePlayer/MissionDetailPage";
  
  public delegate void ButtonClickedDelegate();
  public event ButtonClickedDelegate PlayButtonClicked;

  [SerializeField]
  private GameObject _unitsParent;

  [SerializeField]
  private UILabel _descriptionLabel;

  [SerializeField]
  private GameObject _playButton;

  [SerializeField]
  private StarIcons _starIcons;

  private MissionData _missionData;

  public UISprite PlayButtonSprite { get { return _playButton.GetComponentInChildren<UISprite>(); } }

  public static MissionDetailPage Create(MissionData missionData) {
    GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
    GameObject pageObject = Instantiate(prefab) as GameObject;
    MissionDetailPage missionDetailPage = pageObject.GetComponent<MissionDetailPage>();
    missionDetailPage._missionData = missionData;
    // Units are filled here rather than in Start; Awake has already run during Instantiate, before
    // _missionData is assigned.
    missionDetailPage.UpdateUnits(missionData.ArmyComposition);
    return missionDetailPage;
  }

  protected virtual void Awake() {
    UIEventListener.Get(_playButton).onClick += HandleButtonClicked;
  }

  protected virtual void Start() {
    // Start relies on _missionData set by Create; a page instantiated any other way would have
    // none.
    if (_starIcons != null) {
      _starIcons.ShowStars(_missionData.Stars);
    }

    _playButton.GetComponentInChildren<UILabel>().SetFormat("mission_page_play", _missionData.MissionId);

    Title = "mission_page_title";
    Values = new object[] { _missionData.MissionId, Utility.GetValue<string>(_missionData.MissionDetails, "stage_name", null) };

    _descriptionLabel.SetFormat(Utility.GetValue<string>(_missionData.MissionDetails, "stage_description", null));
  }

  protected virtual void OnDestroy() {
    UIEventListener.Get(_playButton).onClick -= HandleButtonClicked;
  }

  private void UpdateUnits(string[] units) {
    UnitIcon[] unitIcons = _unitsParent.GetComponentsInChildren<UnitIcon>();
    // Each icon is hidden first and shown only when a unit exists at that index and its stats are
    // found; with 5 icons and 3 units, icons 3 and 4 stay hidden, and units beyond the icon count
    // are ignored.
    for (int i = 0; i < unitIcons.Length; i++) {
      unitIcons[i].gameObject.SetActive(false);
      if (i < units.Length) {
        TickShared.ClientUnitStats clientStats = ResourceManager.GetClientUnitStats(units[i]);
        if (clientStats != null) {
          unitIcons[i].ChangeToUnit(clientStats);
          unitIcons[i].gameObject.SetActive(true);
        }
      }
    }
  }

  private void HandleButtonClicked(GameObject clickedObject) {
    if (PlayButtonClicked != null) {
      // Subscribers run before the campaign match is entered.
      PlayButtonClicked();
    }

    if (_missionData != null) {
      MatchManager.EnterCampaign(_missionData.MissionId);
    }
  }
}
