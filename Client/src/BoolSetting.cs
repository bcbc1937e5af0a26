/*
 * Holds a boolean setting stored in PlayerPrefs as 1 or 0; assigning a different value raises the
 * change notification and saves at once.
 */
using UnityEngine;

[System.Serializable]
public class BoolSetting : Setting
{
	public bool DefaultValue;

	bool settingValue;

	public bool Value
	{
		get
		{
			return settingValue;
		}

		set
		{
			if (value != settingValue)
			{
				settingValue = value;
				RaiseSettingChanged();
				SaveToPreferences();
			}
		}
	}

	public override void LoadFromPreferences()
	{
		if (PlayerPrefs.HasKey(PreferencesId))
		{
			// Any nonzero stored int reads as true.
			Value = PlayerPrefs.GetInt(PreferencesId) != 0;
		}
		else
		{
			Value = DefaultValue;
		}
	}

	public override void SaveToPreferences()
	{
		PlayerPrefs.SetInt(PreferencesId, Value ? 1 : 0);
	}
}
