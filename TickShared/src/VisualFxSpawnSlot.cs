namespace TickShared
{
	/// <summary>
	/// The six slots take the numbers from Root as 0 onward; the other names stand for them.
	/// </summary>
	public enum VisualFxSpawnSlot
	{
		Root,
		ReceiveEffect,
		SelfPersistentEffect,
		BasicAbilitySpawn,
		UtilityAbilitySpawn,
		MainAbilitySpawn,
		Head = ReceiveEffect,
		Self = Root, Recepient = ReceiveEffect, Underfoot = SelfPersistentEffect, BasicAbility = BasicAbilitySpawn, UtilityAbility = UtilityAbilitySpawn, MainAbility = MainAbilitySpawn,
		visualfx_center = Root, visualfx_ability_01 = BasicAbilitySpawn, visualfx_ability_02 = UtilityAbilitySpawn, visualfx_ability_03 = MainAbilitySpawn
	}
}
