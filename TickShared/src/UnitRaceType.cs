/*
 * Unit races, numbered explicitly from zero through five.
 */
namespace TickShared
{
	public enum UnitRaceType
	{
		Human 			= 0,
		Elf				= 1,
		Chibbet			= 2,
		Undead			= 3,
		Mech			= 4,
		Lizard			= 5
	}
}
