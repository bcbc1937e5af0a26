using TickShared;

namespace TickLogic
{
    /// <summary>
    /// A <see cref="UnitEffect"/> that changes the charge of a <see cref="ChargeEffect"/>
    /// the target already has.
    /// </summary>
    public class DeltaChargeEffect : UnitEffect
    {
        /// <summary>
        /// The stats that describe this <see cref="DeltaChargeEffect"/>.
        /// </summary>
        private DeltaChargeEffectStats _stats;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeltaChargeEffect"/> class.
        /// </summary>
        public DeltaChargeEffect()
        {
        }

        /// <summary>
        /// Applies the charge delta to the target's <see cref="ChargeEffect"/>
        /// with the configured name.
        /// </summary>
        /// <param name="target">Target.</param>
        protected override void Activate(Unit target)
        {
            // A null target does nothing and logs nothing.
            if (target != null)
            {
                // The cast with as gives null both when no effect has this name and when the named
                // effect is not a ChargeEffect.
                ChargeEffect chargeEffect = target.PersistentEffects.Find(obj => obj.Name == _stats.ChargeEffect) as ChargeEffect;

                if (chargeEffect != null)
                {
                    // The delta is clamped by the ChargeEffect itself, and reaching zero removes
                    // that effect.
                    chargeEffect.ApplyChargeDelta(_stats.ChargeDelta);
                }
                else
                {
                    // The same message is logged when the unit simply has no effect of that name.
                    Logging.LogError(Logging.Category.Resource, _stats.ChargeEffect + " is not a ChargeEffect.");
                }
            }
        }

        /// <summary>
        /// Sets the serialized data and casts the EffectStats
        /// to DeltaChargeEffectStats.
        /// </summary>
        /// <param name="serializedObject">Serialized object.</param>
        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);
            _stats = (DeltaChargeEffectStats)Stats;
        }
    }

    /// <summary>
    /// The stats that describe a <see cref="DeltaChargeEffect"/>.
    /// </summary>
    public class DeltaChargeEffectStats : EffectStats
    {
        /// <summary>
        /// The name of the <see cref="ChargeEffect"/> whose charge is changed.
        /// </summary>
        public string ChargeEffect;

        /// <summary>
        /// The change in charge to apply.
        /// </summary>
        public int ChargeDelta = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeltaChargeEffectStats"/> class.
        /// </summary>
        public DeltaChargeEffectStats()
        {
        }
    }
}
