/*
 * Landmine stats that name the effects a mine applies on detonation, plus MaxMines, which is
 * passed to the source's limited-cast tracking.
 */
using System.Collections.Generic;

namespace TickLogic
{
	public class LandmineEffectStats: TileEffectStats
	{
		public string[] Effects;
		public int MaxMines = -1;

		public override List<EffectStats> ListOfEffectStatsWithChildren()
		{
			var result = new List<EffectStats>();
			result.Add(this);
			// Each named effect is looked up and its own children are appended after it, giving a
			// depth-first flattened list.
			foreach (var effect in Effects)
			{
				var stat = GameDatabase.Instance.SerializedDataWithName<EffectStats>(effect);
				result.AddRange(stat.ListOfEffectStatsWithChildren());
			}
			return result;
		}

		/// <summary>
		/// Hands off to the named child effects instead of adding the mine's own stats to the
		/// result.
		/// </summary>
		public override void EffectStatsToApply(List<Pair<Tile, EffectStats>> result, Map map, Unit sourceUnit, Tile sourceTile, Tile targetTile, bool recursive)
		{
			EffectStats.EffectStatsToApplyFromNames(result, Effects, map, sourceUnit, sourceTile, targetTile, recursive);
		}
	}
}
