/*
 * Builds the tile grid from text and answers coordinate, adjacency and straight-line queries for
 * game logic and the shared adapter. LoadFromText parses the size and the rows, and CreateTile
 * records each tile's spawn and respawn entries in per-player lists kept sorted by priority. Awake
 * must run before loading, because it creates those lists and the tile list. Unit movement goes
 * through MoveUnit, which keeps the unit's tile and the tile's occupant in step. Spawn and respawn
 * queries read positions from the sorted lists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TickShared;

namespace TickLogic
{
	public class Map : TickObject, IMapAdapter
	{
		public delegate void MapChangedDelegate();

		public const string kSpiritTileName = "spirittile";
		const int kMaxPlayers = 2;

		SharedMap _shared;
		public SharedMap Shared
		{
			get
			{
				return _shared;
			}
		}

		Vector2i _size;
		public Vector2i Size
		{
			get
			{
				return _size;
			}
			set
			{
				_size = value;
			}
		}

		List<Tile> _allTiles;
		public ReadOnlyCollection<Tile> AllTiles
		{
			get
			{
				// Wraps the live list, so tiles added later show up through the same wrapper.
				return _allTiles.AsReadOnly();
			}
		}

		// Index zero is always the HOST
		public List<Pair<Vector2i, int>>[] SpawnLocations = new List<Pair<Vector2i, int>>[kMaxPlayers];
		/// <summary>
		/// Each list holds (position, priority) pairs sorted ascending by priority, one list per
		/// player.
		/// </summary>
		public List<Pair<Vector2i, int>>[] RespawnLocations = new List<Pair<Vector2i, int>>[kMaxPlayers];

		public MapPathFinder PathFinder;
		/// <summary>
		/// Indexed [x, y], with y = 0 for the last row line of the text. Void cells stay null.
		/// </summary>
		Tile[,] _tiles;

		/// <summary>
		/// Offsets that leave the grid or land on void cells are skipped, so the result can be
		/// shorter than kAdjacentOffsets. A null tile gives an empty list.
		/// </summary>
		public List<Tile> GetAdjacentTiles(Tile tile)
		{
			List<Tile> adjacentTiles = new List<Tile>(SharedMap.kAdjacentOffsets.Length);
			if (tile != null)
			{
				Vector2i tilePosition = tile.Position;
				foreach (var adjacentOffset in SharedMap.kAdjacentOffsets)
				{
					Tile adTile = TileAt(tilePosition + adjacentOffset);
					if (adTile != null)
						adjacentTiles.Add(adTile);
				}
			}
			return adjacentTiles;
		}

		/// <summary>
		/// Steps from first toward second, listing every existing tile after first up to and
		/// including second. Null or non-inline endpoints give an empty list. Example: (0,0) to
		/// (3,0) yields (1,0), (2,0), (3,0).
		/// </summary>
		public List<Tile> GetBetweenTiles(Tile first, Tile second)
		{
			List<Tile> betweenTiles = new List<Tile>();
			if (first != null && second != null && Vector2i.InLine(first.Position, second.Position))
			{
				Vector2i currentPosition = first.Position;
				Vector2i direction = (second.Position - first.Position).Unitize;
				while (currentPosition != second.Position)
				{
					currentPosition += direction;
					Tile between = TileAt(currentPosition);
					if (between != null)
						betweenTiles.Add(between);
				}
			}
			return betweenTiles;
		}

		public void LoadFromText(string text)
		{
			string[] lines = text.Split('\n');
			int mapX = System.Convert.ToInt32(lines[0]);
			int mapY = System.Convert.ToInt32(lines[1]);
			Size = new Vector2i(mapX, mapY);

			// prepare tiles
			_tiles = new Tile[mapX, mapY];

			for (int i = 0; i < mapX; ++i)
			{
				for (int j = 0; j < mapY; ++j)
				{
					// collect tiles bottom-left to top-right
					string tileLine = lines[j + 2];

					//Parses a single line consisting of Tiles and Seperators into string array
					string[] tiles = tileLine.Split(' ');

					// Text row j becomes y = mapY - j - 1. With mapY = 4, the first row line is y
					// = 3 and the last is y = 0.
					Tile tile = CreateTile(i, mapY - j - 1, tiles[i]);
					if (tile != null)
					{
						_tiles[i, mapY - j - 1] = tile;
						_allTiles.Add(tile);
					}
				}
			}

			// Built only after every tile exists, because SharedMap is given this map; the path
			// finder is taken from it.
			_shared = new SharedMap(this);
			PathFinder = _shared.PathFinder;
		}

		/// <summary>
		/// A tile code is five characters: type letter, elevation digit, then spawn player index,
		/// spawn priority and respawn priority in base 36. Example: "P1012" is a normal tile at
		/// elevation 1, spawn player 0, spawn priority 1, respawn priority 2.
		/// </summary>
		Tile CreateTile(int x, int y, string tileText)
		{
			List<string> effects = new List<string>();
			string tileObjectName = "normaltile";
			switch (tileText[0])
			{
				case 'P': /* Player */
					break;
				case 'I': /* Impassable */
					effects.Add("impassableeffect");
					break;
				case 'S': /* Spirit Tile */
					tileObjectName = kSpiritTileName;
					break;
				case '-': /* Void */
					return null;
				default:
					Logging.LogError(Logging.Category.Resource, "Invalid tile type when parsing map: " + tileText[0]);
					return null;
			}

			int elevation = System.Convert.ToInt32(tileText[1].ToString());
			int spawnIndex = ValueFromAlphanumericChar(tileText[2]);
			int spawnPriority = ValueFromAlphanumericChar(tileText[3]);
			int respawnPriority = ValueFromAlphanumericChar(tileText[4]);

			Tile newTile = Instantiate<Tile>(tileObjectName);
			newTile.Initialize(effects, new Vector2i(x, y), elevation, spawnIndex, spawnPriority, respawnPriority);
			AddSpawnPositionForTile(newTile);
			return newTile;
		}

		/// <summary>
		/// Maps '0'-'9' to 0-9 and 'A'-'Z' to 10-35. Any other character, such as '-', gives -1,
		/// which AddSpawnPosition treats as no entry.
		/// </summary>
		int ValueFromAlphanumericChar(char priorityText)
		{
			int priority = -1;
			if (priorityText >= '0' && priorityText <= '9')
			{
				priority = priorityText - '0';
			}
			else if (priorityText >= 'A' && priorityText <= 'Z') /* support to Base 36 */
			{
				priority = 10 + priorityText - 'A';
			}
			return priority;
		}

		/// <summary>
		/// Out-of-range coordinates and void cells both give null.
		/// </summary>
		public Tile TileAt(Vector2i coordinates)
		{
			Tile result = null;
			if (coordinates.X >= 0 && coordinates.X < Size.X &&
				coordinates.Y >= 0 && coordinates.Y < Size.Y)
			{
				result = _tiles[coordinates.X, coordinates.Y];
			}
			return result;
		}

		public ITileAdapter SharedTileAt(Vector2i coordinates)
		{
			return TileAt(coordinates);
		}

		public IUnitAdapter SharedUnitAt(Vector2i coordinates)
		{
			return TileAt(coordinates) != null ? TileAt(coordinates).OccupyingUnit : null;
		}

		void AddSpawnPositionForTile(Tile tile)
		{
			AddSpawnPosition(tile.SpawnLocationPlayerIndex, tile.Position, tile.SpawnPriority, tile.RespawnPriority);
		}

		/// <summary>
		/// Inserts through binary search so both lists stay sorted ascending by priority. Example:
		/// with priorities [0, 2], inserting 1 makes BinarySearch return ~1, which is complemented
		/// to 1, giving [0, 1, 2].
		/// </summary>
		void AddSpawnPosition(int spawnPlayerIndex, Vector2i position, int spawnPriority, int respawnPriority)
		{
			if (spawnPlayerIndex >= 0)
			{
				var comparer = new ComparisonDelegator<Pair<Vector2i, int>>((x, y) => x.Second.CompareTo(y.Second));
				if (spawnPriority >= 0 && spawnPlayerIndex < SpawnLocations.Length)
				{
					var list = SpawnLocations[spawnPlayerIndex];
					var item = new Pair<Vector2i, int>(position, spawnPriority);
					// find position
					int index = list.BinarySearch(item, comparer);
					// complement if item not found
					if (index < 0)
						index = ~index;
					list.Insert(index, item);
				}

				if (respawnPriority >= 0 && spawnPlayerIndex < RespawnLocations.Length)
				{
					var rlist = RespawnLocations[spawnPlayerIndex];
					var ritem = new Pair<Vector2i, int>(position, respawnPriority);
					// find position
					int rindex = rlist.BinarySearch(ritem, comparer);
					// complement if item not found
					if (rindex < 0)
						rindex = ~rindex;
					rlist.Insert(rindex, ritem);
				}
			}
		}

		/// <summary>
		/// Returns the unitIndex-th entry in that player's priority-sorted spawn list. Bad indices
		/// give (-1, -1).
		/// </summary>
		public Vector2i SpawnPositionForUnit(int spawnPlayerIndex, int unitIndex)
		{
			Vector2i result = new Vector2i(-1, -1);
			if (spawnPlayerIndex >= 0 && spawnPlayerIndex < SpawnLocations.Length)
			{
				List<Pair<Vector2i, int>> spawnLocationsForSpawnPlayer = SpawnLocations[spawnPlayerIndex];
				if (unitIndex >= 0 && unitIndex < spawnLocationsForSpawnPlayer.Count)
				{
					result = spawnLocationsForSpawnPlayer[unitIndex].First;
				}
			}
			return result;
		}

		/// <summary>
		/// Scans respawn entries in priority order and skips tiles carrying a RespawningTileEffect.
		/// The first tile with no unit or a dead unit wins; otherwise the first tile holding a pet
		/// is used. If neither exists, an error is logged and TileAt(-1,-1) returns null.
		/// </summary>
		public Tile AvailableRespawnTile(int respawnPlayerIndex)
		{
			Vector2i selectedTile = Vector2i.NegativeOne;
			Vector2i petTile = Vector2i.NegativeOne;
			if (respawnPlayerIndex >= 0 && respawnPlayerIndex < RespawnLocations.Length)
			{
				var spawns = RespawnLocations[respawnPlayerIndex];
				for (int i = 0; i < spawns.Count; ++i)
				{
					Tile spawnTile = TileAt(spawns[i].First);
					if (!spawnTile.HasEffectOfType(typeof(RespawningTileEffect)))
					{
						if (spawnTile.OccupyingUnit == null || spawnTile.OccupyingUnit.IsDead) // prioritize tile with no unit
						{
							selectedTile = spawns[i].First;
							break; // prioritize the first tile found
						}
						else if (petTile == Vector2i.NegativeOne && spawnTile.OccupyingUnit != null && spawnTile.OccupyingUnit.IsPet) // fallback to the pet tile
							petTile = spawns[i].First;
					}
				}

				// no free respawn tiles found in second step, check if we have a fallback pet tile
				if (selectedTile == Vector2i.NegativeOne)
				{
					if (petTile != Vector2i.NegativeOne)
					{
						selectedTile = petTile;
					}
					else
						Logging.LogError(Logging.Category.Game, "All respawn tiles have been blocked.");
				}
			}
			return TileAt(selectedTile);
		}

		/// <summary>
		/// Moves only when CanMoveUnitToTile passes, and returns whether MoveUnit actually changed
		/// the unit's tile.
		/// </summary>
		public bool TryMoveUnit(Unit unit, Vector2i targetPosition, MapPathFinder.IsAdjacentDelegate isAdjacent)
		{
			var unitMoved = false;
			var targetTile = TileAt(targetPosition);
			if (CanMoveUnitToTile(unit, unit.TilePosition, targetPosition, isAdjacent))
			{
				unitMoved = MoveUnit(unit, targetTile);
			}
			return unitMoved;
		}

		public bool PlaceUnitAtLocation(Unit unit, Vector2i targetLocation)
		{
			Tile tile = TileAt(targetLocation);
			// Placement skips the adjacency and reservation checks; it requires only that the tile
			// be empty.
			bool placedUnit = tile.OccupyingUnit == null;
			if (placedUnit)
			{
				placedUnit = MoveUnit(unit, tile);
			}
			else
			{
				Logging.LogError(Logging.Category.Game, string.Format("[Map] Attempted to place unit {0} at location {1} occupied by {2}", unit.Name, targetLocation, tile.OccupyingUnit.Name));
			}
			return placedUnit;
		}

		public void RemoveUnit(Unit unit)
		{
			MoveUnit(unit, null);
		}

		/// <summary>
		/// Moving to the same position always succeeds. A ReserveTileEffect from any other source
		/// blocks the target; otherwise both tiles must exist and pass the supplied adjacency test.
		/// </summary>
		public bool CanMoveUnitToTile(Unit unit, Vector2i sourcePosition, Vector2i targetPosition, MapPathFinder.IsAdjacentDelegate isAdjacent)
		{
			if (sourcePosition == targetPosition)
				return true;

			Tile sourceTile = TileAt(sourcePosition);
			Tile targetTile = TileAt(targetPosition);
			if (targetTile != null)
			{
				foreach (var effect in targetTile.Effects)
				{
					if (effect is ReserveTileEffect && effect.Source != unit)
						return false;
				}
			}
			return sourceTile != null && targetTile != null && isAdjacent(sourceTile, targetTile, false);
		}

		/// <summary>
		/// Frees the old tile and updates the unit before claiming the target. Moving to the unit's
		/// current tile or to null returns false, so RemoveUnit reports no move even though it
		/// detaches the unit.
		/// </summary>
		private bool MoveUnit(Unit unit, Tile targetTile)
		{
			var unitMoved = false;
			if (unit.Tile != targetTile)
			{
				if (unit.Tile != null)
					unit.Tile.UpdateOccupyingUnit(null);

				unit.UpdateTile(targetTile);

				if (targetTile != null)
				{
					if (targetTile.OccupyingUnit != null)
					{
						Logging.LogError(Logging.Category.Game, string.Format("Moving unit {0} to tile: {1} is already occupied by {2}!", unit, targetTile, targetTile.OccupyingUnit));
						return false;
					}
					targetTile.UpdateOccupyingUnit(unit);
					unitMoved = true;
				}
			}
			return unitMoved;
		}

		/// <summary>
		/// Creates the per-player spawn lists and the tile list that LoadFromText and
		/// AddSpawnPosition rely on.
		/// </summary>
		protected override void Awake()
		{
			for (var i = 0; i < kMaxPlayers; ++i)
			{
				SpawnLocations[i] = new List<Pair<Vector2i, int>>();
				RespawnLocations[i] = new List<Pair<Vector2i, int>>();
			}
			_allTiles = new List<Tile>();
		}
	}
}
