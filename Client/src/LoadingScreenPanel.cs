/*
 * Shows a pre-match loading screen with both armies, the map, both player names and two progress
 * bars that follow GameModel's load progress each frame. Start fills the displays and records the
 * full bar width, and Update scales both bars against that width. Update also starts Kamcord
 * recording once both sides pass 60% and calls CheckLoadProgress, which starts the fade-out only
 * once. After the fade-out the panel is hidden and the screen fades back in. Tutorial battles,
 * missing scene info or a missing map skip all of this and hide the panel at once.
 */
using UnityEngine;
using TickShared;

public class LoadingScreenPanel : MonoBehaviour {
    /// <summary>
    /// Compared against SystemInfo.systemMemorySize, which Unity reports in megabytes.
    /// </summary>
    private const float kLowMemorySize = 512; // MB
    private const float kFadeDuration = 0.5f;
    private const float kMinimumRecordingDuration = 2f;

    [SerializeField] private UISprite mapPortrait;
    [SerializeField] private LoadingScreenUnitDisplay[] _playerPortraits;
    [SerializeField] private LoadingScreenUnitDisplay[] _opponentPortraits;

    /// <summary>
    /// Full x scale of the player bar, captured in Start. Both bars are scaled as a fraction of
    /// this one value, so the opponent bar is sized against the player bar's width.
    /// </summary>
    private float _progressBarWidth;

    [SerializeField] private UILabel mapNameLabel;
    [SerializeField] private UILabel playerNameLabel;
    [SerializeField] private UILabel opponentNameLabel;
    [SerializeField] private UISlicedSprite playerLoadBar;
    [SerializeField] private UISlicedSprite opponentLoadBar;

    /// <summary>
    /// Set to true on the first frame the model reports loaded, so the fade starts once even though
    /// Update keeps calling CheckLoadProgress.
    /// </summary>
    private bool _doneLoading;

    protected virtual void Start() {
        // Stops any recording still running from before this screen. Update starts recording again
        // once loading passes the threshold.
        if (Kamcord.IsRecording()) {
            Kamcord.StopRecording();
        }

        MainGameSceneInfo sceneInfo = SceneManager.MainGameInfo;

        // These cases hide or destroy the panel right away, so Update never runs and the bars are
        // never sized.
        if (sceneInfo == null || sceneInfo.GameType == MainGameSceneInfo.Type.TutorialBattle || sceneInfo.MapId == null) {
            HideScreen();
            return;
        }

        // The loop bound is the player portrait count, and the same index is used for
        // _opponentPortraits, so the opponent array must be at least as long. Slots past an army's
        // size get null, which hides that display.
        for (int i = 0; i < _playerPortraits.Length; i++) {
            if (i < sceneInfo.SelfArmy.Count) {
                _playerPortraits[i].ShowForUnit(sceneInfo.SelfArmy[i]);
            }
            else {
                _playerPortraits[i].ShowForUnit(null);
            }

            if (i < sceneInfo.OpponentArmy.Count) {
                _opponentPortraits[i].ShowForUnit(sceneInfo.OpponentArmy[i]);
            }
            else {
                _opponentPortraits[i].ShowForUnit(null);
            }
        }

        MapData.MapInfo mapInfo = MapData.MapInfoFromId(sceneInfo.MapId);

        if (mapNameLabel != null) {
            mapNameLabel.SetFormat(mapInfo.DisplayName);
        }
        if (mapPortrait != null) {
            mapPortrait.spriteName = mapInfo.ImageName;
        }

        playerNameLabel.SetValue(Preferences.Username);
        opponentNameLabel.SetValue(sceneInfo.OpponentUsername);

        _progressBarWidth = playerLoadBar.transform.localScale.x;
    }

    protected virtual void Update() {
        float ownProgress = GameModel.Instance.LoadProgress;
        float opponentProgress = GameModel.Instance.OpponentLoadProgress;

        // Uses the slower of the two loaders. For example, own 0.9 and opponent 0.55 give a
        // minimum of 0.55, so recording does not start yet.
        if (SupportedDevices.IsKamcordEnabled() && !Kamcord.IsRecording() && Mathf.Min(ownProgress, opponentProgress) >= 0.6f) {
            Kamcord.StartRecording();
        }

        Vector3 ownLoadScale = playerLoadBar.transform.localScale;
        // Progress is a fraction. With a full width of 200 and progress 0.25, the bar's x scale
        // becomes 50.
        ownLoadScale.x = _progressBarWidth * ownProgress;
        playerLoadBar.transform.localScale = ownLoadScale;
        Vector3 opponentLoadScale = opponentLoadBar.transform.localScale;
        opponentLoadScale.x = _progressBarWidth * opponentProgress;
        opponentLoadBar.transform.localScale = opponentLoadScale;

        CheckLoadProgress();
    }

    private void CheckLoadProgress() {
        if (_doneLoading) {
            return;
        }

        if (!GameModel.Instance.IsLoaded) {
            return;
        }

        _doneLoading = true;

        ScreenFader screenFader = ScreenFader.Create(false);
        // When the fade-out completes it calls FinishFadeTransition, which hides the panel while
        // the screen is covered and then fades back in.
        screenFader.FadeOut(kFadeDuration, new ScreenFader.CallbackDelegate(FinishFadeTransition), -10f);
    }

    private void FinishFadeTransition(ScreenFader screenFader) {
        screenFader.FadeIn(kFadeDuration, null, -10f);
        HideScreen();
    }

    private void HideScreen() {
        if (SystemInfo.systemMemorySize <= kLowMemorySize) {
            // On low-end devices, we need to destroy the panel to free up textures
            Destroy(this.gameObject);
        }
        else {
            // On devices with more memory the panel is only deactivated, so its object and
            // textures stay loaded.
            this.gameObject.SetActive(false);
        }
    }
}
