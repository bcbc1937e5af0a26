using System.Collections.Generic;

namespace TickLogic
{
	/// <summary>
	/// ApplyEffectsAbilityStats is the configuration for effects to be applied when the ability
	/// is targeted and the ability executes.
	/// </summary>
    public class ApplyEffectsAbilityStats : AbilityStats
    {
        public string[] TargetEffects = new string[0];
        public float HitPercentage = 1.0f;
        public float ApplyEffectDelaySeconds;

        public override void AssociatedEffectStats<T>(List<T> result)
        {
	        foreach (var effectName in TargetEffects)
	        {
		        // Names not found in the database are skipped, and child effects are included and
		        // filtered by type.
		        EffectStats effectStats = GameDatabase.Instance.SerializedDataWithName<EffectStats>(effectName);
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
}
