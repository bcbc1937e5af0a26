namespace TickLogic
{
    /// <summary>
    /// A set of stats that can be used to describe the specifics of a <see cref="ChargeEffect"/>.
    /// </summary>
    public class ChargeEffectStats : AttributesModEffectStats
    {
        /// <summary>
        /// The change in charge that this effect will produce when
        /// adding it to its target's <see cref="EffectReceiver.PersistentEffects"/>.
        /// <remarks>Note that this does not change how much
        /// charge this Effect is initiallized with.</remarks>
        /// </summary>
        public int ChargeDelta = 1;

        /// <summary>
        /// The initial charge that this effect will add to its
        /// target's <see cref="EffectReceiver.PersistentEffects"/>.
        /// If the target already contains a <see cref="ChargeEffect"/>
        /// with the same name, the newly added effect will only change
        /// the existing effect by its <see cref="ChargeDelta"/>.
        /// </summary>
        public int InitialCharge;

        /// <summary>
        /// The max amount of charge that this effect can hold.
        /// </summary>
        public int MaxCharge;

        /// <summary>
        /// A special fx for each charge level. These fx will override a
        /// <see cref="ChargeEffect"/>'s fx for each level of charge.
        /// <remarks>If every level of charge does not have a fx, then
        /// the <see cref="Effect"/>'s regular fx will be played with
        /// the <see cref="UnitEffect"/>'s target at the index of this
        /// array that is linked to that level of charge.</remarks>
        /// </summary>
        public VisualFxStats[] ChargesPersistentFx;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChargeEffectStats"/> class.
        /// </summary>
        public ChargeEffectStats()
        {
        }
    }
}
