using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TickShared;

/// <summary>
/// Simple computer opponent driven as a state machine; the caller invokes EvaluateState repeatedly,
/// and each call advances at most one step.
/// </summary>
public class UnitAI : MonoBehaviour {
    public enum State
    {
        ChooseAbility = 0,
        FindTarget,
        MoveToRange,
        Attack
    }

    /// <summary>
    /// When set, the AI stops using abilities on enemies at or below half health.
    /// </summary>
    public bool StopAtHalfHealth;
    /// <summary>
    /// Team score at which enemy attacks stop; -1 disables the limit.
    /// </summary>
    public int MaxKills;
    
    private int _ownPlayerId;
    private int _enemyPlayerId;
    
    private Attributes _attributes;
    private AbilityController _abilities;
    private Attributes _currentTarget;
    private Attributes _currentEnemyTarget;
    private Ability _currentAbility;
    private Ability _moveAbility;
    private List<Attributes> _ignoreTargets;
    private bool _useRandom;

    /// <summary>
    /// Cycled when random choice is off: indices into the ability pool, clamped to its last entry,
    /// so a pool of two yields 0,0,0,1,1.
    /// </summary>
    private static readonly int[] kDeterministicAbilityIndices = {0, 0, 0, 1, 2};
    
    private State _state;
    private int _currentChoiceIndex;

    // Properties

    public Attributes Attributes { get { return _attributes; } }

    public AbilityController Abilities { get { return _abilities; } }
    
    // Methods
    
    public void StartAI(int ownPlayerId, int enemyPlayerId, bool useRandom)
    {
        StartCoroutine(DoStartAi(ownPlayerId, enemyPlayerId, useRandom));
    }

    public void ChangeState(State newState)
    {
        if (_state != newState)
        {
            _state = newState;
        }
    }

    public void SetTarget(Attributes target)
    {
        if (target != null)
        {
            _currentTarget = target;
            
            // Get in range
            ChangeState(State.MoveToRange);
        }
    }

    /// <summary>
    /// Returns true only when a move or ability was issued; the ChooseAbility and FindTarget steps
    /// only change state.
    /// </summary>
    public bool EvaluateState()
    {
        bool actionTaken = false;
        switch(_state)
        {
            case State.ChooseAbility:
                ChooseAbility();
                break;
            case State.FindTarget:
                FindTarget();
                break;
            case State.MoveToRange:
                actionTaken = MoveToRange();
                break;
            case State.Attack:
                actionTaken = UseAbility();
                break;
        }

        return actionTaken;
    }

