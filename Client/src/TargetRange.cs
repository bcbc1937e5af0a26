using TickShared;

/// <summary>
/// The result of Ability.CheckRange when the target is within range.
/// </summary>
public static class TargetRange
{
	public const Targetability.TargetResult InRange = Targetability.TargetResult.Success;
}
