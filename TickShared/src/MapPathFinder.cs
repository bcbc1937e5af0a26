using System;
using System.Collections.Generic;

namespace TickShared
{
	/// <summary>
	/// Finds + returns tiles on the
	/// given map. Can find path to a targeted tile, or all tiles possible to be moved to on x amount of range.
	/// 
	/// Use IsAdjacentDelegate method as argument to define method you would like to use to determine if a tile is
	/// considered adjacent
	/// </summary>
	public class MapPathFinder 
	{
		private SharedMap _sourceMap;
		/// <summary>
		/// Each entry holds the step count from the last BFS source, with -1 meaning not yet
		/// reached.
		/// </summary>
		private int[,] distance;
		/// <summary>
		/// Each entry holds the parent tile on the route from the last source, with (-1, -1)
		/// marking none.
		/// </summary>
		private Vector2i[,] previous;


		/// <summary>
		/// Four orthogonal steps only, so diagonals are never neighbours and each step adds 1 to
		/// the distance.
		/// </summary>
		public static Vector2i[] sAdjacentOffsets = {
			new Vector2i(-1, 0),
			new Vector2i(0, -1),
			new Vector2i(1, 0),
			new Vector2i(0, 1)
		};

		/// <summary>
		/// Holds a list of a path and a score associated with that path
		/// </summary>
		public class ScoredPath 
		{
			public LinkedList<Vector2i> Positions;
			private LinkedList<float> _scores;

			/// <summary>
			/// The score is summed again on every read, so its cost grows with path length.
			/// </summary>
			public float Score
			{
				get
				{
					float totalScore = 0.0f;
					for(var pos = _scores.First; pos != null; pos = pos.Next)
                    {
						totalScore += pos.Value;
                    }

					return totalScore;
				}
			}

			public Vector2i LastPoint
			{ 
				get 
				{ 
					// The result is null for an empty path, so callers must check it before
					// looking up a tile.
					return Positions.Count > 0? Positions.Last.Value: null; 
				} 
			}

			public ScoredPath(Vector2i position)
			{
				Positions = new LinkedList<Vector2i>();
				_scores = new LinkedList<float>();

				// NegativeOne means start empty, which PathCopy uses before it fills both lists
				// itself.
				if (position != Vector2i.NegativeOne)
				{
					Positions.AddLast(position);
				}
			}

			/// <summary>
			/// The lists are copied, so later edits to the working path leave the saved best path
			/// unchanged.
			/// </summary>
			public ScoredPath PathCopy()
            {
				return new ScoredPath(Vector2i.NegativeOne)
				{
					Positions = new LinkedList<Vector2i>(Positions),
					_scores = new LinkedList<float>(_scores)
				};
            }

			/// <summary>
			/// Add a new position and score to the tail of the current path
			/// </summary>
			public void AddPosition(Vector2i position, float score)
			{
				Positions.AddLast(position);
				_scores.AddLast(score);
			}

			/// <summary>
			/// Remove the last added position from the tail of the path
			/// </summary>
			public void RemoveLastPosition()
            {
				if (Positions.Count > 0)
                {
					Positions.RemoveLast();
				}

				// The start position has no score, so the score list is one shorter than the
				// position list.
				if (_scores.Count > 0)
				{
					_scores.RemoveLast();
				}
			}
		}

		/// <summary>
		/// visitAdjacent method called to determine if BFS should continue based on situation
		/// </summary>
		public delegate bool AdjacentTileVisitor(ITileAdapter currentTile, ITileAdapter adjacentTile, int adjacentDistance);

		/// <summary>
		/// A delegate that takes in 2 map tile and determines if this path of length 2 is valid
		/// The first argument is already established as a valid path. The second argument is being evaluated to see
		/// if the first can successfully move to the second
		/// </summary>
		public delegate bool IsAdjacentDelegate(ITileAdapter currentTile, ITileAdapter adjacentTile, bool ignoreOccupied);

		/// <summary>
		/// Sets up necessary fields to perform pathing on given map
		/// </summary>
		public MapPathFinder(SharedMap map)
		{
			_sourceMap = map;
			var sourceMapSize = _sourceMap.Adapter.Size;
			// The tables are sized once from the map, so a map that changes size needs a new
			// finder.
			distance = new int[sourceMapSize.X, sourceMapSize.Y];
			previous = new Vector2i[sourceMapSize.X, sourceMapSize.Y];
		}

