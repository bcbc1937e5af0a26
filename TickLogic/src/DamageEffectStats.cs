using UnityEngine;
namespace TickLogic
{
    public class DamageEffectStats : EffectStats
    {

        /// <summary>
        /// A flat value for the damage this effect will do. Should be
        /// in the form: <code>[fire damage, air damage, water damage]</code>
        /// </summary>
        public Vector3 DamageTuple;

        /// <summary>
        /// Modifies the damage based on the difference in the level
        /// of the <see cref="Unit"/> doing the damage and the <see cref="Unit"/>
        /// the damage is applied to.
        /// </summary>
        public float DamageModRelative;

        /// <summary>
        /// Percent of the damage caused that will be healed and given
        /// to the <see cref="Unit"/> that caused it.
        /// </summary>
        public float PercentLifeSteal;

        /// <summary>
        /// Modifies the damage by the value of the target's energy
        /// multipled by this value.
        /// </summary>
        public float DamageModPerTargetEnergy;

        /// <summary>
        /// Modifies the damage by the distance from the target multipled
        /// by this value.
        /// </summary>
        public float DamageModPerRange;

        /// <summary>
        /// Modifies the damage by the number of <see cref="Unit"/> between
        /// the caster and the target multiplied by this value.
        /// </summary>
        public float DamageModPerUnitBetween;

        /// <summary>
        /// Modifies the damage by a flat value equal to the target's
        /// max health multiplied by a percent determined by this value.
        /// </summary>
        public Vector3 DamageRelativeToTargetHealth = Vector3.zero;

        /// <summary>
        /// Modifies the damage by the target's max health multiplied by
        /// this value for each element.
        /// </summary>
        public Vector3 DamageRelativeToTargetMaxHealth = Vector3.zero;

        /// <summary>
        /// Modifies the damage based on the <see cref="Unit"/> damaged's
        /// current remaining health.
        /// </summary>
        public Vector3 DamageBonusFromCurrentHealth = Vector3.zero;

        /// <summary>
        /// When false, the damage ignores the attacker's stats and the ability's attacking stats.
        /// </summary>
        public bool DamageFromSource = true;

        /// <summary>
        /// Used to determine if this effect can damage
        /// <see cref="ToughTileEffect"/>s.
        /// </summary>
        public bool CanDamageToughTileEffects = true;

        /// <summary>
        /// Determines whether <see cref="Unit"/>s hit by this effect
        /// can die from the damage.
        /// </summary>
        public bool CanKill = true;

        /// <summary>
        /// Determines whether this effect ignores the target's defense when
        /// calculating its damage.
        /// </summary>
        public bool IgnoreDefense;

        /// <summary>
        /// Determines whether applying the <see cref="DamageEffect"/> Associated with
        /// these <see cref="DamageEffectStats"/> should add a <see cref="FrostEffect"/>
        /// to the target of the <see cref="Effect"/> and possibly an
        /// <see cref="FrostNovaImmobilizeEffect"/>.
        /// </summary>
        public bool AppliesFrost;

        /// <summary>
        /// Initializes a new instance of the <see cref="DamageEffectStats"/> class.
        /// </summary>
        public DamageEffectStats()
        {
        }
    }
}
