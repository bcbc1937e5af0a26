/*
 * Shows elapsed match time as MM:SS in a bar that slides between its shown and hidden positions.
 * Awake stores the single static instance that Show and Hide change, so those calls only work
 * after Awake. Update formats TimeManager.ElapsedTime once the game has started and eases the bar
 * toward its target every frame. The clock is disabled in tutorials and otherwise follows the
 * top-bar preference.
 */
using System;
using UnityEngine;

public class MainGameClock : MonoBehaviour {
    private const float kHeight = 28f;
    private const float kTweenSpeed = 3f;

    private static MainGameClock _instance;

    [SerializeField] private UILabel _label;

    private bool _showing;

    public static void Show(bool instant) {
        _instance._showing = true;
        if (instant) {
            _instance.transform.localPosition = Vector3.zero;
        }
    }

    public static void Hide(bool instant) {
        _instance._showing = false;
        if (instant) {
            _instance.transform.localPosition = new Vector3(0f, -kHeight, 0f);
        }
    }

    protected virtual void Awake() {
        _instance = this;
        _showing = true;
    }

    protected virtual void Start() {
        if (SceneManager.MainGameInfo != null && SceneManager.MainGameInfo.IsTutorial) {
            gameObject.SetActive(false);
            return;
        }

        Preferences.MainGameTopBarEnabledChanged += HandleMainGameTopBarEnabledChanged;
        // Applies the current setting right away, so the clock matches the stored preference
        // before any change event arrives.
        HandleMainGameTopBarEnabledChanged(Preferences.MainGameTopBarEnabled);
    }

    protected virtual void Update() {
        if (GameModel.Instance.IsStarted) {
            float elapsedTime = TimeManager.ElapsedTime;
            // Rounds to whole seconds, so 125.6 s becomes 126 and shows 02:06. TimeSpan.Minutes
            // only covers 0–59, so past an hour the hours are dropped from the display.
            TimeSpan timeSpan = new TimeSpan(0, 0, (int)Mathf.Round(elapsedTime));
            _label.SetFormat("[FFDC52]{0:D2}:{1:D2}[-]", timeSpan.Minutes, timeSpan.Seconds);
        }
        else {
            _label.SetFormat(string.Empty);
        }

        float destOffsetY = _showing ? 0f : -kHeight;
        // Eases toward 0 when shown and kHeight (28) downward when hidden. The instant flag in
        // Show and Hide only snaps the position; without it the bar moves here over several
        // frames.
        transform.localPosition = iTween.Vector3Update(transform.localPosition, new Vector3(0f, destOffsetY, 0f), kTweenSpeed);
    }

    protected virtual void OnDestroy() {
        Preferences.MainGameTopBarEnabledChanged -= HandleMainGameTopBarEnabledChanged;
    }

    private void HandleMainGameTopBarEnabledChanged(bool newValue) {
        gameObject.SetActive(newValue);
    }
}
