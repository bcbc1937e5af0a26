using UnityEngine;
using System.Collections.Generic;

using TickShared;

namespace TickLogic
{
    /// <summary>
    /// The base class for all <see cref="Effect"/>s which modify a <see cref="Unit"/>'s attributes.
    /// </summary>
	public class AttributesModEffect : UnitEffect
	{
        /// <summary>
        /// The effect stats.
        /// </summary>
        public AttributesModEffectStats ModStats;

        /// <summary>Gets the ActualDefenseModRelative modifier. Will be overridden in subclasses.</summary>
        /// <value>The ActualDefenseModRelative modifier.</value>
        public virtual Vector3 ActualDefenseModRelative
        {
            // Subclasses such as ChargeEffect override these getters, so anything reading the
            // modifiers must go through the Actual properties rather than ModStats.
            get { return ModStats.DefenseModRelative; }
        }

        /// <summary>Gets the ActualDefenseModMin modifier. Will be overridden in subclasses.</summary>
        /// <value>The ActualDefenseModMin modifier.</value>
        public virtual Vector3 ActualDefenseModMin
        {
            get { return ModStats.DefenseModMin; }
        }

        /// <summary>Gets the ActualDefenseModMax modifier. Will be overridden in subclasses.</summary>
        /// <value>The ActualDefenseModMax modifier.</value>
        public virtual Vector3 ActualDefenseModMax
        {
            get { return ModStats.DefenseModMax; }
        }

        /// <summary>Gets the ActualSpiritModRelative modifier. Will be overridden in subclasses.</summary>
        /// <value>The ActualSpiritModRelative modifier.</value>
        public virtual float ActualSpiritModRelative
        {
            get { return ModStats.SpiritModRelative; }
        }

        /// <summary>Gets the ActualBaseSpiritModRelative modifier. Will be overridden in subclasses.</summary>
        /// <value>The ActualBaseSpiritModRelative modifier.</value>
        public virtual float ActualBaseSpiritModRelative
        {
            get { return ModStats.BaseSpiritModRelative; }
        }

        /// <summary>Gets the ActualBasicAttackAccuracyModRelative modifier. Will be overridden in subclasses.</summary>
        /// <value>The ActualBasicAttackAccuracyModRelative modifier.</value>
        public virtual float ActualBasicAttackAccuracyModRelative
        {
            get { return ModStats.BasicAttackAccuracyModRelative; }
        }

        /// <summary>Gets the ActualOverallAttackModRelative modifier. Will be overridden in subclasses.</summary>
        /// <value>The ActualOverallAttackModRelative modifier.</value>
        public virtual float ActualOverallAttackModRelative
        {
            get { return ModStats.OverallAttackModRelative; }
        }

        /// <summary>Gets the ActualDefenderDamageModRelative modifier. Will be overridden in subclasses.</summary>
        /// <value>The ActualDefenderDamageModRelative modifier.</value>
        public virtual float ActualDefenderDamageModRelative
        {
            get { return ModStats.DefenderDamageModRelative; }
        }

        /// <summary>Gets the ActualDamageTupleModAbsolute modifier. Will be overridden in subclasses.</summary>
        /// <value>The ActualDamageTupleModAbsolute modifier.</value>
        public virtual Vector3 ActualDamageTupleModAbsolute
        {
            get { return ModStats.DamageTupleModAbsolute; }
        }

        /// <summary>Gets the ActualDamageTupleModNumeric modifier. Will be overridden in subclasses.</summary>
        /// <value>The ActualDamageTupleModNumeric modifier.</value>
        public virtual Vector3 ActualDamageTupleModNumeric
        {
            get { return ModStats.DamageTupleModNumeric; }
        }

