/*
 * Lobby settings page with a logout button, a button that opens the language page, and labels for
 * the signed-in username and current language. The language label is filled on Start and again on
 * every selected-language change, so confirming on the language page updates it here. OnDestroy
 * removes every handler Start added.
 */
using UnityEngine;

/// <summary>
/// This page is shown in the lobby under the <see cref="SettingsOverlay"/>.
/// </summary>
public class SettingsLobbyPage : OverlayPage
{
	public const string kPrefabPath = "UI/Overlays/Settings/SettingsLobbyPage";

	public static SettingsLobbyPage Create()
	{
		GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		SettingsLobbyPage page = (Instantiate(prefab) as GameObject).GetComponent<SettingsLobbyPage>();
		return page;
	}

	[SerializeField] private GameObject _logoutButton;
	[SerializeField] private GameObject _languageSelectButton;
	[SerializeField] private UILabel _languageLabel;
	[SerializeField] private UILabel _userNameLabel;

	protected virtual void Start()
	{
		HandleLanguageChanged(Preferences.SelectedLanguage);

		// The username label is optional in the prefab; the other serialized references are used
		// without a null check.
		if (_userNameLabel != null)
		{
			_userNameLabel.SetFormat("settings_page_logged_in", Preferences.Username);
		}

		UIEventListener.Get(_logoutButton).onClick += HandleButtonClicked;
		UIEventListener.Get(_languageSelectButton).onClick += HandleButtonClicked;

		Preferences.SelectedLanguageChanged += HandleLanguageChanged;
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_logoutButton).onClick -= HandleButtonClicked;
		UIEventListener.Get(_languageSelectButton).onClick -= HandleButtonClicked;

		Preferences.SelectedLanguageChanged -= HandleLanguageChanged;
	}

    private void HandleButtonClicked(GameObject clickedObject)
    {
		if (clickedObject == _logoutButton)
		{
			AuthenticationManager.Logout(true);
			// Logging out also pops the whole settings overlay.
			OverlayManager.PopOverlay();
		}
		else if (clickedObject == _languageSelectButton)
		{
			ParentOverlay.PushPage(SettingsLanguagePage.Create());
		}
    }

	private void HandleLanguageChanged(Preferences.Language language)
	{
		// A language without a case leaves the label empty. Each name is written in its own
		// language.
		string languageString = string.Empty;
		switch (language)
		{
		case Preferences.Language.English:
			languageString = "English";
			break;
		case Preferences.Language.German:
			languageString = "Deutsch";
			break;
		case Preferences.Language.French:
			languageString = "Français";
			break;
		case Preferences.Language.Turkish:
			languageString = "Türk";
			break;
		case Preferences.Language.Russian:
			languageString = "русский";
			break;
		}
		_languageLabel.text = languageString;
	}
}
