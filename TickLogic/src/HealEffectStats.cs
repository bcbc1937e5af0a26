/*
 * Describes a heal as a damage-style tuple and gets its amount from the damage formula, using a
 * temporary DamageEffectStats.
 */
using Vector3 = UnityEngine.Vector3;
using Damage = TickLogic.Damage;
namespace TickLogic
{
	public class HealEffectStats : EffectStats
	{
		public Vector3 Tuple;
		public Damage.DamageType Type = Damage.DamageType.Magical;
		/// <summary>
		/// Only Tuple and MaxApplyCount are copied into the temporary stats, so Type is not used in
		/// this calculation.
		/// </summary>
		public int CalculateHealAmount(int applyCount)
		{
			var tempStats = new DamageEffectStats();
			tempStats.DamageTuple = Tuple;
			tempStats.MaxApplyCount = MaxApplyCount;
			return Damage.Calculate(null, tempStats, null, null, applyCount, true);
		}
	}
}
