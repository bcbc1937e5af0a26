/*
 * Lists one checkbox per language with the saved language pre-checked, and writes the choice to
 * preferences only when confirm is pressed, then pops back to the previous page.
 */
using UnityEngine;

/// <summary>
/// A list of checkboxes to set the game's language.
/// </summary>
public class SettingsLanguagePage : OverlayPage
{
	public const string kPrefabPath = "UI/Overlays/Settings/SettingsLanguagePage";

	public static SettingsLanguagePage Create()
	{
		GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		SettingsLanguagePage page = (Instantiate(prefab) as GameObject).GetComponent<SettingsLanguagePage>();
		return page;
	}

	[SerializeField] GameObject _languageConfirmButton;
	[SerializeField] LanguageCheckBox[] _languageCheckboxes;

	private Preferences.Language _selectedLanguage;

    protected virtual void Awake()
	{
		// Set checkboxes
		_selectedLanguage = Preferences.SelectedLanguage;
		foreach (LanguageCheckBox checkBox in _languageCheckboxes)
		{
			if (checkBox.Language == _selectedLanguage)
			{
				// Set in Awake, which Unity runs before any Start, so the flag is in place before
				// the checkboxes start.
				checkBox.startsChecked = true;
			}
		}
	}

	protected virtual void Start()
	{			
		foreach (LanguageCheckBox checkBox in _languageCheckboxes)
		{
			checkBox.onStateChange += HandleOnStateChanged;
			if (UI.IsForMobile) 
			{
				BoxCollider bc = checkBox.GetComponent<BoxCollider>();
				bc.size = bc.size.ModifyX(Coords.LocalUiWidth);  // set checkbox clickbox from whole center area of screen
			}
		}
		
		UIEventListener.Get(_languageConfirmButton).onClick += HandleButtonClicked;
	}

	protected virtual void OnDestroy()
	{
		foreach (LanguageCheckBox checkBox in _languageCheckboxes)
		{
			checkBox.onStateChange -= HandleOnStateChanged;
		}
		
		UIEventListener.Get(_languageConfirmButton).onClick -= HandleButtonClicked;
	}

    private void HandleButtonClicked(GameObject clickedObject)
    {
		if (IsActive && clickedObject == _languageConfirmButton)
		{
			// The only place this page writes the preference; leaving any other way keeps the old
			// language.
			Preferences.SelectedLanguage = _selectedLanguage;
			ParentOverlay.PopPage();
		}
    }

	private void HandleOnStateChanged(bool selected)
	{
		// Uncheck events are ignored; on a check the whole array is scanned, and if several boxes
		// are checked the last one in the array wins.
		if (selected)
		{
			foreach (LanguageCheckBox checkBox in _languageCheckboxes)
			{
				if (checkBox.isChecked)
				{
					_selectedLanguage = checkBox.Language;
				}
			}
		}
	}
}
