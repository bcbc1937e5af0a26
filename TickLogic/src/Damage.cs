using UnityEngine;
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
	/// <summary>
	/// A class responsible for handling all damage calculations.
	/// </summary>
	public class Damage {
		/// <summary>
		/// Order of members matters: the three components are indexed 0, 1 and 2 in every damage
		/// tuple used in this class.
		/// </summary>
		public enum DamageType {
			Physical,
			Magical,
			Mechanical,
		};

		/// <summary>
		/// Rounds the summed components up, so any positive fraction of damage costs at least one
		/// point; 0.2 + 0.3 + 0 gives 1.
		/// </summary>
		public static int Calculate(Unit sourceAttributes, DamageEffectStats damageStats, Unit defenderAttributes, AttackingUnitDamageStats unitDamageStats, int applyCount = 0, bool applyShieldDamage = true) {
            // compute damage in component-wise way and revert back to scalar result at the end
            var resultComponentWise = CalculateComponentWise(sourceAttributes, damageStats, defenderAttributes, unitDamageStats, applyCount, applyShieldDamage);
            float result = 0;
            // sum to scalar result
            for (int i = 0; i < 3; i++) {
                result += resultComponentWise[i];
            }
            // always round up
            return Mathf.CeilToInt(result);
        }
		
		/// <summary>
		/// Scales each damage component by the defender's matching defense, read as a percentage.
		/// </summary>
		/// <param name="damageTuple">Damage per type.</param>
		/// <param name="defenderTuple">Defense per type.</param>
		public static Vector3 ApplyDamageFormula(Vector3 damageTuple, Vector3 defenderTuple) {
            Vector3 result;
            result = new Vector3();
            for (int i = 0; i < 3; ++i) {
                float damage = damageTuple[i];
                float defenseTuple = defenderTuple[i];
                // Defense reads as a percent and damage is never negative: defense 25 leaves 75%,
                // and defense of 100 or more blocks that component entirely.
                result[i] = damage * Mathf.Max(0, ((100.0f - defenseTuple) / 100.0f));
            }
			return result;
		}

		/// <summary>
		/// Shields apply in list order, and each one receives the damage left by the previous one.
		/// </summary>
		private static Vector3 ApplyShieldReduction(Vector3 incomingDamage, Unit defender, bool applyShieldDamage = true) {
            List<ShieldEffect> shields = defender.EffectsOfType<ShieldEffect>();
			foreach (ShieldEffect shield in shields) {
				incomingDamage = shield.ApplyShield(incomingDamage, applyShieldDamage);
			}
			return incomingDamage;
		}

		/// <summary>
		/// Damage multiplication is decided by formula: baseDamageTuple * factorsResultingFromStats(damageStats, unitDamageStats)
		/// </summary>
		/// <returns>The damage.</returns>
		private static Vector3 CalculateComponentWise(Unit sourceAttributes, DamageEffectStats damageStats, Unit defenderAttributes, AttackingUnitDamageStats unitDamageStats, int applyCount, bool applyShieldDamage = true) {
            // allows for null defender
            Vector3 defenderDamageTuple = defenderAttributes != null ? defenderAttributes.Defense : Vector3.zero;

			Vector3 resultComponentWise = damageStats.DamageTuple;

            // A missing stats object is replaced by a default one, so later steps can read its
            // fields without null checks.
            if (unitDamageStats == null) {
                unitDamageStats = new AttackingUnitDamageStats(null);
            }

            if (sourceAttributes != null) {
			    // apply flat damage bonus (not multiplier) tuple provided by attacker
			    resultComponentWise = resultComponentWise + unitDamageStats.DamageTupleModAbsolute;

                // add damage based on attacker's health
                resultComponentWise = CalculateDamageBonusFromCurrentHealth(resultComponentWise, sourceAttributes, damageStats);
            }

            if (defenderAttributes != null) {
			    // calculate damage based on defender's health and apply it to damage
			    resultComponentWise = CalculateDamageRelativeToTargetHealth(resultComponentWise, defenderAttributes, damageStats);
			}

            // multiply damage tuple with factors resulting from stats
            Vector3 result = resultComponentWise;
            // The multiplier scales the flat bonus and the health-based damage as well, because it
            // is applied after both are added.
            result = result * CalculateDamageMultiplier(sourceAttributes, defenderAttributes, damageStats, unitDamageStats);

			// if damage is numeric, only apply the numeric modification on last application
			if (applyCount == 0) {
				result = ApplyDamageTupleModNumeric (result, unitDamageStats.DamageTupleModNumeric);
			}

            // Shields see damage before defense reduces it, so they absorb the larger, unreduced
            // amount.
            if (defenderAttributes != null) {
			    // apply defender's shields to the damage
			    result = ApplyShieldReduction (result, defenderAttributes, applyShieldDamage);
			}

            if (!unitDamageStats.IgnoreDefense && !damageStats.IgnoreDefense) {
                // apply damage formula
                result = ApplyDamageFormula(result, defenderDamageTuple);
            }

            return result;
		}

        /// <summary>
        /// Flat terms are added after the earlier products, so the order of steps changes the
        /// result. For example, multiplier 1 with a 50% relative mod gives 1.5, and a later
        /// defender mod of 0.5 then makes it 2.0.
        /// </summary>
        private static float CalculateDamageMultiplier(Unit source, Unit defender, DamageEffectStats damageStats, AttackingUnitDamageStats unitDamageStats) {
			// set some default values for non-existent objects
			float bonusDefenseUpEffect = 0.0f;
			float targetCurrentEnergyPercentage = 0.0f;
			if (defender != null) {
                bonusDefenseUpEffect = defender.DefenderDamageModRelative;
                targetCurrentEnergyPercentage = defender.Energy;
			}
			float multiplier = unitDamageStats.DamageMultiplier;
            multiplier += unitDamageStats.OverallAttackDamageModRelative;
			multiplier *= (1.0f + damageStats.DamageModRelative);
			multiplier *= (1.0f + targetCurrentEnergyPercentage * damageStats.DamageModPerTargetEnergy); // add % energy damage
			
			// add damage from units in-between attacker and victim
			if (damageStats.DamageModPerUnitBetween != 0 && source != null && defender != null) {
				int count_units_in_middle = 0;
				foreach (Tile tile in defender.Game.Map.GetBetweenTiles(defender.Tile, source.Tile)) {
					if (tile.OccupyingUnit != null && tile.OccupyingUnit.Player.TeamId == defender.Player.TeamId) { // same team
						count_units_in_middle++;
					}
				}
				multiplier *= (1.0f + count_units_in_middle * damageStats.DamageModPerUnitBetween);
			}
			
			// This defender modifier is added, not multiplied, so the relative and energy factors
			// before it do not scale it.
			multiplier += bonusDefenseUpEffect;
			
			// divide by max repeat attacks
			if (damageStats.MaxApplyCount > 1) {
				// Dividing by the apply count spreads one attack's damage over its repeats; three
				// repeats each deal a third.
				multiplier /= (damageStats.MaxApplyCount);
			}

            if (source != null) {
			    multiplier *= CalculateDamageMultiplierFromMarkPairings(source, defender);
			}

            if (source != null && defender != null && source.Tile != null && defender.Tile != null) {
                // Each tile of Manhattan distance adds the per-range mod once; distance 3 with a
                // mod of 0.1 gives a factor of 1.3.
                multiplier *= (1.0f + damageStats.DamageModPerRange * Vector2i.ManhattanDistance(defender.TilePosition, source.TilePosition));
            }
			return multiplier;
		}

		/// <summary>
		/// Marks add up from 1.0. Marks the attacker placed on the target, and marks the target
		/// placed on the attacker, both count.
		/// </summary>
		private static float CalculateDamageMultiplierFromMarkPairings(Unit source, Unit defender) {
            float totalModFromMarks = 1.0f;
            if (defender != null && source != null) {
                foreach(Effect effect in defender.PersistentEffects) {
                    if (effect is MarkedEffect && ((MarkedEffect) effect).Source == source){
                        totalModFromMarks += ((MarkedEffect)effect).MarkedStats.DamageModFromMarker;
                    }
                }
                foreach (Effect effect in source.PersistentEffects) {
                    if (effect is MarkedEffect && ((MarkedEffect)effect).Source == defender){
                        totalModFromMarks += ((MarkedEffect)effect).MarkedStats.DamageModFromMarked;
                    }
                }
            }
			return totalModFromMarks;
		}
		
		private static Vector3 CalculateDamageBonusFromCurrentHealth(Vector3 incomingDamage, Unit attacker, DamageEffectStats damageStats) {
            // set default values for non-existent objects
            float attackerHealth = attacker != null ? attacker.Health : 0;

			for (int i = 0; i < 3; ++i) {
				// Each component is rounded up separately before it is added.
				incomingDamage[i] += Mathf.Ceil(attackerHealth * damageStats.DamageBonusFromCurrentHealth[i]);
			}
			return incomingDamage;
		}

		private static Vector3 CalculateDamageRelativeToTargetHealth(Vector3 incomingDamage, Unit defender, DamageEffectStats damageStats) {
            // set default values for non-existent objects
            float defenderHealth = defender != null ? defender.Health : 0;
            float defenderMaxHealth = defender != null ? defender.MaxHealth : 0;
            
			// calculate how much modifier health should give
			for (int i = 0; i < 3; ++i) {
				// Health-based bonuses are rounded down and never below zero, so negative ratios
				// cannot lower damage.
				incomingDamage[i] += Mathf.Max(0, Mathf.Floor(defenderHealth * damageStats.DamageRelativeToTargetHealth[i]));
				incomingDamage[i] += Mathf.Max(0, Mathf.Floor(defenderMaxHealth * damageStats.DamageRelativeToTargetMaxHealth[i]));
			}
			return incomingDamage;
		}

		private static Vector3 ApplyDamageTupleModNumeric (Vector3 result, Vector3 damageTupleModNumeric) {
			// handle numeric damage type bonuses; only on final attack, if we have more remaining
            for (int i = 0; i < 3; ++i) {
                // Components already at zero stay at zero, so the bonus never adds a new damage
                // type.
                if (result[i] != 0) {
                    result[i] += damageTupleModNumeric[i];
                }
            }
			return result;
		}
	}
}
