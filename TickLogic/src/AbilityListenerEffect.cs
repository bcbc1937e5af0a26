using UnityEngine;
using System.Collections.Generic;

using TickShared;

namespace TickLogic
{
	/// <summary>
	/// Listens to a unit to see when particular abilities have been used
	/// When those particular abilities are used, it applies the configured
	/// effects to the target or effect owner's tile.  Additionally
	/// any attribute that can be defined on AttributesModEffectStats
	/// is applied.
	/// </summary>
	public class AbilityListenerEffect : AttributesModEffect
	{
		private List<Ability> _triggerAbilities;
		private AbilityListenerEffectStats _stats;
		private Unit _target;
		private int _currentCharge;

		public int CurrentCharge
		{
			get { return _currentCharge; }
		}

		public override EffectAppliedUnit CreateEffectAppliedUpdateForUnit(Unit unit)
		{
			EffectAppliedUnit effectAppliedUnit = base.CreateEffectAppliedUpdateForUnit(unit);
			effectAppliedUnit.CurrentCharge = CurrentCharge;
			return effectAppliedUnit;
		}
		
		protected override void Activate(EffectReceiver target)
		{
			// The charge is reset here, before the base activation, so an effect that is
			// re-activated always starts from InitialCharge.
			_currentCharge = _stats.InitialCharge;
			base.Activate(target);
		}

		protected override void Activate(Unit target)
		{
			base.Activate(target);

			_target = target;

			if (_stats.TriggerAbilityIndices != null &&
			    target.Abilities != null)
			{
				// Indices past the end of the unit's ability array or pointing at null slots are
				// skipped, so the list can end up shorter than TriggerAbilityIndices.
				_triggerAbilities = new List<Ability>(_stats.TriggerAbilityIndices.Length);

				Ability[] abilities = target.Abilities;
				foreach (int abilityIndex in _stats.TriggerAbilityIndices)
				{
					// ApplyEffectsAbility subscribers are told after the delayed effects land, and
					// other abilities are told when they finish. Either way the same handler is
					// used.
					if (abilityIndex < abilities.Length &&
						abilities[abilityIndex] as ApplyEffectsAbility != null)
					{
						ApplyEffectsAbility applyEffectsAbility = (ApplyEffectsAbility)target.Abilities[abilityIndex];
						applyEffectsAbility.EffectsApplied += HandleEffectsApplied;
						_triggerAbilities.Add(applyEffectsAbility);
					}
					else if (abilityIndex < abilities.Length && abilities[abilityIndex] != null)
					{
						Ability ability = target.Abilities[abilityIndex];
						ability.AbilityFinished += HandleEffectsApplied;
						_triggerAbilities.Add(ability);
					}
				}
			}
		}

		protected override void Deactivate(Unit target)
		{
			// This unsubscribes by runtime type, matching the choice made in Activate, so each
			// handler is removed from the same event it was added to.
			if (_triggerAbilities != null)
			{
				foreach (Ability ability in _triggerAbilities)
				{
					if (ability as ApplyEffectsAbility != null)
					{
						((ApplyEffectsAbility)ability).EffectsApplied -= HandleEffectsApplied;
					}
					else
					{
						ability.AbilityFinished -= HandleEffectsApplied;
					}
				}
			}
		}

		protected override void SetSerializedData(SerializedData serializedObject)
		{
			base.SetSerializedData(serializedObject);
			_stats = (AbilityListenerEffectStats)serializedObject;
		}

		private void HandleEffectsApplied(Ability ability)
		{
			// The damage-only filter runs before the charge changes, so an ignored ability neither
			// fires effects nor spends charge.
			if (_stats.TriggeredOnDamageAbilitiesOnly && !ability.Stats.Targetability.AppliesDamageEffect)
			{
				return;
			}

			// Change the charge but clamp it between 0 and the max charge
			int newCharge = Mathf.Clamp(_currentCharge + _stats.ChargeDelta, 0, _stats.MaxCharge);

			List<Pair<Tile, EffectStats>> effectStats = new List<Pair<Tile, EffectStats>>();

			// the command still has a target tile, but the set target tile might be null so try the command first
			Tile targetTile = null;

			// The target tile is left null on a miss, so target-side effects get no tile when the
			// triggering ability missed.
			if(ability.CurrentCommand != null && ability.CurrentCommand.DidHit)
			{
				targetTile = Game.Map.TileAt(ability.CurrentCommand.TargetLocation);
			}

			_stats.EffectStatsToApply(effectStats, Game.Map, _target, _target.Tile, targetTile, false);

			foreach (Pair<Tile, EffectStats> effectStat in effectStats)
			{
				Effect effect = Effect.CreateInstance(Game, Source, SourceAbility, effectStat.Second);
				effect.Apply(effectStat.First);
			}

			// The effects above are applied even when the charge is unchanged. The update or
			// deactivation below happens only on a change.
			if (newCharge != _currentCharge)
			{
				_currentCharge = newCharge;

				if (_currentCharge > 0)
				{
					_target.QueueEffectApplied(this);
				}
				else
				{
					StartCoroutine(DeactivateAfterFrame());
				}
			}
		}

		private System.Collections.IEnumerator DeactivateAfterFrame()
		{
			// Waits one frame so other listeners of the same ability run before this effect goes
			// inactive.
			yield return null;

			// Get out of the way so that any remaining status of this ability gets to queue
			ChangeIsActive(false);
		}
	}
}