    // If the current ability can reach the target, switch to attacking
    // Otherwise, attempt to move towards the target
    // Returns: True if an action was taken
    private bool MoveToRange()
    {
        if (_currentTarget == null || _currentTarget.IsDead)
        {
            _currentTarget = null;
            _currentAbility = null;
            ChangeState(State.ChooseAbility); // Choose a different target
            return false;
        }
        
        if (_abilities.IsUsingAbility)
        {
            return false;
        }
        
        // Range is checked before pathing so an already in-range unit attacks without moving.
        var range = _currentAbility.CheckRange(_attributes.TilePosition, _currentTarget.TilePosition);
        if (range == TargetRange.InRange)
        {
            ChangeState(State.Attack);
            return false;
        }
        
        // Find a path to the target that is accessible
        MapPathFinder.IsAdjacentDelegate checkAdjacent = delegate (ITileAdapter currentTile, ITileAdapter adjacentTile, bool ignoreOccupied)
        {
            // Allow the tile adjacent to the target to be stopped at, but otherwise assume the target is not moveable over
            if (adjacentTile == _currentTarget.Tile)
            {
                // Lets the path end at the target's tile even though it is occupied, which the
                // shared movement check would otherwise reject.
                return true;
            }
            // Otherwise use the shared check for movement
            return Targetability.IsMovementAllowed(currentTile, adjacentTile, ignoreOccupied);
        };
        var path = Map.Instance.PathFinder.FindShortestPathCustom(_attributes.TilePosition, _currentTarget.TilePosition, checkAdjacent, delegate { return true; });
        
        var movementInitiated = false;
        
        // If the path length is 1, only the 'current tile' is returned. This would happen if the target is already occupying
        // an adjacent tile. In this case just skip the movement completely
        if (path.Count > 1)
        {
            // Walk the path until we come across a tile that can target our target
            var startIndex = 1;
            // Scans from the start toward the target, keeping the first tile that is
            // in range; path[0] is the unit's own tile.
            for (var i = 1; i <= path.Count - 2; i++)
            {
                var tile = path[i];
                var currentRange = _currentAbility.CheckRange(tile, _currentTarget.TilePosition);
                if (currentRange == TargetRange.InRange)
                {
                    startIndex = i;
                    break;
                }
            }

            // If the move is impossible, don't try it. This should only occur if an ability
            // has a min range of 0 and splash requires movement to a single tile
            var destinationIndex = Mathf.Min(startIndex, _attributes.ClientStats.Abilities[0].TargetResolution.Range);
            
            if (destinationIndex >= 0)
            {
                // Use move ability
                if (_moveAbility.CheckRequirements(path[destinationIndex]) == TargetRequirements.Requirements_Met)
                {
                    _abilities.UseAbility(_moveAbility, path[destinationIndex]);
                    movementInitiated = true;
                }
            }
        }
        else
        {
            // If we couldn't find a path (or are blocked by our own unit), go look for a new target
            ChangeState(State.FindTarget);
        }
        
        return movementInitiated;
    }

    /// <summary>
    /// Weighted pick: with weights {10, 1, 5} and three abilities, pick is 1..16, where 1-10 choose
    /// the first, 11 the second and 12-16 the third.
    /// </summary>
    private Ability RandomAbility(List<Ability> abilityPool, int[] probabilityWeights)
    {
        Ability result = null;
        if (_useRandom)
        {
            // Calculate the total
            var numChoices = Mathf.Min(abilityPool.Count, probabilityWeights.Length);
            var totalRange = 0;
            for (var i = 0; i < numChoices; i++)
            {
                totalRange += probabilityWeights[i];
            }
            // Pick
            var pick = Random.Range(1, totalRange + 1);
            var currentRange = 0;
            for (var i = 0; i < numChoices; i++)
            {
                currentRange += probabilityWeights[i];
                if (pick <= currentRange)
                {
                    result = abilityPool[i];
                    break;
                }
            }
        }
        else if (abilityPool.Count > 0)
        {
            // An empty pool leaves the result null.
            result = abilityPool[Mathf.Min(abilityPool.Count - 1, kDeterministicAbilityIndices[_currentChoiceIndex])];
            _currentChoiceIndex = (_currentChoiceIndex + 1) % kDeterministicAbilityIndices.Length;
        }
            
        return result;
    }

    private int[] GetProbabilityWeights()
    {
        switch (_attributes.ClientStats.TickObjectName)
        {
            case "gllunit_3":
                return new []{1, 1, 10};

            default:
                return new []{10, 1, 5};
        }
    }

    private void ChooseAbility()
    {
        // Get the weightings for probabilities
        var probabilityWeights = GetProbabilityWeights();

        var abilityPool = new List<Ability>();

        // With an ability and a remembered enemy target, only abilities that can hit enemies or
        // self stay in the pool.
        if (_currentAbility != null && _currentEnemyTarget != null)
        {
            // Look for support abilities
            // NOTE: Currently, Fang is the only character that can do support abilities. This code will need to take into account each unit type
            // if there is more than one way to do support
            for (var j = 1; j < _abilities.Abilities.Length; j++)
            {
                var ability = _abilities.Abilities[j];
                if (ability != null && ability.IsSelectable)
                {
                    var attackTargets = ability.ClientStats.TargetResolution;
                    if (attackTargets.CanTargetEnemyUnit || attackTargets.CanTargetSelf)
                    {
                        abilityPool.Add(ability);
                    }
                }
            }
        }
        else
        {
            // Use a random ability where the ability is not the move ability and is not disabled
            for (var i = 1; i < _abilities.Abilities.Length; i++)
            {
                var ability = _abilities.Abilities[i];
                if (ability != null && ability.IsSelectable)
                {
                    abilityPool.Add(ability);
                }
            }    
        }
        
        _currentAbility = RandomAbility(abilityPool, probabilityWeights);
        
        // With no ability, the state stays ChooseAbility and is retried on the next evaluation.
        if (_currentAbility != null)
        {
            // Now find a new target
            ChangeState(State.FindTarget);
        }
    }

