/*
 * Declares a unit effect and its stats type, both with no members beyond their base classes.
 */
using TickShared;

namespace TickLogic
{
    public class IgnoreDefenseEffect :
        UnitEffect
    {
        public IgnoreDefenseEffect()
        { }
    }

    public class IgnoreDefenseEffectStats :
        EffectStats
    {
        public IgnoreDefenseEffectStats()
        { }
    }
}
