/*
 * Names of the tile effects DispelTileEffect removes. An empty array means remove all of them.
 */
using TickShared;

namespace TickLogic
{
    public class DispelTileEffectStats : TileEffectStats
    {
        public string[] DispelEffectNames;
    }
}
