/*
 * A persistent tile effect that activates only on a tile that does not already carry a
 * ReserveTileEffect. Otherwise base activation is skipped entirely.
 */
namespace TickLogic
{
    public class ReserveTileEffect : PersistentTileEffect
    {
        protected override void Activate(EffectReceiver target)
        {
            Tile tile = target as Tile;
            if (tile != null && !tile.HasEffectOfType(typeof(ReserveTileEffect)))
            {
                base.Activate(target);
            }
        }
    }
}