		/// <summary>
		/// Find tiles in range of given source tile using given adjacency method 
		/// </summary>
		public List<Vector2i> FindTilesInRange(Vector2i source, int range, IsAdjacentDelegate isAdjacent)
		{
			var tilesInRange = new List<Vector2i>();
			var visitAdjacent = new AdjacentTileVisitor(delegate (ITileAdapter currentTile, ITileAdapter adjacentTile, int adjacentDistance)
			{
				// Returning false on the first tile past range stops the whole BFS, so only tiles
				// within range are added.
				bool addTarget = adjacentDistance <= range;
				if (addTarget)
				{
					tilesInRange.Add(adjacentTile.Position);
				}
				return addTarget;
			});

			PerformBFS(source, isAdjacent, visitAdjacent, false);

			return tilesInRange;
		}

		/// <summary>
		/// Performs custom bfs - useful to search for paths of length 2 rather than length 1 for targeting
		/// Works by keeping track of previous parent node in path, returns path of shortest distance to goal if exists
		/// </summary>
		public List<Vector2i> FindShortestPathCustom(Vector2i source, Vector2i destination, IsAdjacentDelegate isAdjacent, AdjacentTileVisitor visitAdjacent)
		{
			// Stale parents from an earlier search would otherwise join this route to old paths.
			ResetPreviousTable();

			var newVisitor = new AdjacentTileVisitor(delegate (ITileAdapter currentTile, ITileAdapter adjacentTile, int adjacentDistance)
			{
				previous[adjacentTile.Position.X, adjacentTile.Position.Y] = currentTile.Position;

				// Reaching the destination stops the search, so it is never queued and the rest of
				// the map is not searched.
				return adjacentTile.Position != destination ? visitAdjacent(currentTile, adjacentTile, adjacentDistance) :
					false;
			});


			PerformBFS(source, isAdjacent, newVisitor, false);


			Vector2i crawl = destination;
			List<Vector2i> path = new List<Vector2i>();
			// If the destination was never reached, its parent stays (-1, -1) and the result holds
			// only the destination.
			while (crawl.X != -1 && crawl.Y != -1)
			{
				path.Insert(0, crawl);
				 crawl = previous[crawl.X, crawl.Y];
			}
			
			return path;
		}

		/// <summary>
		/// Returns path from given source to given destination if possible. Default BFS
		/// </summary>
		public List<Vector2i> FindShortestPath(Vector2i source, Vector2i destination, IsAdjacentDelegate isAdjacent)
		{
			var alwaysTrue = new AdjacentTileVisitor(delegate {
				return true;
			});

			return FindShortestPathCustom(source, destination, isAdjacent, alwaysTrue);
		}

		/// Returns an area of tiles that are adjacent to the source tile 
		public List<Vector2i> FindPotentialTiles(ITileAdapter source, Targetability targetability)
		{
			var result = new List<Vector2i>();

			// Only passability is checked, so occupied tiles can still be targeted.
			IsAdjacentDelegate isAdjacent = delegate (ITileAdapter currentTile, ITileAdapter adjacentTile, bool ignoreOccupied)
			{
				return adjacentTile.IsPassable;
			};

			var visitAdjacent = new AdjacentTileVisitor(delegate (ITileAdapter currentTile, ITileAdapter adjacentTile, int adjacentDistance)
			{
				var resultCode = targetability.InRange(source.Position, source.Elevation, adjacentTile.Position, adjacentTile.Elevation, _sourceMap);
				if (resultCode == TargetabilityResult.Ok)
				{
					result.Add(adjacentTile.Position);
				}
				// Tiles keep being tested until one lies past Range, which then ends the search.
				return adjacentDistance <= targetability.Range;
			});
			
			// The source is only offered to the visitor when the ability can target itself.
			bool includeSource = targetability.CanTargetSelf;
			PerformBFS(source.Position, isAdjacent, visitAdjacent, includeSource);

			return result;
		}

		/// <summary>
		/// Run BFS using given predicates to determine validity
		/// Where the "target" can be made conditional once visited
		/// </summary>
		public void PerformBFS(Vector2i source, IsAdjacentDelegate isAdjacent, AdjacentTileVisitor visitAdjacent, bool visitSource)
		{
			var sourceTile = _sourceMap.Adapter.SharedTileAt(source);
			if (sourceTile == null)
			{
				Console.WriteLine(string.Format("Tried to performBFS from Invalid tile: {0} ", source));
				return;
			}

			// The distance table doubles as the visited set, so it must be cleared before each
			// run.
			ResetDistanceTable();
			distance[source.X, source.Y] = 0;
			var queue = new LinkedList<Vector2i>();

			// When visitSource is true and the visitor rejects the source, nothing is queued and
			// no tile is visited.
			if (!visitSource || visitAdjacent(null, sourceTile, 0))
			{
				queue.AddLast(source);
			}

			while (queue.Count > 0)
			{
				Vector2i candidate = queue.First.Value;
				queue.RemoveFirst();

				var currentTile = _sourceMap.Adapter.SharedTileAt(candidate);

				foreach (var offset in sAdjacentOffsets)
				{
					var coords = candidate + offset;

					//Don't proceed if out of bounds
					if (coords.X < 0 || coords.X >= _sourceMap.Adapter.Size.X ||
						coords.Y < 0 || coords.Y >= _sourceMap.Adapter.Size.Y)
					{
                        continue;
					}

					var adjacentTile = _sourceMap.Adapter.SharedTileAt(coords);
					if (adjacentTile == null || !isAdjacent(currentTile, adjacentTile, false))
					{
						continue;
					}

					// In BFS a tile's first visit is at its shortest distance, so later visits are
					// skipped.
					if (distance[adjacentTile.Position.X, adjacentTile.Position.Y] == -1)
					{
						int newDist = distance[candidate.X, candidate.Y] + 1;
						distance[adjacentTile.Position.X, adjacentTile.Position.Y] = newDist;
						bool shouldContinue = visitAdjacent(currentTile, adjacentTile, newDist);
						if (!shouldContinue)
						{
							// A false return ends the whole search at once, not only this branch.
							return;
						}

						// The tile is queued only after the visitor accepts it, so a rejected tile
						// is never expanded.
						queue.AddLast(coords);
					}
				}
			}
		}

