/*
 * Declares an invulnerability unit effect and its stats type, neither adding members to its base.
 */
using TickShared;

namespace TickLogic
{
    public class InvulnerableEffect : UnitEffect
    {
        public InvulnerableEffect()
        {
        }
    }

    public class InvulnerableEffectStats : EffectStats
    {
        public InvulnerableEffectStats()
        {
        }
    }
}
