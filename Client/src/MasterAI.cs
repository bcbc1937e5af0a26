/*
 * Drives the computer-controlled units of one player. StartAI stores its settings, attaches or
 * reuses a UnitAI on each of that player's units and starts the Think loop. Units spawned later
 * join through the UnitSpawned event subscribed in Start, with whatever settings StartAI last
 * stored. Each Think pass walks the units in list order and stops at the first live, active unit
 * whose EvaluateState returns true, so at most one unit acts per pass.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TickShared;

using Debug = UnityEngine.Debug;


public class MasterAI : MonoBehaviour {
    public float AIThinkDelay;

    private List<UnitAI> _unitAIs;

    bool _stopAtHalfHealth;

    int _ownPlayerId;
    int _enemyPlayerId;

    bool _useRandom;

    int _maxKills;

    /// <summary>
    /// maxKills keeps its -1 default unless given and is passed unchanged to every UnitAI.
    /// </summary>
    public void StartAI (int ownPlayerId, int enemyPlayerId, bool stopAtHalfHealth = false, bool useRandom = true, int maxKills = -1) {
        _ownPlayerId = ownPlayerId;
        _enemyPlayerId = enemyPlayerId;
        _stopAtHalfHealth = stopAtHalfHealth;
        _useRandom = useRandom;
        _maxKills = maxKills;

        var list = GameModel.Instance.PlayerUnits(_ownPlayerId);
        if (list != null) { list.ForEach(obj => StartUnit(obj)); }



        StartCoroutine(Think());
    }

    void StartUnit (Attributes unit) {
        // Drops spawned units of other players; before StartAI runs, _ownPlayerId is still 0.
        if (unit.PlayerId == _ownPlayerId) {

            UnitAI ai = unit.gameObject.GetComponent<UnitAI>();
            if (ai == null) {
                ai = unit.gameObject.AddComponent<UnitAI>();
            }
            ai.StopAtHalfHealth = _stopAtHalfHealth;
            ai.MaxKills = _maxKills;
            ai.StartAI(_ownPlayerId, _enemyPlayerId, _useRandom);
            _unitAIs.Add(ai);
        }
    }

    IEnumerator Think () {
        // The do-while runs at least one pass and checks for game over only after each
        // AIThinkDelay wait.
        do {
            foreach (UnitAI ai in _unitAIs) {
                if (ai != null && ai.gameObject.activeInHierarchy && ai.Attributes != null && !ai.Attributes.IsDead && ai.EvaluateState()) {
                    break;
                }
            }
            yield return new WaitForSeconds(AIThinkDelay);
        } while (GameModel.Instance.GameState != GameStateChange.State.GameOver);
    }

    protected virtual void Awake () {
        // Created in Awake because both StartAI and the spawn event add to it.
        _unitAIs = new List<UnitAI>();
    }

    protected virtual void Start () {
        GameModel.Instance.UnitSpawned += StartUnit;
    }
}
