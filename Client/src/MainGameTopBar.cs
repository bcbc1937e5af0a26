/*
 * Top bar of a match, showing both players' names and score keepers, a menu button and a
 * cancel-selection button. It slides up out of view when hidden. The static methods act on the
 * single instance set in Awake. They pick the player's score keeper when the team id equals the
 * local player id and the opponent's for any other id. Update eases the bar toward its shown or
 * hidden offset. It shows the cancel button only while that button is enabled and a character is
 * selected; clicking the button clears the selection.
 */
using System;
using UnityEngine;

public class MainGameTopBar : MonoBehaviour {
    private const float kHeight = 66f;
    private const float kTweenSpeed = 3f;

    private static MainGameTopBar _instance;

    [SerializeField] private GameObject _tweenOffset;
    [SerializeField] private ScoreKeeper _playerScoreKeeper;
    [SerializeField] private ScoreKeeper _opponentScoreKeeper;
    [SerializeField] private GameObject _menuButton;
    [SerializeField] private UILabel _playerNameLabel;
    [SerializeField] private UILabel _opponentNameLabel;
    [SerializeField] private GameObject _cancelButton;

    private bool _showing;
    private bool _cancelButtonEnabled;

    /// <summary>
    /// Setting this to true does not show the button by itself; Update also requires a selected
    /// character.
    /// </summary>
    public static bool CancelButtonEnabled {
        get {
            return _instance._cancelButtonEnabled;
        }
        set {
            _instance._cancelButtonEnabled = value;
        }
    }

    public static UILabel OpponentNameLabel {
        get {
            return _instance._opponentScoreKeeper.ScoreLabel;
        }
    }

    /// <summary>
    /// Turns on an override on that side's pulse glow. It stays on until DisableForceScorePulse is
    /// called with a team id that resolves to the same side.
    /// </summary>
    public static void EnableForceScorePulse(int teamId) {
        if (teamId == SceneManager.MainGameInfo.PlayerId) {
            _instance._playerScoreKeeper.PulseGlowOverride = true;
        }
        else {
            _instance._opponentScoreKeeper.PulseGlowOverride = true;
        }
    }

    public static void DisableForceScorePulse(int teamId) {
        if (teamId == SceneManager.MainGameInfo.PlayerId) {
            _instance._playerScoreKeeper.PulseGlowOverride = false;
        }
        else {
            _instance._opponentScoreKeeper.PulseGlowOverride = false;
        }
    }

    public static void ChangeScore(int teamId, int score, int max) {
        if (teamId == SceneManager.MainGameInfo.PlayerId) {
            _instance._playerScoreKeeper.ChangeScore(score, max);
        }
        else {
            _instance._opponentScoreKeeper.ChangeScore(score, max);
        }
    }

    public static void Show(bool instant) {
        _instance._showing = true;
        if (instant) {
            _instance._tweenOffset.transform.localPosition = Vector3.zero;
        }
    }

    public static void Hide(bool instant) {
        _instance._showing = false;
        if (instant) {
            // The hidden offset moves the bar up by kHeight (66), while the clock's hidden offset
            // moves it downward.
            _instance._tweenOffset.transform.localPosition = new Vector3(0f, kHeight, 0f);
        }
    }

    public static GameObject SoulTrailEntryForTeam(int teamId) {
        if (teamId == SceneManager.MainGameInfo.PlayerId) {
            return _instance._playerScoreKeeper.SoulTrailEntryNode;
        }
        else {
            return _instance._opponentScoreKeeper.SoulTrailEntryNode;
        }
    }

    protected virtual void Awake() {
        _instance = this;
        _showing = true;
        // The cancel button starts enabled but stays hidden until a character is selected.
        _cancelButtonEnabled = true;
    }

    protected virtual void Start() {
        UIEventListener.Get(_menuButton).onClick += HandleMenuButtonClicked;
        UIEventListener.Get(_cancelButton).onClick += HandleCancelButtonClicked;

        Preferences.MainGameTopBarEnabledChanged += HandleMainGameTopBarEnabledChanged;
        // Applies the stored setting right away, so the bar is correct before any change event
        // fires.
        HandleMainGameTopBarEnabledChanged(Preferences.MainGameTopBarEnabled);

        string playerName = Preferences.Username;
        // Only an exactly empty name uses the "mgv_self" key. Any other value, including null,
        // goes to SetValue.
        if (playerName == String.Empty) {
            _playerNameLabel.SetFormat("mgv_self");
        }
        else {
            _playerNameLabel.SetValue(playerName);
        }

        // Missing scene info also falls back to the "mgv_opponent" key.
        if (SceneManager.MainGameInfo == null || SceneManager.MainGameInfo.OpponentUsername == String.Empty) {
            _opponentNameLabel.SetFormat("mgv_opponent");
        }
        else {
            _opponentNameLabel.SetValue(SceneManager.MainGameInfo.OpponentUsername);
        }
    }

    protected virtual void Update() {
        float destOffsetY = _showing ? 0f : kHeight;
        _tweenOffset.transform.localPosition = iTween.Vector3Update(_tweenOffset.transform.localPosition, new Vector3(0f, destOffsetY, 0f), kTweenSpeed);

        _cancelButton.SetActive(_cancelButtonEnabled && GameModel.Instance.UIController.SelectedCharacter != null);
    }

    protected virtual void OnDestroy() {
        UIEventListener.Get(_menuButton).onClick -= HandleMenuButtonClicked;
        UIEventListener.Get(_cancelButton).onClick -= HandleCancelButtonClicked;

        // Preferences exposes this as a static event, which would keep calling into this component
        // after it is destroyed if the handler were not removed.
        Preferences.MainGameTopBarEnabledChanged -= HandleMainGameTopBarEnabledChanged;
    }

    private void HandleMainGameTopBarEnabledChanged(bool newValue) {
        gameObject.SetActive(newValue);
    }

    private void HandleMenuButtonClicked(GameObject clickedButton) {
        // Opens the settings page on top of a blank overlay.
        OverlayManager.PushOverlay(BlankOverlay.Create(), SettingsGamePage.Create(), -4.5f, true);
    }

    private void HandleCancelButtonClicked(GameObject clickedButton) {
        GameModel.Instance.UIController.SelectedCharacter = null;
    }
}
