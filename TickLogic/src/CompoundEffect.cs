/*
 * Applies a group of child effects around a tile after an optional delay. CompoundEffectStats
 * turns its child effect names and tile offsets into tile and stats pairs. The offsets are centred
 * on the target or source tile and rotated to face from the source towards the target.
 * CompoundEffect then creates and applies one effect per pair. Damage aimed at a tough tile that
 * holds an ally is handed to the tile instead. The stats are cached by SetSerializedData, which
 * must run before any apply.
 */
using TickShared;
using System.Collections.Generic;
using System.Collections;

namespace TickLogic
{
  
    public class CompoundEffect : TileEffect
	{
		private CompoundEffectStats _stats;

		public CompoundEffect()
		{
		}

        protected override void PerformApplyEffect(Tile target, int applyCount, float ticksElapsed, float deltaTick)
        {
            StartCoroutine(ApplyEffectsAfterDelay(_stats.DelaySeconds, target));
        }

        private IEnumerator ApplyEffectsAfterDelay(float duration, Tile target)
        {
            // When the delay is zero or negative, no wait is made.
            if (duration > 0.0f)
            {
                yield return new WaitForSeconds(duration);
            }
            List<Pair<Tile, EffectStats>> effectsToApply = new List<Pair<Tile, EffectStats>>();
            // Passing false means each pair holds a direct child's stats rather than its
            // descendants. Source.Tile is used as the source tile.
            _stats.EffectStatsToApply(effectsToApply, Game.Map, this.Source, this.Source.Tile, target, false);
            foreach (Pair<Tile, EffectStats> pair in effectsToApply)
            {
                Effect effect = Effect.CreateInstance(Game, this.Source, SourceAbility, pair.Second);
                // The targetability from the stats overrides the one the effect would otherwise
                // take from SourceAbility.
                effect.Targetablity = _stats.Targetability;
                
                Unit targetUnit = pair.First.OccupyingUnit;
                DamageEffectStats damageEffectStats = pair.Second as DamageEffectStats;
                     
                // Only damage that can hit tough tiles, on a ToughTileEffect tile whose unit
                // belongs to the source's player, takes this branch. The effect is passed to the
                // tile's EffectApplied coroutine and Apply is not called on it.
                if (pair.First.HasEffectOfType(typeof(ToughTileEffect)) &&
                    damageEffectStats != null && damageEffectStats.CanDamageToughTileEffects &&
                    targetUnit != null && targetUnit.PlayerId == Source.PlayerId)
                {
                    StartCoroutine(pair.First.EffectApplied(effect));
                }
                else
                {
                    effect.Apply(pair.First);
                }
            }
            yield break;
        }

        protected override void SetSerializedData (SerializedData serializedObject)
		{
			base.SetSerializedData (serializedObject);
			_stats = (CompoundEffectStats)Stats;
		}
	}

	public class CompoundEffectStats : TileEffectStats
	{
        public enum ApplyTarget
        {
            Target,
            Self
        }

        public Vector2i[] TileOffsets;
        public string[] effectNames;
        public Targetability Targetability = new Targetability();

        public float DelaySeconds;

        public ApplyTarget Target;

        /// <summary>
        /// Recusively returns a List containing references to all effect stats 
        /// connected with this Effect instance
        /// </summary>
        /// <returns>The list of effect stats references.</returns>
        public override List<EffectStats> ListOfEffectStatsWithChildren()
        {
            List<EffectStats> result = new List<EffectStats>();

            result.Add(this);

            // Builds a depth-first list: this stats object first, then each child's own list in
            // name order. A name that repeats adds its subtree again.
            foreach(string effectName in effectNames)
            {
                EffectStats childEffectStats = GameDatabase.Instance.SerializedDataWithName<EffectStats>(effectName);
                result.AddRange(childEffectStats.ListOfEffectStatsWithChildren());
            }

            return result;
        }

        public override void EffectStatsToApply(
            List<Pair<Tile, EffectStats>> result,
            Map map,
            Unit sourceUnit,
            Tile sourceTile,
            Tile targetTile,
            bool recursive)
		{
            // In recursive mode, the base class's entries are added before the children's entries.
            if (recursive)
            {
                base.EffectStatsToApply(result, map, sourceUnit, sourceTile, targetTile, recursive);
            }

            foreach (string effectName in effectNames)
            {
                EffectStats childEffectStats = GameDatabase.Instance.SerializedDataWithName<EffectStats>(effectName);
                if (childEffectStats == null)
                {
                    Logging.LogError(Logging.Category.Resource, string.Format("Missing effect stats for {0}", effectName));
                    // Returning here also skips any remaining names. Entries already added stay in
                    // the result.
                    return;
                }
                // When no source tile is given and the source unit is alive, the unit's tile is
                // used.
                if (sourceUnit != null && !sourceUnit.IsDead && sourceTile == null)
                {
                    sourceTile = sourceUnit.Tile;
                }

                Tile center = targetTile;
                switch (Target)
                {
                    case ApplyTarget.Target:
                        center = targetTile;
                        break;

                    case ApplyTarget.Self:
                        center = sourceTile;
                        break;
                }
                
                // The direction always comes from the target tile, even when the centre is Self.
                Vector2i offsetDirection = GetTargetDirection(targetTile.Position, sourceTile);

                foreach (Vector2i tileOffset in TileOffsets)
                {
                    Vector2i rotatedOffset = Vector2i.CompassRotated(offsetDirection, tileOffset);
                    if (center != null)
                    {
                        Tile tile = map.TileAt(center.Position + rotatedOffset);
                        // A tile counts only if it exists on the map and the source unit can
                        // target it under this Targetability.
                        if (tile != null && sourceUnit.CanTargetTile(tile, Targetability) == Targetability.TargetResult.Valid)
                        {
                            if (recursive)
                            {
                                // In recursive mode, each child expands in turn from the offset
                                // tile, which becomes that child's target tile.
                                childEffectStats.EffectStatsToApply(result, map, sourceUnit, sourceTile, tile, recursive);
                            }
                            else
                            {
                                result.Add(new Pair<Tile, EffectStats>(tile, childEffectStats));
                            }
                        }
                    }
                }
            }
		}

        public Vector2i GetTargetDirection(Vector2i targetPosition, Tile sourceTile)
        {
            // Stays zero when there is no source tile.
            Vector2i direction = Vector2i.Zero;

            if (sourceTile != null)
            {
                direction = (targetPosition - sourceTile.Position).Unitize;
            }

            // A diagonal direction keeps only X, so (1,-1) becomes (1,0). A zero direction becomes
            // (0,1), which gives the rotation a fixed default.
            if (direction.X != 0 && direction.Y != 0)
            {
                direction.Y = 0;
            }
            else if (direction.X == 0 && direction.Y == 0)
            {
                direction.Y = 1;
            }
            
            return direction;
        }
    }
}
