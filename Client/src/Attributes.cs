/*
 * Holds a game unit's client-side state as sent by the server and turns it into on-screen
 * behaviour. Setting ClientStats seeds defense, health, speed, spirit, energy and the ability
 * flags. After that, ProcessAttributeUpdate, ProcessAbilityChanged, ProcessUnitMoved and
 * ProcessUnitMoving apply server messages, raise HealthChanged, EnergyChanged or
 * VisibilityChanged, and signal the Map. Each frame, Update adds locally regenerated energy, and
 * UpdateMovement interpolates a fractional tile position toward the current end point, lifting it
 * on a jump arc near neighbouring tiles. The movement code reads Tile, so UpdateTile is expected
 * to have placed the unit first.
 */
using System.Collections;
using System.Collections.Generic;
using Rand = System.Random;
using UnityEngine;
using TickShared;

public class Attributes : MonoBehaviour, IUnitAdapter, ILogicEffectReceiver
{
    public delegate void AttributeChangeDelegate(Attributes unit, float delta, float newValue);
    public event AttributeChangeDelegate HealthChanged;
    public event AttributeChangeDelegate EnergyChanged;

    public delegate void BoolChangedDelegate(bool newValue);
    public event BoolChangedDelegate VisibilityChanged;

    public delegate void UnitDelegate(Attributes unit);
    public event UnitDelegate UnitIdle;

    public delegate void UnitWillRespawnDelegate(int playerId, int unitIndex, float duration);

    public const string InventoryImageSuffix = "_inventory";
    public const string FocusImageSuffix = "_focus";

    public const string LoadImageSuffix = "_load";
    public const string StoreImageSuffix = "_store";

    public bool IsSelectable = true;
    public bool IsTargetable = true;

    #region target indicator data
    // these are used only to manage the showing/hiding
    // the target availablity indicator.
    [HideInInspector]
    public Vector3 VisualVelocity;
    [HideInInspector]
    public bool VisualIsGrounded;
    #endregion

    #region game deterministic types sent by the server
    TickShared.ClientUnitStats _clientStats;
    public TickShared.ClientUnitStats ClientStats
    {
        // Assigning null stores null but leaves every derived field at its previous value.
        set
        {
            _clientStats = value;
            if (_clientStats != null)
            {
                _defense = new Vector3(_clientStats.BaseDefense.X,
                                       _clientStats.BaseDefense.Y,
                                       _clientStats.BaseDefense.Z);

                _maxHealth = _clientStats.MaxHealth;
                _speed = _clientStats.BaseSpeed;
                _spirit = _clientStats.BaseSpirit;
                _isDisabled = false;
                _isVisible = true;

                // The array is sized to the ability list and every entry starts enabled, so
                // ProcessAbilityChanged can index it with the same ability indices.
                _abilitiesEnabled = new bool[_clientStats.Abilities.Count];
                for (int a = 0; a < _clientStats.Abilities.Count; a++)
                {
                    _abilitiesEnabled[a] = true;
                }
                // The delta is zero, so no floating text appears, but HealthChanged still fires
                // with the full value.
                UpdateHealth(MaxHealth, 0.0f);
                // UpdateEnergy clamps the initial energy to MaxEnergy, and it starts the idle
                // timer if the unit begins full.
                UpdateEnergy(_clientStats.InitialEnergy, 0.0f);

                // Abilities are only instantiated if Awake has already found an AbilityController
                // on this object.
                if (_abilityController != null)
                {
                    _abilityController.InstantiateAbilities(_clientStats);
                }
            }
        }
        get
        {
            return _clientStats;
        }
    }

    public StartingUnit StartingUnit
    {
        // UnitId is used as an index into the local or opposing army list. The result is null when
        // there is no game info, when PlayerId matches neither side, or when UnitId is past the
        // end of that list.
        get
        {
            StartingUnit start = null;
            MainGameSceneInfo game = SceneManager.MainGameInfo;
            if(game != null)
            {
                if(PlayerId == game.PlayerId &&
                   UnitId < game.SelfArmy.Count)
                {
                    start = game.SelfArmy[UnitId];
                }
                else if(PlayerId == game.OpponentId &&
                        UnitId < game.OpponentArmy.Count)
                {
                    start = game.OpponentArmy[UnitId];
                }
            }

            return start;
        }
    }

