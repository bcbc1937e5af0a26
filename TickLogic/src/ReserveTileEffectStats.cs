/*
 * Stats for ReserveTileEffect. It adds nothing to PersistentTileEffectStats.
 */
namespace TickLogic
{
    public class ReserveTileEffectStats : PersistentTileEffectStats
    {
    }
}
