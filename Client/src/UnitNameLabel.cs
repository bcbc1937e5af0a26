/*
 * Sets the sibling UILabel to the selected unit's display name in white, or to a placeholder
 * format key in a fixed custom color when no unit is selected.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UnitNameLabel : MonoBehaviour
{
    public void ChangeToUnit(Unit unit)
    {
        UILabel label = this.GetComponent<UILabel>();
        if (unit == null)
        {
            label.SetFormat("army_page_no_champ_selected");
            label.color = new Color(0.3529412f, 0.34901962f, 0.30588236f, 1f);
        }
        else
        {
            label.SetFormat(Unit.GetDisplayName(unit.ClientStats));
            label.color = Color.white;
        }
    }
}
