namespace TickShared
{
	/// <summary>
	/// The result of Targetability checks that means "allowed".
	/// </summary>
	public static class TargetabilityResult
	{
		public const Targetability.TargetResult Ok = Targetability.TargetResult.Success;
	}
}
