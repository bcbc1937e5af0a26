/*
 * Runs one match as a fixed-rate, server-side simulation. CreateGame builds the mode-specific
 * subclass, seeds the random source, spawns teams, players and starting units, and queues a
 * load-progress input for each AI player. RunRealtime then calls Step once per frame until the
 * state is FINISHED. Each Step reads queued inputs into ProcessUpdate, advances tick objects and
 * coroutines only while RUNNING, and starts the game once the countdown has elapsed. Every output
 * is buffered with QueueOutput and flushed as one batch at the end of the frame. Game time
 * (ElapsedSeconds) leaves out paused and loading time, and every WaitForSeconds delay and draw
 * timer is measured in it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using TickShared;


namespace TickLogic
{
    public abstract class Game : ISnapshotProvider
    {
        /// <summary>
        /// Signature for GameFinished handlers; this class invokes it only from ChangeState, always
        /// passing shouldAbort as false.
        /// </summary>
        public delegate void FinishGameDelegate(string matchId, bool shouldAbort);

        /// <summary>
        /// Raised at the end of SpawnUnit for every spawned unit, after its attributes are
        /// initialized; starting units spawn inside CreateGame, before a caller holding the
        /// returned game can subscribe.
        /// </summary>
        public delegate void UnitRespawnWatcherDelegate(Unit respawnedUnit);
        
        public const GameMode.Type kDefaultGameMode = GameMode.Type.DEATHMATCH;
        /// <summary>
        /// Default for _secondsPerTick when CreateGame is not given a value; exposed through
        /// SecondsPerTick.
        /// </summary>
        public const float kDefaultSecondsPerTick = 9.0f;
        /// <summary>
        /// Default countdown length, in total seconds, between entering COUNTDOWN and the automatic
        /// switch to RUNNING.
        /// </summary>
        public const int kDefaultCountdownSeconds = 11;

        /// <summary>
        /// Used for two things: how long a rejected draw requester stays blocked, and how long a
        /// removed-effect update stays in EffectsRemoved for snapshots.
        /// </summary>
        public const float kBlockDrawTime = 30.0f;
        /// <summary>
        /// Game seconds without any damage before LowActivityDetector announces a draw request.
        /// </summary>
        public const float kNoDamageDrawTime = 180.0f; //seconds
        /// <summary>
        /// Game seconds without any unit death before LowActivityDetector announces a draw request.
        /// </summary>
        public const float kNoDeathDrawTime = 300.0f;
        /// <summary>
        /// Game seconds after the game starts running before AutoDrawDetector ends it as a draw.
        /// </summary>
        public const float kNoEndDrawTime = 3600.0f;
        /// <summary>
        /// Coroutine names let StopCoroutine cancel a pending low-activity timer so
        /// HandleUnitHealthChanged can restart it.
        /// </summary>
        private const string kNoDamageCoroutineName = "no_damage";
        private const string kNoDeathCoroutineName = "no_death";

        /// <summary>
        /// Explicit accessors store handlers in _finishGameInvoker, which ChangeState calls
        /// directly.
        /// </summary>
        public event FinishGameDelegate GameFinished
        {
            add { _finishGameInvoker += value; }
            remove { _finishGameInvoker -= value; }
        }

        private UnitRespawnWatcherDelegate _unitRespawnedInvoker;
        
        public event UnitRespawnWatcherDelegate UnitRespawned
        {
            add { _unitRespawnedInvoker += value; }
            remove { _unitRespawnedInvoker -= value; }
        }

        /// <summary>
        /// A coroutine waiting to be stepped. RunSeconds is the game time after which it may
        /// resume. CompareTo orders by RunSeconds only, so BinarySearch keeps _runAfterTimeRoutines
        /// sorted by resume time, with no fixed order between equal times.
        /// </summary>
        public struct RoutineData : IComparable<RoutineData>
        {
            public System.Collections.IEnumerator Routine;
            public string Name;
            public float RunSeconds;

            public RoutineData(System.Collections.IEnumerator routine, string name, float runSeconds)
            {
                Routine = routine;
                Name = name;
                RunSeconds = runSeconds;
            }
            /// <summary>
            /// Copies the fields; both copies share the same IEnumerator, so advancing one advances
            /// the other.
            /// </summary>
            public RoutineData(RoutineData data) : this (data.Routine, data.Name, data.RunSeconds) {}
            public RoutineData(System.Collections.IEnumerator routine) : this(routine, null, 0) {}

            public int CompareTo(RoutineData data)
            {
                return RunSeconds.CompareTo(data.RunSeconds);
            }
        }

        public string MatchId {  get { return _start.MatchId; } }
        public GameStateChange.State GameState { get { return _gameState; } }

        /// <summary>
        /// True once play has begun, whether running or paused; COUNTDOWN and LOADING do not count.
        /// </summary>
        public bool IsStarted { get {
            return _gameState == GameStateChange.State.RUNNING ||
                _gameState == GameStateChange.State.PAUSED;
        } }
        /// <summary>
        /// True in COUNTDOWN or RUNNING; it decides whether DeltaSeconds and ElapsedSeconds track
        /// the clock or stay frozen.
        /// </summary>
        public bool Operating {  get {
            return _gameState == GameStateChange.State.COUNTDOWN ||
                _gameState == GameStateChange.State.RUNNING;
        } }
        public bool Running { get { return _gameState == GameStateChange.State.RUNNING; } }

        public float SecondsPerTick { get { return _secondsPerTick; } }
        /// <summary>
        /// Zero outside COUNTDOWN and RUNNING, even though Step still computes _deltaTime.
        /// </summary>
        public float DeltaSeconds { get { return Operating ? _deltaTime : 0; } }
        /// <summary>
        /// While operating: total real seconds minus accumulated paused seconds. In any other state
        /// (NONE, LOADING, PAUSED, FINISHED) it returns _pauseStartSeconds. That is 0 before any
        /// pause, otherwise the game time recorded by the last EnterPaused.
        /// </summary>
        public float ElapsedSeconds { get {
                return Operating ? (_totalElapsedSeconds - _pausedSeconds) : _pauseStartSeconds;
            } }
        /// <summary>
        /// Raw seconds since RunRealtime began, paused time included.
        /// </summary>
        public float TotalElapsedSeconds { get { return _totalElapsedSeconds; } }

        public int UpdatesPerSecond { get { return _updatesPerSecond; } }

        public Map Map { get { return _map; } }
        public List<Player> Players { get { return _players; } }
        public List<Team> Teams { get { return _teams; } }
        public IGameUpdateQueue UpdateQueue { get { return _updateQueue; } }

        public VisualFxManager VisualFxManager { get { return _visualFxManager; } }
        public PlayerPresenceManager PlayerPresenceManager { get { return _playerPresenceManager; } }

        /// <summary>
        /// Recently removed effects, kept so snapshots sent within kBlockDrawTime still include the
        /// removal.
        /// </summary>
        public Queue<OutgoingGameUpdate> EffectsRemoved { get { return _effectsRemoved;  } }
        /// <summary>
        /// Buffers an update until the end of the current Step, when all buffered updates go out in
        /// one batch.
        /// </summary>
        public void QueueOutput(OutgoingGameUpdate update) { _outputFrameEndUpdates.Add(update); } 

        /// <summary>
        /// Read by ChangeState and Step; a negative value disables the automatic start after
        /// countdown.
        /// </summary>
        public int CountDownSeconds;
        protected float _secondsPerTick = kDefaultSecondsPerTick;
        /// <summary>
        /// Step clears this and runs CheckEndGame once per frame, after inputs, objects and
        /// coroutines have run.
        /// </summary>
        protected bool _checkEndGame;
        private Start _start;
        private GameStateChange.State _gameState;

        /// <summary>
        /// Objects updated each RUNNING frame; Destroy only adds to _tickObjectsToDestroy, and
        /// removal from this list waits until the end of Step.
        /// </summary>
        private List<TickObject> _liveTickObjects;
        private List<TickObject> _tickObjectsToDestroy;
        private List<Player> _players;
        private List<Team> _teams;
        private PlayerPresenceManager _playerPresenceManager;
        private VisualFxManager _visualFxManager;
        private Queue<OutgoingGameUpdate> _effectsRemoved;
        /// <summary>
        /// Incremented before use, so the first id handed out is 1.
        /// </summary>
        private int _currentTickObjectId;
        /// <summary>
        /// Set true in CreateGame; the first LowActivityDetector to fire sets it false, and nothing
        /// in this class sets it back.
        /// </summary>
        private bool _allowGameDrawRequest;
        private IGameUpdateQueue _updateQueue;
        private List<OutgoingGameUpdate> _outputFrameEndUpdates;
        private FinishGameDelegate _finishGameInvoker;
        /// <summary>
        /// Target wall-clock length of one frame; for example, 20 updates per second gives
        /// 10,000,000 / 20 = 500,000 ticks, or 50 ms.
        /// </summary>
        protected TimeSpan _frameDuration;
        protected int _updatesPerSecond;

        private TimeSpan _frameUpdateEndTime;
        private float _deltaTime;
        private float _totalElapsedSeconds;
        /// <summary>
        /// Total real seconds spent outside operating states, rewritten by ExitPaused.
        /// </summary>
        private float _pausedSeconds;
        /// <summary>
        /// Game time frozen when a pause or load begins; ElapsedSeconds returns it while not
        /// operating.
        /// </summary>
        private float _pauseStartSeconds;
        /// <summary>
        /// Set on entering COUNTDOWN with a non-negative CountDownSeconds; Step starts the game
        /// once the countdown has passed.
        /// </summary>
        private bool _startGameAfterCountdown;
        /// <summary>
        /// Total real seconds at the last COUNTDOWN entry; compared against _totalElapsedSeconds,
        /// not game time.
        /// </summary>
        private float _timeCountdownStart;
        /// <summary>
        /// Routines to step in the next StepCoroutines pass; StartCoroutine adds new routines here.
        /// </summary>
        private List<RoutineData> _runCurrentFrameRoutines;
        /// <summary>
        /// Routines that yielded something other than WaitForSeconds; they resume on the following
        /// StepCoroutines pass.
        /// </summary>
        private List<RoutineData> _runNextFrameRoutines;
        /// <summary>
        /// Routines waiting on WaitForSeconds, kept sorted ascending by RunSeconds.
        /// </summary>
        private List<RoutineData> _runAfterTimeRoutines;
        private Map _map;
        private int _randomSeed;
        /// <summary>
        /// Seeded from the start data, so a given seed and call order yield the same sequence from
        /// RandomRange.
        /// </summary>
        private System.Random _random;

        /// <summary>
        /// Only subclasses construct instances; CreateGame assigns every field afterwards.
        /// </summary>
        protected Game() {}

        /// <summary>
        /// Selects the subclass from the start data's game mode, then fills in timing, random,
        /// managers, map, teams and units. The order matters. The GAME_LOAD update is wrapped while
        /// the state is still NONE, so its GameTime is 0. The map must exist before
        /// SpawnStartingUnits asks it for positions. Teams are built completely before any unit
        /// spawns.
        /// </summary>
        public static Game CreateGame(Start start, int updatesPerSecond, IGameUpdateQueue updateQueue, float secondsPerGameTick = kDefaultSecondsPerTick, int countDownSeconds = kDefaultCountdownSeconds)
        {
            Game game = null;

            String matchId = start.MatchId;
            switch (start.GameMode.type)
            {
                case GameMode.Type.DEATHMATCH:
                    uint winningScore = start.GameMode.Deathmatch.WinningScore;
                    game = new DeathmatchGame(winningScore, 5.0f);
                    break;
                case GameMode.Type.HARDCORE:
                    game = new HardcoreGame();
                    break;
                case GameMode.Type.TUTORIAL:
                    var winningScoreTutorial = start.GameMode.Tutorial.WinningScore;
                    game = new TutorialGame(winningScoreTutorial, 5.0f);
                    break;
            }
            game._start = start;
            game._updatesPerSecond = updatesPerSecond;
            game._frameDuration = new TimeSpan(TimeSpan.TicksPerSecond / game._updatesPerSecond);
            game._randomSeed = (int)start.RandomSeed;
            game._random = new System.Random(game._randomSeed);

            game._totalElapsedSeconds = 0.0f;
            game._secondsPerTick = secondsPerGameTick;
            // Because the state starts as NONE, ElapsedSeconds returns this 0 until the countdown
            // begins.
            game._pauseStartSeconds = 0.0f;
            game.CountDownSeconds = countDownSeconds;
            game._startGameAfterCountdown = false;

            game._liveTickObjects = new List<TickObject>();
            game._tickObjectsToDestroy = new List<TickObject>();
            game._updateQueue = updateQueue;
            game._outputFrameEndUpdates = new List<OutgoingGameUpdate>();
            game._visualFxManager = new VisualFxManager(game);
            game._playerPresenceManager = new PlayerPresenceManager(game);
            game._effectsRemoved = new Queue<OutgoingGameUpdate>();
            game._runCurrentFrameRoutines = new List<RoutineData>();
            game._runNextFrameRoutines = new List<RoutineData>();
            game._runAfterTimeRoutines = new List<RoutineData>();
            game._checkEndGame = false;
            game._allowGameDrawRequest = true;

            game._gameState = GameStateChange.State.NONE;
            
            // Queued first, so GAME_LOAD leads the first frame's output batch.
            GameLoad gameLoadPayload = game.CreateGameLoadUpdate();

            game.QueueOutput(game.WrapOutputUpdate(OutgoingGameUpdate.Type.GAME_LOAD, gameLoadPayload));
            String mapName = start.MapName;
            if (mapName != null)
            {
                // Without a map name _map stays null.
                game._map = GameDatabase.Instance.InstantiateMapWithName(game, mapName);
            }

            List<TickShared.Team> teams = start.Teams;

            if(teams != null )
            {
                game._players = new List<Player>();
                game._teams = new List<Team>();
                // Team ids are 1-based in input order; the third team gets id 3.
                for (int teamItr = 0; teamItr < teams.Count; teamItr++)
                {
                    int serverTeamId = teamItr + 1;
                    Team serverTeam = game.CreateTeam(serverTeamId);

                    foreach (TickShared.Player player in teams[teamItr].Players)
                    {
                        // The last argument is the number of players already added, so players
                        // across all teams get 0, 1, 2 and so on in input order.
                        Player serverPlayer = new Player(game, player, serverTeamId, game._players.Count);
                        game._players.Add(serverPlayer);
                        serverTeam.Players.Add(serverPlayer);
                    }

                    game._teams.Add(serverTeam);
                }

                // Spawns only after every team and player exists.
                game.SpawnStartingUnits();

                // Second pass over the input teams to set up AI players; entries without AiSetting
                // are skipped.
                foreach (TickShared.Team inputTeam in teams)
                {
                    foreach (TickShared.Player inputPlayer in inputTeam.Players)
                    {
                        if (inputPlayer.AiSetting == null)
                        {
                            continue;
                        }

                        Player serverPlayer = game.GetPlayer(inputPlayer.Id);
                        //ai mode
                        int serverTeamId = serverPlayer.TeamId;
                        // Every team other than the AI's own counts as an enemy; only the first of
                        // them, in team-list order, becomes the AI's target.
                        List<Team> enemyTeam = game.Teams.FindAll(team => team.TeamId != serverTeamId);
                        if (enemyTeam.Count == 0)
                        {
                            Logging.LogError(Logging.Category.Runtime, string.Format("Could not find enemy team for ai game with match id:{0}", matchId));
                            // Leaves only the current team's player loop; later teams are still
                            // checked.
                            break;
                        }

                        serverPlayer.AiCommander = AiCommander.Create(game, serverPlayer, enemyTeam[0], inputPlayer.AiSetting);

						// A full (1.0) load-progress report written as input on the AI's behalf. A
						// later Step reads it through ReadUpdates, and it reaches
						// PlayerPresenceManager through ProcessUpdate's default case.
						IncomingGameUpdate loadProgress = new IncomingGameUpdate();
						loadProgress.ReportLoadProgress = new LoadProgress();
						loadProgress.type = IncomingGameUpdate.Type.REPORT_LOAD_PROGRESS;
						loadProgress.ReportLoadProgress.PlayerId = inputPlayer.Id;
						loadProgress.ReportLoadProgress.Progress = 1.0f;

						WrappedIncomingGameUpdate aiJoiningUpdate = new WrappedIncomingGameUpdate ();
						aiJoiningUpdate.MatchId = matchId;
						aiJoiningUpdate.PlayerId = inputPlayer.Id;
						aiJoiningUpdate.Updates = new List<IncomingGameUpdate>(new IncomingGameUpdate[] { loadProgress });

						game.UpdateQueue.WriteInput(aiJoiningUpdate);
                    }
                }
            }

            Logging.LogInfo(Logging.Category.Game, string.Format("Game Created with id: {0}", matchId));
            return game;
        }

        /// <summary>
        /// Used both for the initial GAME_LOAD and for snapshots; the reconnect limits are re-read
        /// from the global config on every call.
        /// </summary>
        public GameLoad CreateGameLoadUpdate()
        {
            GameLoad gameLoadPayload = new GameLoad();
            gameLoadPayload.Start = _start;
            gameLoadPayload.ReconnectConfig = new ReconnectConfig();
            gameLoadPayload.ReconnectConfig.MaxLoadSeconds = GameDatabase.Instance.GlobalConfig.MaxLoadSeconds;
            gameLoadPayload.ReconnectConfig.MaxReconnectSeconds = GameDatabase.Instance.GlobalConfig.MaxReconnectSeconds;
            gameLoadPayload.ReconnectConfig.MaxReconnectAttempts = GameDatabase.Instance.GlobalConfig.MaxReconnectAttempts;
            gameLoadPayload.ReconnectConfig.TimerRegeneration = GameDatabase.Instance.GlobalConfig.TimerRegeneration;
            return gameLoadPayload;
        }

        /// <summary>
        /// Ids come from a per-game counter and are unique within one game.
        /// </summary>
        public int NextTickObjectInstanceId()
        {
            _currentTickObjectId++;
            return _currentTickObjectId;
        }


        public Player GetPlayer(int playerId)
        {
            // First player with that id, or null if there is none.
            return _players.Find(obj => obj.PlayerId == playerId);
        }
        /// <summary>
        /// Returns null when no player has that id; otherwise it returns whatever the player's own
        /// lookup returns.
        /// </summary>
        public Unit GetUnit(int playerId, int unitId)
        {
            Unit unit = null;
            Player player = GetPlayer(playerId);
            if (player != null)
            {
                unit = player.GetUnit(unitId);
            }

            return unit;
        }
        /// <summary>
        /// With the default unitIndex of -1, the unit takes the player's current unit count as its
        /// index. Units must stay ordered by UnitIndex for the binary search. A miss returns the
        /// complement of the insertion point; for example, indexes 0, 1, 3 and a new 2 give ~2, so
        /// the unit goes between 1 and 3. An existing index only logs an error, and the unit is
        /// still added at that position.
        /// </summary>
        public Unit SpawnUnit(Player player, string tickObjectName, Vector2i spawnPosition, List<UnitAttribute> attributes, int unitIndex = -1)
        {
            Unit unit = GameDatabase.Instance.Instantiate<Unit>(this, tickObjectName);
            unit.Player = player;
            unit.UnitIndex = unitIndex >= 0 ? unitIndex : player.Units.Count;
            IComparer<Unit> comparer = new ComparisonDelegator<Unit>((x, y) => x.UnitIndex.CompareTo(y.UnitIndex));
            int unitInsertIndex = player.Units.BinarySearch(unit, comparer);
            if(unitInsertIndex < 0)
                unitInsertIndex = ~unitInsertIndex;
            else
                Logging.LogError(Logging.Category.Game, string.Format("Attempting to spawn pre-existing unit {0}", unitIndex));

            player.AddUnit(unit, unitInsertIndex);

            // The spawn update is queued before the unit is placed on the map, so it comes ahead
            // of any update that placement queues.
            QueueOutput(unit.CreateSpawnUpdate(spawnPosition));
            Map.PlaceUnitAtLocation(unit, spawnPosition);

            // Health changes drive the delayed removal of dead units and the restart of the
            // no-damage and no-death timers.
            unit.HealthChanged += HandleUnitHealthChanged;

            // Starting attributes are applied as an effect before InitializeAttributes runs.
            if (attributes != null && attributes.Count > 0)
            {
                AttributesModEffectStats startingUnitAttributeEffect = AttributesModEffectStats.StartingUnitAttributeModEffect(attributes);
                Effect.CreateInstance(this, unit, null, startingUnitAttributeEffect).Apply(unit);
            }

            unit.InitializeAttributes();

            if (_unitRespawnedInvoker != null)
            {
                _unitRespawnedInvoker(unit);
            }

            return unit;
        }

        /// <summary>
        /// One response per team, in Teams order.
        /// </summary>
        public List<TeamResponse> GetTeamResponses()
        {
            List<TeamResponse> teamResponses = new List<TeamResponse>();

            foreach(Team team in Teams)
            {
                teamResponses.Add(team.ConstructTeamResponse());
            }

            return teamResponses;
        }

        /// <summary>
        /// Stamps GameTime with ElapsedSeconds at wrap time, not at flush time. It then puts the
        /// payload in the single field that matches the type. A payload of the wrong class fails
        /// its cast with InvalidCastException, and a type not listed throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public virtual OutgoingGameUpdate WrapOutputUpdate(OutgoingGameUpdate.Type type, object update)
        {
            OutgoingGameUpdate wrappedUpdate = new OutgoingGameUpdate();

            wrappedUpdate.type = type;
            wrappedUpdate.GameTime = ElapsedSeconds;

            switch (type)
            {
                case OutgoingGameUpdate.Type.LOAD_PROGRESS:
                    wrappedUpdate.LoadProgress = (LoadProgress)update;
                    break;
                case OutgoingGameUpdate.Type.GAME_STATE_CHANGED:
                    wrappedUpdate.GameStateChanged = (GameStateChange)update;
                    break;
                case OutgoingGameUpdate.Type.UNIT_SPAWNED:
                    wrappedUpdate.UnitSpawned = (UnitSpawned)update;
                    break;
                case OutgoingGameUpdate.Type.UNIT_MOVING:
                    wrappedUpdate.UnitMoving = (UnitMoving)update;
                    break;
                case OutgoingGameUpdate.Type.UNIT_MOVED:
                    wrappedUpdate.UnitMoved = (UnitMoved)update;
                    break;
                case OutgoingGameUpdate.Type.UNIT_ATTRIBUTE_CHANGED:
                    wrappedUpdate.UnitAttributeChanged = (UnitAttributeChanged)update;
                    break;
                case OutgoingGameUpdate.Type.UNIT_REMOVED:
                    wrappedUpdate.UnitRemoved = (UnitRemoved)update;
                    break;
                case OutgoingGameUpdate.Type.UNIT_WILL_RESPAWN:
                    wrappedUpdate.UnitWillRespawn = (UnitWillRespawn)update;
                    break;
                case OutgoingGameUpdate.Type.ABILITY_USED:
                    wrappedUpdate.AbilityUsed = (AbilityUsed)update;
                    break;
                case OutgoingGameUpdate.Type.ABILITY_FINISHED:
                    wrappedUpdate.AbilityFinished = (AbilityFinished)update;
                    break;
                case OutgoingGameUpdate.Type.VISUAL_FX_APPLIED_UNIT:
                    wrappedUpdate.VisualFxAppliedUnit = (VisualFxAppliedUnit)update;
                    break;
                case OutgoingGameUpdate.Type.VISUAL_FX_APPLIED_LOCATION:
                    wrappedUpdate.VisualFxAppliedLocation = (VisualFxAppliedLocation)update;
                    break;
                case OutgoingGameUpdate.Type.VISUAL_FX_REMOVED:
                    wrappedUpdate.VisualFxRemoved = (VisualFxRemoved)update;
                    break;
                case OutgoingGameUpdate.Type.PROJECTILE_SPAWNED_FROM_UNIT:
                    wrappedUpdate.ProjectileSpawnedFromUnit = (ProjectileSpawnedFromUnit)update;
                    break;
                case OutgoingGameUpdate.Type.PROJECTILE_SPAWNED_FROM_TILE:
                    wrappedUpdate.ProjectSpawnedFromTile = (ProjectileSpawnedFromTile)update;
                    break;
                case OutgoingGameUpdate.Type.TEAM_SCORED:
                    wrappedUpdate.TeamScored = (TeamScored)update;
                    break;
                case OutgoingGameUpdate.Type.EFFECT_APPLIED_TILE:
                    wrappedUpdate.EffectAppliedTile = (EffectAppliedTile)update;
                    break;
                case OutgoingGameUpdate.Type.EFFECT_APPLIED_UNIT:
                    wrappedUpdate.EffectAppliedUnit = (EffectAppliedUnit)update;
                    break;
                case OutgoingGameUpdate.Type.EFFECT_REMOVED:
                    wrappedUpdate.EffectRemoved = (EffectRemoved)update;
                    break;
                case OutgoingGameUpdate.Type.GAME_LOAD:
                    wrappedUpdate.GameLoad = (GameLoad)update;
                    break;
                case OutgoingGameUpdate.Type.PLAYER_DISCONNECTED:
                    wrappedUpdate.PlayerDisconnected = (PlayerDisconnected)update;
                    break;
                case OutgoingGameUpdate.Type.PLAYER_RECONNECTED:
                    wrappedUpdate.PlayerReconnected = (PlayerReconnected)update;
                    break;
                case OutgoingGameUpdate.Type.TEXT_EVENT:
                    wrappedUpdate.TextEvent = (TextEvent)update;
                    break;
                case OutgoingGameUpdate.Type.DRAW_REQUESTED:
                    wrappedUpdate.DrawRequested = (DrawRequested)update;
                    break;
                case OutgoingGameUpdate.Type.DRAW_REJECTED:
                    wrappedUpdate.DrawRejected = (DrawRejected)update;
                    break;
                case OutgoingGameUpdate.Type.VISUAL_FX_ANIMATE:
                    wrappedUpdate.VisualFxAnimate = (VisualFxAnimate)update;
                    break;
                case OutgoingGameUpdate.Type.UNIT_ABILITY_CHANGED:
                    wrappedUpdate.UnitAbilityChanged = (UnitAbilityChanged)update;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return wrappedUpdate;
        }

        public float RandomRange(float min, float max)
        {
            // NextDouble is in [0, 1), so the result is in [min, max); for example, 2 to 4 with
            // 0.5 gives 3.
            return min + (float)_random.NextDouble() * (max - min);
        }
        /// <summary>
        /// max is exclusive; for example, min 3 and max 7 give Next() % 4, so results run from 3 to
        /// 6.
        /// </summary>
        public int RandomRange(int min, int max)
        {
            // Returning early avoids a modulo by zero and draws no random number.
            if(min == max)
                return min;
            return min + _random.Next() % (max - min);
        }

        /// <summary>
        /// Added objects are updated on every RUNNING frame while Active.
        /// </summary>
        public void StartTickObject(TickObject tickObject)
        {
            _liveTickObjects.Add(tickObject);
        }

        /// <summary>
        /// Marking the object inactive makes Step skip its Update at once. GameDestroy and removal
        /// from the live list happen at the end of the current Step.
        /// </summary>
        public void Destroy(TickObject tickObject)
        {
            tickObject.Active = false;
            _tickObjectsToDestroy.Add(tickObject);
        }

        /// <summary>
        /// The routine first runs at the next StepCoroutines, which happens only while RUNNING; a
        /// routine started during that pass runs in the same pass.
        /// </summary>
        public void StartCoroutine(System.Collections.IEnumerator routine, string name)
        {
            RoutineData data = new RoutineData(routine, name, 0);
            _runCurrentFrameRoutines.Add(data);
        }
        /// <summary>
        /// Unnamed routines have a null Name, so StopCoroutine(null) would remove every unnamed
        /// routine that is waiting.
        /// </summary>
        public void StartCoroutine(System.Collections.IEnumerator routine)
        {
            StartCoroutine(routine, null);
        }

        /// <summary>
        /// Removes every routine with the name from the timed and next-frame lists. Routines still
        /// in the current-frame list, such as ones started since the last StepCoroutines, are not
        /// matched.
        /// </summary>
        public void StopCoroutine(string routineName)
        {
            _runAfterTimeRoutines.RemoveAll(obj => obj.Name == routineName);
            _runNextFrameRoutines.RemoveAll(obj => obj.Name == routineName);
        }
        
        /// <summary>
        /// Score fields are computed before ChangeState, which ignores the request if the game has
        /// already finished.
        /// </summary>
        public void EndGameWithWinners(List<int> victorPlayerIds, GameStateChange.Reason reason)
        {
            GameStateChange changeUpdate = new GameStateChange();
            changeUpdate.StateChangeReason = reason;
            changeUpdate.TargetState = GameStateChange.State.FINISHED;
            changeUpdate.VictorPlayerIds = victorPlayerIds;
            changeUpdate.ScoreReceived = CalculateScore();
            changeUpdate.MaxScore = CalculateMaxScore();
            changeUpdate.Teams = GetTeamResponses();
            ChangeState(changeUpdate);
        }

        /// <summary>
        /// A running game only logs a warning and the snapshot is still built. The whole snapshot
        /// is nested inside one GAME_LOAD update for the given player. It is written to the queue
        /// now, not held until the end of the frame.
        /// </summary>
        public void SendGameSnapshot(int playerId)
        {
            if (Operating)
            {
                Logging.LogWarning(Logging.Category.Game, "Game snapshot requested when game is operating.");
            }

            List<OutgoingGameUpdate> updates = ConstructSnapshot();

            // The base ConstructSnapshot always adds at least the state update, so this check
            // matters only for overrides.
            if (updates.Count > 0)
            {
                GameLoad gameLoadPayload = CreateGameLoadUpdate();
                gameLoadPayload.Updates = updates;

                List<OutgoingGameUpdate> singleUpdate = new List<OutgoingGameUpdate>();
                singleUpdate.Add(WrapOutputUpdate(OutgoingGameUpdate.Type.GAME_LOAD, gameLoadPayload));

                OutputUpdates(singleUpdate, playerId);
            }
        }

        /// <summary>
        /// Order: current state with reason DIRECTIVE, then team snapshots, then removals still
        /// held in EffectsRemoved, then live tick objects that provide snapshots, then visual
        /// effects, then presence.
        /// </summary>
        public virtual List<OutgoingGameUpdate> ConstructSnapshot()
        {
            List<OutgoingGameUpdate> updates = new List<OutgoingGameUpdate>();

            GameStateChange changeUpdate = new GameStateChange();
            changeUpdate.TargetState = _gameState;
            changeUpdate.StateChangeReason = GameStateChange.Reason.DIRECTIVE;

            updates.Add(WrapOutputUpdate(OutgoingGameUpdate.Type.GAME_STATE_CHANGED, changeUpdate));

            foreach (Team team in _teams)
            {
                updates.AddRange(team.ConstructSnapshot());
            }

            updates.AddRange(EffectsRemoved);

            foreach (TickObject tickObject in _liveTickObjects)
            {
                ISnapshotProvider provider = tickObject as ISnapshotProvider;
                if (provider != null)
                {
                    updates.AddRange(provider.ConstructSnapshot());
                }
            }

            updates.AddRange(_visualFxManager.ConstructSnapshot());
            updates.AddRange(_playerPresenceManager.ConstructSnapshot());
            return updates;
        }

        /// <summary>
        /// Allowed transitions: NONE or LOADING to COUNTDOWN, COUNTDOWN to LOADING, PAUSED or
        /// COUNTDOWN to RUNNING, RUNNING to PAUSED, and any unfinished state to FINISHED. Any other
        /// request is dropped with no output. _gameState changes only after the switch, so
        /// EnterPaused, ExitPaused and finish handlers all see the previous state.
        /// </summary>
        public void ChangeState(GameStateChange changeUpdate)
        {
            GameStateChange.State targetState = changeUpdate.TargetState;

            bool changedState = false;

            switch (targetState)
            {
                case GameStateChange.State.COUNTDOWN:
                    if (_gameState == GameStateChange.State.NONE
                        || _gameState == GameStateChange.State.LOADING)
                    {
                        changedState = true;

                        if (_gameState == GameStateChange.State.LOADING)
                        {
                            ExitPaused();
                        }

                        // Copied into the outgoing update so receivers know the countdown length.
                        changeUpdate.CountDownSeconds = CountDownSeconds;

                        // trigger a switch to running state
                        if (CountDownSeconds >= 0)
                        {
                            _startGameAfterCountdown = true;
                            // Example: entering COUNTDOWN at total 2.0 with 11 seconds starts the
                            // game on the first Step whose total exceeds 13.0. Going back through
                            // LOADING resets this, so the countdown restarts in full.
                            _timeCountdownStart = _totalElapsedSeconds;
                        }
                    }
                    break;
                case GameStateChange.State.LOADING:
                    if (_gameState == GameStateChange.State.COUNTDOWN)
                    {
                        changedState = true;
                        // Cancels the pending automatic start; only a new COUNTDOWN arms it again.
                        _startGameAfterCountdown = false;
                        EnterPaused();
                    }
                    break;
                case GameStateChange.State.RUNNING:
                    if (_gameState == GameStateChange.State.PAUSED || _gameState == GameStateChange.State.COUNTDOWN)
                    {
                        changedState = true;

                        // Resuming from PAUSED only adjusts the paused time; the detectors below
                        // start only on the first COUNTDOWN-to-RUNNING switch.
                        if (_gameState == GameStateChange.State.PAUSED)
                        {
                            ExitPaused();
                        }
                        else
                        {
                            // The low-activity timers start only while draw requests are still
                            // allowed; both names are later restarted by HandleUnitHealthChanged.
                            if (_allowGameDrawRequest)
                            {
                                StartCoroutine(LowActivityDetector(kNoDamageDrawTime), kNoDamageCoroutineName);
                                StartCoroutine(LowActivityDetector(kNoDeathDrawTime), kNoDeathCoroutineName);
                            }

                            //Auto draw when not pass 1h
                            StartCoroutine(AutoDrawDetector(kNoEndDrawTime));
                        }
                    }
                    break;
                case GameStateChange.State.PAUSED:
                    if (_gameState == GameStateChange.State.RUNNING)
                    {
                        changedState = true;
                        EnterPaused();
                    }
                    break;
                case GameStateChange.State.FINISHED:
                    if (_gameState != GameStateChange.State.FINISHED)
                    {
                        changedState = true;

                        // Finish handlers run before _gameState becomes FINISHED and before the
                        // FINISHED update is queued.
                        Logging.LogInfo(Logging.Category.Game, String.Format("Game with id {0} Ended with reason: {1}", MatchId, changeUpdate.StateChangeReason));

                        if (_finishGameInvoker != null)
                        {
                            _finishGameInvoker(MatchId, false);
                        }

                    }
                    break;
            }

            if (changedState)
            {
                _gameState = targetState;
                // Inside Step this update goes out with the frame's batch. RunRealtime's loop
                // stops once it sees FINISHED after that Step.
                QueueOutput(WrapOutputUpdate(OutgoingGameUpdate.Type.GAME_STATE_CHANGED, changeUpdate));
            }
        }

        /// <summary>
        /// Order: off the map, UNIT_REMOVED queued with UnitIndex as the unit id, dropped from the
        /// player's unit list, then marked for destruction at the end of the frame.
        /// </summary>
        public void RemoveUnit(Unit unit)
        {
            Map.RemoveUnit(unit);

            UnitRemoved removePayload = new UnitRemoved();
            removePayload.PlayerId = unit.PlayerId;
            removePayload.UnitId = unit.UnitIndex;
            QueueOutput(WrapOutputUpdate(OutgoingGameUpdate.Type.UNIT_REMOVED, removePayload));

            GetPlayer(unit.PlayerId).Units.Remove(unit);
            Destroy(unit);
        }

        /// <summary>
        /// The removal is broadcast now and also held in EffectsRemoved, so snapshots sent within
        /// kBlockDrawTime game seconds still report it.
        /// </summary>
        public void RemoveEffect(int instanceId)
        {
            EffectRemoved removePayload = new EffectRemoved();
            removePayload.EffectId = instanceId;
            OutgoingGameUpdate update = WrapOutputUpdate(OutgoingGameUpdate.Type.EFFECT_REMOVED, removePayload);
            QueueOutput(update);

            // Each enqueue is paired with one delayed dequeue. Every delay has the same length, so
            // the oldest entry leaves first.
            EffectsRemoved.Enqueue(update);
            StartCoroutine(ClearEffectRemoved(kBlockDrawTime));
        }

        /// <summary>
        /// Removes whatever sits at the head of the queue, not a particular update. Like every
        /// coroutine, it advances only while RUNNING.
        /// </summary>
        public System.Collections.IEnumerator ClearEffectRemoved(float duration = kBlockDrawTime)
        {
            yield return new WaitForSeconds(duration);
            EffectsRemoved.Dequeue();
        }

        /// <summary>
        /// elapsedTime is total real seconds since RunRealtime began. Delta is measured in game
        /// time: while running with no new pause, going from 1.00 to 1.05 gives 0.05, and while
        /// paused both readings return _pauseStartSeconds, so delta is 0.
        /// </summary>
        public void Step(float elapsedTime)
        {
            float lastElapsedTime = ElapsedSeconds;
            _totalElapsedSeconds = elapsedTime;
            _deltaTime = ElapsedSeconds - lastElapsedTime;

            // Inputs are applied before objects and coroutines, so state changes and ability uses
            // take effect in the same frame.
            IList<WrappedIncomingGameUpdate> updates = _updateQueue.ReadUpdates();
            //do operations independent of states
            foreach (WrappedIncomingGameUpdate wrappedUpdate in updates)
            {
                if (wrappedUpdate == null) continue;
                ProcessUpdate(wrappedUpdate);
            }
            
            // Presence is stepped with real total time in every state.
            _playerPresenceManager.Step(elapsedTime);

            // Objects and coroutines advance only while RUNNING, so WaitForSeconds delays and draw
            // timers stall during countdown, loading and pause.
            if ( Running )
            {
                foreach (TickObject tickObject in _liveTickObjects)
                {
                    if (tickObject.Active)
                    {
                        tickObject.Update();
                    }
                }

                StepCoroutines();
            }
            else if ( Operating && _startGameAfterCountdown && _totalElapsedSeconds > (CountDownSeconds + _timeCountdownStart)  )
            {
                _startGameAfterCountdown = false;
                StartGame();
            }

            // Runs after inputs, objects and coroutines so an end condition raised during this
            // frame is settled in the same frame.
            if ( _checkEndGame )
            {
                _checkEndGame = false;
                CheckEndGame();
            }

            // OutputUpdates copies the list, so clearing it afterwards does not affect the written
            // batch.
            OutputUpdates(_outputFrameEndUpdates, 0);
            _outputFrameEndUpdates.Clear();

            // Destruction comes after the flush, so updates queued by destroyed objects this frame
            // are already sent.
            foreach (TickObject tickObject in _tickObjectsToDestroy)
            {
                tickObject.GameDestroy();
                _liveTickObjects.Remove(tickObject);
            }
            _tickObjectsToDestroy.Clear();
        }

        /// <summary>
        /// Blocks the calling thread until FINISHED. Each frame sleeps whatever is left of
        /// _frameDuration after Step. For example, with a 50 ms frame a 12 ms Step sleeps 38 ms,
        /// and a 60 ms Step does not sleep. Any exception ends the game with reason ERROR. The
        /// pending output, including that FINISHED update, is flushed, and the method returns
        /// without rethrowing.
        /// </summary>
        public void RunRealtime()
        {
            try
            {
                Stopwatch timer = new Stopwatch();
                _frameUpdateEndTime = new TimeSpan(0);

                timer.Start();

                while (_gameState != GameStateChange.State.FINISHED)
                {
                    TimeSpan fromBeginTime = timer.Elapsed;
                    // Ticks converted to seconds since the loop started; this becomes Step's total
                    // elapsed time.
                    Step(fromBeginTime.Ticks / (float)TimeSpan.TicksPerSecond);
                    _frameUpdateEndTime = timer.Elapsed;
                    TimeSpan diff = _frameDuration - (_frameUpdateEndTime - fromBeginTime);
                    if (diff.Ticks > 0)
                    {
                        Thread.Sleep(diff);
                    }
                }
            }
            catch (Exception ex)
            {
                GameStateChange changeUpdate = new GameStateChange();
                changeUpdate.TargetState = GameStateChange.State.FINISHED;
                changeUpdate.StateChangeReason = GameStateChange.Reason.ERROR;
                changeUpdate.Teams = GetTeamResponses();
                ChangeState(changeUpdate);

                Logging.LogError(Logging.Category.Game, ex.ToString());

                OutputUpdates(_outputFrameEndUpdates, 0);
                _outputFrameEndUpdates.Clear();
            }
        }

        /// <summary>
        /// A death schedules removal after 3 game seconds and restarts the no-death timer. Any loss
        /// of health (negative delta) restarts the no-damage timer. Both timers restart only while
        /// draw requests are still allowed.
        /// </summary>
        protected virtual void HandleUnitHealthChanged(Unit unit, float delta, float newValue)
        {
            if (unit.IsDead)
            {
                StartCoroutine(RemoveUnitAfterDelay(unit, 3.0f));
                if (_allowGameDrawRequest)
                {
                    StopCoroutine(kNoDeathCoroutineName);
                    StartCoroutine(LowActivityDetector(kNoDeathDrawTime), kNoDeathCoroutineName);
                }
            }

            if (_allowGameDrawRequest && delta < 0)
            {
                    StopCoroutine(kNoDamageCoroutineName);
                    StartCoroutine(LowActivityDetector(kNoDamageDrawTime), kNoDamageCoroutineName);
            }
        }

        /// <summary>
        /// Finishes with no victors and no score fields set.
        /// </summary>
        protected void EndGameWithDraw(GameStateChange.Reason reason)
        {
            GameStateChange changeUpdate = new GameStateChange();
            changeUpdate.StateChangeReason = reason;
            changeUpdate.TargetState = GameStateChange.State.FINISHED;
            changeUpdate.Teams = GetTeamResponses();
            ChangeState(changeUpdate);
        }

        /// <summary>
        /// Return true when the game should end; empty or null victors make CheckEndGame end it as
        /// a draw.
        /// </summary>
        protected abstract bool CheckVictoryCondition(out List<int> victorPlayerIds);

        /// <summary>
        /// Needs at least two teams and compares only the first two. Unit points apply only when
        /// Teams[0] leads: MaxUnitPoints 100 with scores 8 and 2 gives 100 * 6 / 8 = 75. Time
        /// points are clamped to [0, MaxTimeBonus]: with MinTimeThreshold 600, MaxTimeThreshold 300
        /// and bonus 50, elapsed 450 gives 50 * 150 / 300 = 25. The uint cast truncates the sum.
        /// </summary>
        protected virtual uint CalculateScore()
        {
            float unitPointsRatio = Teams[0].TeamScore > Teams[1].TeamScore ? GameDatabase.Instance.GlobalConfig.MaxUnitPoints * (Teams[0].TeamScore - Teams[1].TeamScore) / Teams[0].TeamScore : 0;
            float timePoints = Mathf.Clamp(GameDatabase.Instance.GlobalConfig.MaxTimeBonus * (GameDatabase.Instance.GlobalConfig.MinTimeThreshold - ElapsedSeconds) / (GameDatabase.Instance.GlobalConfig.MinTimeThreshold - GameDatabase.Instance.GlobalConfig.MaxTimeThreshold), 0, GameDatabase.Instance.GlobalConfig.MaxTimeBonus);

            return (uint)(unitPointsRatio + timePoints);
        }

        /// <summary>
        /// Upper bound matching CalculateScore's two clamped parts.
        /// </summary>
        protected virtual uint CalculateMaxScore()
        {
            return (uint)(GameDatabase.Instance.GlobalConfig.MaxUnitPoints + GameDatabase.Instance.GlobalConfig.MaxTimeBonus);
        }

        /// <summary>
        /// Called once per input team by CreateGame with the 1-based id; subclasses can override it
        /// to build their own team type.
        /// </summary>
        protected virtual Team CreateTeam(int teamId)
        {
            return new Team(this, teamId, 0, 10);
        }

        /// <summary>
        /// Steps each routine at most once per call. First, routines whose resume time has passed
        /// move from the sorted timed list into this pass, followed by last pass's next-frame
        /// routines. Finished routines are dropped. A WaitForSeconds yield reschedules the routine
        /// at the current game time plus the wait, so waiting 3 at time 10 resumes after 13. Any
        /// other yield waits one pass.
        /// </summary>
        private void StepCoroutines()
        {
            int startIndex = 0;
            foreach (RoutineData routine in _runAfterTimeRoutines)
            {
                // Strict comparison: a routine due at exactly the current time waits one more
                // pass.
                if ( routine.RunSeconds < ElapsedSeconds )
                {
                    _runCurrentFrameRoutines.Add(routine);
                    startIndex++;
                }
                else{
                    // The list is sorted, so the first routine not yet due ends the scan.
                    break;
                }
            }

            for (int i = 0; i < startIndex; i++)
            {
                // Removed from the front after the foreach, because changing a list inside its own
                // foreach throws.
                _runAfterTimeRoutines.RemoveAt(0);
            }

            _runCurrentFrameRoutines.AddRange(_runNextFrameRoutines);
            _runNextFrameRoutines.Clear();

            // Count is re-read each iteration, so routines started during this loop also run in
            // this pass.
            for ( int curRoutineIndex = 0; curRoutineIndex < _runCurrentFrameRoutines.Count; ++curRoutineIndex )
            {
                RoutineData routine = _runCurrentFrameRoutines[curRoutineIndex];
                if (!routine.Routine.MoveNext())
                    continue;

                if ( routine.Routine.Current != null && routine.Routine.Current is WaitForSeconds )
                {
                    WaitForSeconds waitSeconds = (WaitForSeconds)routine.Routine.Current;
                    RoutineData routineData = new RoutineData(routine);
                    routineData.RunSeconds = waitSeconds.WaitSeconds + ElapsedSeconds;
                    int insertIndex = _runAfterTimeRoutines.BinarySearch(routineData);
                    // The complement of a negative result is the insertion point that keeps the
                    // list sorted by RunSeconds.
                    if (insertIndex < 0){ insertIndex = ~insertIndex; }
                    _runAfterTimeRoutines.Insert(insertIndex, routineData);
                }
                else
                {
                    _runNextFrameRoutines.Add(routine);
                }
            }
            // Every routine from this pass has been dropped or moved to another list, so the list
            // is emptied for the next StartCoroutine calls.
            _runCurrentFrameRoutines.Clear();
        }


        //Must be called before StepCoroutine()
        private void ProcessUpdate(WrappedIncomingGameUpdate wrappedUpdate)
        {
            // All updates in a wrapper share one sender, wrappedUpdate.PlayerId. A sender of 0 is
            // the only one allowed to change the game state, and it may also use abilities for any
            // player.
            foreach (IncomingGameUpdate update in wrappedUpdate.Updates)
            {
                switch (update.type)
                {
                    case IncomingGameUpdate.Type.CHANGE_GAME_STATE:
                        if (wrappedUpdate.PlayerId == 0)
                        {
                            GameStateChange payload = update.ChangeGameState;
                            if (payload != null)
                            {
                                ChangeState(payload);
                            }
                        }
                        break;
                    // Every player not on the surrendering player's team wins. Senders that match
                    // no player are ignored, and ChangeState drops this if the game has already
                    // finished.
                    case IncomingGameUpdate.Type.TYPE_SURRENDER:
                        {
                            Player surrenderedPlayer = GetPlayer(wrappedUpdate.PlayerId);

                            if ( surrenderedPlayer != null )
                            {
                                int losingTeamId = surrenderedPlayer.TeamId;
                                List<int> victoriousIds = new List<int>();
                                _players.ForEach(obj => { if (obj.TeamId != losingTeamId) { victoriousIds.Add(obj.PlayerId); } });
                                EndGameWithWinners(victoriousIds, GameStateChange.Reason.SURRENDER);
                            }
                        }
                        break;
                    // Sets the flag without announcing a request or checking the block, and ends
                    // the game as a draw once every player has the flag.
                    case IncomingGameUpdate.Type.CONSENSUS_FLAG_REQUEST:
                        {
                            Player requestPlayer = GetPlayer(wrappedUpdate.PlayerId);
                            if (requestPlayer != null)
                            {
                                requestPlayer.DrawRequested = true;

                                if (_players.TrueForAll(obj => obj.DrawRequested))
                                {
                                    EndGameWithDraw(GameStateChange.Reason.CONSENSUS);
                                }
                            }
                        }
                        break;
                    // Clears every outstanding draw request, whoever sent the rejection. Each
                    // requester is blocked for kBlockDrawTime, and the block takes effect only
                    // when its coroutine first runs, which requires RUNNING.
                    case IncomingGameUpdate.Type.DRAW_REJECTION_FLAG_REQUEST:
                        {
                            List<Player> requesters = _players.FindAll(obj => obj.DrawRequested);

                            foreach (Player requester in requesters)
                            {
                                StartCoroutine(BlockDrawRequestForTime(requester, kBlockDrawTime));
                                requester.DrawRequested = false;
                            }

                            DrawRejected drawRejectedPayload = new DrawRejected();
                            drawRejectedPayload.RequesterIds = requesters.ConvertAll<int>(obj => obj.PlayerId);
                            drawRejectedPayload.BlockTime = kBlockDrawTime;

                            QueueOutput(WrapOutputUpdate(OutgoingGameUpdate.Type.DRAW_REJECTED, drawRejectedPayload));
                        }
                        break;
                    // Blocked senders are ignored. A DRAW_REQUESTED update goes out only for the
                    // first outstanding request. For example, with two players, A's request is
                    // announced, then B's request makes everyone agree and ends the game as a
                    // draw.
                    case IncomingGameUpdate.Type.DRAW_REQUEST:
                        {
                            Player requestPlayer = GetPlayer(wrappedUpdate.PlayerId);
                            if (requestPlayer != null && !requestPlayer.BlockDrawRequest)
                            {
                                if (_players.TrueForAll(obj => !obj.DrawRequested))
                                {
                                    DrawRequested drawRequestPayload = new DrawRequested();
                                    drawRequestPayload.RequesterId = requestPlayer.PlayerId;
                                    QueueOutput(WrapOutputUpdate(OutgoingGameUpdate.Type.DRAW_REQUESTED, drawRequestPayload));
                                }

                                requestPlayer.DrawRequested = true;

                                if (_players.TrueForAll(obj => obj.DrawRequested))
                                {
                                    EndGameWithDraw(GameStateChange.Reason.CONSENSUS);
                                }
                            }
                        }
                        break;
                    // Applied only while RUNNING, and only from sender 0 or the player named in
                    // the request; a missing caster is ignored.
                    case IncomingGameUpdate.Type.USE_ABILITY:
                        {
                            UseAbility abilityUse = update.UseAbility;
                            if (abilityUse != null)
                            {
                                if ( wrappedUpdate.PlayerId == 0 || wrappedUpdate.PlayerId == abilityUse.PlayerId )
                                {
                                    if ( Running )
                                    {
                                        Unit caster = GetUnit(abilityUse.PlayerId, abilityUse.UnitId);
                                        if ( caster != null )
                                        {
                                            caster.ExecuteUseAbilityRequest(abilityUse);
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    // Every other input type, including the AI load reports queued by CreateGame,
                    // is passed to the presence manager with its sender.
                    default:
                        _playerPresenceManager.ProcessUpdate(update, wrappedUpdate.PlayerId);
                        break;
                }
            }
        }

        /// <summary>
        /// Empty lists write nothing. The list is copied, so callers can clear theirs right after.
        /// </summary>
        private void OutputUpdates(List<OutgoingGameUpdate> updates, int playerId)
        {
            if (updates.Count > 0)
            {
                WrappedOutgoingGameUpdate okGameUpdate = new WrappedOutgoingGameUpdate();

                okGameUpdate.MatchId = _start.MatchId;
                okGameUpdate.PlayerId = playerId;
                okGameUpdate.Updates = new List<OutgoingGameUpdate>(updates);

                _updateQueue.WriteUpdate(okGameUpdate);
            }
        }

        /// <summary>
        /// Positions are looked up by the player's spawn index and the starting-unit slot, and a
        /// slot the map returns NegativeOne for is skipped. No unitIndex is passed, so units after
        /// a skipped slot shift down: if slot 1 is skipped, slot 2 gets UnitIndex 1.
        /// </summary>
        private void SpawnStartingUnits()
        {
            foreach (Player player in _players)
            {
                IList<StartingUnit> startingUnits = player.StartingUnits;
                for(int i = 0; i < startingUnits.Count; ++i)
                {
                    int unitIndex = i;
                    StartingUnit unitToSpawn = startingUnits[i];
                    Vector2i spawnPosition = Map.SpawnPositionForUnit(player.PlayerSpawnIndex, unitIndex);
                    if (spawnPosition == Vector2i.NegativeOne)
                    {
                        continue;
                    }

                    string prefabName = unitToSpawn.Name.ToLower();

                    SpawnUnit(player, prefabName, spawnPosition, player.GetUnitAttributes(i));
                }
            }
        }

        /// <summary>
        /// The delay is in game seconds and passes only while RUNNING.
        /// </summary>
        private System.Collections.IEnumerator RemoveUnitAfterDelay(Unit unit, float delay)
        {
            yield return new WaitForSeconds(delay);
            RemoveUnit(unit);
        }

        /// <summary>
        /// Only called from Step when _checkEndGame was set.
        /// </summary>
        private void CheckEndGame()
        {
            List<int> victorPlayerIds;
            if (CheckVictoryCondition(out victorPlayerIds))
            {
                if (victorPlayerIds != null && victorPlayerIds.Count > 0)
                {
                    EndGameWithWinners(victorPlayerIds, GameStateChange.Reason.VICTOR);
                }
                else
                {
                    EndGameWithDraw(GameStateChange.Reason.VICTOR);
                }
            }
        }

        /// <summary>
        /// Called before _gameState leaves COUNTDOWN or RUNNING, so ElapsedSeconds still returns
        /// live game time; it then stays frozen at that value.
        /// </summary>
        private void EnterPaused()
        {
            _pauseStartSeconds = ElapsedSeconds;
        }

        private void ExitPaused()
        {
            // The pause start is game time, so total real time minus it is all paused time so far;
            // for example a first pause at total 50 resumed at total 80 gives 30 paused seconds.
            _pausedSeconds = (_totalElapsedSeconds - _pauseStartSeconds);
        }

        /// <summary>
        /// Called from Step when the countdown passes; going through ChangeState from COUNTDOWN
        /// also starts the draw detectors. AI think cycles start after the state is RUNNING.
        /// </summary>
        private void StartGame()
        {
            GameStateChange changeUpdate = new GameStateChange();
            changeUpdate.TargetState = GameStateChange.State.RUNNING;
            ChangeState(changeUpdate);

            foreach (Player player in _players)
            {
                if (player.AiCommander != null)
                {
                    player.AiCommander.StartThinkCycle();
                }
            }
        }

        /// <summary>
        /// Restarted by HandleUnitHealthChanged whenever the matching activity occurs. When it does
        /// fire, it announces a draw request with RequesterId 0 and blocks every later detector,
        /// because both timers share _allowGameDrawRequest. It does not end the game.
        /// </summary>
        private System.Collections.IEnumerator LowActivityDetector(float lowActivityTime)
        {
            yield return new WaitForSeconds(lowActivityTime);
            if (_allowGameDrawRequest)
            {
                _allowGameDrawRequest = false;

                DrawRequested drawRequestPayload = new DrawRequested();
                drawRequestPayload.RequesterId = 0;
                QueueOutput(WrapOutputUpdate(OutgoingGameUpdate.Type.DRAW_REQUESTED, drawRequestPayload));
            }
        }

        /// <summary>
        /// Started unnamed, so StopCoroutine cannot cancel it; after drawTime game seconds it ends
        /// the game as a draw with reason CONSENSUS, which ChangeState ignores if the game has
        /// already finished.
        /// </summary>
        private System.Collections.IEnumerator AutoDrawDetector(float drawTime)
        {
            yield return new WaitForSeconds(drawTime);
            EndGameWithDraw(GameStateChange.Reason.CONSENSUS);
        }


        /// <summary>
        /// The block begins on the routine's first step and lifts after requestBlockedTime game
        /// seconds.
        /// </summary>
        private System.Collections.IEnumerator BlockDrawRequestForTime(Player player, float requestBlockedTime)
        {
            player.BlockDrawRequest = true;
            yield return new WaitForSeconds(requestBlockedTime);
            player.BlockDrawRequest = false;
        }

        
    }
}
