/*
 * Unit class roles, each given an explicit number from zero through ten.
 */
namespace TickShared
{
	public enum UnitClassType
	{
		Physical		= 0,
		Tank			= 1,
		Controller		= 2,
		Ranged			= 3,
		Magical			= 4,
		Support			= 5,
		Nuker			= 6,
		Technical		= 7,
		Fighter			= 8,
		Flanker			= 9,
		Debuffer		= 10
	}
}
