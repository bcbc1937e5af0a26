using UnityEngine;
using System;

using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TickShared;

namespace TickLogic
{
    /// <summary>
    /// Represents a change in state of a <see cref="Unit"/> or <see cref="Tile"/>.
    /// <see cref="Effect"/>s are instantiated specific <see cref="EffectStats"/>.
    /// There are two <see cref="Type"/>s of <see cref="EffectStats"/>, Persistent and Instant.
    /// </summary>
    public abstract class Effect : TickObject, ISnapshotProvider, TickShared.IEffectAdapter
    {
        /// <summary>
        /// Delegates used to provide callbacks to this Effect.
        /// </summary>
        public delegate void EffectDelegate(Effect effect);

        /// <summary>
        /// The <see cref="EffectStats"/> instance used to define this
        /// <see cref="Effect"/>s behavior.
        /// </summary>
        public EffectStats Stats;

        /// <summary>
        /// The owner of the source property. If no owner is defined then the
        /// the owner is set to the source property when the <see cref="Effect"/>
        /// is instantiated.
        /// </summary>
        public TickObject Owner;

        /// <summary>
        /// The <see cref="Unit"/> the effect originates from. If there is
        /// no source, this can be null.
        /// </summary>
        public Unit Source;

        /// <summary>Callback used to report the Effect being applied.</summary>
        private EffectDelegate _willApplyEffect;

        /// <summary>
        /// The <see cref="Ability"/> that created this <see cref="Effect"/>.
        /// </summary>
        public Ability SourceAbility;

        /// <summary>
        /// This is game time in seconds at activation and is used to work out RemainingDuration.
        /// </summary>
        private float _timeActivated;

        private bool _isPersistent;
        protected bool _isActive;
        protected int _persistentVisualFxId;

        private EffectReceiver _target;

        private Targetability _targetability;