        /// <summary>Gets the ActualMaxHealthModRelative modifier. Will be overridden in subclasses.</summary>
        /// <value>The ActualMaxHealthModRelative modifier.</value>
        public virtual float ActualMaxHealthModRelative
        {
            get { return ModStats.MaxHealthModRelative; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributesModEffect"/> class.
        /// </summary>
		public AttributesModEffect()
		{
		}

		protected override void SetSerializedData (SerializedData serializedObject)
		{
			base.SetSerializedData (serializedObject);
			// Stats is cast once here; a stats object of the wrong type throws when the data is
			// loaded, not later when it is used.
			ModStats = (AttributesModEffectStats)Stats;
		}
	}

    /// <summary>
    /// Holds the stat modifiers for the <see cref="AttributesModEffect"/>.
    /// </summary>
    public class AttributesModEffectStats : EffectStats
    {
        /// <summary>The defense modifier relative.</summary>
        public Vector3 DefenseModRelative = Vector3.zero;

        /// <summary>The defense modifier minimum.</summary>
        public Vector3 DefenseModMin = new Vector3(-1f, -1f, -1f);

        /// <summary>The defense modifier maximum.</summary>
        public Vector3 DefenseModMax = new Vector3(-1f, -1f, -1f);

        /// <summary>The spirit modifier relative.</summary>
        public float SpiritModRelative = 0f;

        /// <summary>The base spirit modifier relative.</summary>
        public float BaseSpiritModRelative = 0f;

        /// <summary>The basic attack accuracy modifier relative.</summary>
        public float BasicAttackAccuracyModRelative = 0f;

        /// <summary>The overall attack modifier relative.</summary>
        public float OverallAttackModRelative = 0f;

        /// <summary>The defender damage modifier relative.</summary>
        public float DefenderDamageModRelative = 0f;

        /// <summary>The damage tuple modifier absolute.</summary>
        public Vector3 DamageTupleModAbsolute = new Vector3(0f, 0f, 0f);

        /// <summary>The damage tuple modifier numeric.</summary>
        public Vector3 DamageTupleModNumeric = Vector3.zero;

        /// <summary>The max health modifier relative.</summary>
        public float MaxHealthModRelative = 0f;

        /// <summary>
        /// Initializes a new instance of the <see cref="AttributesModEffectStats"/> class.
        /// </summary>
        public AttributesModEffectStats()
        {
        }

        /// <summary>
        /// Uses the given unit attributes to create an 
        /// <see cref="AttributesModEffectStats"/> object.
        /// </summary>
        /// <returns>The stats for the starting unit attributes.</returns>
        public static AttributesModEffectStats StartingUnitAttributeModEffect(List<UnitAttribute> attributes)
        {
            // Builds one permanent, non-dispellable effect that carries all of a unit's starting
            // attributes.
            AttributesModEffectStats stats = new AttributesModEffectStats();
            stats.TickObjectName = "startingunitattributeseffect";
            stats.TickObjectType = "TickLogic.AttributesModEffect";
            // MaxInstances 1 makes a second copy on the same unit remove the first when it
            // activates.
            stats.MaxInstances = 1;
            stats.MaxApplyCount = 0;
            // A negative duration makes RemainingDuration report -1; with Duration nonzero the
            // effect counts as persistent and is never expired by time.
            stats.Duration = -1.0f;

            stats.Dispellable = false;

			// Repeated attributes of the same type add up, so two FireDamage entries of 2 and 3
			// give x = 5.
			foreach (var attribute in attributes) {
				switch (attribute.Id) {
					case UnitAttribute.UnitAttributeType.FireDamage:
						stats.DamageTupleModNumeric.x += attribute.Modifier;
						break;
					case UnitAttribute.UnitAttributeType.AirDamage:
						stats.DamageTupleModNumeric.y += attribute.Modifier;
						break;
					case UnitAttribute.UnitAttributeType.WaterDamage:
						stats.DamageTupleModNumeric.z += attribute.Modifier;
						break;
					// AllDamage adds to every channel on top of any single-element entries, so
					// FireDamage 2 plus AllDamage 1 gives (3, 1, 1).
					case UnitAttribute.UnitAttributeType.AllDamage:
						for (int i = 0; i < 3; ++i) {
							stats.DamageTupleModNumeric[i] += attribute.Modifier;
						}
						break;
					case UnitAttribute.UnitAttributeType.FireDefense:
						stats.ModifyDefense(0, attribute.Modifier);
						break;
					case UnitAttribute.UnitAttributeType.AirDefense:
						stats.ModifyDefense(1, attribute.Modifier);
						break;
					case UnitAttribute.UnitAttributeType.WaterDefense:
						stats.ModifyDefense(2, attribute.Modifier);
						break;
					// AllDefense goes through ModifyDefense for each channel so that the unset
					// marker is cleared on every one of them.
					case UnitAttribute.UnitAttributeType.AllDefense:
						for (int i = 0; i < 3; ++i) {
							stats.ModifyDefense(i, attribute.Modifier);
						}
						break;
					case UnitAttribute.UnitAttributeType.Health:
						stats.MaxHealthModRelative += attribute.Modifier;
						break;
                    case UnitAttribute.UnitAttributeType.Spirit:
                        stats.SpiritModRelative += attribute.Modifier;
                        break;
                    default:
                        // Unknown attribute types are logged and skipped, and building continues
                        // with the remaining attributes.
                        Logging.LogError(Logging.Category.Game, "Unhandled attribute type: " + attribute.Id);
                        break;
                }
			}

            return stats;
        }

        private void ModifyDefense(int defenseIndex, float modifier)
        {
            // The first change to a channel replaces the -1 unset marker with 0, so a modifier of
            // 5 gives min = max = 5 rather than 4.
            if (DefenseModMin[defenseIndex] == -1.0f && DefenseModMax[defenseIndex] == -1.0f)
            {
                DefenseModMin[defenseIndex] = DefenseModMax[defenseIndex] = 0.0f;
            }

            // The minimum and maximum always move together, so they stay equal as long as only
            // this method changes them.
            DefenseModMin[defenseIndex] += modifier;
            DefenseModMax[defenseIndex] += modifier;
        }
    }
}
