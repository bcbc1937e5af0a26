/*
 * Adds no members to UnitEffect, so all its behaviour comes from the base class.
 */
namespace TickLogic
{
	public class InvisibleEffect : UnitEffect
	{
	}
}
