/*
 * Animation states, each pinned to an explicit number that reordering members would not change.
 */
namespace TickShared
{
	public enum Animation
	{
		Walk 		= 0,
		Attack 		= 1,
		HitReact 	= 2,
		Idle 		= 3,
		IdleAlt 	= 4,
		Main 		= 5,
		Run 		= 6,
		Stun 		= 7,
		Util 		= 8,
		Victory 	= 9,
		Death		= 10,
		UtilEnter 	= 11,
		UtilExit 	= 12,
		Hit			= 13,
		Shake		= 14,
		Recieve		= 15,
		RunReverse	= 16
	}
}
