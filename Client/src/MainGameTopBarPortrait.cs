/*
 * A top-bar portrait bound to one unit by its side flag and slot index. It stays inactive until
 * that unit first spawns. GameModel events drive it: a death fades in the respawn overlay and
 * counter label, and a spawn refreshes the image, fades the overlay out and activates the
 * portrait. A respawn notice starts a once-per-second countdown. Both fades use the iTween name
 * "respawn_fade", so each new fade stops the previous one and starts from the current alpha.
 */
using System.Collections;
using UnityEngine;
using TickShared;

public class MainGameTopBarPortrait : MonoBehaviour {
    public const float kRespawnOverlayFadeDuration = 0.5f;

    [SerializeField] private bool _isOpponent;
    [SerializeField] private int _unitIndex;
    [SerializeField] private UnitImage _unitImage;
    [SerializeField] private UISprite _respawnOverlay;
    [SerializeField] private UILabel _respawnCounterLabel;

    /// <summary>
    /// Seconds left until respawn, counted down in whole seconds by UpdateRespawnCountdown.
    /// </summary>
    private float _respawnCounter;

    public int UnitIndex {
        get {
            return _unitIndex;
        }
    }

    /// <summary>
    /// Returns 0 when there is no scene info.
    /// </summary>
    private int PlayerId {
        get {
            if (SceneManager.MainGameInfo == null) {
                return 0;
            }

            if (_isOpponent) {
                return SceneManager.MainGameInfo.OpponentId;
            }

            return SceneManager.MainGameInfo.PlayerId;
        }
    }

    /// <summary>
    /// Looked up on every access rather than cached, so it always matches whatever Attributes
    /// GameModel currently holds in this slot.
    /// </summary>
    private Attributes _trackedUnit {
        get {
            return GameModel.Instance.GetUnit(PlayerId, _unitIndex);
        }
    }

    protected virtual void Start() {
        GameModel.Instance.UnitDied += HandleUnitDied;
        GameModel.Instance.UnitSpawned += HandleUnitSpawned;
        GameModel.Instance.UnitWillRespawn += HandleUnitWillRespawn;

        // Deactivated after subscribing, so the handlers still receive events while the portrait
        // is inactive. HandleUnitSpawned reactivates it.
        gameObject.SetActive(false);
    }

    protected virtual void OnDestroy() {
        GameModel.Instance.UnitDied -= HandleUnitDied;
        GameModel.Instance.UnitSpawned -= HandleUnitSpawned;
        GameModel.Instance.UnitWillRespawn -= HandleUnitWillRespawn;
    }

    private void HandleUnitDied(Attributes unit) {
        if (unit != _trackedUnit) {
            return;
        }

        // Tutorial battles skip the death overlay.
        if (SceneManager.MainGameInfo != null && SceneManager.MainGameInfo.GameType == MainGameSceneInfo.Type.TutorialBattle) {
            return;
        }

        iTween.Stop(gameObject, "respawn_fade");

        Hashtable respawnOverlayFadeArgs = new Hashtable();
        respawnOverlayFadeArgs.Add("name", "respawn_fade");
        respawnOverlayFadeArgs.Add("from", _respawnOverlay.alpha);
        respawnOverlayFadeArgs.Add("to", 1f);
        respawnOverlayFadeArgs.Add("time", kRespawnOverlayFadeDuration);
        respawnOverlayFadeArgs.Add("easetype", iTween.EaseType.linear);
        respawnOverlayFadeArgs.Add("onupdate", "HandleFadeRespawnOverlay");
        respawnOverlayFadeArgs.Add("ignoretimescale", true);
        iTween.ValueTo(gameObject, respawnOverlayFadeArgs);

        Hashtable imageFadeArgs = new Hashtable();
        // Both handlers fade the image to alpha 1, so the unit image stays fully opaque in both
        // cases.
        imageFadeArgs.Add("alpha", 1f);
        imageFadeArgs.Add("time", kRespawnOverlayFadeDuration);
        imageFadeArgs.Add("easetype", iTween.EaseType.linear);
        iTween.FadeTo(_unitImage.gameObject, imageFadeArgs);

        // Clears the old number so nothing stale shows before HandleUnitWillRespawn starts a new
        // countdown.
        _respawnCounterLabel.SetValue(string.Empty);
    }

    private void HandleUnitSpawned(Attributes unit) {
        if (unit != _trackedUnit) {
            return;
        }

        _unitImage.ChangeToUnit(unit.ClientStats, UnitImage.Size.C70x70);

        iTween.Stop(gameObject, "respawn_fade");

        Hashtable respawnOverlayFadeArgs = new Hashtable();
        respawnOverlayFadeArgs.Add("name", "respawn_fade");
        respawnOverlayFadeArgs.Add("from", _respawnOverlay.alpha);
        respawnOverlayFadeArgs.Add("to", 0f);
        respawnOverlayFadeArgs.Add("time", kRespawnOverlayFadeDuration);
        respawnOverlayFadeArgs.Add("easetype", iTween.EaseType.linear);
        respawnOverlayFadeArgs.Add("onupdate", "HandleFadeRespawnOverlay");
        respawnOverlayFadeArgs.Add("ignoretimescale", true);
        iTween.ValueTo(gameObject, respawnOverlayFadeArgs);

        Hashtable imageFadeArgs = new Hashtable();
        imageFadeArgs.Add("alpha", 1f);
        imageFadeArgs.Add("time", kRespawnOverlayFadeDuration);
        imageFadeArgs.Add("easetype", iTween.EaseType.linear);
        iTween.FadeTo(_unitImage.gameObject, imageFadeArgs);

        // Show the portrait
        gameObject.SetActive(true);
    }

    private void HandleUnitWillRespawn(int playerId, int unitIndex, float timeToRespawn) {
        // Ignores other units' notices and negative respawn times.
        if (playerId != PlayerId || unitIndex != _unitIndex || timeToRespawn < 0f) {
            return;
        }

        _respawnCounter = timeToRespawn;

        // Stops any earlier countdown so only one runs at a time. Unity cannot start a coroutine
        // on an inactive object, so the countdown only starts if this object is active.
        StopAllCoroutines();
        if (gameObject.activeInHierarchy) {
            StartCoroutine(UpdateRespawnCountdown());
        }
    }

    /// <summary>
    /// iTween calls this by name through "onupdate", so the name must match the string in the fade
    /// arguments. It sets the overlay and the counter label to the same alpha.
    /// </summary>
    private void HandleFadeRespawnOverlay(float alpha) {
        _respawnOverlay.alpha = alpha;
        _respawnCounterLabel.alpha = alpha;
    }

    private IEnumerator UpdateRespawnCountdown() {
        // Example: starting at 3.4, the label shows 4, then 3 (2.4), 2 (1.4) and 1 (0.4), one
        // second apart. The loop ends at −0.6 and leaves "1" on the label.
        while (_respawnCounter >= 0f) {
            _respawnCounterLabel.SetValue(Mathf.CeilToInt(_respawnCounter));

            yield return new WaitForSeconds(1f);
            _respawnCounter -= 1f;
        }
    }
}
