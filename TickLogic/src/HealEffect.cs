/*
 * Heals a target unit. The heal amount is fixed on the first application, then each application
 * passes it through MarkedEffect's split before applying the health delta.
 */
namespace TickLogic
{
	public class HealEffect : UnitEffect
	{
		/// <summary>
		/// A value of -1 means the heal has not been computed yet. Later applications reuse the
		/// first result, whatever their applyCount.
		/// </summary>
		public float InitialCalculatedHeal = -1;

		HealEffectStats _stats;

		protected override void PerformApplyEffect(Unit target, int applyCount, float ticksElasped, float deltaTick)
		{
			// Only get the bonus heal, once.
			if (InitialCalculatedHeal == -1)
				InitialCalculatedHeal = _stats.CalculateHealAmount(applyCount);
			float newHealthDelta = MarkedEffect.ApplySplitDamageOrHealing(target, InitialCalculatedHeal, true);
			target.ApplyHealthDelta(newHealthDelta);
		}

		protected override void SetSerializedData(SerializedData serializedObject)
		{
			base.SetSerializedData(serializedObject);
			_stats = (HealEffectStats)Stats;
		}
	}
}