    public static Attributes Create(string guid, TickShared.ClientUnitStats stats)
    {
        // AssetId chooses the prefab when it is set; otherwise TickObjectName is used.
        Attributes att = ResourceManager.InstantiateUnitPrefab(
        	stats.AssetId != null ? stats.AssetId : stats.TickObjectName, 
        	guid);
        att.ClientStats = stats;
        return att;
    }

    public int UnitId
    {
        get { return _unitId; } 
        set { _unitId = value; }
    }
    public int PlayerId
    {
        get { return _playerId; } 
        set { _playerId = value; }
    }

    public List<IEffectAdapter> SharedEffects
    {
        get
        {
            // ConvertAll builds a new list on each call, so changing the returned list does not
            // touch _logicEffects; Effects() returns the live list instead.
            return _logicEffects.ConvertAll<IEffectAdapter>((LogicEffect obj) => obj);
        }
    }

    public bool IsMoving
    {
        // Also true while the unit heads from the tile center toward a border after
        // ProcessUnitMoving, because the position is then off center.
        get { return _tilePositionF != Tile.TileCenterPosition; }
    }
    public Vector2i TilePosition
    {
        get { return Tile.Position; }
    }
    public Tile Tile
    {
        get { return _tile; }
    }
    public Vector2 TilePositionF
    {
        get { return _tilePositionF; }
    }
    public ITileAdapter SharedTileAdapter
    {
        get { return this.Tile; }
    }

    // deterministic client state

    public Vector3 Defense
    {
        get { return _defense; }
    }
    public float MaxHealth
    {
        get { return _maxHealth; }
    }
    public float Health
    {
        // Only the reading is clamped at zero; _health itself can hold a negative value from the
        // server.
        get { return Mathf.Max(0.0f, _health); }
    }
    public float MaxEnergy
    {
        // Unlike MaxHealth, this is not cached, and no attribute update changes it.
        get { return ClientStats.MaxEnergy; }
    }
    public float Energy
    {
        get { return _energy; }
    }
    public float Speed
    {
        get { return _speed; }
    }
    public float Spirit
    {
        get { return _spirit; }
    }
    public bool IsDisabled
    {
        get { return _isDisabled; }
    }
    public bool[] AbilitiesEnabled
    {
        get { return _abilitiesEnabled; }
    }
    // we get our own health in a callback, but we poll 
    // for energy in Update to handle pause/resume.
    #endregion

    public bool IsDead
    {
        // Because Health clamps, any stored health of zero or below counts as dead.
        get { return Health == 0.0f; }
    }

    public float Fortitude
    {
        // Fortitude, Resolve and Finesse are the x, y and z of Defense, which the ClientStats
        // setter fills from BaseDefense X, Y and Z.
        get { return Defense[0]; }
    }
    public float Resolve
    {
        get { return Defense[1]; }
    }
    public float Finesse
    {
        get { return Defense[2]; }
    }

    public TickShared.Animation MovementAnimation
    {
        get { return _movementAnimation; }
    }

    public int ForceSelectAbilityIndex
    {
        get
        {
            int index = -1;
            // Without an AbilityController, nothing is force-selected, whatever the flags say.
            if(_abilityController == null)
            {
                return index;
            }

            // FindIndex and FindLastIndex agree only when exactly one ability is enabled, or when
            // none is (both give -1). For example, {false,true,false} gives 1, while
            // {true,true,false} gives 0 and 1 and so yields -1. A single enabled ability that
            // costs energy in the controller's list at the same index also yields -1.
            int first = System.Array.FindIndex<bool>(_abilitiesEnabled, (bool obj) => obj == true);
            if(first == System.Array.FindLastIndex<bool>(_abilitiesEnabled, (bool obj) => obj == true))
            {
                index = first;
            }

            // If the selected ability is not free, treat it as if it wasn't available during 
            // the collapse period.
            return (index >= 0 && _abilityController.Abilities[index].ClientStats.EnergyCost > 0) ? -1 : index;
        }
    }

    public bool IsPlayerControlled()
    {
        // Outside a main game, every unit counts as not player-controlled and therefore as an
        // enemy.
        MainGameSceneInfo gameInfo = SceneManager.MainGameInfo;
        return gameInfo != null &&
               PlayerId == gameInfo.PlayerId;
    }
    public bool IsAllied()
    {
        // Alliance uses the same test as local control, so the allies are exactly the local
        // player's units.
        return IsPlayerControlled();
    }
    public bool IsEnemy()
    {
        return !IsAllied();
    }

