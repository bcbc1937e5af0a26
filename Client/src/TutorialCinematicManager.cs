/*
 * Plays an AI-versus-AI opening cinematic. Start quits unless the scene is the tutorial cinematic;
 * otherwise it hides UI, disables input and starts DoCinematic. Every frame, Update applies the
 * stored camera distance and orbits the camera around kCenterPoint. DoCinematic changes that
 * distance with two iTween value tweens reported through CameraZoomUpdate. It then shows the logo,
 * forces the game state and moves on to the first battle tutorial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TickLogic;
using TickShared;
using UnityEngine;
using WaitForSeconds = UnityEngine.WaitForSeconds;

public class TutorialCinematicManager : MonoBehaviour {

    /// <summary>
    /// Degrees per second, negated in Update, so the orbit turns in the negative direction about
    /// the up axis.
    /// </summary>
    private const float kRotationSpeed = 20;
    private const float kInitialCameraDistance = 40;
    private const float kZoomCameraDistance = 15;

    private static readonly Vector3 kInitialCameraPosition = new Vector3(2, 10.7f, 17.1f);
    private static readonly Vector3 kInitialCameraAngle = new Vector3(40, 132, 0);
    private static readonly Vector3 kCenterPoint = new Vector3(12.15f, 1.44f, 8.1f);

    private static readonly List<string> kPlayerUnits = new List<string> {
        "unit_1", // Squire 1
        "unit_3", // Gypsy 1
        "unit_8", // Apprentice
        "unit_16",// Hob
        "unit_13",// Bat
        "unit_11",// Boarzerker
    };

    private static readonly List<string> kEnemyUnits = new List<string> {
        "unit_1", // Squire 1
        "unit_3", // Gypsy 1
        "unit_6", // Samurai
        "unit_16",// Hob
        "unit_18",// Mystic
        "unit_11",// Boarzerker
    };

    public static MainGameSceneInfo GetSceneInfo() {
        // Both players are set as AI, so the match plays itself.
        TickShared.Player player1 = MainGameSceneInfo.CreatePlayer(0, Preferences.Username, Utility.CreateStartingUnits(kPlayerUnits), isAi: true);
        TickShared.Player player2 = MainGameSceneInfo.CreatePlayer(1, "Computer", Utility.CreateStartingUnits(kEnemyUnits), isAi: true);
        return new MainGameSceneInfo(player1, player2, "DM003", MainGameSceneInfo.Type.TutorialCinematic, DeathmatchGame.kDefaultKillsToWin, false);
    }

    private CameraController _cameraController;
    /// <summary>
    /// Applied every frame in Update. It starts at 40 in Awake and is changed only by
    /// CameraZoomUpdate.
    /// </summary>
    private float _cameraDistance;

    protected virtual void Awake() {
        _cameraDistance = kInitialCameraDistance;
    }

    protected virtual void Start() {
        _cameraController = Camera.main.GetComponent<CameraController>();

        // Disabling the component also stops Update, so in any other scene the camera is left
        // alone.
        if (SceneManager.MainGameInfo == null || SceneManager.MainGameInfo.GameType != MainGameSceneInfo.Type.TutorialCinematic) {
            enabled = false;
            return;
        }

        GestureControl.Disable();

        UnitUIManager.DisableUnitIdleIndicators();

        _cameraController.ZoomRestricted = false;
        GameModel.Instance.StartCountDown(0);
        TimeManager.SecondsPerTick = 2;

        OffscreenLocatorManager.Disable();
        UnitUIManager.Instance.gameObject.SetActive(false);

        StartCoroutine(DoCinematic());
    }

    protected virtual void Update() {
        var screenCenter = new Vector2(Screen.width / 2f, Screen.height / 2f);
        // Zooming to the current distance every frame, centred on the screen middle, holds the
        // camera at the tweened distance while it orbits.
        _cameraController.ZoomTo(_cameraDistance, screenCenter);

        Camera.main.transform.RotateAround(kCenterPoint, Vector3.up, -kRotationSpeed * Time.deltaTime);
    }

    private IEnumerator DoCinematic() {

        yield return null;

        Camera.main.transform.position = kInitialCameraPosition;
        Camera.main.transform.rotation = Quaternion.Euler(kInitialCameraAngle);

        yield return new WaitForSeconds(1);

        SceneManager.FinishFadeTransition(2);

        Hashtable zoomInHash = new Hashtable();
        zoomInHash.Add("from", kInitialCameraDistance);
        zoomInHash.Add("to", kZoomCameraDistance);
        zoomInHash.Add("time", 5f);
        zoomInHash.Add("easetype", iTween.EaseType.easeOutSine);
        // iTween sends each interpolated distance, here 40 down to 15 over 5 seconds, to
        // CameraZoomUpdate by name.
        zoomInHash.Add("onupdate", "CameraZoomUpdate");

        iTween.ValueTo(gameObject, zoomInHash);

        yield return new WaitForSeconds(2.5f);

        // Together with the wait above, zoom-out begins 10 seconds after zoom-in started.
        yield return new WaitForSeconds(7.5f);

        Hashtable zoomOutHash = new Hashtable();
        zoomOutHash.Add("from", kZoomCameraDistance);
        zoomOutHash.Add("to", 80f);
        zoomOutHash.Add("time", 10f);
        zoomOutHash.Add("easetype", iTween.EaseType.easeInSine);
        zoomOutHash.Add("onupdate", "CameraZoomUpdate");
        // Zoom-out runs on real time, unaffected by the time scale.
        zoomOutHash.Add("ignoretimescale", true);

        iTween.ValueTo(gameObject, zoomOutHash);

        yield return new WaitForSeconds(2);

        UIEffect logoEffect = UIEffect.Create("champs_logo", new Vector3(0, 0.2f, 0), UIEffect.PositionType.Ui, 0.5f);

        yield return new WaitForSeconds(3);

        // Force game state to match
        GameStateChange change = new GameStateChange();
        change.TargetState = GameStateChange.State.Game;
        GameModel.Instance.LocalGame.ChangeState(change);

        logoEffect.Dismiss();

        if (SceneManager.MainGameInfo.GameType == MainGameSceneInfo.Type.TutorialCinematic) {

            // Update next tutorial to scene info
            Preferences.TutorialCinematicFinished = true;

			// Hands off to the first battle tutorial, not as a rematch.
			SceneManager.TransitionToMainGame(TutorialBattle1Manager.GetSceneInfo(false));
        }
    }

    /// <summary>
    /// Receiver named as a string in both tween hashes, so renaming it stops the zoom without a
    /// compile error.
    /// </summary>
    private void CameraZoomUpdate(float distance) {
        _cameraDistance = distance;
    }
}
