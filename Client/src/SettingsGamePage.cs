/*
 * Drives the single top button of the in-battle settings page. In the tutorial battle it reads
 * login or lobby depending on authentication; otherwise it reads forfeit while surrender is
 * allowed and lobby once it is not. The label is recomputed on Start and on each match state
 * change, and a click re-evaluates the same conditions to pick its action.
 */
using UnityEngine;

/// <summary>
/// This page is shown in the battle and spectate modes under the <see cref="SettingsOverlay"/>.
/// </summary>
public class SettingsGamePage : OverlayPage
{
	private const string kPrefabPath = "UI/Overlays/Settings/SettingsGamePage";

	public static SettingsGamePage Create()
	{
		GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		SettingsGamePage page = (Instantiate(prefab) as GameObject).GetComponent<SettingsGamePage>();
		return page;
	}

	[SerializeField] private GameObject _topButton;

	protected virtual void Start()
	{
		UIEventListener.Get(_topButton).onClick += HandleButtonClicked;
		MatchManager.MatchStateChanged += HandleMatchStateChanged;
		UpdateButtonLabel();
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_topButton).onClick -= HandleButtonClicked;
		MatchManager.MatchStateChanged -= HandleMatchStateChanged;
	}

	/// <summary>
	/// Offline, surrender needs a game model that has not reached GameEnd; online, it needs an
	/// active match and a connected socket. With no main game info it is false.
	/// </summary>
	private bool _allowSurrender
	{
		get
		{
            if (SceneManager.MainGameInfo == null)
            {
                return false;
            }

			MainGameSceneInfo mainInfo = SceneManager.MainGameInfo;

			// Allow surrender button if battle is not over
			if (mainInfo.IsOffline)
			{
				// Any GameModel that doesn't have a specific GameState will allow surrender
				return GameModel.Instance != null
				       && GameModel.Instance.GameState != TickShared.GameStateChange.State.GameEnd;
			}
			return MatchManager.InMatch && GameSocket.IsConnected;
		}
	}

    private void HandleMatchStateChanged(MatchManager.MatchStateEnum matchState)
    {
		UpdateButtonLabel();
	}

	private void UpdateButtonLabel()
	{
		// This is for the tutorial only.
		if (!_topButton.activeSelf)
		{
			return;
		}

		string buttonTranslationKey;

		MainGameSceneInfo mainInfo = SceneManager.MainGameInfo;
		if (mainInfo.GameType == MainGameSceneInfo.Type.TutorialBattle)
		{
			buttonTranslationKey = AuthenticationManager.IsAuthenticated ? "settings_page_lobby" : "settings_page_login";
		}
		else
		{
			buttonTranslationKey = _allowSurrender ? "settings_page_forfeit" : "settings_page_lobby";
		}

		_topButton.GetComponentInChildren<UILabel>().SetFormat(buttonTranslationKey);

		if (mainInfo.GameType == MainGameSceneInfo.Type.TutorialBattle)
		{
			// Remove the top button in the tutorial as the user has a sprite asking to sign in
			if (AuthenticationManager.HasSavedAuthentication || Preferences.ImmediateRegistration)
			{
				_topButton.SetActive(false);
			}
		}

		// Campaign tutorials hide the button whatever the game type; since a hidden button returns
		// early above, later state changes leave it hidden.
		if(Campaign1TutorialManager.IsRunning || Campaign2TutorialManager.IsRunning)
		{
			_topButton.SetActive(false);
		}
	}

    private void HandleButtonClicked(GameObject clickedObject)
    {
		if (clickedObject == _topButton)
		{
			MainGameSceneInfo mainInfo = SceneManager.MainGameInfo;
			if (mainInfo.GameType == MainGameSceneInfo.Type.TutorialBattle)
			{
				if (AuthenticationManager.IsAuthenticated)
				{
					SceneManager.EnterArmyManagement();
				}
				else
				{
					ParentOverlay.PushPage(SignUpLoginPage.Create());
				}
			}
			else
			{
				// Checked again at click time rather than trusting the label, so a match that
				// ended since the label was set leads to the lobby instead.
				if (_allowSurrender)
				{
					GameModel.Instance.Surrender();
					ParentOverlay.Close();
				}
				else
				{
					SceneManager.TransitionToArmyManagement(new ArmyManagementSceneInfo(ArmyManagementPageControl.Page.Lobby, false, null));
				}
			}
		}
    }
}
