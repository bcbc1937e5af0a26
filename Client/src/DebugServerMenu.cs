/*
 * Debug overlay for picking the server connection and a fake client IP. Start builds one connect
 * button per entry of GameSocket.AvailableHosts and one IP button per entry of AvailableIps, plus
 * a restore button. Update rewrites the connection, authentication and IP text every frame. Every
 * click closes the parent overlay before acting.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugServerMenu : OverlayPage {
	[SerializeField] private UIGrid _serverConnectButtonGrid;
	[SerializeField] private UIGrid _clientIpButtonGrid;
	[SerializeField] private UILabel _connectionStatusLabel;
	[SerializeField] private UILabel _ipLabel;
	[SerializeField] private UIInput _customUrlInput;
	[SerializeField] private GameObject _customUrlButton;
	[SerializeField] private GameObject _disconnectButton;

	private List<GameObject> _serverConnectButtons;
	private List<GameObject> _ipButtons;

	protected virtual void Awake() {
		_serverConnectButtons = new List<GameObject>();
		_ipButtons = new List<GameObject>();
	}

	protected virtual void Start() {
		UIEventListener.Get(_customUrlButton).onClick += HandleOnClick;
		UIEventListener.Get(_disconnectButton).onClick += HandleOnClick;

		// The buttons are added in list order, so _serverConnectButtons[i] stands for
		// hostsMapping[i]. HandleOnClick depends on this match.
		List<Pair<string, string>> hostsMapping = GameSocket.AvailableHosts();
		foreach (Pair<string, string> kvPair in hostsMapping) {
			GameObject newButton = GenericUi.CreateButton(_serverConnectButtonGrid.gameObject, "Connect to " + kvPair.First, 240f, 50f);
			_serverConnectButtons.Add(newButton);
			UIEventListener.Get(newButton).onClick += HandleOnClick;
		}

		List<Pair<string, string>> ipMapping = GameSocket.AvailableIps();
		foreach (Pair<string, string> kvPair in ipMapping) {
			GameObject newButton = GenericUi.CreateButton(_clientIpButtonGrid.gameObject, "Fake Ip: " + kvPair.First, 240f, 50f);
			_ipButtons.Add(newButton);
			UIEventListener.Get(newButton).onClick += HandleIpChange;
		}
		GameObject restoreButton = GenericUi.CreateButton(_clientIpButtonGrid.gameObject, "Restore to Actual Ip", 240f, 50f);
		_ipButtons.Add(restoreButton);
		UIEventListener.Get(restoreButton).onClick += HandleIpChange;
	}

	protected virtual void Update() {
		// The status text is rebuilt from scratch every frame. An empty or null Url shows as Not
		// connected.
		string connectionStatus = string.Empty;
		if (string.IsNullOrEmpty(GameSocket.Url)) {
			connectionStatus += "Not connected\n";
		} else {
			connectionStatus += "Connected to: " + GameSocket.Url + "\n";
		}

		connectionStatus += "Authentication status: ";
		connectionStatus += AuthenticationManager.IsAuthenticated ? "Authenticated\n" : "Not Authenticated\n";
		connectionStatus += AuthenticationManager.HasSavedAuthentication ? "Has saved authentication" : "No saved authentication";
		_connectionStatusLabel.text = connectionStatus;

		string ipAddress = "Ip Address: ";
		ipAddress += GameSocket.IpAddress;
		_ipLabel.text = ipAddress;
	}

	protected virtual void OnDestroy() {
		UIEventListener.Get(_customUrlButton).onClick -= HandleOnClick;
		UIEventListener.Get(_disconnectButton).onClick -= HandleOnClick;

		foreach (Transform child in _serverConnectButtonGrid.transform) {
			UIEventListener.Get(child.gameObject).onClick -= HandleOnClick;
		}
	}

	/// <summary>
	/// IP buttons close the overlay here and do nothing else.
	/// </summary>
	private void HandleIpChange(GameObject clickedObject) {
		ParentOverlay.Close();
	}

	private void HandleOnClick(GameObject clickedObject) {
		ParentOverlay.Close();
		if (clickedObject == _customUrlButton) {
			string url = _customUrlInput.text;
			// The socket restarts only when the typed URL differs from the current one. The new
			// URL is stored in Preferences between Deactivate and Activate.
			if (GameSocket.Url != url) {
				GameSocket.Deactivate();
				Preferences.HostUrl = url;
				GameSocket.Activate();
			}
			return;
		} else if (clickedObject == _disconnectButton) {
			GameSocket.Deactivate();
			return;
		}

		// Any click that is not the custom URL or disconnect button is treated as a host button.
		// For example, the third host button gives IndexOf 2, and hostsMapping[2].Second becomes
		// the URL. Unlike the custom URL path, this path also calls Invalidate before storing the
		// URL.
		List<Pair<string, string>> hostsMapping = GameSocket.AvailableHosts();
		int connectIndex = _serverConnectButtons.IndexOf(clickedObject);
		string newUrl = hostsMapping[connectIndex].Second;
		if (GameSocket.Url != newUrl) {
			GameSocket.Deactivate();
			GameSocket.Invalidate();
			Preferences.HostUrl = newUrl;
			GameSocket.Activate();
		}
	}
}
