using System.Collections.Generic;
using UnityEngine;

namespace TickLogic
{
	/// <summary>
	/// A mark the source put on the unit: changes damage between marker and marked, and sends a share of the
	/// damage or healing the marked unit receives on to the marker.
	/// </summary>
	public class MarkedEffect : UnitEffect
	{
		public MarkedEffectStats MarkedStats { get { return (MarkedEffectStats)Stats; } }

		public static float ApplySplitDamageOrHealing(Unit target, float amount, bool isHealing)
		{
			float remaining = amount;
			foreach (MarkedEffect mark in target.EffectsOfType<MarkedEffect>())
			{
				if (mark.Source == null || mark.Source.IsDead || mark.Source == target)
					continue;
				float share = amount * mark.MarkedStats.SplitFraction;
				remaining -= share;
				if (isHealing)
					mark.Source.ApplyHealthDelta(share);
				else
					mark.Source.ApplyDamage(share);
			}
			return remaining;
		}
	}

	public class MarkedEffectStats : EffectStats
	{
		public float DamageModFromMarker;
		public float DamageModFromMarked;
		public float SplitFraction;
	}

	/// <summary>
	/// Absorbs incoming damage up to ShieldHealth, then breaks.
	/// </summary>
	public class ShieldEffect : UnitEffect
	{
		private float _absorbed;

		public Vector3 ApplyShield(Vector3 incomingDamage, bool applyShieldDamage)
		{
			float left = ((ShieldEffectStats)Stats).ShieldHealth - _absorbed;
			float absorbed = 0;
			for (int i = 0; i < 3; i++)
			{
				float take = Mathf.Clamp(incomingDamage[i], 0, left - absorbed);
				incomingDamage[i] -= take;
				absorbed += take;
			}
			if (applyShieldDamage)
			{
				_absorbed += absorbed;
				if (_absorbed >= ((ShieldEffectStats)Stats).ShieldHealth)
					Clear();
			}
			return incomingDamage;
		}
	}

	public class ShieldEffectStats : EffectStats
	{
		public float ShieldHealth;
		public string[] EffectsToApplyOnAttacker = new string[0];
	}

	/// <summary>
	/// While on a unit, the next reflectable enemy effect aimed at it is not applied.
	/// </summary>
	public class ReflectEffect : UnitEffect
	{
	}

	/// <summary>
	/// While on a unit, enemies' dodgeable attacks against it miss.
	/// </summary>
	public class DodgeEffect : UnitEffect
	{
	}

	/// <summary>
	/// Damage dealt as a flat amount, not through the damage tuple.
	/// </summary>
	public class DirectDamageEffectStats : EffectStats
	{
		public float DirectDamage;
	}

	/// <summary>
	/// Sets off the landmines on the target tile, then applies its own effects.
	/// </summary>
	public class DetonateAbility : ApplyEffectsAbility
	{
		protected override void ExecuteStarted()
		{
			Tile tile = Game.Map.TileAt(_currentCommand.TargetLocation);
			LandmineEffect landmine = tile == null ? null : tile.Effects.Find(effect => effect is LandmineEffect) as LandmineEffect;
			if (landmine != null)
				landmine.Explode(tile);
			base.ExecuteStarted();
		}
	}
}
