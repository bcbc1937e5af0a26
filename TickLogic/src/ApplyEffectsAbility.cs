/*
 * Applies the configured target effects once an ability starts. ModifyCommand rolls the hit while
 * the command is built, and ExecuteStarted launches a coroutine that waits the configured delay
 * and then runs each effect name through ProcessEffect. ProcessEffect either hands the effect to
 * the tile, cancels it on reflect, or applies it, reducing damage once on nullify. Misses and
 * vanished targets queue a Dodge text event for clients. One frame after application the
 * EffectsApplied event fires. DescendantEffectsToApply reuses the dodge, nullify and reflect
 * checks to list effects without applying them.
 */
using System;
using System.Collections.Generic;

using TickShared;

namespace TickLogic
{
	/// <summary>
	/// ApplyEffectsAbility is an ability that applies effects as the name suggest.  It
	/// has the concept of an ApplyEffectsDelaySeconds which is when the target effects will
	/// be applied after the animation time has elapsed.
	/// </summary>
    public class ApplyEffectsAbility : Ability
	{
		/// <summary>
		/// Replaced with a fresh copy built from the caster on every effect application, so a
		/// nullify reduction set on it lasts for that application only.
		/// </summary>
		public AttackingUnitDamageStats AttackingUnitStats;
		
		public delegate void EffectsDelegate(Ability ability);
		public event EffectsDelegate EffectsApplied
		{
			add { _effectsAppliedInvoker += value; }
			remove { _effectsAppliedInvoker -= value; }
		}
		
		/// <summary>
		/// Builds the effect list without applying anything. It is empty when the target dodges or
		/// holds a nullify effect. targetTile must be non-null because its occupant is read
		/// directly.
		/// </summary>
		public override List<Pair<Tile, EffectStats>> DescendantEffectsToApply(Tile sourceTile, Tile targetTile)
		{
			List<Pair<Tile, EffectStats>> result = new List<Pair<Tile, EffectStats>>();
			
			if (CheckDodged(targetTile) == false && ShouldNullifyEffect(targetTile.OccupyingUnit) == false)
			{
				EffectStats.EffectStatsToApplyFromNames(result, _stats.TargetEffects, Game.Map, _unit, sourceTile, targetTile, true);
				
				Unit toUnit = targetTile.OccupyingUnit;
				for (int i = 0; i < result.Count; ++i)
				{
					Pair<Tile, EffectStats> effectPair = result[i];
					// Entries that a reflecting enemy would bounce are redirected to the caster's
					// tile and keep their stats.
					if (ShouldReflectEffect(toUnit, effectPair.Second))
					{
						result[i] = new Pair<Tile, EffectStats>(sourceTile, effectPair.Second);
					}
				}
			}
			
			return result;
		}

        protected override void ModifyCommand(ref AbilityUsed command)
        {
            base.ModifyCommand(ref command);

		    // Starts as a hit. A chance of 1 or more leaves it that way without drawing a random
		    // number.
		    command.DidHit = true;
		    
		    // Go through the effects to modify attack accuracy, if any, and determine whether the attack hits.
		    float hitChance = EffectiveHitPercentage(command);
		    if (hitChance < 1.0f)
		    {
			    // Example: accuracy 0.8 times HitPercentage 0.9 gives 0.72, so a draw of 0.7 hits
			    // and a draw of 0.75 misses.
			    float random = Game.RandomRange(0.0f, 1.0f);
			    command.DidHit = random <= hitChance;
		    }
        }

	    protected override void ExecuteStarted()
        {
			// Ability.EvaluateStartedStatus calls FinishCommand right after this returns, so
			// finishing does not wait for the delayed coroutine.
			StartCoroutine(ApplyEffectsAfterDelay(_stats.ApplyEffectDelaySeconds));
        }

		protected virtual float EffectiveHitPercentage(AbilityUsed command)
		{
			// Dodge is a binned chance of MISSING.  The attack hit percentage given are its
			// chance to hit the target and are not modified by dodge.

			// Verify that the main attacking unit has Dodged the attack.
			Tile targetTile = Game.Map.TileAt(command.TargetLocation);
			// Dodge overrides accuracy: a dodging enemy target yields a zero hit chance.
			if (CheckDodged(targetTile) == true)
			{
				return 0.0f;
			}

			// Only ability index 1 uses the unit's basic attack accuracy. Every other ability
			// scales HitPercentage by 1.
			return (AbilityIndex == 1 ? _unit.BasicAttackAccuracy : 1.0f) * _stats.HitPercentage;
		}

