/*
 * Builds and queues visual-effect, projectile and effect-removal updates for the game. Each gets
 * an id from a counter that starts at 1. Projectile updates stay in _ongoingProjectile until a
 * coroutine drops them after their duration. Removal updates stay in _visualFxRemoved for 30
 * seconds. ConstructSnapshot replays both, so a fresh snapshot carries recent removals and
 * in-flight projectiles with their elapsed time. Utility formats a damage triple into a tagged
 * string.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public class VisualFxStats
    {
        public string VisualObjectId;
        public float Duration;
        public List<string> AudioIds;
        public VisualFxSpawnSlot SpawnSlot = VisualFxSpawnSlot.visualfx_center;
    }

    public class Utility
    {
        public static string FormattedDamage(Vector3 damageTuple)
        {
            string result = "(";
            // Each component is rounded up and wrapped in its own tag closed by [-]. For example
            // (12.2, 0, 3.5) gives "(" then 13, 0 and 4 in their tags, then ")".
            result += string.Format("[ff00ff]{0}[-]", (Mathf.CeilToInt(damageTuple[0])));
            result += ", ";
            result += string.Format("[ff0000]{0}[-]", (Mathf.CeilToInt(damageTuple[1])));
            result += ", ";
            result += string.Format("[ff8000]{0}[-]", (Mathf.CeilToInt(damageTuple[2])));
            result += ")";

            return result;
        }
    }

    public class VisualFxManager : ISnapshotProvider
    {
        private List<OutgoingGameUpdate> _ongoingProjectile;
        /// <summary>
        /// Every ClearVisualFx coroutine waits the same 30 seconds and then dequeues one entry, so
        /// the oldest removal leaves first.
        /// </summary>
        private Queue<OutgoingGameUpdate> _visualFxRemoved; // Keeps track of VisualFx ids and then removes them after .5/minute
        private Game _game;
        /// <summary>
        /// Next id to hand out. Starting at 1 keeps ids positive, which lets -1 mean nothing was
        /// spawned and makes RemoveVisualFx ignore it.
        /// </summary>
        private int _visualId;

        public VisualFxManager(Game game)
        {
            _game = game;
            _visualId = 1;
            _ongoingProjectile = new List<OutgoingGameUpdate>();
            _visualFxRemoved = new Queue<OutgoingGameUpdate>();
        }

        public OutgoingGameUpdate CreateVisualFxAppliedUnitUpdate(int FxId, VisualFxStats visualFx, Unit unit)
        {
            VisualFxAppliedUnit visualFxApplied = new VisualFxAppliedUnit();
            visualFxApplied.FxId = FxId;
            visualFxApplied.PrefabId = visualFx.VisualObjectId;
            visualFxApplied.PlayerId = unit.PlayerId;
            visualFxApplied.UnitId = unit.UnitIndex;
            visualFxApplied.Duration = visualFx.Duration;
            visualFxApplied.FxSlot = visualFx.SpawnSlot;
            visualFxApplied.AudioIds = visualFx.AudioIds;

            return _game.WrapOutputUpdate(OutgoingGameUpdate.Type.VisualFxAppliedUnit, visualFxApplied);
        }

        /// <summary>
        /// A unit receiver gets a unit-attached update. A tile gets a location update at its
        /// center, facing zero. A null visualFx or any other receiver returns -1 and queues
        /// nothing.
        /// </summary>
        public int SpawnVisualFx(VisualFxStats visualFx, EffectReceiver receiver)
        {
            int visualFxId = -1;
            if (visualFx == null)
            {
                return visualFxId;
            }
            Unit unit = receiver as Unit;
            if (unit != null)
            {
                visualFxId = CreateId();
                _game.QueueOutput(CreateVisualFxAppliedUnitUpdate(visualFxId, visualFx, unit));
            }
            else
            {
                Tile tile = receiver as Tile;
                if (tile != null)
                {
                    visualFxId = SpawnVisualFxLocation(visualFx.VisualObjectId, tile.TileCenterPosition, Vector2.zero, visualFx.Duration, visualFx.AudioIds);
                }
            }
            return visualFxId;
        }

        public OutgoingGameUpdate CreateVisualFxAppliedLocationUpdate(int FxId, string prefabId, Vector2 location, Vector2 facingDirection, float duration, List<string> audioIds = null)
        {
            VisualFxAppliedLocation visualFxApplied = new VisualFxAppliedLocation();
            visualFxApplied.FxId = FxId;
            visualFxApplied.PrefabId = prefabId;
            visualFxApplied.Location = location;
            visualFxApplied.FacingDirection = facingDirection;
            visualFxApplied.Duration = duration;
            visualFxApplied.AudioIds = audioIds;

            return _game.WrapOutputUpdate(OutgoingGameUpdate.Type.VisualFxAppliedLocation, visualFxApplied);
        }

        public int SpawnVisualFxLocation(string prefabId, Vector2 location, Vector2 facingDirection, float duration, List<string> audioIds = null)
        {
            int fxId = CreateId();
            _game.QueueOutput(CreateVisualFxAppliedLocationUpdate(fxId, prefabId, location, facingDirection, duration, audioIds));

            return fxId;
        }

        public int SpawnProjectileToTarget(string prefabId, Unit sourceUnit, int abilityIndex, float duration, Vector2 location)
        {
            ProjectileSpawnedFromUnit projectileSpawned = new ProjectileSpawnedFromUnit();
            projectileSpawned.FxId = CreateId();
            projectileSpawned.PrefabId = prefabId;

            // Ability indices 1 to 3 pick their own spawn slot. Any other value, including 0, uses
            // the center slot.
            switch (abilityIndex)
            {
                case 1:
                    projectileSpawned.ProjectileSlot = VisualFxSpawnSlot.visualfx_ability_01;
                    break;
                case 2:
                    projectileSpawned.ProjectileSlot = VisualFxSpawnSlot.visualfx_ability_02;
                    break;
                case 3:
                    projectileSpawned.ProjectileSlot = VisualFxSpawnSlot.visualfx_ability_03;
                    break;
                default:
                    projectileSpawned.ProjectileSlot = VisualFxSpawnSlot.visualfx_center;
                    break;
            }

            projectileSpawned.SourcePlayerId = sourceUnit.PlayerId;
            projectileSpawned.SourceUnitId = sourceUnit.UnitIndex;
            projectileSpawned.TargetLocation = location;
            projectileSpawned.Duration = duration;
            projectileSpawned.ElapsedDuration = 0.0f;

            OutgoingGameUpdate projectileUpdate = _game.WrapOutputUpdate(OutgoingGameUpdate.Type.ProjectileSpawnedFromUnit, projectileSpawned);
            _game.QueueOutput(projectileUpdate);

            // Tracked so a snapshot during flight can resend the projectile. The coroutine below
            // removes it after its duration.
            _ongoingProjectile.Add(projectileUpdate);

            // Known issue that when delta time doesn't line up with expected 0.02 seconds, its possible to remove an astroid earlier than expected
            _game.StartCoroutine(RemoveOngoingProjectile(projectileUpdate, duration));

            return projectileSpawned.FxId;
        }

        public int SpawnProjectileFromTile(string prefabId, Vector2 sourceLocation, float duration, Vector2 targetLocation, int effectId = -1)
        {
            ProjectileSpawnedFromTile projectileSpawned = new ProjectileSpawnedFromTile();
            projectileSpawned.FxId = CreateId();
            projectileSpawned.PrefabId = prefabId;

            VisualFxSpawnSlot projectileFxSlot = VisualFxSpawnSlot.visualfx_center;
            // Projectiles from a tile always use the center slot.
            projectileSpawned.ProjectileSlot = projectileFxSlot;

            projectileSpawned.SourceLocation = sourceLocation;
            projectileSpawned.TargetLocation = targetLocation;
            projectileSpawned.Duration = duration;
            projectileSpawned.ElapsedDuration = 0.0f;
            projectileSpawned.EffectId = effectId;

            OutgoingGameUpdate projectileUpdate = _game.WrapOutputUpdate(OutgoingGameUpdate.Type.ProjectileSpawnedFromTile, projectileSpawned);
            _game.QueueOutput(projectileUpdate);

            _ongoingProjectile.Add(projectileUpdate);

            _game.StartCoroutine(RemoveOngoingProjectile(projectileUpdate, duration));

            return projectileSpawned.FxId;
        }

        // Remove ongoing projectiles once their duration has passed
        private IEnumerator RemoveOngoingProjectile(OutgoingGameUpdate update, float duration)
        {
            // Waits the projectile's own duration before dropping it. ConstructSnapshot also
            // filters by time in case a snapshot runs near the end.
            yield return new WaitForSeconds(duration);
            _ongoingProjectile.Remove(update);
        }

        //Removing VisualFxRemoved after 30 seconds
        private IEnumerator ClearVisualFx(float duration = 30.0f)
        {
            yield return new WaitForSeconds(duration);
            // Dequeues the oldest entry rather than a specific update. This matches arrival order
            // because every call uses the same delay.
            _visualFxRemoved.Dequeue();
        }

        public List<OutgoingGameUpdate> ConstructSnapshot()
        {
            List<OutgoingGameUpdate> result = new List<OutgoingGameUpdate>();
            // Recent removal updates come first, so a snapshot can also remove effects that have
            // already ended.
            result.AddRange(_visualFxRemoved);

            // Add all projectiles that still have time left
            foreach (OutgoingGameUpdate update in _ongoingProjectile)
            {
                // Elapsed time is measured from the update's GameTime, which is not rebased here.
                // Example: duration 2, spawned at 10, now 11.5 sets ElapsedDuration to 1.5 and the
                // update is included.
                float secondsElapsed = _game.ElapsedSeconds - update.GameTime;
                if (update.ProjectileSpawnedFromUnit.Duration > secondsElapsed)
                {
                    update.ProjectileSpawnedFromUnit.ElapsedDuration = secondsElapsed;
                    result.Add(update);
                }
                else if (update.ProjectileSpawnedFromUnit.Duration < secondsElapsed - (1.0f / _game.UpdatesPerSecond))
                {
                    Logging.LogError(Logging.Category.Game, "Expired projectile update did not get removed. PrefabId:" + update.ProjectileSpawnedFromUnit.PrefabId);
                }
            }

            return result;
        }

        //Allows client to remove fx instead of awaiting a func call
        public void RemoveVisualFx(int fxId)
        {
            // Ids of 0 or below are ignored, so the -1 returned when nothing spawned removes
            // nothing.
            if (fxId > 0)
            {
                VisualFxRemoved visualFxRemvoed = new VisualFxRemoved();
                visualFxRemvoed.FxId = fxId;
                OutgoingGameUpdate visualFxUpdate = _game.WrapOutputUpdate(OutgoingGameUpdate.Type.VisualFxRemoved, visualFxRemvoed);
                _game.QueueOutput(visualFxUpdate);
                _visualFxRemoved.Enqueue(visualFxUpdate);
                _game.StartCoroutine(ClearVisualFx());
            }
        }

        private int CreateId()
        {
            // Returns the current value, then advances the counter, so ids go 1, 2, 3 and so on.
            int temp = _visualId;
            _visualId++;
            return temp;
        }
    }
}