    public override string ToString()
    {
        return string.Format("UnitIndex:{0} Player:{1} {2}",
                             UnitId, PlayerId,
                             gameObject.name);
    }

    public void ProcessAttributeUpdate(UnitAttributeChanged update)
    {
        // Health, energy and visibility go through their Update methods so that their events fire.
        // Defense, speed, spirit, max health and disabled are written directly without any event.
        // An unlisted attribute type changes nothing, but the map is still signalled.
        switch(update.Attribute)
        {
            case UnitAttributeChanged.AttributeType.Energy:
                UpdateEnergy(update.FloatValue, 
                             update.FloatDelta);
                break;
            case UnitAttributeChanged.AttributeType.Health:
                UpdateHealth(update.FloatValue, 
                             update.FloatDelta);
                break;
            case UnitAttributeChanged.AttributeType.Defense:
                _defense = Vector3Utility.FromSerial(update.Vector3Value);
                break;
            case UnitAttributeChanged.AttributeType.Speed:
                _speed = update.FloatValue;
                break;
            case UnitAttributeChanged.AttributeType.Spirit:
                _spirit = update.FloatValue;
                break;
            case UnitAttributeChanged.AttributeType.MaxHealth:
                _maxHealth = update.FloatValue;
                break;
            case UnitAttributeChanged.AttributeType.Disabled:
                _isDisabled = update.BoolValue;
                break;
            case UnitAttributeChanged.AttributeType.Visible:
                UpdateVisibility(update.BoolValue);
                break;
        }

        Map.Instance.SignalMapChanged();
    }

    public void ProcessAbilityChanged(UnitAbilityChanged command)
    {
        if(_abilityController != null)
        {
            _abilityController.ProcessAbilityChanged(command);
        }
        
        // An index past the array is ignored here, although the controller above has already
        // received the command.
        if((long)command.AbilityIndex < _abilitiesEnabled.Length)
        {
            _abilitiesEnabled[command.AbilityIndex] = command.Enabled;
        }
    }

