/*
 * Owns the one game WebSocket connection. Static methods allow connecting only after Activate,
 * messages go out through Send, and incoming bytes come back through HandleBinaryMessageReceived,
 * which puts referee NewFrame updates into a shared update queue and raises FrameReceived for
 * every other frame. Connection health is watched three ways: a reply timer per send, a keep-alive
 * ping loop started when the socket opens, and a sliding window of in-match ping spikes. Every
 * failure goes through Reconnect, which destroys the socket component and creates a new one. State
 * sits in static fields plus one instance captured in Awake, so the static members need Awake to
 * have run first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.IO;

using UnityEngine;

using LitJson;
using TickApi;
using WebSocketSharp;

using TickShared;

public class GameSocket : MonoBehaviour
{
	#region Constants
	
	private const string kConnectionConfigPath = "DefaultConfigs/ConnectionConf";
	public const string kProductionHost = "wss://tick.studio.example";
	public const string kMockHost = "FakeMockServer";

	#endregion

	#region Public Events And Properties

	public delegate void FrameReceivedDelegate(ServerOutbound frame);

	public delegate void SocketClosedDelegate(string reason, bool intentional);
	public delegate void SocketDelegate();
	public delegate void SocketErrorDelegate(string error);

	/// <summary>
	/// Raised for each incoming frame except referee NewFrame updates, which go into GameUpdates
	/// instead.
	/// </summary>
	public static event FrameReceivedDelegate FrameReceived;

	public static event SocketClosedDelegate SocketClosed;
	public static event SocketDelegate SocketOpened;
	public static event SocketDelegate SocketTimedOut;
	public static event SocketErrorDelegate SocketErrored;

	public static WebSocketBehaviour SocketBehaviour
	{
		get { return _socket; }
	}

	/// <summary>
	/// Half of the last ping round trip, in whole milliseconds; it reads through _instance, so it
	/// needs Awake to have run.
	/// </summary>
	public static int RecentLatencyMilliseconds
	{
		get { return _instance._recentLatencyMilliseconds; }
	}

	public static bool IsConnected
	{
		get { return (_socket != null && _socket.IsConnected); }
	}

	/// <summary>
	/// Static, so it outlives any single GameSocket; Awake creates it and subscribes
	/// HandleGameInputWritten only while it is still null.
	/// </summary>
	public static ClientGameUpdateQueue GameUpdates
	{
		get { return _gameUpdates; }
	}

	public static string Url
	{
		get { return (_socket != null ? _socket.Url : null); }
	}

	public static bool IsApplicationPaused
	{
		get { return _isApplicationPaused; }
	}

	public static bool IsActivated
	{
		get { return _isActivated; }
	}

	public static bool IsValidated
	{
		get { return _isValidated; }
	}

	public static string IpAddress
	{
		get { return _ipAddress; }
	}

	#endregion

	#region Public Static Methods

	// Wake up the instance, so that connections are allowed.
	public static void Activate()
	{
		// Connect itself never reads this flag; only OnApplicationPause uses it to decide whether
		// to reconnect on resume.
		_isActivated = true;
		Connect();
	}

	// Once we've sent the license to the server & received confirmation
	// back, we can then validate and allow the instance to retain it's
	// background on close for the duration of the session.
	public static void Validate()
	{
		_isValidated = true;
	}

	// Put the instance to sleep, and don't allow connections.
	public static void Deactivate()
	{
		_isActivated = false;

		// Passing true marks this close as intentional for SocketClosed listeners.
		Disconnect("Deactivated", true);
	}

	// If our activated instance becomes invalid, we disconnect,
	// set the validation to false (just in case) and clear the IP address.
	// It can then be reactivated and revalidated in the future.
	public static void Invalidate()
	{
		_ipAddress = string.Empty;
		_isValidated = false;

		Disconnect("Invalidated", true);
	}

	public static void Send(ServerInbound message)
	{
		// A message sent while not connected is dropped without error.
		if (_socket == null || !_socket.IsConnected)
		{
			return;
		}

		byte[] bytes = ServerInbound.SerializeToBytes(message);

		_socket.Send(bytes);

		// Each non-referee send restarts one named timer, and any non-NewFrame frame that arrives
		// stops it. A request left unanswered for _connectionTimeoutSeconds therefore forces a
		// reconnect, and stopping by name first keeps at most one timer running.
		if (message.ApiModule != ServerInbound.ApiModuleEnum.TickReferee)
		{
			_instance.StopCoroutine("SendTimedOut");
			_instance.StartCoroutine("SendTimedOut");
		}
	}

	public static List<Pair<string, string>> AvailableHosts()
	{
		return new List<Pair<string, string>>
		{
			new Pair<string, string>("Production", kProductionHost)
		};
	}

	public static List<Pair<string, string>> AvailableIps()
	{
		List<Pair<string, string>> availableIps = new List<Pair<string, string>>();
		return availableIps;
	}

	/// <summary>
	/// A coroutine, so it must be run through StartCoroutine; on failure _ipAddress keeps its
	/// previous value.
	/// </summary>
	public static IEnumerator GetIpAddress()
	{
		var ipRequest = new WWW("http://api.externalip.net/ip");
		yield return ipRequest;

		if (string.IsNullOrEmpty(ipRequest.error))
		{
			_ipAddress = ipRequest.text;
		}
		else
		{
			Debug.LogError("Error getting external ip: " + ipRequest.error);
		}
	}

	#endregion

	#region Public Instance Methods

	protected virtual void Awake()
	{
		// The static methods reach the component only through this field.
		_instance = this;
		
		// Wait for an activation from an outside action
		_isActivated = false;
		_isValidated = false;
		_ipAddress = string.Empty;

		_waitingForPing = false;
		_recentPings = new Queue<int>();

		if (_gameUpdates == null)
		{
			_gameUpdates = new ClientGameUpdateQueue(false);
			_gameUpdates.InputWritten += HandleGameInputWritten;
		}

		// The certificate is loaded here, before anything can call Connect.
		Policy.Certificate = Policy.LoadServerCertificate();

		LoadConnectionConfig();

		ConfigManager.ConfigChanged += HandleConfigChanged;
	}

	protected virtual void Start()
	{
		MatchManager.MatchStateChanged += HandleMatchStateChanged;
	}

	protected virtual void OnDestroy()
	{
		MatchManager.MatchStateChanged -= HandleMatchStateChanged;
	}

	#endregion

	#region Private Static Methods

	private static void Connect()
	{
		// Prevents a second attempt while one is connected or still connecting.
		if (IsConnected || (_socket != null && _socket.IsAttemptingConnection))
		{
			return;
		}

		_instance.DoConnect(Preferences.HostUrl);
	}

	private static void Disconnect(string reason, bool intentional = false)
	{
		_instance.DoDisconnect(reason, intentional);
	}

	#endregion

	#region Private Instance Methods

	private void DoConnect(string host)
	{
		// With no host set, nothing is created and no connection starts.
		if (host == null)
		{
			return;
		}

		if (_socket == null)
		{
			InitializeSocket(host);
		}

		// Resetting the ping flags and the spike window here gives each new connection a fresh
		// start, so a spike-triggered Reconnect does not trip again on old samples.
		_waitingForPing = false;
		_pingReceived = false;

		ClearConnectionHealthReadings();

		_socket.ConnectToHost(host);
	}

	private void InitializeSocket(string host)
	{
		if (_socket == null)
		{
			// The mock socket is chosen only when the host string equals kMockHost exactly.
			_socket = host == kMockHost ? gameObject.AddComponent<MockWebsocketBehaviour>() : gameObject.AddComponent<WebSocketBehaviour>();
		}

		_socket.Opened += HandleSocketOpened;
		_socket.Closed += HandleSocketClosed;
		_socket.Errored += HandleSocketErrored;
		_socket.BinaryMessageReceived += HandleBinaryMessageReceived;
		_socket.ConnectTimedOut += HandleSocketConnectTimedOut;
		_socket.PingResponseReceived += HandlePingResponseReceived;

		DontDestroyOnLoad(_socket);
	}

	private void DoDisconnect(string reason, bool intentional)
	{
		// Runs even with no socket, stopping KeepAlive, any CheckConnection and the SendTimedOut
		// timer.
		StopAllCoroutines();

		if (_socket == null)
		{
			return;
		}

		// Set around Close so that a Closed event raised during Close is not handled by
		// HandleSocketClosed as an unexpected drop.
		_isDisconnectingSelfInitiated = true;

		_socket.Close();
		
		// Unsubscribed before Destroy; InitializeSocket wires up fresh handlers on the next
		// socket.
		_socket.Opened -= HandleSocketOpened;
		_socket.Closed -= HandleSocketClosed;
		_socket.Errored -= HandleSocketErrored;
		_socket.BinaryMessageReceived -= HandleBinaryMessageReceived;
		_socket.ConnectTimedOut -= HandleSocketConnectTimedOut;
		_socket.PingResponseReceived -= HandlePingResponseReceived;

		Destroy(_socket);

		_socket = null;

		if (SocketClosed != null)
		{
			SocketClosed(reason, intentional);
		}

		_isDisconnectingSelfInitiated = false;
	}

	private void HandleGameInputWritten(TickShared.IncomingGameUpdate update)
	{
		// Inputs are not sent for offline games or when there is no main game info.
		if (_socket == null || !_socket.IsConnected || SceneManager.MainGameInfo == null || SceneManager.MainGameInfo.IsOffline)
		{
			return;
		}

		var frame = RequestFactory.CreateRefereeRequest(TickReferee.FunctionEnum.IncomingGameUpdate);

		frame.TickReferee.IncomingGameUpdate = TickShared.IncomingGameUpdate.SerializeToBytes(update);

		byte[] bytes = ServerInbound.SerializeToBytes(frame);

		// Sent directly rather than through Send, so game inputs start no reply timer.
		_socket.Send(bytes);
	}

	private IEnumerator SendTimedOut()
	{
		yield return new WaitForSeconds(_connectionTimeoutSeconds);
		// Reached only if no non-NewFrame frame arrived within the timeout and nothing else
		// stopped this coroutine.
		Reconnect("toast_connection_timed_out");
	}

	#endregion

	#region Private Socket Event Handlers

	private void Reconnect(string reconnectReason)
	{
		// Skips when a connection attempt is already running, so overlapping health checks cause a
		// single reconnect.
		if (_socket.IsAttemptingConnection)
		{
			return;
		}

		Disconnect(reconnectReason);

		// Connect reaches DoConnect, which also clears the spike readings and ping flags.
		Connect();

		// An empty reason, as passed after a resume from pause, reconnects without a toast and
		// without the later reconnected message.
		if (!string.IsNullOrEmpty(reconnectReason))
		{
			_previouslyLostConnection = true;
			ToastManager.ShowMessage("disconnect_icon", reconnectReason);
		}
	}

	private void HandleBinaryMessageReceived(byte[] bytes)
	{
		ServerOutbound received = ServerOutbound.Deserialize(bytes);

		// NewFrame updates skip the listeners and leave the reply timer running.
		if (received.ApiModule == ServerOutbound.ApiModuleEnum.TickReferee &&
			received.TickReferee.Response == TickReferee.ResponseEnum.NewFrame)
		{
			byte[] frameBytes = received.TickReferee.WrappedOutgoingGameUpdate;
			WrappedOutgoingGameUpdate update = WrappedOutgoingGameUpdate.Deserialize(frameBytes);
			_gameUpdates.WriteUpdate(update);
		}
		else
		{
			StopCoroutine("SendTimedOut");

			if (FrameReceived != null)
			{
				FrameReceived(received);
			}
		}
	}

	private void OnApplicationQuit()
	{
		Disconnect("Application Quit", false);
	}

	private void OnApplicationPause(bool isPaused)
	{
		_isApplicationPaused = isPaused;

		if (isPaused)
		{
			// If we are waiting for the native purchase popup to close (to process the purchase),
			// we don't really want to disconnect just because the popup is opening (e.g iOS App Store popup)
			if (!IapManager.IsShowingNativePurchasePopup)
			{
				// We want to invalidate the IP on App Pause, for security reasons
				// so that we don't keep reconnecting our socket when we return from the background,
				// and potentially expose our game to a hacker (we have not been validated).
				_isValidated = false;
				_ipAddress = string.Empty;
				Disconnect("Application Pause", false);
			}
		}
		else if (_isActivated)
		{
			if (IsConnected)
			{
				// Passing an empty message means a failed check after resume reconnects without a
				// toast.
				StartCoroutine(CheckConnection(string.Empty));
			}
			else
			{
				Connect();
			}
		}
	}

	private void HandleSocketOpened()
	{
		// Set by Reconnect, so this message shows only after a connection loss that had a reason.
		if (_previouslyLostConnection)
		{
			ToastManager.ShowMessage("connected_icon", "toast_connection_reconnected");
			_previouslyLostConnection = false;
		}

		// Started on each open because DoDisconnect stopped the previous loop.
		StartCoroutine(_instance.KeepAlive());

		if (SocketOpened != null)
		{
			SocketOpened();
		}
	}

	private void HandleSocketErrored(string error)
	{
		if (SocketErrored != null)
		{
			SocketErrored(error);
		}
	}

	private void HandleSocketClosed(ushort closeCode, string closeReason)
	{
		// Only unexpected closes trigger a reconnect here.
		if (!_isDisconnectingSelfInitiated)
		{
			Reconnect("toast_connection_closed");

			if (SocketClosed != null)
			{
				SocketClosed(closeReason, false);
			}
		}
	}

	private void HandleSocketConnectTimedOut()
	{
		// The toast stays up for the retry interval.
		ToastManager.ShowMessage("disconnect_icon", "toast_connection_timed_out", _connectionRetryIntervalSeconds);

		if (SocketTimedOut != null)
		{
			SocketTimedOut();
		}
	}

	private void HandlePingResponseReceived(int responseMilliseconds)
	{
		// We want a one-way ping.
		_recentLatencyMilliseconds = responseMilliseconds / 2;

		// Integer division, so a 301 ms round trip stores 150; the spike check compares this
		// halved value.
		CheckConnectionHealth(_recentLatencyMilliseconds);

		// CheckConnection reads this after its wait to decide whether its ping was answered.
		_pingReceived = true;
	}

	private void HandleConfigChanged(List<ConfigKey> changedConfigs)
	{
		if (changedConfigs.Contains(ConfigKey.ConnectionConf))
		{
			LoadConnectionConfig();
		}
	}

	private void HandleMatchStateChanged(MatchManager.MatchStateEnum matchState)
	{
		// Starting each match with an empty window keeps lobby pings out of the spike count.
		if (matchState == MatchManager.MatchStateEnum.InMatch)
		{
			ClearConnectionHealthReadings();
		}
	}

	private void ClearConnectionHealthReadings()
	{
		_recentPings.Clear();
		_spikeCount = 0;
	}

	private void LoadConnectionConfig()
	{
		string configString = null;
		// A served config takes precedence; otherwise the bundled resource is read.
		ConfigValue config = ConfigManager.GetConfig(ConfigKey.ConnectionConf);

		if (config != null && config.Value != null)
		{
			configString = config.Value as string;
		}
		else
		{
			TextAsset connectionConfigAsset = Resources.Load(kConnectionConfigPath) as TextAsset;
			configString = connectionConfigAsset.text;
		}

		Dictionary<string, object> connectionConfig = null;
		// A parse error is swallowed and leaves connectionConfig null before the settings are
		// read.
		try
		{
			using (TextReader reader = new StringReader(configString))
			{
				var jsonReader = new JsonFx.Json.JsonReader(reader);
				var connectionConfigDictionary = jsonReader.Deserialize<Dictionary<string, object>>();
				connectionConfig = Utility.GetValue<Dictionary<string, object>>(connectionConfigDictionary, "connection_conf", null);
			}
		}
		catch (System.Exception)
		{
		}

		// Each setting is read with a fallback, and millisecond values are divided by 1000f, so
		// 5000 becomes 5 seconds.
		_connectionRetryIntervalSeconds = Utility.GetValue(connectionConfig, "connection_retry_interval_ms", 5000) / 1000f;
		_connectionTimeoutSeconds = Utility.GetValue(connectionConfig, "connection_timeout_ms", 5000) / 1000f;
		_lobbyPingIntervalSeconds = Utility.GetValue(connectionConfig, "lobby_ping_interval_ms", 10000) / 1000f;
		_gamePingIntervalSeconds = Utility.GetValue(connectionConfig, "game_ping_interval_ms", 1000) / 1000f;
		_pingTimeoutSeconds = Utility.GetValue(connectionConfig, "ping_timeout_ms", 4000) / 1000f;
		_pingSampleCount = Utility.GetValue(connectionConfig, "ping_sample_count", 10);
		_spikeMilliseconds = Utility.GetValue(connectionConfig, "spike_ms", 350);
		_spikeMaxCount = Utility.GetValue(connectionConfig, "spike_max_count", 2);
	}

	private void CheckConnectionHealth(int pingMilliseconds)
	{
		// Spikes count only during a match.
		if (!MatchManager.InMatch)
		{
			return;
		}

		// The queue keeps at most _pingSampleCount readings, and _spikeCount tracks how many
		// exceed _spikeMilliseconds, updated both on enqueue and on dequeue. With 10 samples, 350
		// ms and a maximum of 2, pings of 400 and 360 within the last ten trigger a reconnect.
		_recentPings.Enqueue(pingMilliseconds);

		if (pingMilliseconds > _spikeMilliseconds)
		{
			_spikeCount++;
		}

		if (_recentPings.Count > _pingSampleCount)
		{
			int tossedPingValue = _recentPings.Dequeue();

			if (tossedPingValue > _spikeMilliseconds)
			{
				_spikeCount--;
			}
		}

		if (_spikeCount >= _spikeMaxCount)
		{
			Reconnect("toast_connection_spiking");
		}
	}

	#endregion

	#region Private Coroutines

	// Super simplistic

	private IEnumerator KeepAlive()
	{
		// The interval is picked once when the loop starts, so entering or leaving a match changes
		// it only after the next socket open.
		float waitTime = MatchManager.InMatch ? _gamePingIntervalSeconds : _lobbyPingIntervalSeconds;

		while (true)
		{
			yield return new WaitForSeconds(waitTime);
			// Each tick starts a separate check; while one is still waiting for its ping, the new
			// ones return at once.
			StartCoroutine(CheckConnection("toast_connection_inactive"));
		}
	}

	private IEnumerator CheckConnection(string reconnectMessage)
	{
		if (_waitingForPing)
		{
			yield break;
		}

		if (_socket.IsConnected)
		{
			_waitingForPing = true;
			_pingReceived = false;

			_socket.SendPing();

			// HandlePingResponseReceived must set _pingReceived within this wait, or the
			// connection is rebuilt.
			yield return new WaitForSeconds(_pingTimeoutSeconds);

			_waitingForPing = false;

			if (!_pingReceived)
			{
				Reconnect(reconnectMessage);
			}
		}
		else
		{
			Reconnect(reconnectMessage);
		}
	}

	#endregion

	#region Private Static Variables

	private static GameSocket _instance;
	private static WebSocketBehaviour _socket;
	private static ClientGameUpdateQueue _gameUpdates;

	private static bool _isApplicationPaused;
	private static bool _isActivated;
	private static bool _isValidated;

	#endregion

	#region Private Instance Variables

	/// <summary>
	/// True only while DoDisconnect is closing the socket.
	/// </summary>
	private bool _isDisconnectingSelfInitiated;
	private bool _previouslyLostConnection;

	private int _recentLatencyMilliseconds;

	private bool _waitingForPing;
	private bool _pingReceived;

	private Queue<int> _recentPings;
	private int _spikeCount;

	private float _connectionRetryIntervalSeconds;
	private float _connectionTimeoutSeconds;
	private float _pingTimeoutSeconds;
	private float _lobbyPingIntervalSeconds;
	private float _gamePingIntervalSeconds;

	private int _pingSampleCount;
	private int _spikeMilliseconds;
	private int _spikeMaxCount;

	#endregion

	private static string _ipAddress = null;
}
