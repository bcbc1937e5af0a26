/*
 * Drives the lobby's top bar: it routes each button click to a page transition or an overlay,
 * keeps the BP and QP labels in step with Preferences events, and refreshes button sprites and the
 * pulsing BP glow every frame. Page changes go through TransitionToPage, which records the pending
 * page and fades the screen out. FinishTransitionToPage then switches ArmyManagementPageControl to
 * that page and fades back in a frame later. A single instance is stored in a static field set in
 * Awake, so the static members only work after a bar has awoken. When the scene asks for an intro,
 * three offset objects start raised by the bar height and slide down after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LobbyTopBar : MonoBehaviour
{
    /// <summary>
    /// Seconds for each half of a page transition: once for the fade out and once for the fade in.
    /// </summary>
    public const float kFadeDuration = 0.5f;
    /// <summary>
    /// Seconds between Start and the moment the intro slide-in begins moving.
    /// </summary>
    private const float kTweenDelay = 2f;
    private const float kTweenSpeed = 2f;
    /// <summary>
    /// Depth handed to the ScreenFader for both the fade out and the fade in.
    /// </summary>
    private const float kFaderDepth = -0.9f;

    /// <summary>
    /// Set in Awake; every static member dereferences it, so none of them can be used before a bar
    /// exists.
    /// </summary>
    private static LobbyTopBar _instance;
    /// <summary>
    /// Destination of a fade in progress, or None when no page change is pending; while it is set,
    /// ActivePage reports it and clicks are ignored.
    /// </summary>
    private ArmyManagementPageControl.Page _pageToTransitionTo = ArmyManagementPageControl.Page.None;
    private bool _tweenStarted = false;

    /// <summary>
    /// How far above its resting place the bar starts on desktop when the intro runs; the mobile
    /// value is used instead when UI.IsForMobile is set.
    /// </summary>
    private static readonly float kBarHeight = 80f;
    private static readonly float kMobileBarHeight = 96f;

    // Used for intro slide-in animations
    [SerializeField] private GameObject _tweenOffset;
    [SerializeField] private GameObject _tweenTopLeftOffset;
    [SerializeField] private GameObject _tweenTopRightOffset;

    [SerializeField] private GameObject _lobbyButton;
    [SerializeField] private GameObject _qpCurrencyButton;
    [SerializeField] private GameObject _bpCurrencyButton;
    [SerializeField] private GameObject _storeButton;
    [SerializeField] private GameObject _settingsButton;
    [SerializeField] private GameObject _profileButton;
    [SerializeField] private GameObject _badgeButton;

    [SerializeField] private GameObject _armyManagementButton;
    [SerializeField] private UILabel _bpLabel;
    [SerializeField] private UILabel _qpLabel;
    [SerializeField] private UISprite _bpGlow;
    private bool _showBpGlow = false;
    /// <summary>
    /// Time.time when the glow was last switched; Update measures the pulse phase from here.
    /// </summary>
    private float _bpGlowStart;

    [SerializeField] private GameObject _debugMenuButton;
    [SerializeField] private GameObject _playButton;
    private uint _bpCurrency;

    [SerializeField] private UILabel _versionLabel = null;

    public delegate void TransitioningScreenDelegate();
    private event TransitioningScreenDelegate _transitioningScreen;
    /// <summary>
    /// Static wrapper over the instance event, so listeners can subscribe without holding the bar;
    /// it is raised by TransitionToPage as soon as a fade out starts.
    /// </summary>
    public static event TransitioningScreenDelegate TransitioningScreen
    {
        add { _instance._transitioningScreen += value; }
        remove { _instance._transitioningScreen -= value; }
    }

    public static LobbyTopBar Instance { get { return _instance; } }

    public bool ShowBpGlow
    {
        get
        {
            return _showBpGlow;
        }
        set
        {
            // Only a real change toggles the sprite and restarts the pulse, so repeated sets leave
            // the animation running undisturbed.
            if (_showBpGlow != value)
            {
                _showBpGlow = value;
                _bpGlow.gameObject.SetActive(value);
                _bpGlowStart = Time.time;
            }
        }
    }

    public UISprite BpGlow { get { return _bpGlow; } }

    public ArmyManagementPageControl.Page ActivePage
    {
        get
        {
            // The pending destination wins, so buttons show the target page as active as soon as
            // the fade starts rather than after it ends.
            if (_pageToTransitionTo != ArmyManagementPageControl.Page.None)
            {
                return _pageToTransitionTo;
            }
            else if (ArmyManagement.Instance != null)
            {
                return ArmyManagementPageControl.Instance.CurrentPage;
            }

            return ArmyManagementPageControl.Page.None;
        }
    }

    /// <summary>
    /// True during a scene load or a page fade; used to drop clicks and repeated transition
    /// requests.
    /// </summary>
    private bool _isTransitioning { get { return SceneManager.IsTransitioning || _pageToTransitionTo != ArmyManagementPageControl.Page.None; } }

    public static void TransitionToPage(ArmyManagementPageControl.Page page)
    {
        // Requests made during another transition, or for the page already shown, are dropped, so
        // a double click starts only one fade.
        if (_instance._isTransitioning || ArmyManagementPageControl.Instance.CurrentPage == page) return;

        _instance._pageToTransitionTo = page;
        ScreenFader faderDown = ScreenFader.Create(false);
        // When the fade out completes, FinishTransitionToPage is called and receives this same
        // fader so it can fade back in.
        faderDown.FadeOut(kFadeDuration, _instance.FinishTransitionToPage, kFaderDepth);

        if (_instance._transitioningScreen != null) _instance._transitioningScreen();
    }

    public static void UpdateBPCurrency(int bp)
    {
        _instance._bpLabel.SetValue(bp);
    }

    public static UISprite PlayButtonSprite { get { return _instance._playButton.GetComponentInChildren<UISprite>(); } }

    public static void ShowIapPage(string clickedFrom)
    {
        // The analytics event is sent on every call, before deciding what to show; a missing
        // toggle counts as enabled.
        int numProducts = IapManager.Products.Count;
        bool qpPurchaseTestEnabled = (!AbTestManager.ContainsToggle("offers.hooks.qp_purchase")
                                        || AbTestManager.GetBooleanToggle("offers.hooks.qp_purchase"));
        QpStoreOverlayPage.SendAnalyticsEvent(clickedFrom, numProducts);
        // The store opens when products exist or the toggle allows it, e.g. zero products with the
        // toggle present and false shows the error prompt instead.
        if (numProducts > 0 || qpPurchaseTestEnabled)
        {
            // If an overlay is already open, the store page is stacked onto it; otherwise a new
            // overlay is opened for it.
            if (OverlayManager.OverlayCount() > 0)
            {
                OverlayManager.PeekOverlay().PushPage(QpStoreOverlayPage.Create());
            }
            else
            {
                OverlayManager.PushOverlay(BlankOverlay.Create(), QpStoreOverlayPage.Create(), -4.2f);
            }
        }
        else
        {
            GenericPrompt prompt = GenericPrompt.Create("prompt_iap_error_title", "prompt_iap_error_text", "okay");
            OverlayManager.PushOverlay(BlankOverlay.Create(), prompt, -5.5f);
        }
    }

    protected virtual void Awake()
    {
        _instance = this;

        _tweenStarted = false;

        _pageToTransitionTo = ArmyManagementPageControl.Page.None;

        ShowBpGlow = false;

        // Shows the client version prefixed with "v".
        _versionLabel.SetFormat("{0}", "v" + ClientVersion.Current.ToString());
    }

    protected virtual void Start()
    {
        // Every listener added here is removed again in OnDestroy.
        UIEventListener.Get(_lobbyButton).onClick += HandleButtonClicked;
        UIEventListener.Get(_settingsButton).onClick += HandleButtonClicked;
        UIEventListener.Get(_storeButton).onClick += HandleButtonClicked;
        UIEventListener.Get(_armyManagementButton).onClick += HandleButtonClicked;
        UIEventListener.Get(_debugMenuButton).onClick += HandleButtonClicked;
        UIEventListener.Get(_playButton).onClick += HandleButtonClicked;
        UIEventListener.Get(_qpCurrencyButton).onClick += HandleButtonClicked;

        // These buttons may be left unassigned, so they are only hooked up when present.
        if (_profileButton != null)
        {
            UIEventListener.Get(_profileButton).onClick += HandleButtonClicked;
        }

        if (_badgeButton != null)
        {
            UIEventListener.Get(_badgeButton).onClick += HandleButtonClicked;
        }

        if (_bpCurrencyButton != null)
        {
            UIEventListener.Get(_bpCurrencyButton).onClick += HandleButtonClicked;
        }

        Preferences.BpChanged += HandleBpChanged;
        Preferences.QpChanged += HandleQpChanged;
        Preferences.SelectedLanguageChanged += HandleSelectedLanguageChanged;

        // Applies the label sizing for the current language once; later language changes arrive
        // through HandleSelectedLanguageChanged.
        UpdateSideLabels();

        // Everything has been initialized and will be in its final position.
        // If we need to tween in, start the process.
        if (SceneManager.ArmyManagementInfo != null && SceneManager.ArmyManagementInfo.DoIntro)
        {
            // Lifts all three offsets by the bar height so the bar starts above its final
            // position; after the delay, Update slides them back to zero.
            Vector3 startPosition = new Vector3(0f, UI.IsForMobile ? kMobileBarHeight : kBarHeight);
            _tweenOffset.transform.localPosition = startPosition;
            _tweenTopLeftOffset.transform.localPosition = startPosition;
            _tweenTopRightOffset.transform.localPosition = startPosition;
            StartCoroutine(TweenAfterDelay(kTweenDelay));
        }

        // The debug button is hidden right after its click handler is attached.
        _debugMenuButton.SetActive(false);
    }

    protected virtual void Update()
    {
        if (_tweenStarted)
        {
            // Once started, this eases all three offsets toward zero each frame at kTweenSpeed,
            // and it keeps running after they arrive.
            _tweenOffset.transform.localPosition = iTween.Vector3Update(_tweenOffset.transform.localPosition, Vector3.zero, kTweenSpeed);
            _tweenTopLeftOffset.transform.localPosition = iTween.Vector3Update(_tweenTopLeftOffset.transform.localPosition, Vector3.zero, kTweenSpeed);
            _tweenTopRightOffset.transform.localPosition = iTween.Vector3Update(_tweenTopRightOffset.transform.localPosition, Vector3.zero, kTweenSpeed);
        }

        // Refreshed every frame, so a changed username appears without any event.
        if (_profileButton != null && _profileButton.activeSelf)
            _profileButton.GetComponentInChildren<UILabel>().SetFormat("{0}", Preferences.Username);

        // The "_a" sprites mark the active page; the "_d" sprite is passed as the third image in
        // both cases.
        if (ActivePage == ArmyManagementPageControl.Page.Store)
            Utility.UpdateUIImageButton(_storeButton.GetComponent<UIImageButton>(), "button_store_a", "button_store_a", "button_store_d");
        else
            Utility.UpdateUIImageButton(_storeButton.GetComponent<UIImageButton>(), "button_store", "button_store", "button_store_d");

        if (ActivePage == ArmyManagementPageControl.Page.ArmyManagement)
            Utility.UpdateUIImageButton(_armyManagementButton.GetComponent<UIImageButton>(), "button_army_a", "button_army_a", "button_army_d");
        else
            Utility.UpdateUIImageButton(_armyManagementButton.GetComponent<UIImageButton>(), "button_army", "button_army", "button_army_d");

        if (_showBpGlow)
        {
            // |sin(π/2·t)| gives a pulse with a 2-second period: alpha is 0 at the toggle, 1 after
            // one second and back to 0 after two.
            _bpGlow.alpha = Mathf.Abs(Mathf.Sin((Time.time - _bpGlowStart) * Mathf.PI / 2));
        }
    }

    protected virtual void OnDestroy()
    {
        UIEventListener.Get(_lobbyButton).onClick -= HandleButtonClicked;
        UIEventListener.Get(_settingsButton).onClick -= HandleButtonClicked;
        UIEventListener.Get(_storeButton).onClick -= HandleButtonClicked;
        UIEventListener.Get(_armyManagementButton).onClick -= HandleButtonClicked;
        UIEventListener.Get(_debugMenuButton).onClick -= HandleButtonClicked;
        UIEventListener.Get(_playButton).onClick -= HandleButtonClicked;
        UIEventListener.Get(_qpCurrencyButton).onClick -= HandleButtonClicked;

        if (_profileButton != null)
        {
            UIEventListener.Get(_profileButton).onClick -= HandleButtonClicked;
        }

        if (_bpCurrencyButton != null)
        {
            UIEventListener.Get(_bpCurrencyButton).onClick -= HandleButtonClicked;
        }

        Preferences.QpChanged -= HandleQpChanged;
        Preferences.BpChanged -= HandleBpChanged;
        Preferences.SelectedLanguageChanged -= HandleSelectedLanguageChanged;
    }

    IEnumerator TweenAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Flips the flag that makes Update start sliding the offsets.
        _instance._tweenStarted = true;
    }

    private void UpdateSideLabels()
    {
        // Only mobile is adjusted; the label's scale acts as its size, 16 for the four listed
        // languages and 24 for all others.
        if (UI.IsForMobile)
        {
            bool fitText = false;
            switch (Preferences.SelectedLanguage)
            {
                case Preferences.Language.French:
                case Preferences.Language.German:
                case Preferences.Language.Turkish:
                case Preferences.Language.Russian:
                    fitText = true;
                    break;
                default:
                    break;
            }
            float fontSize = fitText ? 16f : 24f;
            Vector3 scale = new Vector3(fontSize, fontSize, 1f);
            _armyManagementButton.GetComponentInChildren<UILabel>().transform.localScale = scale;
            _storeButton.GetComponentInChildren<UILabel>().transform.localScale = scale;
        }
    }

    private void HandleSelectedLanguageChanged(Preferences.Language newArray)
    {
        UpdateSideLabels();
    }

    private void HandleBpChanged(int newValue)
    {
        UpdateBPCurrency(newValue);
    }

    private void HandleQpChanged(int newValue)
    {
        _qpLabel.SetFormat("{0}", newValue.ToString());
    }

    /// <summary>
    /// Runs as the fade-out callback; clearing the pending page here ends _isTransitioning, so
    /// clicks are accepted again.
    /// </summary>
    private void FinishTransitionToPage(ScreenFader screenFader)
    {
        ArmyManagementPageControl.Instance.CurrentPage = _pageToTransitionTo;
        _pageToTransitionTo = ArmyManagementPageControl.Page.None;

        // fade back in one frame later
        StartCoroutine(DoFaderFadeIn(screenFader));
    }

    private IEnumerator DoFaderFadeIn(ScreenFader screenFader)
    {
        // Waits one frame so the page switch is applied before the fade in begins.
        yield return null;
        screenFader.FadeIn(kFadeDuration, null, kFaderDepth);
    }

    private void HandleButtonClicked(GameObject clickedObject)
    {
        // Clicks are ignored during any transition and while a match is in progress.
        if (_isTransitioning || MatchManager.InMatch) return;

        if (clickedObject == _lobbyButton)
        {
            TransitionToPage(ArmyManagementPageControl.Page.Lobby);
        }
        else if (clickedObject == _profileButton || clickedObject == _badgeButton)
        {
            Analytics.SendEvent("Profile");

            // A validated email opens the profile; otherwise the email page opens, with the
            // validating page stacked on top if an email was already stored.
            if (Preferences.EmailValidated)
            {
                OverlayManager.PushOverlay(BlankOverlay.Create(), PlayerProfileOverlayPage.Create(), -4.5f);
            }
            else
            {
                Overlay overlay = OverlayManager.PushOverlay(BlankOverlay.Create(), ProfileEmailPage.Create(), -4.6f);
                if (!string.IsNullOrEmpty(Preferences.Email))
                {
                    // email was previously set, but not validated
                    overlay.PushPage(ProfileValidatingPage.Create());
                }
            }
        }
        else if (clickedObject == _qpCurrencyButton)
        {
            ShowIapPage("top bar");
        }
        else if (clickedObject == _bpCurrencyButton)
        {
            GenericPrompt prompt = GenericPrompt.Create("prompt_bp_title", "prompt_bp_text", "okay");
            OverlayManager.PushOverlay(BlankOverlay.Create(), prompt, -5f);
        }
        else if (clickedObject == _settingsButton)
        {
            OverlayManager.PushOverlay(BlankOverlay.Create(), SettingsLobbyPage.Create(), -4.5f);
        }
        else if (clickedObject == _storeButton)
        {
            // Records that the store was opened from the top bar before the transition starts.
            Dictionary<string, object> analyticsParameters = new Dictionary<string, object>();
            analyticsParameters.Add("click_from", "top bar");
            Analytics.SendEvent("Store", analyticsParameters);

            TransitionToPage(ArmyManagementPageControl.Page.Store);
        }
        else if (clickedObject == _armyManagementButton)
        {
            TransitionToPage(ArmyManagementPageControl.Page.ArmyManagement);
        }
        else if (clickedObject == _debugMenuButton)
        {
            // The debug menu opens as a standalone overlay rather than as a page on an existing
            // overlay.
            OverlayManager.CreateStandalone(BlankOverlay.Create(), DebugMenu.Create(), -9.5f);
        }
        else if (clickedObject == _playButton)
        {
            TransitionToPage(ArmyManagementPageControl.Page.Play);
        }

        // Calls Update directly so the button sprites reflect the new ActivePage in the same frame
        // as the click.
        Update();
    }
}
