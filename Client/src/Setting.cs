/// <summary>
/// Base for a player-preference setting. Subclasses hold the value, read and write it under
/// PreferencesId, and call RaiseSettingChanged when it changes.
/// </summary>
public abstract class Setting
{
    private const string settingsPrefix = "settings.";

    public string SettingId;
    public string DisplayText;

    /// <summary>
    /// Subscribe to this if you need to know when this setting is changed.
    /// </summary>
    public event SettingDelegate SettingChanged;

    /// <summary>
    /// When overridden, allows the setting to load its value from player prefs.
    /// </summary>
    public abstract void LoadFromPreferences();

    /// <summary>
    /// When overridden, allows the setting to save its value to player prefs.
    /// </summary>
    public abstract void SaveToPreferences();

    /// <summary>
    /// A string which represents where this setting is saved in PlayerPrefs.
    /// </summary>
    public string PreferencesId
    {
        get
        {
            // Prefixing keeps every setting in its own key space. For example, SettingId "volume"
            // is stored as "settings.volume".
            return settingsPrefix + SettingId;
        }
    }

    /// <summary>
    /// Does nothing when there are no subscribers. The handlers receive this setting, so one
    /// handler can serve several settings.
    /// </summary>
    protected void RaiseSettingChanged()
    {
        if (SettingChanged != null)
        {
            SettingChanged(this);
        }
    }

    /// <summary>
    /// A delegate for when this setting's value is changed. Provides a way for other game
    /// components to be informed when the setting's value has changed.
    /// </summary>
    /// <param name="setting">The setting which was changed</param>
    public delegate void SettingDelegate(Setting setting);
}
