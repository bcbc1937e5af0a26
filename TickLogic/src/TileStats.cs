/*
 * Names the effects a tile applies to each unit that steps onto it.
 */
namespace TickLogic
{
	public class TileStats : SerializedData
	{
		public string[] TileEffectNames;
	}
}
