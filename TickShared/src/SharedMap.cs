/*
 * Wraps a map adapter for shared game logic, owns a path finder built over this map, and resolves
 * each tile's four orthogonal neighbours. GetAdjacentTiles looks the neighbours up through the
 * adapter once per tile and stores the list on the tile, so later calls reuse it.
 */
using System.Collections.Generic;

namespace TickShared
{
    public class SharedMap
    {
        /// <summary>
        /// Matched exactly against a tile's effect names in Targetability.CanTargetTile, which
        /// refuses any tile that carries it.
        /// </summary>
        public const string kRespawnEffectName = "respawningtileeffect";
        public const string kRespawnProtectionEffectName = "respawnprotectioneffect";
        public const string kScurryProtectionEffectName = "scurryhideeffect";

        /// <summary>
        /// These offsets are ordered for clockwise checking
        /// </summary>
        public static readonly Vector2i[] kAdjacentOffsets =
                                                             {
                                                                 new Vector2i(-1, 0),
                                                                 new Vector2i(0, -1),
                                                                 new Vector2i(1, 0),
                                                                 new Vector2i(0, 1),
                                                             };

        private IMapAdapter _adapter;

        public SharedMap(IMapAdapter adapter)
        {
            _adapter = adapter;
            PathFinder = new MapPathFinder(this);
        }

        public IMapAdapter Adapter
        {
            get { return _adapter; }
        }

        /// <summary>
        /// Returns null for a null tile. On first use it builds the list in kAdjacentOffsets order
        /// and skips positions with no tile, so a corner tile gets two entries. It then caches the
        /// list on the tile, and this method never rebuilds it.
        /// </summary>
        public List<ITileAdapter> GetAdjacentTiles(ITileAdapter tile)
        {
            List<ITileAdapter> adjacentTiles = null;
            if (tile != null)
            {
                adjacentTiles = tile.AdjacentTiles;
                if (adjacentTiles == null)
                {
                    adjacentTiles = new List<ITileAdapter>();
                    Vector2i location = tile.Position;
                    foreach (Vector2i offset in kAdjacentOffsets)
                    {
                        ITileAdapter adjTile = Adapter.SharedTileAt(location + offset);
                        if (adjTile != null)
                        {
                            adjacentTiles.Add(adjTile);
                        }
                    }
                    tile.AdjacentTiles = adjacentTiles;
                }
            }
            return adjacentTiles;
        }

        public MapPathFinder PathFinder;
    }
}
