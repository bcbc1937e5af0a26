using UnityEngine;
using TickShared;

namespace TickLogic
{
    /// <summary>
    /// An <see cref="Effect"/> that can be charged up and will given an increasing set of
    /// benefits for each charge level. An example may be wanting to give a <see cref="Unit"/>
    /// 3 charges of flow. For every flow enchant allocated to the <see cref="Unit"/> it may
    /// be wanted to give the <see cref="Unit"/> a an extra stats related to each flow enchant
    /// that is allocated to them. So in our example the <see cref="Unit"/> would receive
    /// +3 max health, +3 overall attack, and -3 energy cost for each level of flow.
    /// </summary>
    public class ChargeEffect : AttributesModEffect
    {
        /// <summary>
        /// The Stats that describe this <see cref="ChargeEffect"/>.
        /// </summary>
        private ChargeEffectStats _stats;

        /// <summary>
        /// The <see cref="Unit"/> that has this <see cref="ChargeEffect"/>.
        /// </summary>
        private Unit _target;

        /// <summary>
        /// The number of charges this <see cref="ChargeEffect"/> has.
        /// </summary>
        private int _currentCharge;

        /// <summary>
        /// Gets the current charge.
        /// </summary>
        /// <value>The current charge.</value>
        public int CurrentCharge { get { return _currentCharge; } }

        /// <summary>
        /// Gets the proper persistent fx.
        /// </summary>
        /// <value>The actual persistent fx.</value>
        public override VisualFxStats ActualPersistentFx
        {
            get
            {
                // The fx array is indexed by charge minus one; at charge 0, or when there are
                // fewer entries than the charge, the base persistent fx is used.
                if (_stats.ChargesPersistentFx != null &&
                    _stats.ChargesPersistentFx.Length >= _currentCharge &&
                    _currentCharge > 0)
                {
                    return _stats.ChargesPersistentFx[_currentCharge - 1];
                }
                else
                {
                    return base.ActualPersistentFx;
                }
            }
        }

        /// <summary>Gets the ActualDefenseModRelative modifier for each level of charge.</summary>
        /// <value>The ActualDefenseModRelative modifier.</value>
        public override Vector3 ActualDefenseModRelative
        {
            // Every modifier is the per-charge stat times the current charge, so a stat of 3 at
            // charge 2 yields 6 and a charge of 0 yields nothing.
            get { return _currentCharge * _stats.DefenseModRelative; }
        }

        /// <summary>Gets the ActualDefenseModMin modifier for each level of charge.</summary>
        /// <value>The ActualDefenseModMin modifier.</value>
        public override Vector3 ActualDefenseModMin
        {
            // The -1 unset marker is scaled too, so charge 2 turns an unset channel into -2.
            get { return _currentCharge * _stats.DefenseModMin; }
        }

        /// <summary>Gets the ActualDefenseModMax modifier for each level of charge.</summary>
        /// <value>The ActualDefenseModMax modifier.</value>
        public override Vector3 ActualDefenseModMax
        {
            get { return _currentCharge * _stats.DefenseModMax; }
        }

        /// <summary>Gets the ActualSpiritModRelative modifier for each level of charge.</summary>
        /// <value>The ActualSpiritModRelative modifier.</value>
        public override float ActualSpiritModRelative
        {
            get { return _currentCharge * _stats.SpiritModRelative; }
        }

        /// <summary>Gets the ActualBaseSpiritModRelative modifier for each level of charge.</summary>
        /// <value>The ActualBaseSpiritModRelative modifier.</value>
        public override float ActualBaseSpiritModRelative
        {
            get { return _currentCharge * _stats.BaseSpiritModRelative; }
        }

        /// <summary>Gets the ActualBasicAttackAccuracyModRelative modifier for each level of charge.</summary>
        /// <value>The ActualBasicAttackAccuracyModRelative modifier.</value>
        public override float ActualBasicAttackAccuracyModRelative
        {
            get { return _currentCharge * _stats.BasicAttackAccuracyModRelative; }
        }

        /// <summary>Gets the ActualOverallAttackModRelative modifier for each level of charge.</summary>
        /// <value>The ActualOverallAttackModRelative modifier.</value>
        public override float ActualOverallAttackModRelative
        {
            get { return _currentCharge * _stats.OverallAttackModRelative; }
        }

        /// <summary>Gets the ActualDefenderDamageModRelative modifier for each level of charge.</summary>
        /// <value>The ActualDefenderDamageModRelative modifier.</value>
        public override float ActualDefenderDamageModRelative
        {
            get { return _currentCharge * _stats.DefenderDamageModRelative; }
        }

