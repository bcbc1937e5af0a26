/*
 * Declares no members of its own, inheriting all behaviour from UnitEffect.
 */
namespace TickLogic
{
	public class StunEffect : UnitEffect
	{
	}
}