        private System.Collections.IEnumerator ApplyEffectsAfterDelay(float duration)
		{
			// Range 0 abilities act on the caster's own tile, and others act on the commanded
			// location. With no tile, nothing is applied, but EffectsApplied still fires.
			Tile targetTile = Stats.Targetability.Range == 0 ? _unit.Tile : Game.Map.TileAt(new Vector2i(_currentCommand.TargetLocation));
			if (targetTile != null)
			{
				// Captured before the delay so the occupant can be compared with the one present
				// afterwards.
				Unit targetUnit = targetTile.OccupyingUnit;

				if (duration > 0)
				{
				    yield return new WaitForSeconds(duration);
				}

				AttackingUnitStats = new AttackingUnitDamageStats(_unit);
				if (_currentCommand.DidHit)
				{
					bool badHappened = false;
                    bool nullifying = false;
					// Read after the delay. It differs from targetUnit if the target left or was
					// removed in the meantime.
					Unit occupyingUnit = targetTile.OccupyingUnit;
					
					foreach (string effectName in _stats.TargetEffects)
					{
						// badHappened turns true once any UnitEffect is processed. nullifying
						// keeps the nullify reduction to at most once per application.
						badHappened = ProcessEffect(effectName, badHappened, occupyingUnit, targetTile, ref nullifying);
					}

					// A unit effect aimed at a unit that was present before the delay but is gone
					// now is reported as a dodge.
					if (badHappened && targetUnit != null && occupyingUnit == null)
					{
						// It was a hit, but the opponent target no longer exists, so its dodged!
                        QueueDodgedEvent();
					}
				}
				else
				{
                    QueueDodgedEvent();
				}
			}

		    StartCoroutine(InvokeEffectApplied());
		}

        /// <summary>
        /// Creates the effect and routes it one of three ways. It returns the incoming flag OR'd
        /// with whether this effect is a UnitEffect.
        /// </summary>
        private bool ProcessEffect(string effectName, bool hasUnitEffect, Unit occupyingUnit, Tile targetTile, ref bool nullifying)
        {
			Effect effect = Effect.CreateInstance(Game, _unit, this, effectName);
			hasUnitEffect = hasUnitEffect || effect as UnitEffect != null;
			
			if (ShouldApplyEffectToPlantTile(occupyingUnit, targetTile, effect))
			{
				StartCoroutine(targetTile.EffectApplied(effect));
			}
			else if (ShouldReflectEffect(occupyingUnit, effect.Stats))
			{
				// A reflected effect is never applied here. The command is marked as a miss and
				// the target's reflect effects are cleared, so one effect consumes the reflect.
				CurrentCommand.DidHit = false;
				occupyingUnit.ClearEffectsOfType(typeof(ReflectEffect));
			}
			else
			{
			    if (!nullifying && ShouldNullifyEffect(occupyingUnit))
			    {
			        NullifyEffect nullifyEffect = occupyingUnit.PersistentEffects.Find(obj => obj as NullifyEffect != null) as NullifyEffect;
			        // Assigns rather than adds, so the modifier becomes minus NullifyReduction
			        // whatever it held before.
			        AttackingUnitStats.OverallAttackDamageModRelative = -nullifyEffect.NullifyReduction;
			        nullifyEffect.AttackNullified();
				    nullifying = true;
			    }
                if (ShouldApplyToTargetTile(targetTile))
				{
					effect.Apply(targetTile);
				}
			}
            return hasUnitEffect;
        }

