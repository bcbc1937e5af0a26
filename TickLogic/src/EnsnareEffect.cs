/*
 * Tile effect that, when activated, interrupts the movement in progress of the unit on its target
 * tile with the Ensnare interrupt type. An empty tile or a unit that is not moving is left alone.
 */
using TickShared;
using UnityEngine;

namespace TickLogic
{
    public class EnsnareEffect : TileEffect
    {
        #region Methods

        protected override void Activate(Tile target)
        {
            if(target != null && target.OccupyingUnit != null) {
                // may just be taking a turn
                MovementEffect currentMove = target.OccupyingUnit.CurrentMovementEffect;
                if(currentMove != null) {
                    currentMove.InterruptMovement(MovementEffect.InterruptType.Ensnare);
                }
            }
        }

        #endregion Methods
    }
}
