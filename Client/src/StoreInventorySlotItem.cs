/*
 * Shows a slot count as a large number with a caption. A count of 1 gives "SLOT"; any other value,
 * including 0, gives "SLOTS".
 */
using UnityEngine;

public class StoreInventorySlotItem : MonoBehaviour
{
    #region Variables

    [SerializeField] private UILabel _largeNumberLabel;
    [SerializeField] private UILabel _slotsLabel;

    #endregion // Variables

    #region Public Methods

    public void SetSlots(int slots)
    {
        _largeNumberLabel.text = slots.ToString();
        _slotsLabel.text = (slots == 1) ? "SLOT" : "SLOTS";
    }

    #endregion // Public Methods
}
