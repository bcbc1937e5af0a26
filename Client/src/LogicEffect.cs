using UnityEngine;
using TickShared;

public class LogicEffect : IEffectAdapter {
    #region Enumerations

    public enum EffectType
    {
        Normal,
        Duration,
        Charge,
        Decharge
    }

    #endregion

    #region LogicEffect

    #region Members

    // The type of this effect.  Normal effects do not have a duration or charge.
    // Duration effects exist for a length of time; charge effects for a number of turns.
    public EffectType   Type;

    // Time that this effect happened.
    public float AppliedTime;
    public int         Charges;
    public int         MaxCharges;
    public int Health;
    public int MaxHealth;

    // The instance ID for this effect comes from the server.  It is set when the unit
    // applies this effect, and is also used to find and remove instances of the effect,
    // when the server command to remove the effect is received.
    public int InstanceId;

    public int _sourcePlayerId;
    public int _sourceUnitId;
    public ClientEffectStats ClientStats;

    public ILogicEffectReceiver Receiver;

    #endregion

    #region Accessors
    public bool Dispellable {
        get {
            return ClientStats.Dispellable;
        }
    }

    public bool Impassable {
        get {
            return ClientStats.Impassable;
        }
    }

    public bool Invulnerable {
        get {
            return ClientStats.Invulnerable;
        }
    }

    public bool IsPlant {
        get {
            return ClientStats.IsPlant;
        }
    }

    public bool IsToughTile {
        get {
            return ClientStats.IsToughTile;
        }
    }

    public bool IsReserveTileEffect {
        get {
            return ClientStats.IsReserveTileEffect;
        }
    }

    public int SourcePlayerId {
        get {
            return _sourcePlayerId;
        }
    }

    public int SourceUnitId {
        get {
            return _sourceUnitId;
        }
    }

    // Implementation of IEffectAdapter
    public string EffectName { get; set; }

    #endregion

    #region Constructors

    public LogicEffect(EffectAppliedUnit effectUpdate) {
        Set(effectUpdate);
    }

    public LogicEffect(EffectAppliedTile effectUpdate) {
        Set(effectUpdate);
    }

    #endregion

    #region Methods

    public void Set(EffectAppliedUnit effectUpdate) {
        UpdateFields(effectUpdate.EffectId, effectUpdate.EffectName, 
                     effectUpdate.Duration, effectUpdate.CurrentCharge, -1,
                     effectUpdate.SourcePlayerId, effectUpdate.SourceUnitId);
    }

    public void Set(EffectAppliedTile effectUpdate) {
        // Tile effects have no duration or charge; -1 marks them unused. Unit effects pass -1 as
        // health.
        UpdateFields(effectUpdate.EffectId, effectUpdate.EffectName, -1.0f, -1, effectUpdate.CurrentHealth,
                     effectUpdate.SourcePlayerId, effectUpdate.SourceUnitId);
    }

    // Common application of effect attributes.
    private void UpdateFields(int instanceId, string effectName, float durationRemaining, 
                              int currentCharge, int effectHealth, 
                              int playerId, int unitId) {
        InstanceId       = instanceId;
        EffectName       = effectName;
        // Local receipt time, not the server's apply time.
        AppliedTime      = TimeManager.ElapsedTime;
        
        // Look up client effect stats.
        ClientStats      = ResourceManager.GetClientEffectStats(effectName);
        
        _sourcePlayerId  = playerId;
        _sourceUnitId    = unitId;

        // Priority is duration, then charges, then health. Health effects stay Normal. Charges and
        // Health are left unchanged unless their branch matches, so values from an earlier Set can
        // survive a reuse.
        Type             = EffectType.Normal;

        // With no stats for this name, the effect stays Normal.
        if (ClientStats != null) {
            if (ClientStats.Duration > 0.0f) {
                Type = EffectType.Duration;
            }
            else if (ClientStats.MaxCharges > 0) {
                Charges    = currentCharge;
                MaxCharges = ClientStats.MaxCharges;
                
                Type = ClientStats.EffectChargesUp ? EffectType.Charge : EffectType.Decharge;
            }
            else if (ClientStats.MaxHealth > 0) {
                Health    = effectHealth;
                MaxHealth = ClientStats.MaxHealth;
            }
        }
    }

    #endregion
    #endregion
}
