/*
 * Shows one gem per configured GemImage and a row of lock icons for a unit, hiding everything when
 * the unit or its gems are missing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class LargeGemDisplay : GemDisplay {
  [SerializeField] GemImage[] _gemImages;
  [SerializeField] UISprite[] _lockIcons;

  public override void ShowForUnit(Unit unit) {
    if (unit == null) {
      Hide();
      return;
    }

    List<TickApi.Gem> gems = GemData.GetGemsForUnit(unit);
    ShowGems(gems);
    int gemSlots = UnitLevelData.GemSlotsForUnit(unit);
    ShowLocks(gemSlots);
  }

  /// <summary>
  /// Starting units show gems only; lock icons keep whatever state they had before.
  /// </summary>
  public override void ShowForUnit(TickShared.StartingUnit startingUnit) {
    if (startingUnit == null || startingUnit.Gems == null) {
      Hide();
      return;
    }

    List<TickApi.Gem> gems = startingUnit.Gems.ConvertAll(sharedGem => GemData.ConvertSharedGemToApiGem(sharedGem));
    ShowGems(gems);
  }

  void Hide() {
    foreach (GemImage gemImage in _gemImages) {
      gemImage.gameObject.SetActive(false);
    }

    foreach (UISprite lockIcon in _lockIcons) {
      lockIcon.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Gems beyond the number of images are not shown, and unused images are hidden.
  /// </summary>
  void ShowGems(List<TickApi.Gem> gems) {
    for (int i = 0; i < _gemImages.Length; i++) {
      if (i < gems.Count) {
        _gemImages[i].Set(gems[i]);
        _gemImages[i].gameObject.SetActive(true);
      }
      else {
        _gemImages[i].gameObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// Every lock icon is made visible; the first gemSlotsAvailable use "focus_plus" and the rest
  /// "focus_lock", so 3 icons and 1 slot give plus, lock, lock.
  /// </summary>
  void ShowLocks(int gemSlotsAvailable) {
    for (int i = 0; i < _lockIcons.Length; i++) {
      if (i < gemSlotsAvailable) {
        _lockIcons[i].spriteName = "focus_plus";
      }
      else {
        _lockIcons[i].spriteName = "focus_lock";
      }
      _lockIcons[i].gameObject.SetActive(true);
    }
  }
}
