/*
 * Represents a three-part version number and compares the built-in client version with the latest
 * one the server reports. When the current version is equal to or newer than the server's, nothing
 * happens. Otherwise CheckForcedUpdate shows a standalone prompt that sends the player to the app
 * store.
 */
using System;
using UnityEngine;

public class ClientVersion
{
    public static readonly ClientVersion Current = new ClientVersion(1, 4, 1);

    private int _major;
    private int _minor;
    private int _revision;
    private static ClientVersion _serverVersion;

    public ClientVersion(int major, int minor, int revision)
    {
        _major = major;
        _minor = minor;
        _revision = revision;
    }

    public ClientVersion(string versionString)
    {
        string[] versionParts = versionString.Split(new[] { '.' });

        // A string without exactly three parts is logged and leaves all parts at zero; a
        // non-numeric part makes int.Parse throw.
        if (versionParts.Length != 3)
        {
            Debug.LogError("Invalid version string: " + versionString);
            return;
        }

        _major = int.Parse(versionParts[0]);
        _minor = int.Parse(versionParts[1]);
        _revision = int.Parse(versionParts[2]);
    }

    public static void UpdateLatestClientVersion(string latestVersion)
    {
        _serverVersion = new ClientVersion(latestVersion);
        // Outside the army management scene the version is only stored, for a later
        // CheckForcedUpdate call.
        if (SceneManager.CurrentScene == SceneManager.Scene.ArmyManagement)
        {
            CheckForcedUpdate();
        }
    }

    public override string ToString()
    {
        return string.Format("{0}.{1}.{2}", _major, _minor, _revision);
    }

    /// <summary>
    /// True when this version is equal to or newer than the argument, compared by major, then
    /// minor, then revision. For example, 1.4.1 against 1.3.9 is true, and against 1.4.2 it is
    /// false.
    /// </summary>
    public bool IsCompatibleWith(ClientVersion version)
    {
        return
            (_major > version._major) ||
            (_major == version._major && _minor > version._minor) ||
            (_major == version._major && _minor == version._minor && _revision >= version._revision);
    }

    public static bool CheckForcedUpdate()
    {
        if (_serverVersion != null && !(Current.IsCompatibleWith(_serverVersion)))
        {
            GenericPrompt prompt = GenericPrompt.Create("prompt_unsupported_version_title",
                                                        "prompt_unsupported_version_text",
                                                        "update_app",
                                                        GenericPrompt.LaunchAppStoreCallback);
            NoButtonOverlay overlay = NoButtonOverlay.Create();
            // The overlay has no buttons, so the prompt's update action is the only way forward.
            OverlayManager.CreateStandalone(overlay, prompt, -10);
            return true;
        }
        return false;
    }
}
