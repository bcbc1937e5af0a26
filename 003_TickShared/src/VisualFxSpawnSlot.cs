namespace TickShared
{
	/// <summary>
	/// No explicit values are given, so reordering changes the numbers from Root as 0 onward.
	/// </summary>
	public enum VisualFxSpawnSlot
	{
		Root,
		ReceiveEffect,
		SelfPersistentEffect,
		BasicAbilitySpawn,
		UtilityAbilitySpawn,
		MainAbilitySpawn
	}
}
