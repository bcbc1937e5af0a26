/*
 * Describes one map tile: position, elevation, occupant, effects and passability, plus a settable
 * list of neighbouring tiles.
 */
using System.Collections.Generic;

namespace TickShared
{
	public interface ITileAdapter
	{
		Vector2i Position { get; }
		float TotalEffectBias { get; }
		int Elevation { get; }
		IUnitAdapter OccupyingSharedUnit { get; }
		List<string> EffectNames { get; }
		List<IEffectAdapter> SharedEffects { get; }
		bool IsPassable { get; }
		
		List<ITileAdapter> AdjacentTiles { get; set; }
	}
}
