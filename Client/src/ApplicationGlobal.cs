/*
 * Reports the device's network type through the Android connectivity service and routes the Escape
 * (Android back) key. On Awake, a change in client version resets the per-version preferences.
 * Each frame, Update checks for Escape and gives it to the first handler that applies, in this
 * order: the authentication overlay, the top overlay on the stack, the main-game settings page,
 * then army management's quit prompt or return to the lobby.
 */
using UnityEngine;

public class ApplicationGlobal : MonoBehaviour
{
    /// <summary>
    /// Cached Unity activity, looked up on the first CurrentConnection read and reused afterwards.
    /// </summary>
    static AndroidJavaObject _playerActivityContext = null;

    // returns the active network type - "wifi", "data", or "none"
    public static string CurrentConnection
    {
        get
        {
            if (_playerActivityContext == null)
            {
                AndroidJavaClass unityClass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
                _playerActivityContext = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
            }

            using(AndroidJavaObject connectivityManager = _playerActivityContext.Call<AndroidJavaObject>("getSystemService", "connectivity"))
            {
                using(AndroidJavaObject networkInfo = connectivityManager.Call<AndroidJavaObject>("getActiveNetworkInfo"))
                {
                    // getActiveNetworkInfo gives null when no network is active, which reports
                    // none before any type check.
                    if (networkInfo == null)
                    {
                        return "none";
                    }

                    using(_playerActivityContext.Call<AndroidJavaObject>("getSystemService", "phone"))
                    {
                        int type = networkInfo.Call<int>("getType");
                        bool connected = networkInfo.Call<bool>("isConnected");

                        // An active network that is not connected also reports none; any connected
                        // type other than Wi-Fi counts as data.
                        if (connected)
                        {
                            // 1 == ConnectivityManager.TYPE_WIFI 
                            return (type == 1 ? "wifi" : "data");
                        }

                        return "none";
                    }
                }
            }
        }
    }

    protected virtual void Awake()
    {
        // Preferences.Version holds the version string of the last run, so the reset below runs
        // once after each version change.
        if (ClientVersion.Current.ToString() != Preferences.Version)
        {
            // reset first time on new versions
            Preferences.Version = ClientVersion.Current.ToString();
            Preferences.NewAccount = false;
            Preferences.VersionVictoryCount = 0;
            Preferences.VersionRateTriggerCount = 0;
        }
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // When the authentication overlay exists it takes Escape alone; a page without a back
            // button ignores the key instead of passing it to other overlays.
            if (AuthenticationManager.Instance != null && AuthenticationManager.Instance.Overlay != null)
            {
                if (AuthenticationManager.Instance.Overlay.ShouldShowBackButton())
                {
                    AuthenticationManager.Instance.Overlay.PopPage ();
                }
            }
            else if (OverlayManager.PeekOverlay() != null)
            {
                // no functionality while the tutorial is displaying
                // this handles any mechanical backs
                if (ArmyManagementTutorialManager.IsTutorialActive)
                {
                    return;
                }

                // The top overlay goes back a page if it offers a back button, otherwise closes if
                // it offers a close button, and otherwise ignores the key.
                if (OverlayManager.PeekOverlay().ShouldShowBackButton())
                {
                    OverlayManager.PeekOverlay().PopPage();
                }
                else if (OverlayManager.PeekOverlay().ShouldShowCloseButton())
                {
                    OverlayManager.PeekOverlay().Close();
                }
            }
            else if (SceneManager.CurrentScene == SceneManager.Scene.MainGame)
            {
                // no functionality while the tutorial is displaying
                if (SceneManager.MainGameInfo.IsTutorial) 
                {
                    return;
                }

                OverlayManager.PushOverlay(BlankOverlay.Create(), SettingsGamePage.Create(), -4.5f, true);
            }
            else if (SceneManager.CurrentScene == SceneManager.Scene.ArmyManagement)
            {
                // no functionality while the tutorial is displaying
                if (ArmyManagementTutorialManager.IsTutorialActive) 
                {
                    return;
                }

                // From the lobby, Escape asks whether to quit the app; from any other army
                // management page it returns to the lobby.
                if(ArmyManagementPageControl.Instance.CurrentPage == ArmyManagementPageControl.Page.Lobby)
                {
                    GenericPrompt.PromptCallbackDelegate closeAppCallback = GenericPrompt.CloseAppCallback;
                    GenericPrompt errorPrompt = GenericPrompt.Create("QUIT", "Are you sure?", "Yes", 
                                                                     closeAppCallback);
                    OverlayManager.PushOverlay(BlankOverlay.Create(), errorPrompt, -5.0f, true);
                }
                else // go back to lobby
                {
                    LobbyTopBar.TransitionToPage(ArmyManagementPageControl.Page.Lobby);
                }
            }
        }
    }
}
