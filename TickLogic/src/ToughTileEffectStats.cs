/*
 * Data for tough tile effects: entry, occupy and alive effect names, starting toughness, visual id
 * and the per-source instance limit. It also expands and predicts the occupy and entry effects.
 */
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public class ToughTileEffectStats : TileEffectStats
    {
        public string[] EntryEffects;
        public string[] OccupyEffects;
        public string[] AliveEffects;
        public int Toughness;
        public string ToughTileEffectStaticObjectId;
        /// <summary>
        /// Passed to Source.AddLimitedCastEffect on activation.
        /// </summary>
        public int MaxToughTileInstances = -1;

        /// <summary>
        /// Expands occupy effects, then entry effects; alive effects are not included.
        /// </summary>
        public override List<EffectStats> ListOfEffectStatsWithChildren()
        {
            List<EffectStats> result = new List<EffectStats>();
            result.Add(this);
            foreach (string effectName in OccupyEffects)
            {
                EffectStats stats =
                    GameDatabase.Instance.SerializedDataWithName<EffectStats>(effectName);
                result.AddRange(stats.ListOfEffectStatsWithChildren());
            }
            foreach (string effectName in EntryEffects)
            {
                EffectStats stats =
                    GameDatabase.Instance.SerializedDataWithName<EffectStats>(effectName);
                result.AddRange(stats.ListOfEffectStatsWithChildren());
            }
            return result;
        }

        /// <summary>
        /// Occupy effects are added before entry effects, both with the same tiles and the same
        /// recursion flag.
        /// </summary>
        public override void EffectStatsToApply(List<Pair<Tile, EffectStats>> result, Map map, Unit sourceUnit, Tile sourceTile, Tile targetTile, bool recursive = false)
        {
            EffectStatsToApplyFromNames(result, OccupyEffects, map, sourceUnit, sourceTile, targetTile, recursive);
            EffectStatsToApplyFromNames(result, EntryEffects, map, sourceUnit, sourceTile, targetTile, recursive);
        }
    }
}
