namespace TickLogic
{
    /// <summary>
    /// An effect that disables a unit's abilities.
    /// </summary>
    public class AbilityDisableEffect : AbilityModEffect
    {
        public AbilityDisableEffectStats _stats;
			
        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);
            // The stats are also kept by the base classes. This typed copy only exposes
            // AbilitiesDisabled.
            _stats = (AbilityDisableEffectStats)serializedObject;
        }
    }
}
