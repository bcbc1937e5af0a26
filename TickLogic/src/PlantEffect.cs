/*
 * Plant tile effect that reacts when a unit enters its tile. It clears whatever it gave the
 * previous occupant and applies any plant-entry effects named by the occupant's movement effects.
 * A normal unit then receives the plant's own effects, each hooked to play a hit animation when it
 * deals damage. A unit carrying ScurryEffect instead hides in the plant once its current move
 * finishes. It gets the scurry visibility effect until it starts a move ability, and when that
 * ability finishes the same handler runs again. _occupyingUnit, _scurryInEffect and
 * _scurryOutAbility carry this state between the event handlers, and each hide or leave queues a
 * shake animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TickShared;

namespace TickLogic
{
    public class PlantEffect : ToughTileEffect
    {
        #region Fields

        /// <summary>
        /// Stats cast to the plant type, set in SetSerializedData.
        /// </summary>
        private PlantEffectStats _stats;

        /// <summary>
        /// Id of the effect applied while a scurrying unit hides in the plant, and cleared when it
        /// starts to move out.
        /// </summary>
        private const string kScurryVisiblilityEffect = "scurryvisibilityeffect";
        /// <summary>
        /// Movement whose MoveFinished is subscribed while a scurrying unit finishes entering.
        /// </summary>
        private MovementEffect _scurryInEffect;
        /// <summary>
        /// Move ability whose AbilityFinished is subscribed while a scurrying unit leaves.
        /// </summary>
        private Ability _scurryOutAbility;

        #endregion Fields

        #region Constructors

        public PlantEffect()
            : base()
        {
        }

        #endregion Constructors

        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);
            _stats = (PlantEffectStats)Stats;
        }

        #region Detection Methods

        /// <summary>
        /// Works from _targetTile rather than the target parameter, and always releases the
        /// previous occupant first.
        /// </summary>
        protected override void HandleOccupation(Tile target)
        {
            ClearOccupyEffects();
            if(_targetTile.OccupyingUnit != null) {
                _occupyingUnit = _targetTile.OccupyingUnit;

                // For each movement effect on the occupant, walked from the end, each effect named
                // in its EffectsToApplyOnPlantOccupation is created with that movement's source
                // and ability and applied to the occupant's tile.
                for(int i = _occupyingUnit.PersistentEffects.Count - 1; i >= 0; --i) {
                    var effect = _occupyingUnit.PersistentEffects[i] as MovementEffect;
                    if(effect == null) {
                        continue;
                    }
                    var stats = effect.MovementEffectStats;
                    if(stats.EffectsToApplyOnPlantOccupation == null) {
                        continue;
                    }
                    foreach(var name in stats.EffectsToApplyOnPlantOccupation) {
                        var occupyEffect = Effect.CreateInstance(Game, effect.Source, effect.SourceAbility, name);
                        occupyEffect.Apply(_occupyingUnit.Tile);
                    }
                }

                // Scurry includes our own pseudo stealth
                if(!_occupyingUnit.PersistentEffects.Exists(obj => obj is ScurryEffect)) {
                    // Normal plant, just apply our personal effects
                    var effects = new List<Pair<Tile, EffectStats>>();
                    // Expands the plant's stats with the plant's own source unit as attacker and
                    // no source tile.
                    _stats.EffectStatsToApply(effects, Game.Map, this.Source, null, _targetTile);
                    foreach(var pair in effects) {
                        Effect effect = Effect.CreateInstance(Game, Source, SourceAbility, pair.Second);
                        // Subscribed before Apply, so any WillApplyEffect raised during that call
                        // reaches the handler.
                        effect.WillApplyEffect += HandleWillApplyEffect;
                        effect.Apply(pair.First);
                    }
                } else if(_occupyingUnit.CurrentMovementEffect != null) {
                    // There is current movement, need to let that finish before animating
                    _scurryInEffect = _occupyingUnit.CurrentMovementEffect;
                    _scurryInEffect.MoveFinished += HandleScurryInFinished;
                }
            }
        }

        /// <summary>
        /// A scurrying occupant loses its scurry effects and visibility effect. Any other occupant
        /// loses every persistent effect whose name is in OccupyEffects, each unhooked from the hit
        /// handler before Clear. Either way, the plant stops tracking the unit.
        /// </summary>
        protected override void ClearOccupyEffects()
        {
            if(_occupyingUnit != null) {
                if(_occupyingUnit.PersistentEffects.Exists(obj => obj is ScurryEffect)) {
                    _occupyingUnit.ClearEffectsOfType(typeof(ScurryEffect));
                    _occupyingUnit.ClearEffectsWithId(kScurryVisiblilityEffect);
                } else {
                    var effects = _occupyingUnit.PersistentEffects;
                    var stats = _stats.OccupyEffects;
                    foreach(var effect in stats) {
                        // FindAll returns its own list, so the loop is not disturbed even if Clear
                        // changes PersistentEffects.
                        var occupyingEffects = effects.FindAll(obj => obj.Name == effect);
                        foreach(var occupyingEffect in occupyingEffects) {
                            occupyingEffect.WillApplyEffect -= HandleWillApplyEffect;
                            occupyingEffect.Clear();
                        }
                    }
                }
                _occupyingUnit = null;
            }
        }

        private void HandleWillApplyEffect(Effect effect)
        {
            // Only damage effects trigger the hit animation on the plant's static object.
            if(effect as DamageEffect != null) {
                var animData = new VisualFxAnimate();
                animData.StaticId = _staticObjectId;
                animData.AnimateType = TickShared.Animation.Hit;
                Game.QueueOutput(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.VisualFxAnimate, animData));
            }
        }

        /// <summary>
        /// Parameterless overload so the handler can be attached to MoveFinished.
        /// </summary>
        private void HandleScurryInFinished()
        {
            HandleScurryInFinished(null);
        }

        // fired on scurry in completion or out ability used
        private void HandleScurryInFinished(Ability ability)
        {
            // remove movement event if it was from scurry in completion
            if(_scurryInEffect != null) {
                // Only one source is unsubscribed per call; the scurry-in movement is checked
                // before the scurry-out ability.
                _scurryInEffect.MoveFinished -= HandleScurryInFinished;
                _scurryInEffect = null;
                // remove scurry out listener
            } else if(_scurryOutAbility != null) {
                _scurryOutAbility.AbilityFinished -= HandleScurryInFinished;
                _scurryOutAbility = null;
            }

            // Does nothing if the plant has stopped tracking the unit by now.
            if(_occupyingUnit != null) {
                // replace scurry occupy with scurry occupied effect
                Effect occupiedEffect = Effect.CreateInstance(Game, Source, SourceAbility, kScurryVisiblilityEffect);
                occupiedEffect.Apply(_occupyingUnit.Tile);

                // listen for unit to attempt one of its abilities
                _occupyingUnit.UnitAbilityExecutionStarted += HandleScurryOutStarted;
                ShakePlant();
            }
        }

        // fired when unit does an ability while scurried
        private void HandleScurryOutStarted(Unit unit, Ability ability)
        {
            // wait for a movement ability success to do scurry out animation
            if(ability as MoveAbility != null && _occupyingUnit != null) {
                // Only a move ability ends the hiding; any other ability leaves the listener
                // attached.
                _occupyingUnit.UnitAbilityExecutionStarted -= HandleScurryOutStarted;
                _occupyingUnit.ClearEffectsWithId(kScurryVisiblilityEffect);

                // wait for the move to be finished
                _scurryOutAbility = ability;
                _scurryOutAbility.AbilityFinished += HandleScurryInFinished;
                ShakePlant();
            }
        }

        /// <summary>
        /// Queues a shake animation on the plant's static object.
        /// </summary>
        private void ShakePlant()
        {
            var animData = new VisualFxAnimate();
            animData.StaticId = _staticObjectId;
            animData.AnimateType = TickShared.Animation.Shake;
            Game.QueueOutput(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.VisualFxAnimate, animData));
        }

        #endregion Detection Methods
    }
}
