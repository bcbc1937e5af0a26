/*
 * Spawns the named unit for the source's player on the target tile, removing a dead occupant
 * first. A living occupant blocks the spawn, and an error is logged.
 */
namespace TickLogic
{
	public class SpawnUnitEffect : TileEffect
	{
		SpawnUnitEffectStats _stats;

		protected override void SetSerializedData(SerializedData serializedObject)
		{
			base.SetSerializedData(serializedObject);
			_stats = (SpawnUnitEffectStats)Stats;
		}

		protected override void Activate(Tile target)
		{
			if (target.OccupyingUnit != null && target.OccupyingUnit.IsDead)
				Game.RemoveUnit(target.OccupyingUnit);

			// Spawn the units
			if (target.OccupyingUnit == null)
			{
				// The source player's UnitSpawnIndex is incremented before being passed, so each
				// spawn gets the next value.
				Game.SpawnUnit(Source.Player, _stats.Unit, target.Position, null, ++Source.Player.UnitSpawnIndex);
			}
			else
				Logging.LogError(Logging.Category.Game, "Trying to spawn unit on an occupied Tile: " + target.Position);
		}
	}
}
