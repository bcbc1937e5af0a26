/*
 * Holds the unit name that SpawnUnitEffect spawns on its tile.
 */
namespace TickLogic
{
	public class SpawnUnitEffectStats : TileEffectStats
	{
		public string Unit;
	}
}
