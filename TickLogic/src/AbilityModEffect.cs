/*
 * Re-runs UpdateAbilities on the unit after the base unit-effect activation and deactivation, so
 * the unit recomputes its abilities whenever this effect turns on or off.
 */
using TickShared;

namespace TickLogic
{
    /// <summary>
    /// Modifies a unit's abilities.
    /// </summary>
    public class AbilityModEffect : UnitEffect
    {
        protected override void Activate(Unit target)
        {
            base.Activate(target);
            
            target.UpdateAbilities();
        }
        
        protected override void Deactivate(Unit target)
        {
            base.Deactivate(target);
            
            target.UpdateAbilities();
        }
    }
}
