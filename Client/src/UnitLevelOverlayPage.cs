/*
 * Builds an overlay page from the prefab at the path chosen by UI.PathByScreen and fills its level
 * display with the given stats and XP, without animation; the page has no other state or
 * behaviour.
 */
using UnityEngine;
using TickApi;

public class UnitLevelOverlayPage : OverlayPage
{
    private const string kPrefabPath = "UI/Overlays/UnitDetail/UnitLevelOverlayPage";

    [SerializeField]
    UnitLevelDisplay _levelDisplay;
    
    public static UnitLevelOverlayPage Create(TickShared.ClientUnitStats unitStats, int xp)
    {
        GameObject originalObject = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
        GameObject pageObject = Instantiate(originalObject) as GameObject;
        UnitLevelOverlayPage page = pageObject.GetComponent<UnitLevelOverlayPage>();
        
        page._levelDisplay.UpdateUnitStats(unitStats);
        page._levelDisplay.UpdateXp(xp, false);
        
        return page;
    }
}
