/*
 * Debug overlay page that drives a mock websocket. Its buttons simulate disconnects and reconnects
 * for the local player and the opponent, toggle disconnect-on-next-event flags, and cycle
 * auto-reconnect delays. The click handler and the per-frame label refresh both first check that
 * GameSocket.SocketBehaviour is a MockWebsocketBehaviour. When it is not, labels are left
 * unchanged and a click only shows a toast. Start and OnDestroy attach and detach one click
 * handler on the same thirteen buttons, and the handler picks its action by comparing the clicked
 * object with each field.
 */
using System;

using UnityEngine;

public class DebugMockServerMenu : OverlayPage
{
	/// <summary>
	/// Buttons acting on the local player's connection and its disconnect-on-next-event flags.
	/// </summary>
	[SerializeField] private GameObject _disconnectSelf;
	[SerializeField] private GameObject _reconnectSelf;
	[SerializeField] private GameObject _disconnectOnNextMatchFound;
	[SerializeField] private GameObject _disconnectOnNextReady;
	[SerializeField] private GameObject _disconnectOnNextStart;
	
	/// <summary>
	/// Opponent counterparts of the three disconnect-on-next flags above.
	/// </summary>
	[SerializeField] private GameObject _discOpponentOnNextMatchFound;
	[SerializeField] private GameObject _discOpponentOnNextReady;
	[SerializeField] private GameObject _discOpponentOnNextStart;

	[SerializeField] private GameObject _disconnectOpponent;
	[SerializeField] private GameObject _reconnectOpponent;
	
	/// <summary>
	/// Buttons that cycle the two reconnect delays and toggle whether the opponent reconnects with
	/// game state.
	/// </summary>
	[SerializeField] private GameObject _reconnectSelfSeconds;
	[SerializeField] private GameObject _reconnectOpponentSeconds;
	[SerializeField] private GameObject _reconnectOpponentGameState;


	//--- Overridable Functions ---
	protected virtual void Start()
	{
		UIEventListener.Get(_disconnectSelf).onClick += HandleOnClick;
		UIEventListener.Get(_reconnectSelf).onClick += HandleOnClick;
		UIEventListener.Get(_disconnectOnNextMatchFound).onClick += HandleOnClick;
		UIEventListener.Get(_disconnectOnNextReady).onClick += HandleOnClick;
		UIEventListener.Get(_disconnectOnNextStart).onClick += HandleOnClick;
		UIEventListener.Get(_reconnectSelfSeconds).onClick += HandleOnClick;
		
		UIEventListener.Get(_disconnectOpponent).onClick += HandleOnClick;
		UIEventListener.Get(_reconnectOpponent).onClick += HandleOnClick;
		UIEventListener.Get(_discOpponentOnNextMatchFound).onClick += HandleOnClick;
		UIEventListener.Get(_discOpponentOnNextReady).onClick += HandleOnClick;
		UIEventListener.Get(_discOpponentOnNextStart).onClick += HandleOnClick;
		UIEventListener.Get(_reconnectOpponentSeconds).onClick += HandleOnClick;
		UIEventListener.Get(_reconnectOpponentGameState).onClick += HandleOnClick;

		// Each time this page starts it switches the opponent's reconnect-with-game-state flag on,
		// whatever it was set to before.
		if ( GameSocket.SocketBehaviour is MockWebsocketBehaviour )
		{
			MockWebsocketBehaviour socket = (MockWebsocketBehaviour) GameSocket.SocketBehaviour;
			socket.OpponentReconnectWithGameState = true;
		}
		
	}

