/*
 * Wraps Unity's PlayerPrefs store in static typed properties, so the rest of the client reads and
 * writes settings, account data, tutorial flags and analytics counters by property rather than by
 * raw key. Each property maps to one fixed key, with a fallback used when that key is absent, and
 * bools are stored as the ints 1 or 0. Many setters write the value and then synchronously raise a
 * matching static event so listeners can react. Lists are stored as one joined string through the
 * string-array helpers, which back receipts, purchase data and the debug unit lists. Nothing is
 * cached here, so every get reads PlayerPrefs again and sees writes made by any other caller.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Preferences
{
	/// <summary>
	/// Handler shapes for the change events below; each receives the value that was just written,
	/// not the previous one.
	/// </summary>
	public delegate void StringChanged(String newValue);
	public delegate void IntChanged(int newValue);
	/// <summary>
	/// Used for per-slot army changes: the slot number comes first, then the stored army index for
	/// that slot.
	/// </summary>
	public delegate void IntArrayChanged(int index, int newValue);
	public delegate void FloatChanged(float newValue);
	public delegate void BoolChanged(bool newValue);
    public delegate void StrArrayChanged(string[] newArray);
    /// <summary>
    /// The parameter carries the selected Language value, which may be Default, not a resolved
    /// language.
    /// </summary>
    public delegate void LanguageChanged(Language newArray);

	/// <summary>
	/// Setters raise these events after the PlayerPrefs write and with no equality check, so
	/// assigning the same value again still notifies every listener. Only some properties have an
	/// event; the version, tutorial-extra, analytics-flag and debug tick or game-type properties
	/// write silently.
	/// </summary>
	public static event StringChanged UseridChanged;
	public static event StringChanged UsernameChanged;
	public static event StringChanged AuthTokenChanged;
	public static event StringChanged EmailChanged;
	public static event BoolChanged EmailValidatedChanged;
    public static event StringChanged TestGroupChanged;
	public static event IntChanged BpChanged;
	public static event IntChanged QpChanged;
	public static event IntArrayChanged ActiveArmyIndexChanged;
	public static event StringChanged DeviceIdentifierChanged;
	public static event StringChanged PushTokenChanged;
	public static event BoolChanged AbilityTooltipsEnabledChanged;
    public static event FloatChanged MusicVolumeChanged;
    public static event FloatChanged SfxVolumeChanged;
	public static event BoolChanged SoundEnabledChanged;
    public static event LanguageChanged SelectedLanguageChanged;
	public static event BoolChanged EnemyControlEnabledChanged;
	public static event BoolChanged UnitUiEnabledChanged;
	public static event BoolChanged MainGameTopBarEnabledChanged;
	public static event BoolChanged MainGameSideHudEnabledChanged;
	public static event BoolChanged VisualFxEnabledChanged;
	public static event BoolChanged UnitRenderingEnabledChanged;
	public static event BoolChanged EnvironmentEnabledChanged;
	public static event BoolChanged FpsDisplayEnabledChanged;
	public static event BoolChanged PerformanceTestEnabledChanged;
	public static event BoolChanged PressToastEnabledChanged;
    public static event StringChanged DebugMapSelectionChanged;
    public static event StrArrayChanged Player1DebugUnitsChanged;
    public static event StrArrayChanged Player2DebugUnitsChanged;
    public static event BoolChanged SignUpEmailFinishedChanged;
    public static event BoolChanged TutorialBattle1FinishedChanged;
    public static event BoolChanged ArmyManagementTutorialFinishedChanged;
    public static event BoolChanged PlayFlowTutorialFinishedChanged;
    public static event StringChanged AnalyticsIdentifierChanged;
    public static event StringChanged FirstLaunchDateChanged;
    public static event StringChanged LastSeenDateChanged;
    public static event IntChanged SessionCountChanged;
    public static event IntChanged CampaignLevelsCompletedChanged;
    public static event IntChanged PvEGamesCountChanged;
    public static event IntChanged PvPWinsChanged;
    public static event IntChanged PvPLossesChanged;
    public static event IntChanged PvPDrawsChanged;
    public static event IntChanged AiWinsChanged;
    public static event IntChanged AiLossesChanged;
    public static event IntChanged AiDrawsChanged;
    public static event IntChanged CampaignWinsChanged;
    public static event IntChanged CampaignLossesChanged;
    public static event IntChanged CampaignDrawsChanged;
    public static event IntChanged TournamentPointsChanged;
    public static event IntChanged TournamentRankingChanged;
    public static event IntChanged PvpEloChanged;
    public static event IntChanged RelicsOwnedChanged;
    public static event IntChanged ChampsOwnedChanged;
    public static event IntChanged ChampsOwnedTier1Changed;
    public static event IntChanged ChampsOwnedTier2Changed;
    public static event IntChanged TotalSpendChanged;
	public static event FloatChanged EmulatedDpiChanged;

	/// <summary>
	/// Wipes every PlayerPrefs key, including those written by other code, and raises no change
	/// events. Afterwards each property here reads back its fallback value until it is set again.
	/// </summary>
	public static void Reset()
	{
		PlayerPrefs.DeleteAll();
	}

	/// <summary>
	/// Stores the elements as one string joined by the separator. An empty array is stored as an
	/// empty string, which GetStringArray reads back as zero elements. An element that contains the
	/// separator splits into extra elements on read; for example, with '\n', {"a\nb"} comes back as
	/// {"a","b"}. A single empty element {""} also joins to an empty string and reads back as zero
	/// elements. Returns false only if the join or write throws.
	/// </summary>
	public static bool SetStringArray(string key, char separator, params string[] stringArray)
	{
		if (stringArray.Length == 0)
		{
			PlayerPrefs.SetString(key, string.Empty);
			return true;
		}

		try
		{
			PlayerPrefs.SetString(key, string.Join(separator.ToString(), stringArray));
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// Same as above with a newline separator, which every list in this class uses.
	/// </summary>
	public static bool SetStringArray(string key, params string[] stringArray)
	{
		return SetStringArray(key, '\n', stringArray);
	}

	/// <summary>
	/// Appends one element by rebuilding the whole list: the stored joined string is passed as the
	/// first element and joined again with the new one, so "a\nb" plus "c" becomes "a\nb\nc". A
	/// missing key or an empty stored string starts a fresh one-element list instead, so that no
	/// leading empty element is created.
	/// </summary>
	public static bool AddToStringArray(string key, char separator, string newString)
	{
		if (PlayerPrefs.HasKey(key))
		{
		    var oldString = PlayerPrefs.GetString(key);
		    if (oldString == string.Empty)
			    return SetStringArray(key, separator, newString);
			return SetStringArray(key, separator, PlayerPrefs.GetString(key), newString);
		}
		return SetStringArray(key, separator, newString);
	}

	public static bool AddToStringArray(string key, string newString)
	{
		return AddToStringArray(key, '\n', newString);
	}

	/// <summary>
	/// Removes only the first element equal to removeString, as List.Remove does. When nothing
	/// matches, it returns false and leaves storage untouched; otherwise it rewrites the remaining
	/// list and returns the result of that write.
	/// </summary>
	public static bool RemoveFromStringArray(string key, char separator, string removeString)
	{
        var strings = new List<string>(GetStringArray(key, separator));
        var success = strings.Remove(removeString);
		return success && SetStringArray(key, separator, strings.ToArray());
	}

	public static bool RemoveFromStringArray(string key, string removeString)
	{
		return RemoveFromStringArray(key, '\n', removeString);
	}

	/// <summary>
	/// Returns an empty array for both a missing key and an empty stored string, so callers never
	/// see a one-element array holding "". Split keeps empty pieces, so "a\n\nb" yields three
	/// elements.
	/// </summary>
	public static string[] GetStringArray(string key, char separator)
	{
		if (PlayerPrefs.HasKey(key))
		{
			var s = PlayerPrefs.GetString(key);
		    return s == string.Empty ? new string[0] : s.Split(separator);
		}
		return new string[0];
	}

	public static string[] GetStringArray(string key)
	{
		return GetStringArray(key, '\n');
	}
		
	/// <summary>
	/// Defaults to false when the key is absent; any stored value above zero reads as true.
	/// </summary>
	public static bool NewAccount
	{
		get { return PlayerPrefs.GetInt("new_account", 0) > 0; }
		set { PlayerPrefs.SetInt("new_account", value ? 1 : 0); }
	}

    public static string Version
	{
		get { return PlayerPrefs.GetString("version", string.Empty); }
		set { PlayerPrefs.SetString("version", value); }
	}

	/// <summary>
	/// Uses GetInt without an explicit fallback, so a missing key reads as 0; this applies to every
	/// counter below that omits one.
	/// </summary>
	public static int VersionVictoryCount
	{
		get { return PlayerPrefs.GetInt("version_victory_count"); }
		set { PlayerPrefs.SetInt("version_victory_count", value); }
	}

	public static int VersionRateTriggerCount
	{
		get { return PlayerPrefs.GetInt("version_rate_trigger_count"); }
		set { PlayerPrefs.SetInt("version_rate_trigger_count", value); }
	}

	/// <summary>
	/// Strings default to string.Empty when absent. Username also prefixes the per-user army slot
	/// keys, so changing it switches which army slot keys are read and written.
	/// </summary>
	public static string Userid
	{
		get { return PlayerPrefs.GetString("userid", string.Empty); }
		set { PlayerPrefs.SetString("userid", value); if (UseridChanged != null) UseridChanged(value); }
	}

	public static string Username
	{
		get { return PlayerPrefs.GetString("username", string.Empty); }
		set { PlayerPrefs.SetString("username", value); if (UsernameChanged != null) UsernameChanged(value); }
	}

	public static string AuthToken
	{
		get { return PlayerPrefs.GetString("auth_token", string.Empty); }
		set { PlayerPrefs.SetString("auth_token", value); if (AuthTokenChanged != null) AuthTokenChanged(value); }
	}

	/// <summary>
	/// Raises EmailChanged first, then marks SignUpEmailFinished when the new address is non-empty
	/// and the flag is not yet set, which raises SignUpEmailFinishedChanged as a second event.
	/// Clearing the email never resets the flag.
	/// </summary>
	public static string Email
	{
		get { return PlayerPrefs.GetString("email", string.Empty); }
		set
		{
			PlayerPrefs.SetString("email", value);
			if (EmailChanged != null)
				EmailChanged(value);
		    if (value != null && value.Length > 0 && !SignUpEmailFinished)
		        SignUpEmailFinished = true;
		}
	}

	/// <summary>
	/// Stored as 1 or 0 and reported as true for any stored value above zero.
	/// </summary>
	public static bool EmailValidated
	{
		get { return PlayerPrefs.GetInt("email_validated", 0) > 0; }
		set { PlayerPrefs.SetInt("email_validated", value ? 1 : 0); if (EmailValidatedChanged != null) EmailValidatedChanged(value); }
	}

    public static string TestGroup
    {
        get { return PlayerPrefs.GetString("test_group", string.Empty); }
        set { PlayerPrefs.SetString("test_group", value); if (TestGroupChanged != null) TestGroupChanged(value); }
    }

	public static int Bp
	{
		get { return PlayerPrefs.GetInt("bp", 0); }
		set { PlayerPrefs.SetInt("bp", value); if (BpChanged != null) BpChanged(value); }
	}

	public static int Qp
	{
		get { return PlayerPrefs.GetInt("qp", 0); }
		set { PlayerPrefs.SetInt("qp", value); if (QpChanged != null) QpChanged(value); }
	}

    /// <summary>
    /// Collects all six slots in order through GetActiveArmyIndex, so before the army management
    /// tutorial is finished it returns the fixed tutorial table rather than stored values.
    /// </summary>
    public static int[] GetActiveArmyIndices()
    {
        var indices = new int[6];
        for (var i = 0; i < 6; ++i) {
            indices[i] = GetActiveArmyIndex(i);
        }
        return indices;
    }

	/// <summary>
	/// Until ArmyManagementTutorialFinished is true, the stored value is ignored and the table
	/// below is used; for example, slot 3 gives -1. After that it reads the per-user key and falls
	/// back to the slot number itself, so slot 2 with no stored value gives 2. In tutorial mode, a
	/// slot outside 0 to 5 throws IndexOutOfRangeException.
	/// </summary>
	public static int GetActiveArmyIndex(int slot)
	{
        return !ArmyManagementTutorialFinished
            ? kDefaultTutorialActiveArmy[slot]
            : PlayerPrefs.GetInt(ActiveArmySlotName(slot), slot);
	}

    /// <summary>
    /// Six entries, one per slot, indexed directly by slot number.
    /// </summary>
    static readonly int[] kDefaultTutorialActiveArmy = { 0, 1, 2, -1, 3, 4 };

	/// <summary>
	/// Always writes the per-user key and raises the event, even during the tutorial, when
	/// GetActiveArmyIndex still ignores the stored value.
	/// </summary>
	public static void SetActiveArmyIndex(int slot, int value)
	{
		PlayerPrefs.SetInt(ActiveArmySlotName(slot), value);
		if (ActiveArmyIndexChanged != null)
			ActiveArmyIndexChanged(slot, value);
	}

	/// <summary>
	/// Builds a key of the form "&lt;Username&gt;.active_army_index_&lt;slot&gt;", for example
	/// "player7.active_army_index_2". With an empty Username, the key becomes
	/// ".active_army_index_2", shared by everyone who has no name.
	/// </summary>
	private static string ActiveArmySlotName(int slot)
	{
		return string.Format("{0}.active_army_index_{1}", Username, slot);
	}

	/// <summary>
	/// True when a username is set and at least one of slots 0 to 5 has a stored key for it; with
	/// an empty username it returns false without checking any keys.
	/// </summary>
	private static bool ArmySet()
	{
		if (!string.IsNullOrEmpty(Username))
		{
			for (var i = 0; i < 6; ++i)
				if (PlayerPrefs.HasKey(ActiveArmySlotName(i)))
					return true;
		}
		return false;
	}
	
	/// <summary>
	/// Receipts are kept as a newline-joined list under one key, so adding the same receipt twice
	/// stores it twice.
	/// </summary>
	public static void AddReceipt(string receipt)
	{
		AddToStringArray("receipts", receipt);
	}

	/// <summary>
	/// Removes only the first matching entry.
	/// </summary>
	public static void RemoveReceipt(string receipt)
	{
		if (!RemoveFromStringArray("receipts", receipt))
		{
		}
	}

	public static string[] Receipts { get { return GetStringArray("receipts"); } }

	/// <summary>
	/// Kept in the same way as receipts, under a separate key.
	/// </summary>
	public static void AddPurchaseData(string data)
	{
		AddToStringArray("purchase_data", data);
	}

	public static void RemovePurchaseData(string data)
	{
		if (!RemoveFromStringArray("purchase_data", data))
		{
		}
	}

	public static string[] PurchasesData { get { return GetStringArray("purchase_data"); } }

	public static string DeviceIdentifier
	{
		get { return PlayerPrefs.GetString("device_identifier", string.Empty); }
		set { PlayerPrefs.SetString("device_identifier", value); if (DeviceIdentifierChanged != null) DeviceIdentifierChanged(value); }
	}

	public static string PushToken
	{
		get { return PlayerPrefs.GetString("push_token", string.Empty); }
		set { PlayerPrefs.SetString("push_token", value); if (PushTokenChanged != null) PushTokenChanged(value); }
	}

	/// <summary>
	/// Defaults to enabled when the key is absent.
	/// </summary>
	public static bool AbilityTooltipsEnabled
	{
		get { return PlayerPrefs.GetInt("ability_tooltips", 1) > 0; }
		set { PlayerPrefs.SetInt("ability_tooltips", value ? 1 : 0); if (AbilityTooltipsEnabledChanged != null) AbilityTooltipsEnabledChanged(value); }
	}

    /// <summary>
    /// Volumes default to 1.0 when absent; the stored float is written as given, with no clamping
    /// here.
    /// </summary>
    public static float MusicVolume
    {
        get { return PlayerPrefs.GetFloat("music_volume", 1.0f); }
        set { PlayerPrefs.SetFloat("music_volume", value); if (MusicVolumeChanged != null) MusicVolumeChanged(value); }
    }

    public static float SfxVolume
    {
        get { return PlayerPrefs.GetFloat("sfx_volume", 1.0f); }
        set { PlayerPrefs.SetFloat("sfx_volume", value); if (SfxVolumeChanged != null) SfxVolumeChanged(value); }
    }

	/// <summary>
	/// Derived from MusicVolume rather than stored under its own key: any volume above zero counts
	/// as enabled. The setter only writes when the state actually flips, so setting true while the
	/// volume is 0.4 keeps 0.4, but re-enabling from 0 restores 1.0 rather than any earlier level.
	/// A write goes through MusicVolume and so raises MusicVolumeChanged.
	/// </summary>
	public static bool MusicEnabled
	{
        get { return MusicVolume > 0.0f; }
        set { if (value != MusicEnabled) MusicVolume = value ? 1.0f : 0.0f; }
	}

	/// <summary>
	/// Uses the "sound_enabled" key and raises SoundEnabledChanged. It is independent of SfxVolume,
	/// so a zero volume with this flag on still reads as enabled.
	/// </summary>
	public static bool SfxEnabled
	{
		get { return PlayerPrefs.GetInt("sound_enabled", 1) > 0; }
		set { PlayerPrefs.SetInt("sound_enabled", value ? 1 : 0); if (SoundEnabledChanged != null) SoundEnabledChanged(value); }
	}

    /// <summary>
    /// Stored as its int value, so the order of members is part of the saved format; Default must
    /// stay 0 because a missing key reads as 0.
    /// </summary>
    public enum Language
    {
        Default,
        English,
        French,
        German,
        Turkish,
        Russian,
    }

    /// <summary>
    /// A stored non-Default value is returned as is. Otherwise the device language is mapped:
    /// French, German, Turkish and Russian map to themselves and every other system language gives
    /// English. The getter therefore never returns Default, while the setter can store Default to
    /// go back to following the device.
    /// </summary>
    public static Language SelectedLanguage
    {
        get
        {
            var j = (Language) PlayerPrefs.GetInt("selected_language", 0);
            if (j != Language.Default)
                return j;

            switch (Application.systemLanguage) {
            case SystemLanguage.French: return Language.French;
            case SystemLanguage.German: return Language.German;
            case SystemLanguage.Turkish: return Language.Turkish;
            case SystemLanguage.Russian: return Language.Russian;
            default: return Language.English;
            }
        }
        set
        {
            // Storing Default passes Default to listeners, even though the getter will then report
            // the resolved device language.
            PlayerPrefs.SetInt("selected_language", (int) value);
            if (SelectedLanguageChanged != null)
                SelectedLanguageChanged(value);
        }
    }

	/// <summary>
	/// Defaults to off, unlike the display toggles below, which default to on.
	/// </summary>
	public static bool EnemyControlEnabled
	{
		get { return PlayerPrefs.GetInt("control_enemy", 0) > 0; }
		set { PlayerPrefs.SetInt("control_enemy", value ? 1 : 0); if (EnemyControlEnabledChanged != null) EnemyControlEnabledChanged(value); }
	}

	public static bool UnitUiEnabled
	{
		get { return PlayerPrefs.GetInt("unit_ui_enabled", 1) > 0; }
		set { PlayerPrefs.SetInt("unit_ui_enabled", value ? 1 : 0); if (UnitUiEnabledChanged != null) UnitUiEnabledChanged(value); }
	}

	public static bool MainGameTopBarEnabled
	{
		get { return PlayerPrefs.GetInt("main_game_top_bar_enabled", 1) > 0; }
		set { PlayerPrefs.SetInt("main_game_top_bar_enabled", value ? 1 : 0); if (MainGameTopBarEnabledChanged != null) MainGameTopBarEnabledChanged(value); }
	}

	public static bool MainGameSideHudEnabled
	{
		get { return PlayerPrefs.GetInt("main_game_side_hud_enabled", 1) > 0; }
		set { PlayerPrefs.SetInt("main_game_side_hud_enabled", value ? 1 : 0); if (MainGameSideHudEnabledChanged != null) MainGameSideHudEnabledChanged(value); }
	}

	public static bool VisualFxEnabled
	{
		get { return PlayerPrefs.GetInt("visual_fx_enabled", 1) > 0; }
		set { PlayerPrefs.SetInt("visual_fx_enabled", value ? 1 : 0); if (VisualFxEnabledChanged != null) VisualFxEnabledChanged(value); }
	}

	public static bool UnitRenderingEnabled
	{
		get { return PlayerPrefs.GetInt("unit_rendering_enabled", 1) > 0; }
		set { PlayerPrefs.SetInt("unit_rendering_enabled", value ? 1 : 0); if (UnitRenderingEnabledChanged != null) UnitRenderingEnabledChanged(value); }
	}

	public static bool EnvironmentEnabled
	{
		get { return PlayerPrefs.GetInt("environment_enabled", 1) > 0; }
		set { PlayerPrefs.SetInt("environment_enabled", value ? 1 : 0); if (EnvironmentEnabledChanged != null) EnvironmentEnabledChanged(value); }
	}

	/// <summary>
	/// The debug toggles from here on default to off when absent.
	/// </summary>
	public static bool FpsDisplayEnabled
	{
		get { return PlayerPrefs.GetInt("fps_display_enabled", 0) > 0; }
		set { PlayerPrefs.SetInt("fps_display_enabled", value ? 1 : 0); if (FpsDisplayEnabledChanged != null) FpsDisplayEnabledChanged(value); }
	}

	public static bool PerformanceTestEnabled
	{
		get { return PlayerPrefs.GetInt("performance_test_enabled", 0) > 0; }
		set { PlayerPrefs.SetInt("performance_test_enabled", value ? 1 : 0); if (PerformanceTestEnabledChanged != null) PerformanceTestEnabledChanged(value); }
	}

	public static bool PressToastEnabled
	{
		get { return PlayerPrefs.GetInt("press_toast_enabled", 0) > 0; }
		set { PlayerPrefs.SetInt("press_toast_enabled", value ? 1 : 0); if (PressToastEnabledChanged != null) PressToastEnabledChanged(value); }
	}

    public static string DebugMapSelection
    {
        get { return PlayerPrefs.GetString("debug_map_selection", string.Empty); }
        set { PlayerPrefs.SetString("debug_map_selection", value); if (DebugMapSelectionChanged != null) DebugMapSelectionChanged(value); }
    }

    /// <summary>
    /// Six unit names per player, used only when a player's debug key has never been written.
    /// </summary>
    static readonly string[] kPlayer1DefaultDebugUnits = { "unit_15", "unit_10", "unit_15", "unit_20", "unit_0", "unit_0" };
    static readonly string[] kPlayer2DefaultDebugUnits = { "unit_15", "unit_10", "unit_15", "unit_20", "unit_0", "unit_21" };

    public static string[] DebugPlayer1Units
    {
        get { return GetDebugUnits(1, kPlayer1DefaultDebugUnits); }
    }

    public static string[] DebugPlayer2Units
    {
        get { return GetDebugUnits(2, kPlayer2DefaultDebugUnits); }
    }

    /// <summary>
    /// On the first read, the defaults are written into PlayerPrefs, so later reads and edits work
    /// on the stored copy rather than the array passed in. Any playerId is accepted and produces
    /// its own key.
    /// </summary>
    public static string[] GetDebugUnits(int playerId, string[] defaultUnits)
    {
        var prefKey = "debug_units_player" + playerId;

        if (!PlayerPrefs.HasKey(prefKey))
            SetStringArray(prefKey, defaultUnits);

        return GetStringArray(prefKey);
    }

	/// <summary>
	/// Adds only while fewer than six units are stored, yet it re-reads the list and raises the
	/// player's event whether or not anything was added. It reads the key without seeding defaults,
	/// so adding to a player whose list was never read starts a one-element list instead of
	/// appending to the defaults. Only player ids 1 and 2 raise an event.
	/// </summary>
	public static void AddDebugUnit(int playerId, string unit)
	{
        var prefKey = "debug_units_player" + playerId;
        var units = GetStringArray(prefKey);
	    if (units.Length < 6)
	        AddToStringArray(prefKey, unit);
		var updatedUnits = GetStringArray(prefKey);

        if (playerId == 1)
        {
            if (Player1DebugUnitsChanged != null)
                Player1DebugUnitsChanged(updatedUnits);
        }
        else if (playerId == 2)
        {
            if (Player2DebugUnitsChanged != null)
                Player2DebugUnitsChanged(updatedUnits);
        }
	}

    /// <summary>
    /// Drops the last stored unit if any exist. The event fires even when the list was already
    /// empty, carrying the unchanged list. Like AddDebugUnit, it does not seed the default list
    /// first.
    /// </summary>
    public static void RemoveLastDebugUnit(int playerId)
    {
        var prefKey = "debug_units_player" + playerId;
        var units = new List<string>(GetStringArray(prefKey));

        if (units.Count > 0)
        {
            units.RemoveAt(units.Count - 1);
            SetStringArray(prefKey, units.ToArray());
        }

        var updatedUnits = GetStringArray(prefKey);

        if (playerId == 1)
        {
            if (Player1DebugUnitsChanged != null)
                Player1DebugUnitsChanged(updatedUnits);
        }
        else if (playerId == 2)
        {
            if (Player2DebugUnitsChanged != null)
                Player2DebugUnitsChanged(updatedUnits);
        }
    }

	/// <summary>
	/// Falls back to TimeManager.kDefaultSecondsPerTick when no value is stored.
	/// </summary>
	public static float DebugSecondsPerTick
	{
		get { return PlayerPrefs.GetFloat("debug_tick_seconds", TimeManager.kDefaultSecondsPerTick); }
		set { PlayerPrefs.SetFloat("debug_tick_seconds", value); }
	}

	/// <summary>
	/// Stored as the enum's int value, defaulting to MainGameSceneInfo.Type.Battle.
	/// </summary>
	public static MainGameSceneInfo.Type DebugGameType
	{
		get { return (MainGameSceneInfo.Type) PlayerPrefs.GetInt("debug_game_type", (int) MainGameSceneInfo.Type.Battle); }
		set { PlayerPrefs.SetInt("debug_game_type", (int) value); }
	}

	public static int LogMarkerCounter
	{
		get { return PlayerPrefs.GetInt("log_marker_counter", 0); }
		set { PlayerPrefs.SetInt("log_marker_counter", value); }
	}

    /// <summary>
    /// Set automatically by the Email setter once a non-empty address is assigned.
    /// </summary>
    public static bool SignUpEmailFinished
    {
        get { return PlayerPrefs.GetInt("signup_email_finished", 0) > 0; }
        set { PlayerPrefs.SetInt("signup_email_finished", value ? 1 : 0); if (SignUpEmailFinishedChanged != null) SignUpEmailFinishedChanged(value); }
    }

    public static bool TutorialBattle1Finished
    {
        get { return PlayerPrefs.GetInt("tutorial_battle_1_finished", 0) > 0; }
        set { PlayerPrefs.SetInt("tutorial_battle_1_finished", value ? 1 : 0); if (TutorialBattle1FinishedChanged != null) TutorialBattle1FinishedChanged(value); }
    }

    public static bool ArmyManagementTutorialFinished
    {
        get { return PlayerPrefs.GetInt("army_management_tutorial_finished", 0) > 0; }
        set { PlayerPrefs.SetInt("army_management_tutorial_finished", value ? 1 : 0); if (ArmyManagementTutorialFinishedChanged != null) ArmyManagementTutorialFinishedChanged(value); }
    }

    public static bool PlayFlowTutorialFinished
    {
        get { return PlayerPrefs.GetInt("play_flow_tutorial_finished", 0) > 0; }
        set { PlayerPrefs.SetInt("play_flow_tutorial_finished", value ? 1 : 0); if (PlayFlowTutorialFinishedChanged != null) PlayFlowTutorialFinishedChanged(value); }
    }

    /// <summary>
    /// The tutorial flags from here to TutorialCinematicFinished write silently, with no change
    /// events.
    /// </summary>
    public static bool RelicsTutorialFinished
    {
        get { return PlayerPrefs.GetInt("relics_tutorial_finished", 0) > 0; }
        set { PlayerPrefs.SetInt("relics_tutorial_finished", value ? 1 : 0); }
    }

    public static bool UpgradeTutorialFinished
    {
        get { return PlayerPrefs.GetInt("upgrade_tutorial_finished", 0) > 0; }
        set { PlayerPrefs.SetInt("upgrade_tutorial_finished", value ? 1 : 0); }
    }

    public static bool TutorialBattle2Finished
    {
        get { return PlayerPrefs.GetInt("tutorial_battle_2_finished", 0) > 0; }
        set { PlayerPrefs.SetInt("tutorial_battle_2_finished", value ? 1 : 0); }
    }

    public static bool TutorialBattle3Finished
    {
        get { return PlayerPrefs.GetInt("tutorial_battle_3_finished", 0) > 0; }
        set { PlayerPrefs.SetInt("tutorial_battle_3_finished", value ? 1 : 0); }
    }

    public static bool TutorialCinematicFinished
    {
        get { return PlayerPrefs.GetInt("tutorial_cinematic_finished", 0) > 0; }
        set { PlayerPrefs.SetInt("tutorial_cinematic_finished", value ? 1 : 0); }
    }

    public static string AnalyticsIdentifier
    {
        get { return PlayerPrefs.GetString("analytics_identifier", string.Empty); }
        set { PlayerPrefs.SetString("analytics_identifier", value); if (AnalyticsIdentifierChanged != null) AnalyticsIdentifierChanged(value); }
    }

    /// <summary>
    /// Dates are kept as plain strings; no parsing or format check happens here.
    /// </summary>
    public static string FirstLaunchDate
    {
        get { return PlayerPrefs.GetString("first_launch_date", string.Empty); }
        set { PlayerPrefs.SetString("first_launch_date", value); if (FirstLaunchDateChanged != null) FirstLaunchDateChanged(value); }
    }

    public static string LastSeenDate
    {
        get { return PlayerPrefs.GetString("last_seen_date", string.Empty); }
        set { PlayerPrefs.SetString("last_seen_date", value); if (LastSeenDateChanged != null) LastSeenDateChanged(value); }
    }

    /// <summary>
    /// The counters from here down default to 0, and they store whatever int they are given,
    /// including negative values.
    /// </summary>
    public static int SessionCount
    {
        get { return PlayerPrefs.GetInt("session_count"); }
        set { PlayerPrefs.SetInt("session_count", value); if (SessionCountChanged != null) SessionCountChanged(value); }
    }

    public static int CampaignLevelsCompleted
    {
        get { return PlayerPrefs.GetInt("campaign_levels_completed"); }
        set { PlayerPrefs.SetInt("campaign_levels_completed", value); if (CampaignLevelsCompletedChanged != null) CampaignLevelsCompletedChanged(value); }
    }

    public static int PveGamesCount
    {
        get { return PlayerPrefs.GetInt("pve_games_count"); }
        set { PlayerPrefs.SetInt("pve_games_count", value); if (PvEGamesCountChanged != null) PvEGamesCountChanged(value); }
    }

    public static int PvPWins
    {
        get { return PlayerPrefs.GetInt("pvp_win_count"); }
        set { PlayerPrefs.SetInt("pvp_win_count", value); if (PvPWinsChanged != null) PvPWinsChanged(value); }
    }

    public static int PvPLosses
    {
        get { return PlayerPrefs.GetInt("pvp_loss_count"); }
        set { PlayerPrefs.SetInt("pvp_loss_count", value); if (PvPLossesChanged != null) PvPLossesChanged(value); }
    }

    public static int PvPDraws
    {
        get { return PlayerPrefs.GetInt("pvp_draw_count"); }
        set { PlayerPrefs.SetInt("pvp_draw_count", value); if (PvPDrawsChanged != null) PvPDrawsChanged(value); }
    }

    public static int AiWins
    {
        get { return PlayerPrefs.GetInt("ai_win_count"); }
        set { PlayerPrefs.SetInt("ai_win_count", value); if (AiWinsChanged != null) AiWinsChanged(value); }
    }

    public static int AiLosses
    {
        get { return PlayerPrefs.GetInt("ai_loss_count"); }
        set { PlayerPrefs.SetInt("ai_loss_count", value); if (AiLossesChanged != null) AiLossesChanged(value); }
    }

    public static int AiDraws
    {
        get { return PlayerPrefs.GetInt("ai_draw_count"); }
        set { PlayerPrefs.SetInt("ai_draw_count", value); if (AiDrawsChanged != null) AiDrawsChanged(value); }
    }

    public static int CampaignWins
    {
        get { return PlayerPrefs.GetInt("campaign_win_count"); }
        set { PlayerPrefs.SetInt("campaign_win_count", value); if (CampaignWinsChanged != null) CampaignWinsChanged(value); }
    }

    public static int CampaignLosses
    {
        get { return PlayerPrefs.GetInt("campaign_loss_count"); }
        set { PlayerPrefs.SetInt("campaign_loss_count", value); if (CampaignLossesChanged != null) CampaignLossesChanged(value); }
    }

    public static int CampaignDraws
    {
        get { return PlayerPrefs.GetInt("campaign_draw_count"); }
        set { PlayerPrefs.SetInt("campaign_draw_count", value); if (CampaignDrawsChanged != null) CampaignDrawsChanged(value); }
    }

    public static int TournamentPoints
    {
        get { return PlayerPrefs.GetInt("tournament_points"); }
        set { PlayerPrefs.SetInt("tournament_points", value); if (TournamentPointsChanged != null) TournamentPointsChanged(value); }
    }

    public static int TournamentRanking
    {
        get { return PlayerPrefs.GetInt("tournament_ranking"); }
        set { PlayerPrefs.SetInt("tournament_ranking", value); if (TournamentRankingChanged != null) TournamentRankingChanged(value); }
    }

    public static int PvpElo
    {
        get { return PlayerPrefs.GetInt("pvp_elo"); }
        set { PlayerPrefs.SetInt("pvp_elo", value); if (PvpEloChanged != null) PvpEloChanged(value); }
    }

    public static int RelicsOwned
    {
        get { return PlayerPrefs.GetInt("relics_owned"); }
        set { PlayerPrefs.SetInt("relics_owned", value); if (RelicsOwnedChanged != null) RelicsOwnedChanged(value); }
    }

    public static int ChampsOwned
    {
        get { return PlayerPrefs.GetInt("champs_owned"); }
        set { PlayerPrefs.SetInt("champs_owned", value); if (ChampsOwnedChanged != null) ChampsOwnedChanged(value); }
    }

    public static int ChampsOwnedTier1
    {
        get { return PlayerPrefs.GetInt("champs_owned_tier1"); }
        set { PlayerPrefs.SetInt("champs_owned_tier1", value); if (ChampsOwnedTier1Changed != null) ChampsOwnedTier1Changed(value); }
    }

    public static int ChampsOwnedTier2
    {
        get { return PlayerPrefs.GetInt("champs_owned_tier2"); }
        set { PlayerPrefs.SetInt("champs_owned_tier2", value); if (ChampsOwnedTier2Changed != null) ChampsOwnedTier2Changed(value); }
    }

    public static int TotalSpend
    {
        get { return PlayerPrefs.GetInt("total_spend"); }
        set { PlayerPrefs.SetInt("total_spend", value); if (TotalSpendChanged != null) TotalSpendChanged(value); }
    }

    /// <summary>
    /// Deletes the username, the analytics counters listed and the four analytics flags, without
    /// raising any change events. The AI and campaign result counters, the tournament values and
    /// the relic count are left in place. Removing the username also changes the army slot keys
    /// that later reads build.
    /// </summary>
    public static void ClearUserAnalytics()
    {
        PlayerPrefs.DeleteKey("username");
        PlayerPrefs.DeleteKey("first_launch_date");
        PlayerPrefs.DeleteKey("last_seen_date");
        PlayerPrefs.DeleteKey("session_count");
        PlayerPrefs.DeleteKey("campaign_levels_completed");
        PlayerPrefs.DeleteKey("pve_games_count");
        PlayerPrefs.DeleteKey("pvp_win_count");
        PlayerPrefs.DeleteKey("pvp_loss_count");
        PlayerPrefs.DeleteKey("pvp_draw_count");
        PlayerPrefs.DeleteKey("pvp_elo");
        PlayerPrefs.DeleteKey("champs_owned");
        PlayerPrefs.DeleteKey("champs_owned_tier1");
        PlayerPrefs.DeleteKey("champs_owned_tier2");
        PlayerPrefs.DeleteKey("total_spend");
        PlayerPrefs.DeleteKey("analytics_has_mixpanel");
        PlayerPrefs.DeleteKey("analytics_has_user_stats");
        PlayerPrefs.DeleteKey("analytics_has_user_campaign");
        PlayerPrefs.DeleteKey("analytics_has_user_army");
    }

    /// <summary>
    /// Defaults to false until something sets it.
    /// </summary>
    public static bool Opened
    {
        get { return PlayerPrefs.GetInt("opened", 0) > 0; }
        set { PlayerPrefs.SetInt("opened", value ? 1 : 0); }
    }

    /// <summary>
    /// The four analytics flags default to false and are also deleted by ClearUserAnalytics.
    /// </summary>
    public static bool HasMixpanelAnalytics
    {
        get { return PlayerPrefs.GetInt("analytics_has_mixpanel", 0) > 0; }
        set { PlayerPrefs.SetInt("analytics_has_mixpanel", value ? 1 : 0); }
    }

    public static bool HasUserStatsAnalytics
    {
        get { return PlayerPrefs.GetInt("analytics_has_user_stats", 0) > 0; }
        set { PlayerPrefs.SetInt("analytics_has_user_stats", value ? 1 : 0); }
    }

    public static bool HasUserCampaignAnalytics
    {
        get { return PlayerPrefs.GetInt("analytics_has_user_campaign", 0) > 0; }
        set { PlayerPrefs.SetInt("analytics_has_user_campaign", value ? 1 : 0); }
    }

    public static bool HasUserArmyAnalytics
    {
        get { return PlayerPrefs.GetInt("analytics_has_user_army", 0) > 0; }
        set { PlayerPrefs.SetInt("analytics_has_user_army", value ? 1 : 0); }
    }

    public static bool ImmediateRegistration
    {
        get { return PlayerPrefs.GetInt("immediate_registration", 0) > 0; }
        set { PlayerPrefs.SetInt("immediate_registration", value ? 1 : 0); }
    }

    /// <summary>
    /// Falls back to 132 when no value is stored; the setter raises EmulatedDpiChanged.
    /// </summary>
    public static float EmulatedDpi
    {
        get { return PlayerPrefs.GetFloat("emulated_dpi", 132f); }
        set { PlayerPrefs.SetFloat("emulated_dpi", value); if (EmulatedDpiChanged != null) EmulatedDpiChanged(value); }
    }

    public static bool IsForMobile
    {
        // A stored value wins. When the key is absent, the fallback is 1 if Screen.height divided
        // by UI.DeviceDpi is below 4; for example, 1136 / 326 gives about 3.5, so it reads true,
        // while 2160 / 160 gives 13.5, so it reads false. The fallback is computed on every read
        // and is never saved.
        get { return PlayerPrefs.GetInt("is_for_mobile", Screen.height / UI.DeviceDpi < 4f ? 1 : 0) > 0; }
        set { PlayerPrefs.SetInt("is_for_mobile", value ? 1 : 0); }
    }

    public static bool NeedOBB
    {
        // Defaults to true when the key is absent.
        get { return PlayerPrefs.GetInt("need_obb", 1) > 0; }
        set { PlayerPrefs.SetInt("need_obb", value ? 1 : 0); }
    }

    /// <summary>
    /// Returns the built-in address when no override has been stored; the setter persists an
    /// override, which later reads return instead.
    /// </summary>
    public static string HostUrl
    {
        get
        {
            return PlayerPrefs.GetString("host_url", "wss://game-server.example");
        }
        set { PlayerPrefs.SetString("host_url", value); }
    }
}
