/*
 * Gives a map's size and the unit and tile at coordinates.
 */
namespace TickShared
{
	public interface IMapAdapter
	{
		Vector2i Size { get; }

		IUnitAdapter SharedUnitAt(Vector2i coordinates);
		ITileAdapter SharedTileAt(Vector2i coordinates);
	}
}
