/*
 * Fires a projectile before applying effects. GetTarget picks the tile, and the distance between
 * tile centres sets both the projectile's flight time and the effect delay. The inherited delayed
 * application then runs.
 */
using UnityEngine;
using TickShared;

namespace TickLogic
{
    public class ProjectileAbility : ApplyEffectsAbility
    {
        protected virtual void GetTarget(out Unit targetUnit, out Tile targetTile)
        {
			targetUnit = null;
            targetTile = Game.Map.TileAt(new Vector2i(_currentCommand.TargetLocation));
            if (targetTile != null)
            {
                targetUnit = targetTile.OccupyingUnit;
            }
        }

        protected override void ExecuteStarted()
        {
            Unit targetUnit;
            Tile targetTile;
            GetTarget(out targetUnit, out targetTile);
            
            if (targetTile != null && _unit.Tile != null)
			{
				float distance = Vector2.Distance(_unit.Tile.TileCenterPosition, targetTile.TileCenterPosition);
				float delay = _stats.ComputedApplyEffectDelaySeconds(distance);
                // Written into the shared stats because base.ExecuteStarted reads
                // ApplyEffectDelaySeconds from them. With no tile, nothing spawns or applies, yet
                // the inherited started handling still finishes the command.
                _stats.ApplyEffectDelaySeconds = delay;
                Game.VisualFxManager.SpawnProjectileToTarget(_stats.ProjectileObjectId, _unit, AbilityIndex, delay, targetTile.TileCenterPosition);

                base.ExecuteStarted();
			}
        }

        protected override void SetSerializedData(SerializedData serializedObject)
        {
            base.SetSerializedData(serializedObject);
            _stats = (ProjectileAbilityStats)serializedObject;
        }

        private ProjectileAbilityStats _stats;
    }
}
