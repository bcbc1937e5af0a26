/*
 * Keeps configured effects on a tile while units come and go. On activation, and again on every
 * occupant change, it creates each configured effect and applies it to the tile, with the tile as
 * owner. On deactivation it stops listening and removes effects with those names from whichever
 * unit then stands on the tile.
 */
using System;
using TickShared;

namespace TickLogic
{
    public class PersistentPassiveTileEffect :
        TileEffect
    {
        PersistentPassiveTileEffectStats _stats;
        /// <summary>
        /// Tile this effect sits on; ApplyWhileOccupiedEffects always applies to it, whatever tile
        /// the event passes.
        /// </summary>
        Tile _tile;

        public PersistentPassiveTileEffect()
        { }

        protected override void Activate(Tile target)
        {
            base.Activate(target);

            _tile = target;

            if (_tile.OccupyingUnit != null)
            {
                ApplyWhileOccupiedEffects(target);
            }

            // The handler runs on every occupant change, whether a unit arrives or leaves.
            target.OccupyingUnitUpdated += ApplyWhileOccupiedEffects;
        }

        protected override void Deactivate(Tile tile)
        {
            base.Deactivate(tile);

            tile.OccupyingUnitUpdated -= ApplyWhileOccupiedEffects;

            // Removal is by name and only from the current occupant; an empty tile gets nothing
            // removed.
            foreach (String effectName in _stats.EffectsToApplyWhileOccupied)
            {
                if (tile.OccupyingUnit != null)
                {
                    tile.OccupyingUnit.RemovePersistentEffect(effectName);
                }
            }
        }

        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);

            _stats = (PersistentPassiveTileEffectStats)Stats;
        }

        void ApplyWhileOccupiedEffects(Tile target)
        {
            foreach (String effectName in _stats.EffectsToApplyWhileOccupied)
            {
                Effect effect = Effect.CreateInstance(Game, Source, SourceAbility, effectName);
                effect.Owner = _tile;
                effect.Apply(_tile);
            }
        }
    }
}
