/*
 * Builds the upgrade page for a unit. Its title values hold the unit's display name. It keeps only
 * the upgrade choices that are available and have client stats, and places one column per choice
 * on the anchor. Column width comes from the choice count and from whether the UI is for mobile,
 * and the columns sit in a row centered on x = 0.
 */
using System.Collections.Generic;

using UnityEngine;

using TickShared;

public class UpgradePage : OverlayPage
{
    private const string kPrefabPath = "UI/Overlays/UnitDetail/UpgradePage";

    [SerializeField]
    private UIAnchor _uiAnchor;

    // Per-item is Prefab width 368, 368, 240
    private static readonly float[] kColumnWidth = { 368, 368, 240 };
    /// <summary>
    /// Index n-1 holds the width used when there are n columns, so one or two choices get wider
    /// columns than three.
    /// </summary>
    private static readonly float[] kMobileColumnWidth = { 420, 420, 270 };
    private const float kColumnSpacing = 10;
    private const int kMaxColumns = 3;

    public static UpgradePage Create(Unit unit)
    {
        GameObject prefabGo = Resources.Load(kPrefabPath) as GameObject;
        GameObject go = GameObject.Instantiate(prefabGo) as GameObject;

        UpgradePage upgradePage = go.GetComponent<UpgradePage>();

        upgradePage.Title = "unit_page_upgrade_title";
        upgradePage.Values = new object[] { Unit.GetDisplayName(unit.ClientStats) };

        List<string> availableUpgradeChoices = PricingUpgradeConf.UpgradeChoicesForUnit(unit.ClientStats.TickObjectName);
        // A choice that is priced as unavailable or has no client stats is dropped, so it never
        // reaches the loop below that reads stats for each choice.
        availableUpgradeChoices = availableUpgradeChoices.FindAll(upgradeChoice => PricingUpgradeConf.UnitAvailable(upgradeChoice) &&
                                                                                         ResourceManager.GetClientUnitStats(upgradeChoice) != null );
        // The three-column width is the default, and it stays in use for zero choices or for more
        // than kMaxColumns.
        float columnWidth = UI.IsForMobile ? kMobileColumnWidth[2] : kColumnWidth[2];
        int count = availableUpgradeChoices.Count;
        if(count > 0 && count <= kMaxColumns)
        {
            columnWidth = UI.IsForMobile ? kMobileColumnWidth[count - 1] : kColumnWidth[count - 1];
        }
        for(int i = 0; i < availableUpgradeChoices.Count; i++)
        {
            // Specify target unit if upgrading
            ClientUnitStats targetClientUnitStats = ResourceManager.GetClientUnitStats(availableUpgradeChoices[i]);

            UpgradePageColumn column = UpgradePageColumn.Create(unit, targetClientUnitStats, columnWidth, upgradePage._uiAnchor.gameObject);

            // The column pitch is width plus spacing. With 2 desktop columns the pitch is 378, so
            // column 0 sits at (0.5-1)*378 = -189 and column 1 at +189.
            float xPosition = (i + 0.5f - count / 2.0f) * ( columnWidth + kColumnSpacing);
            column.transform.localPosition = new Vector3(xPosition, 0, 0);
        }

        return upgradePage;
    }
}
