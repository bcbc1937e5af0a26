/*
 * Aura data: tile offsets and GameDatabase effect names to spread.
 */
using System;
using TickShared;

namespace TickLogic
{
	public class AuraEffectStats : TileEffectStats 
	{
        public Vector2i[] TileOffsets;

        public String[] effectNames;

		public AuraEffectStats ()
		{}
	}
}
