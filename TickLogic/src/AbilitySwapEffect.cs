/*
 * Swaps a target unit's abilities for other named ones. On activation it builds a replacement
 * ability array from the configured index and name pairs, then runs the base activation.
 * SetSerializedData must run first so that AbilitySwapStats is set.
 */
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public class AbilitySwapEffect : AbilityModEffect
	{
        public AbilitySwapEffectStats AbilitySwapStats;
        public Ability[] Abilities;

        public AbilitySwapEffect()
        {
        }

        protected override void Activate(Unit target)
        {
            // The array is sized to the target's current ability count. Slots with no swap entry
            // stay null.
            Abilities = new Ability[target.Stats.Abilities.Length];

            foreach (AbilitySwapStats swapStats in AbilitySwapStats.AbilitiesToSwapTo)
            {
                Ability ability = Instantiate<Ability>(swapStats.AbilityName);
                int index = swapStats.AbilityIndex;
                // Entries are skipped when the name gives no ability or the index lies outside 0
                // to Length-1. For example, index 4 on a three-ability unit is skipped. A later
                // entry with the same index overwrites an earlier one.
                if (ability != null && index >= 0 && index < Abilities.Length)
                {
                    Abilities[index] = ability;
                    ability.Initialize(swapStats.AbilityIndex, target);
                }
            }
            
            base.Activate(target);
        }

		protected override void SetSerializedData (SerializedData serializedObject)
		{
			base.SetSerializedData (serializedObject);
            AbilitySwapStats = (AbilitySwapEffectStats)Stats;
		}
	}

    public class AbilitySwapEffectStats : EffectStats
    {
        public List<AbilitySwapStats> AbilitiesToSwapTo;

        public AbilitySwapEffectStats()
        {
        }
    }

    public class AbilitySwapStats
    {
        public int AbilityIndex;
        public string AbilityName;

        public AbilitySwapStats()
        {
        }
    }
}
