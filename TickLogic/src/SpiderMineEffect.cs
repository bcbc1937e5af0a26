/*
 * A landmine that arms one tick after placement and then fires at a neighbouring unit. Once armed,
 * it watches every adjacent tile. An occupant present at arming, or arriving later, starts LockOn.
 * LockOn stops all watching, clears the mine, plays a projectile toward the chosen unit and
 * explodes at that unit's tile when the flight ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public class SpiderMineEffect :
		LandmineEffect
	{
        /// <summary>
        /// Arming delay in ticks; at 0.5 seconds per tick the mine arms after 0.5 seconds.
        /// </summary>
        public const float kTicksToArm = 1;

        List<Tile> _adjacentTiles;

        public SpiderMineEffect()
        {}

        protected override void Activate(Tile target)
        {
            base.Activate(target);

            // Neighbours are taken once, at placement, and reused by arming, lock-on and
            // Deactivate.
            _adjacentTiles = Game.Map.GetAdjacentTiles(target);

            StartCoroutine(ArmMine(kTicksToArm));
        }

        private IEnumerator ArmMine(float armingTime)
        {
            float duration = Game.SecondsPerTick * armingTime;
            yield return new WaitForSeconds(duration);

            // Arming is skipped when _isActive is false, leaving no subscriptions behind.
            if (_isActive)
            {
                bool hasNeighbors = false;
                foreach (Tile tile in _adjacentTiles)
                {
                    tile.OccupyingUnitUpdated += HandleOccupyingUnitUpdated;
                    if (tile.OccupyingUnit != null)
                    {
                        hasNeighbors = true;
                    }
                }

                // Units already next to the mine at arming raise no update event, so lock-on is
                // started directly.
                if (hasNeighbors)
                {
                    StartCoroutine(LockOn());
                }
            }
        }

        protected override void Deactivate(Tile target)
        {
            base.Deactivate(target);

            // A cleared mine stops listening to its neighbours, so it cannot lock on later. A mine
            // that goes off as it is placed is cleared before its neighbours are known.
            if (_adjacentTiles != null)
            {
                foreach (Tile tile in _adjacentTiles)
                {
                    tile.OccupyingUnitUpdated -= HandleOccupyingUnitUpdated;
                }
            }
        }

        private void HandleOccupyingUnitUpdated(Tile tile)
        {
            // Arrivals start lock-on; departures, which leave a null occupant, are ignored.
            if (tile.OccupyingUnit != null)
            {
                StartCoroutine(LockOn());
            }
        }

        IEnumerator LockOn()
        {
            Unit target = null;
            // Every subscription is dropped during this scan, so later arrivals do not start
            // another lock-on.
            foreach (Tile tile in _adjacentTiles)
            {
                tile.OccupyingUnitUpdated -= HandleOccupyingUnitUpdated;

                Unit checkUnit = tile.OccupyingUnit;
                if (tile.OccupyingUnit != null)
                {
                    // Takes the first occupant, then prefers a unit of another player over one of
                    // the mine's own player, and among such units the one with lower health.
                    // Example: own unit at 50, enemy at 80, enemy at 30 ends on the 30-health
                    // enemy.
                    if (target == null)
                    {
                        target = tile.OccupyingUnit;
                    }
                    else if ((checkUnit.PlayerId != Source.PlayerId && target.PlayerId == Source.PlayerId) ||
                        ((checkUnit.PlayerId != Source.PlayerId) && checkUnit.Health < target.Health))
                    {
                        target = tile.OccupyingUnit;
                    }
                }
            }

            // The target's tile is captured before the mine clears, as the landing point if the
            // unit has no tile at impact.
            Tile lastTile = target.Tile;
            CanExplode = false;
            Clear();

            ProjectileAbilityStats projectileStats = SourceAbility.Stats as ProjectileAbilityStats;
            float distance = Vector2.Distance(((Tile)Target).TileCenterPosition, lastTile.TileCenterPosition);
            // Flight time comes from the source ability's projectile stats and the distance from
            // the mine's tile to the target.
            float duration = projectileStats.ComputedApplyEffectDelaySeconds(distance);
            Game.VisualFxManager.SpawnProjectileFromTile(projectileStats.ProjectileObjectId, ((Tile)Target).TileCenterPosition, duration, lastTile.TileCenterPosition, -1);
            yield return new WaitForSeconds(duration);

            // Otherwise the explosion follows the unit to the tile it occupies when the projectile
            // arrives.
            if (target.Tile != null)
            {
                lastTile = target.Tile;
            }

            Explode(lastTile);
        }
	}
}
