using TickShared;
using UnityEngine;

/// <summary>
/// Instantiates and manages gems over the yellow background in champion icons.
/// </summary>
public abstract class GemDisplay : MonoBehaviour
{
    #region Public methods
    public abstract void ShowForUnit(Unit unit);

    public abstract void ShowForUnit(StartingUnit startingUnit);
    #endregion
}
