using TickShared;

namespace TickLogic
{
    /// <summary>
    /// A <see cref="UnitEffect"/> that marks a <see cref="Unit"/> as concentrating.
    /// </summary>
    public class ConcentrateEffect : UnitEffect
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConcentrateEffect"/> class.
        /// </summary>
        public ConcentrateEffect()
        {
        }
    }
}
