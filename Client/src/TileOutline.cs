/*
 * Shows the border pieces of one tile so that a set of tiles is drawn as one outlined region.
 * Awake collects four edge and four corner child objects in the same order as the two neighbor
 * offset tables. UpdateOutline switches each piece on or off by testing the matching neighbor
 * against the tile set and, for corners, by comparing the elevations of map tiles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TickShared;

public class TileOutline : MonoBehaviour
{
    GameObject[] _edges;
    GameObject[] _corners;

    /// <summary>
    /// Order must match _edges from Awake: +Z, +X, -Z, -X, where an offset's Y component is the Z
    /// direction.
    /// </summary>
    static readonly Vector2i[] kEdgeNeighbors = new[] { new Vector2i(0, 1), new Vector2i(1, 0), new Vector2i(0, -1), new Vector2i(-1, 0) };
    /// <summary>
    /// Order must match _corners: (-X,+Z), (+X,+Z), (+X,-Z), (-X,-Z).
    /// </summary>
    static readonly Vector2i[] kCornerNeighbors = new[] { new Vector2i(-1, 1), new Vector2i(1, 1), new Vector2i(1, -1), new Vector2i(-1, -1) };

    public void UpdateOutline(Vector2i location, ICollection<Vector2i> potentialTiles)
    {
        bool selfExists = potentialTiles.Contains(location);
        for (int i = 0; i < kEdgeNeighbors.Length; i++)
        {
            // An edge shows only when this tile is in the set and the neighbor across that side is
            // not; for example, the +X edge shows when location+(1,0) is missing.
            _edges[i].SetActive(selfExists && !potentialTiles.Contains(location + kEdgeNeighbors[i]));
        }
        for (int i = 0; i < kCornerNeighbors.Length; i++)
        {
            bool required = selfExists && !potentialTiles.Contains(location + kCornerNeighbors[i]);
            if (required)
            {
                // tile corner is not required if there is high ground that shares a side with our tile
                Vector2i sharedNeighborX = location + new Vector2i(kCornerNeighbors[i].X, 0);
                Vector2i sharedNeighborZ = location + new Vector2i(0, kCornerNeighbors[i].Y);
                Tile ourTile = Map.Instance.TileAt(location);
                Tile neighborTileX = Map.Instance.TileAt(sharedNeighborX);
                Tile neighborTileZ = Map.Instance.TileAt(sharedNeighborZ);
                // The corner stays on only if our tile and both side-sharing tiles exist and all
                // three have one elevation; a missing tile or any height difference turns it off.
                required = (ourTile != null && neighborTileX != null && neighborTileZ != null &&
                            neighborTileX.Elevation == neighborTileZ.Elevation && 
                            neighborTileX.Elevation == ourTile.Elevation);
            }
            _corners[i].SetActive(required);
        }
    }

    public void DisableOutline()
    {
        Array.ForEach(_edges, obj => obj.SetActive(false));
        Array.ForEach(_corners, obj => obj.SetActive(false));
    }

    protected virtual void Awake()
    {
        // The children are looked up by name, so the prefab must contain these exact names.
        _edges = new[] { transform.FindChild("PosZ").gameObject, transform.FindChild("PosX").gameObject,
                         transform.FindChild("NegZ").gameObject, transform.FindChild("NegX").gameObject };
        _corners = new[] { transform.FindChild("PosZ_NegX").gameObject, transform.FindChild("PosZ_PosX").gameObject,
                           transform.FindChild("NegZ_PosX").gameObject, transform.FindChild("NegZ_NegX").gameObject };
    }
}
