/*
 * Holds the client-side state of one unit ability and answers targeting questions by combining Map
 * tiles with a Targetability built from the ability's stats. Awake loads the stats by GameObject
 * name, and Initialize then supplies the ability index and the owner's Attributes. Potential and
 * valid target tiles live in two cached sets that are rebuilt lazily when marked dirty or when the
 * owner's tile position changes; valid tiles are filtered from the potential ones. Status moves
 * Ready → Started → Finished → Ready through ChangeStatus, driven by ProcessAbilityUsed and
 * ProcessAbilityFinished. Static helpers turn stats into name and description keys, a colour
 * string and a type key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TickShared;
using UnityEngine;

public class Ability : MonoBehaviour {
    #region Public Constants

    public const string IconReadySuffix    = "";
    public const string IconDisabledSuffix = "_g";

    #endregion

    #region Private Constants

    private const string damageToken           = "[DAMAGE]";
    private const string timeToken             = "[TIME]";
    private const string customDamageStartToken = "[DAMAGE(";
    private const string customDamageEndToken   = "(]";

    /// <summary>
    /// Colour strings returned by GetAbilityColor, one per damage category; kPhysical is also the
    /// fallback.
    /// </summary>
    private const string kPhysical  = "FFFFFF";
    private const string kMagical   = "B148E2";
    private const string kTechnical = "FFD635";
    private const string kHealing   = "6CFF00";
    private const string kAbsolute  = "00B4FF";

	#endregion

    #region Public Enums

    /// <summary>
    /// The enum default is Ready, so a new Ability starts Ready. Finished never persists, because
    /// EvaluateStatus moves straight on to Ready.
    /// </summary>
    public enum AbilityStatus
    {
        Ready,
        Started,
        Finished
    }

    #endregion

    #region Public Members

    // Public Editor Inputs
    public bool Selectable = true;

    // This value is set by the AbilityController.
    [HideInInspector]
    public ClientAbilityStats ClientStats;

    #endregion
    #region Protected Members

    // These values are filled in by AbilityController
    private int _abilityIndex;

    /// <summary>
    /// Set by Initialize, which runs after Awake, so it is still null while Awake executes.
    /// </summary>
    protected Attributes      _attributes;
    protected Targetability   _targetability;

    #endregion

    #region Private Members

    /// <summary>
    /// Current status and the TimeManager.ElapsedTime at which it was entered; DurationRemaining
    /// reads both.
    /// </summary>
    private AbilityStatus              _status;
    private float                      _statusBeginTime;

    /// <summary>
    /// Allocated once in Awake, then cleared and refilled in place. The getters therefore hand out
    /// the same set object every time, and its contents change whenever the cache is rebuilt.
    /// </summary>
    private ICollection<Vector2i>
                                       _cachedPotentialTiles;
    private ICollection<Vector2i>
                                       _cachedValidTiles;
    private bool                       _cachedPotentialTilesDirty;
    private bool                       _cachedValidTilesDirty;
    /// <summary>
    /// Owner tile position the caches were last built for. It starts as Vector2i.NegativeOne, so
    /// the first getter call from any other position invalidates both caches.
    /// </summary>
    private Vector2i                   _cachedTilePosition;

    #endregion

    #region Accessors

    public int AbilityIndex {
        get {
            return _abilityIndex;
        }
    }

    public int MinRange {
        get {
            return _targetability.MinRange;
        }
    }

    /// <summary>
    /// Icon name plus a suffix chosen by IsSelectable.
    /// </summary>
    public string AbilityIcon {
        get {
            if (IsSelectable) {
                return ClientStats.IconName + Ability.IconReadySuffix;
            }
            else {
                return ClientStats.IconName + Ability.IconDisabledSuffix;
            }
        }
    }

    public AbilityStatus Status {
        get {
            return _status;
        }
    }

    /// <summary>
    /// Needs both the editor flag and a VALID result from the unit requirements.
    /// </summary>
    public bool IsSelectable {
        get {
            return Selectable && CheckUnitRequirements() == Targetability.TargetResult.VALID;
        }
    }
    

    /// <summary>
    /// True only for the three listed reasons. Any other non-VALID result, or Selectable being
    /// false, leaves it false, so an ability can be neither selectable nor disabled.
    /// </summary>
    public bool IsDisabled {
        get {
            return new System.Func<bool>(
                () => {
                    Targetability.TargetResult disabledReasons = CheckUnitRequirements();
					return (disabledReasons == Targetability.TargetResult.NOT_ENOUGH_ENERGY || 
            	            disabledReasons == Targetability.TargetResult.ABILITY_COOLDOWN_NOT_READY || 
            	            disabledReasons == Targetability.TargetResult.INVALID_STATE);
                }
            )();
        }
    }

    /// <summary>
    /// Example: StartedDuration 10 ticks at 0.1 s per tick gives 1.0 s; 0.3 s after the start it
    /// returns 0.7. It returns 0 unless Started, and it goes negative once the time runs out.
    /// </summary>
    public float DurationRemaining {
        get {
            float duration = 0.0f;

            if (_status == AbilityStatus.Started) {
                duration  = ClientStats.StartedDuration * TimeManager.SecondsPerTick;
                // Clamping keeps a negative elapsed time from adding to the remaining duration.
                duration -= Mathf.Max(0.0f, TimeManager.ElapsedTime - _statusBeginTime);
            }

            return duration;
        }
    }

    public ICollection<Vector2i> ValidTargetTiles {
        get {
            // Both caches share _cachedTilePosition. A change of position marks both dirty
            // before the position is updated.
            if(_cachedTilePosition != _attributes.TilePosition) {
                InvalidateTileCaches();
                _cachedTilePosition = _attributes.TilePosition;
            }
            if(_cachedValidTilesDirty) {
                // Rebuilding reads PotentialTargetTiles, which refreshes the potential cache first
                // if it is dirty. The position was already updated above, so that getter does not
                // invalidate again.
                ComputeValidTargetTiles();
            }
                
            return _cachedValidTiles;
        }
    }
    
    public virtual ICollection<Vector2i> PotentialTargetTiles {
        get {
            if(_cachedTilePosition != _attributes.TilePosition) {
                InvalidateTileCaches();
                _cachedTilePosition = _attributes.TilePosition;
            }
            if(_cachedPotentialTilesDirty) {
                ComputePotentialTargetTiles();
            }
            return _cachedPotentialTiles;
        }
    }

    #endregion

	#region Static Methods

    /// <summary>
    /// Appends a suffix to TickObjectName to form a key; null stats give an empty string.
    /// </summary>
    public static string GetAbilityName(ClientAbilityStats stats) {
        return (stats != null ? stats.TickObjectName + "_name" : string.Empty);
    }
    
    public static string GetAbilityDescription(ClientAbilityStats stats) {
        return (stats != null ? stats.TickObjectName + "_description" : string.Empty);
    }

    /// <summary>
    /// Falls back to kPhysical when stats is null, when DamageAmount is not positive, or when the
    /// category is unlisted. For example, a HEALING ability with DamageAmount 0 still gets
    /// kPhysical.
    /// </summary>
    public static string GetAbilityColor(ClientAbilityStats stats) {
        string returnColor = kPhysical;

        if (stats != null && stats.DamageAmount > 0)
        {
            switch (stats.DamageCategory)
            {
                case ClientAbilityStats.DamageType.PHYSICAL:
                    returnColor = kPhysical;
                    break;
                case ClientAbilityStats.DamageType.MAGICAL:
                    returnColor = kMagical;
                    break;
                case ClientAbilityStats.DamageType.TECH:
                    returnColor = kTechnical;
                    break;
                case ClientAbilityStats.DamageType.HEALING:
                    returnColor = kHealing;
                    break;
                case ClientAbilityStats.DamageType.ABSOLUTE:
                    returnColor = kAbsolute;
                    break;
            }
        }

        return returnColor;
    }

    /// <summary>
    /// Uses the same rules as GetAbilityColor, with "ability_type_damage" as the fallback key.
    /// </summary>
    public static string GetAbilityType(ClientAbilityStats stats)
    {
        string returnType = "ability_type_damage";

        if (stats != null && stats.DamageAmount > 0)
        {
            switch (stats.DamageCategory)
            {
                case ClientAbilityStats.DamageType.PHYSICAL:
                    returnType = "ability_type_physical";
                    break;
                case ClientAbilityStats.DamageType.MAGICAL:
                    returnType = "ability_type_magical";
                    break;
                case ClientAbilityStats.DamageType.TECH:
                    returnType = "ability_type_technical";
                    break;
                case ClientAbilityStats.DamageType.HEALING:
                    returnType = "ability_type_healing";
                    break;
                case ClientAbilityStats.DamageType.ABSOLUTE:
                    returnType = "ability_type_absolute";
                    break;
            }
        }

        return returnType;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// This method is called by AbilityController.
    /// </summary>
    public void Initialize(int abilityIndex, Attributes abilityOwner) {
        // Awake has already run by now, because AddComponent triggers it, so stats are loaded
        // before the owner is known.
        _abilityIndex = abilityIndex;
        _attributes = abilityOwner;
    }

    /// <summary>
    /// Repeated calls while already Started do nothing, because ChangeStatus ignores a status that
    /// has not changed.
    /// </summary>
    public void ProcessAbilityUsed() {
        ChangeStatus(AbilityStatus.Started);
    }

    public void ProcessAbilityFinished() {
        ChangeStatus(AbilityStatus.Finished);
    }

    /// <summary>
    /// Only sets the flags; the next getter access rebuilds. Changes other than the owner's tile
    /// position need this call, because the getters detect position changes themselves.
    /// </summary>
    public void InvalidateTileCaches() {
        _cachedPotentialTilesDirty = true;
        _cachedValidTilesDirty     = true;
    }
    

    /// <summary>
    /// Returns TOO_SMALL when either position has no tile; otherwise Targetability.InRange decides
    /// using both positions and elevations.
    /// </summary>
    public virtual Targetability.TargetResult CheckRange(Vector2i source, Vector2i target) {
        Targetability.TargetResult inRange = Targetability.TargetResult.TOO_SMALL;
        
        Tile startTile = Map.Instance.TileAt(source);
        Tile endTile = Map.Instance.TileAt(target);
        
        if (startTile != null && endTile != null) {

            inRange = _targetability.InRange(startTile.Position, 
                                             startTile.Elevation, 
                                             endTile.Position, 
                                             endTile.Elevation, 
                                             Map.Shared);
        }
        
        return inRange;
    }

	#endregion
	
	#region Protected Methods

    protected virtual void Awake() {
        // The GameObject name is the ability name given by AbilityController, so it must match a
        // stats entry.
        ClientStats       = ResourceManager.GetClientAbilityStats(this.name);
        _targetability    = new Targetability(ClientStats.TargetResolution);

        _cachedPotentialTiles      = new HashSet<Vector2i>();	
        _cachedValidTiles          = new HashSet<Vector2i>();
        _cachedPotentialTilesDirty = true;
        _cachedValidTilesDirty     = true;
        _cachedTilePosition        = Vector2i.NegativeOne;
    }

    /// <summary>
    /// Clears the dirty flag before the search. Every tile the BFS reaches from the owner's
    /// position is range-checked, and the VALID ones are kept.
    /// </summary>
    protected void ComputePotentialTargetTiles() {
        _cachedPotentialTiles.Clear();
        _cachedPotentialTilesDirty = false;

        Vector2i source = _attributes.TilePosition;

        // Accepting every neighbour means the search expands through tiles whether or not they are
        // occupied.
        MapPathFinder.IsAdjacentDelegate isAdjacentDelegate = delegate(ITileAdapter current, 
                                                                       ITileAdapter adjacent, bool occupied) {
            return true;
        };
            
        // Returning true lets the search continue after each visit, whether or not the tile was in
        // range.
        MapPathFinder.AdjacentTileVisitor adjacentTileVisitor = delegate(ITileAdapter currentTile, 
                                                                         ITileAdapter adjacentTile, 
                                                                         int adjacentDistance) {
                
            Targetability.TargetResult inRange = CheckRange(source, adjacentTile.Position);

            if (inRange == Targetability.TargetResult.VALID) {
                _cachedPotentialTiles.Add(adjacentTile.Position);
            }
                
            return true;
        };
        
        // Perform a BFS around the user to ensure the target 
        // is not blocked by any tiles or any units. 
        Map.Shared.PathFinder.PerformBFS(source, isAdjacentDelegate,
                                         adjacentTileVisitor,
                                         CheckTargetRequirements(source) == Targetability.TargetResult.VALID);
    }

    protected void ComputeValidTargetTiles() {
        _cachedValidTiles.Clear();
        // The flag is cleared before the loop, so reading PotentialTargetTiles inside it cannot
        // re-enter this method.
        _cachedValidTilesDirty = false;

        foreach (Vector2i potentialTile in PotentialTargetTiles) {
            if(CheckTargetRequirementsForDisplay(potentialTile) == Targetability.TargetResult.VALID) {
                _cachedValidTiles.Add(potentialTile);
            }
        }
    }

	#endregion
	
	#region Private Methods

    /// <summary>
    /// Resets the status start time and runs EvaluateStatus only on an actual change.
    /// </summary>
    protected void ChangeStatus(AbilityStatus nextStatus) {
        if (_status != nextStatus) {
            _status          = nextStatus;
            _statusBeginTime = TimeManager.ElapsedTime;

            EvaluateStatus();
        }
    }
    
    /// <summary>
    /// Checks the owner against the energy cost and this ability's index; CheckRequirements and
    /// IsSelectable build on it.
    /// </summary>
    public Targetability.TargetResult CheckUnitRequirements() {
        return _targetability.CheckUnitRequirements(_attributes, ClientStats.EnergyCost, AbilityIndex);
    }
    
    /// <summary>
    /// Returns the first failing pre-check, in order: off map, untargetable occupant, untargetable
    /// tile. Only when all pass does Targetability decide.
    /// </summary>
    public virtual Targetability.TargetResult CheckTargetRequirements(Vector2i targetLocation) {        
        Tile targetTile = Map.Instance.TileAt(targetLocation);
        
        // The target tile cannot be null.
        if (targetTile == null) {
            return Targetability.TargetResult.OUTSIDE_OF_MAP;
        }
        
        // If there is a unit in the tile, the unit's targetability must be considered.
        if (targetTile.OccupyingUnit != null && !targetTile.OccupyingUnit.IsTargetable) {
            return Targetability.TargetResult.INVALID_TILE_TARGET;
        }
        
        // If the tile is not targetable, the tile is not valid all.
        if (!targetTile.IsTargetable) {
            return Targetability.TargetResult.INVALID_TILE_TARGET;
        }
        
        return _targetability.CheckTargetRequirements(_attributes.Tile, targetTile, _attributes, targetTile.OccupyingUnit, Map.Shared);
    }
    
    /// <summary>
    /// Makes the same tile pre-checks but defers to the display variant in Targetability;
    /// ComputeValidTargetTiles filters with this one.
    /// </summary>
    public virtual Targetability.TargetResult CheckTargetRequirementsForDisplay(Vector2i targetLocation) {      
        Tile targetTile = Map.Instance.TileAt(targetLocation);
        
        // The target tile cannot be null.
        if (targetTile == null) {
            return Targetability.TargetResult.OUTSIDE_OF_MAP;
        }
        
        // If there is a unit in the tile, the unit's targetability must be considered.
        if (targetTile.OccupyingUnit != null && !targetTile.OccupyingUnit.IsTargetable) {
            return Targetability.TargetResult.INVALID_TILE_TARGET;
        }
        
        // If the tile is not targetable, the tile is not valid all.
        if (!targetTile.IsTargetable) {
            return Targetability.TargetResult.INVALID_TILE_TARGET;
        }
        
        return _targetability.CheckTargetRequirementsForDisplay(_attributes.Tile, targetTile, _attributes, targetTile.OccupyingUnit, Map.Shared);
    }

    /// <summary>
    /// Returns the unit-level failure if there is one; target checks run only when the unit is
    /// VALID.
    /// </summary>
    public Targetability.TargetResult CheckRequirements(Vector2i targetLocation) {
        Targetability.TargetResult result = CheckUnitRequirements();

        if (result == Targetability.TargetResult.VALID) {
            result = CheckTargetRequirements(targetLocation);
        }

        return result;
	}

    public bool CanTargetToughTileEffect(ITileAdapter targetTile) {
        return _targetability.CanTargetToughTileEffect(targetTile);
    }

    /// <summary>
    /// When StartedDuration is at least 0 but nothing remains, for example a duration of 0, the
    /// ability passes straight through Finished to Ready. A negative StartedDuration skips this
    /// block, so the ability stays Started until ProcessAbilityFinished.
    /// </summary>
    private IEnumerator EvaluateStartedStatus() {
        if (_status == AbilityStatus.Started && ClientStats.StartedDuration >= 0.0f) {
            if (DurationRemaining <= 0.0f) {
                ChangeStatus(AbilityStatus.Finished);
            }
            else {
                yield return new WaitForSeconds(ClientStats.StartedDuration * TimeManager.SecondsPerTick);
            }
        }
    }
    
    /// <summary>
    /// Called from ChangeStatus after each real change. Ready does nothing, and Started starts the
    /// coroutine.
    /// </summary>
    private void EvaluateStatus() {
        switch (_status) {
        case AbilityStatus.Ready:
            break;
        
        case AbilityStatus.Started:
            StartCoroutine(EvaluateStartedStatus());
            break;
        
        case AbilityStatus.Finished:
            // This nested ChangeStatus stops after one step, because the Ready case does nothing.
            ChangeStatus(AbilityStatus.Ready);
            break;
        }
    }

    public string ParsedAbilityTooltip {
        get {
            return ClientStats.AbilityTooltip;
        }
    }

    public int DamageAmount {
        get {
            return ClientStats.DamageAmount;
        }
    }

    public ClientAbilityStats.DamageType DamageType {
        get {
            return ClientStats.DamageCategory;
        }
    }

    #endregion
}
