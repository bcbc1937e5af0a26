/*
 * Holds the AI tuning numbers for one unit type, with lookups that map an ability index to its
 * bonus and a map name to its bonus tiles.
 */
using System;
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
		#region AI Unit Stats
		/// <summary>
		/// AI stats of a unit type as specified in the game's database.
		/// </summary>
		[Serializable]
		public class AiUnitStats
		{
				public float EnergyTileBonus;
				public float ElevationBonus;
				/// <summary>
				/// Keyed by map name; each entry is an array of Vector2i and float pairs.
				/// </summary>
				public Dictionary <string, Pair <Vector2i, float> []> MapBonusTiles;
				public float [] AbilityBonus;
				public float OffensiveValueWeight;
				public float VulnerabilityWeight;
				public string TargetTickObjectName;
				
				public AiUnitStats ()
				{
						MapBonusTiles = new Dictionary <string, Pair <Vector2i, float> []> ();
						// Three slots, read through GetAbilityBonus with a 1-based index.
						AbilityBonus = new float [3];
				}

				public float GetAbilityBonus (int abilityIndex)
				{
						// Ability indexes start at 1, so ability 1 reads slot 0, and index 0 or
						// anything past the array length yields a bonus of 0.
						int i = abilityIndex - 1;
						float bonus = 0;
						if (i >= 0 && i < AbilityBonus.Length) {
								bonus = AbilityBonus [i];
						}
						return bonus;
				}

				public Pair <Vector2i, float> []BonusTilesForMap (string mapName)
				{
						Pair <Vector2i, float> [] bonusTiles = null;
						
						// TryGetValue sets the out value to null when the map has no entry, so
						// callers get null rather than an empty array.
						MapBonusTiles.TryGetValue (mapName, out bonusTiles);

						return bonusTiles;
				}
		}
		#endregion
}
