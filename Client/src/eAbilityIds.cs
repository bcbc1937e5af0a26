/// <summary>
/// Ability slots of the apprentice in the second tutorial battle.
/// </summary>
public enum eAbilityIds
{
	MOVE,
	SHOCK_BOLT,
	HEAL
}
