/*
 * A unit effect type with no members beyond UnitEffect.
 */
using TickShared;

namespace TickLogic
{
    public class FrostEnchantEffect :
        UnitEffect
    {
        public FrostEnchantEffect()
        { }
    }
}
