/*
 * Wraps a WebSocketSharp socket whose callbacks only set flags or enqueue payloads, and turns them
 * into C# events raised from Update on the Unity main thread. AttemptConnection runs as a
 * coroutine that builds or reconnects the socket until it reports OPEN, raising ConnectTimedOut
 * after each failed wait. Sends, pings and dispatched events refresh an activity timestamp. Awake
 * must run before Update or SendPing, since it creates the queues and stopwatch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using WebSocketSharp;
using CloseEventArgs = WebSocketSharp.CloseEventArgs;

// Derive from this class to implement web socket functionality.

public class WebSocketBehaviour : MonoBehaviour
{
	public delegate void SocketMessageDelegate(string message);

	public delegate void SocketBinaryMessageDelegate(byte[] message);

	public delegate void SocketClosedDelegate(ushort closeCode, string closeReason);

	public delegate void SocketDelegate();

	public delegate void SocketErrorDelegate(string error);

	public delegate void SocketPingDelegate(int milliseconds);

	public const int kConnectionTimeOutSeconds = 5;
	public const int kRetryDelaySeconds = 5;

	/// <summary>
	/// Reset and started by SendPing; its elapsed milliseconds are read when a PONG frame arrives,
	/// giving the round-trip time.
	/// </summary>
	protected Stopwatch _pingRoundTripStopwatch;

	private WebSocket _socket;
	private string _url;
	/// <summary>
	/// Shared between the socket callback that enqueues and Update that dequeues, so both sides
	/// lock the queue itself.
	/// </summary>
	private Queue<string> _messagesToProcess;
	private Queue<byte[]> _binaryMessagesToProcess;

	// Connection state variables are set by threaded events so Unity API can only be called from the main thread.
	private bool _didOpenEventOccur;
	private bool _didCloseEventOccur;
	private string _closedReason;
	private ushort _closedCode;
	private bool _didErrorEventOccur;
	private string _errorEventString;
	private bool _didReceivePong;
	private int _pingSendReceiveMilliseconds;
	/// <summary>
	/// True from the start of AttemptConnection until its loop sees an open socket; a second
	/// Connect during that time returns at once.
	/// </summary>
	private bool _isAttemptingConnection;
	private float _lastSocketActivityTime;


	#region Events

	public event SocketMessageDelegate MessageReceived;
	public event SocketBinaryMessageDelegate BinaryMessageReceived;
	public event SocketClosedDelegate Closed;
	public event SocketDelegate Opened;
	public event SocketErrorDelegate Errored;
	public event SocketPingDelegate PingResponseReceived;
	public event SocketDelegate ConnectTimedOut;

	#endregion

	#region Properties

	public virtual bool IsAttemptingConnection { get { return _isAttemptingConnection; } }

	public virtual bool IsConnected
	{
		get { return _socket != null && _socket.ReadyState == WsState.OPEN; }
	}

	public virtual WsState Status
	{
		get { return _socket.ReadyState; }
	}

	public virtual string Url
	{
		get
		{
			if (_socket == null)
				return string.Empty;
			else
				return _socket.Url.AbsoluteUri;
		}
	}

	/// <summary>
	/// For example, last activity at 100.0 read at 103.5 gives 3.5 seconds.
	/// </summary>
	public float SecondsSinceLastActivity
	{
		get { return Time.realtimeSinceStartup - _lastSocketActivityTime; }
	}

	#endregion

	/// <summary>
	/// For debugging connection error.
	/// </summary>
	public void DebugTestInjectError()
	{
		// Goes through the same handler as real socket errors, so Errored fires on the next
		// Update.
		HandleSocketError(this, new ErrorEventArgs("Fake Error"));
	}

	public virtual void Send(string message)
	{
		if (_socket != null && _socket.ReadyState == WsState.OPEN)
		{
			_socket.Send(message);
			UpdateActivityTime();
		}
	}

	public virtual void Send(byte[] data)
	{
		if (_socket != null && _socket.ReadyState == WsState.OPEN)
		{
			_socket.Send(data);
			UpdateActivityTime();
		}
	}

	public virtual void SendPing()
	{
		if (_socket != null && _socket.ReadyState == WsState.OPEN)
		{
			_socket.SendPing();
			_pingRoundTripStopwatch.Reset();
			_pingRoundTripStopwatch.Start();
			UpdateActivityTime();
		}
	}

	/// <summary>
	/// Changing the URL while an attempt is running makes that loop build a new socket on its next
	/// pass, since it compares the socket URL with this value.
	/// </summary>
	public virtual void ConnectToHost(string inHost)
	{
		_url = inHost;

		Connect();
	}

	public virtual void Connect()
	{
		StartCoroutine(AttemptConnection());
	}

	/// <summary>
	/// The Closed event arrives later through HandleSocketClose and Update. An attempt still in
	/// progress keeps retrying afterwards, because its loop ends only on an open socket.
	/// </summary>
	public virtual void Close()
	{
		if (_socket != null)
			_socket.Close(CloseStatusCode.NORMAL);
	}

	#region MonoBehaviour - Protected

	protected virtual void Awake()
	{
		_pingRoundTripStopwatch = new Stopwatch();
		_messagesToProcess = new Queue<string>();
		_binaryMessagesToProcess = new Queue<byte[]>();
	}

	protected virtual void Update()
	{
		// Each flag holds one pending event, so several of a kind arriving before one Update are
		// raised once, with the latest reason or message.
		if (_didOpenEventOccur)
		{
			if (Opened != null)
				Opened();

			UpdateActivityTime();

			_didOpenEventOccur = false;
		}

		if (_didErrorEventOccur)
		{
			if (Errored != null)
				Errored(_errorEventString);

			_errorEventString = null;
			_didErrorEventOccur = false;
		}

		if (_messagesToProcess.Count > 0)
		{
			UpdateActivityTime();

			// Without a subscriber the queue is left untouched, so messages wait until a handler
			// is attached and a later Update runs.
			if (MessageReceived != null)
			{
				while (_messagesToProcess.Count > 0)
				{
					string message;
					lock (_messagesToProcess)
						message = _messagesToProcess.Dequeue();
					MessageReceived(message);
				}
			}
		}

		if (_binaryMessagesToProcess.Count > 0)
		{
			UpdateActivityTime();

			if (BinaryMessageReceived != null)
			{
				while (_binaryMessagesToProcess.Count > 0)
				{
					byte[] data;
					lock (_binaryMessagesToProcess)
						data = _binaryMessagesToProcess.Dequeue();
					BinaryMessageReceived(data);
				}
			}
		}

		if (_didReceivePong)
		{
			if (PingResponseReceived != null)
				PingResponseReceived(_pingSendReceiveMilliseconds);

			_didReceivePong = false;
			UpdateActivityTime();
		}

		// Close is handled last, so within one frame subscribers see messages queued before it
		// first.
		if (_didCloseEventOccur)
		{
			if (Closed != null)
				Closed(_closedCode, _closedReason);

			_didCloseEventOccur = false;
		}
	}

	protected void RaiseConnectTimedOut()
	{
		if (ConnectTimedOut != null)
		{
			ConnectTimedOut();
		}
	}

	#endregion

	#region Connection Management

	private IEnumerator AttemptConnection()
	{
		if (_isAttemptingConnection)
			yield break;

		_isAttemptingConnection = true;

		// Waits for the GameSocket.GetIpAddress coroutine when no address is cached, since the
		// socket constructor takes that address.
		if (string.IsNullOrEmpty(GameSocket.IpAddress))
			yield return StartCoroutine(GameSocket.GetIpAddress());

		// Keep going until we're connected.
		while (_socket == null || _socket.Url.AbsoluteUri != _url || _socket.ReadyState != WsState.OPEN)
		{
			if (_socket != null)
				_socket.Close();

			// Flags are cleared after the previous socket is closed and before the new attempt
			// starts, so an event raised before this point by the previous socket is dropped.
			_didOpenEventOccur = false;
			_didErrorEventOccur = false;
			_didCloseEventOccur = false;
			_didReceivePong = false;

			if (_socket == null || _socket.Url.AbsoluteUri != _url)
			{
				// A new socket is built on the first pass or when the target URL has changed;
				// otherwise the existing one is reconnected.
				_socket = new WebSocket(_url, GameSocket.IpAddress, HandleSocketOpen, HandleSocketMessage, HandleSocketError, HandleSocketClose, new string[0]);
			}
			else
			{
				_socket.Connect();
			}

			// Wait for the connection result.
			yield return new WaitForSeconds(kConnectionTimeOutSeconds);

			// If we're not connected...
			if (_socket.ReadyState != WsState.OPEN)
			{
				// A failed attempt costs the five-second wait plus the five-second retry delay, so
				// ConnectTimedOut fires about 5, 15, 25 seconds after the first attempt begins.
				RaiseConnectTimedOut();

				// Wait between connection attempts.
				yield return new WaitForSeconds(kRetryDelaySeconds);
			}
		}

		_isAttemptingConnection = false;
	}

	#endregion

	#region Socket Event Handling

	protected void HandleSocketOpen(object sender, EventArgs e)
	{
		_didOpenEventOccur = true;
	}

	protected void HandleSocketError(object sender, ErrorEventArgs errorEventArgs)
	{
		_errorEventString = errorEventArgs.Message;
		_didErrorEventOccur = true;
	}

	protected void HandleSocketClose(object sender, CloseEventArgs close)
	{
		_closedReason = close.Reason;
		_closedCode = close.Code;
		_didCloseEventOccur = true;
	}

	/// <summary>
	/// Frame types other than text, binary and pong are ignored.
	/// </summary>
	protected void HandleSocketMessage(object sender, MessageEventArgs message)
	{
		switch (message.Type)
		{
			case Opcode.TEXT:
				lock (_messagesToProcess)
					_messagesToProcess.Enqueue(message.Data);
				break;
			case Opcode.BINARY:
				lock (_binaryMessagesToProcess)
					_binaryMessagesToProcess.Enqueue(message.RawData);
				break;
			case Opcode.PONG:
				_pingSendReceiveMilliseconds = (int) _pingRoundTripStopwatch.ElapsedMilliseconds;
				_didReceivePong = true;
				break;
		}
	}

	#endregion

	protected void UpdateActivityTime()
	{
		_lastSocketActivityTime = Time.realtimeSinceStartup;
	}


}
