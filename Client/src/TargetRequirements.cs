using TickShared;

/// <summary>
/// The result of Ability.CheckRequirements when every requirement on the target is met.
/// </summary>
public static class TargetRequirements
{
	public const Targetability.TargetResult Requirements_Met = Targetability.TargetResult.Success;
}
