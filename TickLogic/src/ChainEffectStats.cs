/*
 * Holds the per-hop effect rows, the delay between hops and the targeting rules for ChainEffect.
 * It also expands the rows into the full tree of effect stats.
 */
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public class ChainEffectStats : TileEffectStats
    {
        // Each row[i] is the effects that are applied on the ith bounce.
        public string[][] ChainEffects;
        public float BounceDelay;
        public Targetability Targetability;

        /// <summary>
        /// Returns this object followed by the recursive expansion of every named effect in every
        /// row, looked up in GameDatabase. Repeated names are expanded again each time.
        /// </summary>
        public override List<EffectStats> ListOfEffectStatsWithChildren()
        {
            List<EffectStats> result = new List<EffectStats>();
            result.Add(this);
            foreach (var row in ChainEffects)
            {
                foreach (var effect in row)
                {
                    EffectStats stats = GameDatabase.Instance.SerializedDataWithName<EffectStats>(effect);
                    result.AddRange(stats.ListOfEffectStatsWithChildren());
                }
            }
            return result;
        }
    }
}
