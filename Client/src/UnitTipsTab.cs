/*
 * Builds a tab from a prefab whose label shows a unit's tip text, looked up by a key made from the
 * unit's object name plus a fixed suffix, with the label width fitted to the screen.
 */
using UnityEngine;

/// <summary>
/// A tab to show off the unit's tips.
/// </summary>
public class UnitTipsTab : OverlayTab
{
    private const string kPrefabPath = "UI/Overlays/UnitDetail/UnitTipsTab";
    
    [SerializeField]
    UILabel _tipsLabel;
    
    public static UnitTipsTab Create(TickShared.ClientUnitStats unitStats)
    {
        GameObject originalObject = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
        GameObject tabObject = Instantiate(originalObject) as GameObject;
        UnitTipsTab tab = tabObject.GetComponent<UnitTipsTab>();
        var margin = UI.IsForMobile ? 20 : 49;
        // LocalUiWidth minus the label's x position, minus the margin; e.g. width 960, x 100 and
        // margin 49 give 811.
        float newHalfWidth = Coords.LocalUiWidth - tab._tipsLabel.transform.localPosition.x - margin;
        tab._tipsLabel.lineWidth = Mathf.FloorToInt(newHalfWidth);
        tab._tipsLabel.SetFormat(unitStats.TickObjectName + "_tipdescriptions");
        return tab;
    }
}
