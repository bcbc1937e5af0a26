/*
 * Debug overlay whose five buttons each jump to a different game mode or scene: AI match, debug
 * battle, lobby, tutorial battle 1 or PvP. Every branch starts its transition first and then
 * destroys this menu's game object, so the menu does not stay on screen into the next scene. A
 * click on anything else does nothing.
 */
using UnityEngine;

public class DebugScenesMenu : OverlayPage {
	[SerializeField] private GameObject _aiMatchButton;
	[SerializeField] private GameObject _debugModeButton;
	[SerializeField] private GameObject _returnToLobbyButton;
	[SerializeField] private GameObject _tutorialBattle1Button;
	[SerializeField] private GameObject _pvpButton;

	protected virtual void Start() {
		UIEventListener.Get(_aiMatchButton).onClick += HandleOnClick;
		UIEventListener.Get(_debugModeButton).onClick += HandleOnClick;
		UIEventListener.Get(_returnToLobbyButton).onClick += HandleOnClick;
		UIEventListener.Get(_tutorialBattle1Button).onClick += HandleOnClick;
		UIEventListener.Get(_pvpButton).onClick += HandleOnClick;
	}
	
	protected virtual void OnDestroy() {
		UIEventListener.Get(_aiMatchButton).onClick -= HandleOnClick;
		UIEventListener.Get(_debugModeButton).onClick -= HandleOnClick;
		UIEventListener.Get(_returnToLobbyButton).onClick -= HandleOnClick;
		UIEventListener.Get(_tutorialBattle1Button).onClick -= HandleOnClick;
		UIEventListener.Get(_pvpButton).onClick -= HandleOnClick;
	}

	private void HandleOnClick(GameObject clickedObject) {
		if (clickedObject == _aiMatchButton) {
			MatchManager.EnterAiGame();
			Destroy(gameObject);
		} else if (clickedObject == _debugModeButton) {
			// The debug battle is built with three null arguments, the Battle type and 0.
			// IsDebugMode is then set before the scene info is handed to the transition.
			MainGameSceneInfo gameInfo = new MainGameSceneInfo(null, null, null, MainGameSceneInfo.Type.Battle, 0);
			gameInfo.IsDebugMode = true;
			SceneManager.TransitionToMainGame(gameInfo);
			Destroy(gameObject);
		} else if (clickedObject == _returnToLobbyButton) {
			SceneManager.EnterArmyManagement();
			Destroy(gameObject);
		} else if (clickedObject == _tutorialBattle1Button) {
			SceneManager.TransitionToMainGame(TutorialBattle1Manager.GetSceneInfo());
			Destroy(gameObject);
		} else if (clickedObject == _pvpButton) {
			MatchManager.EnterPvPGame();
			Destroy(gameObject);
		}
	}
}