        /// <summary>
        /// True for a unit effect when the occupant is the caster and self-targeting is off, an
        /// ally other than the caster and ally-targeting is off, or an enemy with an
        /// InvulnerableEffect. The tile then receives the effect instead.
        /// </summary>
        private bool ShouldApplyEffectToPlantTile(Unit occupyingUnit, Tile targetTile, Effect effect)
        {
            if (effect as UnitEffect != null && occupyingUnit != null && targetTile != null)
            {
                if (occupyingUnit.PlayerId == _unit.PlayerId)
                {
                    if (occupyingUnit.UnitId != _unit.UnitId && Stats.Targetability.ThisTargetType == Targetability.TargetType.Unit && !_stats.Targetability.CanTargetAlliedUnit)
                    {
                        return true;
                    }
                    if (occupyingUnit.UnitId == _unit.UnitId && Stats.Targetability.ThisTargetType == Targetability.TargetType.Unit && !_stats.Targetability.CanTargetSelf)
                    {
                        return true;
                    }
                }
                else if (occupyingUnit.PlayerId != _unit.PlayerId)
                {
                    if (occupyingUnit.PersistentEffects.Exists(obj => obj as InvulnerableEffect != null))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool ShouldReflectEffect(Unit occupyingUnit, EffectStats effectStats)
        {
            // Requires a living unit of another player holding a ReflectEffect, and an effect
            // marked Reflectable.
            return (occupyingUnit != null &&
                !occupyingUnit.IsDead &&
                occupyingUnit.HasEffect(typeof(ReflectEffect)) &&
                effectStats.Reflectable && 
                _unit.PlayerId != occupyingUnit.PlayerId);
        }
        
        private bool ShouldNullifyEffect(Unit occupyingUnit)
        {
            // Unlike reflect, nullify depends on the ability being Dodgeable rather than on the
            // effect.
            return (occupyingUnit != null &&
                !occupyingUnit.IsDead &&
                occupyingUnit.HasEffect(typeof(NullifyEffect)) &&
                Stats.Dodgeable && 
                _unit.PlayerId != occupyingUnit.PlayerId);
        }

		private bool ShouldApplyToTargetTile(Tile targetTile)
		{
			bool result = true;

			// Only unit-targeting abilities filter. An empty tile, or a tile-targeting ability,
			// always passes.
			if (Stats.Targetability.ThisTargetType == Targetability.TargetType.Unit && targetTile.OccupyingUnit != null)
			{
				result = result && targetTile.OccupyingUnit.IsDead == false;
				result = result && ShouldTargetFriendOrFoe(targetTile.OccupyingUnit);
			}

			return result;
		}

		private bool ShouldTargetFriendOrFoe(Unit unit)
		{
			// Example: an ability that can target only enemies has friendly false, so a teammate
			// fails and an opposing unit passes. An ability that can target both, or neither,
			// passes every unit.
			bool friendly =
				Stats.Targetability.CanTargetSelf ||
				Stats.Targetability.CanTargetPlayerUnit ||
				Stats.Targetability.CanTargetAlliedUnit;

			// Friendly matches
			if (Stats.Targetability.CanTargetEnemyUnit == friendly)
			{
				return true;
			}

			// if the players are on the same team and we match friendly then we are a match
			if (_unit.Player.TeamId == unit.Player.TeamId)
			{
				return friendly;
			}

			// Players are on opposite teams so we match if we're targeting enemies
			return Stats.Targetability.CanTargetEnemyUnit;
		}

		private bool CheckDodged(Tile target)
		{
	        if (target != null && target.OccupyingUnit != null)
	        {
		        Unit targetUnit = target.OccupyingUnit;
				// Dodge compares team ids, while reflect and nullify compare player ids.
				if (targetUnit.Player.TeamId != _unit.Player.TeamId && targetUnit.HasEffect(typeof(DodgeEffect)) && Stats.Dodgeable)
				{
					return true;
				}
	        }
			return false;
		}

		private System.Collections.IEnumerator InvokeEffectApplied()
		{
			// Waits one frame after the effects were processed before notifying subscribers.
			yield return null;

			if (_effectsAppliedInvoker != null)
			{
				_effectsAppliedInvoker(this);
			}
		}

		protected override void SetSerializedData(SerializedData serializedObject)
		{
			base.SetSerializedData(serializedObject);
			_stats = (ApplyEffectsAbilityStats) serializedObject;
		}

		private void QueueDodgedEvent()
		{
			TextEvent dodgedEvent = new TextEvent();
			// Placed at the commanded location, even for Range 0 abilities that act on the
			// caster's tile.
			dodgedEvent.Location = _currentCommand.TargetLocation;
			dodgedEvent.MessageType = TextEvent.Message.Dodge;
			
			Game.QueueOutput( Game.WrapOutputUpdate(OutgoingGameUpdate.Type.TextEvent, dodgedEvent));
		}

		private ApplyEffectsAbilityStats _stats;
		private EffectsDelegate _effectsAppliedInvoker;
    }
}
