/*
 * Plays level-up and upgrade effects on TileGrid units through static methods that use the
 * instance Awake stores. A level-up batch is a list of (time, unit index) pairs played by one
 * coroutine, and queueing a new batch stops the previous one. An upgrade waits until the unit next
 * raises UnitUpdated, then plays once.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelUpFxManager : MonoBehaviour {
  static LevelUpFxManager _instance;

  /// <summary>
  /// Sorts the caller's list in place; the coroutine is started by name so StopCoroutine with the
  /// same name can cancel it.
  /// </summary>
  public static void QueueLevelupFx(List<Pair<float, int>> fxData) {
    if (fxData != null && fxData.Count > 0) {
      // sorts by the time at which to make the fx play
      fxData.Sort((Pair<float, int> x, Pair<float, int> y) => x.First.CompareTo(y.First));
      _instance.StopCoroutine("PlayLevelupFx");
      _instance.StartCoroutine("PlayLevelupFx", fxData);
    }
  }

  public static void QueueUpgradeFx(int unitIndex) {
    Unit unit = TileGrid.Instance.Units.Find(gridUnit => (gridUnit != null && gridUnit.Index == unitIndex));
    if (unit != null) {
      unit.UnitUpdated += HandleUnitUpdated;
    }
  }

  protected virtual void Awake() {
    _instance = this;
  }

  static void PlayFxOnUnit(int unitIndex, string fxPath, TickShared.VisualFxSpawnSlot slot) {
    if(TileGrid.Instance != null) {
      Attributes unit = null;
      // Reads Tiles at the unit's position in Units, so both lists must be in matching order.
      int unitTileId = TileGrid.Instance.Units.FindIndex(findUnit => (findUnit != null && findUnit.Index == unitIndex));
      if (unitTileId != -1) {
        unit = TileGrid.Instance.Tiles[unitTileId].OccupyingUnit;
      }

      if (unit != null) {
        FxHandler fxHandler = unit.GetComponent<FxHandler>();
        GameObject fxNode = fxHandler.SpawnNodeFromSlot(slot);

        // The effect is parented to the spawn node and destroyed after 2 seconds.
        GameObject levelUpFx = Instantiate(Resources.Load(fxPath), fxNode.transform.position, fxNode.transform.rotation) as GameObject;
        levelUpFx.transform.parent = fxNode.transform;
        Destroy(levelUpFx, 2.0f);
      }
    }
  }

  /// <summary>
  /// Times are offsets from the start; sound plays once per distinct later time and for every entry
  /// at time 0 or earlier. With times 0.5, 0.5, 1.0 it waits 0.5, plays sound and two effects,
  /// waits 0.5 more, then plays sound and the third effect.
  /// </summary>
  System.Collections.IEnumerator PlayLevelupFx(List<Pair<float, int>> fxData) {
    float timePassed = 0f;

    foreach (Pair<float, int> data in fxData) {
      float waitTime = data.First - timePassed;

      if (waitTime > 0f) {
        yield return new WaitForSeconds(waitTime);
        timePassed = data.First;
      }

      if (timePassed == 0f || waitTime > 0f) {
        AudioManager.PlaySound("Audio/UI/sfx_ui_char_levelup");
      }

      PlayFxOnUnit(data.Second, "VisualFx/LevelUp", TickShared.VisualFxSpawnSlot.Root);
    }
  }

  static void HandleUnitUpdated(Unit unit) {
    // Unsubscribes first so the effect fires only for the first update after queueing.
    unit.UnitUpdated -= HandleUnitUpdated;
    PlayUpgradeFx(unit.Index);
  }

  static void PlayUpgradeFx(int unitIndex) {
    AudioManager.PlaySound("Audio/UI/sfx_ui_char_upgrade");
    PlayFxOnUnit(unitIndex, "VisualFx/UpgradeEffect", TickShared.VisualFxSpawnSlot.Head);
  }
}
