/*
 * Stats type for PlantEffect, adding nothing beyond ToughTileEffectStats.
 */
using TickShared;
using UnityEngine;

namespace TickLogic
{
    public class PlantEffectStats : ToughTileEffectStats
    {
        #region Constructors

        public PlantEffectStats()
            : base()
        {
        }

        #endregion Constructors
    }
}