        /// <summary>
        /// Gets whether this instance is a plant effect.
        /// </summary>
        /// <value><c>true</c> if this instance is a plant effect; otherwise, <c>false</c>.</value>
        public bool IsPlant
        {
            get { return this is PlantEffect; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is reserve tile effect.
        /// </summary>
        /// <value><c>true</c> if this instance is reserve tile effect; otherwise, <c>false</c>.</value>
        public bool IsReserveTileEffect
        {
            get { return this is ReserveTileEffect; }
        }

        /// <summary>
        /// The actual persistent fx. This is used by <see cref="ChargeEffect"/> and other effects
        /// to override the <see cref="VisualFxStats"/> for the targetted <see cref="Unit"/>. Should
        /// <see cref="Effect"/>s derived from <see cref="Effect"/> want to override the visual fx
        /// they will use the value of this member when linking the visualfx to the target <see cref="Unit"/>.
        /// </summary>
        /// <value>The actual persistent fx.</value>
        public virtual VisualFxStats ActualPersistentFx
        {
            get { return Stats.PersistentFx; }
        }

        /// <summary>
        /// The <see cref="EffectReceiver"/> of this <see cref="Effect"/>.
        /// </summary>
        /// <value>The target.</value>
        public EffectReceiver Target
        {
            get
            {
                return _target;
            }
        }

        /// <summary>
        /// Gets whether this <see cref="Effect"/> can be dispelled.
        /// <see cref="Effect"/>s specify whether they can be dispelled
        /// via their <see cref="Stats"/>.
        /// </summary>
        public bool Dispellable
        {
            get
            {
                return Stats.Dispellable;
            }
        }

        /// <summary>
        /// Gets the name given to this <see cref="Effect"/>'s <see cref="Stats"/>.
        /// </summary>
        /// <value>The name of the effect.</value>
        public string EffectName
        {
            get
            {
                return Stats.TickObjectName;
            }
        }

        /// <summary>
        /// If this <see cref="Effect"/> is impassable or not.
        /// </summary>
        /// <value><c>true</c> if impassable; otherwise, <c>false</c>.</value>
        public virtual bool Impassable
        {
            get { return false; }
        }

        /// <summary>
        /// If this <see cref="Effect"/> is an invulnerable effect or not.
        /// may not still be impassable so <see cref="Impassable"/> must be checked independently.
        /// </summary>
        /// <value><c>true</c> if invulnerable; otherwise, <c>false</c>.</value>
        public bool Invulnerable
        {
            get { return this is InvulnerableEffect; }
        }

        /// <summary>
        /// If this <see cref="Effect"/> is ToughTileEffect or not.
        /// May still be impassable so <see cref="Impassable"/> must be checked independently.
        /// </summary> 
        public bool IsToughTile
        {
            get { return this is ToughTileEffect; }
        }

        /// <summary>
        /// The <see cref="Player"/> ID of the <see cref="Source"/>.
        /// </summary>
        /// <value>The source <see cref="Player"/> Id.</value>
        public int SourcePlayerId
        {
            get
            {
                return Source.PlayerId;
            }
        }

        /// <summary>
        /// The <see cref="Unit"/> ID of the <see cref="Source"/>.
        /// </summary>
        /// <value>The source unit id.</value>
        public int SourceUnitId
        {
            get
            {
                return Source.UnitId;
            }
        }

        /// <summary>
        /// The <see cref="Targetability"/> used to determine how a <see cref="UnitEffect"/>
        /// can be targeted.
        /// </summary>
        /// <value>The targetablity.</value>
        public Targetability Targetablity
        {
            get
            {
                if (_targetability != null)
                {
                    return _targetability;
                }
                else if (SourceAbility != null)
                {
                    return SourceAbility.Stats.Targetability;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                this._targetability = value;
            }
        }

        /// <summary>
        /// Event that is raised when an Effect is about to be applied
        /// </summary>
        public event EffectDelegate WillApplyEffect
        {
            add { _willApplyEffect += value; }
            remove { _willApplyEffect -= value; }
        }

        /// <summary>What this Effect's duration is remaining in seconds. Returns -1 if this Effect has no duration.</summary>
        public float RemainingDuration
        {
            get
            {
                if (Stats.Duration >= 0.0f)
                {
                    // Duration is counted in ticks, so with Duration 10, 0.5 seconds per tick and
                    // 3 seconds elapsed the result is 2.
                    return Mathf.Max(0f, Stats.Duration * Game.SecondsPerTick - (Game.ElapsedSeconds - _timeActivated));
                }
                else
                {
                    return -1.0f;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Effect"/> class. This
        /// should not be used to actually instantiate an <see cref="Effect"/>;
        /// use <see cref="CreateInstance(Game, Unit, Ability, string)"/> instead.
        /// </summary>
        protected Effect()
        {
        }

        /// <summary>
        /// Creates an instance of <see cref="Effect"/> with the provided name.
        /// </summary>
        /// <param name="effectName">The name of the <see cref="Effect"/>.</param>
        /// <param name="source">The <see cref="Unit"/> that caused the instance to be created.</param>
        /// <param name="sourceAbility">The <see cref="Ability"/> that caused the instance to be created.</param>
        public static Effect CreateInstance(Game game, Unit source, Ability sourceAbility, string effectName)
        {
            Effect instance = GameDatabase.Instance.Instantiate<Effect>(game, effectName);

            IntializeEffectInstance(instance, source, sourceAbility);

            return instance;
        }

        /// <summary>
        /// Creates an instance of <see cref="Effect"/> with the provided
        /// <see cref="EffectStats"/>.
        /// </summary>
        /// <param name="stats">The <see cref="EffectStats"/> of the <see cref="Effect"/>.</param>
        /// <param name="source">The <see cref="Unit"/> that caused the instance to be created.</param>
        /// <param name="sourceAbility">The <see cref="Ability"/> that caused the instance to be created.</param>
        public static Effect CreateInstance(Game game, Unit source, Ability sourceAbility, EffectStats stats)
        {
            Effect instance = GameDatabase.Instance.Instantiate<Effect>(game, stats);

            IntializeEffectInstance(instance, source, sourceAbility);

            return instance;
        }

        public static void ApplyEffectsToTile(Game game, Unit source, Ability sourceAbility, string[] effectNames, Tile tile)
        {
            foreach (string effectName in effectNames)
            {
                Effect effect = Effect.CreateInstance(game, source, sourceAbility, effectName);
                effect.Apply(tile);
            }
        }

        public static void ApplyEffectsToTile(Game game, Unit source, Ability sourceAbility, IEnumerable<Pair<Tile, EffectStats>> effects)
        {
            foreach (Pair<Tile, EffectStats> effect in effects)
            {
                Effect effectInstance = Effect.CreateInstance(game, source, sourceAbility, effect.Second);
                effectInstance.Apply(effect.First);
            }
        }

        /// <summary>
        /// Intializes an instance of <see cref="Effect"/>
        /// </summary>
        private static void IntializeEffectInstance(Effect instance, Unit source, Ability sourceAbility)
        {
            instance.Source = source;
            instance.SourceAbility = sourceAbility;
            // Owner is only filled in from the source, so an effect with no source keeps whatever
            // Owner it had before.
            if (instance.Source != null)
            {
                instance.Owner = instance.Source;
            }
        }

        /// <summary>
        /// Constructor a snapshot for spectators.
        /// </summary>
        /// <returns>A list of outgoing updates.</returns>
        public List<OutgoingGameUpdate> ConstructSnapshot()
        {
            List<OutgoingGameUpdate> updates = new List<OutgoingGameUpdate>();

            OutgoingGameUpdate appliedUpdate = this.CreateEffectAppliedUpdate();
            if (appliedUpdate != null)
            {
                updates.Add(appliedUpdate);
            }

            OutgoingGameUpdate visualFxUpdate = this.CreateVisualFxUpdate();
            if (visualFxUpdate != null)
            {
                updates.Add(visualFxUpdate);
            }

            return updates;
        }

        /// <summary>
        /// Applies this <see cref="Effect"/> to this target.
        /// </summary>
        /// <param name="target">The target of the <see cref="Effect"/>.</param>
        public void Apply(EffectReceiver target)
        {
            if (target is Tile)
            {
                this.Apply((Tile)target);
            }
            else if (target is Unit)
            {
                // A unit target is redirected to its tile, and the effect resolves the occupant
                // again from there.
                this.Apply(((Unit)target).Tile);
            }
        }

        /// <summary>
        /// Handles all the applying logic required for a new Effect
        /// to take affect on a given tile.
        /// </summary>
        /// <param name="targetTile">The tile that has received the effect.</param>
        public void Apply(Tile targetTile)
        {
            bool canApplyEffect = true;

            _target = targetTile;
            if (this is UnitEffect)
            {
                _target = targetTile.OccupyingUnit;
                // A unit effect on an empty tile is not applied, but the tile is still told about
                // it below.
                canApplyEffect = _target != null;
            }
            else
            {
                // Effects that don't target a unit can't be applied to a tile
                // that holds a RespawningTileEffect.
                canApplyEffect = _target != null && !targetTile.HasEffectOfType(typeof(RespawningTileEffect));
            }

            if (canApplyEffect)
            {
                // Activation can fail to leave the effect active, for example when a ChargeEffect
                // merges into an existing one, so _isActive is checked again.
                ChangeIsActive(true);

                if (_isActive)
                {
                    // An effect with a duration, several applications or a repeat delay is driven
                    // by a coroutine, while any other effect applies once and clears itself.
                    if (_isPersistent || Stats.RepeatDelay != 0.0f)
                    {
                        StartCoroutine(ApplyEffectOverTime());
                    }
                    else
                    {
                        // Trigger instant effects
                        Game.VisualFxManager.SpawnVisualFx(Stats.InstantFx, _target);
                        if (_willApplyEffect != null)
                        {
                            _willApplyEffect(this);
                        }
                        // Instant effects apply once with count, elapsed time and delta all zero.
                        this.PerformApplyEffect(_target, applyCount: 0, ticksElapsed: 0, deltaTick: 0);

                        this.Clear();
                    }
                }
            }

            if (targetTile != null)
            {
                // The tile is notified even when the effect did not apply.
                StartCoroutine(targetTile.EffectApplied(this));
            }
        }

        /// <summary>
        /// Sets all data needed by the spectator client on the <see cref="EffectAppliedUnit"/>.
        /// </summary>
        /// <returns>The populated applied effect.</returns>
        /// <param name="unit">The <see cref="Unit"/> the populated effect applies to.</param>
        public virtual EffectAppliedUnit CreateEffectAppliedUpdateForUnit(Unit unit)
        {
            return new EffectAppliedUnit()
            {
                EffectId = this.InstanceId,
                EffectName = this.Name,
                PlayerId = unit.PlayerId,
                UnitId = unit.UnitIndex,
                Duration = this.RemainingDuration
            };
        }

        /// <summary>
        /// Creates the effect applied update for tile.
        /// </summary>
        /// <returns>The effect applied update for tile.</returns>
        /// <param name="tile">The tile the effect is applied to.</param>
        public virtual EffectAppliedTile CreateEffectAppliedUpdateForTile(Tile tile)
        {
            return new EffectAppliedTile()
            {
                EffectId = this.InstanceId,
                EffectName = this.Name,
                Location = (SerialVector2i)tile.Position
            };
        }

        /// <summary>
        /// Clear this instance.
        /// </summary>
        public void Clear()
        {
            ChangeIsActive(false);
        }

        /// <summary>
        /// Provides a string representation of this <see cref="Effect"/>
        /// </summary>
        /// <returns>The string representation of this <see cref="Effect"/>.</returns>
        public override string ToString()
        {
            return string.Format("[Effect {0} source:{1} owner:{2}]",
                this.Name,
                this.Source,
                this.Owner);
        }

        abstract protected void PerformApplyEffect(EffectReceiver target, int applyCount, float ticksElapsed, float deltaTick);

        /// <summary>
        /// The behavior that should be executed that the <see cref="Effect"/> starts
        /// to be applied. To specify how an <see cref="Effect"/> should affect the world
        /// while it is active override this method.
        /// </summary>
        /// <param name="receiver">The target of this <see cref="Effect"/>.</param>
        protected virtual void Activate(EffectReceiver receiver)
        {
            _timeActivated = Game.ElapsedSeconds;
            // ReplacesInstances controls mutual exclusivity
            if (Stats.MaxInstances > 0)
            {
                // When the receiver already holds MaxInstances copies, the old copies are removed
                // before this one is added.
                int count = receiver.EffectNames.FindAll(obj => obj.Equals(Stats.TickObjectName)).Count;

                if (count >= Stats.MaxInstances)
                {
                    receiver.RemovePersistentEffect(Stats.TickObjectName);
                }
            }

            // A negative duration also counts as persistent, and so does an effect that applies
            // more than once.
            _isPersistent = (Stats.Duration != 0.0 || Stats.MaxApplyCount > 1);
            if (_isPersistent)
            {
                receiver.AddPersistentEffect(this);
                // The fx id is stored so that Deactivate and ChargeEffect can remove that fx
                // later.
                _persistentVisualFxId = Game.VisualFxManager.SpawnVisualFx(ActualPersistentFx, _target);
            }

            foreach (string effectName in Stats.AssociatedEffects)
            {
                Effect associatedEffect = Effect.CreateInstance(Game, Source, SourceAbility, effectName);
                associatedEffect.Apply(receiver);
            }
        }

        /// <summary>
        /// The behavior that should be executed that the <see cref="Effect"/> stops
        /// </summary>
        /// <param name="receiver">The target of this <see cref="Effect"/>.</param>
        protected virtual void Deactivate(EffectReceiver receiver)
        {
            if (_isPersistent)
            {
                _target.RemovePersistentEffect(this);
                Game.VisualFxManager.RemoveVisualFx(_persistentVisualFxId);
            }

            // This instance is destroyed before the clean-up below runs, so that code must not
            // depend on the instance still being alive.
            Game.Destroy(this);

            foreach (string effectName in Stats.AssociatedEffects)
            {
                EffectStats stats = GameDatabase.Instance.SerializedDataWithName<EffectStats>(effectName);
                foreach (EffectStats effectStats in stats.ListOfEffectStatsWithChildren())
                {
                    // Associated effects and all their nested children are cleared off the
                    // receiver by name.
                    receiver.ClearEffectsWithId(effectStats.TickObjectName);
                }
            }

            foreach (string effectName in Stats.EffectsToApplyOnRemoval)
            {
                Effect effect = Effect.CreateInstance(Game, Source, SourceAbility, effectName);
                effect.Apply(this.Target);
            }
        }

        /// <summary>
        /// Avoids redundant activations and deactivations.
        /// </summary>
        /// <param name="newValue">New value.</param>
        protected void ChangeIsActive(bool newValue)
        {
            // A repeated call with the same value does nothing, which prevents a second Activate
            // or Deactivate.
            if (newValue != _isActive)
            {
                _isActive = newValue;

                if (_isActive)
                {
                    Activate(_target);
                }
                else
                {
                    Deactivate(_target);
                }
            }
        }

        /// <summary>
        /// Creates the visual fx update.
        /// </summary>
        /// <returns>The visual FX update.</returns>
        protected virtual OutgoingGameUpdate CreateVisualFxUpdate()
        {
            OutgoingGameUpdate visualFxUpdate = null;

            if (_target is Unit)
            {
                Unit unit = (Unit)_target;
                VisualFxStats visualFxStats = this.ActualPersistentFx;
                if (visualFxStats != null)
                {                    
                    visualFxUpdate = Game.VisualFxManager.CreateVisualFxAppliedUnitUpdate(
                        _persistentVisualFxId,
                        visualFxStats,
                        unit);
                }
            }
            else if (_target is Tile)
            {
                Tile tile = (Tile)_target;
                VisualFxStats visualFxStats = this.ActualPersistentFx;
                if (visualFxStats != null)
                {
                    visualFxUpdate = Game.VisualFxManager.CreateVisualFxAppliedLocationUpdate(
                        _persistentVisualFxId,
                        visualFxStats.VisualObjectId,
                        tile.TileCenterPosition,
                        Vector2.zero,
                        visualFxStats.Duration,
                        visualFxStats.AudioIds);
                }
            }

            return visualFxUpdate;
        }

        /// <summary>
        /// Creates the effect applied update.
        /// </summary>
        /// <returns>The effect applied update.</returns>
        private OutgoingGameUpdate CreateEffectAppliedUpdate()
        {
            OutgoingGameUpdate update = null;

            if (_target is Unit)
            {
                Unit unit = (Unit)_target;
                EffectAppliedUnit concreteUpdate = this.CreateEffectAppliedUpdateForUnit(unit);
                update = this.Game.WrapOutputUpdate(OutgoingGameUpdate.Type.EffectAppliedUnit, concreteUpdate);
            }
            else if (_target is Tile)
            {
                Tile tile = (Tile)_target;
                EffectAppliedTile concreteUpdate = this.CreateEffectAppliedUpdateForTile(tile);
                update = this.Game.WrapOutputUpdate(OutgoingGameUpdate.Type.EffectAppliedTile, concreteUpdate);
            }

            return update;
        }

        /// <summary>
        /// Deactivates this instance once it has expired and reports whether it should keep applying.
        /// </summary>
        /// <returns><c>true</c> if this instance is still active; otherwise, <c>false</c>.</returns>
        /// <param name="ticksElapsed">Ticks elapsed.</param>
        /// <param name="applyCount">The number of times this Effect has been applied.</param>
        private bool ShouldContinueApplying(float ticksElapsed, int applyCount)
        {
            Unit unit = _target as Unit;

            // The effect ends when its duration in ticks is used up, when its application limit is
            // reached, or when its unit has died.
            if ((Stats.Duration > 0.0f && ticksElapsed >= Stats.Duration) ||
                (Stats.MaxApplyCount > 0 && applyCount >= Stats.MaxApplyCount) ||
                (unit != null && unit.IsDead))
            {
                ChangeIsActive(false);
            }

            return _isActive;
        }

        /// <summary>
        /// Applies the effect over time.
        /// </summary>
        /// <returns>The effect over time.</returns>
        private IEnumerator ApplyEffectOverTime()
        {
            float repeatInterval = Stats.RepeatDelay;

            // With no application limit the effect runs once, then waits the whole duration before
            // it expires, or stays until removed when the duration is unlimited.
            if (Stats.MaxApplyCount == 0)
            {
                repeatInterval = Stats.Duration;
            }

            float ticksElapsed = 0f;
            for (int applyCount = 0; ShouldContinueApplying(ticksElapsed, applyCount); ++applyCount)
            {
                // The instant fx plays on every application only when the application count is
                // limited; otherwise it plays once.
                if (applyCount == 0 || Stats.MaxApplyCount != 0) {
                    Game.VisualFxManager.SpawnVisualFx(Stats.InstantFx, _target);
                }
                if (_willApplyEffect != null)
                {
                    _willApplyEffect(this);
                }
                PerformApplyEffect(_target, applyCount, ticksElapsed, (float)repeatInterval);

                if (Stats.MaxApplyCount == 0 && Stats.Duration < 0.0f)
                {
                    yield break;
                }

                yield return new WaitForSeconds(repeatInterval * Game.SecondsPerTick);

                // Elapsed ticks go up after the wait, so the expiry check looks at the time at the
                // start of each application.
                ticksElapsed += repeatInterval;
            }
        }

        /// <summary>
        /// Populate this instance with the stats being used.
        /// </summary>
        /// <param name="serializedObject">Serialized object.</param>
        protected override void SetSerializedData(SerializedData serializedObject)
        {
            Stats = (EffectStats)serializedObject;
        }
    }
}
