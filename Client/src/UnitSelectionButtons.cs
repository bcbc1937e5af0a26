/*
 * Lays out one button for each unit in ResourceManager.Units that has ClientStats. A click adds
 * that unit to the team's debug unit list in Preferences, up to six. Buttons are made in _units
 * order, so ButtonClicked finds the unit by the button's index.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitSelectionButtons : MonoBehaviour {
	[SerializeField]
	private GameObject unitSelectionButtonPrefab;

	public int teamNumber;

	private List<GameObject> _buttons;
	private List<Unit> _cachedUnits;

	/// <summary>
	/// Built once, on first access; units without ClientStats are skipped so that the list indexes
	/// match the button indexes.
	/// </summary>
	private List<Unit> _units {
		get {
			if (_cachedUnits == null) {
				_cachedUnits = new List<Unit>();
				foreach (string unityName in ResourceManager.Units) {
					Unit unit = Unit.CreateUnit(unityName); 
					if (unit.ClientStats != null) {
						_cachedUnits.Add(unit);
					}
				}
			}
			return _cachedUnits;
		}
	}
// Use this for initialization
void Start () {
		_buttons = new List<GameObject>();
		for (int i = 0; i < _units.Count; i += 1) {
			GameObject button = NGUITools.AddChild(this.gameObject, unitSelectionButtonPrefab);
			button.transform.parent = this.transform;
			// Fifteen buttons fill each column; i = 17 gives column 1, row 2, placed at (80, -80).
			int row = i % 15;
			int column = i / 15;
			button.transform.localPosition = new Vector3(column * 80, -row * 40, 0);
			// Setup label. 
			UILabel buttonLabel = button.GetComponentInChildren<UILabel>();
			buttonLabel.text = string.Format("{0}: {1}", Utility.ExtractNumber(_units[i].ClientStats.TickObjectName), _units[i].ClientStats.DisplayName);

			UIEventListener.Get(button).onClick += ButtonClicked;
			_buttons.Add(button);

		}
	}

	private void ButtonClicked(GameObject clickedObject) {
		int index = _buttons.IndexOf(clickedObject);
		if (index >= 0 && index < _units.Count) {
			Unit unit = _units[index];
			// Units with no display name are ignored.
			if (!string.IsNullOrEmpty(Unit.GetDisplayName(unit.ClientStats))) {
				// Team 0 adds to player 1 and any other number adds to player 2; each list stops
				// at six units, the same as the six gem slots in DebugUnitGems.
				if (teamNumber == 0) {
                    if (Preferences.DebugPlayer1Units.Length < 6) {
                        Preferences.AddDebugUnit(1, unit.ClientStats.TickObjectName);
                    }
				} else {
                    if (Preferences.DebugPlayer2Units.Length < 6) {
                        Preferences.AddDebugUnit(2, unit.ClientStats.TickObjectName);
                    }
				}
			}
		}
	}

}
