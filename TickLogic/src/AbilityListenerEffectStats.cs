using System.Collections.Generic;

namespace TickLogic
{
	/// <summary>
	/// Used to define an AbilityListenerEffect.  This
	/// effect listens for a specific ability to have been use
	/// and when it has, it applies defined effects to the caster
	/// or target tile.  Additionally
	/// attributes can be modified with the properties inherited from
	/// AttributesModEffectStats.
	/// </summary>
	public class AbilityListenerEffectStats : AttributesModEffectStats
	{
		public int ChargeDelta = -1;
		public int[] TriggerAbilityIndices;
		public bool TriggeredOnDamageAbilitiesOnly;
		public int InitialCharge;
		public int MaxCharge;
		public string[] TriggeredEffectsOnSelf = new string[0];
		public string[] TriggeredEffectsOnTarget = new string[0];

		public override void EffectStatsToApply(List<Pair<Tile, EffectStats>> result, Map map, Unit sourceUnit, Tile sourceTile, Tile targetTile, bool recursive)
		{
			// Only recursive calls include the base attribute effects. The listener passes false,
			// so it gets only the named triggered effects.
			if (recursive)
			{
				base.EffectStatsToApply(result, map, sourceUnit, sourceTile, targetTile, recursive);
			}

			// Self effects are resolved on the source unit's current tile, which can differ from
			// sourceTile.
			EffectStats.EffectStatsToApplyFromNames(result, TriggeredEffectsOnSelf, map, sourceUnit, sourceTile, sourceUnit.Tile, recursive);
			EffectStats.EffectStatsToApplyFromNames(result, TriggeredEffectsOnTarget, map, sourceUnit, sourceTile, targetTile, recursive);
		}
	}
}
