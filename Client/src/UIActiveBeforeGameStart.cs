/*
 * Shows the direct children at start only when there is no main game info or the game is in debug
 * mode, and hides them all once GameModel raises GameLoading.
 */
using UnityEngine;

public class UIActiveBeforeGameStart : MonoBehaviour 
{
	public bool isVisibleAsServer = true;

	void Start () {
		GameModel.Instance.GameLoading += HandleGameLoading;
		SetActiveChildren(SceneManager.MainGameInfo == null || SceneManager.MainGameInfo.IsDebugMode);
	}

	private void HandleGameLoading() {
		SetActiveChildren(false);
	}

	private void SetActiveChildren(bool isActive)
	{
		for (int i = 0; i < transform.childCount; i++){ 
			Transform child = transform.GetChild(i); 
			child.gameObject.SetActive(isActive); 
		} 
	}
}