	/// <summary>
	/// This list must mirror Start's list exactly; a button left out would keep a handler pointing
	/// at this destroyed page.
	/// </summary>
	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_disconnectSelf).onClick -= HandleOnClick;
		UIEventListener.Get(_reconnectSelf).onClick -= HandleOnClick;
		UIEventListener.Get(_disconnectOnNextMatchFound).onClick -= HandleOnClick;
		UIEventListener.Get(_disconnectOnNextReady).onClick -= HandleOnClick;
		UIEventListener.Get(_disconnectOnNextStart).onClick -= HandleOnClick;
		UIEventListener.Get(_reconnectSelfSeconds).onClick -= HandleOnClick;
		
		UIEventListener.Get(_disconnectOpponent).onClick -= HandleOnClick;
		UIEventListener.Get(_reconnectOpponent).onClick -= HandleOnClick;
		UIEventListener.Get(_discOpponentOnNextMatchFound).onClick -= HandleOnClick;
		UIEventListener.Get(_discOpponentOnNextReady).onClick -= HandleOnClick;
		UIEventListener.Get(_discOpponentOnNextStart).onClick -= HandleOnClick;
		UIEventListener.Get(_reconnectOpponentSeconds).onClick -= HandleOnClick;
		UIEventListener.Get(_reconnectOpponentGameState).onClick -= HandleOnClick;
	}

	protected virtual void Update()
	{
		// Without a mock socket the labels are never written, so they keep whatever text the
		// prefab gives them.
		if( GameSocket.SocketBehaviour is MockWebsocketBehaviour )
		{
			MockWebsocketBehaviour socket = (MockWebsocketBehaviour) GameSocket.SocketBehaviour;

			UILabel reconnectSelfSecondsLabel = _reconnectSelfSeconds.GetComponentInChildren<UILabel>();
			UILabel reconnectOpponentSecondsLabel = _reconnectOpponentSeconds.GetComponentInChildren<UILabel>();

			reconnectSelfSecondsLabel.text = String.Format("Reconnect in {0}", socket.ReconnectAfterSeconds);
			reconnectOpponentSecondsLabel.text = String.Format("Opponent Reconnect in {0}", socket.OpponentReconnectAfterSeconds);

			// Each YES or NO mirrors a flag on the socket. The opponent labels use the same
			// wording as the self labels, so only the button they sit on tells them apart.
			_disconnectOnNextMatchFound.GetComponentInChildren<UILabel>().text = "Disconnect On Next MatchFound: " + ( socket.DisconnectOnNextMatchFound ? "YES" : "NO");
			_disconnectOnNextReady.GetComponentInChildren<UILabel>().text = "Disconnect On Next Ready: " + ( socket.DisconnectOnNextGameReady ? "YES" : "NO");
			_disconnectOnNextStart.GetComponentInChildren<UILabel>().text = "Disconnect On Next Start: " + ( socket.DisconnectOnNextGameStarted ? "YES" : "NO");

			_discOpponentOnNextMatchFound.GetComponentInChildren<UILabel>().text = "Disconnect On Next MatchFound: " + ( socket.OpponentDisconnectOnNextMatchFound ? "YES" : "NO");
			_discOpponentOnNextReady.GetComponentInChildren<UILabel>().text = "Disconnect On Next Ready: " + ( socket.OpponentDisconnectOnNextGameReady ? "YES" : "NO");
			_discOpponentOnNextStart.GetComponentInChildren<UILabel>().text = "Disconnect On Next Start: " + ( socket.OpponentDisconnectOnNextGameStarted ? "YES" : "NO");
			_reconnectOpponentGameState.GetComponentInChildren<UILabel>().text = "Opponent Reconnect with Game State: " + ( socket.OpponentReconnectWithGameState ? "YES" : "NO");

			_reconnectSelfSeconds.GetComponentInChildren<UILabel>().text = "Auto Reconnect after: " + socket.ReconnectAfterSeconds;
			_reconnectOpponentSeconds.GetComponentInChildren<UILabel>().text = "Auto Opponent Reconnect after: " + socket.OpponentReconnectAfterSeconds;
		}
	}

	private void HandleOnClick( GameObject clickedObject )
	{
		// The type test runs on every click. With any other socket behaviour no action branch
		// runs, and a toast says the features are disabled.
		if ( GameSocket.SocketBehaviour is MockWebsocketBehaviour )
		{
			MockWebsocketBehaviour socket = (MockWebsocketBehaviour) GameSocket.SocketBehaviour;

			if ( clickedObject == _disconnectSelf )
			{
				socket.SimulateSelfDisconnect();
			}
			else if(clickedObject == _reconnectSelf)
			{
				socket.SimulateReconnect();
			}
			else if( clickedObject == _disconnectOnNextMatchFound )
			{
				// The flags live on the socket, not in this page, so the page keeps no state of
				// its own.
				socket.DisconnectOnNextMatchFound = !socket.DisconnectOnNextMatchFound;
			}
			else if ( clickedObject == _disconnectOnNextReady )
			{
				socket.DisconnectOnNextGameReady = !socket.DisconnectOnNextGameReady;
			}
			else if ( clickedObject == _disconnectOnNextStart )
			{
				socket.DisconnectOnNextGameStarted = !socket.DisconnectOnNextGameStarted;
			}
			else if ( clickedObject == _reconnectSelfSeconds )
			{
				// Adds 5 and wraps modulo 36. From 0 the values go 0, 5, …, 35, then 40 % 36 = 4,
				// then 9, …, 34, then 39 % 36 = 3. Later cycles are therefore offset from
				// multiples of 5.
				socket.ReconnectAfterSeconds = (socket.ReconnectAfterSeconds + 5)%36;
			}
			else if ( clickedObject == _disconnectOpponent )
			{
				socket.SimulateOpponentDisconnect();
			}
			else if ( clickedObject == _reconnectOpponent )
			{
				socket.SimulateOpponentReconnect();
			}
			else if ( clickedObject == _reconnectOpponentGameState )
			{
				// Start sets this flag to true, so the first click on this button turns it off.
				socket.OpponentReconnectWithGameState = !socket.OpponentReconnectWithGameState;
			}
			else if ( clickedObject == _discOpponentOnNextMatchFound )
			{
				socket.OpponentDisconnectOnNextMatchFound = !socket.OpponentDisconnectOnNextMatchFound;
			}
			else if ( clickedObject == _discOpponentOnNextReady )
			{
				socket.OpponentDisconnectOnNextGameReady = !socket.OpponentDisconnectOnNextGameReady;
			}
			else if ( clickedObject == _discOpponentOnNextStart )
			{
				socket.OpponentDisconnectOnNextGameStarted = !socket.OpponentDisconnectOnNextGameStarted;
			}
			else if ( clickedObject == _reconnectOpponentSeconds )
			{
				// Same add-5, modulo-36 cycle as the local reconnect delay.
				socket.OpponentReconnectAfterSeconds = (socket.OpponentReconnectAfterSeconds + 5)%36;
			}
		}
		else
		{
			ToastManager.ShowMessage( string.Empty, "Not using FakeMockServer as host, all of these features are disabled!" );
		}
	}
}
