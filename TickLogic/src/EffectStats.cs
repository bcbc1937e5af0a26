using System.Collections.Generic;

namespace TickLogic
{
	/// <summary>
	/// Base data for every effect, loaded by name from the game database; subclasses add their own
	/// fields and can expand into child effects.
	/// </summary>
	public class EffectStats : SerializedData
	{
		public float Duration;
		public float RepeatDelay;
		public int MaxInstances;
		public VisualFxStats InstantFx;
		public VisualFxStats PersistentFx;
		public string StaticObjectId;
		public float EffectBias;
		public bool Reflectable;

		public string[] AssociatedEffects = new string[0];
		public string[] EffectsToApplyOnRemoval = new string[0];

		public string Description = string.Empty;
		public string IconName = string.Empty;
		public int MaxApplyCount = 1;
		public bool Dispellable = true;

		/// <summary>
		/// Returns a list of all the stats belonging to this effect and effects within its lifetime.
		/// </summary>
		public virtual List<EffectStats> ListOfEffectStatsWithChildren()
		{
			return new List<EffectStats>() { this };
		}

		/// <summary>
		/// Calculate effect stats to apply on this tile. Basically gives a list of [Tile, EffectStats]
		/// </summary>
		public virtual void EffectStatsToApply(List<Pair<Tile, EffectStats>> result, Map map, Unit sourceUnit, Tile sourceTile, Tile targetTile, bool recursive)
		{
			if (targetTile != null)
				result.Add(new Pair<Tile, EffectStats>(targetTile, this));
		}

		/// <summary>
		/// Resolves each name and either expands it through its own override (recursive) or adds it
		/// directly. Unknown names are skipped; a null target adds nothing.
		/// </summary>
		public static void EffectStatsToApplyFromNames(List<Pair<Tile, EffectStats>> result, string[] effectNames, Map map, Unit sourceUnit, Tile sourceTile, Tile targetTile, bool recursive = false)
		{
			if (targetTile == null)
				return;

			foreach (string effectName in effectNames)
			{
				EffectStats effectStats = GameDatabase.Instance.SerializedDataWithName<EffectStats>(effectName);

				if (effectStats == null)
					continue;

				if (recursive)
					effectStats.EffectStatsToApply(result, map, sourceUnit, sourceTile, targetTile, recursive);
				else
					result.Add(new Pair<Tile, EffectStats>(targetTile, effectStats));
			}
		}
	}
}
