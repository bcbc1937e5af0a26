/*
 * Stats for ConduitEffect. It adds nothing to ToughTileEffectStats.
 */
using TickShared;

namespace TickLogic
{
    public class ConduitEffectStats : ToughTileEffectStats
    {
    }
}
