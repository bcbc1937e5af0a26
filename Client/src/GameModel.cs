/*
 * Drives the client side of a match: it loads the map, sends player input into an update queue and
 * applies the output messages from the server or the local simulation to units, effects, scores
 * and game state. Start runs LoadGame, which loads the map either from an additive scene or from
 * text. For offline matches it also builds a local TickLogic game; online it uses the socket's
 * queue. Each frame, Update steps any local game and drains the queue into ProcessUpdate until the
 * state becomes GameOver. Outputs that arrive before the map is loaded are held back and replayed
 * once loading finishes. Other components reach the match through the static Instance and observe
 * it through the events raised here.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;

using UnityEngine;
using TickShared;
using TickLogic;
using LitJson;
using JsonFx.Json;
using TickApi;
using Path = System.IO.Path;
using WaitForSeconds = UnityEngine.WaitForSeconds;

/// <summary>
/// Awake overwrites the static Instance, so the most recently woken GameModel is the one other code
/// reaches.
/// </summary>
public class GameModel : MonoBehaviour {
    public const float kMinimumTimeOnLoadingScreen = 5.0f;  // Setting this > 0 introduces waiting time until local players can start playing a game

    public static GameModel Instance;

    public GestureControl GestureController;
    public UIController UIController;
    public TickLogic.Game LocalGame;
    public TileOverlayManager ThisTileOverlayManager;

    /// <summary>
    /// Fraction of the opponent's loading, taken from ReportLoadProgress outputs whose PlayerId
    /// matches the opponent. Awake starts it at 1 for matches that are not PvP.
    /// </summary>
    public float OpponentLoadProgress;

    /// <summary>
    /// Inputs go out through WriteGameInput and outputs come in through ReadGameOutput. It is the
    /// socket's queue online and a locally created one offline. It stays null until LoadGame
    /// assigns it, so QueueUpdate needs LoadGame to have reached that point.
    /// </summary>
    private ClientGameUpdateQueue _updateQueue;
    private AsyncOperation _loadMapOperation;
    /// <summary>
    /// Set when the map came from a text asset; LoadProgress then counts the map part as complete,
    /// since no async operation exists.
    /// </summary>
    private bool _loadMapFromText;

    /// <summary>
    /// Live units keyed by player id. Unit ids are searched only within one player's list, so the
    /// same unit id under two players names two different units.
    /// </summary>
    Dictionary<int, List<Attributes>> _spawnedUnits;

    /// <summary>
    /// Latest score per team id from TeamScored outputs; a team with no entry reads as 0.
    /// </summary>
    Dictionary<int, int> _scoreByTeam = new Dictionary<int, int>();
    /// <summary>
    /// Winning score per team, overwritten by every TeamScored output; a team with no entry reads
    /// as 10 through MaxScoreForTeam.
    /// </summary>
    Dictionary<int, int> _maxScoreByTeam = new Dictionary<int, int>();

    private GameStateChange.State _gameState = GameStateChange.State.None;
    /// <summary>
    /// Time.time when the offline local game was created; Update passes the seconds elapsed since
    /// then to LocalGame.Step.
    /// </summary>
    private float _localGameStartTime;
    private GenericPrompt _reconnectPrompt;
    /// <summary>
    /// Outputs received before the map finished loading, kept in arrival order and replayed by
    /// HandleMapLoaded.
    /// </summary>
    private List<OutgoingGameUpdate> _deferredUpdates;

    private VisualFxManager _visualFxManager;
    /// <summary>
    /// Effects keyed by InstanceId. A later apply with the same id updates the existing effect, and
    /// an EffectRemoved output uses this index to find the receiver the effect must be detached
    /// from.
    /// </summary>
    private Dictionary<int, LogicEffect> _effectIdToLogicEffect;

    /// <summary>
    /// True only while a GameLoad snapshot is being replayed. It blocks a nested GameLoad, and
    /// ProcessSpawnUnit uses it to keep units that are already in place.
    /// </summary>
    private bool _isProcessingGameLoad = false;
    /// <summary>
    /// Time.time when LoadMap began, the start of the minimum loading-screen time used by
    /// LoadProgress.
    /// </summary>
    private float _loadingScreenStartTime;
    /// <summary>
    /// Time.time at which the current countdown reaches zero.
    /// </summary>
    private float _countDownEndTime;

    /// <summary>
    /// Stored from a MatchRecorded frame only while the game is not over, and cleared when the game
    /// ends.
    /// </summary>
    private MatchRecordedResponse _matchRecordedResponse;

    public delegate void EffectAppliedDelegate(ILogicEffectReceiver receiver, LogicEffect effect);
    public delegate void EffectRemovedDelegate(ILogicEffectReceiver receiver, LogicEffect effect);
    public delegate void GameCountDownDelegate(int secondsRemaining);
    public delegate void GameEndDelegate(TickShared.GameStateChange gameStateChange);
    public delegate void GameLoadDelegate();
    public delegate void StartGameDelegate();
    public delegate void TeamScoreDelegate(TeamScored teamScoredUpate);
    public delegate void UnitChanged(Attributes unit, float delta, float newValue);
    public event Attributes.UnitDelegate UnitSpawned;
    public event Attributes.UnitDelegate UnitDied;
    public event Attributes.UnitDelegate UnitWillBeDestroyed;
    public event Attributes.UnitDelegate UnitIdle;
    public event Attributes.UnitWillRespawnDelegate UnitWillRespawn;
    public event UnitChanged UnitHealthChanged;
    public event UnitChanged UnitEnergyChanged;
    public event EffectAppliedDelegate EffectApplied;
    public event EffectRemovedDelegate EffectRemoved;
    public event GameLoadDelegate GameLoading;
    public event GameLoadDelegate GameLoaded;
    public event GameEndDelegate GameEnded;
    public event GameCountDownDelegate GameCountingDown;
    public event StartGameDelegate GameStarted;
    public event TeamScoreDelegate TeamScoreChanged;

    public GameStateChange.State GameState {
        get { return _gameState; }
    }

    public bool IsStarted {
        get { return (_gameState == GameStateChange.State.RunningLive || _gameState == GameStateChange.State.Paused); }
    }

    public bool Paused {
        // Also true while waiting for players to reconnect, not only in the Paused state.
        get { return (_gameState == GameStateChange.State.Paused || _gameState == GameStateChange.State.WaitingForPlayersToConnect); }
    }

    public bool IsLoaded {
        // False in None, WaitingForPlayersToConnect and Paused. A paused or reconnecting game
        // therefore counts as not loaded, and progress reporting runs again if SendProgressUpdates
        // is called in those states.
        get { return (_gameState != GameStateChange.State.None && _gameState != GameStateChange.State.WaitingForPlayersToConnect && _gameState != GameStateChange.State.Paused); }
    }


    public float GameDuration {
        // Never negative, even if the game clock reads below zero.
        get { return Mathf.Max(0, TimeManager.ElapsedTime); }
    }

    public Dictionary<int, List<Attributes>> UnitsByPlayer {
        get { return _spawnedUnits; }
    }


    public float LoadProgress {
        // Reports the smaller of map loading and the minimum loading-screen time. The map fraction
        // is clamped to 0.01..1. When the scene asks for a minimum load time, the time fraction is
        // the seconds since LoadMap divided by kMinimumTimeOnLoadingScreen. Example: 2 seconds in
        // with the async scene at 0.9 gives min(0.9, 2/5 = 0.4) = 0.4. The time fraction is not
        // clamped, so after 5 seconds the map fraction alone decides.
        get {
            float mapLoadProgress;
            if (_loadMapFromText) {
                mapLoadProgress = 1.0f;
            } else {
                mapLoadProgress = _loadMapOperation != null ? _loadMapOperation.progress : 0.0f;
            }
            float minLoadTimeProgress =  ((SceneManager.MainGameInfo != null) && SceneManager.MainGameInfo.UseMinimumLoadTime) ? (Time.time - _loadingScreenStartTime) / kMinimumTimeOnLoadingScreen : 1.0f;
            return Mathf.Min(Mathf.Clamp(mapLoadProgress, 0.01f, 1.0f), minLoadTimeProgress);
        }
    }

    public float CountDownSecondsRemaining {
        // Seconds left until _countDownEndTime, floored at 0 once that time has passed.
        get { return Mathf.Max(0, _countDownEndTime - Time.time); }
    }

    public int ScoreForTeam(int team) {
        return _scoreByTeam.ContainsKey(team) ? _scoreByTeam[team] : 0;
    }

    public int MaxScoreForTeam(int team) {
        // Falls back to 10 until a TeamScored output has set the team's winning score.
        return _maxScoreByTeam.ContainsKey(team) ? _maxScoreByTeam[team] : 10;
    }

    public void StartCountDown(int seconds) {
        // Stores the end time for CountDownSecondsRemaining. The coroutine is started by its
        // string name so that the WaitingForPlayersToConnect case can stop it by name. In battles
        // the camera intro runs for the same number of seconds.
        _countDownEndTime = Time.time + seconds;
        StartCoroutine("RunGameCountDown", seconds);
        if (SceneManager.MainGameInfo.IsBattle) {
            Camera.main.GetComponent<CameraController>().StartIntroTween(seconds);
        }
    }

    public void StartAiCommanders() {
        // Starts the think cycle for every player with an AI commander and skips the rest;
        // LocalGame must already exist.
        LocalGame.Players.ForEach(player => {
            if (player.AiCommander != null) {
                player.AiCommander.StartThinkCycle();
            }
        });
    }

    public void StartOfflineGame() {
        // Requests RunningLive by queuing a GameStateChanged input instead of setting _gameState.
        // The state changes only when ProcessUpdate handles a GameStateChanged output. Outside
        // offline scenes nothing happens, and tutorials leave the AI commanders idle.
        MainGameSceneInfo sceneInfo = SceneManager.MainGameInfo;
        if (sceneInfo == null || !sceneInfo.IsOffline) {
            return;
        }

        GameStateChange stateChange = new GameStateChange();
        stateChange.TargetState = GameStateChange.State.RunningLive;
        QueueUpdate(IncomingGameUpdate.Type.GameStateChanged, stateChange);

        if (!sceneInfo.IsTutorial) {
            StartAiCommanders();
        }
    }

    public Attributes GetUnit(int playerId, int unitId) {
        // Linear search of one player's units. Returns null when the player has no list or no unit
        // with that id.
        Attributes attributes = null;
        List<Attributes> playerUnits = PlayerUnits(playerId);
        if (playerUnits != null) {
            attributes = playerUnits.Find(obj => obj.UnitId == unitId);
        }
        return attributes;
    }

    public List<Attributes> Units() {
        // Builds a new flat list over all players. Units added to or removed from the per-player
        // lists during iteration do not change it.
        List<Attributes> units = new List<Attributes>();
        foreach (var playerUnits in _spawnedUnits.Values) {
            units.AddRange(playerUnits);
        }
        return units;
    }

    public List<Attributes> PlayerUnits(int playerId) {
        // Returns null, not an empty list, for a player with no spawned units.
        List<Attributes> playerUnits = null;
        _spawnedUnits.TryGetValue(playerId, out playerUnits);
        return playerUnits;
    }

    public void Surrender() {
        // Sent only while a main game scene is active; the surrender input carries no body.
        if (SceneManager.MainGameInfo != null) {
            QueueUpdate(IncomingGameUpdate.Type.Surrender, null);
        }
    }

    public void QueueUpdate(IncomingGameUpdate.Type type, object body) {
        // Wraps an input in an IncomingGameUpdate for the queue. The body must match the type
        // (LoadProgress, UseAbility or GameStateChange), or the cast throws. Surrender and
        // Heartbeat ignore the body, and any other type throws ArgumentOutOfRangeException.
        var update = new IncomingGameUpdate();
        update.type = type;
        switch (type) {
            case IncomingGameUpdate.Type.ReportLoadProgress:
                update.ReportLoadProgress = (LoadProgress)body;
                break;
            case IncomingGameUpdate.Type.UseAbility:
                update.UseAbility = (UseAbility)body;
                break;
            case IncomingGameUpdate.Type.GameStateChanged:
                update.ChangeGameState = (GameStateChange)body;
                break;
            case IncomingGameUpdate.Type.Surrender:
                break;
            case IncomingGameUpdate.Type.Heartbeat:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        _updateQueue.WriteGameInput(update);
    }

    /// <summary>
    /// Applies one output to the client scene. Outputs that look up a unit are dropped without
    /// effect when the unit is unknown. GameLoad calls this method again for each update in its
    /// snapshot.
    /// </summary>
    public void ProcessUpdate(OutgoingGameUpdate update) {

        /* These updates will affect Logic.Map directly. It needs to be loaded first. */
        if (Map.Instance == null || !Map.Instance.IsLoaded) {
            // Load progress does not touch the map, so it is handled at once; every other output
            // waits in _deferredUpdates.
            if (update.type != OutgoingGameUpdate.Type.ReportLoadProgress) {
                _deferredUpdates.Add(update);
                return;
            }
        }

        switch (update.type) {
            case OutgoingGameUpdate.Type.ReportLoadProgress:
                // Only the opponent's reports are kept; this client's own reports pass through
                // without effect.
                if (update.LoadProgress.PlayerId == SceneManager.MainGameInfo.OpponentId) {
                    OpponentLoadProgress = update.LoadProgress.Progress;
                }
                break;
            case OutgoingGameUpdate.Type.GameStateChanged:
                ProcessGameStateChanged(update.GameStateChanged);
                break;
            case OutgoingGameUpdate.Type.UnitSpawned:
                ProcessSpawnUnit(update.UnitSpawned);
                break;
            case OutgoingGameUpdate.Type.UnitStartedMove:
                Attributes unitStartedMoving = GetUnit(update.UnitMoving.PlayerId, update.UnitMoving.UnitId);
                if (unitStartedMoving != null) {
                    unitStartedMoving.ProcessUnitMoving(update.UnitMoving);
                }
                break;
            case OutgoingGameUpdate.Type.UnitFinishedMove:
                Attributes unitMovedToTile = GetUnit(update.UnitMoved.PlayerId, update.UnitMoved.UnitId);
                if (unitMovedToTile != null) {
                    unitMovedToTile.ProcessUnitMoved(update.UnitMoved);
                }
                break;
            case OutgoingGameUpdate.Type.UnitAttributesChanged:
                Attributes unitAttributesChanged = GetUnit(update.UnitAttributeChanged.PlayerId, update.UnitAttributeChanged.UnitId);
                if (unitAttributesChanged != null) {
                    unitAttributesChanged.ProcessAttributeUpdate(update.UnitAttributeChanged);
                }
                break;
            case OutgoingGameUpdate.Type.UnitRemoved:
                var unitRemoved = GetUnit(update.UnitRemoved.PlayerId, update.UnitRemoved.UnitId);
                if (unitRemoved != null) {
                    RemoveUnit(unitRemoved.PlayerId, unitRemoved.UnitId, true);
                }
                break;
            case OutgoingGameUpdate.Type.UnitWillRespawn:
                if (UnitWillRespawn != null) {
                    UnitWillRespawn(update.UnitWillRespawn.PlayerId, update.UnitWillRespawn.UnitId, update.UnitWillRespawn.RespawnTime);
                }
                break;
            case OutgoingGameUpdate.Type.AbilityUsed:
                var abilityUser = GetUnit(update.AbilityUsed.SourcePlayerId, update.AbilityUsed.SourceUnitId);
                if (abilityUser != null) {
                    AbilityController abilityController = abilityUser.GetComponent<AbilityController>();
                    abilityController.ProcessAbilityUsed(update.AbilityUsed);
                }
                break;
            case OutgoingGameUpdate.Type.AbilityFinished:
                var abilityFinishedUser = GetUnit(update.AbilityFinished.PlayerId, update.AbilityFinished.UnitId);
                if (abilityFinishedUser != null) {
                    AbilityController abilityController = abilityFinishedUser.GetComponent<AbilityController>();
                    abilityController.ProcessAbilityFinished(update.AbilityFinished);
                }
                break;
            case OutgoingGameUpdate.Type.TeamScored:
                int oldScore = 0;
                // The winning score is always recorded, but TeamScoreChanged fires only when the
                // score differs from the stored one. A team's first report of 0 raises no event,
                // because a team with no entry already counts as 0.
                _maxScoreByTeam[update.TeamScored.TeamId] = update.TeamScored.MaxScore;
                if (_scoreByTeam.ContainsKey(update.TeamScored.TeamId)) {
                    oldScore = _scoreByTeam[update.TeamScored.TeamId];
                }
                if (oldScore != update.TeamScored.TeamScore) {
                    _scoreByTeam[update.TeamScored.TeamId] = update.TeamScored.TeamScore;
                    if (TeamScoreChanged != null) {
                        TeamScoreChanged.Invoke(update.TeamScored);
                    }
                }
                break;
            case OutgoingGameUpdate.Type.VisualFxAppliedUnit:
                {
                    _visualFxManager.ProcessVisualFxAppliedUnit(update.VisualFxAppliedUnit);
                }
                break;
            case OutgoingGameUpdate.Type.VisualFxAppliedLocation:
                {
                    _visualFxManager.ProcessVisualFxAppliedLocation(update.VisualFxAppliedLocation);
                }
                break;
            case OutgoingGameUpdate.Type.VisualFxRemoved:
                {
                    _visualFxManager.ProcessVisualFxRemoved(update.VisualFxRemoved);
                }
                break;
            case OutgoingGameUpdate.Type.ProjectileSpawnedFromUnToUn:
                {
                    _visualFxManager.ProcessProjectileSpawned(update.ProjectileSpawnedFromUnit);
                }
                break;
            case OutgoingGameUpdate.Type.ProjectileSpawnedFromTileToUn:
                {
                    _visualFxManager.ProcessProjectileSpawnedFromTile(update.ProjectSpawnedFromTile);
                }
                break;
            case OutgoingGameUpdate.Type.VisualFxMoved:
                {
                    _visualFxManager.ProcessVisualFxMoved(update.VisualFxMoved);
                }
                break;
            case OutgoingGameUpdate.Type.VisualFxAnimate:
                {
                    _visualFxManager.ProcessVisualFxAnimate(update.VisualFxAnimate);
                }
                break;
            case OutgoingGameUpdate.Type.EffectAppliedTile:
                {
                    // When TileAt gives no tile, the output is ignored. The first apply of an
                    // effect id creates a LogicEffect, attaches it to the tile, indexes it and
                    // raises EffectApplied. A repeat apply updates the existing effect and passes
                    // the update to the visual fx manager, without raising the event again.
                    Tile tile = Map.Instance.TileAt(update.EffectAppliedTile.Location);
                    if (tile != null) {
                        LogicEffect logicEffect = null;
                        if (_effectIdToLogicEffect.TryGetValue(update.EffectAppliedTile.EffectId, out logicEffect)) {
                            logicEffect.Set(update.EffectAppliedTile);
                            _visualFxManager.ProcessEffectAppliedTile(update.EffectAppliedTile);
                        } else {
                            logicEffect = new LogicEffect(update.EffectAppliedTile);
                            tile.AddEffectInstance(logicEffect);
                            _effectIdToLogicEffect.Add(logicEffect.InstanceId, logicEffect);
                            if (EffectApplied != null) {
                                EffectApplied(tile, logicEffect);
                            }
                        }
                    }
                }
                break;
            case OutgoingGameUpdate.Type.EffectAppliedUnit:
                {
                    // Same flow as tile effects, except that a repeat apply only updates the
                    // LogicEffect and does not notify the visual fx manager.
                    var unit = GetUnit(update.EffectAppliedUnit.PlayerId, update.EffectAppliedUnit.UnitId);
                    if (unit != null) {
                        LogicEffect logicEffect = null;
                        if (_effectIdToLogicEffect.TryGetValue(update.EffectAppliedUnit.EffectId, out logicEffect)) {
                            logicEffect.Set(update.EffectAppliedUnit);
                        } else {
                            logicEffect = new LogicEffect(update.EffectAppliedUnit);
                            unit.AddEffectInstance(logicEffect);
                            _effectIdToLogicEffect.Add(logicEffect.InstanceId, logicEffect);
                            if (EffectApplied != null) {
                                EffectApplied(unit, logicEffect);
                            }
                        }
                    }
                }
                break;
            case OutgoingGameUpdate.Type.EffectRemoved:
                {
                    // Unknown effect ids are ignored, so a second removal of the same id has no
                    // effect. The effect leaves the index before it is detached from its receiver
                    // and EffectRemoved is raised.
                    LogicEffect logicEffect = null;
                    if (_effectIdToLogicEffect.TryGetValue(update.EffectRemoved.EffectId, out logicEffect)) {
                        _effectIdToLogicEffect.Remove(update.EffectRemoved.EffectId);
                        ILogicEffectReceiver receiver = logicEffect.Receiver;
                        receiver.RemoveEffectInstance(logicEffect);
                        if (EffectRemoved != null) {
                            EffectRemoved(receiver, logicEffect);
                        }
                    }
                }
                break;
            case OutgoingGameUpdate.Type.TextEvent:
                TextFloat.Create(update.TextEvent);
                break;
            case OutgoingGameUpdate.Type.GameLoad:
                // The flag keeps a GameLoad inside the snapshot from replaying again, and while it
                // is set ProcessSpawnUnit keeps units already standing at their spawn location.
                // The camera's initial transform is updated once, after the whole snapshot.
                if (!_isProcessingGameLoad) {
                    _isProcessingGameLoad = true;
                    if (update.GameLoad.Updates != null) {
                        update.GameLoad.Updates.ForEach(snapshotUpdate => {
                            ProcessUpdate(snapshotUpdate);
                        });
                    }
                    _isProcessingGameLoad = false;

                    Camera.main.GetComponent<CameraController>().UpdateInitialTransform();
                }
                break;
            case OutgoingGameUpdate.Type.UnitAbilityChanged:
                {
                    Attributes unitAbilityChanged = GetUnit(update.UnitAbilityChanged.PlayerId, update.UnitAbilityChanged.UnitId);
                    if (unitAbilityChanged != null) {
                        unitAbilityChanged.ProcessAbilityChanged(update.UnitAbilityChanged);
                    }
                    break;
                }
        }
    }

    public void SendProgressUpdates() {
        // UI Logic will call this method as it loads new units.
        if (!IsLoaded) {
            StopCoroutine("DoSendProgressUpdates");
            StartCoroutine("DoSendProgressUpdates");
        }
    }

    protected virtual void Awake() {
        // Resets per-match state and pauses the game clock before any output can arrive. The clock
        // stays paused until a RunningLive state change.
        Instance = this;

        _deferredUpdates = new List<OutgoingGameUpdate>();
        _spawnedUnits = new Dictionary<int, List<Attributes>>();

        _loadMapOperation = null;

        _visualFxManager = new VisualFxManager();
        _effectIdToLogicEffect = new Dictionary<int, LogicEffect>();

        _gameState = GameStateChange.State.None;

        TimeManager.ResetGameClock();
        TimeManager.Paused = true;

        OpponentLoadProgress = MatchManager.Type == MatchManager.MatchType.PvP ? 0.0f : 1.0f;
    }

    // Use this for initialization
    protected virtual void Start() {
        // LoadGame runs as a coroutine. The frame handler subscribed here is removed again in
        // OnDestroy.
        StartCoroutine(LoadGame());
        TimeManager.Paused = true;
        GameSocket.FrameReceived += HandleFrameReceived;
    }

    // Update is called once per frame
    protected virtual void Update() {
        if (LocalGame != null) {
            try {
                // The local game receives the total seconds since it was created, not a per-frame
                // delta.
                LocalGame.Step(Time.time - _localGameStartTime);
            } catch (Exception) {

            }
        }

        OutgoingGameUpdate update;
        // Drains every available output each frame. The loop stops as soon as a processed state
        // change sets GameOver, and that case also clears the queue, so nothing queued behind it
        // is applied.
        while (_gameState != GameStateChange.State.GameOver && _updateQueue != null && (update = _updateQueue.ReadGameOutput()) != null) {
            ProcessUpdate(update);
        }
    }

    protected virtual void OnDestroy() {
        // Both subscriptions are undone here; MapChanged was added in HandleMapLoaded.
        GameSocket.FrameReceived -= HandleFrameReceived;
        if (Map.Instance != null) {
            Map.Instance.MapChanged -= HandleMapChanged;
        }
    }

    protected virtual void OnApplicationPause(bool isPaused) {
        // Pauses and resumes an active recording along with the application.
        if (Kamcord.IsRecording()) {
            if (isPaused) {
                Kamcord.Pause();
            } else {
                Kamcord.Resume();
            }
        }
    }

    private void HandleFrameReceived(ServerOutbound frame) {
        // Keeps the MatchRecorded payload from the TickManager module only while the game is not
        // over; other frames are ignored.
        if (frame.ApiModule == ServerOutbound.ApiModuleEnum.TickManager) {
            if (frame.TickManager.Response == TickManagerResponse.ResponseEnum.MatchRecorded) {
                if (_gameState == GameStateChange.State.GameOver) {
                    _matchRecordedResponse = null;
                } else {
                    _matchRecordedResponse = frame.TickManager.MatchRecorded;
                }
            }
        }
    }

    /// <summary>
    /// Creates the client unit for a spawn output. An existing unit with the same player and unit
    /// id is destroyed first, so a respawn replaces it. If no client stats exist for the unit name,
    /// the old unit is still removed and nothing is created.
    /// </summary>
    private void ProcessSpawnUnit(UnitSpawned update) {
        /* During a game load, the game will replay units. If we already have a unit where it needs to go (generated by RecordGameStateFromStartToFinish), then skip respawning it */
        if (_isProcessingGameLoad) {
            var currentUnit = GetUnit(update.PlayerId, update.UnitId);
            if (currentUnit != null && currentUnit.TilePosition == update.Location) {
                return;
            }
        }

        RemoveUnit(update.PlayerId, update.UnitId, true);

        var stats = ResourceManager.GetClientUnitStats(update.UnitName);
        if (stats == null) {
            return;
        }
        Attributes unit = Attributes.Create(update.PrefabId, stats);
        unit.PlayerId = update.PlayerId;
        unit.UnitId = update.UnitId;
        unit.gameObject.AddComponent<CharacterTinter>();

        // The unit is placed on the tile grid first, and then its transform is moved to that
        // tile's world position.
        Map.Instance.MoveUnit(unit, update.Location);
        unit.transform.position = Map.Instance.WorldPositionFromTile(unit.TilePositionF);

        // Faces the new unit along the dominant axis toward the map center. On a 20x10 map the
        // center is (10,5). A unit at (2,4) has toCenter (8,1); X dominates and is positive, so it
        // faces +X. Equal magnitudes fall to the Y branch, and a unit exactly at the center faces
        // -Z.
        Vector2i mapCenter = new Vector2i(Map.Instance.Size.X / 2, Map.Instance.Size.Y / 2);
        var toCenter = mapCenter - update.Location;
        if (Math.Abs(toCenter.X) > Math.Abs(toCenter.Y)) {
            if (toCenter.X > 0) {
                unit.transform.forward = new Vector3(1, 0, 0);
            } else {
                unit.transform.forward = new Vector3(-1, 0, 0);
            }
        } else {
            if (toCenter.Y > 0) {
                unit.transform.forward = new Vector3(0, 0, 1);
            } else {
                unit.transform.forward = new Vector3(0, 0, -1);
            }
        }
        
        List<Attributes> playerUnits;
        // A player's list is created on that player's first spawn.
        if (!_spawnedUnits.TryGetValue(update.PlayerId, out playerUnits)) {
            playerUnits = new List<Attributes>();
            _spawnedUnits.Add(update.PlayerId, playerUnits);
        }
        playerUnits.Add(unit);

        // These per-unit events are relayed through the model's own events, so listeners subscribe
        // once here instead of to each unit.
        unit.HealthChanged += HandleUnitHealthChanged;
        unit.EnergyChanged += HandleUnitEnergyChanged;
        unit.UnitIdle += HandleIdleUnit;

        if (UnitSpawned != null) {
            UnitSpawned(unit);
        }
    }

    private void ProcessGameStateChanged(GameStateChange update) {
        // A repeat of the current state does nothing. _gameState is assigned only after the
        // switch, so each case still sees the previous state.
        if (update.TargetState != _gameState) {
            switch (update.TargetState) {
                case GameStateChange.State.None:
                    
                    break;
                case GameStateChange.State.WaitingForPlayersToLoad:
                    TimeManager.Paused = true;
                    if (GameLoaded != null) {
                        GameLoaded();
                    }

                    MainGameSceneInfo sceneInfo = SceneManager.MainGameInfo;
                    if (sceneInfo != null) {
                        // Mission ids are checked before the scene type, so missions 1 and 2 start
                        // their tutorial managers whatever the scene type is. Battles start the
                        // countdown only when CountDownSeconds is not negative.
                        if (MatchManager.MissionId == "1") {
                            Campaign1TutorialManager.StartTutorial();
                        } else if (MatchManager.MissionId == "2") {
                            Campaign2TutorialManager.StartTutorial();
                        } else if (sceneInfo.IsBattle) {
                            if (update.CountDownSeconds >= 0) {
                                StartCountDown(update.CountDownSeconds);
                            }
                        } else if (sceneInfo.GameType == MainGameSceneInfo.Type.TutorialBattle) {
                            TutorialBattle1Manager.StartTutorial();
                        } else if (sceneInfo.GameType == MainGameSceneInfo.Type.AiVersusAi) {
                            StartOfflineGame();
                        }
                    }

                    break;
                case GameStateChange.State.WaitingForPlayersToConnect:
                    StopCoroutine("RunGameCountDown");
                    TimeManager.Paused = true;
                    break;
                case GameStateChange.State.RunningLive:
                    // The game clock is reset only when coming from a waiting state; resuming from
                    // Paused keeps the elapsed time.
                    if (_gameState == GameStateChange.State.WaitingForPlayersToLoad || _gameState == GameStateChange.State.WaitingForPlayersToConnect) {
                        TimeManager.ResetGameClock();
                    }

                    TimeManager.Paused = false;

                    if (GameStarted != null) {
                        GameStarted();
                    }

                    if (Preferences.PerformanceTestEnabled) {
                        gameObject.AddComponent<PerformanceRecorder>();
                    }

                    break;
                case GameStateChange.State.Paused:
                    TimeManager.Paused = true;
                    break;
                case GameStateChange.State.GameOver:
                    if (GameEnded != null) {
                        GameEnded(update);
                    }

                    if (_matchRecordedResponse != null) {
                        _matchRecordedResponse = null;
                    }

                    if (_updateQueue != null) {
                        _updateQueue.ClearQueue();
                    }

                    //If we've won or lost, clear out the selected character.
                    UIController.SelectedCharacter = null;

                    break;
            }

            _gameState = update.TargetState;
        }
    }

    /// <summary>
    /// Loads the map named by the scene's MapId in one of two ways. Maps with a scene load
    /// additively and finish later in WaitForMapLoad. Text maps are instantiated from the Map
    /// prefab, filled from text and finished at once through HandleMapLoaded.
    /// </summary>
    private void LoadMap() {
        _loadingScreenStartTime = Time.time;

        /* Fire Load started Event */
        if (GameLoading != null) {
            GameLoading();
        }
        
        MainGameSceneInfo sceneInfo = SceneManager.MainGameInfo;
        string mapAssetName = MapData.MapInfoFromId(sceneInfo.MapId).AssetName;
        ResourceManager.MapData mapData = ResourceManager.MapDataWithName(mapAssetName);
        bool loadedMapSuccessfully = false;

        if (mapData.HasScene) {
            loadedMapSuccessfully = false;
            StartCoroutine(WaitForMapLoad(Application.LoadLevelAdditiveAsync(mapData.Name)));
        } else {
            TextAsset mapTextAsset = ResourceManager.ResourceWithGuid<TextAsset>(mapData.TextGuid);
            GameObject mapGameObject = Instantiate(Resources.Load("MapThemes/Map")) as GameObject;
            if (mapGameObject != null) {
                Map map = mapGameObject.GetComponent<Map>();
                if (map != null && mapTextAsset != null) {
                    loadedMapSuccessfully = true;
                    map.LoadFromText(mapTextAsset.text);
                    _loadMapFromText = true;
                    HandleMapLoaded();
                }
            }
        }

        // Children of DynamicMapOnly are enabled only when the text path succeeded. On the scene
        // path loadedMapSuccessfully stays false, so they are deactivated.
        GameObject dynamicMapOnlyRootGameObject = GameObject.Find("DynamicMapOnly");
        if (dynamicMapOnlyRootGameObject != null) {
            Transform transform = dynamicMapOnlyRootGameObject.transform;
            for (int i = 0; i < transform.childCount; i++) {
                GameObject gameObject = transform.GetChild(i).gameObject;
                gameObject.SetActive(loadedMapSuccessfully);
            }
        }
    }

    /// <summary>
    /// Subscribes to map changes and runs one refresh. It then replays the deferred outputs in
    /// arrival order and empties the list.
    /// </summary>
    private void HandleMapLoaded() {
        Map.Instance.MapChanged += HandleMapChanged;

        HandleMapChanged();

        _deferredUpdates.ForEach(update => {
            ProcessUpdate(update);
        });

        _deferredUpdates.Clear();
    }

    /// <summary>
    /// Exposes the operation to LoadProgress and waits for it. Once the scene is in, it builds
    /// tiles from that scene and finishes the same way as the text path.
    /// </summary>
    private IEnumerator WaitForMapLoad(AsyncOperation mapLoadOperation) {
        _loadMapOperation = mapLoadOperation;
        yield return mapLoadOperation;
        Map.Instance.LoadTilesFromScene();
        HandleMapLoaded();
    }

    /// <summary>
    /// With destroy, the unit's UI and GameObject are destroyed and it leaves its player's list;
    /// otherwise it is only deactivated and stays in the list. In both cases it is removed from the
    /// map, and a selected unit is deselected first.
    /// </summary>
    private void RemoveUnit(int playerId, int unitIndex, bool destroy) {
        var unit = GetUnit(playerId, unitIndex);
        if (unit != null) {
            if (UIController.SelectedCharacter == unit.gameObject) {
                UIController.SelectedCharacter = null;
            }
            if (destroy) {
                UnitUIManager.Instance.DestroyUnitUI(unit);
                Destroy(unit.gameObject);
                var playerUnits = PlayerUnits(playerId);
                playerUnits.Remove(unit);
            } else {
                unit.gameObject.SetActive(false);
            }
            Map.Instance.RemoveUnit(unit);
        }
    }

    /// <summary>
    /// Runs on every map change. It invalidates the tile caches of every ability of every unit,
    /// then refreshes tile overlays and untinted tiles.
    /// </summary>
    private void HandleMapChanged() {
        foreach (var unit in Units()) {
            var abilities = unit.GetComponent<AbilityController>().Abilities;
            if (abilities != null) {
                foreach (var ability in abilities) {
                    if (ability != null) {
                        ability.InvalidateTileCaches();
                    }
                }
            }
        }

        ThisTileOverlayManager.UpdateTileOverlays(null);
        TintManager.UpdateUntintedTiles();
    }

    /// <summary>
    /// Raises GameCountingDown once per second, from countDownSeconds down to 0 inclusive; 3 gives
    /// 3, 2, 1, 0 over about four seconds. Offline games then start through StartOfflineGame.
    /// </summary>
    private IEnumerator RunGameCountDown(int countDownSeconds) {
        int seconds = countDownSeconds;
        while (seconds >= 0) {
            if (GameCountingDown != null) {
                GameCountingDown(seconds);
            }
            yield return new WaitForSeconds(1);
            seconds--;
        }

        if (SceneManager.MainGameInfo.IsOffline) {
            StartOfflineGame();
        }
    }

    private IEnumerator LoadGame() {
        // Returns at once without scene info or a map id. The yield resumes on the next frame
        // before loading begins. SecondsPerTick is set before LoadOfflineGame, which passes it to
        // Game.CreateGame.
        MainGameSceneInfo gameInfo = SceneManager.MainGameInfo;

        if (gameInfo == null || gameInfo.MapId == null) {
            yield break;
        }

        yield return null;

        LoadMap();

        TimeManager.SecondsPerTick = gameInfo.SecondsPerTick;
        if (gameInfo.IsOffline) {
            LoadOfflineGame(gameInfo);
        } else {
            _updateQueue = GameSocket.GameUpdates;
        }

        SendProgressUpdates();
    }

    /// <summary>
    /// Fills the game and AI databases from Resources, then builds a local Game that writes outputs
    /// to a new ClientGameUpdateQueue. Unit stat files are loaded once per asset name. The
    /// duplicate exceptions are caught and not rethrown, but the try block ends where one is
    /// thrown, so the loads after that point in it do not run.
    /// </summary>
    private void LoadOfflineGame(MainGameSceneInfo info) {
        var teams = info.CreateSinglePlayerTeams();

        try {
            TextAsset mapTextAsset = Resources.Load(String.Format("Maps/{0}", info.MapId)) as TextAsset;
            GameDatabase.Instance.LoadMapData(info.MapId, mapTextAsset.text);

            UnityEngine.Object[] unitStatsImports = Resources.LoadAll("Stats/UnitStats", typeof(TextAsset));
            var keys = new HashSet<string>();
            foreach (var unitStats in unitStatsImports) {
                var unitStatsTextAsset = unitStats as TextAsset;
                if (!keys.Contains(unitStatsTextAsset.name)) {
                    keys.Add(unitStatsTextAsset.name);
                    GameDatabase.Instance.LoadObjectData(new StringReader(unitStatsTextAsset.text));
                }
            }
            TextAsset globalConfigTextAsset = Resources.Load("Stats/GlobalConfig") as TextAsset;
            GameDatabase.Instance.LoadGlobalConfig(new StringReader(globalConfigTextAsset.text));

            TextAsset campaginUnitStatsTextAsset = Resources.Load("Stats/CampaignUnitStats") as TextAsset;
            GameDatabase.Instance.LoadObjectData(new StringReader(campaginUnitStatsTextAsset.text));

            TextAsset aiUnitStatsTextAsset = Resources.Load("Stats/AiUnitStats") as TextAsset;
            AiDatabase.Instance.LoadAiUnitStats(new StringReader(aiUnitStatsTextAsset.text));

            TextAsset aiConfigTextAsset = Resources.Load("Stats/AiConfig") as TextAsset;
            AiDatabase.Instance.LoadAiConfig(new StringReader(aiConfigTextAsset.text));
        } catch (Exception exc) {
            if (exc is GameDatabase.DuplicateMapException || exc is GameDatabase.DuplicateStatsException || exc is AiDatabase.DuplicateStatsException) {
                /* These are thrown by GameDatabase.LoadGlobalConfig if a campaign level is loaded into the database multiple times.
                 * We're not going to worry about this, since the content needed for the level shouldn't have changed. */
            } else {
                throw;
            }
        }

        // In both modes the win threshold is KillsToWin; only the mode type differs between
        // tutorial and deathmatch.
        var randSeed = info.SinglePlayerRandomSeed;
        var countdown = info.OfflineCountdownSeconds;

        var start = new Start();
        var gameModeType = new GameMode();
        start.GameMode = gameModeType;
        start.MatchId = "0";
        start.MapName = info.MapId;
        start.Teams = teams;
        start.RandomSeed = (uint)randSeed;

        if (info.IsTutorial) {
            gameModeType.type = GameMode.Type.Tutorial;
            gameModeType.Tutorial = new TutorialGameMode();
            gameModeType.Tutorial.WinningScore = (uint)info.KillsToWin;
        } else {
            gameModeType.type = GameMode.Type.Deathmatch;
            gameModeType.Deathmatch = new DeathmatchGameMode();
            gameModeType.Deathmatch.WinningScore = (uint)info.KillsToWin;
        }

        _updateQueue = new ClientGameUpdateQueue(true);

        Logging.ConfigureLogging(new LogicLoggingQueue());

        LocalGame = Game.CreateGame(start, 30, _updateQueue, TimeManager.SecondsPerTick, countdown);
        // Taken right after creation, so the first Update steps the game with the time elapsed
        // since this point.
        _localGameStartTime = Time.time;
    }

    /// <summary>
    /// While not loaded, samples LoadProgress once per second and reports it only if it changed
    /// since the previous sample. Offline, the same value is also reported under the opponent's id,
    /// so both sides show progress.
    /// </summary>
    private IEnumerator DoSendProgressUpdates() {
        MainGameSceneInfo info = SceneManager.MainGameInfo;

        float previousProgress = 0.0f;
        while (!IsLoaded) {
            var currentProgress = LoadProgress;
            if (previousProgress != currentProgress) {
                var update = new LoadProgress();
                update.PlayerId = info.PlayerId;
                update.Progress = currentProgress;

                QueueUpdate(IncomingGameUpdate.Type.ReportLoadProgress, update);
                if (info != null && info.IsOffline) {
                    update = new LoadProgress();
                    update.PlayerId = info.OpponentId;
                    update.Progress = currentProgress;
                    QueueUpdate(IncomingGameUpdate.Type.ReportLoadProgress, update);
                }
            }
            previousProgress = currentProgress;
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Relays the change, then derives the previous value as newValue - delta. UnitDied fires only
    /// on the change that takes a living unit to dead. Example: health dropping from 10 by a delta
    /// of -10 gives oldValue 10, so the now dead unit raises it; a later hit with old value 0 does
    /// not.
    /// </summary>
    private void HandleUnitHealthChanged(Attributes unit, float delta, float newValue) {
        if (UnitHealthChanged != null) {
            UnitHealthChanged(unit, delta, newValue);
        }
        
        var oldValue = newValue - delta;
        if (oldValue > 0 && unit.IsDead) {
            if (UnitDied != null) {
                UnitDied(unit);
            }
        }
    }

    private void HandleUnitEnergyChanged(Attributes unit, float delta, float newValue) {
        // Plain relay; nothing is raised when no listener is attached.
        if (UnitEnergyChanged != null) {
            UnitEnergyChanged(unit, delta, newValue);
        }
    }

    private void HandleIdleUnit(Attributes unit) {
        if (UnitIdle != null) {
            UnitIdle(unit);
        }
    }
}