    private void FindTarget()
    {
        if (_currentAbility == null)
        {
            return;
        }
        
        // Is the current enemy target dead?
        if (_currentEnemyTarget != null && _currentEnemyTarget.IsDead)
        {
            _currentEnemyTarget = null;
        }

        // Get the list of players, and remove dead and untargetable ones
        var enemyPlayerUnits = GameModel.Instance.PlayerUnits(_enemyPlayerId);
        var ownPlayerUnits = GameModel.Instance.PlayerUnits(_ownPlayerId);
        
        Attributes target = null;

        var clientStats = _currentAbility.ClientStats;
        // Self-targeting takes priority over unit targeting when an ability allows both.
        if (clientStats.TargetResolution.CanTargetSelf)
        {
            target = _attributes;
        }
        else if (clientStats.TargetResolution.CanTargetEnemyUnit || clientStats.TargetResolution.CanTargetPlayerUnit)
        {
            if (_currentEnemyTarget != null)
            {
                target = _currentEnemyTarget;
            }
            else
            {
                var targetingEnemy = clientStats.TargetResolution.CanTargetEnemyUnit;
                IList<Attributes> potentialTargets = targetingEnemy ? enemyPlayerUnits : ownPlayerUnits;
                if (potentialTargets == null)
                {
                    return;
                }
                
                // Ranged abilities take the nearest unit by Manhattan distance, ignoring
                // obstacles; e.g. from (0,0), a unit at (2,3) is at distance 5.
                if (_currentAbility.ClientStats.TargetResolution.Range > 1)
                {
                    // If range is greater than 1, then just find target by closest tile
                    // Note: This should pretty much just be for ranged attacks
                    var bestDistance = int.MaxValue;
                    foreach (var potentialTarget in potentialTargets)
                    {
                        if (potentialTarget.IsDead || !potentialTarget.IsTargetable)
                        {
                            continue;
                        }
                        var currentDistance = Vector2i.ManhattanDistance(_attributes.TilePosition, potentialTarget.TilePosition);
                        if (currentDistance < bestDistance)
                        {
                            bestDistance = currentDistance;
                            target = potentialTarget;
                        }
                    }
                }
                else
                {
                    // If the range is just 1, then find the closest adjacent unit. Search around our unit until we find one
                    
                    // Unit types can move over other units of the same type, but not units of the other type or overpass
                    // Only allow traveling to other units if they would be an enemy
                    MapPathFinder.IsAdjacentDelegate checkAdjacent = delegate (ITileAdapter currentTile, ITileAdapter adjacentTile, bool ignoreOccupied)
                    {
                        var allowed = adjacentTile.IsPassable; // Obstacle
                        // Elevation steps of 2 or more are not crossed.
                        allowed &= Mathf.Abs(adjacentTile.Elevation - currentTile.Elevation) < 2; // Overpass
                        // The search can pass through enemy-occupied tiles, which lets it reach
                        // enemies further away, but never through allied units.
                        allowed &= adjacentTile.OccupyingSharedUnit == null || IsEnemy((Attributes)adjacentTile.OccupyingSharedUnit);
                        return allowed;
                    };

                    MapPathFinder.AdjacentTileVisitor checkTile = delegate(ITileAdapter currentTile, ITileAdapter adjacentTile, int adjacentDistance)
                    {
                        // Check if adjacent tile contains a unit
                        var attributes = (Attributes)adjacentTile.OccupyingSharedUnit;
                        if (attributes != null)
                        {
                            // Require the adjacent unit be the right type
                            if ((targetingEnemy && IsEnemy(attributes)) || (!targetingEnemy && IsAllied(attributes)))
                            {
                                if (!attributes.IsDead && attributes.IsTargetable)
                                {
                                    target = attributes;
                                    // Returning false stops the BFS, so the first matching unit
                                    // reached, the nearest by path, is kept.
                                    return false;
                                }
                            }
                        }
                        return true;
                    };
                    Map.Instance.PathFinder.PerformBFS(_attributes.TilePosition, checkAdjacent, checkTile, true);
                }
            }
        }

        if (target == null)
        {
            // If the target is null, clear out the ignore list so we can temporarily retarget units
            _ignoreTargets.Clear();
        }
        
        // A null target leaves the state at FindTarget, so the search repeats on the next
        // evaluation.
        SetTarget(target);
    }

