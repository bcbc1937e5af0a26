/*
 * Compound effect that, once its serialized data is set, keeps its stats cast to
 * DirectionalCompoundEffectStats in _directionalStats.
 */
using UnityEngine;
using TickShared;

namespace TickLogic {
    public class DirectionalCompoundEffect : CompoundEffect
    {
        protected DirectionalCompoundEffectStats _directionalStats;
        public DirectionalCompoundEffect() : base() { }

        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);

            _directionalStats = (DirectionalCompoundEffectStats)Stats;
        }
    }
}
