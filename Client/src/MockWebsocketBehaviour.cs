/*
 * Simulates a server connection locally: binary requests are parsed as ServerInbound and answered
 * with canned ServerOutbound replies. Coroutines serialize those replies and pass them to
 * HandleSocketMessage after a delay, but only if the socket is still OPEN by then. A match request
 * builds a local Game that shares a ClientGameUpdateQueue with this class, and Update steps that
 * game and sends each output as a referee frame. Coroutines move _status through CONNECTING, OPEN,
 * CLOSING and CLOSED, while public flags and Simulate methods inject self or opponent disconnects
 * and reconnects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using TickApi;
using TickLogic;
using TickShared;
using UnityEngine;
using WebSocketSharp;
using WebSocketSharp.Net;
using WebSocketSharp.Server;
using TextAsset = UnityEngine.TextAsset;
using TimeSpan = System.TimeSpan;
using WaitForSeconds = UnityEngine.WaitForSeconds;

public class MockWebsocketBehaviour : WebSocketBehaviour
{
	/// <summary>
	/// The local player is always id 1 and the opponent id 2; kMatchId tags the game's Start, every
	/// wrapped update and the match-recorded reply.
	/// </summary>
	private const int kSelfPlayerId = 1;
	private const int kOpponentPlayerId = 2;
	private const string kMatchId = "1";
	/// <summary>
	/// Default delay in seconds for replies, pongs, opening the socket and a normal close; a reply
	/// scheduled at time t arrives no earlier than t + 0.03.
	/// </summary>
	private const float kDefaultLatency = 0.03f;

	/// <summary>
	/// One-shot triggers, each cleared when it fires: the match-found pair is checked once the game
	/// is built, and the game-ready and game-started pairs are checked when Update sees the Ready
	/// or Running state.
	/// </summary>
	public bool DisconnectOnNextMatchFound;
	public bool DisconnectOnNextGameReady;
	public bool DisconnectOnNextGameStarted;
	public bool OpponentDisconnectOnNextMatchFound;
	public bool OpponentDisconnectOnNextGameReady;
	public bool OpponentDisconnectOnNextGameStarted;

	/// <summary>
	/// How long a self disconnect keeps AttemptConnection from opening the socket; Awake sets it to
	/// 5 seconds.
	/// </summary>
	public float ReconnectAfterSeconds;
	/// <summary>
	/// Delay before the opponent's reconnect is reported to the game; when the opponent returns
	/// without game state, its load progress follows 3 seconds after that.
	/// </summary>
	public float OpponentReconnectAfterSeconds;
	public bool OpponentReconnectWithGameState;

	private WsState _status;
	/// <summary>
	/// Guards AttemptConnection against starting a second loop while one is retrying;
	/// DoConnectForDuration also sets it and clears it once the socket opens.
	/// </summary>
	private bool _isAttemptingConnection;

	/// <summary>
	/// Created 2 seconds after a match request and set to null once the game is decided; Update
	/// steps it by the seconds elapsed since _simulatedGameStartTime.
	/// </summary>
	private Game _simulatedGame;
	/// <summary>
	/// Passed to Game.CreateGame; this class writes player inputs and connection reports into it
	/// with WriteInput and drains the game's output with ReadGameOutput in Update.
	/// </summary>
	private ClientGameUpdateQueue _updateQueue;
	private float _simulatedGameStartTime;

	private bool _isSimulatingDisconnectionPeriod;
	/// <summary>
	/// Cleared by an opponent disconnect report and set by a reconnect report; a pending opponent
	/// load report is dropped while it is false.
	/// </summary>
	private bool _opponentConnected;

	public override bool IsAttemptingConnection
	{
		get
		{
			return _isAttemptingConnection;
		}
	}

	public override bool IsConnected
	{
		get
		{
			return _status == WsState.OPEN;
		}
	}

	public override WsState Status
	{
		get
		{
			return _status;
		}
	}

	public override void ConnectToHost(string host)
	{
		Connect();
	}

	public override void Connect()
	{
		// AttemptConnection opens the socket after kDefaultLatency unless an outage is in
		// progress, and retries every 10 seconds while the socket stays closed.
		StartCoroutine(AttemptConnection());
	}

	public override void Close()
	{
		// A normal close after kDefaultLatency; the close coroutine also reports the local player
		// as disconnected to the game, if one exists.
		CloseForDuration(kDefaultLatency, CloseStatusCode.NORMAL);
	}

	public override void Send(string message)
	{
		if (Status != WsState.OPEN)
		{
			return;
		}

		UpdateActivityTime();
	}

	public override void Send(byte[] data)
	{
		if (Status != WsState.OPEN)
		{
			return;
		}

		UpdateActivityTime();

		// Each request is routed by ApiModule to a handler that may schedule a reply; IAP,
		// campaign and config requests are accepted silently and an unknown module throws.
		ServerInbound deserializedData = ServerInbound.Deserialize(data);
		switch (deserializedData.ApiModule)
		{
			case ServerInbound.ApiModuleEnum.TickReferee:
			{
				MockRefereeResponse(deserializedData);
				break;
			}
			case ServerInbound.ApiModuleEnum.TickManager:
			{
				MockManagerResponse(deserializedData);
				break;
			}
			case ServerInbound.ApiModuleEnum.MmppUser:
			{
				MockMmppUserResponse(deserializedData);
				break;
			}
			case ServerInbound.ApiModuleEnum.TickMatchmaker:
			{
				MockMatchmakerResponse(deserializedData);
				break;
			}
			case ServerInbound.ApiModuleEnum.TickIap:
			case ServerInbound.ApiModuleEnum.TickCampaign:
			case ServerInbound.ApiModuleEnum.TickConfig:
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	public override void SendPing()
	{
		// The stopwatch restarts before the pong is scheduled; the pong then reaches
		// HandleSocketMessage about kDefaultLatency later, and only if the socket is still
		// connected.
		_pingRoundTripStopwatch.Reset();
		_pingRoundTripStopwatch.Start();

		UpdateActivityTime();

		var pongArgs = new MessageEventArgs(Opcode.PONG, null);

		OutputAfterDelay(pongArgs, kDefaultLatency);
	}

	public void SimulateSelfDisconnect()
	{
		SimulateDisconnectionForDuration(ReconnectAfterSeconds);
	}

	public void SimulateReconnect()
	{
		// Clearing the outage flag first lets the connect loop open the socket on its next pass
		// instead of waiting out the outage.
		_isSimulatingDisconnectionPeriod = false;
		Connect();
	}

	public void SimulateOpponentDisconnect()
	{
		// The disconnect is reported at once and the reconnect after
		// OpponentReconnectAfterSeconds; with the default 5 seconds and no game state, the
		// opponent's load progress follows at 8 seconds.
		ReportPlayerDisconnectAfterDelay(kOpponentPlayerId, 0.0f);
		ReportPlayerReconnectAfterDelay(kOpponentPlayerId, OpponentReconnectWithGameState, OpponentReconnectAfterSeconds);

		if (!OpponentReconnectWithGameState)
		{
			// give the opponent some time to load
			ReportOpponentLoadProgressAfterDelay(OpponentReconnectAfterSeconds + 3.0f);
		}
	}

	public void SimulateOpponentReconnect()
	{
		ReportPlayerReconnectAfterDelay(kOpponentPlayerId, OpponentReconnectWithGameState, 0.0f);
	}

	protected override void Awake()
	{
		base.Awake();

		// The opponent starts connected and no outage is in progress; both reconnect delays are
		// then reset to 5 seconds, replacing any value set before Awake.
		_isSimulatingDisconnectionPeriod = false;
		_opponentConnected = true;

		ReconnectAfterSeconds = 5.0f;
		OpponentReconnectAfterSeconds = 5.0f;
	}

	protected override void Update()
	{
		base.Update();

		if (_simulatedGame == null)
		{
			return;
		}

		try
		{
			// Step receives total seconds since the game was created, not the frame's delta.
			_simulatedGame.Step(Time.time - _simulatedGameStartTime);
		}
		catch (Exception)
		{
			// Swallow the exception
		}

		OutgoingGameUpdate outgoingUpdate = null;

		// Reads every pending output; _updateQueue is rechecked on each pass because EndMockGame,
		// reached on a Decided state, sets it to null inside this loop.
		while (_updateQueue != null && (outgoingUpdate = _updateQueue.ReadGameOutput()) != null)
		{
			// Outputs are consumed even while disconnected so the state handling below still runs,
			// but the frame is sent only when connected.
			if (IsConnected)
			{
				OutputMessageAfterDelay(CreateServerOutboundGameUpdate(CreateWrappedOutgoing(outgoingUpdate)), kDefaultLatency);
			}

			if (outgoingUpdate.type == OutgoingGameUpdate.Type.GameStateChanged)
			{
				switch (outgoingUpdate.GameStateChanged.TargetState)
				{
					case GameStateChange.State.Decided:
						EndMockGame(outgoingUpdate.GameStateChanged);
						break;
					case GameStateChange.State.Ready:
						if (DisconnectOnNextGameReady)
						{
							DisconnectOnNextGameReady = false;
							SimulateDisconnectionForDuration(ReconnectAfterSeconds);
						}
						if (OpponentDisconnectOnNextGameReady)
						{
							OpponentDisconnectOnNextGameReady = false;
							SimulateOpponentDisconnect();
						}
						break;
					case GameStateChange.State.Running:
						if (DisconnectOnNextGameStarted)
						{
							DisconnectOnNextGameStarted = false;
							SimulateDisconnectionForDuration(ReconnectAfterSeconds);
						}
						if (OpponentDisconnectOnNextGameStarted)
						{
							OpponentDisconnectOnNextGameStarted = false;
							SimulateOpponentDisconnect();
						}
						break;
				}
			}
		}
	}

	private void InitializeMockGameAfterDelay(float delay)
	{
		StartCoroutine(DoInitializeMockGameAfterDelay(delay));
	}

	private IEnumerator DoInitializeMockGameAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);

		// The queue is created before the game so CreateGame and this class hold the same
		// instance.
		_updateQueue = new ClientGameUpdateQueue(true);

		var user = MainGameSceneInfo.CreatePlayer((uint)kSelfPlayerId, Preferences.Username, Utility.CreateStartingUnitsFromInventoryUnits(CreateMockUnits()), false);
		var adversary = MainGameSceneInfo.CreatePlayer((uint)kOpponentPlayerId, "Mocker Ai", Utility.CreateStartingUnitsFromInventoryUnits(CreateMockUnits()), true);
		var sceneInfo = new MainGameSceneInfo(user, adversary, "DM003", MainGameSceneInfo.Type.Battle, DeathmatchGame.kDefaultKillsToWin, false);
		try
		{
			var mapAsset = Resources.Load(string.Format("Maps/{0}", sceneInfo.MapId)) as TextAsset;
			GameDatabase.Instance.LoadMapData(sceneInfo.MapId, mapAsset.text);

			var statFiles = Resources.LoadAll("Stats/UnitStats", typeof(TextAsset));
			// Stat assets are de-duplicated by name, so only the first asset with a given name is
			// passed to LoadObjectData.
			var loadedStats = new HashSet<string>();
			foreach (var file in statFiles)
			{
				var statsAsset = file as TextAsset;
				if (!loadedStats.Contains(statsAsset.name))
				{
					loadedStats.Add(statsAsset.name);
					GameDatabase.Instance.LoadObjectData(new System.IO.StringReader(statsAsset.text));
				}
			}

			var globalConfig = Resources.Load("Stats/GlobalConfig") as TextAsset;
			GameDatabase.Instance.LoadGlobalConfig(new System.IO.StringReader(globalConfig.text));

			var aiStats = Resources.Load("Stats/AiUnitStats") as TextAsset;
			AiDatabase.Instance.LoadAiUnitStats(new System.IO.StringReader(aiStats.text));

			var aiConfig = Resources.Load("Stats/AiConfig") as TextAsset;
			AiDatabase.Instance.LoadAiConfig(new System.IO.StringReader(aiConfig.text));
		}
		catch (Exception exception)
		{
			// The databases may already hold this data from an earlier match; only their duplicate
			// exceptions are ignored and any other exception is rethrown.
			if (!(exception is GameDatabase.DuplicateMapException) &&
			    !(exception is GameDatabase.DuplicateStatsException) &&
			    !(exception is AiDatabase.DuplicateStatsException))
			{
				throw;
			}
		}

		var start = new TickShared.Start();
		start.GameMode = new TickShared.GameMode();
		start.GameMode.type = TickShared.GameMode.Type.Deathmatch;
		start.GameMode.Deathmatch = new DeathmatchGameMode();
		start.GameMode.Deathmatch.WinningScore = 8;
		start.Teams = sceneInfo.CreateSinglePlayerTeams();
		start.MapName = sceneInfo.MapId;
		start.MatchId = kMatchId;

		start.RandomSeed = 0;

		// Create the game
		const int desiredGameFramesPerSecond = 30;
		// The game runs at 30 frames per second with the default tick length and countdown, and
		// its creation time becomes the base for Update's elapsed time.
		_simulatedGame = Game.CreateGame(start, desiredGameFramesPerSecond, _updateQueue, Game.kDefaultSecondsPerTick, Game.kDefaultCountdownSeconds);
		_simulatedGameStartTime = Time.time;

		// These triggers fire only after the game and queue exist, so the disconnect and reconnect
		// reports they schedule reach the game.
		if (OpponentDisconnectOnNextMatchFound)
		{
			OpponentDisconnectOnNextMatchFound = false;
			SimulateOpponentDisconnect();
		}

		if (DisconnectOnNextMatchFound)
		{
			DisconnectOnNextMatchFound = false;
			SimulateDisconnectionForDuration(ReconnectAfterSeconds);
		}
	}

	private void EndMockGame(GameStateChange gameStateChange)
	{
		var recordedResponse = new MatchRecordedResponse();
		// Win if player 1 is among VictorPlayerIds, otherwise Loss; a decision with no victors
		// counts as a loss.
		var matchResult = gameStateChange.VictorPlayerIds.Contains(kSelfPlayerId)
			? MatchRecordedResponse.ResultEnum.Win
			: MatchRecordedResponse.ResultEnum.Loss;
		recordedResponse.Award = 1337;
		recordedResponse.Result = matchResult;
		recordedResponse.MatchId = kMatchId;
		recordedResponse.MissionResult = null;

		var gameOverMessage = new ServerOutbound();
		gameOverMessage.ApiModule = ServerOutbound.ApiModuleEnum.TickManager;
		gameOverMessage.TickManager = new TickManagerResponse();
		gameOverMessage.TickManager.Response = TickManagerResponse.ResponseEnum.MatchRecorded;
		gameOverMessage.TickManager.MatchRecorded = recordedResponse;

		OutputMessageAfterDelay(gameOverMessage, kDefaultLatency);

		// Clearing both stops Update from stepping; a later match request builds a new game and
		// queue.
		_simulatedGame = null;
		_updateQueue = null;
	}

	private void MockRefereeResponse(ServerInbound message)
	{
		switch (message.TickReferee.Function)
		{
			case TickReferee.FunctionEnum.IncomingGameUpdate:
			{
				// The client's update is wrapped as coming from player 1 and fed to the game;
				// other referee functions are ignored.
				var update = IncomingGameUpdate.Deserialize(message.TickReferee.IncomingGameUpdate);
				var wrappedUpdate = new WrappedIncomingGameUpdate();
				wrappedUpdate.MatchId = kMatchId;
				wrappedUpdate.PlayerId = kSelfPlayerId;
				wrappedUpdate.Updates = new List<IncomingGameUpdate>{update};
				_updateQueue.WriteInput(wrappedUpdate);

				// A load progress report from the client schedules the opponent's complete load
				// report 3 seconds later.
				if (update.type == IncomingGameUpdate.Type.ReportLoadProgress)
				{
					ReportOpponentLoadProgressAfterDelay(3.0f);
				}
				break;
			}
		}
	}

	private void MockManagerResponse(ServerInbound message)
	{
		var response = new ServerOutbound();
		response.ApiModule = ServerOutbound.ApiModuleEnum.TickManager;
		response.TickManager = new TickManagerResponse();

		// Unit edits get no reply; inventory returns the six mock units, stats return fixed point
		// values with empty record objects, and any other function throws.
		switch (message.TickManager.Function)
		{
			case TickManager.FunctionEnum.AddUnit:
			case TickManager.FunctionEnum.RemoveUnit:
			case TickManager.FunctionEnum.UpgradeUnit:
				// Ignore
				break;
			case TickManager.FunctionEnum.RetrieveInventory:
				response.TickManager.Response = TickManagerResponse.ResponseEnum.RetrieveInventory;
				response.TickManager.RetrieveInventory = new RetrieveInventoryResponse();
				response.TickManager.RetrieveInventory.Units = CreateMockUnits();
				OutputMessageAfterDelay(response);
				break;
			case TickManager.FunctionEnum.RetrieveStats:
				response.TickManager.Response = TickManagerResponse.ResponseEnum.RetrieveStats;
				response.TickManager.RetrieveStats = new RetrieveStatsResponse();
				response.TickManager.RetrieveStats.Bp = 1337;
				response.TickManager.RetrieveStats.Qp = 7331;
				response.TickManager.RetrieveStats.Pvp = new WinLossDraw();
				response.TickManager.RetrieveStats.Ai = new WinLossDraw();
				response.TickManager.RetrieveStats.Campaign = new WinLossDraw();
				response.TickManager.RetrieveStats.TournamentPoints = new TournamentPoints();
				response.TickManager.RetrieveStats.Elo = new UserElo();
				OutputMessageAfterDelay(response);
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	private void MockMatchmakerResponse(ServerInbound message)
	{
		switch (message.TickMatchmaker.Function)
		{
			case TickMatchmaker.FunctionEnum.RequestMatch:
				var matchFound = new ServerOutbound();
				matchFound.ApiModule = ServerOutbound.ApiModuleEnum.TickMatchmaker;
				matchFound.TickMatchmaker = new TickMatchmakerResponse();
				matchFound.TickMatchmaker.Response = TickMatchmakerResponse.ResponseEnum.RequestMatch;
				matchFound.TickMatchmaker.RequestMatch = new RequestMatchResponse();
				// Matchmaking always succeeds: the reply goes out after kDefaultLatency and the
				// game is built 2 seconds later, whether or not the reply was delivered.
				matchFound.TickMatchmaker.RequestMatch.Result = true;
				OutputMessageAfterDelay(matchFound);

				InitializeMockGameAfterDelay(2.0f);
				break;
			case TickMatchmaker.FunctionEnum.CancelMatch:
				// Ignore
				break;
		}
	}

	private void MockMmppUserResponse(ServerInbound message)
	{
		var response = new ServerOutbound();
		response.ApiModule = ServerOutbound.ApiModuleEnum.MmppUser;
		response.MmppUser = new MmppUserResponse();

		switch (message.MmppUser.Function)
		{
			case MmppUser.FunctionEnum.UserExists:
				response.MmppUser.Response = MmppUserResponse.ResponseEnum.UserExists;
				response.MmppUser.UserExists = new UserExistsResponse();
				response.MmppUser.UserExists.Result = true;
				response.MmppUser.UserExists.Username = message.MmppUser.UserExists.Username;
				OutputMessageAfterDelay(response);
				break;
			case MmppUser.FunctionEnum.UserCreate:
				// Ignore
				break;
			case MmppUser.FunctionEnum.UserAuth:
				if (_simulatedGame != null)
				{
					// HasGameState is true only when the requested match id equals the running
					// game's; the reconnect report follows 0.8 seconds later.
					var reconnect = message.MmppUser.UserAuth.MatchId == _simulatedGame.MatchId;
					ReportPlayerReconnectAfterDelay(kSelfPlayerId, reconnect, 0.8f);
				}

				response.MmppUser.Response = MmppUserResponse.ResponseEnum.UserAuth;
				response.MmppUser.UserAuth = new UserAuthResponse();
				response.MmppUser.UserAuth.Result = true;
				OutputMessageAfterDelay(response);
				break;
			case MmppUser.FunctionEnum.ResetPassword:
			case MmppUser.FunctionEnum.EmailVerify:
				// Ignore
				break;
			case MmppUser.FunctionEnum.GetToken:
				response.MmppUser.Response = MmppUserResponse.ResponseEnum.GetToken;
				response.MmppUser.GetToken = new GetTokenResponse();
				response.MmppUser.GetToken.Token = "mockertoken";
				OutputMessageAfterDelay(response);
				break;
			case MmppUser.FunctionEnum.EmailAvailable:
			case MmppUser.FunctionEnum.AbTestGroup:
			case MmppUser.FunctionEnum.RetrieveAlerts:
				// Ignore
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	private IEnumerator AttemptConnection()
	{
		if (_isAttemptingConnection)
		{
			yield break;
		}
		_isAttemptingConnection = true;

		// Each pass starts a connect unless an outage is in progress, waits 5 seconds, and if the
		// socket is still closed raises a timeout and waits 5 more. If Connect is called as a
		// 5-second outage begins, the first pass is skipped, a timeout is raised at 5 s, and the
		// socket opens at about 10.03 s.
		while (_status != WsState.OPEN)
		{
			if (!_isSimulatingDisconnectionPeriod)
			{
				ConnectForDuration(kDefaultLatency);
			}

			yield return new WaitForSeconds(5.0f);

			if (_status != WsState.OPEN)
			{
				RaiseConnectTimedOut();
				yield return new WaitForSeconds(5.0f);
			}
		}

		_isAttemptingConnection = false;
	}

	private void OutputMessageAfterDelay(ServerOutbound message, float delay = kDefaultLatency)
	{
		StartCoroutine(DoOutputMessageAfterDelay(message, delay));
	}

	/// <summary>
	/// The message is serialized only when the delay ends, and it is dropped if the socket is no
	/// longer OPEN.
	/// </summary>
	private IEnumerator DoOutputMessageAfterDelay(ServerOutbound message, float delay)
	{
		yield return new WaitForSeconds(delay);

		if (IsConnected)
		{
			var data = ServerOutbound.SerializeToBytes(message);
			var args = new MessageEventArgs(Opcode.BINARY, new PayloadData(data));
			HandleSocketMessage(null, args);
		}
	}

	private void ConnectForDuration(float duration)
	{
		StartCoroutine(DoConnectForDuration(duration));
	}

	private IEnumerator DoConnectForDuration(float duration)
	{
		// Holds CONNECTING for the given duration, then sets OPEN and calls HandleSocketOpen with
		// null arguments.
		_isAttemptingConnection = true;
		_status = WsState.CONNECTING;

		yield return new WaitForSeconds(duration);

		_status = WsState.OPEN;
		_isAttemptingConnection = false;
		HandleSocketOpen(null, null);
	}

	private void CloseForDuration(float closeDuration, CloseStatusCode closeCode)
	{
		StartCoroutine(DoCloseForDuration(closeDuration, closeCode));
	}

	private IEnumerator DoCloseForDuration(float delay, CloseStatusCode closeCode)
	{
		// CLOSING is set at once, so IsConnected turns false and any reply due during the close
		// delay is dropped.
		_status = WsState.CLOSING;

		yield return new WaitForSeconds(delay);

		// The close code is encoded as two big-endian bytes, the layout of a WebSocket close
		// frame's status code.
		var rawData = ((ushort) closeCode).ToBytes(ByteOrder.BIG);
		var closeArgs = new CloseEventArgs(new PayloadData(rawData));

		_status = WsState.CLOSED;
		HandleSocketClose(null, closeArgs);

		// After the close handler runs, the local player's disconnect is reported to the game with
		// zero delay, if a game exists.
		ReportPlayerDisconnectAfterDelay(kSelfPlayerId, 0.0f);
	}

	private void OutputAfterDelay(MessageEventArgs args, float delay = kDefaultLatency)
	{
		StartCoroutine(DoOutputAfterDelay(args, delay));
	}

	private IEnumerator DoOutputAfterDelay(MessageEventArgs args, float delay)
	{
		yield return new WaitForSeconds(delay);

		if (IsConnected)
		{
			HandleSocketMessage(null, args);
		}
	}

	private void ReportPlayerDisconnectAfterDelay(int playerId, float delay)
	{
		StartCoroutine(DoReportPlayerDisconnectAfterDelay(playerId, delay));
	}

	private IEnumerator DoReportPlayerDisconnectAfterDelay(int playerId, float delay)
	{
		yield return new WaitForSeconds(delay);

		if (playerId == kOpponentPlayerId)
		{
			_opponentConnected = false;
		}

		if (_updateQueue != null)
		{
			var update = new IncomingGameUpdate();
			update.type = IncomingGameUpdate.Type.ReportPlayerDisconnect;
			update.ReportPlayerDisconnect = new ReportPlayerDisconnect();
			update.ReportPlayerDisconnect.PlayerId = playerId;

			var wrappedIncoming = new WrappedIncomingGameUpdate();
			wrappedIncoming.MatchId = kMatchId;
			// The wrapper carries player id 0, not either player's id; the affected player is
			// named inside the update.
			wrappedIncoming.PlayerId = 0;
			wrappedIncoming.Updates = new List<IncomingGameUpdate>();
			wrappedIncoming.Updates.Add(update);

			_updateQueue.WriteInput(wrappedIncoming);
		}
	}

	private void ReportPlayerReconnectAfterDelay(int playerId, bool hasGameState, float delay)
	{
		StartCoroutine(DoReportPlayerReconnectAfterDelay(playerId, hasGameState, delay));
	}

	private IEnumerator DoReportPlayerReconnectAfterDelay(int playerId, bool hasGameState, float delay)
	{
		yield return new WaitForSeconds(delay);

		if (playerId == kOpponentPlayerId)
		{
			_opponentConnected = true;
		}

		if (_updateQueue != null)
		{
			var update = new IncomingGameUpdate();
			update.type = IncomingGameUpdate.Type.ReportPlayerReconnect;
			update.ReportPlayerReconnect = new ReportPlayerReconnect();
			update.ReportPlayerReconnect.PlayerId = playerId;
			update.ReportPlayerReconnect.HasGameState = hasGameState;

			var wrappedIncoming = new WrappedIncomingGameUpdate();
			wrappedIncoming.MatchId = kMatchId;
			wrappedIncoming.PlayerId = 0;
			wrappedIncoming.Updates = new List<IncomingGameUpdate>();
			wrappedIncoming.Updates.Add(update);

			_updateQueue.WriteInput(wrappedIncoming);
		}
	}

	private void SimulateDisconnectionForDuration(float durationSeconds)
	{
		// The close completes after 0.01 seconds while the outage flag holds for durationSeconds;
		// the flag is set before StartCoroutine returns, because a coroutine runs to its first
		// yield immediately.
		CloseForDuration(0.01f, CloseStatusCode.ABNORMAL);
		StartCoroutine(DoSimulateDisconnectionForPeriod(durationSeconds));
	}

	private IEnumerator DoSimulateDisconnectionForPeriod(float seconds)
	{
		_isSimulatingDisconnectionPeriod = true;

		yield return new WaitForSeconds(seconds);

		_isSimulatingDisconnectionPeriod = false;
	}

	private void ReportOpponentLoadProgressAfterDelay(float delay)
	{
		StartCoroutine(DoReportOpponentLoadProgressAfterDelay(delay));
	}

	private IEnumerator DoReportOpponentLoadProgressAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);

		// Skipped if the opponent disconnected again before the delay ended.
		if (!_opponentConnected)
		{
			yield break;
		}

		var reportLoad = new IncomingGameUpdate();
		reportLoad.type = IncomingGameUpdate.Type.ReportLoadProgress;
		reportLoad.ReportLoadProgress = new LoadProgress();
		reportLoad.ReportLoadProgress.PlayerId = kOpponentPlayerId;
		reportLoad.ReportLoadProgress.Progress = 1.0f;

		var wrappedReportLoad = new WrappedIncomingGameUpdate();
		wrappedReportLoad.MatchId = kMatchId;
		wrappedReportLoad.PlayerId = kOpponentPlayerId;
		wrappedReportLoad.Updates = new List<IncomingGameUpdate>{reportLoad};
		_updateQueue.WriteInput(wrappedReportLoad);
	}

	private List<TickApi.Unit> CreateMockUnits()
	{
		var unitTypes = new[] {"squire", "tinker", "ghoul", "vagabond", "apprentice", "wilder"};
		var units = new List<TickApi.Unit>(Array.ConvertAll (unitTypes, new Converter<string, TickApi.Unit>((unitName)=>{
			return new TickApi.Unit() {UnitId = unitName};
		})));
		return units;
	}

	private ServerOutbound CreateServerOutboundGameUpdate(WrappedOutgoingGameUpdate wrappedOutgoing)
	{
		var serverOutbound = new ServerOutbound();
		serverOutbound.ApiModule = ServerOutbound.ApiModuleEnum.TickReferee;
		serverOutbound.TickReferee = new TickRefereeResponse();
		// Each game output goes out as its own NewFrame reply, whose payload is the serialized
		// single-update wrapper.
		serverOutbound.TickReferee.Response = TickReferee.ResponseEnum.NewFrame;
		serverOutbound.TickReferee.WrappedOutgoingGameUpdate = WrappedOutgoingGameUpdate.SerializeToBytes(wrappedOutgoing);
		return serverOutbound;
	}

	private WrappedOutgoingGameUpdate CreateWrappedOutgoing(OutgoingGameUpdate update)
	{
		var wrappedUpdate = new WrappedOutgoingGameUpdate();
		wrappedUpdate.MatchId = kMatchId;
		wrappedUpdate.PlayerId = kSelfPlayerId;
		wrappedUpdate.Updates = new List<OutgoingGameUpdate>();
		wrappedUpdate.Updates.Add(update);
		return wrappedUpdate;
	}
}
