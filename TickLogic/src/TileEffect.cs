/*
 * Base for effects placed on tiles. It routes the generic EffectReceiver activate, deactivate and
 * apply hooks to Tile-typed overloads and ignores receivers that are not tiles. Its Tile
 * activation spawns the stats' static visual at the tile center, and deactivation removes it.
 * Impassable is read from the tile stats.
 */
using UnityEngine;
using TickShared;

namespace TickLogic
{
    public abstract class TileEffect : Effect
    {
        /// <summary>
        /// Id of the visual spawned in Activate(Tile), used to remove it in Deactivate(Tile).
        /// </summary>
        private int _visualFxId;
        private TileEffectStats _stats;
        public override bool Impassable
        {
            get { return _stats.Impassable; }
        }

        protected virtual void PerformApplyEffect(Tile tile, int applyCount, float ticksElapsed, float deltaTick)
        {
        }
        
        protected virtual void Activate(Tile tile)
        {
            if (Stats.StaticObjectId != null)
            {
                _visualFxId = Game.VisualFxManager.SpawnVisualFxLocation(Stats.StaticObjectId, tile.TileCenterPosition, Vector2.zero, -1, null);
            }
        }

        protected virtual void Deactivate(Tile tile)
        {
            Game.VisualFxManager.RemoveVisualFx(_visualFxId);
        }

        /// <summary>
        /// Base activation runs before the tile-specific step. The ordering matches Deactivate.
        /// </summary>
        protected override void Activate(EffectReceiver target)
        {
            base.Activate(target);

            Tile tile = target as Tile;
            if (tile != null)
            {
                Activate(tile);
            }
        }

        protected override void Deactivate(EffectReceiver target)
        {
            base.Deactivate(target);

            Tile tile = target as Tile;
            if (tile != null)
            {
                Deactivate(tile);
            }
        }

        protected override void PerformApplyEffect(EffectReceiver target, int applyCount, float ticksElapsed, float deltaTick)
        {
            Tile tile = target as Tile;
            if (tile != null)
            {
                PerformApplyEffect(tile, applyCount, ticksElapsed, deltaTick);
            }
        }

        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);
            // A direct cast, so data that is not TileEffectStats throws InvalidCastException.
            _stats = (TileEffectStats)serializedObject;
        }
    }
}
