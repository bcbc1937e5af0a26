namespace TickShared
{
	public interface IEffectAdapter
	{
		bool Dispellable { get; }
		/// <summary>
		/// When true, no negative effect can apply to the owner.
		/// </summary>
		bool Invulnerable { get; }		// No negative effect can apply to owner
		/// <summary>
		/// When true, a player cannot move onto or through the tile.
		/// </summary>
		bool Impassable { get; }		// Player cannot move onto/through tile
		bool IsPlant { get; }
		bool IsToughTile { get; }
		string EffectName { get; }
		bool IsReserveTileEffect { get; }
		int SourceUnitId { get; }
		int SourcePlayerId { get; }
	}
}
