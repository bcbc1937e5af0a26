/*
 * Fills one loading-screen slot from a StartingUnit. A null unit hides the slot. Otherwise the
 * slot shows the portrait (70x70 on mobile, 45x45 elsewhere), the level computed from the unit's
 * tier and truncated experience, the tier sprite and, if one is assigned, the gem display.
 */
using TickShared;
using UnityEngine;

public class LoadingScreenUnitDisplay : MonoBehaviour {
    [SerializeField] private UnitImage _portrait;
    [SerializeField] private UILabel _levelLabel;
    [SerializeField] private TierSprite _tierSprite;
    [SerializeField] private SmallGemDisplay _gemDisplay;

    public void ShowForUnit(StartingUnit unit) {
        if (unit == null) {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        ClientUnitStats unitStats = ResourceManager.GetClientUnitStats(unit.Name);
        _portrait.ChangeToUnit(unitStats, UI.IsForMobile ? UnitImage.Size.C70x70 : UnitImage.Size.C45x45);
        _levelLabel.SetFormat("level_format", UnitLevelData.CurrentLevelForXp(unitStats.Tier, (int)unit.Xp));
        _tierSprite.ChangeToUnit(unitStats);

        if (_gemDisplay != null) {
            _gemDisplay.ShowForUnit(unit);
        }
    }
}
