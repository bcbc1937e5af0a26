/*
 * Converts distance to effect delay: 6 at speed 3 gives 2 seconds. A speed of 0 uses
 * ProjectileDuration.
 */
namespace TickLogic
{
    public class ProjectileAbilityStats : ApplyEffectsAbilityStats
    {
        public string ProjectileObjectId;
        public float ProjectileSpeed;
        public float ProjectileDuration;

        public float ComputedApplyEffectDelaySeconds(float distance)
        {
			if (ProjectileSpeed != 0)
			{
				return distance / ProjectileSpeed;
			}

			return ProjectileDuration;
        }
    }
}
