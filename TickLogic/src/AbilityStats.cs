using UnityEngine;
using System.Collections.Generic;

using TickShared;

namespace TickLogic
{
    /// <summary>
    /// Configuration data used for use by the game engine.
    /// Abilities use AbilityStats, which is configured via
    /// inheritance of ability stat configurations.
    /// </summary>
    public class AbilityStats : SerializedData
    {
	    private const string kDamageToken = "[DAMAGE]";
	    private const string kTimeToken = "[TIME]";
		private const string kCustomDamageStartToken = "[DAMAGE(";
        private const string kCustomDamageEndToken = ")]";

        /// <summary>
        /// The name of the ability.  Should be unique per Ability configuration.
        /// </summary>
	    public string AbilityName;
	    
        /// <summary>
        /// The name to display in the tooltip of a unit.
        /// </summary>
        public string AbilityTooltip;
        
        /// <summary>
        /// The description displayed by a unit's ability in the tutorial
        /// </summary>
        public string AbilityTutorialDescription;
	    
        /// <summary>
        /// The name of the icon resource displayed by a unit's ability
        /// </summary>
        public string IconName;
	    
        /// <summary>
        /// Determines if the damage from this ability should also include the 
        /// </summary>
	    public bool IsPhysical;
	    
        /// <summary>
        /// The energy consumed when the ability is used.
        /// </summary>
        public int EnergyCost;
	    
        /// <summary>
        /// The delay before the ability starts after it has been used.
        /// </summary>
	    public float StartDelay;

        public float MainDuration
        {
            get
            {
                List<EffectStats> effectStats = new List<EffectStats>();
                AssociatedEffectStats(effectStats);
                
                float result = 0.0f;
                foreach(EffectStats stats in effectStats)
                {
                    // This is the longest duration of any associated effect, or 0 when there are
                    // none.
                    if(stats.Duration > result)
                        result = stats.Duration;
                }
                
                return result;
            }
        }

        /// <summary>
        /// Defines the targetability of the ability.  Prefer Targetability to C style
        /// target flags since it's extendable.
        /// </summary>
        public Targetability Targetability = new Targetability();
        
        /// <summary>
        /// Defines if this attack is dodgeable
        /// </summary>
        public bool Dodgeable = true;

        /// <summary>
        /// Gets all of the effect stats associated with this ability and its 
        /// children.
        /// </summary>
        /// <param name="result">List of effect stats to return</param>
        /// <typeparam name="T">Effect types to get, T can be EffectStats to get all effect types</typeparam>
        public virtual void AssociatedEffectStats<T>(List<T> result)
            where T : EffectStats
        {
        }

        public Vector3 MainDamageVector()
        {
            List<DamageEffectStats> damageEffectStats = new List< DamageEffectStats>();
            AssociatedEffectStats(damageEffectStats);
            
            Vector3 result = Vector3.zero;
            foreach(DamageEffectStats stats in damageEffectStats)
            {
                Vector3 damageVector = Damage.ApplyDamageFormula(stats.DamageTuple, Vector3.zero);
                // For example, a base vector of (10,0,0) with a DamageModPerRange of 0.5 gives
                // (15,0,0).
                damageVector *= 1.0f + stats.DamageModPerRange;
                
                // The vector with the largest sum of its three components wins.
                if(damageVector[0] + damageVector[1] + damageVector[2] > result[0] + result[1] + result[2])
                    result = damageVector;
            }
            
            return result;
        }

        public int HealingAmount()
        {
            List<HealEffectStats> healEffectStats = new List<HealEffectStats>();
            AssociatedEffectStats(healEffectStats);
            
            int healAmount = 0;
            foreach(var healEffect in healEffectStats)
            {
                healAmount += healEffect.CalculateHealAmount(0);
            }
            return healAmount;
        }
        
        public int DirectDamageAmount()
        {
            List<DirectDamageEffectStats> healEffectStats = new List<DirectDamageEffectStats>();
            AssociatedEffectStats(healEffectStats);
            
            float directDamage = 0;
            foreach(DirectDamageEffectStats healEffect in healEffectStats)
            {
                directDamage += healEffect.DirectDamage;
            }
            // The float sum is cut toward zero when cast, so 7.9 becomes 7.
            return (int)directDamage;
        }
        
        /// <summary>
        /// Could be used in AbilityRangeUI, but those effects can deal damage in multiple ways,
        /// which would make the damage number and damage type in the UI confusing.
        /// Though it could still be used in UpgradeAbilityUI to show how much a new ability is 
        /// dealing now in the basic target range (which can be easier to evaluate than elemental or true damage).
        /// </summary>
        /// <returns>The damage amount.</returns>
        public int LargestAbilityDamage(out ClientAbilityStats.DamageType damageType)
        {
            int result = 0;
            damageType = ClientAbilityStats.DamageType.None;
            
            // Healing, then direct damage, then vector damage are compared, and the later one wins
            // only when it is strictly larger.
            int healing = HealingAmount();
            if(healing > result)
            {
                damageType = ClientAbilityStats.DamageType.Healing;
                result = healing;
            }
            
            int rawDamage = DirectDamageAmount();
            if(rawDamage > result)
            {
                damageType = ClientAbilityStats.DamageType.None;
                result = rawDamage;
            }
            
            Vector3 damageVector = MainDamageVector();
            float total = damageVector.x + damageVector.y + damageVector.z;
            if(total > result)
            {
                int hasDamageCount = 0;
                if(damageVector.x > 0.0f)
                {
                    damageType = ClientAbilityStats.DamageType.Lightning;
                    hasDamageCount++;
                }
                if(damageVector.y > 0.0f)
                {
                    damageType = ClientAbilityStats.DamageType.Fire;
                    hasDamageCount++;
                }
                if(damageVector.z > 0.0f)
                {
                    damageType = ClientAbilityStats.DamageType.Toxic;
                    hasDamageCount++;
                }

                // More than one element with damage is shown as None rather than one element.
                if(hasDamageCount > 1)
                    damageType = ClientAbilityStats.DamageType.None;
                result = (int)total;
            }
            
            return result;
        }
    }
}
