/*
 * Displays one mission as a row in a UIGrid. Create instantiates the prefab under the grid.
 * UpdateDisplay then fills the row from a MissionData and locks it when the mission is incomplete
 * and still has unmet prerequisites. UpdateTint recolours the row for selection, and LateUpdate
 * keeps the background sized to the grid's cell width.
 */
using UnityEngine;

public class MissionButton : MonoBehaviour {

  private const string kUnlockTextFormat = "play_page_mission_unlock";
  private const string kPrefabPath = "UI/Play/MissionButton";

  [SerializeField]
  private UISprite _background;

  [SerializeField]
  private UILabel _levelLabel;
  [SerializeField]
  private UILabel _missionNameLabel;
  
  // Star icons
  [SerializeField]
  private StarIcons _starIcons;

  // Locked
  [SerializeField]
  private GameObject _lockedDisplay;
  [SerializeField]
  private UILabel _lockedLabel;

  [SerializeField]
  private GameObject _button;
  public GameObject Button { get { return _button; } }

  [SerializeField]
  private UISprite _indicator;

  private UIGrid _parentGrid;

  public static MissionButton Create(UIGrid parent) {
    GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
    GameObject missionButtonObject = Instantiate(prefab) as GameObject;
    MissionButton missionButton = missionButtonObject.GetComponent<MissionButton>();

    missionButton._parentGrid = parent;

    // Parenting the row to the grid can change its local transform, so position is zeroed and
    // scale is reset to the prefab's own value.
    missionButton.transform.parent = parent.transform;
    missionButton.transform.localPosition = Vector3.zero;
    missionButton.transform.localScale = prefab.transform.localScale;

    return missionButton;
  }

  public void UpdateDisplay(MissionData data) {
    string unlockFormat = string.Empty;
    string pluralSuffix = string.Empty;
    string unlockString = string.Empty;
    
    // A completed mission is never locked, even if its prerequisite list says otherwise.
    if (!data.Completed && data.UnmetPrereqs.Length > 0) {
      unlockFormat = kUnlockTextFormat;
      // For unmet ["2", "4"] the suffix is "s" and the list reads "2, 4"; for ["2"] the suffix is
      // empty.
      pluralSuffix = (data.UnmetPrereqs.Length == 1) ? string.Empty : "s";
      unlockString = string.Join(", ", data.UnmetPrereqs);
    }
    bool locked = !string.IsNullOrEmpty(unlockFormat);

    _indicator.spriteName = locked ? "level_lock_icon" : "level_chevron_icon";
    // Turning off the collider makes a locked row unclickable.
    _button.collider.enabled = !locked;

    _lockedDisplay.SetActive(locked);
    _starIcons.gameObject.SetActive(!locked);
    // Stars are filled even when hidden, so they are correct once the row unlocks.
    _starIcons.ShowStars(data.Stars);

    _levelLabel.SetFormat("play_page_mission_level", data.MissionId);
    if (_missionNameLabel != null) {
      _missionNameLabel.SetFormat("{0}", Utility.GetValue<string>(data.MissionDetails, "stage_name", null));
    }
    // For an unlocked row the format is empty, so the locked label gets no text.
    _lockedLabel.SetFormat(unlockFormat, pluralSuffix, unlockString);
  }

  public void UpdateTint(bool selected) {
    UIButton bgButton = _button.GetComponent<UIButton>();
    // Unselected rows are fully transparent at rest but still darken when pressed.
    Color activeColor = selected ? new Color(54f / 255f, 52f / 255f, 48f / 255f) :
                                   new Color(0.0f, 0.0f, 0.0f, 0.0f);
    Color activePressed = selected ? new Color(77f / 255f, 72f / 255f, 63f / 255f) :
                                     new Color(30f / 255f, 28f / 255f, 26f / 255f);
    _background.color = activeColor;
    bgButton.defaultColor = activeColor;
    bgButton.hover = activeColor;
    bgButton.pressed = activePressed;
  }

  protected virtual void LateUpdate() {
    if (_parentGrid != null) {
      // This is reapplied every frame, and only for rows that Create attached to a grid.
      _background.transform.localScale = _background.transform.localScale.ModifyX(_parentGrid.cellWidth);
    }
  }

}
