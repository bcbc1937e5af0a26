/*
 * Takes the client from the lobby into a battle through matchmaking, then follows the battle's
 * connection health until it ends. Public static entry points check the lobby state, send a
 * request over GameSocket and store it. Server frames handled in HandleFrameReceived then move the
 * match state forward. A GameLoad game update switches to InMatch, builds the scene info and
 * starts a coroutine that loads the main game scene. During a match, socket, authentication and
 * in-game updates drive a separate in-match state, which runs the countdown timers in Update and
 * the reconnect overlay. Every static member reads the one instance set in Awake, so none can be
 * used before that component has woken.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Coordinates matchmaking protocol, starting any scene transitions from the lobby
/// to the battle when the match has started.
/// </summary>

public sealed class MatchManager : MonoBehaviour
{
    /// <summary>
    /// Socket and login status. Only UpdateConnectionState sets it, called from the socket and
    /// authentication event handlers.
    /// </summary>
    public enum ConnectionStateEnum
    {
        Disconnected,
        Unauthenticated,
        Authenticated
    }
    
    /// <summary>
    /// Top-level lobby and match phase. Ready is the only phase in which a new game can start and
    /// the only one in which the ReadyStateEnum substate can change. Every other value locks the
    /// active army.
    /// </summary>
    public enum MatchStateEnum
    {
        Ready,
        WaitingForMatch,
        Canceling,
        UpdatingClient,
        WaitingForChallenge,
        AcceptingChallenge,
        DecliningChallenge,
        CancelingChallenge,
        InMatch
    }

    /// <summary>
    /// Substate that only means something while the match state is Ready. It records a pending
    /// request or the last challenge outcome to show, and it is reset to None whenever the match
    /// state returns to Ready.
    /// </summary>
    public enum ReadyStateEnum
    {
        None,
        RequestingMatch,
        RequestingChallenge,
        ReceivedChallenge,
        DeclinedChallenge,
        WithdrawnChallenge,
        ExpiredChallenge,
        ErroredChallenge
    }

    /// <summary>
    /// Connection condition inside a networked match. It is forced to NotInMatch whenever the match
    /// state moves to anything but InMatch, and each change re-evaluates the reconnect overlay.
    /// </summary>
    public enum InMatchStateEnum
    {
        NotInMatch,
        InPlay,
        Rejoining,
        WaitingForOpponentToLoad,
        Reconnecting,
        WaitingForOpponent
    }

    /// <summary>
    /// Kind of the current or most recent game. It stays set after the match ends so RematchGame
    /// can repeat the same kind. Uninitialized is replaced by an inferred type when a MatchRecorded
    /// frame arrives.
    /// </summary>
    public enum MatchType
    {
        Uninitialized,
        PvP,
        PvE,
        Campaign
    }

    /// <summary>
    /// How a PvP match was requested. Only analytics read it, and EnterAiGame and campaign entry
    /// leave the previous value in place.
    /// </summary>
    public enum PvpType
    {
        Queue,
        Challenge,
        Rematch
    }

    public delegate void MatchStateChangedDelegate(MatchStateEnum matchState);

    /// <summary>
    /// Number of army slots that must be filled. ActiveArmyIsValid checks slot indices 0 through 5.
    /// </summary>
    private const int kMaxActiveUnits = 6;
    private const float kTimeToEntry = 2f;
    /// <summary>
    /// Depth offset passed for every overlay this class pushes: the invalid army, tier restriction,
    /// end-game and reconnect prompts.
    /// </summary>
    private const float kReconnectDepthOffset = -5f;

    /// <summary>
    /// Singleton written in Awake. Every static property and entry point dereferences it.
    /// </summary>
    private static MatchManager _instance;

    private ConnectionStateEnum _connectionState;
    /// <summary>
    /// Last request sent to enter a game. It is kept so HandleConfigChanged can resend it with a
    /// refreshed client stats version, and it is cleared when the match state returns to Ready.
    /// </summary>
    private TickApi.ServerInbound _matchRequest;
    private MatchStateEnum _matchState;
    private ReadyStateEnum _readyState;
    private MatchType _matchType;
    private string _missionId;
    private bool _isChallenger;
    private TickApi.ChallengeUser _challengeOpponent;
    /// <summary>
    /// Absolute Time.realtimeSinceStartup value at which the pending challenge lapses, not a
    /// duration.
    /// </summary>
    private float _challengeExpireTime;
    private PvpType _pvpType;
    /// <summary>
    /// Realtime stamp taken when the server accepts a queue request. MatchWaitSeconds and the queue
    /// analytics measure from it.
    /// </summary>
    private float _matchWaitStartTime;
    private MainGameSceneInfo _matchInfo;
    /// <summary>
    /// MatchRecorded result held while the main game scene is still loading.
    /// DoAfterMainGameTransition shows it later, and it is cleared when a new match starts.
    /// </summary>
    private TickApi.MatchRecordedResponse _deferredMatchRecorded;
    private string _matchId;
    /// <summary>
    /// True from the start of TransitionToMainGame until it asks SceneManager to switch scenes.
    /// While true, new games are refused and match results are deferred.
    /// </summary>
    private bool _isWaitingToTransitionToMainGame;
    private InMatchStateEnum _inMatchState;
    /// <summary>
    /// Seconds this client has left to reconnect. It drains in Update while Reconnecting and
    /// refills while InPlay, capped at _maxReconnectSeconds.
    /// </summary>
    private float _selfReconnectSecondsRemaining;
    private float _opponentReconnectSecondsRemaining;
    private int _selfDisconnectCount;
    private int _opponentDisconnectCount;
    private float _loadSecondsRemaining;
    /// <summary>
    /// Realtime value at the previous Update, used to work out each frame's elapsed time for the
    /// draining timers.
    /// </summary>
    private float _previousRealTimeSinceStartup;

    /// <summary>
    /// Limits copied from the server's GameLoad reconnect config when the match starts.
    /// </summary>
    private int _maxReconnectAttempts;
    private float _maxReconnectSeconds;
    private float _timerRegenerationRate;
    private float _maxLoadSeconds;

    /// <summary>
    /// InitializeOverlay creates the overlay and page, and RemoveOverlay clears them together. A
    /// non-null overlay means the reconnect overlay is on screen.
    /// </summary>
    private Overlay _reconnectOverlay;
    private ReconnectOverlayPage _reconnectPage;

    /// <summary>
    /// Raised by ChangeMatchState after the new state is stored, and only when the state actually
    /// changes.
    /// </summary>
    public static event MatchStateChangedDelegate MatchStateChanged;

    public static ConnectionStateEnum ConnectionState { get { return _instance._connectionState; } }

    /// <summary>
    /// Gets the current match state.
    /// </summary>
    public static MatchStateEnum MatchState { get { return _instance._matchState; } }

    public static ReadyStateEnum ReadyState { get { return _instance._readyState; } }

    /// <summary>
    /// Only meaningful after the server has accepted a queue request. Example: accepted at 50 s and
    /// read at 62.4 s gives 12.4 seconds.
    /// </summary>
    public static float MatchWaitSeconds
    {
        get { return Time.realtimeSinceStartup - _instance._matchWaitStartTime; }
    }

    public static string MissionId
    {
        get { return _instance._missionId; }
    }

    /// <summary>
    /// Both this flag and IsChallengee need a recorded opponent, so both are false after
    /// ClearPreviousGame or before any challenge.
    /// </summary>
    public static bool IsChallenger
    {
        get { return _instance._isChallenger && ChallengeOpponent != null; }
    }

    public static bool IsChallengee
    {
        get { return !_instance._isChallenger && ChallengeOpponent != null; }
    }

    public static TickApi.ChallengeUser ChallengeOpponent { get { return _instance._challengeOpponent; } }
    /// <summary>
    /// Counts down to zero and never goes negative. Example: expiry set to 130 at realtime 100
    /// returns 5 at 125, and 0 from 130 onward, which Update treats as expired.
    /// </summary>
    public static float ChallengeExpireSeconds
    {
        get { return Mathf.Max(0, (_instance._challengeExpireTime - Time.realtimeSinceStartup)); }
    }

    public static MatchType Type
    {
        get { return _instance._matchType; }
    }

    public static bool InMatch { get { return _instance._matchState == MatchStateEnum.InMatch; } }

    public static InMatchStateEnum InMatchState { get { return _instance._inMatchState; } }

    /// <summary>
    /// Returns null outside a match, even though the last match's id is still stored.
    /// </summary>
    public static string MatchId
    {
        get { return InMatch ? _instance._matchId : null; }
    }

    /// <summary>
    /// Comes from the scene info built when the last match started, so it stays available after the
    /// match ends and drives PvP rematches.
    /// </summary>
    public static string MostRecentOpponentName
    {
        get { return _instance._matchInfo != null ? _instance._matchInfo.OpponentUsername : null; }
    }

    /// <summary>
    /// Determines whether or not to lock out active army changes.
    /// </summary>
    /// <returns><c>true</c> if the army should be locked; <c>false</c> otherwise.</returns>
    public static bool LockedForMatch
    {
        get
        {
            // Any phase other than Ready locks the army, including Canceling and UpdatingClient
            // while a server reply is still pending.
            return _instance._matchState != MatchStateEnum.Ready;
        }
    }

    /// <summary>
    /// Whether all 6 slots have valid units in them.
    /// </summary>
    public static bool ActiveArmyIsValid
    {
        get
        {
            // A slot index of -1 counts as empty. The first empty slot among the six returns
            // false, so all six must be filled.
            for (int i = 0; i < kMaxActiveUnits; i++)
            {
                if (Preferences.GetActiveArmyIndex(i) == -1)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public static List<int> ActiveArmy
    {
        get
        {
            // A new list is built on each read, so callers can change it without touching the
            // stored preferences.
            return new List<int>(Preferences.GetActiveArmyIndices());
        }
    }

    public static List<TickShared.StartingUnit> StartingUnits
    {
        get
        {
            // Keeps the active army's slot order and looks up each stored index in the inventory's
            // unit list before conversion.
            var inventoryUnits = new List<TickApi.Unit>();
            foreach (int index in ActiveArmy)
            {
                inventoryUnits.Add(ArmyManagement.Inventory.Units[index]);
            }
            return Utility.CreateStartingUnitsFromInventoryUnits(inventoryUnits);
        }
    }

    /// <summary>
    /// Handle a click on the enter button for an invalid army configuration.
    /// Either directs the player to army management, or displays a message in army management.
    /// </summary>
    
    public static void ShowInvalidArmy()
    {
        // If the player is already on the army management page, the prompt only offers to close;
        // elsewhere it offers to go there. Both labels run the same callback.
        string secondaryButton = ArmyManagement.Instance != null && ArmyManagementPageControl.Instance.CurrentPage == ArmyManagementPageControl.Page.ArmyManagement
            ? "okay"
            : "manage_army";
        
        GenericPrompt prompt = GenericPrompt.Create("prompt_invalid_army_title", "prompt_invalid_army_text",
            secondaryButton,
            closedPrompt =>
            {
                // The callback pops every overlay, including the blank backdrop pushed under the
                // prompt, before it switches to the army page.
                OverlayManager.PopAllOverlays();

                LobbyTopBar.TransitionToPage(ArmyManagementPageControl.Page.ArmyManagement);
            });
        OverlayManager.PushOverlay(BlankOverlay.Create(), prompt, kReconnectDepthOffset, true);
    }

    /// <summary>
    /// Send request to server for enter match.
    /// </summary>
        public static void EnterPvPGame()
        {
            // CanEnterGame also refuses unless the match state is Ready. That is what lets the
            // following ChangeReadyState take effect.
            if (CanEnterGame())
            {
                ClearPreviousGame();

                // The ready state is set before sending so the UI shows the pending request. The
                // server's RequestMatch reply in HandleFrameReceived then moves on to
                // WaitingForMatch or back to None.
                _instance.ChangeReadyState(ReadyStateEnum.RequestingMatch);
                _instance._matchType = MatchType.PvP;

                _instance.SendEnterMatchQueueAnalytics();

                var matchRequest = RequestFactory.CreateMatchmakerRequest(TickApi.TickMatchmaker.FunctionEnum.RequestMatch);
                // The request carries the current client stats version. A reply reporting
                // ClientStatsVersionMismatch is handled in HandleFrameReceived by fetching new
                // stats.
                string clientStatsVersion = ConfigManager.GetConfig(ConfigKey.ClientStats).Version;
                // Stored slot indices are cast to unsigned for the request. An index of -1 cannot
                // get here, because CanEnterGame checked the army first.
                matchRequest.TickMatchmaker.RequestMatch.Army =
                    ActiveArmy.ConvertAll<uint>(obj => (uint)obj);
                matchRequest.TickMatchmaker.RequestMatch.AiMatch = false;
                matchRequest.TickMatchmaker.RequestMatch.ClientStatsVersion = clientStatsVersion;
                // Stored so that a ClientStatsVersionMismatch reply can be resent from
                // HandleConfigChanged once the new config arrives.
                _instance._matchRequest = matchRequest;
                GameSocket.Send(matchRequest);

                // Set the Army Inventory to the default category
                if (ArmyManagementInventoryManager.Instance != null)
                {
                    ArmyManagementInventoryManager.Instance.DefaultSelection();
                }

                // Recorded after sending. The match-found and challenge analytics read it.
                _instance._pvpType = PvpType.Queue;
            }
        }

        /// <summary>
        /// Send request to server for enter match against a specific user.
        /// </summary>
        /// <param name="opponentName">The name of the opponent to challenge to a match.</param>
        /// <param name="challengeType">Remebers the type of challenge sent, Challenge or Rematch</param>
        public static void EnterChallengeGame(string opponentName, PvpType challengeType)
        {
            if (CanEnterGame())
            {
                // Clears any challenge or mission left from the last game before the new challenge
                // goes out. The server's RequestChallenge reply then fills in the opponent and the
                // expiry.
                ClearPreviousGame();

                _instance.ChangeReadyState(ReadyStateEnum.RequestingChallenge);
                _instance._matchType = MatchType.PvP;

                var matchRequest = RequestFactory.CreateMatchmakerRequest(TickApi.TickMatchmaker.FunctionEnum.RequestChallenge);
                string clientStatsVersion = ConfigManager.GetConfig(ConfigKey.ClientStats).Version;
                matchRequest.TickMatchmaker.RequestChallenge.Army =
                            ActiveArmy.ConvertAll<uint>(obj => (uint)obj);
                matchRequest.TickMatchmaker.RequestChallenge.Username = opponentName;
                matchRequest.TickMatchmaker.RequestChallenge.ClientStatsVersion = clientStatsVersion;
                _instance._matchRequest = matchRequest;
                GameSocket.Send(matchRequest);

                // Set the Army Inventory to the default category
                if (ArmyManagementInventoryManager.Instance != null)
                {
                    ArmyManagementInventoryManager.Instance.DefaultSelection();
                }

                // A rematch and a plain challenge send the same request. Only this value tells
                // them apart, in analytics.
                _instance._pvpType = challengeType;
            }
        }

        /// <summary>
        /// Send request to server for enter match against an AI.
        /// </summary>
        public static void EnterAiGame()
        {
            if (CanEnterGame())
            {
                ClearPreviousGame();

                _instance.ChangeReadyState(ReadyStateEnum.RequestingMatch);
                // Same request as EnterPvPGame but with AiMatch set to true. The PvE match type is
                // what later analytics and rematches use.
                _instance._matchType = MatchType.PvE;

                var matchRequest = RequestFactory.CreateMatchmakerRequest(TickApi.TickMatchmaker.FunctionEnum.RequestMatch);
                string clientStatsVersion = ConfigManager.GetConfig(ConfigKey.ClientStats).Version;
                matchRequest.TickMatchmaker.RequestMatch.Army =
                            ActiveArmy.ConvertAll<uint>(obj => (uint)obj);
                matchRequest.TickMatchmaker.RequestMatch.AiMatch = true;
                matchRequest.TickMatchmaker.RequestMatch.ClientStatsVersion = clientStatsVersion;
                _instance._matchRequest = matchRequest;
                GameSocket.Send(matchRequest);

                // Set the Army Inventory to the default category
                if (ArmyManagementInventoryManager.Instance != null)
                {
                    ArmyManagementInventoryManager.Instance.DefaultSelection();
                }
            }
        }

        public static void EnterCampaign(string missionId)
        {
            // The flag value counts only when the flag is present, and a present toggle then
            // overrides it either way. Example: flag true with toggle false takes the online path;
            // no flag with toggle true takes the offline path.
            bool isOffline = FlagConf.ContainsFlag("campaign.offline") && FlagConf.GetBooleanFlag("campaign.offline");
            if (AbTestManager.ContainsToggle("campaign.offline"))
            {
                isOffline = AbTestManager.GetBooleanToggle("campaign.offline");
            }
            
            if (isOffline)
            {
                EnterOfflineCampaign(missionId);
            }
            else
            {
                EnterOnlineCampaign(missionId);
            }
        }

        /// <summary>
        /// Builds the game locally with no server request. The player gets id 1 and the mission's
        /// AI gets id 2. The match state never becomes InMatch, so the reconnect timers and
        /// overlays stay idle for this game.
        /// </summary>
        private static void EnterOfflineCampaign(string missionId)
        {
            if (CanEnterGame())
            {
                ClearPreviousGame();

                _instance.ChangeReadyState(ReadyStateEnum.RequestingMatch);
                _instance._matchType = MatchType.Campaign;
                _instance._missionId = missionId;

                // Set the Army Inventory to the default category
                if (ArmyManagementInventoryManager.Instance != null)
                {
                    ArmyManagementInventoryManager.Instance.DefaultSelection();
                }

                var missionData = CampaignManager.Instance.MissionDataForId(missionId);
                var player = MainGameSceneInfo.CreatePlayer(1, Preferences.Username, StartingUnits, false);
                var aiPlayer = missionData.AiPlayer(2);
                var gameInfo = new MainGameSceneInfo(
                    player,
                    aiPlayer,
                    missionData.Map,
                    MainGameSceneInfo.Type.AiBattle,
                    missionData.KillsRequired,
                    false
                );
                // Missions "1" and "2" switch to the tutorial game type and get
                // OfflineCountdownSeconds set to -1.
                if (missionId == "1" || missionId == "2")
                {
                    gameInfo.GameType = MainGameSceneInfo.Type.CampaignTutorial;
                    gameInfo.OfflineCountdownSeconds = -1;
                }

                // The socket is deactivated before the scene transition starts, since this game
                // talks to no server.
                GameSocket.Deactivate();
                _instance.StartCoroutine(_instance.TransitionToMainGame(gameInfo));
            }
        }

        /// <summary>
        /// Sends a StartMission request. Failure replies are handled in the TickCampaign branch of
        /// HandleFrameReceived, which returns to Ready, shows a toast and reports the error.
        /// </summary>
        private static void EnterOnlineCampaign(string missionId)
        {
            if (CanEnterGame())
            {
                ClearPreviousGame();

                _instance.ChangeReadyState(ReadyStateEnum.RequestingMatch);
                _instance._matchType = MatchType.Campaign;
                _instance._missionId = missionId;

                var campaignRequest = RequestFactory.CreateCampaignRequest(TickApi.TickCampaign.FunctionEnum.StartMission);
                string clientStatsVersion = ConfigManager.GetConfig(ConfigKey.ClientStats).Version;
                campaignRequest.TickCampaign.StartMission.Army =
                    ActiveArmy.ConvertAll<uint>(obj => (uint)obj);
                campaignRequest.TickCampaign.StartMission.MissionId = missionId;
                campaignRequest.TickCampaign.StartMission.ClientStatsVersion = clientStatsVersion;
                _instance._matchRequest = campaignRequest;
                GameSocket.Send(campaignRequest);

                // Set the Army Inventory to the default category
                if (ArmyManagementInventoryManager.Instance != null)
                {
                    ArmyManagementInventoryManager.Instance.DefaultSelection();
                }
            }
        }

        /// <summary>
        /// Send request to server to meet same enemy in another match.
        /// </summary>
        public static void RematchGame()
        {
            // A rematch needs an authenticated connection. Otherwise a toast explains and nothing
            // is sent.
            if (_instance._connectionState != ConnectionStateEnum.Authenticated)
            {
                ToastManager.ShowMessage("notification_error_img", "toast_unauthenticated_rematch");
                return;
            }

            // Dispatches on the last match type, which stays set after a match ends. Uninitialized
            // does nothing. PvP also does nothing when no match info, and so no opponent name, has
            // been stored.
            switch (_instance._matchType)
            {
                case MatchType.PvP:
                    string opponentName = MostRecentOpponentName;
                    if (opponentName != null)
                    {
                        EnterChallengeGame(opponentName, PvpType.Rematch);
                    }
                    break;
                case MatchType.PvE:
                    EnterAiGame();
                    break;
                case MatchType.Campaign:
                    EnterCampaign(_instance._missionId);
                    break;
            }
        }

        /// <summary>
        /// Send response to the server to accept a challenge.
        /// </summary>
        /// <param name="affirmative">Whether or not the challenge is accepted.</param>
        public static void RespondToChallenge(bool affirmative)
        {
            // The extra checks make sure a challenge was actually received and is still open. A
            // challenge that was withdrawn, expired or errored has moved the ready state
            // elsewhere.
            if (CanEnterGame()
                && _instance._matchState == MatchStateEnum.Ready
                && _instance._readyState == ReadyStateEnum.ReceivedChallenge)
            {
                // Answering makes this client the challengee and clears any mission left from an
                // earlier campaign game.
                _instance._isChallenger = false;
                _instance._matchType = MatchType.PvP;
                _instance._missionId = null;
                // The state changes before sending so the UI locks the army at once. The
                // ReplyChallenge reply then confirms acceptance or returns to Ready.
                _instance.ChangeMatchState(affirmative ? MatchStateEnum.AcceptingChallenge : MatchStateEnum.DecliningChallenge);

                var matchResponse = RequestFactory.CreateMatchmakerRequest(TickApi.TickMatchmaker.FunctionEnum.ReplyChallenge);
                string clientStatsVersion = ConfigManager.GetConfig(ConfigKey.ClientStats).Version;
                matchResponse.TickMatchmaker.ReplyChallenge.Army =
                    ActiveArmy.ConvertAll<uint>(obj => (uint)obj);
                matchResponse.TickMatchmaker.ReplyChallenge.Reply = affirmative ? TickApi.ReplyChallenge.ReplyEnum.Accept : TickApi.ReplyChallenge.ReplyEnum.Decline;
                // The opponent stored from the ChallengePing frame tells the server which
                // challenge is being answered.
                matchResponse.TickMatchmaker.ReplyChallenge.User = ChallengeOpponent;
                matchResponse.TickMatchmaker.ReplyChallenge.ClientStatsVersion = clientStatsVersion;
                GameSocket.Send(matchResponse);
            }
        }

        /// <summary>
        /// If entering the match queue and waiting for a match, cancel the request.
        /// </summary>
        public static void ExitMatchQueue()
        {
            // Only a queue request that is still waiting can be cancelled. The server's
            // CancelMatch reply returns to Ready whether or not the cancel succeeded.
            if (_instance._matchState == MatchStateEnum.WaitingForMatch)
            {
                _instance.ChangeMatchState(MatchStateEnum.Canceling);
                GameSocket.Send(RequestFactory.CreateMatchmakerRequest(TickApi.TickMatchmaker.FunctionEnum.CancelMatch));
            }
        }

        /// <summary>
        /// If sent a challenge and waiting on response, cancel the request.
        /// </summary>
        public static void WithdrawChallenge()
        {
            // Uses the challenged user recorded from the RequestChallenge reply. Its Uid names the
            // challenge for the server to drop.
            if (_instance._matchState == MatchStateEnum.WaitingForChallenge)
            {
                _instance.ChangeMatchState(MatchStateEnum.CancelingChallenge);

                var challengeCancelRequest = RequestFactory.CreateMatchmakerRequest(TickApi.TickMatchmaker.FunctionEnum.CancelChallenge);
                challengeCancelRequest.TickMatchmaker.CancelChallenge.Uid = ChallengeOpponent.Uid;
                GameSocket.Send(challengeCancelRequest);
            }
        }

        /// <summary>
        /// Clears the current ready state.
        /// </summary>
        public static void DismissReadyState()
        {
            // Has an effect only while the match state is Ready, because ChangeReadyState ignores
            // every other phase.
            _instance.ChangeReadyState(ReadyStateEnum.None);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure. A pending scene switch or a phase
        /// other than Ready refuses silently. A forced client update or an incomplete army also
        /// sends a play error event, and an incomplete army shows the invalid army prompt.
        /// </summary>
        private static bool CanEnterGame()
        {
            if (_instance._isWaitingToTransitionToMainGame
                || SceneManager.IsTransitioning
                || LockedForMatch)
            {
                return false;
            }
            
            if (ClientVersion.CheckForcedUpdate())
            {
                _instance.SendPlayErrorAnalytics("Force client update");
                return false;
            }
            
            if (!ActiveArmyIsValid)
            {
                ShowInvalidArmy();
                _instance.SendPlayErrorAnalytics("Incomplete army");
                return false;
            }
            
            return true;
        }
        
        /// <summary>
        /// Leaves _matchType and _matchInfo alone. Each entry point sets the type right after this
        /// call, and rematches read the opponent from _matchInfo.
        /// </summary>
        private static void ClearPreviousGame()
        {
            _instance._isChallenger = false;
            _instance._challengeOpponent = null;
            _instance._missionId = null;
        }

        /// <summary>
        /// True while in a match until the game model exists and reports full load progress.
        /// </summary>
        private bool _isLoading { get { return InMatch && (GameModel.Instance == null || GameModel.Instance.LoadProgress < 1f); } }

        private void Awake()
        {
            // Sets the singleton in Awake, which runs before any Start that might call the static
            // API.
            _instance = this;

            _connectionState = ConnectionStateEnum.Disconnected;
            _matchState = MatchStateEnum.Ready;
            _inMatchState = InMatchStateEnum.NotInMatch;
        }

        private void Start()
        {
            // Handlers are subscribed in Start, so events raised before then are missed. OnDestroy
            // removes each of these nine subscriptions so the static events do not call a
            // destroyed manager.
            GameSocket.FrameReceived += HandleFrameReceived;
            GameSocket.SocketClosed += HandleSocketClosed;
            GameSocket.SocketOpened += HandleSocketOpened;
            GameSocket.GameUpdates.OutputReceived += HandleOutputReceived;
            AuthenticationManager.AuthenticationChanged += HandleAuthenticationChanged;
            AuthenticationManager.LoggedOut += HandleLoggedOut;
            SceneManager.SceneChanged += HandleSceneChanged;
            ConfigManager.ConfigChanged += HandleConfigChanged;
            ConfigManager.ConfigDownloadFailed += HandleConfigDownloadFailed;

            _previousRealTimeSinceStartup = Time.realtimeSinceStartup;
        }

        private void OnDestroy()
        {
            GameSocket.SocketClosed -= HandleSocketClosed;
            GameSocket.SocketOpened -= HandleSocketOpened;
            GameSocket.FrameReceived -= HandleFrameReceived;
            GameSocket.GameUpdates.OutputReceived -= HandleOutputReceived;
            AuthenticationManager.AuthenticationChanged -= HandleAuthenticationChanged;
            AuthenticationManager.LoggedOut -= HandleLoggedOut;
            SceneManager.SceneChanged -= HandleSceneChanged;
            ConfigManager.ConfigChanged -= HandleConfigChanged;
            ConfigManager.ConfigDownloadFailed -= HandleConfigDownloadFailed;
        }

        /// <summary>
        /// The draining timers use real time between frames, which Unity's time scale does not
        /// affect. The refill while playing uses scaled frame time instead.
        /// </summary>
        private void Update()
        {
            // Update reconnect guard if a networked match is in progress.
            if (InMatch)
            {
                if (_isLoading)
                {
                    // Example: previous frame at 10.0 s and this one at 10.3 s removes 0.3 s,
                    // never going below zero.
                    float elapsedSeconds = Time.realtimeSinceStartup - _previousRealTimeSinceStartup;
                    _loadSecondsRemaining = Mathf.Max(0, _loadSecondsRemaining - elapsedSeconds);
                }

                // Only one of the two reconnect timers drains at a time, matching whose disconnect
                // is on screen, and the page is given the new value.
                if (_inMatchState == InMatchStateEnum.Reconnecting)
                {
                    float elapsedSeconds = Time.realtimeSinceStartup - _previousRealTimeSinceStartup;
                    _selfReconnectSecondsRemaining = Mathf.Max(0, _selfReconnectSecondsRemaining - elapsedSeconds);
                    if (_reconnectPage != null)
                    {
                        _reconnectPage.UpdateTimer(_selfReconnectSecondsRemaining);
                    }
                }
                else if (_inMatchState == InMatchStateEnum.WaitingForOpponent)
                {
                    float elapsedSeconds = Time.realtimeSinceStartup - _previousRealTimeSinceStartup;
                    _opponentReconnectSecondsRemaining = Math.Max(0, _opponentReconnectSecondsRemaining - elapsedSeconds);
                    if (_reconnectPage != null)
                    {
                        _reconnectPage.UpdateTimer(_opponentReconnectSecondsRemaining);
                    }
                }
                else if (_inMatchState == InMatchStateEnum.InPlay)
                {
                    // During normal play the own timer refills by scaled frame time divided by the
                    // regeneration rate, capped at the maximum. Example: rate 2 and a 0.5 s frame
                    // add 0.25 s.
                    _selfReconnectSecondsRemaining = Mathf.Min(_maxReconnectSeconds, _selfReconnectSecondsRemaining + (Time.deltaTime / _timerRegenerationRate));
                }
            }

            // Reads as WaitingForChallenge, or as Ready with a received challenge, so both a sent
            // and an incoming challenge expire here on the client's clock.
            if (_matchState == MatchStateEnum.WaitingForChallenge || _matchState == MatchStateEnum.Ready && _readyState == ReadyStateEnum.ReceivedChallenge)
            {
                if (ChallengeExpireSeconds == 0)
                {
                    // Going back to Ready first clears the ready state, and only then can
                    // ExpiredChallenge be set. In the reverse order ChangeReadyState would ignore
                    // the change while the phase is still WaitingForChallenge.
                    _challengeExpireTime = 0;
                    ChangeMatchState(MatchStateEnum.Ready);
                    ChangeReadyState(ReadyStateEnum.ExpiredChallenge);
                }
            }

            // Stored every frame, even outside a match, so the first in-match frame does not
            // subtract a stale gap.
            _previousRealTimeSinceStartup = Time.realtimeSinceStartup;
        }

        private void HandleConfigChanged(List<ConfigKey> changedConfigs)
        {
            // Acts only while waiting for a client stats update after a version mismatch. The
            // stored request is resent with the new version, with a challenge request checked
            // before a plain match request.
            if (changedConfigs.Contains(ConfigKey.ClientStats))
            {
                if (_matchState == MatchStateEnum.UpdatingClient)
                {
                    if (_matchRequest.TickMatchmaker.RequestChallenge != null)
                    {
                        _matchRequest.TickMatchmaker.RequestChallenge.ClientStatsVersion = ConfigManager.GetConfig(ConfigKey.ClientStats).Version;
                        ChangeReadyState(ReadyStateEnum.RequestingChallenge);
                        GameSocket.Send(_matchRequest);
                    }
                    else if (_matchRequest.TickMatchmaker.RequestMatch != null)
                    {
                        _matchRequest.TickMatchmaker.RequestMatch.ClientStatsVersion = ConfigManager.GetConfig(ConfigKey.ClientStats).Version;
                        ChangeReadyState(ReadyStateEnum.RequestingMatch);
                        GameSocket.Send(_matchRequest);
                    }
                }
            }
        }

        private void HandleConfigDownloadFailed(ConfigKey failedConfig)
        {
            // If the stats config cannot be fetched, the pending request is given up and the lobby
            // returns to Ready.
            if (failedConfig == ConfigKey.ClientStats && _matchState == MatchStateEnum.UpdatingClient)
            {
                ToastManager.ShowMessage("notification_error_img", "toast_config_failed_client_stats");
                ChangeMatchState(MatchStateEnum.Ready);
            }
        }

        /// <summary>
        /// Outside a match, any connection change resets the lobby to Ready with no ready state,
        /// dropping pending requests and challenges. Inside a match, it is handled as a reconnect
        /// event.
        /// </summary>
        private void UpdateConnectionState(ConnectionStateEnum state)
        {
            _connectionState = state;

            if (!InMatch)
            {
                ChangeMatchState(MatchStateEnum.Ready);
                ChangeReadyState(ReadyStateEnum.None);
            }
            else
            {
                HandleInMatchConnectionChange(state);
            }
        }

        private void HandleAuthenticationChanged(bool isAuthenticated)
        {
            // Losing authentication while the socket is still open counts as Unauthenticated. When
            // the socket is not connected, nothing changes here.
            if (isAuthenticated)
            {
                UpdateConnectionState(ConnectionStateEnum.Authenticated);
            }
            else if (GameSocket.IsConnected)
            {
                UpdateConnectionState(ConnectionStateEnum.Unauthenticated);
            }
        }

        private void HandleLoggedOut()
        {
            // A logout resets the lobby phase but leaves the connection state as it is.
            ChangeMatchState(MatchStateEnum.Ready);
            ChangeReadyState(ReadyStateEnum.None);
        }


        private void HandleSocketClosed(string reason, bool intentional)
        {
            // The connection state is updated before the analytics are chosen. If this close used
            // up the last reconnect attempt, the match has already ended by then, so InMatch below
            // reads false.
            UpdateConnectionState(ConnectionStateEnum.Disconnected);

            // Only unexpected closes are reported. A deliberate close sends nothing.
            if (!intentional)
            {
                if (InMatch)
                {
                    SendMatchDisconnectAnalytics(reason);
                }
                else
                {
                    SendLobbyDisconnectAnalytics(reason);
                }
            }
        }

        private void HandleSocketOpened()
        {
            // An opened socket starts as unauthenticated until AuthenticationChanged reports
            // otherwise.
            UpdateConnectionState(ConnectionStateEnum.Unauthenticated);
        }

        private void HandleSceneChanged(SceneManager.Scene currentScene)
        {
            // Returning to army management closes the reconnect overlay. Entering the main game
            // handles the overlay and any deferred result one frame later.
            if (currentScene == SceneManager.Scene.ArmyManagement)
            {
                RemoveOverlay();
            }
            else if (currentScene == SceneManager.Scene.MainGame)
            {
                StartCoroutine(DoAfterMainGameTransition());
            }
        }

        private void HandleFrameReceived(TickApi.ServerOutbound frame)
        {
            // Dispatches on the API module and then on the response type. Modules and responses
            // that are not listed are ignored.
            switch (frame.ApiModule)
            {
                case TickApi.ServerOutbound.ApiModuleEnum.TickMatchmaker:
                    switch (frame.TickMatchmaker.Response)
                    {
                        case TickApi.TickMatchmakerResponse.ResponseEnum.RequestMatch:
                            // On success, the queue wait clock starts now.
                            if (frame.TickMatchmaker.RequestMatch.Result)
                            {
                                ChangeMatchState(MatchStateEnum.WaitingForMatch);
                                _matchWaitStartTime = Time.realtimeSinceStartup;
                            }
                            else
                            {
                                // The ready state is cleared before any error case, because
                                // AlreadyInQueue then leaves Ready and ChangeReadyState would no
                                // longer apply.
                                ChangeReadyState(ReadyStateEnum.None);
                                switch (frame.TickMatchmaker.RequestMatch.Error)
                                {
                                    case TickApi.RequestMatchResponse.ErrorEnum.InvalidUnit:
                                        ToastManager.ShowMessage("notification_error_img", "toast_request_match_invalid_unit");
                                        break;
                                    // The server already has this client queued, so the client
                                    // enters the wait state as if accepted, without restarting the
                                    // wait clock.
                                    case TickApi.RequestMatchResponse.ErrorEnum.AlreadyInQueue:
                                        ChangeMatchState(MatchStateEnum.WaitingForMatch);
                                        break;
                                    case TickApi.RequestMatchResponse.ErrorEnum.AlreadyInMatch:
                                        ToastManager.ShowMessage("notification_error_img", "toast_request_match_already_in_match");
                                        break;
                                    // The request stays in UpdatingClient while new client stats
                                    // are fetched. HandleConfigChanged then resends it, or
                                    // HandleConfigDownloadFailed gives it up.
                                    case TickApi.RequestMatchResponse.ErrorEnum.ClientStatsVersionMismatch:
                                        ToastManager.ShowMessage("notification_error_img", "toast_request_match_client_stats_version_mismatch");
                                        ChangeMatchState(MatchStateEnum.UpdatingClient);
                                        var configRequest = RequestFactory.CreateConfigRequest(TickApi.TickConfig.FunctionEnum.GetConfig);
                                        configRequest.TickConfig.GetConfig.ClientStats = true;
                                        GameSocket.Send(configRequest);
                                        break;
                                    case TickApi.RequestMatchResponse.ErrorEnum.ArmyCompositionFailure:
                                        ArmyCompositionFailure();
                                        break;
                                }

                                SendPlayErrorAnalytics(frame.TickMatchmaker.RequestMatch.Error.ToString());
                            }
                            break;
                        case TickApi.TickMatchmakerResponse.ResponseEnum.CancelMatch:
                            // Ready is restored even when the server reports that the cancel
                            // failed. Only a successful cancel is reported to analytics.
                            if (frame.TickMatchmaker.CancelMatch.Result)
                            {
                                SendCancelMatchQueueAnalytics();
                            }
                            ChangeMatchState(MatchStateEnum.Ready);
                            break;
                        case TickApi.TickMatchmakerResponse.ResponseEnum.CancelChallenge:
                            ChangeMatchState(MatchStateEnum.Ready);
                            SendChallengeAnalytics("Challenge: Cancel");
                            break;
                        case TickApi.TickMatchmakerResponse.ResponseEnum.RequestChallenge:
                            // The reply supplies the challenged user and an expiry in seconds. The
                            // expiry is turned into an absolute realtime deadline for Update to
                            // watch.
                            if (frame.TickMatchmaker.RequestChallenge.Result)
                            {
                                _isChallenger = true;
                                _challengeOpponent = frame.TickMatchmaker.RequestChallenge.User;
                                _challengeExpireTime = Time.realtimeSinceStartup + frame.TickMatchmaker.RequestChallenge.Expiry;
                                ChangeMatchState(MatchStateEnum.WaitingForChallenge);
                                SendChallengeAnalytics("Challenge: Sent");
                            }
                            else
                            {
                                // Clears the request indicator only if it is still showing. A
                                // failed challenge leaves the match state unchanged.
                                if (_readyState == ReadyStateEnum.RequestingChallenge)
                                {
                                    ChangeReadyState(ReadyStateEnum.None);
                                }

                                SendRequestChallengeFailureAnalytics(frame.TickMatchmaker.RequestChallenge.Error);
                            }
                            break;
                        case TickApi.TickMatchmakerResponse.ResponseEnum.ReplyChallenge:
                            if (frame.TickMatchmaker.ReplyChallenge.Result)
                            {
                                // Any reply other than Accepted returns to Ready.
                                switch (frame.TickMatchmaker.ReplyChallenge.reply)
                                {
                                    case TickApi.ReplyChallengeResponse.Reply.Accepted:
                                        ChangeMatchState(MatchStateEnum.AcceptingChallenge);
                                        SendChallengeAnalytics("Challenge: Accept");
                                        break;
                                    default:
                                        ChangeMatchState(MatchStateEnum.Ready);
                                        SendChallengeAnalytics("Challenge: Decline");
                                        break;
                                }
                            }
                            else
                            {
                                // Returning to Ready first lets ErroredChallenge be set
                                // afterwards.
                                ChangeMatchState(MatchStateEnum.Ready);
                                ChangeReadyState(ReadyStateEnum.ErroredChallenge);
                            }
                            break;
                        // An incoming challenge. The opponent and deadline are always stored, but
                        // the ready state changes only while the lobby is in Ready.
                        case TickApi.TickMatchmakerResponse.ResponseEnum.ChallengePing:
                            _challengeOpponent = frame.TickMatchmaker.ChallengePing.User;
                            _challengeExpireTime = Time.realtimeSinceStartup + frame.TickMatchmaker.ChallengePing.Expiry;
                            ChangeReadyState(ReadyStateEnum.ReceivedChallenge);
                            break;
                        case TickApi.TickMatchmakerResponse.ResponseEnum.ChallengeCancelPing:
                            ChangeMatchState(MatchStateEnum.Ready);
                            ChangeReadyState(ReadyStateEnum.WithdrawnChallenge);
                            break;
                        case TickApi.TickMatchmakerResponse.ResponseEnum.ChallengeResult:
                            // Outcome of a challenge this client sent. Accepted keeps waiting for
                            // the match to load. Every other outcome returns to Ready and then
                            // records why.
                            switch (frame.TickMatchmaker.ChallengeResult.Response)
                            {
                                case TickApi.ChallengeResult.ResponseEnum.Accepted:
                                    ChangeMatchState(MatchStateEnum.WaitingForChallenge);
                                    break;
                                case TickApi.ChallengeResult.ResponseEnum.Declined:
                                    ChangeMatchState(MatchStateEnum.Ready);
                                    ChangeReadyState(ReadyStateEnum.DeclinedChallenge);
                                    break;
                                case TickApi.ChallengeResult.ResponseEnum.Expired:
                                    ChangeMatchState(MatchStateEnum.Ready);
                                    ChangeReadyState(ReadyStateEnum.ExpiredChallenge);
                                    break;
                                default:
                                    ChangeMatchState(MatchStateEnum.Ready);
                                    ChangeReadyState(ReadyStateEnum.ErroredChallenge);
                                    break;
                            }
                            break;
                    }
                    break;

                case TickApi.ServerOutbound.ApiModuleEnum.TickManager:
                    switch (frame.TickManager.Response)
                    {
                        case TickApi.TickManagerResponse.ResponseEnum.MatchRecorded:
                            var matchInfo = frame.TickManager.MatchRecorded;
                            if (matchInfo != null)
                            {
                                var missionResult = frame.TickManager.MatchRecorded.MissionResult;
                                // A type still Uninitialized is inferred here. A mission result
                                // means a campaign game; otherwise an opponent with an AI setting
                                // means PvE, and any other opponent means PvP.
                                if (_matchType == MatchType.Uninitialized)
                                {
                                    if (missionResult != null)
                                    {
                                        _matchType = MatchType.Campaign;
                                        _missionId = missionResult.MissionId;
                                    }
                                    else
                                    {
                                        _matchType = (_matchInfo.Opponent.AiSetting != null) ? MatchType.PvE : MatchType.PvP;
                                    }
                                }

                                // Campaign results are not shown here. Other results are shown at
                                // once if the main game scene is active, or held until the scene
                                // finishes loading. In any other scene they are dropped.
                                if (_matchType != MatchType.Campaign)
                                {
                                    if (SceneManager.CurrentScene == SceneManager.Scene.MainGame)
                                    {
                                        ProcessMainGameSceneEnd(matchInfo);
                                    }
                                    else if (_isWaitingToTransitionToMainGame || SceneManager.IsTransitioning)
                                    {
                                        _deferredMatchRecorded = matchInfo;
                                    }
                                }
                            }
                            break;
                    }
                    break;

                case TickApi.ServerOutbound.ApiModuleEnum.MmppUser:
                    if (frame.MmppUser.Response == TickApi.MmppUserResponse.ResponseEnum.UserAuth
                        && frame.MmppUser.UserAuth.Result)
                    {
                        // Only successful user authentication is handled. Its InGame flag says
                        // whether the server still has this client in a match.
                        HandleAuthenticationMatchValidResponse(frame.MmppUser.UserAuth.InGame);
                    }
                    break;
                case TickApi.ServerOutbound.ApiModuleEnum.TickCampaign:
                    // Only failed StartMission replies are handled. They return to Ready, show a
                    // toast for the known errors and report the error name.
                    if (frame.TickCampaign.Response == TickApi.TickCampaignResponse.ResponseEnum.StartMission
                        && !frame.TickCampaign.StartMission.Result)
                    {
                        ChangeMatchState(MatchStateEnum.Ready);
                        switch (frame.TickCampaign.StartMission.Error)
                        {
                            case TickApi.StartMissionResponse.ErrorEnum.InvalidUnit:
                                ToastManager.ShowMessage("notification_error_img", "toast_request_match_invalid_unit");
                                break;
                            case TickApi.StartMissionResponse.ErrorEnum.MissingPrereq:
                                ToastManager.ShowMessage("notification_error_img", "toast_start_mission_missing_prereq");
                                break;
                            case TickApi.StartMissionResponse.ErrorEnum.AlreadyInMatch:
                                ToastManager.ShowMessage("notification_error_img", "toast_request_match_already_in_match");
                                break;
                        }

                        SendPlayErrorAnalytics(frame.TickCampaign.StartMission.Error.ToString());
                    }
                    break;
            }
        }

        private void ProcessMainGameSceneEnd(TickApi.MatchRecordedResponse matchRecorded)
        {
            // A null result is ignored, and nothing is shown when no end game popup exists either.
            if (matchRecorded == null)
            {
                return;
            }

            if (EndGamePopup.Instance != null)
            {
                // Passes the award and earned points as ints along with a fixed 2f argument, then
                // hands over the chest.
                EndGamePopup.Instance.ShowScreen(matchRecorded, (int)matchRecorded.Award, 2f, (int)matchRecorded.TpEarned);
                EndGamePopup.Instance.Chest = matchRecorded.Chest;
            }
        }

        private void ArmyCompositionFailure()
        {
            // Shows a prompt for each tier 2 entry in the configured max unit limits, filled in
            // with that entry's limit. Nothing appears if the config value is not ArmyConstraints.
            var armyConstraints = ConfigManager.GetConfig(ConfigKey.ArmyConstraintsConf).Value as TickApi.ArmyConstraints;
            if (armyConstraints != null)
            {
                foreach (var data in armyConstraints.MaxUnits)
                {
                    if (data.Tier == 2)
                    {
                        GenericPrompt prompt = GenericPrompt.Create("prompt_tier_restriction_title",
                            new LanguageFormat("prompt_tier_restriction_text", data.MaxUnits).FormattedString(false),
                            "view_army", ArmyCompositionFailureCallback);
                        OverlayManager.PushOverlay(BlankOverlay.Create(), prompt, kReconnectDepthOffset, true);
                    }   
                }
            }
        }

        private void ArmyCompositionFailureCallback(GenericPrompt closedPrompt)
        {
            // Pops only the top overlay, then opens the army management page.
            OverlayManager.PopOverlay();
            ArmyManagementPageControl.Instance.CurrentPage = ArmyManagementPageControl.Page.ArmyManagement;
        }

        private void ChangeReadyState(ReadyStateEnum targetState)
        {
            // Ignored when the state is unchanged or the match state is not Ready. Callers that
            // also leave Ready must therefore change the match state first.
            if (targetState == _readyState || _matchState != MatchStateEnum.Ready)
            {
                return;
            }
            _readyState = targetState;
        }

        private void ChangeMatchState(MatchStateEnum targetState, TickShared.GameLoad gameLoad = null, int playerId = 0)
        {
            // A request for the current state does nothing. That includes a second GameLoad while
            // already in a match, which builds no new scene info and raises no event.
            if (targetState == _matchState)
            {
                return;
            }

            switch (targetState)
            {
                case MatchStateEnum.InMatch:
                    // Needs a GameLoad. A player whose id matches playerId becomes self, and every
                    // other player overwrites opp, so with two players the other one is the
                    // opponent.
                    var gameStart = gameLoad.Start;
                    TickShared.Player self = null;
                    TickShared.Player opp = null;
                    foreach (var team in gameStart.Teams)
                    {
                        foreach (var player in team.Players)
                        {
                            if (player.Id == playerId)
                            {
                                self = player;
                            }
                            else
                            {
                                opp = player;
                            }
                        }
                    }

                    _matchId = gameStart.MatchId;
                    // The fifth argument is passed through as the value that the campaign path
                    // fills from missionData.KillsRequired.
                    _matchInfo = new MainGameSceneInfo(self, opp, gameStart.MapName, MainGameSceneInfo.Type.Battle, TickLogic.DeathmatchGame.kDefaultKillsToWin, false);
                    // Drops any result still deferred from an earlier match so it cannot be shown
                    // over the new one.
                    _deferredMatchRecorded = null;

                    // Both players start with the full reconnect allowance and a zero disconnect
                    // count. Example: MaxReconnectSeconds 60 gives each side 60 s.
                    _maxReconnectSeconds = gameLoad.ReconnectConfig.MaxReconnectSeconds;
                    _maxLoadSeconds = gameLoad.ReconnectConfig.MaxLoadSeconds;
                    _maxReconnectAttempts = gameLoad.ReconnectConfig.MaxReconnectAttempts;
                    _timerRegenerationRate = gameLoad.ReconnectConfig.TimerRegeneration;

                    _selfReconnectSecondsRemaining = _maxReconnectSeconds;
                    _selfDisconnectCount = 0;
                    _opponentReconnectSecondsRemaining = _maxReconnectSeconds;
                    _opponentDisconnectCount = 0;
                    _loadSecondsRemaining = _maxLoadSeconds;

                    // Play starts before the phase becomes InMatch. UpdateOverlay then removes any
                    // overlay, because InPlay never shows one.
                    ChangeInMatchState(InMatchStateEnum.InPlay);

                    if (_matchType == MatchType.PvP)
                    {
                        SendPvpMatchFoundAnalytics();
                    }

                    // Unity runs the coroutine up to its first yield right away, so the waiting
                    // flag is set before this method returns.
                    StartCoroutine(TransitionToMainGame(_matchInfo));
                    break;
                default:
                    // Every other phase forces the in-match state to NotInMatch, which removes the
                    // reconnect overlay.
                    ChangeInMatchState(InMatchStateEnum.NotInMatch);
                    break;
            }

            _matchState = targetState;

            // Entering Ready always clears the ready substate and the stored request. Any outcome
            // meant to be shown must be set after this call.
            if (_matchState == MatchStateEnum.Ready)
            {
                _readyState = ReadyStateEnum.None;
                _matchRequest = null;
            }

            if (MatchStateChanged != null)
            {
                MatchStateChanged(_matchState);
            }
        }

        private void EndGameAbnormallyWithReason(TickShared.GameStateChange.Reason reason)
        {
            // Builds an Ended update with no victors. In HandleGameStateChanged an
            // OpponentDisconnect reason then takes the defeat branch and shows the lobby prompt.
            TickShared.GameStateChange updateData = new TickShared.GameStateChange();
            updateData.TargetState = TickShared.GameStateChange.State.Ended;
            updateData.StateChangeReason = reason;
            updateData.VictorPlayerIds = null;
            HandleGameStateChanged(updateData);
        }

        private IEnumerator TransitionToMainGame(MainGameSceneInfo info)
        {
            // Set before waiting so CanEnterGame refuses and MatchRecorded is deferred during both
            // the wait and the entry delay.
            _isWaitingToTransitionToMainGame = true;
            // Waits out any running scene change, one frame at a time.
            while (SceneManager.IsTransitioning)
            {
                yield return null;
            }

            SendEnterMatchAnalytics(info);

            // Server games pause for kTimeToEntry, two seconds, before the switch. Campaign games
            // switch at once.
            if (_matchType != MatchType.Campaign)
            {
                yield return new WaitForSeconds(kTimeToEntry);
            }

            _isWaitingToTransitionToMainGame = false;
            SceneManager.TransitionToMainGame(info);
        }

        private IEnumerator DoAfterMainGameTransition()
        {
            // Waits one frame after the scene change, then updates the overlay and shows any
            // deferred result.
            yield return null;
            UpdateOverlay();

            if (_deferredMatchRecorded != null)
            {
                ProcessMainGameSceneEnd(_deferredMatchRecorded);
                _deferredMatchRecorded = null;
            }
        }

        private void TransitionToLobby(string heading, string message, string buttonMessage)
        {
            GenericPrompt prompt = GenericPrompt.Create(heading, message, buttonMessage,
                closedPrompt =>
                    {
                        // If the player is already in army management or a scene change is under
                        // way, the prompt just closes. Otherwise it returns to the lobby page.
                        if (SceneManager.CurrentScene == SceneManager.Scene.ArmyManagement
                            || SceneManager.IsTransitioning)
                        {
                            closedPrompt.ParentOverlay.Close();
                        }
                        else
                        {
                            SceneManager.TransitionToArmyManagement(new ArmyManagementSceneInfo(ArmyManagementPageControl.Page.Lobby, false, null));
                        }
                    });
            PushEndGamePrompt(prompt);
        }

        private void TransitionToVictoryOverlay(string heading, string message, string buttonMessage)
        {

            // Unlike TransitionToLobby, this prompt has no callback and leaves the scene
            // unchanged.
            GenericPrompt prompt = GenericPrompt.Create(heading, message, buttonMessage);
            PushEndGamePrompt(prompt);
        }

        private void PushEndGamePrompt(GenericPrompt prompt)
        {
            StartCoroutine(DoPushEndGamePrompt(prompt));
        }

        private IEnumerator DoPushEndGamePrompt(GenericPrompt prompt)
        {
            // If the reconnect overlay is up, it is closed and the prompt appears a quarter second
            // later. Otherwise the prompt shows at once.
            if (_reconnectOverlay != null)
            {
                // Close the reconnect overlay first so it doesn't overlap the end game prompt.
                RemoveOverlay();

                // Give animations a small buffer to peacefully leave the stack.
                yield return new WaitForSeconds(0.25f);
            }

            OverlayManager.CreateStandalone(LockedOverlay.Create(), prompt, kReconnectDepthOffset);
        }

        private void HandleOutputReceived(TickShared.OutgoingGameUpdate update, int playerId)
        {
            // Only game state, player connection and game load updates are handled. All other
            // updates are ignored.
            switch (update.type)
            {
                case TickShared.OutgoingGameUpdate.Type.GameStateChanged:
                    HandleGameStateChanged(update.GameStateChanged);
                    break;
                case TickShared.OutgoingGameUpdate.Type.PlayerDisconnected:
                    HandlePlayerDisconnected(update.PlayerDisconnected);
                    break;
                case TickShared.OutgoingGameUpdate.Type.PlayerReconnected:
                    HandlePlayerReconnected(update.PlayerReconnected);
                    break;
                case TickShared.OutgoingGameUpdate.Type.GameLoad:
                    // The match must start first so that InMatch and the match info are set,
                    // because the handlers below return early without them. A GameLoad received
                    // while already in the match skips the setup but still replays the updates.
                    ChangeMatchState(MatchStateEnum.InMatch, update.GameLoad, playerId);

                    // Handle any disconnect updates that are in the pipeline.
                    if (update.GameLoad.Updates != null)
                    {
                        // Only disconnect, reconnect and state change updates in the load are
                        // replayed, in list order. None of them is a GameLoad, so the replay goes
                        // just one level deep.
                        var disconnectUpdates =
                            update.GameLoad.Updates.FindAll(
                                u => u.type == TickShared.OutgoingGameUpdate.Type.PlayerDisconnected
                                    || u.type == TickShared.OutgoingGameUpdate.Type.PlayerReconnected
                                    || u.type == TickShared.OutgoingGameUpdate.Type.GameStateChanged);
                        disconnectUpdates.ForEach(u => HandleOutputReceived(u, playerId));
                    }
                    break;
                default:
                    break;
            }
        }

        private void HandleGameStateChanged(TickShared.GameStateChange gameStateChange)
        {
            // State changes are ignored outside a match.
            if (!InMatch)
            {
                return;
            }

            // A countdown or sudden state puts the match back into play, which removes the
            // reconnect overlay.
            if (gameStateChange.TargetState == TickShared.GameStateChange.State.Countdown
                || gameStateChange.TargetState == TickShared.GameStateChange.State.Sudden)
            {
                ChangeInMatchState(InMatchStateEnum.InPlay);
            }
            else if (gameStateChange.TargetState == TickShared.GameStateChange.State.Ended)
            {
                switch (gameStateChange.StateChangeReason)
                {
                    case TickShared.GameStateChange.Reason.OpponentDisconnect:
                        // Victory requires the victor list to include this player. A null list, as
                        // built by EndGameAbnormallyWithReason, counts as a loss.
                        if (gameStateChange.VictorPlayerIds != null && gameStateChange.VictorPlayerIds.Contains(_matchInfo.PlayerId))
                        {
                            TransitionToVictoryOverlay("prompt_game_opponent_disconnected_title",
                                "prompt_game_opponent_disconnected_text",
                                "continue");
                            // Match time is the game model's duration rounded to whole seconds, or
                            // 0 when there is no model.
                            SendDisconnectMatchVictoryAnalytics(GameModel.Instance != null ? Mathf.RoundToInt(GameModel.Instance.GameDuration) : 0, _opponentDisconnectCount);
                        }
                        else
                        {
                            TransitionToLobby("prompt_game_disconnected_title",
                                "prompt_game_disconnected_text",
                                "return_to_lobby");
                        }
                        break;

                    case TickShared.GameStateChange.Reason.RematchRequired:
                        TransitionToLobby("prompt_game_end_error_title",
                            "prompt_game_end_error_text",
                            "return_to_lobby");
                        break;

                    case TickShared.GameStateChange.Reason.LoadTimeout:
                        // Both outcomes return to the lobby. Only the prompt text differs,
                        // depending on whether this player is among the victors.
                        if (gameStateChange.VictorPlayerIds != null && gameStateChange.VictorPlayerIds.Contains(_matchInfo.PlayerId))
                        {
                            TransitionToLobby("prompt_game_opponent_timeout_title",
                                "prompt_game_opponent_timeout_text",
                                "continue");
                        }
                        else
                        {
                            TransitionToLobby("prompt_game_load_timeout_title",
                                "prompt_game_load_timeout_text",
                                "return_to_lobby");
                        }
                        break;

                    case TickShared.GameStateChange.Reason.GameConcluded:
                        // Not a disconnect
                        break;

                    default:
                        break;
                }
                // Every Ended state returns to Ready. That resets the in-match state and removes
                // the reconnect overlay before the end game prompt appears.
                ChangeMatchState(MatchStateEnum.Ready);
            }
        }

        private void HandleInMatchConnectionChange(ConnectionStateEnum state)
        {
            switch (state)
            {
                case ConnectionStateEnum.Disconnected:
                    // Each socket close during a match counts once. Example: with
                    // MaxReconnectAttempts 3, the first three closes enter Reconnecting and the
                    // fourth ends the match as a disconnect loss.
                    _selfDisconnectCount += 1;

                    if (_selfDisconnectCount <= _maxReconnectAttempts)
                    {
                        ChangeInMatchState(InMatchStateEnum.Reconnecting);
                    }
                    else
                    {
                        EndGameAbnormallyWithReason(TickShared.GameStateChange.Reason.OpponentDisconnect);
                    }
                    break;
                // Reauthentication after a reconnect is handled by the UserAuth frame in
                // HandleAuthenticationMatchValidResponse, not here.
                case ConnectionStateEnum.Unauthenticated:
                    break;
                case ConnectionStateEnum.Authenticated:
                    break;
            }
        }

        private void HandleAuthenticationMatchValidResponse(bool isInMatch)
        {
            if (isInMatch)
            {
                // If the server still has this client in a match, a client that is out of the
                // match or reconnecting starts rejoining. Other states are kept.
                if (_inMatchState == InMatchStateEnum.NotInMatch || _inMatchState == InMatchStateEnum.Reconnecting)
                {
                    ChangeInMatchState(InMatchStateEnum.Rejoining);
                }
            }
            else if (_inMatchState != InMatchStateEnum.NotInMatch)
            {
                // If the server says this client is no longer in a match but the client thinks it
                // is, the match ends as a disconnect loss.
                EndGameAbnormallyWithReason(TickShared.GameStateChange.Reason.OpponentDisconnect);
            }
        }

        private void HandlePlayerDisconnected(TickShared.PlayerDisconnected update)
        {
            // Updates about this player are ignored here. Only the opponent's disconnects count,
            // and only once match info exists.
            if (_matchInfo == null || update.PlayerId == _matchInfo.PlayerId)
            {
                return;
            }

            if (!InMatch)
            {
                return;
            }

            // Server figures replace the local ones. Example: MaxReconnectAttempts 3 with 1
            // attempt remaining gives an opponent disconnect count of 2.
            _opponentReconnectSecondsRemaining = update.RemainingReconnectSeconds;
            _opponentDisconnectCount = _maxReconnectAttempts - update.RemainingReconnectAttempts;

            // A self disconnect in progress keeps priority. The opponent overlay appears only from
            // play, from rejoining, or during an opponent wait already under way.
            switch (_inMatchState)
            {
                case InMatchStateEnum.InPlay:
                case InMatchStateEnum.Rejoining:
                case InMatchStateEnum.WaitingForOpponent:
                    ChangeInMatchState(InMatchStateEnum.WaitingForOpponent);
                    break;
                case InMatchStateEnum.NotInMatch:
                case InMatchStateEnum.Reconnecting:
                    break;
            }
        }

        private void HandlePlayerReconnected(TickShared.PlayerReconnected update)
        {
            if (_matchInfo == null)
            {
                return;
            }

            if (!InMatch)
            {
                return;
            }

            // For this player, the server's attempt count and remaining time replace the local
            // ones without changing the in-match state. An opponent reconnect during an opponent
            // wait switches to waiting for them to load.
            if (update.PlayerId == _matchInfo.PlayerId)
            {
                _selfDisconnectCount = _maxReconnectAttempts - update.RemainingReconnectAttempts;
                _selfReconnectSecondsRemaining = update.RemainingReconnectSeconds;
            }
            else if (_inMatchState == InMatchStateEnum.WaitingForOpponent)
            {
                ChangeInMatchState(InMatchStateEnum.WaitingForOpponentToLoad);
            }
        }

        private void ChangeInMatchState(InMatchStateEnum targetState)
        {
            // An unchanged state does nothing, not even an overlay refresh.
            if (targetState == _inMatchState)
            {
                return;
            }

            _inMatchState = targetState;
            switch (_inMatchState)
            {
                // Rejoining asks the game model to send its load progress.
                case InMatchStateEnum.Rejoining:
                    if (GameModel.Instance != null)
                    {
                        // Send this reconnected player their load data
                        GameModel.Instance.SendProgressUpdates();
                    }
                    break;
                case InMatchStateEnum.Reconnecting:
                    if (GameModel.Instance != null)
                    {
                        // Pretend there was an update for a pause so we can properly pause the game.
                        TickShared.GameStateChange.State currentState = GameModel.Instance.GameState;
                        // Only a running countdown or sudden phase is paused. The matching paused
                        // state goes to the game model as an opponent disconnect update stamped
                        // with the current elapsed time.
                        if (currentState == TickShared.GameStateChange.State.Countdown
                            || currentState == TickShared.GameStateChange.State.Sudden)
                        {
                            TickShared.GameStateChange.State newState =
                                currentState == TickShared.GameStateChange.State.Countdown
                                ? TickShared.GameStateChange.State.CountdownPaused
                                : TickShared.GameStateChange.State.SuddenPaused;
                            TickShared.OutgoingGameUpdate update =
                                new TickShared.OutgoingGameUpdate
                                {
                                    type = TickShared.OutgoingGameUpdate.Type.GameStateChanged,
                                    GameTime = TimeManager.ElapsedTime,
                                    GameStateChanged = new TickShared.GameStateChange
                                    {
                                        TargetState = newState,
                                        StateChangeReason = TickShared.GameStateChange.Reason.OpponentDisconnect
                                    }
                                };
                            GameModel.Instance.ProcessUpdate(update);
                        }
                    }
                    break;
            }
            // Runs after every real change, so the overlay always matches the new state.
            UpdateOverlay();
        }

        private void UpdateOverlay()
        {
            // The overlay is removed outside the main game scene, during play, outside a match, or
            // in an offline game. Because of short-circuiting, the offline check runs only in the
            // main game scene.
            if (SceneManager.CurrentScene != SceneManager.Scene.MainGame
                || _inMatchState == InMatchStateEnum.InPlay
                || _inMatchState == InMatchStateEnum.NotInMatch
                || SceneManager.MainGameInfo.IsOffline)
            {
                RemoveOverlay();
                return;
            }

            // Each case makes sure the overlay and page exist, then switches the page's content,
            // reusing an open overlay across states.
            switch (_inMatchState)
            {
                case InMatchStateEnum.Rejoining:
                    InitializeOverlay();
                    _reconnectPage.ShowRejoining();
                    break;
                case InMatchStateEnum.Reconnecting:
                    InitializeOverlay();
                    _reconnectPage.ShowSelfDisconnect(_selfDisconnectCount, _maxReconnectAttempts, _matchInfo.OpponentUsername);
                    break;
                case InMatchStateEnum.WaitingForOpponent:
                    InitializeOverlay();
                    _reconnectPage.ShowOpponentDisconnect(_opponentDisconnectCount, _maxReconnectAttempts, _matchInfo.OpponentUsername);
                    break;
                case InMatchStateEnum.WaitingForOpponentToLoad:
                    InitializeOverlay();
                    _reconnectPage.ShowWaitingForOpponentToLoad(_matchInfo.OpponentUsername);
                    break;
            }
        }

        private void RemoveOverlay()
        {
            if (_reconnectOverlay != null)
            {
                // Both references are dropped so the next InitializeOverlay builds a fresh pair.
                _reconnectOverlay.Close();
                _reconnectOverlay = null;
                _reconnectPage = null;
            }
        }

        private void InitializeOverlay()
        {
            // Creates only what is missing. The page is attached to the overlay only when a new
            // page is made.
            if (_reconnectOverlay == null)
            {
                _reconnectOverlay = LockedOverlay.Create();
            }
            if (_reconnectPage == null)
            {
                _reconnectPage = ReconnectOverlayPage.Create();
                OverlayManager.CreateStandalone(_reconnectOverlay, _reconnectPage, kReconnectDepthOffset);
            }
        }

        private void SendEnterMatchAnalytics(MainGameSceneInfo matchInfo)
        {
            Dictionary<string, object> matchInfoEvents = new Dictionary<string, object>();
            // Every event carries the player's army and the connection status. Fields specific to
            // each match type are added per case.
            matchInfoEvents["army_comp"] = Utility.ConvertToDisplayNames(matchInfo.SelfArmy);

            string eventTitle = null;
            switch (_matchType)
            {
                case MatchType.PvP:
                    eventTitle = "Play: PvP Start";
                    matchInfoEvents["opponent"] = matchInfo.OpponentUsername;
                    matchInfoEvents["map"] = matchInfo.MapId;
                    matchInfoEvents["mode"] = "deathmatch 10:10";
                    break;
                case MatchType.PvE:
                    eventTitle = "Play: PvE Start";
                    matchInfoEvents["ai_army"] = Utility.ConvertToDisplayNames(matchInfo.OpponentArmy);
                    matchInfoEvents["map"] = matchInfo.MapId;
                    break;
                case MatchType.Campaign:
                    eventTitle = "Play: Level Start";
                    // Campaign fields come from the mission data for the stored mission id.
                    var missionData = CampaignManager.Instance.MissionDataForId(_missionId);
                    matchInfoEvents["level"] = missionData.MissionId;
                    matchInfoEvents["current_stars"] = missionData.Stars;
                    matchInfoEvents["high_score"] = missionData.HighScore;
                    break;
            }
            matchInfoEvents["connection_status"] = ApplicationGlobal.CurrentConnection;

            // An Uninitialized match sets no title, so nothing is sent.
            if (eventTitle != null)
            {
                Analytics.SendEvent(eventTitle, matchInfoEvents);
                MobileAppTracking.TrackAction(eventTitle);
            }
        }

        private void SendEnterMatchQueueAnalytics()
        {
            Analytics.SendEvent("Play: PvP Queue");
        }

        private void SendCancelMatchQueueAnalytics()
        {
            Dictionary<string, object> cancelInfo = new Dictionary<string, object>();
            // Example: a 12.6 second wait is sent as 13.
            cancelInfo["queue_time"] = Mathf.RoundToInt(MatchWaitSeconds);
            Analytics.SendEvent("Play: PvP Queue Cancel", cancelInfo);
        }

        private void SendPvpMatchFoundAnalytics()
        {
            Dictionary<string, object> cancelInfo = new Dictionary<string, object>();
            cancelInfo["queue_time"] = Mathf.RoundToInt(MatchWaitSeconds);
            // The pvp type is whatever the last queue or challenge request set.
            cancelInfo["pvp_type"] = _pvpType.ToString();
            Analytics.SendEvent("Play: PvP Match Found", cancelInfo);
        }

        private void SendRequestChallengeFailureAnalytics(TickApi.RequestChallengeResponse.ErrorEnum error)
        {
            Dictionary<string, object> cancelInfo = new Dictionary<string, object>();
            // The challenge type reflects the last value set, for example Rematch from
            // RematchGame.
            cancelInfo["challenge_type"] = _pvpType.ToString();
            cancelInfo["error"] = error.ToString();
            Analytics.SendEvent("Challenge: Fail", cancelInfo);
        }

        private void SendChallengeAnalytics(string eventName)
        {
            Dictionary<string, object> cancelInfo = new Dictionary<string, object>();
            cancelInfo["challenge_type"] = _pvpType.ToString();
            Analytics.SendEvent(eventName, cancelInfo);
        }

        private void SendDisconnectMatchVictoryAnalytics(int matchDurationSeconds, int opponentDisconnectCount)
        {
            Dictionary<string, object> matchOutcomeInfo = new Dictionary<string, object>();
            matchOutcomeInfo["match_time"] = matchDurationSeconds;
            matchOutcomeInfo["opp_disc_count"] = opponentDisconnectCount;
            Analytics.SendEvent("Disconnect: Victory PvP", matchOutcomeInfo);
        }

        private void SendMatchDisconnectAnalytics(string reason)
        {
            Dictionary<string, object> matchDisconnectInfo = new Dictionary<string, object>();
            // The disconnect count already includes this close. The remaining reconnect time is
            // rounded to whole seconds.
            matchDisconnectInfo["disc_count"] = _selfDisconnectCount;
            matchDisconnectInfo["disc_seconds_left"] = Mathf.RoundToInt(_selfReconnectSecondsRemaining);
            matchDisconnectInfo["multitasking"] = GameSocket.IsApplicationPaused;
            matchDisconnectInfo["match_type"] = _matchType.ToString();
            matchDisconnectInfo["ping"] = GameSocket.RecentLatencyMilliseconds;
            matchDisconnectInfo["connection_authenticated"] = AuthenticationManager.AuthenticatedConnection;
            matchDisconnectInfo["connection_status"] = ApplicationGlobal.CurrentConnection;
            matchDisconnectInfo["reason"] = reason;
            Analytics.SendEvent("Disconnect: Match", matchDisconnectInfo);
        }

        private void SendLobbyDisconnectAnalytics(string reason)
        {
            Dictionary<string, object> lobbyDisconnectInfo = new Dictionary<string, object>();
            lobbyDisconnectInfo["multitasking"] = GameSocket.IsApplicationPaused;
            lobbyDisconnectInfo["ping"] = GameSocket.RecentLatencyMilliseconds;
            lobbyDisconnectInfo["connection_authenticated"] = AuthenticationManager.AuthenticatedConnection;
            lobbyDisconnectInfo["connection_status"] = ApplicationGlobal.CurrentConnection;
            lobbyDisconnectInfo["reason"] = reason;
            Analytics.SendEvent("Disconnect: Lobby", lobbyDisconnectInfo);
        }

        private void SendPlayErrorAnalytics(string error)
        {
            Dictionary<string, object> errorInfo = new Dictionary<string, object>();
            // The error text is either a reason from CanEnterGame or the name of a server error
            // enum value.
            errorInfo["error"] = error;
            Analytics.SendEvent("Play: Error", errorInfo);
        }
    }