    public void ProcessUnitMoved(UnitMoved update)
    {
        // The server confirms the unit is now on update.CurrentTile. The map entry moves at once,
        // and the visible position then glides from wherever it is to the new tile's center.
        if (IsDead) { return; }
        // Update the tile to the destination, so our attackers will
        // get the proper location.
        Map.Instance.MoveUnit(this, (Vector2i)update.CurrentTile);

        // Start movement to the center of the tile.
        _movementDestinationTile = null;
        _movementStartTime = TimeManager.ElapsedTime;
        // Compute the movement delta time.
        _movementDeltaTime = 
                (Tile.TileCenterPosition - TilePositionF).magnitude / Speed;
        _movementIsOwner = true;
        _movementStartPosition = _tilePositionF;
        // A turn border of 0 makes UpdateMovement use one straight leg, and a previous param of -1
        // re-arms its transition-direction check.
        _movementTurnBorder = 0.0f;
        _movementPreviousParam = -1.0f;
        _movementEndPosition = Tile.TileCenterPosition;
    }
    public void ProcessUnitMoving(UnitMoving update)
    {
        // The unit stays assigned to its current tile and heads for the border of the next tile,
        // arriving after ArrivalDeltaSeconds.
        if (IsDead) { return; }
        _movementDestinationTile = Map.Instance.TileAt((Vector2i)update.NextTile);
        _movementStartTime = TimeManager.ElapsedTime;
        _movementDeltaTime = update.ArrivalDeltaSeconds;
        _movementIsOwner = update.OwnsMovement;
        _movementAnimation = update.Animation;
     
        _movementStartPosition = _tilePositionF;
        _movementTurnBorder = 0.0f;
        _movementPreviousParam = -1.0f;

        Vector2 currentPosition = Tile.TileCenterPosition;
        if (_movementDestinationTile != null &&
            _movementDestinationTile != Tile)
        {
            Vector2 fromDir = currentPosition - _tilePositionF;
            // The end point is the spot on the next tile's border closest to the current tile's
            // center.
            _movementEndPosition = _movementDestinationTile.ClosestTileBorder(
                                        currentPosition);
            Vector2 toDir = _movementEndPosition - currentPosition;

            // The two-leg path is used only when the unit is still short of the center and the
            // border lies ahead rather than back the way it came. The unit first finishes reaching
            // the center and then turns toward the border.
            if (fromDir != Vector2.zero &&
                Vector2.Dot(fromDir, toDir) >= 0.0f)
            {
                // Creep until the border is saturated
                // then turn then.
                float lenFrom = fromDir.magnitude;
                // The first leg's share of the duration grows with its length; lenFrom 0.5 gives
                // 0.5 / 1.0 = 0.5, so half the time goes to reaching the center.
                _movementTurnBorder = lenFrom / (lenFrom + 0.5f);
            }
        }
        else
        {
            // With no next tile, or with the next tile equal to the current one, the unit just
            // settles at the center.
            _movementEndPosition = currentPosition;
        }
    }
    public void UpdateTile(Tile nextTile)
    {
        // Only the first assignment snaps the position and the transform to the tile center. Later
        // calls change the tile only, leaving the visible motion to UpdateMovement.
        bool isFirstTime = _tile == null;
        _tile = nextTile;
        if(isFirstTime && _tile != null)
        {
            _tilePositionF = _tile.TileCenterPosition;
            _movementEndPosition = _tilePositionF;
            _thisTransform.position = Map.Instance.WorldPositionFromTile(_tilePositionF);
        }
    }
    public void UpdateHealth(float newValue, float delta)
    {
        // The value is stored unclamped. Floating text appears only after the game has started and
        // only for a nonzero delta.
        _health = newValue;

        if (GameModel.Instance != null &&
            GameModel.Instance.IsStarted &&
            delta != 0)
        {
            if (delta < 0)
            {
                // The int cast truncates toward zero, so a delta of -0.7 shows as "0" and 12.9 as
                // "12".
                int displayValue = (int)(delta);
                TextFloat.Create(displayValue.ToString(),
                                 TextFloat.Type.Damage,
                                 transform);
            }
            else
            {
                int displayValue = (int)(delta);
                TextFloat.Create(displayValue.ToString(),
                                 TextFloat.Type.Heal,
                                 transform);
            }
        }

        if (HealthChanged != null)
        {
            HealthChanged(this, delta, _health);
        }
    }
    public void UpdateEnergy(float newValue, float delta)
    {
        // Values are clamped to [0, MaxEnergy]; with a max of 100, an input of 104 stores 100. The
        // delta passed to EnergyChanged stays unclamped.
        newValue = Mathf.Clamp(newValue, 0.0f, ClientStats.MaxEnergy);
        if (_energy != newValue)
        {
            _energy = newValue;
            // Any real change restarts the idle timer, so a unit must stay full through the whole
            // initial wait before UnitIdle fires. Both calls use the string form, which Unity
            // needs for stopping a coroutine by name.
            StopCoroutine("IssueUnitIdle");
            if (_energy >= ClientStats.MaxEnergy)
            {
                StartCoroutine("IssueUnitIdle");
            }
        }

        // This fires on every call, even when the value is unchanged, so listeners hear from
        // Update every frame.
        if (EnergyChanged != null)
        {
            EnergyChanged(this, delta, _energy);
        }
    }
    public void UpdateVisibility(bool visible)
    {
        // The event is raised only on an actual change, so repeated server updates with the same
        // value stay silent.
        if (_isVisible != visible)
        {
            _isVisible = visible;
            if (VisibilityChanged != null)
            {
                VisibilityChanged(visible);
            }
        }
    }

    public List<string> EffectNames
    {
        get
        {
            return _logicEffects.ConvertAll<string>((LogicEffect obj) => obj.EffectName);
        }
    }
    public void AddEffectInstance(LogicEffect effect)
    {
        // The receiver back-reference is set before storing. Duplicates are not checked, so adding
        // the same effect twice keeps two entries, and each Remove takes out one of them.
        effect.Receiver = this;
        _logicEffects.Add(effect);
        Map.Instance.SignalMapChanged();
    }
    public void RemoveEffectInstance(LogicEffect effect)
    {
        effect.Receiver = null;
        _logicEffects.Remove(effect);
        Map.Instance.SignalMapChanged();
    }
    public List<LogicEffect> Effects()
    {
        return _logicEffects;
    }

