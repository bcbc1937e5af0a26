using TickShared;

namespace TickLogic
{
    /// <summary>
    /// A <see cref="UnitEffect"/> that dispels effects from its target.
    /// </summary>
    public class DispelUnitEffect : UnitEffect
    {
        /// <summary>
        /// The stats that describe this <see cref="DispelUnitEffect"/>.
        /// </summary>
        private DispelUnitEffectStats _stats;

        /// <summary>
        /// Initializes a new instance of the <see cref="DispelUnitEffect"/> class.
        /// </summary>
        public DispelUnitEffect()
        {
        }

        /// <summary>
        /// Sets the serialized data and casts the EffectStats
        /// to DispelUnitEffectStats.
        /// </summary>
        /// <param name="serializedObject">Serialized object.</param>
        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);
            _stats = (DispelUnitEffectStats)Stats;
        }

        /// <summary>
        /// Dispels all effects of the target when no names are given,
        /// otherwise only the effects with the given names.
        /// </summary>
        /// <param name="target">Target.</param>
        protected override void Activate(Unit target)
        {
            if (target != null)
            {
                // An empty name list means dispel everything, while a null list throws here.
                if (_stats.DispelEffectNames.Length == 0)
                {
                    target.DispelAllEffects();
                }
                else
                {
                    foreach (string effectName in _stats.DispelEffectNames)
                    {
                        // Each name is dispelled separately; what a name with no match does is
                        // decided by the Unit.
                        target.DispelEffectWithId(effectName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The stats that describe a <see cref="DispelUnitEffect"/>.
    /// </summary>
    public class DispelUnitEffectStats : EffectStats
    {
        /// <summary>
        /// The names of the effects to dispel.
        /// </summary>
        public string[] DispelEffectNames;

        /// <summary>
        /// Initializes a new instance of the <see cref="DispelUnitEffectStats"/> class.
        /// </summary>
        public DispelUnitEffectStats()
        {
        }
    }
}
