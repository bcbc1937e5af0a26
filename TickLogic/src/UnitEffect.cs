/*
 * Base for effects placed on units. It routes the generic EffectReceiver activate, deactivate and
 * apply hooks to Unit-typed overloads, which do nothing by default. Receivers that are not units
 * are ignored.
 */
using TickShared;

namespace TickLogic
{
    public abstract class UnitEffect : Effect
    {
        protected virtual void PerformApplyEffect(Unit unit, int applyCount, float ticksElapsed, float deltaTick)
        {
        }

        protected virtual void Activate(Unit target)
        {

        }

        protected virtual void Deactivate(Unit target)
        {

        }

        /// <summary>
        /// Base activation runs before the unit-specific step, the same order as in Deactivate.
        /// </summary>
        protected override void Activate(EffectReceiver target)
        {
            base.Activate(target);

            Unit unit = target as Unit;
            if (unit != null)
            {
                Activate(unit);
            }
        }

        protected override void Deactivate(EffectReceiver target)
        {
            base.Deactivate(target);

            Unit unit = target as Unit;
            if (unit != null)
            {
                Deactivate(unit);
            }
        }

        protected override void PerformApplyEffect(EffectReceiver target, int applyCount, float ticksElapsed, float deltaTick)
        {
            Unit unit = target as Unit;
            if (unit != null)
            {
                PerformApplyEffect(unit, applyCount, ticksElapsed, deltaTick);
            }
        }
    }
}
