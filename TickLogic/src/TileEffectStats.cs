/*
 * Stats shared by tile effects; Impassable is exposed through TileEffect.Impassable.
 */
namespace TickLogic
{
    public class TileEffectStats : EffectStats
    {
        public bool Impassable;
    }
}
