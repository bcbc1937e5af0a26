/*
 * Debug overlay for the game in progress. It can force game over through a server error or a local
 * victory, pause client time and toggle enemy control. Update refreshes the pause and enemy
 * control labels every frame. The two game over buttons queue a GameStateChange into GameModel as
 * if it were an incoming update.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugSinglePlayerMenu : OverlayPage {
	[SerializeField] private GameObject _serverErrorButton;
	[SerializeField] private GameObject _winSinglePlayerButton;
	[SerializeField] private GameObject _pauseButton;
	[SerializeField] private GameObject _enemyControlButton;

	protected virtual void Start() {
		UIEventListener.Get(_serverErrorButton).onClick += HandleOnClick;
		UIEventListener.Get(_winSinglePlayerButton).onClick += HandleOnClick;
		UIEventListener.Get(_pauseButton).onClick += HandleOnClick;
		UIEventListener.Get(_enemyControlButton).onClick += HandleOnClick;
	}
	
	protected virtual void Update() {
		_pauseButton.GetComponentInChildren<UILabel>().text = TimeManager.Paused ? "Unpause client" : "Pause client";
		_enemyControlButton.GetComponentInChildren<UILabel>().text = "Enemy control: " + (Preferences.EnemyControlEnabled ? "Enabled" : "Disabled");
	}

	protected virtual void OnDestroy() {
		UIEventListener.Get(_serverErrorButton).onClick -= HandleOnClick;
		UIEventListener.Get(_winSinglePlayerButton).onClick -= HandleOnClick;
		UIEventListener.Get(_pauseButton).onClick -= HandleOnClick;
		UIEventListener.Get(_enemyControlButton).onClick -= HandleOnClick;
	}
	
	private void HandleOnClick(GameObject clickedObject) {
		if (clickedObject == _serverErrorButton) {
			// This acts only when main game info exists and the game is offline. Otherwise the
			// click does nothing and the menu stays open.
			if (SceneManager.MainGameInfo != null && SceneManager.MainGameInfo.IsOffline) {
				TickShared.GameStateChange gameStateChange = new TickShared.GameStateChange();
				gameStateChange.StateChangeReason = TickShared.GameStateChange.Reason.ServerError;
				gameStateChange.TargetState = TickShared.GameStateChange.State.GameOver;
				GameModel.Instance.QueueUpdate(TickShared.IncomingGameUpdate.Type.GameStateChange, gameStateChange);
				Destroy(gameObject);
			}
		} else if (clickedObject == _winSinglePlayerButton) {
			if (SceneManager.MainGameInfo != null && SceneManager.MainGameInfo.IsOffline) {
				TickShared.GameStateChange gameStateChange = new TickShared.GameStateChange();
				gameStateChange.StateChangeReason = TickShared.GameStateChange.Reason.Victory;
				// The victor list holds only the local player's id, so this player is reported as
				// the single winner.
				gameStateChange.VictorPlayerIds = new List<int>(new [] { SceneManager.MainGameInfo.PlayerId });
				gameStateChange.TargetState = TickShared.GameStateChange.State.GameOver;
				GameModel.Instance.QueueUpdate(TickShared.IncomingGameUpdate.Type.GameStateChange, gameStateChange);
				Destroy(gameObject);
			}
		} else if (clickedObject == _pauseButton) {
			// The pause button only flips TimeManager.Paused. Its label follows in Update.
			TimeManager.Paused = !TimeManager.Paused;
		} else if (clickedObject == _enemyControlButton) {
			Preferences.EnemyControlEnabled = !Preferences.EnemyControlEnabled;
		}
	}
}
