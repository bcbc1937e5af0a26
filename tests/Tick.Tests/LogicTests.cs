/*
 * Runs the game logic headless against the shipped Client/Resources data and asserts outcomes.
 * Most tests first load fresh GameDatabase and AiDatabase singletons through LoadShippedData,
 * build a two-AI deathmatch on DM003 through CreateMatch, and advance it by calling Game.Step with
 * an absolute clock time that only grows. Outgoing updates are drained from the queue the game was
 * created with. Because the databases are shared process state, the class joins a collection that
 * turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using TickLogic;
using TickShared;
using Xunit;
using SharedPlayer = TickShared.Player;
using SharedTeam = TickShared.Team;

namespace Tick.Tests
{
	// GameDatabase and AiDatabase are singletons: every test that touches them belongs to this collection.
	[CollectionDefinition("GameDatabase", DisableParallelization = true)]
	public class GameDatabaseCollection
	{
	}

	[Collection("GameDatabase")]
	public class LogicTests
	{
		// The shipped data: Client/Resources, found above the test output or, failing that, above this source file.
		static string Resources([CallerFilePath] string sourceFile = "")
		{
			// The build output is tried first, then the source folder. Each one is walked up to
			// the filesystem root, and the first ancestor that has Client/Resources/Stats wins.
			foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(sourceFile) })
				for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
					if (Directory.Exists(Path.Combine(dir.FullName, "Client", "Resources", "Stats")))
						return Path.Combine(dir.FullName, "Client", "Resources");
			throw new DirectoryNotFoundException("Client/Resources");
		}

		// Loads what MockWebsocketBehaviour loads for its match (an offline game loads the same for its map), into fresh databases.
		static void LoadShippedData(string map = "DM003")
		{
			// Both singletons are released first, so each test starts from empty databases.
			// Loading the same map or stats into a live instance twice throws, as
			// GameDatabaseRefusesDuplicateStatsAndMaps shows.
			GameDatabase.ReleaseInstance();
			AiDatabase.ReleaseInstance();
			string res = Resources();
			GameDatabase.Instance.LoadMapData(map, File.ReadAllText(Path.Combine(res, "Maps", map + ".txt")));
			// Every .txt under Stats/UnitStats is loaded, including Units.txt, which the duplicate
			// test loads a second time.
			foreach (string file in Directory.GetFiles(Path.Combine(res, "Stats", "UnitStats"), "*.txt"))
				GameDatabase.Instance.LoadObjectData(new StringReader(File.ReadAllText(file)));
			GameDatabase.Instance.LoadGlobalConfig(new StringReader(File.ReadAllText(Path.Combine(res, "Stats", "GlobalConfig.txt"))));
			AiDatabase.Instance.LoadAiUnitStats(Path.Combine(res, "Stats", "AiUnitStats.txt"));
			AiDatabase.Instance.LoadAiConfig(Path.Combine(res, "Stats", "AiConfig.txt"));
		}

		/// <summary>
		/// Each AI player fields these six units, in this order.
		/// </summary>
		static readonly string[] Army = { "squire", "tinker", "ghoul", "vagabond", "apprentice", "wilder" };

		static SharedPlayer AiPlayer(int id)
		{
			return new SharedPlayer
			{
				Id = id, Name = "ai" + id,
				Units = Army.Select(name => new StartingUnit { Name = name }).ToList(),
				AiSetting = new AiSetting { ActionWeights = new List<uint> { 100, 0, 0 }, MinDelay = 300, MaxDelay = 700 }
			};
		}

		static Game CreateMatch(SingleThreadedGameQueue queue, uint winningScore)
		{
			var start = new Start
			{
				MatchId = "m1", MapName = "DM003", RandomSeed = 7,
				GameMode = new GameMode { type = GameMode.Type.DEATHMATCH, Deathmatch = new DeathmatchGameMode { WinningScore = winningScore } },
				Teams = new List<SharedTeam> { new SharedTeam { Players = { AiPlayer(1) } }, new SharedTeam { Players = { AiPlayer(2) } } }
			};
			// The tutorial test passes seconds per tick and the countdown seconds in the fourth
			// and fifth arguments, so here those are 1f and 3.
			return Game.CreateGame(start, 20, queue, 1f, 3);
		}

		[Fact]
		public void DeathmatchBetweenTwoAiCommandersEndsWithAVictor()
		{
			LoadShippedData();
			var queue = new SingleThreadedGameQueue();
			Game game = CreateMatch(queue, 5);
			var updates = new List<OutgoingGameUpdate>();
			// The clock starts at 0.05 and advances 0.05 per step. The loop stops when the game
			// finishes or after 1800 simulated seconds, which is at most 36000 steps, so a stalled
			// match fails the assertion instead of hanging.
			for (float t = 0.05f; game.GameState != GameStateChange.State.FINISHED && t < 1800; t += 0.05f)
			{
				game.Step(t);
				// Updates are drained after every step so none are lost before the final checks.
				foreach (WrappedOutgoingGameUpdate wrapped in queue.ReadOutgoingUpdates())
					updates.AddRange(wrapped.Updates);
			}

			Assert.Equal(GameStateChange.State.FINISHED, game.GameState);
			// The last GAME_STATE_CHANGED update is the one that ended the match, and it must name
			// at least one winner.
			GameStateChange end = updates.Last(u => u.type == OutgoingGameUpdate.Type.GAME_STATE_CHANGED).GameStateChanged;
			Assert.Equal(GameStateChange.State.FINISHED, end.TargetState);
			Assert.Equal(GameStateChange.Reason.VICTOR, end.StateChangeReason);
			Assert.NotEmpty(end.VictorPlayerIds);
			// With a winning score of 5, the test expects at least five respawn notices over the
			// match.
			Assert.True(updates.Count(u => u.type == OutgoingGameUpdate.Type.UNIT_WILL_RESPAWN) >= 5);
		}

		[Fact]
		public void MessageSurvivesSerialization()
		{
			var update = new WrappedOutgoingGameUpdate { MatchId = "m1", PlayerId = 2 };
			update.Updates.Add(new OutgoingGameUpdate
			{
				type = OutgoingGameUpdate.Type.UnitSpawned, GameTime = 1.5f,
				UnitSpawned = new UnitSpawned { PlayerId = 2, UnitId = 9, UnitName = "ghoul", Location = new Vector2i(3, 4) }
			});
			update.Updates.Add(new OutgoingGameUpdate { type = OutgoingGameUpdate.Type.GAME_STATE_CHANGED, GameStateChanged = new GameStateChange { TargetState = GameStateChange.State.FINISHED } });

			// Round-trips through bytes. The second update sets no victors, so the copy's
			// VictorPlayerIds must come back empty, not null.
			WrappedOutgoingGameUpdate copy = WrappedOutgoingGameUpdate.Deserialize(WrappedOutgoingGameUpdate.SerializeToBytes(update));

			Assert.Equal("m1", copy.MatchId);
			Assert.Equal(2, copy.PlayerId);
			Assert.Equal(OutgoingGameUpdate.Type.UNIT_SPAWNED, copy.Updates[0].type);
			Assert.Equal(1.5f, copy.Updates[0].GameTime);
			Assert.Equal("ghoul", copy.Updates[0].UnitSpawned.UnitName);
			Assert.True(new Vector2i(3, 4) == copy.Updates[0].UnitSpawned.Location);
			Assert.Equal(GameStateChange.State.FINISHED, copy.Updates[1].GameStateChanged.TargetState);
			Assert.Empty(copy.Updates[1].GameStateChanged.VictorPlayerIds);
		}

		[Fact]
		public void GameDatabaseRefusesDuplicateStatsAndMaps()
		{
			LoadShippedData();
			string res = Resources();
			// Units.txt was already loaded by the UnitStats loop in LoadShippedData, so loading it
			// again must throw.
			Assert.Throws<GameDatabase.DuplicateStatsException>(() =>
				GameDatabase.Instance.LoadObjectData(new StringReader(File.ReadAllText(Path.Combine(res, "Stats", "UnitStats", "Units.txt")))));
			// DM003 is already loaded under that name, so a second map with the same name is
			// refused.
			Assert.Throws<GameDatabase.DuplicateMapException>(() => GameDatabase.Instance.LoadMapData("DM003", "1\n1\nP0---\n"));
		}

		[Fact]
		public void PathFindingGoesAroundABlockedTile()
		{
			LoadShippedData();
			Game game = CreateMatch(new SingleThreadedGameQueue(), 5);
			// DM003 blocks (4,2)-(4,4); from (3,3) to (5,3) the shortest way passes (4,1) or (4,5): 6 steps.
			List<Vector2i> path = game.Map.PathFinder.FindShortestPath(new Vector2i(3, 3), new Vector2i(5, 3), Targetability.IsMovementAllowed);

			// Six steps visit seven tiles, counting both the start and the goal.
			Assert.Equal(7, path.Count);
			Assert.Equal(new Vector2i(3, 3), path.First());
			Assert.Equal(new Vector2i(5, 3), path.Last());
			Assert.DoesNotContain(path, p => p.X == 4 && p.Y >= 2 && p.Y <= 4);
			// Consecutive tiles must be orthogonal neighbours; there are no diagonal or skipped
			// steps.
			for (int i = 1; i < path.Count; i++)
				Assert.Equal(1, Vector2i.ManhattanDistance(path[i - 1], path[i]));
		}

		[Fact]
		public void DamageIsReducedByDefenceInPercent()
		{
			LoadShippedData();
			Game game = CreateMatch(new SingleThreadedGameQueue(), 5);
			TickLogic.Unit tinker = game.Players[0].Units.First(u => u.Name == "tinker");   // defence (0,0,20)
			TickLogic.Unit squire = game.Players[1].Units.First(u => u.Name == "squire");   // defence (20,0,0)
			var hit = GameDatabase.Instance.SerializedDataWithName<DamageEffectStats>("wilder_hit"); // damage (20,15,0)

			// With no attacker and no target, nothing reduces the hit, so 20 + 15 + 0 = 35.
			Assert.Equal(35, Damage.Calculate(null, hit, null, null));
			// The tinker's only defence is in the third component, where the hit deals 0, so the
			// total stays 35.
			Assert.Equal(35, Damage.Calculate(squire, hit, tinker, new AttackingUnitDamageStats(squire)));
			// The squire's 20 defence cuts the first component by 20 percent: 20 becomes 16, and
			// 16 + 15 + 0 = 31.
			Assert.Equal(31, Damage.Calculate(tinker, hit, squire, new AttackingUnitDamageStats(tinker)));
		}

		[Fact]
		public void TutorialBattle1SquireWalksUpAndHitsTheEnemySquire()
		{
			// As GameModel.LoadOfflineGame builds it; a tutorial's inputs go in as player 0 (ClientGameUpdateQueue.WriteGameInput).
			MainGameSceneInfo info = TutorialBattle1Manager.GetSceneInfo();
			// SecondsPerTick is static, so it is set before the game is created and reads it.
			TimeManager.SecondsPerTick = info.SecondsPerTick;
			var teams = info.CreateSinglePlayerTeams();
			LoadShippedData(info.MapId);
			var start = new Start { GameMode = new GameMode { type = GameMode.Type.Tutorial, Tutorial = new TutorialGameMode { WinningScore = (uint)info.KillsToWin } },
				MatchId = "0", MapName = info.MapId, Teams = teams, RandomSeed = (uint)info.SinglePlayerRandomSeed };
			var queue = new ClientGameUpdateQueue(true);
			// Logging is configured before CreateGame.
			Logging.ConfigureLogging(new LogicLoggingQueue());
			Game game = Game.CreateGame(start, 30, queue, TimeManager.SecondsPerTick, info.OfflineCountdownSeconds);
			float time = 0;
			Action<IncomingGameUpdate> send = update =>
			{
				queue.WriteInput(new WrappedIncomingGameUpdate { MatchId = "0", PlayerId = 0, Updates = { update } });
				// Each input is followed by a 0.1 s step, so the game reads it from the queue
				// immediately.
				game.Step(time += 0.1f);
			};
			// Both players report full load progress. Together with the RunningLive request below,
			// this is what makes game.Running true.
			send(new IncomingGameUpdate { type = IncomingGameUpdate.Type.ReportLoadProgress, ReportLoadProgress = new LoadProgress { PlayerId = 1, Progress = 1 } });
			send(new IncomingGameUpdate { type = IncomingGameUpdate.Type.ReportLoadProgress, ReportLoadProgress = new LoadProgress { PlayerId = 2, Progress = 1 } });
			send(new IncomingGameUpdate { type = IncomingGameUpdate.Type.GameStateChanged, ChangeGameState = new GameStateChange { TargetState = GameStateChange.State.RunningLive } });
			Assert.True(game.Running);

			// DoStartTutorial: respawns off, the squire gets its energy; then UseMoveStep and UseShortSwordStep.
			var tutorial = Assert.IsType<TutorialGame>(game);
			tutorial.DisableRespawns();
			// Units are addressed by player id and then unit id. Unit 1 of each player is the
			// squire whose tile is checked next.
			TickLogic.Unit squire = game.GetUnit(1, 1), enemySquire = game.GetUnit(2, 1);
			Assert.Equal(new Vector2i(4, 4), squire.TilePosition);
			Assert.Equal(new Vector2i(3, 1), enemySquire.TilePosition);
			// This grants the energy the abilities below need.
			squire.ApplyEnergyDelta(5.0f);
			send(new IncomingGameUpdate { type = IncomingGameUpdate.Type.UseAbility, UseAbility = new UseAbility { PlayerId = 1, UnitId = 1, AbilityIndex = 0, TargetLocation = new Vector2i(3, 2) } });
			// Steps until the squire stands on (3,2) and has stopped moving. The cap at 10 seconds
			// keeps a unit that never arrives from looping forever.
			while (time < 10 && (squire.TilePosition != new Vector2i(3, 2) || squire.IsMoving))
				game.Step(time += 0.1f);
			send(new IncomingGameUpdate { type = IncomingGameUpdate.Type.UseAbility, UseAbility = new UseAbility { PlayerId = 1, UnitId = 1, AbilityIndex = 1, TargetLocation = new Vector2i(3, 1) } });
			// This gives the sword swing two more seconds, or 20 steps of 0.1 s, to land on the
			// enemy at (3,1).
			for (float end = time + 2; time < end; )
				game.Step(time += 0.1f);

			Assert.Equal(new Vector2i(3, 2), squire.TilePosition);
			Assert.True(enemySquire.Health < enemySquire.MaxHealth);
			// The client's ability is usable again only once the game reports it finished.
			var output = new List<OutgoingGameUpdate>();
			// Reads output until the queue returns null, meaning it is empty.
			for (OutgoingGameUpdate update; (update = queue.ReadGameOutput()) != null; )
				output.Add(update);
			Assert.Contains(output, u => u.type == OutgoingGameUpdate.Type.AbilityFinished && u.AbilityFinished.UnitId == 1 && u.AbilityFinished.AbilityIndex == 1);
		}

		/// <summary>
		/// The winning score of 100 keeps the match from ending during a test. The clock is passed
		/// by ref, so the caller keeps stepping from where startup left it.
		/// </summary>
		static Game StartMatch(ref float time)
		{
			LoadShippedData();
			Game game = CreateMatch(new SingleThreadedGameQueue(), 100);
			while (!game.Running)
				game.Step(time += 0.05f);
			return game;
		}

		[Fact]
		public void AnUnlimitedEffectWithoutRepeatsIsAppliedOnce()
		{
			float time = 0;
			Game game = StartMatch(ref time);
			// As a tile's or a dying unit's effects are applied: impassableeffect lasts until cleared (-1) and has no count.
			TickLogic.Effect impassable = TickLogic.Effect.CreateInstance(game, null, null, "impassableeffect");
			int applied = 0;
			impassable.WillApplyEffect += effect => applied++;
			// The effect is applied to tile (1,1). The 20 frames that follow cover a full second
			// in which a repeating effect would fire again.
			impassable.Apply(game.Map.TileAt(new Vector2i(1, 1)));
			for (int frame = 0; frame < 20; frame++)
				game.Step(time += 0.05f);
			Assert.Equal(1, applied);
		}

		[Fact]
		public void ACompoundEffectAroundItsSourceUnitListsItselfOnceAndItsChildrenBesideIt()
		{
			float time = 0;
			Game game = StartMatch(ref time);
			TickLogic.Unit squire = game.Players[0].Units.First(u => u.Name == "squire");
			var compound = new CompoundEffectStats
			{
				Target = CompoundEffectStats.ApplyTarget.Self, effectNames = new[] { "wilder_hit", "impassableeffect" },
				TileOffsets = new[] { new Vector2i(0, 1), new Vector2i(1, 0), new Vector2i(-1, 0), new Vector2i(0, -1) },
				Targetability = new Targetability { ThisTargetType = Targetability.TargetType.Tile, CanTargetEmptyTile = true }
			};
			// As a landmine or the AI asks: the source unit, no source tile.
			var result = new List<Pair<TickLogic.Tile, EffectStats>>();
			// The squire is passed as the source unit with no source tile, and the squire's own
			// tile is passed as the target.
			compound.EffectStatsToApply(result, game.Map, squire, null, squire.Tile, true);

			// The compound must appear exactly once in the result, beside its children, and not
			// once per offset.
			Assert.Single(result, pair => pair.Second == compound);
			// At least one wilder_hit must sit one tile from the squire, on one of the four
			// offsets.
			Assert.Contains(result, pair => pair.Second.TickObjectName == "wilder_hit" && Vector2i.ManhattanDistance(pair.First.Position, squire.TilePosition) == 1);
		}

		[Fact]
		public void GameTimeResumesWhereEachPauseStopped()
		{
			float time = 0;
			Game game = StartMatch(ref time);
			// Pausing twice checks that a resume restores the clock correctly and that the next
			// pause freezes it again.
			for (int pause = 0; pause < 2; pause++)
			{
				// Running for a second moves ElapsedSeconds before it is recorded.
				game.Step(time += 1);
				float paused = game.ElapsedSeconds;
				game.ChangeState(new GameStateChange { TargetState = GameStateChange.State.PAUSED });
				// Ten wall seconds pass while paused and must not be added to ElapsedSeconds.
				game.Step(time += 10);
				game.ChangeState(new GameStateChange { TargetState = GameStateChange.State.RUNNING });
				// The check is to three decimal places.
				Assert.Equal(paused, game.ElapsedSeconds, 3);
			}
		}
	}
}
