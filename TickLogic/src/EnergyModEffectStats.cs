/*
 * Stats for EnergyModEffect, holding the energy delta it applies on each application.
 */
namespace TickLogic
{
	public class EnergyModEffectStats : EffectStats
	{
		public float EnergyMod;
	}
}
