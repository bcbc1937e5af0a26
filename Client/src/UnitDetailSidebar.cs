using UnityEngine;

/// <summary>
/// The Unit sidebar to select the unit to view details for.
/// </summary>
public class UnitDetailSidebar : MonoBehaviour
{
    public enum TabIndex
    {
        Overview,
        Relics,
        Abilities,
        Tips
    }
    
    [SerializeField]
    UnitImage _unitImage;
    [SerializeField]
    UILabel _unitNameLabel;
    [SerializeField]
    UILabel _unitLevelLabel;

    public void UpdateUnit(TickShared.ClientUnitStats unitStats)
    {
        if(_unitImage != null)
        {
            _unitImage.ChangeToUnit(unitStats, UnitImage.Size.C116x116);
        }

        // Only the name is updated; the level label is not set here.
        _unitNameLabel.SetFormat(Unit.GetDisplayName(unitStats));
    }
}
