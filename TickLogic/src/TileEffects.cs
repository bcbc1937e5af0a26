namespace TickLogic
{
	/// <summary>
	/// A tile effect that stays on its tile for its duration (-1: until cleared) and does nothing each apply.
	/// </summary>
	public class PersistentTileEffect : TileEffect
	{
	}

	public class PersistentTileEffectStats : TileEffectStats
	{
	}

	/// <summary>
	/// Marks a tile where a dead unit will respawn; the tile is skipped for other respawns and takes no effects meanwhile.
	/// </summary>
	public class RespawningTileEffect : PersistentTileEffect
	{
	}

	/// <summary>
	/// A landmine that goes off when it is removed (its duration ends) unless disarmed first.
	/// </summary>
	public class GrenadeEffect : LandmineEffect
	{
	}
}
