/*
 * Settings for NullifyEffect, read through its NullifyCount and NullifyReduction properties.
 */
using TickShared;

namespace TickLogic
{
    public class NullifyEffectStats : EffectStats
    {
        public int InitialNullifyCounter;
        public float NullifyReduction = .5f;
    }
}
