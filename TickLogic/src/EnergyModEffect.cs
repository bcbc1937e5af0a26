/*
 * Each time the effect is applied, it adds its stats' EnergyMod to the target's energy. Apply
 * count and tick timing do not change the amount.
 */
namespace TickLogic
{
	public class EnergyModEffect : UnitEffect
	{
		EnergyModEffectStats _stats;

		protected override void PerformApplyEffect(Unit target, int applyCount, float ticksElasped, float deltaTick)
		{
			target.ApplyEnergyDelta(_stats.EnergyMod);
		}

		protected override void SetSerializedData(SerializedData serializedObject)
		{
			base.SetSerializedData(serializedObject);
			// The base call runs first, so the typed stats reference is set from the assigned
			// Stats.
			_stats = (EnergyModEffectStats)Stats;
		}
	}
}
