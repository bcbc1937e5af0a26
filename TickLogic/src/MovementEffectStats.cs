/*
 * Configuration for MovementEffect: animation, timing, push direction, pathing rule and the named
 * effects for start, each tile, finish, plant occupation and collisions. It also builds the push
 * or teleport path and predicts which effects a blocked move produces. It expands every named
 * effect into the full stats tree.
 */
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public class MovementEffectStats : EffectStats
    {
        public struct PushTarget
        {
            public Tile MovedUnitTile;//The tile of the unit who is being moved (target tile for moving self, source tile for being moved)
            public Tile DestinationTile;
            public Tile MoverUnitTile;//The tile for the unit doing the moving (source tile for moving self, target tile for being moved)
        }

        public bool SendTextEvent;
        public Animation Animation;
        public Vector2i PushDirection;
        public Targetability.PathingDelegate PathingDelegate;
        public string[] CollisionWithUnitOnBlockEffects = new string[]{};
        /// <summary>
        /// Passed to Unit.Occupy on each step.
        /// </summary>
        public bool SendBlockedEvent = true;
        public string[] CollisionWithMovementNotAllowed = new string[]{};
        public string[] EffectsToApplyOnPlantOccupation = new string[]{};
        public string[] EffectsToApplyOnMoveStart = new string[]{};
        public string[] EffectsToApplyOnMoveTile = new string[]{};
        public string[] EffectsToApplyOnMoveFinish = new string[]{};
        public bool MoveSelf;
        /// <summary>
        /// Divided by the source unit's Speed in MovementEffect.
        /// </summary>
        public float SecondsPerTile;
        /// <summary>
        /// Zero or less skips the wait before the first step.
        /// </summary>
        public float MovementStartDelay = 0;

        /// <summary>
        /// With recursive set, base results and start effects at targetTile come first. If
        /// targetTile is null or the pathing rule refuses the move from sourceTile,
        /// CollisionWithMovementNotAllowed is applied at sourceUnit's tile. When a target tile
        /// exists, CollisionWithUnitOnBlockEffects is also applied at targetTile.
        /// </summary>
        public override void EffectStatsToApply(List<Pair<Tile, EffectStats>> result, Map map, Unit sourceUnit,
            Tile sourceTile, Tile targetTile, bool recursive)
        {
            if (recursive)
            {
                base.EffectStatsToApply(result, map, sourceUnit, sourceTile, targetTile, recursive);
                if (EffectsToApplyOnMoveStart != null && EffectsToApplyOnMoveStart.Length > 0)
                    EffectStatsToApplyFromNames(result, EffectsToApplyOnMoveStart, map, sourceUnit, targetTile, targetTile, true);
            }

            // Stays empty when the move is allowed, so no collision effects are added.
            string[] effects = new string[] { };
            if (targetTile == null || !Targetability.GetPathing(PathingDelegate).Invoke(sourceTile, targetTile, false))
            {
                effects = CollisionWithMovementNotAllowed;
                if (targetTile != null && CollisionWithUnitOnBlockEffects != null && CollisionWithUnitOnBlockEffects.Length > 0)
                {
                    EffectStatsToApplyFromNames(result, CollisionWithUnitOnBlockEffects, map, sourceUnit, sourceTile, targetTile);
                }
            }
            if (effects != null && effects.Length > 0)
            {
                EffectStatsToApplyFromNames(result, effects, map, sourceUnit, sourceTile, sourceUnit.Tile);
            }
        }

        /// <summary>
        /// Builds a path that starts at the moved unit's tile (targetTile). Its direction runs from
        /// the mover (sourceTile) toward that tile, rotated by PushDirection. The loop includes
        /// both 0 and Magnitude, so a magnitude of 2 yields three positions: the start, one step
        /// and two steps. Either tile missing yields an empty path.
        /// </summary>
        public List<Vector2i> GetPushPath(Map map, Tile sourceTile, Tile targetTile, Vector2i commandPosition)
        {
            List<Vector2i> path = new List<Vector2i>();
            Tile startTile = targetTile;
            Tile endTile = sourceTile;
            if (startTile != null && endTile != null)
            {
                Vector2i startLocation = startTile.Position;
                Vector2i endLocation = endTile.Position;

                Vector2i pushVector = Vector2i.CompassRotated((startLocation - endLocation).Unitize, PushDirection);
                // When a unit pushes itself both tiles match, so the direction comes from the
                // command position instead, unless that is NegativeOne.
                if (startLocation == endLocation && commandPosition != Vector2i.NegativeOne)
                {
                    pushVector = Vector2i.CompassRotated((commandPosition - startLocation).Unitize, PushDirection);
                }
                Vector2i pushVectorUnit = pushVector.Unitize;
                for (int step = 0; step <= pushVector.Magnitude; step++)
                {
                    path.Add(startLocation + (pushVectorUnit * step));
                }
            }
            return path;
        }

        /// <summary>
        /// Two entries, so MovementEffect makes a single step straight from the source to the
        /// target.
        /// </summary>
        public List<Vector2i> GetTeleportPath(Vector2i sourceLocation, Vector2i targetLocation)
        {
            return new List<Vector2i> { sourceLocation, targetLocation };
        }

        /// <summary>
        /// Returns this object followed by the expanded trees of collision-not-allowed,
        /// unit-on-block, start, finish, per-tile and plant-occupation effects, in that order.
        /// </summary>
        public override List<EffectStats> ListOfEffectStatsWithChildren()
        {
            List<EffectStats> result = new List<EffectStats>();
            result.Add(this);
            foreach (string effectName in CollisionWithMovementNotAllowed)
            {
                EffectStats stats =
                    GameDatabase.Instance.SerializedDataWithName<EffectStats>(effectName);
                result.AddRange(stats.ListOfEffectStatsWithChildren());
            }
            foreach (string effectName in CollisionWithUnitOnBlockEffects)
            {
                EffectStats stats =
                    GameDatabase.Instance.SerializedDataWithName<EffectStats>(effectName);
                result.AddRange(stats.ListOfEffectStatsWithChildren());
            }
            foreach (string effectName in EffectsToApplyOnMoveStart)
            {
                EffectStats stats = GameDatabase.Instance.SerializedDataWithName<EffectStats>(effectName);
                result.AddRange(stats.ListOfEffectStatsWithChildren());
            }
            foreach (string effectName in EffectsToApplyOnMoveFinish)
            {
                EffectStats stats = GameDatabase.Instance.SerializedDataWithName<EffectStats>(effectName);
                result.AddRange(stats.ListOfEffectStatsWithChildren());
            }
            foreach (string effectName in EffectsToApplyOnMoveTile)
            {
                EffectStats stats = GameDatabase.Instance.SerializedDataWithName<EffectStats>(effectName);
                result.AddRange(stats.ListOfEffectStatsWithChildren());
            }
            foreach (string effectName in EffectsToApplyOnPlantOccupation)
            {
                EffectStats stats = GameDatabase.Instance.SerializedDataWithName<EffectStats> (effectName);
                result.AddRange(stats.ListOfEffectStatsWithChildren ());
            }

            return result;
        }
    }
}
