/*
 * A tile effect that turns its tile into a turret firing an ability at enemy units in range.
 * Activate instantiates the ability, derives the shot interval from its energy cost, and finds the
 * tiles within the ability's pathing range. It then tracks enemy occupants of those tiles through
 * their update events. Each Update, once the interval has passed, the lowest-health eligible enemy
 * is chosen. A projectile visual is spawned, and the ability's target effects are applied to that
 * unit's tile after the flight time. Deactivate unsubscribes all range tiles.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public class TurretEffect : ToughTileEffect
    {
        private TurretEffectStats _stats;
        private Ability _ability;
        /// <summary>
        /// ElapsedSeconds of the last shot, or of activation before the first shot.
        /// </summary>
        private float _lastShot;
        /// <summary>
        /// Seconds between shots: energy cost times seconds per tick, so cost 4 at 0.25 seconds per
        /// tick gives 1 second.
        /// </summary>
        private float _timeBetween;

        /// <summary>
        /// Enemy occupant per range-tile position, kept current by UpdateEnemyUnitsInRange.
        /// </summary>
        private Dictionary<Vector2i, Unit> _enemyUnitsInRange;
        public Dictionary<Vector2i, Unit> EnemyUnitsInRange { get { return _enemyUnitsInRange; } }

        private List<Tile> _tilesInRange;

        public TurretEffect() { }

        public override void Update()
        {
            base.Update();

            Unit target = null;
            // Without a usable ability the turret never fires.
            if (_ability != null && Game.ElapsedSeconds > _lastShot + _timeBetween)
            {
                // Fires only when elapsed time is strictly past _lastShot plus the interval; a
                // last shot at 10 seconds with a 1.5 second interval allows the first Update after
                // 11.5 seconds.
                target = SelectTarget();
            }

            if (target != null)
            {
                ApplyAbilityToTarget(target);
            }
        }

        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);

            _stats = (TurretEffectStats)Stats;
        }

        protected override void Activate(Tile target)
        {
            base.Activate(target);

            // _stats.Ability names the ability to instantiate; if none results, no range is
            // tracked and Update never fires.
            _ability = Instantiate<Ability>(_stats.Ability);
            if (_ability != null)
            {
                _timeBetween = _ability.Stats.EnergyCost * Game.SecondsPerTick;

                // always delay for time between ticks for first shot
                _lastShot = Game.ElapsedSeconds;

                _enemyUnitsInRange = new Dictionary<Vector2i, Unit>();
                _tilesInRange = new List<Tile>();

                List<Vector2i> tilesInRange = GetTilesInTurretRange();
                foreach (Vector2i position in tilesInRange)
                {
                    Tile tile = Game.Map.TileAt(position);
                    _tilesInRange.Add(tile);

                    // Only enemies present now are recorded here; later arrivals come through
                    // UpdateEnemyUnitsInRange.
                    Unit unit = tile.OccupyingUnit;
                    if (unit != null && IsEnemyUnit(unit))
                    {
                        _enemyUnitsInRange.Add(tile.Position, unit);
                    }

                    tile.OccupyingUnitUpdated += UpdateEnemyUnitsInRange;
                }
            }
        }

        protected override void Deactivate(Tile target)
        {
            base.Deactivate(target);

            // _tilesInRange stays null when activation produced no ability.
            if (_tilesInRange != null)
            {
                foreach (Tile tile in _tilesInRange)
                {
                    tile.OccupyingUnitUpdated -= UpdateEnemyUnitsInRange;
                }
            }
        }

        /// <summary>
        /// Left empty, so the base class's occupation handling does not run for a turret tile.
        /// </summary>
        protected override void HandleOccupation(Tile target)
        {
            // do nothing
        }

        /// <summary>
        /// Likewise empty, so no occupation effects are cleared here.
        /// </summary>
        protected override void ClearOccupyEffects()
        {
            // do nothing
        }

        /// <summary>
        /// Scans tracked enemies, skipping any with a CurrentMovementEffect and any failing the
        /// ability's target requirements from the turret tile, and keeps the lowest health. The
        /// strict comparison keeps the first found on ties, so enemies at 40, 25 and 25 yield the
        /// first 25; null means no one qualifies.
        /// </summary>
        private Unit SelectTarget()
        {
            Unit target = null;
            foreach (Unit unit in EnemyUnitsInRange.Values)
            {
                if (unit.CurrentMovementEffect == null)
                {
                    Targetability.TargetResult res = _ability.Stats.Targetability.CheckTargetRequirements(_targetTile, unit.Tile, (Unit)Owner, unit, Game.Map.Shared);
                    if (res == Targetability.TargetResult.Success)
                    {
                        if (target == null || unit.Health < target.Health)
                        {
                            target = unit;
                        }
                    }
                }
            }

            return target;
        }

        private void ApplyAbilityToTarget(Unit target)
        {
            Tile targetTile = target.Tile;
            Tile sourceTile = _targetTile;

            // The cooldown restarts on every shot.
            _lastShot = Game.ElapsedSeconds;

            // The visual plays only for projectile abilities with both tiles present; effect
            // application below does not depend on it.
            ProjectileAbilityStats projStats = _ability.Stats as ProjectileAbilityStats;
            if (targetTile != null && sourceTile != null && projStats != null)
            {

                float distance = Vector2.Distance(sourceTile.TileCenterPosition, targetTile.TileCenterPosition);
                float projectileDuration = projStats.ComputedApplyEffectDelaySeconds(distance);
                // Writing the flight time onto the ability's stats lets the delay read from that
                // same Stats object below match the projectile's arrival, when it is also
                // ApplyEffectsAbilityStats.
                projStats.ApplyEffectDelaySeconds = projectileDuration;

                Game.VisualFxManager.SpawnProjectileFromTile(projStats.ProjectileObjectId, sourceTile.TileCenterPosition, projectileDuration, targetTile.TileCenterPosition, _staticObjectId);

                if (_stats.FireInstantFx != null)
                {
                    Game.VisualFxManager.SpawnVisualFx(_stats.FireInstantFx, Target);
                }
            }

            ApplyEffectsAbility effectAbility = _ability as ApplyEffectsAbility;
            ApplyEffectsAbilityStats abilityStats = _ability.Stats as ApplyEffectsAbilityStats;
            if (effectAbility != null && abilityStats != null)
            {
                // targetTile is the unit's tile at firing, so effects land there even if the unit
                // moves during the delay.
                StartCoroutine(ApplyEffectsAfterDelay(abilityStats.ApplyEffectDelaySeconds, targetTile));
            }
        }

        private IEnumerator ApplyEffectsAfterDelay(float duration, Tile targetTile)
        {
            ApplyEffectsAbilityStats applyEffectStats = _ability.Stats as ApplyEffectsAbilityStats;

            if (targetTile != null && applyEffectStats != null)
            {
                // A zero or negative delay applies the effects without waiting.
                if (duration > 0)
                {
                    yield return new WaitForSeconds(duration);
                }

                foreach (String effectType in applyEffectStats.TargetEffects)
                {
                    // Each effect is created with the turret's ability as its source ability.
                    Effect effect = Effect.CreateInstance(Game, Source, _ability, effectType);
                    effect.Apply(targetTile);
                }
            }

            yield break;
        }

        /// <summary>
        /// Removes the entry when the tile empties and stores an enemy occupant under the tile's
        /// position; the indexer overwrites an existing key instead of throwing.
        /// </summary>
        private void UpdateEnemyUnitsInRange(Tile tile)
        {
            if (tile.OccupyingUnit == null)
            {
                _enemyUnitsInRange.Remove(tile.Position);
            }
            else if (IsEnemyUnit(tile.OccupyingUnit))
            {
                _enemyUnitsInRange[tile.Position] = tile.OccupyingUnit;
            }
        }

        private List<Vector2i> GetTilesInTurretRange()
        {
            // Range is found by the pathfinder from the turret tile, using the ability's
            // targetability range and pathing rule.
            return Game.Map.PathFinder.FindTilesInRange(_targetTile.Position, _ability.Stats.Targetability.Range, Targetability.GetPathing(_ability.Stats.Targetability.ThisPathingDelegate));
        }

        private bool IsEnemyUnit(Unit unit)
        {
            // Compares team ids rather than player ids, so units on the turret owner's team are
            // never targeted.
            return unit.Player.TeamId != Source.Player.TeamId;
        }
    }

    /// <summary>
    /// Ability is the name passed to Instantiate&lt;Ability&gt;; FireInstantFx, if set, plays on
    /// Target with each projectile shot.
    /// </summary>
    public class TurretEffectStats : ToughTileEffectStats
    {
        public String Ability;
        public VisualFxStats FireInstantFx;

        public TurretEffectStats() { }
    }
}
