namespace TickLogic
{
    /// <summary>
    /// Disable effect stats.
    /// </summary>
    public class AbilityDisableEffectStats : EffectStats
    {
        /// <summary>
        /// The abilities disabled.
        /// </summary>
        public int[] AbilitiesDisabled;
    }
}
