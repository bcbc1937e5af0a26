/*
 * Compound effect stats that redirect the target: the effects are expanded around the tile
 * DirectionScale steps from the source unit, toward the chosen target.
 */
using System.Collections.Generic;
using UnityEngine;
using TickShared;

namespace TickLogic {
    public class DirectionalCompoundEffectStats : CompoundEffectStats
    {
        public int DirectionScale = 1;
        public DirectionalCompoundEffectStats() : base() { }


        public override void EffectStatsToApply(
            List<Pair<Tile, EffectStats>> result,
            Map map,
            Unit sourceUnit,
            Tile sourceTile,
            Tile targetTile,
            bool recursive = false)
        {
            // Adds nothing unless there is a source unit standing on a tile and a target tile.
            if(sourceUnit != null && sourceUnit.Tile != null && targetTile != null) {
                // For example, if Unitize turns an offset of (3, 0) into (1, 0), a DirectionScale
                // of 2 aims at the tile two steps right of the source unit.
                var unit = (targetTile.Position - sourceUnit.TilePosition).Unitize * DirectionScale;
                targetTile = map.TileAt(sourceUnit.TilePosition + unit);
                base.EffectStatsToApply(result, map, sourceUnit, sourceTile, targetTile, recursive);
            }
        }
    }
}