    private bool UseAbility()
    {
        // At exactly 50% of MaxHealth the target already counts as nearly dead.
        var targetNearlyDead = _currentTarget != null && _currentTarget.Health <= 0.5f * _currentTarget.MaxHealth;
        var hitKillThreshold = MaxKills != -1 && (GameModel.Instance.ScoreForTeam(_attributes.PlayerId) >= MaxKills);
        
        var shouldUseCurrentAbility = _currentTarget != null &&
                                      !_currentTarget.IsDead &&
                                      (!StopAtHalfHealth || !IsEnemy(_currentTarget) || !targetNearlyDead) && // Attempts to chain on enemy targets
                                      !(IsEnemy(_currentTarget) && hitKillThreshold); // Should not hit enemy units if threshold reached

        if (!shouldUseCurrentAbility)
        {
            _currentTarget = null;
            _currentAbility = null;
            ChangeState(State.ChooseAbility); // Choose a different target
            return false;
        }

        var currentRange = _currentAbility.CheckRange(_attributes.TilePosition, _currentTarget.TilePosition);
        if (currentRange != TargetRange.InRange)
        {
            // If not in range, just pick a new ability
            ChangeState(State.ChooseAbility);
            return false;
        }

        // Check ability is valid
        if (_abilities.IsUsingAbility || _currentAbility.ClientStats.EnergyCost > _attributes.Energy)
        {
            return false;
        }

        _abilities.UseAbility(_currentAbility, _currentTarget.TilePosition);
        
        // Only games loop through abilities from here
        ChangeState(State.ChooseAbility);

        return true;
    }

    // Private Methods

    // Helper functions to determine if a target is friendly or not
    private bool IsEnemy(Attributes target)
    {
        return !IsAllied(target);
    }
    
    private bool IsAllied(Attributes target)
    {
        return target.PlayerId == _attributes.PlayerId;
    }
    
    /// <summary>
    /// Setup is deferred one frame, so EvaluateState must not run before then; the fields it uses
    /// are still null.
    /// </summary>
    private IEnumerator DoStartAi(int ownPlayerId, int enemyPlayerId, bool useRandom)
    {
        // Hack: Attributes (component for a Super Fang) loads in, but then is unloaded and new one is loaded by the master
        // Instead of fixing in Map.Instance.LoadEntities, I'll just add a null frame here since tutorial Fang AI does nothing anyway.
        yield return null;
        
        _ignoreTargets = new List<Attributes>();

        _attributes = GetComponent<Attributes>();
        _abilities = GetComponent<AbilityController>();
        // Ability 0 is always treated as movement; ability selection elsewhere starts at index 1.
        _moveAbility = _abilities.Abilities[0];

        _useRandom = useRandom;

        _enemyPlayerId = enemyPlayerId;
        _ownPlayerId = ownPlayerId;
        
        _state = State.ChooseAbility;
    }
}
