/*
 * A destructible tile effect with a toughness counter. On activation it subscribes to the tile's
 * effect-applied and occupancy events, registers with the source's limited-cast list, spawns its
 * visual and applies its alive effects. Deactivation undoes each of those steps. Qualifying damage
 * effects lower toughness by one or destroy it once toughness is 1 or less. The change is sent in
 * the next applied update and then reset. Subclasses define what happens when units occupy or
 * leave the tile.
 */
using UnityEngine;
using System;
using TickShared;

namespace TickLogic
{
    public abstract class ToughTileEffect : TileEffect
    {
        public int Toughness
        {
            get { return _toughness; }
        }

        private ToughTileEffectStats _stats;

        protected int _staticObjectId;
        protected int _toughness;
        /// <summary>
        /// Toughness change not yet reported to clients. CreateEffectAppliedUpdateForTile resets it
        /// to 0.
        /// </summary>
        protected int _toughnessDelta;

        protected Tile _targetTile;
        protected Unit _occupyingUnit;

        /// <summary>
        /// The delta is reported once and then zeroed, so later updates show 0 until toughness
        /// changes again.
        /// </summary>
        public override EffectAppliedTile CreateEffectAppliedUpdateForTile(Tile tile)
        {
            EffectAppliedTile effectTile = base.CreateEffectAppliedUpdateForTile(tile);
            effectTile.CurrentHealth = _toughness;
            effectTile.HealthDelta = _toughnessDelta;
            _toughnessDelta = 0;

            effectTile.StaticFxId = _staticObjectId;
            return effectTile;
        }

        /// <summary>
        /// Starting from toughness 3, hits lower it to 2, then to 1, and the next hit destroys it.
        /// Starting at 1, the first hit destroys it.
        /// </summary>
        public EffectResultOnToughTileEffect GetEffectOnToughTileEffect(EffectStats effectStats)
        {
            DamageEffectStats damageEffect = effectStats as DamageEffectStats;
            if (damageEffect != null && damageEffect.CanDamageToughTileEffects)
                return _toughness <= 1 ? EffectResultOnToughTileEffect.Destroy : EffectResultOnToughTileEffect.ReduceToughness;
            return EffectResultOnToughTileEffect.NoEffect;
        }

        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);
            _stats = (ToughTileEffectStats)Stats;
        }

        protected override OutgoingGameUpdate CreateVisualFxUpdate()
        {
            if (_stats.ToughTileEffectStaticObjectId != null)
            {
                return Game.VisualFxManager.CreateVisualFxAppliedLocationUpdate(
                    _staticObjectId, _stats.ToughTileEffectStaticObjectId,
                    _targetTile.TileCenterPosition,
                    Vector2.zero, -1, null);
            }
            return null;
        }

        /// <summary>
        /// Toughness is reset first. If the tile already holds a tough tile effect, base activation
        /// is skipped, so no subscriptions, visuals or alive effects are set up.
        /// </summary>
        protected override void Activate(EffectReceiver target)
        {
            _toughness = _stats.Toughness;
            var tile = target as Tile;
            if (tile == null || !tile.HasEffectOfType(typeof(ToughTileEffect)))
                base.Activate(target);
        }

        /// <summary>
        /// Subscribes before anything else, and calls HandleOccupation last so that a unit already
        /// on the tile is handled at once.
        /// </summary>
        protected override void Activate(Tile target)
        {
            _targetTile = target;
            _targetTile.EffectAppliedToTile += HandleEffectAppliedToTile;
            target.OccupyingUnitUpdated += HandleOccupation;
            if(Source != null)
                Source.AddLimitedCastEffect(this, _stats.MaxToughTileInstances);

            // Kept for CreateVisualFxUpdate and removed in Deactivate.
            _staticObjectId = Game.VisualFxManager.SpawnVisualFxLocation(_stats.ToughTileEffectStaticObjectId,
                    target.TileCenterPosition, Vector2.zero, -1);
            ApplyAliveEffects(target);

            HandleOccupation(target);
        }

        /// <summary>
        /// Mirrors Activate(Tile): unsubscribes, clears occupy effects, removes alive effects,
        /// unregisters the limit and removes the visual.
        /// </summary>
        protected override void Deactivate(Tile target)
        {
            target.EffectAppliedToTile -= HandleEffectAppliedToTile;
            target.OccupyingUnitUpdated -= HandleOccupation;
            ClearOccupyEffects();
            RemoveAliveEffects(target);
            if(Source != null)
                Source.RemoveLimitedCastEffect(this);
            Game.VisualFxManager.RemoveVisualFx(_staticObjectId);
        }

        private void ApplyAliveEffects(Tile target)
        {
            foreach (string effect in _stats.AliveEffects)
            {
                EffectStats effectStats = GameDatabase.Instance.SerializedDataWithName<EffectStats>(effect);
                Effect statusEffect = CreateInstance(Game, Source, SourceAbility, effectStats);
                statusEffect.Apply(target);
            }
        }

        /// <summary>
        /// Removes effects from the tile by each alive-effect id.
        /// </summary>
        private void RemoveAliveEffects(Tile target)
        {
            foreach(string effect in _stats.AliveEffects)
            {
                target.ClearEffectsWithId(effect);
            }
        }

        private void HandleEffectAppliedToTile(Effect effect)
        {
            if (ShouldReceiveDamageFromEffect(effect))
            {
                EffectResultOnToughTileEffect effectResult = GetEffectOnToughTileEffect(effect.Stats);
                if (effectResult == EffectResultOnToughTileEffect.Destroy)
                {
                    // Records the whole remaining toughness as lost before Clear.
                    _toughnessDelta = -_toughness;
                    Clear();
                }
                else if (effectResult == EffectResultOnToughTileEffect.ReduceToughness)
                {
                    _toughnessDelta = -1;
                    _toughness--;
                    // Requeues this effect so the lowered toughness is sent to clients.
                    _targetTile.QueuePersistentEffect(this);
                }
            }
        }

        /// <summary>
        /// The tile's own entry and occupy effects never damage it. While a living,
        /// non-invulnerable unit occupies the tile and the effect has a source, two kinds of effect
        /// are ignored: effects from another player, and allied effects whose targetability allows
        /// hitting allied units. All other effects deal damage.
        /// </summary>
        private bool ShouldReceiveDamageFromEffect(Effect effect)
        {
            if (Array.IndexOf(_stats.EntryEffects, effect.Name) >= 0 ||
                Array.IndexOf(_stats.OccupyEffects, effect.Name) >= 0)
                return false;

            if (_targetTile.OccupyingUnit != null && !_targetTile.OccupyingUnit.IsDead && effect.Source != null &&
                !_targetTile.OccupyingUnit.PersistentEffects.Exists(obj => obj is InvulnerableEffect))
            {
                if (_targetTile.OccupyingUnit.PlayerId != effect.Source.PlayerId)
                {
                    return false;
                }
                else if (effect.Targetablity != null && effect.Targetablity.CanTargetAlliedUnit)
                {
                    return false;
                }
            }

            return true;
        }

        protected abstract void HandleOccupation(Tile target);
        protected abstract void ClearOccupyEffects();

        public enum EffectResultOnToughTileEffect
        {
            Destroy,
            NoEffect,
            ReduceToughness
        }
    }
}