    private bool[] _abilitiesEnabled;
    private List<LogicEffect> _logicEffects;

    private AbilityController _abilityController;

    /// <summary>
    /// Subclass overrides must call this, or the effect list stays null and the transform is not
    /// cached.
    /// </summary>
    protected virtual void Awake()
    {
        _thisTransform = transform;
        _logicEffects = new List<LogicEffect>();
        VisualVelocity = Vector3.zero;
        VisualIsGrounded = true;
        _abilityController = GetComponent<AbilityController>();
    }

    protected virtual void Update()
    {
        // Nothing regenerates or moves until a GameModel exists.
        if (GameModel.Instance == null) { return; }
        float deltaEnergy =  EnergyRegeneration.ComputeIncrementalEnergy(
                    Spirit, TimeManager.DeltaTime, TimeManager.SecondsPerTick);
        
        float oldEnergy = Energy;
        UpdateEnergy(oldEnergy + deltaEnergy, deltaEnergy);
        // The map is signalled only when the whole-number part of energy changes, for example from
        // 2.9 to 3.1, rather than on every frame.
        if (Mathf.FloorToInt(oldEnergy) != Mathf.FloorToInt(Energy))
        {
            Map.Instance.SignalMapChanged();
        }
        UpdateMovement();
    }

    private float ComputeMovementParam()
    {
        // This implementation uses simple pythagorean distance which means
        // that diagonal movement is faster than lateral movement. The server
        // regularly invalidates the ground truth requiring a snap to the movement
        // destination.
        float param = 1.0f;
        // The result is not capped above 1. A zero or negative duration gives 1, so the unit snaps
        // to its end point; starting at 10.0 with a duration of 0.5, at time 10.2 the param is
        // 0.4.
        float duration = _movementDeltaTime;
        float delta = TimeManager.ElapsedTime - _movementStartTime;

        if(duration > 0)
        {
            param = Mathf.Max(delta / duration, 0.0f);
        }

        return param;
    }

    private void UpdateMovement()
    {
        // The code runs until the position reaches the end point; after that the unit reports no
        // visual velocity.
        if(_movementEndPosition != _tilePositionF && !IsDead)
        {
            float param = ComputeMovementParam();

            Vector2 tileCenter = Tile.TileCenterPosition;

            if(param >= 1.0f) 
            {
                _tilePositionF = _movementEndPosition;
            } 
            else if(param < _movementTurnBorder)
            {
                // On the first leg, param is rescaled so that the turn border maps to arrival at
                // the tile center.
                _tilePositionF = Vector2.Lerp(_movementStartPosition, tileCenter, param / _movementTurnBorder);
            }
            else
            {
                // The transition direction is set on the first frame that param reaches the turn
                // border; with a border of 0, the first frame qualifies because the previous param
                // starts at -1. The direction then persists for facing and for the jump arc.
                if(_movementPreviousParam < _movementTurnBorder &&
                   _movementDestinationTile != null &&
                   _movementDestinationTile != _tile)
                {
                    _tileTransitionDirection = _movementDestinationTile.Position - _tile.Position;
                }

                // With no turn border, the first leg never ran, so the single leg starts from the
                // recorded start position.
                Vector2 turnStart = _movementTurnBorder != 0 ? tileCenter : _movementStartPosition;
                _tilePositionF = Vector2.Lerp(turnStart, 
                                              _movementEndPosition, 
                                              (param - _movementTurnBorder) / (1.0f - _movementTurnBorder));                    
            }
            _movementPreviousParam = param;

            Vector3 worldPosition = Map.Instance.WorldPositionFromTile(_tilePositionF);
            float interpHeight = InterpolateJump(_tilePositionF, _tileTransitionDirection);
            // The unit counts as grounded when the jump arc adds nothing to the map's height at
            // this point.
            VisualIsGrounded = worldPosition.y == interpHeight;
            worldPosition.y = interpHeight;
            _thisTransform.position = worldPosition;

            // Velocity and facing are updated only for the owner of the movement and only for a
            // nonzero direction. The tile X and Y map to world x and z, so a direction of (1,0) at
            // speed 2 gives a velocity of (2,0,0).
            if(_movementIsOwner && !_tileTransitionDirection.Equals(Vector2i.Zero)) 
            { 
                VisualVelocity = new Vector3(_tileTransitionDirection.X * Speed, 
                                              0.0f, 
                                              _tileTransitionDirection.Y * Speed);
                _thisTransform.forward = new Vector3(_tileTransitionDirection.X, 
                                                     0.0f, 
                                                     _tileTransitionDirection.Y);
            }
        }
        else
        {
            VisualVelocity = Vector3.zero;
        }
    }

