/*
 * Represents one map cell as a scene object holding grid position, elevation, the unit standing on
 * it and the logic effects applied to it, exposed through the shared adapter interfaces. Grid
 * coordinates map to world space at TileSize per cell, with elevation stacking along y.
 * TileWorldPosition and ClosestTileBorder work in tile units, where this tile covers X to X+1 and
 * Y to Y+1. Awake builds the effect list and the overlay and outline children, so the effect
 * methods and TileWorldPosition depend on it having run; Start adds a stencil child only when the
 * tint render texture is off. Adding or removing an effect signals a map change.
 */
using TickShared;
using System.Collections.Generic;
using UnityEngine;

public class Tile : MonoBehaviour, ITileAdapter, ILogicEffectReceiver {
    public enum TerrainType {
        Plains,
        Forest,
        Road,
        Swamp,
        Water,
        Impassable,
        SpiritBuff,
    }

    public delegate void UpdateDelegate();
    public event UpdateDelegate OccupyingUnitUpdated;

    #region Properties
    public int X {
        get { return _position.X; }
        set { _position.X = value; }
    }
    public int Y {
        get { return _position.Y; }
        set { _position.Y = value; }
    }
    public Vector2i Position {
        get { return _position; }
        set { _position = value; }
    }
    public List<ITileAdapter> AdjacentTiles { get; set; }
    public Vector2 TileCenterPosition {
        get {
            // Adds half a cell to reach the middle, e.g. tile (3, 5) gives (3.5, 5.5).
            return Vector2iUtility.ConvertToVector2(Position) + new Vector2(.5f, .5f);
        }
    }
    public Vector3 TileCenterWorldPosition {
        get {
            return TileWorldPosition(TileCenterPosition);
        }
    }
    public int Elevation {
        get { return _elevation; }
        set { _elevation = value; }
    }
    public Attributes OccupyingUnit {
        get { return _occupyingUnit; }
    }
    public IUnitAdapter OccupyingSharedUnit {
        get { return _occupyingUnit; }
    }
    public float TotalEffectBias { get { return 0f; } }
    public bool IsPassable {
        get {
            // Any effect whose ClientStats marks it Impassable blocks the tile; effects without
            // ClientStats are skipped, and a tile with no effects is passable.
            foreach (var effect in _logicEffects) {
                if (effect.ClientStats != null && effect.ClientStats.Impassable) {
                    return false;
                }
            }
            return true;
        }
    }
    #endregion

    #region Fields

    public static readonly Vector3 TileSize = new Vector3(2.7f, 0.72f, 2.7f);

    public TerrainType Type;
    public int SpawnLocationPlayerId = -1;
    public bool IsTargetable = true;
    public List<string> TileEffectNames;
    
    private const string kTileOverlayPath = "UI/TileOverlay";
    private const string kTileOverlayStencilPath = "UI/TileOverlayStencil";
    private const string kTileOutlinePath = "UI/TileOutline";

    private TileOutline _tileOutline;
    private TileOverlay _tileOverlay;
    private GameObject _tileStencil;
    
    private Vector2i _position;
    private int _elevation;
    private Attributes _occupyingUnit;
    private List<LogicEffect> _logicEffects;

    private Transform _thisTransform;
    #endregion

