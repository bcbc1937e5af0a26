/*
 * Applies a row of effects to a tile, then after a delay hops to an adjacent tile and applies the
 * next row, until the rows run out or no tile qualifies. PerformApplyEffect resets the shared
 * state and makes the first call to ApplyEffects. ApplyEffects and the Bounce coroutine then call
 * each other, one row per hop. _bounceCount picks the row and counts hops, and _previousTargets
 * keeps hit tiles out of the first two target tiers.
 */
using System.Collections;
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public class ChainEffect : TileEffect
    {
        private ChainEffectStats _stats;
        /// <summary>
        /// Tiles already hit in this chain. They are excluded from the primary and secondary tiers
        /// but can still land in the tertiary tier.
        /// </summary>
        private List<Tile> _previousTargets;
        private int _bounceCount;

        protected override void PerformApplyEffect(Tile tile, int applyCount, float ticksElapsed, float deltaTick)
        {
            // Initialize
            _bounceCount = 0;
            _previousTargets = new List<Tile>();
            ApplyEffects(tile);
        }

        private void ApplyEffects(Tile targetTile)
        {
            // Row _bounceCount holds this hop's effects. Each name creates a fresh Effect
            // instance, owned by this chain's Source and SourceAbility.
            foreach (string effect in _stats.ChainEffects[_bounceCount])
            {
                Effect ef = Effect.CreateInstance(Game, Source, SourceAbility, effect);

                Unit occupyingUnit = targetTile.OccupyingUnit;
                DamageEffectStats datamageEffectStats = ef.Stats as DamageEffectStats;
                // A damaging effect that can hit tough tiles, landing on a tough tile whose
                // occupant belongs to the source's player, is only reported to the tile through
                // EffectApplied. That lets the tile lose toughness while the allied unit is not
                // hit.
                if (targetTile.HasEffectOfType(typeof(ToughTileEffect)) && datamageEffectStats != null 
                    && datamageEffectStats.CanDamageToughTileEffects && occupyingUnit != null 
                    && occupyingUnit.PlayerId == Source.PlayerId)
                {
                    StartCoroutine(targetTile.EffectApplied(ef));
                    continue;
                }

                ef.Apply(targetTile);
            }
            // The counter is raised before the check. With 3 rows, the first application leaves 1
            // < 3 and bounces, and the third leaves 3 and stops.
            ++_bounceCount;
            _previousTargets.Add(targetTile);
            if (_bounceCount < _stats.ChainEffects.Length)
            {
                StartCoroutine(Bounce(targetTile));
            }
        }

        private IEnumerator Bounce(Tile position)
        {
            yield return new WaitForSeconds(_stats.BounceDelay);
            List<Tile> primaryBounceTargets = new List<Tile>();
            List<Tile> secondaryBounceTargets = new List<Tile>();
            List<Tile> tertiaryBounceTargets = new List<Tile>();

            // Primary tier: unhit tiles holding a non-invulnerable unit. Secondary tier: unhit
            // tiles with an invulnerable occupant and a PlantEffect. Tertiary tier: tiles with a
            // PlantEffect that are either already hit or empty. Every tier needs the source to be
            // able to target the tile.
            foreach (Vector2i offset in SharedMap.kAdjacentOffsets)
            {
                var targetedTile = Game.Map.TileAt(position.Position + offset);
                if (targetedTile != null
                     && Source.CanTargetTile(targetedTile, _stats.Targetability) == Targetability.TargetResult.Valid)
                {
                    if (!_previousTargets.Contains(targetedTile) && targetedTile.OccupyingUnit != null)
                    {
                        if (!targetedTile.OccupyingUnit.PersistentEffects.Exists(obj => obj is InvulnerableEffect))
                        {
                            primaryBounceTargets.Add(targetedTile);
                        }
                        else if (targetedTile.HasEffectOfType(typeof(PlantEffect)))
                        {
                            secondaryBounceTargets.Add(targetedTile);
                        }
                    }
                    else if (targetedTile.HasEffectOfType(typeof(PlantEffect)))
                    {
                        tertiaryBounceTargets.Add(targetedTile);
                    }
                }
            }

            // Picks at random from the first tier that is not empty. If all three are empty, the
            // chain ends with no further hop.
            if (primaryBounceTargets.Count > 0)
            {
                ApplyEffects(primaryBounceTargets[Game.RandomRange(0, primaryBounceTargets.Count)]);
            }
            else if (secondaryBounceTargets.Count > 0)
            {
                ApplyEffects(secondaryBounceTargets[Game.RandomRange(0, secondaryBounceTargets.Count)]);
            }
            else if (tertiaryBounceTargets.Count > 0)
            {
                ApplyEffects(tertiaryBounceTargets[Game.RandomRange(0, tertiaryBounceTargets.Count)]);
            }
        }

        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);
            _stats = (ChainEffectStats) Stats;
        }
    }
}