    private float InterpolateJump(Vector2 tilePosition, Vector2i
        faceDirection)
    {
        Tile starting = Map.Instance.TileAt(tilePosition);
        float height = starting.TileCenterWorldPosition.y;
        float interpHeight = height;
        Tile leading = Map.Instance.TileAt(starting.Position + faceDirection);
        Tile trailing = Map.Instance.TileAt(starting.Position - faceDirection);
        
        Tile closest = null;
        if(leading == null)
        {
            closest = trailing;
        }
        else if(trailing == null)
        {
            closest = leading;
        }
        else
        {
            float leadingDist = (leading.TileCenterPosition - tilePosition).magnitude;
            float trailingDist = (trailing.TileCenterPosition - tilePosition).magnitude;
            // On equal distances, the leading neighbour wins.
            if(leadingDist > trailingDist)
            {
                closest = trailing;
            }
            else
            {
                closest = leading;
            }
        }

        if(closest != null)
        {
            Vector2 borderPoint = closest.ClosestTileBorder(tilePosition);
            Vector2 toBorder = borderPoint - tilePosition;
            
            // param is 1 at the border of the closest neighbour and 0 half a tile away. Only
            // toBorder.x or toBorder.y is used, so this assumes the neighbour lies along one axis.
            float param = (0.5f - Mathf.Abs(toBorder.x != 0 ? toBorder.x : toBorder.y)) / 0.5f;
            // Params from 0.5 up lie within a quarter tile of the border (a toBorder of 0.25 gives
            // 0.5). Below that, the height stays at the tile's own center height.
            FloatRange range = FloatRange.FromStartLength(0.5f, 0.5f);
            if(range.inRange(param))
            {
                float otherHeight = closest.TileCenterWorldPosition.y;
                // The crest sits above the higher tile by half the height gap. Heights 1 and 3
                // give 3 + 1 = 4, and equal heights give no lift at all.
                float otherCrest = Mathf.Max(height, otherHeight) + 0.5f * Mathf.Abs(otherHeight - height);
                interpHeight = Mathf.Lerp(height, otherCrest, (param - range.Start) / 0.5f);
            }
        }
        
        return interpHeight;
    }

    private float _energy;
    private float _health;
    private Vector3 _defense;
    private float _maxHealth;
    private float _speed;
    private float _spirit;
    private bool _isDisabled;
    private bool _isVisible;
    private Transform _thisTransform;
    private Tile _tile;
    private Vector2i _tileTransitionDirection;
    private Tile _movementDestinationTile;
    private Vector2 _movementStartPosition;
    private Vector2 _movementEndPosition;
    /// <summary>
    /// This is the fraction of the movement duration spent reaching the tile center before heading
    /// for the border; 0 means a single straight leg.
    /// </summary>
    private float _movementTurnBorder;
    private float _movementStartTime;
    private float _movementDeltaTime;
    private float _movementPreviousParam;
    /// <summary>
    /// The fractional position is in tile coordinates, and UpdateMovement converts it to world
    /// space each frame.
    /// </summary>
    private Vector2 _tilePositionF;
    private bool _movementIsOwner;
    private TickShared.Animation _movementAnimation;
    private int _unitId;
    private int _playerId;

    private IEnumerator IssueUnitIdle()
    {
        // The first UnitIdle fires 10 seconds after energy becomes full and then every 30 seconds.
        // The loop ends once energy drops below max, and UpdateEnergy also stops it on any change.
        const float kUnitIdleInitialSeconds = 10.0f;
        const float kUnitIdleCycleSeconds = 30.0f;
        yield return new WaitForSeconds(kUnitIdleInitialSeconds);
        while(Energy >= ClientStats.MaxEnergy)
        {
            if(UnitIdle != null)
            {
                UnitIdle(this);
            }
            yield return new WaitForSeconds(kUnitIdleCycleSeconds);
        }
    }
}
