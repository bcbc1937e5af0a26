/*
 * Keeps one game unit's live state (health, energy, tile, abilities and a list of persistent
 * effects) and queues outgoing updates through Game when its mutators change that state. Derived
 * attributes such as Defense, MaxHealth, Spirit and the damage modifiers are recomputed on every
 * read by folding the AttributesModEffect entries of the effect list over the base values in
 * Stats. Adding or removing an effect snapshots those attributes before and after, then queues an
 * update for each one that moved. Stats must be assigned through SetSerializedData before Awake
 * builds the ability arrays from it. The _health and _energy fields start at zero, so
 * InitializeAttributes is what fills them. ConstructSnapshot rebuilds the unit's whole visible
 * state as a list of updates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JsonFx.Json;
using TickShared;
using TickShared.Signaling;
using Animation = TickShared.Animation;

namespace TickLogic
{
    public class Unit : TickObject, EffectReceiver, IUnitAdapter, ISnapshotProvider
    {
        public delegate void AttributeChangeDelegate(Unit unit, float delta, float newValue);
        public delegate void AbilityChangeDelegate(Unit unit);
        public delegate void UnitAbilityUpdateDelegate(Unit unit, Ability ability);
        public delegate void UnitTileDelegate(Unit unit, Tile tile);

        private const float unitIdleInitialSeconds = 10.0f;
        private const float unitIdleCycleSeconds = 30.0f;

        public UnitStats Stats;
        public Player Player;
        public int UnitIndex;
        private float _energy;
        /// <summary>
        /// Written only through UpdateHealth, which clamps it to the range 0 to MaxHealth as
        /// MaxHealth stands at that moment.
        /// </summary>
        private float _health;
        /// <summary>
        /// Kept in the order effects were added. The clear and dispel loops walk it from the end,
        /// so the newest match is handled first, and most derived attribute getters fold over it on
        /// each read.
        /// </summary>
        private List<Effect> _persistentEffects;
        /// <summary>
        /// Effects capped per Name by AddLimitedCastEffect, which clears the oldest ones once the
        /// cap is exceeded.
        /// </summary>
        public List<Effect> LimitedCastEffects;
        private Tile _tile;
        private Ability[] _baseAbilities;
        private Ability[] _availableAbilities;
        private bool[] _abilitiesEnabled;
        /// <summary>
        /// Lowest EnergyCost among the available abilities, starting from MaxEnergy. It is
        /// recomputed in Awake and UpdateAbilities.
        /// </summary>
        private float _minimumAbilityEnergy;
        /// <summary>
        /// The most recent UnitMoving update, stamped with the GameTime it was sent. IsMoving and
        /// ConstructSnapshot read it, and it is not cleared on arrival, so IsMoving relies on the
        /// time check.
        /// </summary>
        private OutgoingGameUpdate _lastMoveUpdate;
        private AttributeChangeDelegate _healthChangedInvoker;
        private UnitAbilityUpdateDelegate _executionStarted;
        private UnitTileDelegate _occupyingTileChanged;

        public bool IsMoving
        {
            // True while the time elapsed since the last move was sent is shorter than its arrival
            // delta. For example, a move sent at 5.0 with ArrivalDeltaSeconds 2.0 still counts as
            // moving at 6.5, because 2.0 > 1.5, and stops counting at 7.0.
            get { return _lastMoveUpdate != null && _lastMoveUpdate.UnitMoving.ArrivalDeltaSeconds > Game.ElapsedSeconds - _lastMoveUpdate.GameTime; }
        }

        public MovementEffect CurrentMovementEffect
        {
            // Returns the first MovementEffect in the list, or null when there is none.
            // AddPersistentEffect clears any existing one before adding a new one, so only one is
            // held through that path.
            get { return (MovementEffect) _persistentEffects.Find(obj => obj is MovementEffect); }
        }

        public bool IsPet
        {
            get
            {
                return Stats.IsPet;
            }
        }

        public event AttributeChangeDelegate HealthChanged
        {
            add{ _healthChangedInvoker += value; }
            remove{ _healthChangedInvoker -= value; }
        }


        public event UnitAbilityUpdateDelegate UnitAbilityExecutionStarted
        {
            add { _executionStarted += value; }
            remove { _executionStarted -= value; }
        }

        public event UnitTileDelegate OccupyingTileChanged
        {
            add { _occupyingTileChanged += value; }
            remove { _occupyingTileChanged -= value; }
        }

        public Ability[] Abilities
        {
            get{ return _availableAbilities; }
        }

        public bool[] AbilitiesEnabled
        {
            get { return _abilitiesEnabled; }
        }

        public bool HasMinimumEnergyForAnAbility
        {
            // The comparison is strict, so energy exactly equal to the cheapest cost gives false.
            get { return Energy > _minimumAbilityEnergy; }
        }

        public List<Effect> PersistentEffects
        {
            get { return _persistentEffects; }
        }

        public List<IEffectAdapter> SharedEffects
        {
            // Builds a new list on each read, so changes to it do not affect the unit's effects.
            get { return _persistentEffects.ConvertAll(obj => (IEffectAdapter) obj); }
        }

        public Vector2i TilePosition
        {
            get { return _tile.Position; }
        }

        public Tile Tile
        {
            get { return _tile; }
        }

        public ITileAdapter SharedTileAdapter
        {
            get { return _tile; }
        }

        public int UnitId
        {
            get { return UnitIndex; }
        }

        public int PlayerId
        {
            get { return Player.PlayerId; }
        }

        public Vector3 Defense
        {
            get
            {
                Vector3 defense = Stats.BaseDefense;
                
                foreach (Effect e in _persistentEffects)
                {
                    if (e is AttributesModEffect)
                    {
                        // Each effect's relative mod scales the base defense per component. For
                        // example, base (10, 20, 0) with relative (0.5, -0.5, 0) contributes (5,
                        // -10, 0).
                        Vector3 effectDefense = Vector3.Scale(((AttributesModEffect) e).ActualDefenseModRelative, Stats.BaseDefense);
                        const int count = 3;
                        for (int i = 0; i < count; i++)
                        {
                            // A negative min or max means that component has no bound. Otherwise
                            // the contribution is clamped into the bound, so a contribution of 5
                            // with a min of 8 becomes 8.
                            if (((AttributesModEffect) e).ActualDefenseModMin[i] >= 0.0f)
                            {
                                effectDefense[i] = Mathf.Max(effectDefense[i], ((AttributesModEffect) e).ActualDefenseModMin[i]);
                            }
                                
                            if (((AttributesModEffect) e).ActualDefenseModMax[i] >= 0.0f)
                            {
                                effectDefense[i] = Mathf.Min(effectDefense[i], ((AttributesModEffect) e).ActualDefenseModMax[i]);
                            }
                        }
                        defense += effectDefense;
                    }
                }

                // Only an upper cap from GlobalConfig applies to the summed total, component by
                // component. Effects that subtract more than the base can still leave a component
                // below zero.
                defense = Vector3.Min(defense, GameDatabase.Instance.GlobalConfig.MaxDefense);
                return defense;
            }
        }

        public float MaxHealth
        {
            get
            {
                // Starts at 1 so the relative mods add to a multiplier. For example, 100 base with
                // mods 0.1 and 0.055 gives 100 * 1.155 = 115.5, which Ceil rounds up to 116.
                float result = 1.0f;

                foreach (Effect e in _persistentEffects)
                {
                    if (e is AttributesModEffect)
                    {
                        result += ((AttributesModEffect) e).ActualMaxHealthModRelative;
                    }
                }

                return Mathf.Ceil(Stats.MaxHealth * result);
            }
        }

        public float Health
        {
            // Negative values read as 0.
            get { return Math.Max(0.0f, _health); }
        }

        public float MaxEnergy
        {
            get { return Stats.MaxEnergy; }
        }

        public float Energy
        {
            get { return _energy; }
        }

        public float Speed
        {
            get
            {
                return Stats.BaseSpeed;
            }
        }

        public float BasicAttackAccuracy
        {
            get
            {
                // Starts at 1 so the result is a multiplier. Two effects of -0.25 each give 0.5.
                float result = 1.0f;

                foreach (Effect e in _persistentEffects)
                {
                    if (e is AttributesModEffect)
                    {
                        result += ((AttributesModEffect) e).ActualBasicAttackAccuracyModRelative;
                    }
                }

                return result;
            }
        }

        public float OverallAttackDamageModRelative
        {
            get
            {
                // Starts at 0, so the result is the net relative bonus rather than a multiplier.
                // DefenderDamageModRelative below follows the same rule.
                float result = 0.0f;

                foreach (Effect e in _persistentEffects)
                {
                    if (e is AttributesModEffect)
                    {
                        result += ((AttributesModEffect) e).ActualOverallAttackModRelative;
                    }
                }

                return result;
            }
        }

        public float DefenderDamageModRelative
        {
            get
            {
                float result = 0.0f;

                foreach (Effect e in _persistentEffects)
                {
                    if (e is AttributesModEffect)
                    {
                        result += ((AttributesModEffect) e).ActualDefenderDamageModRelative;
                    }
                }

                return result;
            }
        }

        public Vector3 DamageTupleModAbsolute
        {
            get
            {
                // Plain component-wise sums of every effect's absolute and numeric damage tuples.
                // With no AttributesModEffect the result is zero.
                Vector3 result = Vector3.zero;

                foreach (Effect e in _persistentEffects)
                {
                    if (e is AttributesModEffect)
                    {
                        result += ((AttributesModEffect) e).ActualDamageTupleModAbsolute;
                    }
                }

                return result;
            }
        }

        public Vector3 DamageTupleModNumeric
        {
            get
            {
                Vector3 result = Vector3.zero;

                foreach (Effect e in _persistentEffects)
                {
                    if (e is AttributesModEffect)
                    {
                        result += ((AttributesModEffect) e).ActualDamageTupleModNumeric;
                    }
                }

                return result;
            }
        }

        public bool IsDead
        {
            get
            {
                // An exact compare works because UpdateHealth clamps to exactly 0.0f and Health
                // turns negatives into 0.
                return Health == 0.0f;
            }
        }

        public float Spirit
        {
            get
            {
                float spiritModRelative = 0.0f;
                float baseSpiritModRelative = 0.0f;

                foreach (Effect e in _persistentEffects)
                {
                    if (e is AttributesModEffect)
                    {
                        spiritModRelative += ((AttributesModEffect)e).ActualSpiritModRelative;
                        baseSpiritModRelative += ((AttributesModEffect)e).ActualBaseSpiritModRelative;
                    }
                }

                // The two relative sums multiply rather than add. Base 10 with a spirit mod of 0.2
                // and a base-spirit mod of 0.5 gives 10 * 1.2 * 1.5 = 18. With no Stats the base
                // is 1.
                return (Stats == null ? 1 : Stats.BaseSpirit) * (1.0f + spiritModRelative) * (1.0f + baseSpiritModRelative);
            }
        }

        public bool IsDisabled
        {
            get
            {
                // HasEffect matches subclasses too, so any StunEffect-derived effect disables the
                // unit.
                return HasEffect(typeof (StunEffect));
            }
        }

        public bool IsVisible
        {
            get
            {
                return !HasEffect(typeof (InvisibleEffect));
            }
        }

        public float DamageMultiplier
        {
            get
            {
                return Stats.DamageMultiplier;
            }
        }

        public List<string> EffectNames
        {
            get
            {
                return _persistentEffects.ConvertAll(obj => obj.Name);
            }
        }

        public bool IsUsingAbility
        {
            get { return AbilityInUse != null; }
        }

        public Ability AbilityInUse
        {
            get
            {
                // Scans the available abilities in slot order, including swapped-in ones, and
                // returns the first one that is Started or Animating.
                return Array.Find(Abilities, obj => obj.Status == Ability.AbilityStatus.Started || obj.Status == Ability.AbilityStatus.Animating);
            }
        }

        /* Public Unit Methods */

        public bool HasEffect(Type type)
        {
            // Uses IsInstanceOfType, so subclasses match and typeof(Effect) matches every entry.
            foreach (Effect e in _persistentEffects)
            {
                if (type.IsInstanceOfType(e))
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasCondition(string condition)
        {
            switch (condition)
            {
                case "u:IsDead":
                    return IsDead;
                case "u:IsPet":
                    return IsPet;
                case "u:HasDispellableEffect":
                    // True if any held effect, of any type, is dispellable.
                    return _persistentEffects.Exists(obj => obj.Stats.Dispellable);
                case "u:MoveRange2":
                    // The move-range conditions read base slot 0 and ignore any swap. With no base
                    // abilities, the index throws IndexOutOfRangeException.
                    return _baseAbilities[0].Stats.Targetability.Range == 2;
                case "u:MoveRange3":
                    return _baseAbilities[0].Stats.Targetability.Range == 3;
                case "u:MoveRange4":
                    return _baseAbilities[0].Stats.Targetability.Range == 4;
                default:
                    // Any other string is treated as an effect Name, so an unknown condition gives
                    // false unless an effect has exactly that Name.
                    return HasEffectWithId(condition);
            }
        }

        public bool HasEffectWithId(string objectName)
        {
            // Exact, case-sensitive match on Name.
            return _persistentEffects.Find(obj => obj.Name == objectName) != null;
        }

        public List<T> EffectsOfType<T>() where T : Effect
        {
            List<T> effects = new List<T>();
            foreach (Effect effect in _persistentEffects)
            {
                if (effect is T)
                {
                    effects.Add((T) effect);
                }
            }

            return effects;
        }

        public void AddPersistentEffect(Effect effect)
        {
            // Replaces the current movement: the old one is interrupted as OtherMovement and
            // removed before the new one enters the list.
            if (effect is MovementEffect)
            {
                ClearLastMovementEffect();
            }

            // Snapshots taken on both sides of the add let CheckForAttributesChange queue only the
            // attributes this effect actually changed. Those updates are queued before the
            // EffectApplied update.
            PersistentEffectAttributes oldAttributres = new PersistentEffectAttributes(this);
            _persistentEffects.Add(effect);
            PersistentEffectAttributes newAttributres = new PersistentEffectAttributes(this);
            CheckForAttributesChange(oldAttributres, newAttributres);

            QueueEffectApplied(effect);
        }

        public void ClearLastMovementEffect()
        {
            if (CurrentMovementEffect != null)
            {
                CurrentMovementEffect.InterruptMovement(MovementEffect.InterruptType.OtherMovement);
                RemovePersistentEffect(CurrentMovementEffect);
            }
        }

        public void AddLimitedCastEffect(Effect effect, int max)
        {
            // A max of zero or less leaves the effect untracked, with no cap applied.
            if (max > 0)
            {
                LimitedCastEffects.Add(effect);
                var limitedEffects = LimitedCastEffects.FindAll(obj => obj.Name == effect.Name);
                // The loop counts on the local list, so it ends whatever Clear does to
                // LimitedCastEffects. For example, with max 2 and a third cast of the same Name,
                // the oldest one is cleared and dropped locally, leaving two.
                while (limitedEffects.Count > max)
                {
                    var firstCastEffectOfType = limitedEffects[0];
                    firstCastEffectOfType.Clear();
                    limitedEffects.Remove(firstCastEffectOfType);
                }
            }
        }

        public void RemoveLimitedCastEffect(Effect effect)
        {
            LimitedCastEffects.Remove(effect);
        }

        public void QueueEffectApplied(Effect effect)
        {
            EffectAppliedUnit update = effect.CreateEffectAppliedUpdateForUnit(this);
            Game.QueueOutput(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.EffectApplied, update));
        }

        public void RemovePersistentEffect(Effect effect)
        {
            PersistentEffectAttributes oldAttributres = new PersistentEffectAttributes(this);
            _persistentEffects.Remove(effect);
            PersistentEffectAttributes newAttributres = new PersistentEffectAttributes(this);
            CheckForAttributesChange(oldAttributres, newAttributres);
            
            // Game is told to drop the effect by InstanceId after the attribute updates are
            // queued.
            Game.RemoveEffect(effect.InstanceId);
        }

        public void RemovePersistentEffect(string objectName)
        {
            // Clears only the first (oldest) match. It iterates a copy so the loop is unaffected
            // if Clear changes the effect list.
            List<Effect> effects = new List<Effect>(_persistentEffects);
            for (int i = 0; i < effects.Count; i++)
            {
                if (effects[i].Name == objectName)
                {
                    effects[i].Clear();
                    break;
                }
            }
        }

        public void ClearEffectsWithId(string objectName)
        {
            List<Effect> effects = new List<Effect>(_persistentEffects);
            // Goes backwards over a copy: every match is cleared, newest first.
            for (int i = effects.Count - 1; i >= 0; --i)
            {
                if (effects[i].Name == objectName)
                {
                    effects[i].Clear();
                }
            }
        }

        public void ClearEffectsOfType(Type type)
        {
            List<Effect> effects = new List<Effect>(_persistentEffects);
            for (int i = effects.Count - 1; i >= 0; --i)
            {
                if (type.IsInstanceOfType(effects[i]))
                {
                    effects[i].Clear();
                }
            }
        }

        public void DispelEffectWithId(string effectName)
        {
            bool before = false;
            // A leading "*" means every matching dispellable effect is cleared instead of just
            // one. TrimStart removes all leading asterisks, so "*" alone becomes the empty name.
            if (effectName != null && effectName.StartsWith("*"))
            {
                effectName = effectName.TrimStart(new char[] {'*'});
                before = true;
            }
            
            List<Effect> effects = new List<Effect>(_persistentEffects);
            for (int i = effects.Count - 1; i >= 0; --i)
            {
                if (effects[i].Stats.Dispellable)
                {
                    // The empty name matches any dispellable effect. So "Poison" clears the newest
                    // dispellable Poison, "*Poison" clears all of them, "" clears the newest
                    // dispellable effect, and "*" clears every dispellable effect.
                    if (effectName == effects[i].Name || effectName == string.Empty)
                    {
                        effects[i].Clear();
                        
                        if(!before)
                            return;
                    }
                }
            }
        }

        public void DispelAllEffects()
        {
            // Clears every dispellable effect, newest first, iterating a copy of the list.
            List<Effect> effects = new List<Effect>(_persistentEffects);
            for (int i = effects.Count - 1; i >= 0; --i)
            {
                if (effects[i].Stats.Dispellable)
                {
                    effects[i].Clear();
                }
            }
        }

        public List<OutgoingGameUpdate> ConstructSnapshot()
        {
            List<OutgoingGameUpdate> updates = new List<OutgoingGameUpdate>();

            // List order: spawn, attributes, current tile, and then, only for a living unit, one
            // AbilityFinished per slot, any remaining move, and the in-use ability's command.
            updates.Add(CreateSpawnUpdate());
            updates.AddRange(CreateAttributesUpdates());

            UnitMoved unitMoved = new UnitMoved();
            unitMoved.PlayerId = PlayerId;
            unitMoved.UnitId = UnitIndex;
            unitMoved.CurrentTile = TilePosition;
            updates.Add(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.UnitMoved, unitMoved));

            if (!IsDead)
            {
                // Sends an AbilityFinished for every slot, whether in use or not, before any
                // current command is added.
                for (int i = 0; i < Abilities.Length; ++i)
                {
                    AbilityFinished abilityUpdate = new AbilityFinished();
                    abilityUpdate.PlayerId = PlayerId;
                    abilityUpdate.UnitId = UnitIndex;
                    abilityUpdate.AbilityIndex = i;
                    updates.Add(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.AbilityFinished, abilityUpdate));
                }
                
                if (IsMoving)
                {
                    // Rewrites the stored move in place so it carries only the remaining travel
                    // time. For example, a move sent at 5.0 with 2.0 seconds, snapshotted at 6.5,
                    // becomes 0.5 seconds stamped 6.5, and IsMoving still agrees.
                    _lastMoveUpdate.UnitMoving.ArrivalDeltaSeconds -= Game.ElapsedSeconds - _lastMoveUpdate.GameTime;
                    _lastMoveUpdate.GameTime = Game.ElapsedSeconds;
                    updates.Add(_lastMoveUpdate);
                }
                
                // if using ability
                Ability currentAbility = AbilityInUse;
                if (currentAbility != null)
                {
                    updates.Add(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.UnitAbilityCommand, currentAbility.CurrentCommand));
                }
            }

            return updates;
        }

        private List<OutgoingGameUpdate> CreateAttributesUpdates()
        {
            // The delta arguments must match ConstructAttributeUpdate's casts: boxed 0.0f for
            // floats, Vector3.zero for Defense, and bools, whose delta is ignored. Passing an int
            // 0 would throw on unboxing.
            return new List<OutgoingGameUpdate>
            {
                ConstructAttributeUpdate(UnitAttributeChanged.AttributeType.MaxHealth, MaxHealth, 0.0f),
                ConstructAttributeUpdate(UnitAttributeChanged.AttributeType.Defense, Defense, Vector3.zero),
                ConstructAttributeUpdate(UnitAttributeChanged.AttributeType.Energy, Energy, 0.0f),
                ConstructAttributeUpdate(UnitAttributeChanged.AttributeType.Health, Health, 0.0f),
                ConstructAttributeUpdate(UnitAttributeChanged.AttributeType.Speed, Speed, 0.0f),
                ConstructAttributeUpdate(UnitAttributeChanged.AttributeType.Spirit, Spirit, 0.0f),
                ConstructAttributeUpdate(UnitAttributeChanged.AttributeType.IsDisabled, IsDisabled, false),
                ConstructAttributeUpdate(UnitAttributeChanged.AttributeType.IsVisible, IsVisible, true)
            };
        }

        public OutgoingGameUpdate CreateSpawnUpdate()
        {
            // Spawns at the current tile. The overload below lets a caller spawn the unit at
            // another position.
            return CreateSpawnUpdate(TilePosition);
        }

        public OutgoingGameUpdate CreateSpawnUpdate(Vector2i tilePosition)
        {
            UnitSpawned update = new UnitSpawned();

            update.PlayerId = PlayerId;
            update.UnitId = UnitIndex;
            update.UnitName = Name;
            update.PlayerControllable = true;
            update.Location = tilePosition;
            update.PrefabId = Stats.PrefabId;
            return Game.WrapOutputUpdate(OutgoingGameUpdate.Type.UnitSpawned, update);
        }

        public void RemovePersistentEffectsOwnedByObject(TickObject owner)
        {
            // Walks the live list backwards, so entries not yet visited keep their indices even if
            // Clear removes the current one.
            for (int i = _persistentEffects.Count - 1; i >= 0; --i)
            {
                if (_persistentEffects[i].Owner == owner)
                {
                    _persistentEffects[i].Clear();
                }
            }
        }

        /* Public Attribute Mutators */

        public void ApplyHealthDelta(float delta)
        {
            // The clamped health is queued with the raw delta. For example, health 20 with a delta
            // of -50 stores 0 and queues value 0 with delta -50.
            UpdateHealth(_health + delta);
            QueueAttributeUpdate(UnitAttributeChanged.AttributeType.Health, _health, delta);
        }

        public void ApplyDamage(float damage)
        {
            // Positive damage lowers health, and negative damage heals.
            float delta = damage; // clamping happens in ApplyHealthDelta.
            ApplyHealthDelta(-delta);
        }

        public void ApplyEnergyDelta(float delta)
        {
            // Energy is clamped to 0 to MaxEnergy like health, and the raw delta is queued with
            // the clamped value.
            UpdateEnergy(_energy + delta);
            QueueAttributeUpdate(UnitAttributeChanged.AttributeType.Energy, _energy, delta);
        }

        public void InitializeAttributes()
        {
            // Fills health and energy from their zero starting values. Calling it again keeps
            // health at its cap and adds InitialEnergy again, up to MaxEnergy.
            ApplyHealthDelta(MaxHealth);
            ApplyEnergyDelta(Stats.InitialEnergy);
        }

        /// <summary>
        /// Announces a move and records it for IsMoving without changing the unit's tile. Occupy is
        /// the path that asks the map to move the unit.
        /// </summary>
        public bool MoveTowards(Tile targetTile, float secondsToArrival, bool ownsMovement, MapPathFinder.IsAdjacentDelegate isAdjacent, Animation animation = Animation.Walk)
        {
            bool moved = false;
            if (!IsDead && targetTile != null)
            {
                // The target must be the current tile or one that isAdjacent accepts. Otherwise
                // the method returns false and nothing is queued.
                if (targetTile == Tile || isAdjacent(Tile, targetTile, true))
                {
                    UnitMoving updateData = new UnitMoving();
                    updateData.PlayerId = PlayerId;
                    updateData.UnitId = UnitIndex;
                    updateData.NextTile = targetTile.Position;
                    updateData.ArrivalDeltaSeconds = secondsToArrival;
                    updateData.OwnsMovement = ownsMovement;
                    updateData.Animation = animation;
                    OutgoingGameUpdate update = Game.WrapOutputUpdate(OutgoingGameUpdate.Type.UnitMoving, updateData);
                    _lastMoveUpdate = update;
                    // Stamping GameTime is what lets IsMoving and ConstructSnapshot measure how
                    // much of the travel time has passed.
                    _lastMoveUpdate.GameTime = Game.ElapsedSeconds;
                    Game.QueueOutput(update);
                    moved = true;
                }
            }
            return moved;
        }

        public bool Occupy(Tile targetTile, MapPathFinder.IsAdjacentDelegate isAdjacent, bool sendBlockedEvent=true)
        {
            bool occupied = false;
            if (!IsDead && targetTile != null)
            {
                // The map decides whether the move is allowed. A dead unit or a null tile returns
                // false without any blocked message.
                if (Game.Map.TryMoveUnit(this, targetTile.Position, isAdjacent))
                {
                    UnitMoved updateData = new UnitMoved();
                    updateData.PlayerId = PlayerId;
                    updateData.UnitId = UnitIndex;
                    updateData.CurrentTile = targetTile.Position;

                    Game.QueueOutput(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.UnitMoved, updateData));
                    occupied = true;
                }
                else if (sendBlockedEvent)
                {
                    TextEvent update = new TextEvent();
                    update.Location = targetTile.Position;
                    update.MessageType = TextEvent.Message.UnitBlocked;
                    Game.QueueOutput(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.TextEvent, update));
                }
            }
            return occupied;
        }

        public void UpdateTile(Tile nextTile)
        {
            // The event fires even when nextTile equals the current tile, since no comparison is
            // made.
            _tile = nextTile;
            
            if (_occupyingTileChanged != null)
            {
                _occupyingTileChanged(this, nextTile);
            }
        }

        public Targetability.TargetResult CanTargetTile(Tile tile, Targetability targetability)
        {
            Targetability.TargetResult result = Targetability.TargetResult.InvalidTarget;
            if (tile != null)
            {
                // A null tile gives InvalidTarget. Otherwise the tile's occupying unit, which may
                // be null, is passed along.
                result = targetability.CanTargetTile(this, tile.OccupyingUnit, tile, true);
            }
            return result;
        }

        public override string ToString()
        {
            return string.Format("UnitIndex:{0} Player:{1} {2}", UnitIndex, PlayerId, Name);
        }

        public OutgoingGameUpdate ConstructAttributeUpdate(UnitAttributeChanged.AttributeType type, object value, object delta)
        {
            UnitAttributeChanged unitAttributeChangedData = new UnitAttributeChanged();
            unitAttributeChangedData.PlayerId = PlayerId;
            unitAttributeChangedData.UnitId = UnitIndex;
            unitAttributeChangedData.Attribute = type;
            // The value and delta arguments are unboxed by attribute type: float for Energy,
            // Health, Spirit, MaxHealth and Speed, and Vector3 for Defense. The bool types read
            // only the value, so null is a valid delta for them.
            switch (unitAttributeChangedData.Attribute)
            {
                case UnitAttributeChanged.AttributeType.Energy:
                    unitAttributeChangedData.FloatValue = (float)value;
                    unitAttributeChangedData.FloatDelta = (float)delta;
                    break;
                case UnitAttributeChanged.AttributeType.Health:
                    unitAttributeChangedData.FloatValue = (float)value;
                    unitAttributeChangedData.FloatDelta = (float)delta;
                    break;
                case UnitAttributeChanged.AttributeType.Defense:
                    unitAttributeChangedData.Vector3Value = (Vector3)value;
                    unitAttributeChangedData.Vector3Delta = (Vector3)delta;
                    break;
                case UnitAttributeChanged.AttributeType.Spirit:
                    unitAttributeChangedData.FloatValue = (float)value;
                    unitAttributeChangedData.FloatDelta = (float)delta;
                    break;

                case UnitAttributeChanged.AttributeType.MaxHealth:
                    unitAttributeChangedData.FloatValue = (float)value;
                    unitAttributeChangedData.FloatDelta = (float)delta;
                    break;

                case UnitAttributeChanged.AttributeType.Speed:
                    unitAttributeChangedData.FloatValue = (float)value;
                    unitAttributeChangedData.FloatDelta = (float)delta;
                    break;

                case UnitAttributeChanged.AttributeType.IsDisabled:
                    unitAttributeChangedData.BoolValue = (bool)value;
                    break;
                    
                case UnitAttributeChanged.AttributeType.IsVisible:
                    unitAttributeChangedData.BoolValue = (bool) value;
                    break;

                default:
                    // Any attribute type without a case here throws, including types defined
                    // later.
                    throw new ArgumentOutOfRangeException();
                
            }

            return Game.WrapOutputUpdate(OutgoingGameUpdate.Type.UnitAttributeChanged, unitAttributeChangedData);
        }

        private void QueueAttributeUpdate(UnitAttributeChanged.AttributeType type, object value, object delta)
        {
            Game.QueueOutput(ConstructAttributeUpdate(type, value, delta));
        }

        private void UpdateHealth(float newValue)
        {
            // Clamps before computing delta, so the HealthChanged event receives the clamped
            // change. For example, 90 healed by 50 with MaxHealth 100 reports delta 10 and value
            // 100.
            newValue = Mathf.Clamp(newValue, 0.0f, MaxHealth);
            float delta = newValue - _health;
            if (delta != 0)
            {
                _health = newValue;
                if (_healthChangedInvoker != null)
                {
                    _healthChangedInvoker(this, delta, _health);
                }
            }

            // Zero health clears every effect, because typeof(Effect) matches all of them. This
            // runs on each call that leaves health at 0, even when it was already 0.
            if (newValue <= 0.0f)
            {
                ClearEffectsOfType(typeof (Effect));
            }
        }

        private void UpdateEnergy(float newValue)
        {
            // Clamped to 0 to MaxEnergy. No event is raised for energy changes.
            newValue = Mathf.Clamp(newValue, 0.0f, Stats.MaxEnergy);
            float delta = newValue - _energy;
            if (delta != 0)
            {
                _energy = newValue;
            }
        }

        /// <summary>
        /// Snapshot of the attributes that effects can change, taken before and after each effect
        /// add or remove. Health and Energy are not included.
        /// </summary>
        private struct PersistentEffectAttributes
        {
            public Vector3 Defense;
            public float MaxHealth;
            public float Spirit;
            public float Speed;
            public bool IsDisabled;
            public bool IsVisible;

            public PersistentEffectAttributes(Unit unit)
            {
                Defense = unit.Defense;
                MaxHealth = unit.MaxHealth;
                Spirit = unit.Spirit;
                Speed = unit.Speed;
                IsDisabled = unit.IsDisabled;
                IsVisible = unit.IsVisible;
            }
        }

        private void CheckForAttributesChange(PersistentEffectAttributes previous, PersistentEffectAttributes current)
        {
            // Both maps hold boxed values, so one loop can handle the float, Vector3 and bool
            // attributes.
            Dictionary<UnitAttributeChanged.AttributeType, object> currentAttributes = new Dictionary<UnitAttributeChanged.AttributeType, object>();
            currentAttributes[UnitAttributeChanged.AttributeType.Spirit] = current.Spirit;
            currentAttributes[UnitAttributeChanged.AttributeType.Speed] = current.Speed;
            currentAttributes[UnitAttributeChanged.AttributeType.MaxHealth] = current.MaxHealth;
            currentAttributes[UnitAttributeChanged.AttributeType.Defense] = current.Defense;
            currentAttributes[UnitAttributeChanged.AttributeType.IsDisabled] = current.IsDisabled;
            currentAttributes[UnitAttributeChanged.AttributeType.IsVisible] = current.IsVisible;

            Dictionary<UnitAttributeChanged.AttributeType, object> deltas = new Dictionary<UnitAttributeChanged.AttributeType, object>();
            deltas[UnitAttributeChanged.AttributeType.Spirit] = current.Spirit - previous.Spirit;
            deltas[UnitAttributeChanged.AttributeType.Speed] = current.Speed - previous.Speed;
            deltas[UnitAttributeChanged.AttributeType.MaxHealth] = current.MaxHealth - previous.MaxHealth;
            deltas[UnitAttributeChanged.AttributeType.Defense] = current.Defense - previous.Defense;
            deltas[UnitAttributeChanged.AttributeType.IsDisabled] = current.IsDisabled != previous.IsDisabled;
            deltas[UnitAttributeChanged.AttributeType.IsVisible] = current.IsVisible != previous.IsVisible;

            foreach (var delta in deltas.Keys)
            {
                object value = deltas[delta];

                // Float and Vector3 attributes are queued only when their difference is nonzero.
                // For example, MaxHealth going from 100 to 116 queues value 116 with delta 16.
                if (value is float && (float) value != 0.0f || value is Vector3 && (Vector3) value != Vector3.zero)
                {
                    QueueAttributeUpdate(delta, currentAttributes[delta], value);
                }
                else if (value is bool && (bool) value)
                {
                    // A bool attribute is queued when it flipped, carrying its new value and a
                    // null delta. Adding a first stun sends IsDisabled true.
                    QueueAttributeUpdate(delta, currentAttributes[delta], null);
                }
            }
        }

        public void ExecuteUseAbilityRequest(UseAbility command)
        {
            if (IsDead)
            {
                return;
            }

            // Dead units and out-of-range indices are ignored silently. The started event fires
            // only when StartCommandRequest returns true.
            if (command.AbilityIndex < Abilities.Length && command.AbilityIndex >= 0)
            {
                Ability ability = Abilities[command.AbilityIndex];
                bool started = ability.StartCommandRequest(command);
                if (started && _executionStarted != null)
                {
                    _executionStarted(this, ability);
                }
            }
        }

        public void UpdateAbilities()
        {
            // Rebuilds from the base abilities on each call, so a removed swap effect restores the
            // base ability and a removed disable effect re-enables its slot.
            Ability[] udpatedAbilities = _baseAbilities.Clone() as Ability[];
            bool[] updatedAbilitiesEnables = new bool[_abilitiesEnabled.Length];
            for (int i = 0; i < updatedAbilitiesEnables.Length; i++)
            {
                updatedAbilitiesEnables[i] = true;
            }
            
            foreach (Effect e in _persistentEffects)
            {
                if (e is AbilitySwapEffect)
                {
                    AbilitySwapEffect swapEffect = e as AbilitySwapEffect;
                    foreach (AbilitySwapStats abilityswap in swapEffect.AbilitySwapStats.AbilitiesToSwapTo)
                    {
                        if (abilityswap.AbilityIndex < 0 || abilityswap.AbilityIndex >= _abilitiesEnabled.Length)
                        {
                            Logging.LogError(Logging.Category.Game, "AbilitySwapEffect " + swapEffect.Name + " has index out of bounds.");
                            continue;
                        }
                        // The swapped-in ability comes from the effect's own array at the same
                        // index. A later effect in the list overwrites an earlier one for the same
                        // slot.
                        udpatedAbilities[abilityswap.AbilityIndex] = swapEffect.Abilities[abilityswap.AbilityIndex];
                    }
                }
                else if (e is AbilityDisableEffect)
                {
                    AbilityDisableEffect disableEffect = e as AbilityDisableEffect;
                    foreach (int index in disableEffect._stats.AbilitiesDisabled)
                    {
                        if (index < 0 || index >= updatedAbilitiesEnables.Length)
                        {
                            Logging.LogError(Logging.Category.Game, "AbilityDisableEffect " + disableEffect.Name + " has index out of bounds.");
                            continue;
                        }
                        // Any disable effect naming a slot turns it off, and disables do not undo
                        // each other.
                        updatedAbilitiesEnables[index] = false;
                    }    
                }
            }

            for (int i = 0; i < udpatedAbilities.Length; i++)
            {
                // Change updates are sent only for slots whose ability Name or enabled flag
                // differs from the previous state. Both arrays share the base length, so indices
                // line up.
                if (udpatedAbilities[i].Name != _availableAbilities[i].Name || updatedAbilitiesEnables[i] != _abilitiesEnabled[i])
                {
                    UnitAbilityChanged update = new UnitAbilityChanged();
                    update.UnitId = UnitId;
                    update.PlayerId = PlayerId;
                    update.AbilityIndex = (uint) i;
                    update.Enabled = updatedAbilitiesEnables[i];
                    update.AbilityName = udpatedAbilities[i].Name;
                    Game.QueueOutput(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.UnitAbilityChanged, update));
                }
            }

            _availableAbilities = udpatedAbilities;
            // The minimum energy is taken from the new abilities, and disabled ones still count
            // toward it.
            UpdateMinimumAbilityEnergy();
            _abilitiesEnabled = updatedAbilitiesEnables;
        }

        protected override void Awake()
        {
            base.Awake();
            _persistentEffects = new List<Effect>();
            LimitedCastEffects = new List<Effect>();
            // Reads Stats, so SetSerializedData must have assigned it. Without ability names, the
            // unit gets empty arrays.
            if (Stats.Abilities != null)
            {
                _baseAbilities = new Ability[Stats.Abilities.Length];
                _abilitiesEnabled = new bool[Stats.Abilities.Length];
                for (int i = 0; i < Stats.Abilities.Length; i++)
                {
                    Ability ability = Instantiate<Ability>(Stats.Abilities[i]);
                    // A null result leaves that slot null while still marking it enabled.
                    if (ability != null)
                    {
                        _baseAbilities[i] = ability;
                        ability.Initialize(i, this);
                    }
                    _abilitiesEnabled[i] = true;
                }
            }
            else
            {
                _baseAbilities = new Ability[0];
                _abilitiesEnabled = new bool[0];
            }
            // A shallow copy: available and base arrays hold the same ability instances until a
            // swap replaces one.
            _availableAbilities = _baseAbilities.Clone() as Ability[];
            UpdateMinimumAbilityEnergy();
        }

        public override void Update()
        {
            // Regenerates energy each update from Spirit and the tick timing. This path queues no
            // attribute update.
            UpdateEnergy(Energy + EnergyRegeneration.ComputeIncrementalEnergy(Spirit, Game.DeltaSeconds, Game.SecondsPerTick));
        }

        protected override void SetSerializedData(SerializedData serializedObject)
        {
            // Any serialized type other than UnitStats makes this cast throw.
            Stats = (UnitStats) serializedObject;
        }

        private void UpdateMinimumAbilityEnergy()
        {
            // For example, MaxEnergy 100 with costs 30 and 50 gives 30. With no abilities it stays
            // 100, and since energy is clamped to MaxEnergy, HasMinimumEnergyForAnAbility is then
            // false.
            _minimumAbilityEnergy = MaxEnergy;
            foreach (Ability a in _availableAbilities)
            {
                _minimumAbilityEnergy = Mathf.Min(_minimumAbilityEnergy, a.Stats.EnergyCost);
            }
        }
    }
}
