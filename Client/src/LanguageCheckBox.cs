using UnityEngine;

/// <summary>
/// Checkbox that allows to change the <see cref="Preferences.Language"/>
/// </summary>
public class LanguageCheckBox : UICheckbox
{
	/// <summary>
	/// Language this checkbox selects, set per instance in the inspector.
	/// </summary>
	[SerializeField] private Preferences.Language _language;

	public Preferences.Language Language { get { return _language; } }
}
