/*
 * Overview tab of the unit overview: sets the summary label and scales three defense bars by the
 * unit's base defense values.
 */
using UnityEngine;
using TickShared;

public class UnitOverviewPageOverviewWidgets : UnitOverviewPageTabWidgets
{
    // Constants
    private const float kAttributeBarWidth = 78f;
    private const float kAttributeMax = 50f;

    [SerializeField] private UISlicedSprite[] _defenseBars;
    [SerializeField] private UISlicedSprite[] _offenseBars;
    [SerializeField] private UILabel _summaryLabel;

    // Lifecycle
    public override void InitializeForUnit(ClientUnitStats unitStats)
    {
        _summaryLabel.text = "TODO: Insert summary into ClientUnitStats";
        // Bar width is 78 × value / 50. A BaseDefense.X of 25 gives 39, 50 fills the bar to 78,
        // and values above 50 draw past it.
        _defenseBars[0].transform.localScale = _defenseBars[0].transform.localScale.ModifyX(kAttributeBarWidth * unitStats.BaseDefense.X / kAttributeMax);
        _defenseBars[1].transform.localScale = _defenseBars[1].transform.localScale.ModifyX(kAttributeBarWidth * unitStats.BaseDefense.Y / kAttributeMax);
        _defenseBars[2].transform.localScale = _defenseBars[2].transform.localScale.ModifyX(kAttributeBarWidth * unitStats.BaseDefense.Z / kAttributeMax);
    }
}
