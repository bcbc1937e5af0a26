/*
 * Launch scene: unsupported devices get a prompt to close the app. Returning players enter the
 * game at once. On a first launch, the socket is opened and GetVersions and AbTestGroup are sent,
 * and each reply records a key in _completedRequests. The game is entered once all three keys are
 * recorded, or after three seconds in any case. EnterGame sets Preferences.Opened, after which the
 * frame and socket handlers do nothing.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using TickCore;

public class StartScene : MonoBehaviour
{
  private const float kRequestWaitTime = 3f;

  private Dictionary<string, bool> _completedRequests;

  [SerializeField] private UITexture _quarkTexture;

  protected virtual void Start()
  {
    SceneManager.IsShowingTutorial = true;

    GameSocket.SocketOpened += HandleSocketOpened;
    GameSocket.FrameReceived += HandleFrameReceived;

    TryToStartGame();
  }

  private void TryToStartGame()
  {
    if (!SupportedDevices.IsSupported())
    {
      Analytics.SendEvent("Open: Unsupported Device");

      GenericPrompt.PromptCallbackDelegate callback = GenericPrompt.CloseAppCallback;

      GenericPrompt prompt = GenericPrompt.Create(
        "prompt_unsupported_device_title",
        "prompt_unsupported_device_text",
        "close_app",
        callback);

      NoButtonOverlay overlay = NoButtonOverlay.Create();

      OverlayManager.PushOverlay(overlay, prompt, -10f, true);
    }
    else
    {
      MakeLaunchRequests();
    }
  }

  private void TryToEnterGame()
  {
    // Keys are stored in a dictionary, so a repeated reply is not counted twice. Entering needs
    // all three distinct keys.
    if (Preferences.Opened || (_completedRequests.Count < kTotalRequests.Length))
    {
      return;
    }

    EnterGame();
  }

  readonly string[] kTotalRequests = new string[] { "ab_test_group", "get_versions", "get_config" };

  protected virtual void OnDestroy()
  {
    GameSocket.SocketOpened -= HandleSocketOpened;
    GameSocket.FrameReceived -= HandleFrameReceived;
  }

  private void MakeLaunchRequests()
  {
    // Saved authentication or an earlier launch skips the launch requests entirely.
    if (AuthenticationManager.HasSavedAuthentication || Preferences.Opened)
    {
      EnterGame();
    }
    else
    {
      _completedRequests = new Dictionary<string, bool>();
      GameSocket.Activate();

      // After kRequestWaitTime seconds, EnterGame runs whether or not all replies have arrived.
      StartCoroutine(DoWaitToEnterGame());
    }
  }

  private void HandleFrameReceived(TickApi.ServerOutbound frame)
  {
    if (Preferences.Opened)
    {
      return;
    }

    if (frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.MmppUser)
    {
      switch (frame.MmppUser.Response)
      {
        case TickApi.MmppUserResponse.ResponseEnum.AbTestGroup:
          {
            _completedRequests["ab_test_group"] = true;
            StartCoroutine(DoFrameReceived());
            break;
          }
      }
    }
    else if (frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickConfig)
    {
      switch (frame.TickConfig.Response)
      {

        case TickApi.TickConfigResponse.ResponseEnum.GetVersions:
          {
            _completedRequests["get_versions"] = true;

            string currentVersion = null;
            if (frame.TickConfig.GetVersions.ServerFlagConf != null)
            {
              ConfigValue config = ConfigManager.ReadConfigFromFile(ConfigKey.ServerFlagConf);
              if (config != null)
              {
                currentVersion = config.Version;
              }
            }

            // No fresh config is needed when the server reports no ServerFlagConf version or the
            // same version as the cached file, so get_config is marked done here. Otherwise only a
            // GetConfig reply carrying ServerFlagConf marks it done.
            if (frame.TickConfig.GetVersions.ServerFlagConf == null || frame.TickConfig.GetVersions.ServerFlagConf == currentVersion)
            {
              _completedRequests["get_config"] = true;
            }
            StartCoroutine(DoFrameReceived());
          }
          break;
        case TickApi.TickConfigResponse.ResponseEnum.GetConfig:
          {
            if (frame.TickConfig.GetConfig.ServerFlagConf != null)
            {
              _completedRequests["get_config"] = true;
              StartCoroutine(DoFrameReceived());
            }
          }
          break;
      }
    }
  }

  private void HandleSocketOpened()
  {
    if (Preferences.Opened)
    {
      return;
    }

    GameSocket.Send(RequestFactory.CreateConfigRequest(TickApi.TickConfig.FunctionEnum.GetVersions));
    GameSocket.Send(RequestFactory.CreateUserRequest(TickApi.MmppUser.FunctionEnum.AbTestGroup));
  }

  private void EnterGame()
  {
    bool immediateRegistration = Preferences.ImmediateRegistration;

    if (!Preferences.Opened)
    {
      Analytics.SendEvent("Install");
      MobileAppTracking.TrackAction("Install");

      // The flag sets the default and an A/B toggle, when present, overrides it. For example, a
      // flag of "launch" with a toggle of "later" gives false.
      immediateRegistration = FlagConf.ContainsFlag("reg.location") && FlagConf.GetStringFlag("reg.location") == "launch";

      if (AbTestManager.ContainsToggle("reg.location"))
      {
        immediateRegistration = AbTestManager.GetStringToggle("reg.location") == "launch";
      }

      // The choice is stored on first launch, so later launches reuse it without reading the flag
      // or toggle again.
      Preferences.ImmediateRegistration = immediateRegistration;
      Preferences.Opened = true;
    }

    SceneManager.IsShowingTutorial = !immediateRegistration;

    // Immediate registration without saved authentication only opens the socket. Saved
    // authentication without immediate registration goes to army management. Every other case goes
    // to the next first-time step.
    if (immediateRegistration && !AuthenticationManager.HasSavedAuthentication)
    {
      GameSocket.Activate();
    }
    else if (!immediateRegistration && AuthenticationManager.HasSavedAuthentication)
    {
      GameSocket.Activate();
      SceneManager.EnterArmyManagement();
    }
    else
    {
      SceneManager.EnterNextFTUE();
    }
  }

  IEnumerator DoFrameReceived()
  {
    yield return null;

    TryToEnterGame();
  }

  IEnumerator DoWaitToEnterGame()
  {
    yield return new WaitForSeconds(kRequestWaitTime);

    EnterGame();
  }
}
