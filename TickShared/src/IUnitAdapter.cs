/*
 * Describes a unit to shared code: owner and ids, health and energy with their maxima, effects,
 * per-ability enabled flags and its tile.
 */
using System.Collections.Generic;

namespace TickShared
{
	public interface IUnitAdapter 
	{
		bool IsDisabled { get; }
		bool IsMoving { get; }
		int PlayerId { get; }
		int UnitId { get; }
		float MaxHealth { get; }
		float Health { get; }
		float Energy { get; }
		float MaxEnergy { get; }
		List<IEffectAdapter> SharedEffects { get; }
		List<string> EffectNames { get; }
		bool[] AbilitiesEnabled { get; }
		ITileAdapter SharedTileAdapter { get; }
	}
}
