/*
 * Stats for the adjacent-ability listener; EffectsOnTrigger defaults to empty, so nothing applies.
 */
using System;
using TickShared;

namespace TickLogic
{
    public class AdjacentUnitAbilityListenerEffectStats : EffectStats
    {
        public String[] EffectsOnTrigger = new String[0];

        public AdjacentUnitAbilityListenerEffectStats() { }
    }
}
