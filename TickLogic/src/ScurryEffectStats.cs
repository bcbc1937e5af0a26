/*
 * Names the effects ScurryEffect creates on its target's tile.
 */
namespace TickLogic
{
	public class ScurryEffectStats : EffectStats
	{
		public string[] ScurryEffects;
	}
}
