/*
 * Owns a unit's Ability components, each created on its own child GameObject, indexed the same way
 * as the unit stats and the server commands. Awake must cache Attributes before
 * InstantiateAbilities runs, because each Ability is initialized with it. UseAbility validates
 * locally, queues a USE_ABILITY update and raises AbilityCommandIssued. Status changes happen only
 * when the AbilityUsed and AbilityFinished commands are routed back by index, and the first of
 * these also raises AbilityCommandProcessed.
 */
using UnityEngine;
using System;
using TickShared;

[RequireComponent(typeof(Attributes))]
public class AbilityController : MonoBehaviour {
    #region Public Events

    public delegate void AbilityUsedDelegate(Ability ability, Vector2i targetLocation);

    /// <summary>
    /// Raised after ProcessAbilityUsed has moved the ability to Started.
    /// </summary>
    public event AbilityUsedDelegate AbilityCommandProcessed;

    public delegate void UseAbilityDelegate(Ability ability, Vector2i targetLocation);

    /// <summary>
    /// Raised after the local command has been queued, before any server reply.
    /// </summary>
    public event UseAbilityDelegate AbilityCommandIssued;

    #endregion

    #region Public properties

    public Ability[] Abilities {
        get {
            return _abilities;
        }
    }

    public Attributes Attributes {
        get {
            return _attributes;
        }
    }

    /// <summary>
    /// True while any ability is Started; UseAbility refuses new commands during that time.
    /// </summary>
    public bool IsUsingAbility {
        get {
            bool isUsingAbilty = false;

            foreach (Ability ability in Abilities) {
                if (ability.Status == Ability.AbilityStatus.Started) {
                    isUsingAbilty = true;
                    break;
                }
            }

            return isUsingAbilty;
        }
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Returns silently, raising no event, if the unit is dead, busy, outside EXECUTION state, or
    /// fails CheckRequirements. Success only queues the command; the ability's status is unchanged
    /// until ProcessAbilityUsed.
    /// </summary>
    public void UseAbility(Ability ability, Vector2i targetLocation) {
        if (_attributes.IsDead) {
            return;
        }
        else if (IsUsingAbility) {
            return;
        }
        else if (GameModel.Instance.GameState != GameStateChange.State.EXECUTION) {
            return;
        }
        else if (ability.CheckRequirements(targetLocation) != Targetability.TargetResult.VALID)
        {
            return;
        }

        UseAbility useAbilityCommand  = new UseAbility();
        useAbilityCommand.PlayerId    = _attributes.PlayerId;
        useAbilityCommand.UnitId      = _attributes.UnitId;
        useAbilityCommand.AbilityIndex = ability.AbilityIndex;
        useAbilityCommand.TargetLocation = targetLocation;

        GameModel.Instance.QueueUpdate(IncomingGameUpdate.Type.USE_ABILITY, useAbilityCommand);

        if(AbilityCommandIssued != null) {
            AbilityCommandIssued(ability, useAbilityCommand.TargetLocation);
        }
    }
    
    public void ProcessAbilityUsed(AbilityUsed command) {
        // Out-of-range indices are ignored, which covers negatives and anything at or beyond the
        // array length.
        if(command.AbilityIndex < Abilities.Length && command.AbilityIndex >= 0) {
            Ability ability = Abilities[command.AbilityIndex];
            ability.ProcessAbilityUsed();

            if (AbilityCommandProcessed != null) {
                AbilityCommandProcessed(ability, command.TargetLocation);
            }
        }
    }
    
    public void ProcessAbilityFinished(AbilityFinished command) {
        if(command.AbilityIndex < Abilities.Length && command.AbilityIndex >= 0) {
            Ability ability = Abilities[command.AbilityIndex];
            ability.ProcessAbilityFinished();
        }
    }
                
    /// <summary>
    /// Replaces the ability only for a non-empty name, an index in range, and a name that differs
    /// from the current one.
    /// </summary>
    public void ProcessAbilityChanged(UnitAbilityChanged command) {
        string   abilityName  = command.AbilityName;
        int      abilityIndex = (int) command.AbilityIndex;
        
        if (!String.IsNullOrEmpty(abilityName) &&
            abilityIndex >= 0 && abilityIndex < _abilities.Length &&
            abilityName != _abilities[abilityIndex].name) {
            
            InstantiateAbilityAtIndex(abilityName, abilityIndex);
        }
    }

    /// <summary>
    /// Rebuilds the array at the size of the stats list; array index i matches stats entry i.
    /// </summary>
    public void InstantiateAbilities(ClientUnitStats unitStats) {
        _abilities = new Ability[unitStats.Abilities.Count];

        for (int ii = 0; ii < unitStats.Abilities.Count; ii++) {
            InstantiateAbilityAtIndex(unitStats.Abilities[ii].TickObjectName, ii);
        }
    }

    #endregion

    #region Private methods

    private void InstantiateAbilityAtIndex(String abilityName, int index) {
        GameObject gameObject = new GameObject(abilityName);
        // AddComponent runs Ability.Awake immediately, and it loads stats by this GameObject's
        // name. Initialize follows after that.
        Ability ability = gameObject.AddComponent<Ability>();
        
        if (ability != null) {
            ability.Initialize(index, Attributes);
            ability.transform.parent = this.gameObject.transform;
            
            _abilities[index] = ability;
        }
    }

    protected virtual void Awake() {
        _attributes = GetComponent<Attributes>();
    }

    #endregion

    #region Private members

    private Ability[]   _abilities;
    private Attributes     _attributes;

    #endregion
}
