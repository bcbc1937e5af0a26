/*
 * Names of effects created on the tile while occupied; empty by default.
 */
using System;
using TickShared;

namespace TickLogic
{
    public class PersistentPassiveTileEffectStats :
        TileEffectStats
    {
        public String[] EffectsToApplyWhileOccupied = new String[0];

        public PersistentPassiveTileEffectStats() { }
    }
}
