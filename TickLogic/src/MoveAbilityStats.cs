using System.Collections.Generic;

using TickShared;

namespace TickLogic
{
	/// <summary>
	/// MoveAbilityStats configures a move ability.  The most interesting part is the 
	/// movement effect name, since that's the only thing the ability really configures
	/// beyond targeting and call back overrides.
	/// </summary>
    public class MoveAbilityStats : AbilityStats
    {
        public string MovementEffectName = "walk";

		public override void AssociatedEffectStats<T>(List<T> result)
		{
			// Unknown movement effect names give no associated stats.
			EffectStats effectStats = GameDatabase.Instance.SerializedDataWithName<EffectStats>(MovementEffectName);
			if (effectStats != null)
			{
				var effectStatsList = effectStats.ListOfEffectStatsWithChildren();
				foreach (var stats in effectStatsList)
				{
					if (stats is T)
					{
						result.Add(stats as T);
					}
				}
			}
		}
    }
}
