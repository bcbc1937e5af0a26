/*
 * Holds the tile grid for the current battle map and answers tile lookups for the shared
 * simulation through IMapAdapter. LoadFromText builds the grid by instantiating tile prefabs from
 * a text layout. LoadTilesFromScene builds it by indexing Tile children already placed under this
 * object. Both then create the static SharedMap from Map.Instance, so Awake must run first. Unit
 * moves go through UpdateUnitOccupation, which keeps each tile's occupant and each unit's tile in
 * step and raises MapChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TickShared;

public class Map : MonoBehaviour, IMapAdapter
{
    /// <summary>
    /// Set in Awake, so the last Map to wake is the one used.
    /// </summary>
    public static Map Instance;
    public static SharedMap Shared;
    
    /// <summary>
    /// Null until a load method runs, which is what IsLoaded checks; individual cells may be null
    /// for holes.
    /// </summary>
    private Tile[,] _tiles;

    public Vector2i Size { get; set; }

    public MapPathFinder PathFinder
    {
        get
        {
            return Map.Shared.PathFinder;
        }
    }

    public bool IsLoaded
    {
        get { return _tiles != null; }
    }

    public delegate void MapChangedDelegate();
    public event MapChangedDelegate MapChanged;

    public HashSet<Tile> AllTiles
    {
        get
        {
            return _allTiles;
        }
    }

    /// <summary>
    /// Holds the non-null tiles from either loader; fill tiles created beneath elevated tiles are
    /// not added.
    /// </summary>
    HashSet<Tile> _allTiles = new HashSet<Tile>();

    [SerializeField]
    Tile plainsTile;
    [SerializeField]
    Tile forestTile;
    [SerializeField]
    Tile impassableTile;
    [SerializeField]
    Tile fillTile;
    [SerializeField]
    Tile spiritTile;

    /// <summary>
    /// Returns null outside 0..Size-1 on either axis and for empty cells.
    /// </summary>
    public Tile TileAt(Vector2i coordinates)
    {
        Tile tile = null;
        if (coordinates.X >= 0 && coordinates.X < this.Size.X &&
            coordinates.Y >= 0 && coordinates.Y < this.Size.Y)
        {
            tile = _tiles[coordinates.X, coordinates.Y];
        }
        return tile;
    }

    /// <summary>
    /// Floors the position, so (2.9, 0.1) looks up tile (2, 0).
    /// </summary>
    public Tile TileAt(Vector2 coordinates)
    {
        return TileAt(Vector2iUtility.FloorToInt(coordinates));
    }

    #region IMap Implmentation
    public ITileAdapter SharedTileAt(Vector2i coordinates)
    {
        return TileAt(coordinates);
    }

    public IUnitAdapter SharedUnitAt(Vector2i coordinates)
    {
        Tile tile = TileAt(coordinates);
        if (tile != null)
        {
            return tile.OccupyingUnit;
        }
        return null;
    }
    #endregion

    protected virtual void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Stretches the box collider over the tile's whole column. With elevation 2 the height is 3
    /// tile heights and the centre sits 1.5 heights below the origin, so the box spans from the
    /// origin downward.
    /// </summary>
    private void UpdateTileBoxCollider(Tile tile)
    {
        var tileCollider = tile.collider as BoxCollider;
        if (tileCollider != null)
        {
            tileCollider.size = tileCollider.size.ModifyY((tile.Elevation + 1) * Tile.TileSize.y);
            tileCollider.center = new Vector3(0f, -.5f * tileCollider.size.y, 0f);
        }
    }

    /// <summary>
    /// Expects the width on the first line, the height on the second, then one line per row of
    /// space-separated cells. Text rows run top-down, so in a map 3 high the first row line fills
    /// grid row y = 2.
    /// </summary>
    public void LoadFromText(string text)
    {
        string[] lines = text.Split('\n');
        int sizeX = Convert.ToInt32(lines[0]);
        int sizeY = Convert.ToInt32(lines[1]);
        this.Size = new Vector2i(sizeX, sizeY);
        _tiles = new Tile[sizeX, sizeY];

        for (int x = 0; x < sizeX; ++x)
        {
            for (int y = 0; y < sizeY; ++y)
            {
                string content = lines[y + 2];
                string[] cells = content.Split(' ');
                _tiles[x, sizeY - y - 1] = CreateTile(x, sizeY - y - 1, cells[x]);
                if (_tiles[x, sizeY - y - 1] != null)
                {
                    _allTiles.Add(_tiles[x, sizeY - y - 1]);
                }
            }
        }

        Shared = new SharedMap(Map.Instance);
    }

    /// <summary>
    /// Derives grid positions by rounding each child's world x and z by the tile size, and
    /// elevation from its world y.
    /// </summary>
    public void LoadTilesFromScene()
    {
        Tile[] tiles = transform.GetComponentsInChildren<Tile>();
        Vector2i minPosition = new Vector2i(int.MaxValue, int.MaxValue);
        Vector2i maxPosition = new Vector2i(0, 0);

        if (tiles.Length > 0)
        {
            var tileSize = Tile.TileSize;
            foreach (Tile tile in tiles) 
            {
                var worldPosition = tile.transform.position;
                var position = TilePositionFromWorld(worldPosition);
                minPosition = Vector2i.Min(minPosition, position);
                maxPosition = Vector2i.Max(maxPosition, position);

                int elevation = Mathf.RoundToInt(worldPosition.y / tileSize.y);

                tile.Position = position;
                tile.Elevation = elevation;
                UpdateTileBoxCollider(tile);
                _allTiles.Add(tile);
            }

            // Spans the smallest to the largest position found, inclusive: positions from (0,0) to
            // (9,7) give a 10x8 grid.
            Size = maxPosition - minPosition + Vector2i.One;

            _tiles = new Tile[Size.X, Size.Y];
            foreach (Tile tile in tiles)
            {
                // Where several tiles share one cell, the one with the highest elevation is kept.
                if (_tiles[tile.X, tile.Y] == null || _tiles[tile.X, tile.Y].Elevation < tile.Elevation)
                {
                    _tiles[tile.X, tile.Y] = tile;
                }
            }

            // Created only when at least one tile was found; with no children the map stays
            // unloaded.
            Shared = new SharedMap(Map.Instance);
        }
    }

    /// <summary>
    /// Returns Vector3.zero when the position falls on no tile.
    /// </summary>
    public Vector3 WorldPositionFromTile(Vector2 position)
    {
        Vector3 returnPosition = Vector3.zero;

        Vector2i tilePosition = Vector2iUtility.FloorToInt(position);

        Tile tile = TileAt(tilePosition);
        if (tile != null)
        {
            returnPosition = tile.TileWorldPosition(position);
        }

        return returnPosition;
    }

    /// <summary>
    /// Rounds rather than floors, so a tile placed at 0.6 tile widths along world x maps to column
    /// 1.
    /// </summary>
    public Vector2i TilePositionFromWorld(Vector3 position)
    {
        Vector3 tileSize = Tile.TileSize;
        return Vector2iUtility.RoundToInt(new Vector2(position.x / tileSize.x, position.z / tileSize.z));
    }

    public void MoveUnit(Attributes unit, Vector2i targetPosition)
    {
        Tile targetTile = TileAt(targetPosition);
        UpdateUnitOccupation(unit, targetTile);
    }

    /// <summary>
    /// Clears the old tile before claiming the new one, so a unit never occupies two tiles; passing
    /// null removes the unit from the map. MapChanged fires even when the tile is unchanged.
    /// </summary>
    private void UpdateUnitOccupation(Attributes unit, Tile targetTile)
    {
        if (unit.Tile != targetTile)
        {
            if (unit.Tile != null)
            {
                unit.Tile.UpdateOccupyingUnit(null);
            }
            if (targetTile != null)
            {
                targetTile.UpdateOccupyingUnit(unit);
            }
            unit.UpdateTile(targetTile);
        }

        // this might get double called sometimes, but more likely is it will be half-frame out of date otherwise
        if (MapChanged != null)
        {
            MapChanged();
        }
    }

    public void RemoveUnit(Attributes unit)
    {
        UpdateUnitOccupation(unit, null);
    }

    public void SignalMapChanged()
    {
        if (MapChanged != null)
        {
            MapChanged();
        }
    }

    /// <summary>
    /// Cell text is a type letter followed by a single elevation digit: "F2" gives a forest tile at
    /// elevation 2 plus fill tiles at elevations 0 and 1 beneath it. '-' marks a hole, and unknown
    /// letters are logged and also leave a hole.
    /// </summary>
    private Tile CreateTile(int x, int y, string tileText)
    {
        Tile tilePrefab;
        switch (tileText[0])
        {
            case 'P':
                tilePrefab = plainsTile;
                break;
            case 'F':
                tilePrefab = forestTile;
                break;
            case 'I':
                tilePrefab = impassableTile;
                break;
            case 'S':
                tilePrefab = spiritTile;
                break;
            case '-':
                return null;
            default:
                Debug.LogError("Invalid tile type when parsing map: " + tileText[0]);
                return null;
        }

        int elevation = Convert.ToInt32(tileText[1].ToString());
        Tile tile = Instantiate(tilePrefab) as Tile;
        tile.X = x;
        tile.Y = y;
        tile.Elevation = elevation;
        tile.transform.parent = transform;
        tile.PlaceTileInWorld();
        UpdateTileBoxCollider(tile);


        for (int i = 0; i < elevation; i++ )
        {
            Tile fillTileInstance = Instantiate(fillTile) as Tile;
            fillTileInstance.X = x;
            fillTileInstance.Y = y;
            fillTileInstance.Elevation = i;
            fillTileInstance.transform.parent = transform;
            fillTileInstance.PlaceTileInWorld();
        }

        return tile;
    }
}
