using UnityEngine;
using TickShared;

namespace TickLogic
{
    /// <summary>
    /// The <see cref="Effect"/> that actually controls the damage aspect of a 
    /// <see cref="Unit"/>. This <see cref="Effect"/> coupled with the 
    /// <see cref="DamageEffectStats"/> for it form the center of the damage
    /// calculations in our game.
    /// </summary>
	public class DamageEffect : UnitEffect
	{
        /// <summary>The Effect name of the effect that will be applied
        /// whenever this effect deals damage and has lifesteal assigned
        /// to it.</summary>
        const string kLifeStealHealEffect = "lifestealhealeffect";

        /// <summary>
        /// The stats that describe this <see cref="DamageEffect"/>
        /// </summary>
        private DamageEffectStats _stats;

        /// <summary>The attacking unit's damage stats.</summary>
        private AttackingUnitDamageStats unitDamageStats;

        /// <summary>
        /// Whether applying this <see cref="DamageEffect"/> 
        /// introduces Frost.
        /// </summary>
        /// <value><c>true</c> if applies frost; otherwise, <c>false</c>.</value>
        private bool AppliesFrost
        {
            // Frost also spreads from a source carrying FrostEnchantEffect, but only for damage
            // that is reflectable.
            get { return _stats.AppliesFrost || (_stats.Reflectable && Source != null && Source.HasEffect(typeof(FrostEnchantEffect))); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DamageEffect"/> class.
        /// </summary>
		public DamageEffect()
		{
		}

        /// <summary>
        /// Performs the apply effect by running all the calculations to
        /// determine whether this effect will actually apply its damage
        /// to its target.
        /// </summary>
        /// <param name="target">The target of this Effect</param>
        /// <param name="applyCount">The number of times this Effect has been applied.</param>
        /// <param name="ticksElasped">The ticks elapsed since this was first applied.</param>
        /// <param name="deltaTick">The change in time for this tick.</param>
        protected override void PerformApplyEffect(Unit target, int applyCount, float ticksElasped, float deltaTick)
        {
            // The attacker's stats are taken on the first application and reused for later ticks,
            // even if the source changes in between.
            if (unitDamageStats == null)
            {
                ApplyEffectsAbility applyEffectsAbility = this.SourceAbility as ApplyEffectsAbility;

                if (_stats.DamageFromSource)
                {
                    this.unitDamageStats = applyEffectsAbility != null && applyEffectsAbility.AttackingUnitStats != null ?
                                           applyEffectsAbility.AttackingUnitStats : new AttackingUnitDamageStats(this.Source);
                }
                else
                {
                    // With DamageFromSource off, the damage is worked out as if there were no
                    // attacker.
                    this.unitDamageStats = new AttackingUnitDamageStats(null);
                }
            }

            float damage = CalculateDamage(target, applyCount);

            // A hit that would kill leaves the target at 1 health, and the effect ends so that
            // later ticks do no further damage.
            if (!_stats.CanKill && damage >= target.Health)
            {
                damage = target.Health - 1;
                this.Clear();
            }

            this.ApplyEffectsOnAttacker(target);

            // Part of the damage may be redirected by marks before the target takes it.
            float splitDamage = MarkedEffect.ApplySplitDamageOrHealing(target, damage, false);

            target.ApplyDamage(splitDamage);
            // Life steal is based on the damage before splitting, not on what the target actually
            // took.
            ApplyLifeStealOnSource(damage);
        }

        /// <summary>
        /// Calculates the damage.
        /// </summary>
        /// <returns>The calculated damage.</returns>
        /// <param name="target">The Target unit.</param>
        /// <param name="applyCount">The number of times this Effect has been applied.</param>
        protected virtual float CalculateDamage(Unit target, int applyCount)
        {
            float damage = 0;

            // Invulnerable targets take 0 damage and also get no frost.
            if (!target.HasEffect(typeof(InvulnerableEffect)))
            {
                damage = Damage.Calculate(this.Source, this._stats, target, this.unitDamageStats, applyCount, true);
            }

            if (AppliesFrost && !target.HasEffect(typeof(InvulnerableEffect)))
            {
                string frostEffect;

                if (target.HasEffect(typeof(FrostEffect)))
                {
                    // Hitting an already frozen target multiplies the damage by 1.5 and rounds
                    // down (7 becomes 10), then swaps the frost for an immobilize effect.
                    damage = Mathf.Floor(damage * 1.5f);
                    frostEffect = "frostnovaimmobilizeeffect";
                    target.ClearEffectsOfType(typeof(FrostEffect));
                }
                else
                {
                    frostEffect = "frosteffect";
                }

                Effect frostEffectInstance = Effect.CreateInstance(Game, this.Source, this.SourceAbility, frostEffect);
                frostEffectInstance.Apply(target.Tile);
            }

            return damage;
        }

        /// <summary>
        /// Sets the serialized data and casts the <see cref="EffectStats"/>
        /// object to a <see cref="DamageEffectStats"/> object.
        /// </summary>
        /// <param name="serializedObject">Serialized object.</param>
		protected override void SetSerializedData (SerializedData serializedObject)
		{
			base.SetSerializedData (serializedObject);
			_stats = (DamageEffectStats)Stats;
		}

        /// <summary>
        /// Applies the life steal on source.
        /// </summary>
        /// <param name="calculatedDamage">Calculated damage.</param>
        private void ApplyLifeStealOnSource(float calculatedDamage)
        {
            // A dead or missing source, zero life steal, or zero damage skips the heal entirely.
            if (this.Source != null && !this.Source.IsDead && _stats.PercentLifeSteal != 0f && calculatedDamage != 0f)
            {
                // The result is used without a null check, so the named effect has to be a
                // HealEffect.
                HealEffect healEffect = Effect.CreateInstance(Game, this.Source, this.SourceAbility, kLifeStealHealEffect) as HealEffect;

                // always round lifesteal down
                healEffect.InitialCalculatedHeal = Mathf.Floor(calculatedDamage * _stats.PercentLifeSteal);

                healEffect.Apply(this.Source.Tile);
            }
        }

        /// <summary>
        /// Applies the effects on attacker.
        /// </summary>
        /// <param name="target">Target.</param>
        private void ApplyEffectsOnAttacker(Unit target)
        {
            // Shield reactions only fire for reflectable damage while both units are still alive.
            if (this._stats.Reflectable && this.Source != null && !this.Source.IsDead && target != null && !target.IsDead)
            {
                foreach (Effect effect in target.PersistentEffects)
                {
                    ShieldEffectStats shieldEffectStats = effect.Stats as ShieldEffectStats;
                    if (shieldEffectStats != null)
                    {
                        foreach (string effectName in shieldEffectStats.EffectsToApplyOnAttacker)
                        {
                            // Each reaction is created with the attacker as its source and is
                            // applied to the attacker's own tile.
                            Effect effectToApplyOnAttacker = Effect.CreateInstance(Game, this.Source, this.SourceAbility, effectName);
                            effectToApplyOnAttacker.Apply(this.Source.Tile);
                        }
                    }
                }
            }
        }
	}
}