		/// <summary>
		/// Reset's distance table to all -1's
		/// </summary>
		private void ResetDistanceTable()
		{
			for (int x = 0; x < _sourceMap.Adapter.Size.X; x++)
			{
				for (int y = 0; y < _sourceMap.Adapter.Size.Y; y++)
				{
					distance[x, y] = -1;
				}
			}
		}

		/// <summary>
		/// Reset's previous table that contains parent nodes to -1, -1
		/// </summary>
		private void ResetPreviousTable()
		{
			for (int x = 0; x < _sourceMap.Adapter.Size.X; x++)
			{
				for (int y = 0; y < _sourceMap.Adapter.Size.Y; y++)
				{
					previous[x, y] = new Vector2i(-1, -1);
				}
			}
		}

		/// <summary>
		/// Uses a recursive implementation of Score based DFS to find the shortest scored path within range
		/// </summary>
		public List<Vector2i> FindShortestPathScored(Vector2i source, Vector2i destination, int range, IsAdjacentDelegate isAdjacent)
		{
			// first path will be the destination
			if (source == destination)
            {
				return new List<Vector2i>() { source };
            }

			var sourceTile = _sourceMap.Adapter.SharedTileAt(source);
			if (sourceTile == null)
			{
				Console.WriteLine(string.Format("Tried to performDFSWithScoring from Invalid tile: {0} ", source));
				return null;
			}

			// Null means no route to the destination was found within range.
			ScoredPath bestPath = PerformDfsWithScoring(new ScoredPath(source), destination, isAdjacent, range, null);
			return bestPath != null ? new List<Vector2i>(bestPath.Positions) : null;
		}

		/// <summary>
		/// Finds highest scored path from source to destination given a traversal score defined by each tile's totalEffectBias
		/// Source effect scores are not calculated unless the source is revisited and is included in the current optimal path
		/// This methods utilizes the isAdjacent delegate to determine traversal validity
		/// </summary>
		private ScoredPath PerformDfsWithScoring(ScoredPath path, Vector2i destination, IsAdjacentDelegate canMove, int range, ScoredPath finalPath)
		{
			var tile = _sourceMap.Adapter.SharedTileAt(path.LastPoint);
			// Count includes the source, so range 3 allows at most 3 moves beyond it.
			if (path.Positions.Count <= range)
			{
				// loop through all possible adjacent tiles
				foreach (ITileAdapter adjacentTile in _sourceMap.GetAdjacentTiles(tile))
				{
					if (adjacentTile != null && canMove(tile, adjacentTile, false))
					{
						float tileScore = adjacentTile.TotalEffectBias;
						path.AddPosition(adjacentTile.Position, tileScore);

						// if I've found a new destination thats better than the last one
						// stop recursing
						if (adjacentTile.Position == destination)
                        {
							// Higher total bias wins, and on a tie the path with fewer positions
							// wins.
							if (finalPath == null 
								|| (path.Score > finalPath.Score) 
								|| (path.Score == finalPath.Score && path.Positions.Count < finalPath.Positions.Count))
                            {
								// shallow copy the path and the scores and save it as the final path
								finalPath = path.PathCopy();
							}

							path.RemoveLastPosition();
						}

						// if i can generate a better score through this 
						// adjacent path recurse and update the best path
						else
                        {
							// A branch is cut once its score falls below the best so far, which
							// assumes later biases never raise it back.
							if (finalPath == null || path.Score >= finalPath.Score)
                            {
								finalPath = PerformDfsWithScoring(path, destination,
									canMove, range, finalPath);
							}

							path.RemoveLastPosition();
						}
					}
				}
			}

			return finalPath;
		}
	}
}
