namespace TickShared
{
    /// <summary>
    /// EnergyRegeneration normalizes Energy values from the per-tick Energy regeneration rates.
    /// </summary>
    public class EnergyRegeneration
    {
        /// <summary>
        /// Scales a per-tick amount to elapsed time: spirit 2 over 0.5 seconds at 0.25 seconds per
        /// tick gives 4. secondsPerTick must not be 0.
        /// </summary>
        public static float ComputeIncrementalEnergy(float spirit, float deltaTime, float secondsPerTick)
        {
            return spirit * deltaTime / secondsPerTick;
        }
    }
}