        /// <summary>Gets the ActualDamageTupleModAbsolute modifier for each level of charge.</summary>
        /// <value>The ActualDamageTupleModAbsolute modifier.</value>
        public override Vector3 ActualDamageTupleModAbsolute
        {
            get { return _currentCharge * _stats.DamageTupleModAbsolute; }
        }

        /// <summary>Gets the ActualDamageTupleModNumeric modifier for each level of charge.</summary>
        /// <value>The ActualDamageTupleModNumeric modifier.</value>
        public override Vector3 ActualDamageTupleModNumeric
        {
            get { return _currentCharge * _stats.DamageTupleModNumeric; }
        }

        /// <summary>Gets the ActualMaxHealthModRelative modifier for each level of charge.</summary>
        /// <value>The ActualMaxHealthModRelative modifier.</value>
        public override float ActualMaxHealthModRelative
        {
            get { return _currentCharge * _stats.MaxHealthModRelative; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChargeEffect"/> class.
        /// </summary>
        public ChargeEffect()
        {
        }

        /// <summary>
        /// Populates this instance with its persistent values.
        /// </summary>
        /// <returns>The persistent values.</returns>
        /// <param name="unit">The <see cref="Unit"/> the populated effect applies to.</param>
        public override EffectAppliedUnit CreateEffectAppliedUpdateForUnit(Unit unit)
        {
            EffectAppliedUnit concreteUpdate = base.CreateEffectAppliedUpdateForUnit(unit);
            // Spectators receive the charge level along with the usual applied-effect data.
            concreteUpdate.CurrentCharge = this.CurrentCharge;

            return concreteUpdate;
        }

        /// <summary>
        /// Activate the specified target. This will check to see if
        /// the target already has a <see cref="ChargeEffect"/> with the
        /// same name, if it does it will apply its charge delta to that
        /// <see cref="Effect"/>, otherwise it will simply run the parent
        /// class' <see cref="Activate"/> method which will add it to the
        /// target's persistent effects.
        /// </summary>
        /// <param name="target">Target.</param>
        protected override void Activate(EffectReceiver target)
        {
            // _target is set on every activation, even when this instance only forwards its delta
            // to an existing effect.
            _target = (Unit)target;
            // Matching is by Name, and the cast throws if a different effect type on the unit has
            // the same name.
            ChargeEffect chargeEffect = (ChargeEffect)_target.PersistentEffects.Find(obj => obj.Name == this.Name);

            if (chargeEffect != null)
            {
                // Here this instance only adds its delta to the existing effect and is never added
                // to the unit's persistent effects.
                chargeEffect.ApplyChargeDelta(_stats.ChargeDelta);
            }
            else
            {
                // The initial charge must be set before base.Activate, because that call spawns
                // the persistent fx for the current charge.
                _currentCharge = _stats.InitialCharge;

                // Parent Method
                base.Activate(target);
            }
        }

        /// <summary>
        /// Sets the serialized data and casts the EffectStats
        /// to ChargeEffectStats.
        /// </summary>
        /// <param name="serializedObject">Serialized object.</param>
        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);
            this._stats = (ChargeEffectStats)this.Stats;
        }

        /// <summary>
        /// Changes the current charge of this instance by the charge delta.
        /// The resulting charge is clamped between zero and the max charge.
        /// </summary>
        /// <param name="chargeDelta">The change in charge of this instance.</param>
        public void ApplyChargeDelta(int chargeDelta)
        {
            int tempCharge;

            // The new charge is clamped to the range 0 to MaxCharge; for example a charge of 2
            // with delta 5 and MaxCharge 3 becomes 3.
            tempCharge = Mathf.Clamp(_currentCharge + chargeDelta, 0, _stats.MaxCharge);

            // If clamping leaves the charge unchanged, nothing happens: no fx respawn and no
            // update is queued.
            if (tempCharge != _currentCharge)
            {
                this._currentCharge = tempCharge;
                // The old fx is always removed first, because a new charge level may use a
                // different per-charge fx.
                this.Game.VisualFxManager.RemoveVisualFx(_persistentVisualFxId);

                if (_currentCharge > 0)
                {
                    _persistentVisualFxId = this.Game.VisualFxManager.SpawnVisualFx(this.ActualPersistentFx, _target);

                    _target.QueueEffectApplied(this);
                }
                else
                {
                    // When the charge reaches zero the effect deactivates, which removes it from
                    // the unit.
                    ChangeIsActive(false);
                }
            }
        }
    }
}
