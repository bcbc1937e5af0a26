/*
 * Removes effects from the tile it is applied to, either the listed ones by id or all of them.
 */
using TickShared;

namespace TickLogic
{
    public class DispelTileEffect : TileEffect
    {
        private DispelTileEffectStats _stats;

        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);
            _stats = (DispelTileEffectStats) Stats;
        }

        protected override void PerformApplyEffect(Tile tile, int applyCount, float ticksElapsed, float deltaTick)
        {
            // An empty list means dispel every effect on the tile, not none. Each listed name is
            // dispelled separately by id.
            if (_stats.DispelEffectNames.Length == 0)
            {
                tile.DispelAllEffects();
            }
            else
            {
                foreach (string effectName in _stats.DispelEffectNames)
                {
                    tile.DispelEffectWithId(effectName);
                }
            }
        }
    }
}