    #region Accessors
    public TileOutline Outline {
        get { return _tileOutline; }
    }
    public TileOverlay Overlay {
        get { return _tileOverlay; }
    }
    public GameObject Stencil {
        get { return _tileStencil; }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Clamps a tile-unit point onto this tile's square, so points inside come back unchanged; for
    /// tile (2, 3) the point (1.4, 3.5) becomes (2, 3.5).
    /// </summary>
    public Vector2 ClosestTileBorder(Vector2 position) {
        Vector2 tilePosition = Vector2iUtility.ConvertToVector2(Position);
        Rect tileRect = new Rect(tilePosition.x, tilePosition.y, 1f, 1f);
        if (position.x < tileRect.xMin) {
            position.x = tileRect.xMin;
        } else if (position.x > tileRect.xMax) {
            position.x = tileRect.xMax;
        }
        if (position.y < tileRect.yMin) {
            position.y = tileRect.yMin;
        } else if (position.y > tileRect.yMax) {
            position.y = tileRect.yMax;
        }
        
        return position;
    }
    
    /// <summary>
    /// Subtracts the half cell and the tile's own grid position to get an offset from the cell
    /// centre, scales it by TileSize and adds it to the transform position. Tile (2, 3) with input
    /// (2.5, 3.5) therefore keeps the transform's x and z.
    /// </summary>
    public Vector3 TileWorldPosition(Vector2 tilePosition) {
        tilePosition -= new Vector2(.5f, .5f);
        tilePosition -= Vector2iUtility.ConvertToVector2(Position);
        Vector3 pos = _thisTransform.position;
        pos.x += tilePosition.x * TileSize.x;
        pos.z += tilePosition.y * TileSize.z;
        // Height comes from the top of the renderer bounds so points sit on the tile surface; this
        // needs a Renderer on the same object.
        pos.y = renderer.bounds.max.y;
        return pos;
    }

    public void UpdateOccupyingUnit(Attributes newUnit) {
        // The event fires only on a real change, so setting the same unit twice raises nothing.
        if (_occupyingUnit != newUnit) {
            _occupyingUnit = newUnit;
            if (OccupyingUnitUpdated != null) {
                OccupyingUnitUpdated();
            }
        }
    }

    public override string ToString() {
        return string.Format("[Tile: Position={0}, Elevation={1}]",
            Position, Elevation);
    }
    
    /// <summary>
    /// Position (2, 3) at elevation 1 ends up at (5.4, 0.72, 8.1).
    /// </summary>
    public void PlaceTileInWorld() {
        Vector3 pos;
        pos = new Vector3();

        pos.x = _position.X * Tile.TileSize.x;
        pos.y = Tile.TileSize.y * _elevation;
        pos.z = _position.Y * Tile.TileSize.z;
        _thisTransform.position = pos;
    }
    #endregion

    #region Effects
    public void AddEffectInstance (LogicEffect effect) {
        // The effect is linked back to this tile as its receiver; adding the same effect twice
        // leaves two list entries.
        _logicEffects.Add(effect);
        effect.Receiver = this;
        Map.Instance.SignalMapChanged();
    }

    public void RemoveEffectInstance (LogicEffect effect) {
        // Unlinks the receiver, removes the first matching entry and destroys the effect's UI
        // before signalling the map.
        effect.Receiver = null;
        _logicEffects.Remove(effect);
        UnitUIManager.Instance.DestroyEffectUI(effect);
        Map.Instance.SignalMapChanged();
    }

    public List<string> EffectNames { 
        // EffectNames and SharedEffects build new lists on each read, while Effects returns the
        // live list, whose direct edits skip SignalMapChanged.
        get { return _logicEffects.ConvertAll(obj => obj.EffectName); } 
    }

    public List<IEffectAdapter> SharedEffects {
        get { return _logicEffects.ConvertAll(obj => (IEffectAdapter) obj); }
    }

    public List<LogicEffect> Effects () {
        return _logicEffects;
    }
    #endregion

    #region Unity lifecycle

    protected virtual void Awake() {
        _thisTransform = transform;
        _logicEffects = new List<LogicEffect>();

        gameObject.layer = LayerMask.NameToLayer("Tiles");
        
        GameObject goTileOverlay
            = Instantiate(Resources.Load(kTileOverlayPath)) as GameObject;
        goTileOverlay.transform.parent = _thisTransform;
        // The overlay sits 0.02 above the tile and the outline 0.01, so the overlay draws over the
        // outline and both stay off the surface.
        goTileOverlay.transform.localPosition = new Vector3(0, 0.02f, 0);
        _tileOverlay = goTileOverlay.GetComponent<TileOverlay>();
        // Both children start hidden; the null checks only skip this when a prefab lacks the
        // component.
        if (_tileOverlay != null) {
            _tileOverlay.DisableOverlay();
        }

        GameObject goTileOutline
            = Instantiate(Resources.Load(kTileOutlinePath)) as GameObject;
        goTileOutline.transform.parent = _thisTransform;
        goTileOutline.transform.localPosition = new Vector3(0, 0.01f, 0);
        _tileOutline = goTileOutline.GetComponent<TileOutline>();
        if (_tileOutline != null) {
            _tileOutline.DisableOutline();
        }
    }

    protected virtual void Start() {
        // When the tint render texture is in use, no stencil is made and Stencil stays null, as it
        // also does before Start.
        if (!CameraTintRenderTexture.IsUsingRenderTexture) {
            _tileStencil
                = Instantiate(Resources.Load(kTileOverlayStencilPath)) as GameObject;
            _tileStencil.transform.parent = _thisTransform;
            _tileStencil.transform.localPosition = new Vector3(0, 0.02f, 0);
            _tileStencil.SetActive(false);
        }
    }

    void OnWillRenderObject() {
        if (CameraTintRenderTexture.IsRenderingTint) {
            // While the tint pass renders, tiles with zero tint get _Untint 1 and all others 0, on
            // every material.
            float amount
                = (TintManager.TintAmountForTilePosition(Position) == 0f)
                ? 1f : 0f;
            foreach (Material mat in renderer.materials) {
                mat.SetFloat("_Untint", amount);
            }
        }
    }
    #endregion
}
