/*
 * Lines up one side's dead-unit portraits in order of death, sliding each toward a slot kUnitWidth
 * apart. Slots run leftward for the player and rightward for the opponent. Awake collects the
 * child portraits. On UnitDied the matching portrait snaps to the next free slot and joins the
 * list. On UnitSpawned it is removed after the portrait's overlay fade time, and the remaining
 * portraits slide over to close the gap.
 */
using System.Collections;
using System.Collections.Generic;
using TickShared;
using UnityEngine;

public class MainGameTopBarUnits : MonoBehaviour {
    private const float kUnitWidth = 41f;
    private const float kTweenSpeed = 2f;

    private MainGameTopBarPortrait[] _allUnits;
    // Stores portraits in order of death
    private List<MainGameTopBarPortrait> _deadUnits;

    [SerializeField] private bool _isOpponent;

    private int PlayerId {
        get {
            if (SceneManager.MainGameInfo == null) {
                return 0;
            }

            if (_isOpponent) {
                return SceneManager.MainGameInfo.OpponentId;
            }

            return SceneManager.MainGameInfo.PlayerId;
        }
    }

    protected virtual void Awake() {
        _allUnits = GetComponentsInChildren<MainGameTopBarPortrait>();
        // GetComponentsInChildren also finds inactive portraits, so portraits that have not
        // spawned yet are still collected.
        _deadUnits = new List<MainGameTopBarPortrait>();
    }

    protected virtual void Start() {
        GameModel.Instance.UnitDied += HandleUnitDied;
        GameModel.Instance.UnitSpawned += HandleUnitSpawned;
    }

    protected virtual void Update() {
        for (int i = 0; i < _deadUnits.Count; i++) {
            MainGameTopBarPortrait deadUnit = _deadUnits[i];

            // The portrait's x position is equal to its position in the dead units list times the unit width
            float destPosX = (_isOpponent ? kUnitWidth : -kUnitWidth) * i;
            Vector3 destPos = Vector3Utility.ModifyX(deadUnit.transform.localPosition, destPosX);
            // Eases each frame toward its slot. Removing an earlier entry lowers the index of
            // later ones, so they slide inward. For example, the third dead player unit has index
            // 2 and heads for x = −82.
            deadUnit.transform.localPosition = iTween.Vector3Update(deadUnit.transform.localPosition, destPos, kTweenSpeed);
        }
    }

    protected virtual void OnDestroy() {
        GameModel.Instance.UnitDied -= HandleUnitDied;
        GameModel.Instance.UnitSpawned -= HandleUnitSpawned;
    }

    private void HandleUnitDied(Attributes unit) {
        foreach (MainGameTopBarPortrait portrait in _allUnits) {
            int unitIndex = portrait.UnitIndex;

            // The Contains check stops a repeated UnitDied for the same unit from adding the
            // portrait twice.
            if (unit == GameModel.Instance.GetUnit(PlayerId, unitIndex) && !_deadUnits.Contains(portrait)) {
                // Placed directly at the next slot, since Update only tweens portraits already in
                // the list. For example, with two opponent units already dead, x becomes 82.
                portrait.transform.localPosition = new Vector3((_isOpponent ? kUnitWidth : -kUnitWidth) * _deadUnits.Count,
                                                               portrait.transform.localPosition.y, portrait.transform.localPosition.z);
                _deadUnits.Add(portrait);
                break;
            }
        }
    }

    private void HandleUnitSpawned(Attributes unit) {
        foreach (MainGameTopBarPortrait portrait in _deadUnits) {
            int unitIndex = portrait.UnitIndex;

            if (unit == GameModel.Instance.GetUnit(PlayerId, unitIndex)) {
                // StartCoroutine runs the coroutine only up to its first yield, so _deadUnits is
                // not changed while this foreach is enumerating it.
                StartCoroutine(RemoveRespawnedUnit(portrait));
                break;
            }
        }
    }

    private IEnumerator RemoveRespawnedUnit(MainGameTopBarPortrait portrait) {
        yield return new WaitForSeconds(MainGameTopBarPortrait.kRespawnOverlayFadeDuration);
        // The delay matches the portrait's overlay fade, so the portrait leaves the row once it
        // has faded back. If the portrait is no longer in the list, Remove does nothing.
        _deadUnits.Remove(portrait);
    }
}
