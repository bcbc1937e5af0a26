/*
 * A tough tile effect whose occupation hooks do nothing. It keeps the base toughness, alive
 * effects and visuals, but does not react to units entering or leaving.
 */
using TickShared;

namespace TickLogic
{
    public class ConduitEffect : ToughTileEffect
    {
        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);
        }

        protected override void HandleOccupation(Tile target)
        {
        }

        protected override void ClearOccupyEffects()
        {
        }
    }
}
