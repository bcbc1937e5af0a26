/*
 * Runs the third tutorial battle as a chain of TutorialStep objects, each installed through
 * ChangeStep on the single manager stored in Awake. StartTutorial starts a coroutine that locks
 * the camera and UI, starts the offline game and blocks unit selection and respawns. It then
 * either plays a scripted dialog and ability lesson or, on a rematch, kills and respawns player
 * 2's unit 4 and skips straight to the countdown. Steps advance on dialog clicks, selection and
 * ability callbacks, per-frame polling of a unit's position, or timed coroutines run on the
 * manager. The lesson ends in an AI battle, and when the game ends a victory overlay offers
 * continue or rematch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TickLogic;
using TickShared;
using UnityEngine;
using WaitForSeconds = UnityEngine.WaitForSeconds;

/// <summary>
/// Steps are nested private classes that reach the manager only through the static _instance, so
/// Awake must have run before StartTutorial or any step is used.
/// </summary>
public class TutorialBattle3Manager : TutorialManager {

    /// <summary>
    /// Kill count needed to win the free battle.
    /// </summary>
    public const uint kKillsToWin = 5;

    /// <summary>
    /// Starting roster for player 1, passed in this order to Utility.CreateStartingUnits. The
    /// accessors below fetch units by index 1 to 4, and their names follow this list's comments
    /// counted from zero, so the two should be kept in step.
    /// </summary>
    private static readonly List<string> kPlayerUnits = new List<string> {
        "gllunit_1", // Squire 1
        "gllunit_1", // Squire 2
        "gllunit_4", // Gypsy 1
        "gllunit_4", // Gypsy 2
        "gllunit_3", // Apprentice
    };

    /// <summary>
    /// Enemy roster, identical to the player's. The scripted steps only touch player 2's unit 4,
    /// which the Apprentice accessors read.
    /// </summary>
    private static readonly List<string> kEnemyUnits = new List<string> {
        "gllunit_1", // Squire 1
        "gllunit_1", // Squire 2
        "gllunit_4", // Gypsy 1
        "gllunit_4", // Gypsy 2
        "gllunit_3", // Apprentice
    };

    /// <summary>
    /// Seconds RespawnStep waits after sending the respawn notice before it actually respawns the
    /// unit.
    /// </summary>
    private const float kDialogPauseDuration = 4.0f;

    /// <summary>
    /// Set in Awake. Every static step and accessor dereferences it, and a later Awake replaces it.
    /// </summary>
    private static TutorialBattle3Manager _instance;

    /// <summary>
    /// These accessors look the unit up on every read instead of caching it, so each use goes
    /// through the current game state. The TickLogic.Unit form is used for health and energy
    /// changes.
    /// </summary>
    private static TickLogic.Unit _logicPlayerGypsy1 { get { return GameModel.Instance.LocalGame.GetUnit(1, 2); } }
    private static TickLogic.Unit _logicPlayerGypsy2 { get { return GameModel.Instance.LocalGame.GetUnit(1, 3); } }

    /// <summary>
    /// Attributes forms of the same two units, used for speech bubbles, arrows, selection checks
    /// and ability restriction.
    /// </summary>
    private static Attributes _playerGypsy1 { get { return GameModel.Instance.GetUnit(1, 2); } }
    private static Attributes _playerGypsy2 { get { return GameModel.Instance.GetUnit(1, 3); } }
    
    /// <summary>
    /// Player 2's unit 4. The logic form has its health set, and the Attributes form below is moved
    /// to and targeted on tile (2, 1).
    /// </summary>
    private static TickLogic.Unit _logicEnemyApprentice { get { return GameModel.Instance.LocalGame.GetUnit(2, 4); } }

    private static Attributes _enemyApprentice { get { return GameModel.Instance.GetUnit(2, 4); } }

    /// <summary>
    /// Player 1's unit 1, used only to speak the closing line of RespawnStep.
    /// </summary>
    private static Attributes _playerSquire2 { get { return GameModel.Instance.GetUnit(1, 1); } }
    
    /// <summary>
    /// Builds the scene for this tutorial: player 1 takes the stored username, player 2 is named
    /// Bandits, and kKillsToWin kills win. VictoryStep passes true for isRematch when replaying.
    /// </summary>
    public static MainGameSceneInfo GetSceneInfo(bool isRematch = false) {
        TickShared.Player player1 = MainGameSceneInfo.CreatePlayer(1, Preferences.Username, Utility.CreateStartingUnits(kPlayerUnits));
        TickShared.Player player2 = MainGameSceneInfo.CreatePlayer(2, "Bandits", Utility.CreateStartingUnits(kEnemyUnits));
        // kKillsToWin is unsigned, so it is cast to int for the constructor; 5 stays 5.
        return new MainGameSceneInfo(player1, player2, "TutorialBattle3", MainGameSceneInfo.Type.TutorialBattle, (int)kKillsToWin, isRematch);
    }

    /// <summary>
    /// Runs the setup as a coroutine on the stored instance so it can wait across frames.
    /// </summary>
    public static void StartTutorial() {
        _instance.StartCoroutine(DoStartTutorial());
    }


    /// <summary>
    /// The instance is registered before base.Awake runs, so anything the base class does during
    /// Awake already finds _instance set.
    /// </summary>
    protected override void Awake() {
        _instance = this;
        base.Awake();
    }

    private static IEnumerator DoStartTutorial() {
        _instance.SetTutorialStartTime();

        // Off-screen markers and the top bar's cancel button stay off until BattleStep turns them
        // back on.
        OffscreenLocatorManager.Disable();
        MainGameTopBar.CancelButtonEnabled = false;
        MainGameTopBar.Hide(true);

        // For some reason the overview camera has a different position in this level, so set it here
        Camera.main.transform.position = new Vector3(25f,14.2f, 18.5f);
        Camera.main.transform.rotation = Quaternion.Euler(new Vector3(50,165,0));
        // Locking all camera input keeps the player from moving the view while the steps script
        // it. On mobile, later code unlocks it after starting a tween.
        Camera.main.GetComponent<CameraController>().Lock(CameraController.LockFlags.All);
        
        GameModel.Instance.StartOfflineGame();

        // Prevent player from selecting units at the beginning so the players cannot cheat the tutorial
        // by selecting units prematurely
        TutorialUtility.LimitSelectabilityToUnit(null);
        // Idle indicators stay off until BattleStep turns them back on.
        UnitUIManager.DisableUnitIdleIndicators();

        (GameModel.Instance.LocalGame as TutorialGame).DisableRespawns();

        // A rematch skips all dialog and the ability lesson. It replays only the Apprentice's
        // death and respawn, then goes straight to the countdown.
        if (SceneManager.MainGameInfo.IsTutorialRematch) {

            // Overview camera
            {
                var position = new Vector3(2, 15, 19f);
                var rotation = new Vector3(50, 165, 0);
                float duration = 1;
                Camera.main.GetComponent<CameraController>().TweenTo(position, rotation, duration);

			    // On mobile the camera is freed once the tween has started, so the player can pan
			    // during the short path.
			    if(UI.IsForMobile)
			    {
				    Camera.main.GetComponent<CameraController>().Unlock(CameraController.LockFlags.All);
			    }
            }
            
            MainGameTopBar.Show(true);
            GestureControl.Disable();

            // Yields one frame so the kill below happens on the frame after the setup calls.
            yield return null;

            // Applying minus the current health drops it to exactly zero; for example, 80 health
            // gets a delta of -80.
            _logicEnemyApprentice.ApplyHealthDelta(-_logicEnemyApprentice.Health);

            yield return new WaitForSeconds(3.1f); // 3 seconds is the respawn time

            (GameModel.Instance.LocalGame as TutorialGame).RespawnTutorialUnit(2, 4, "gllunit_3", 0);

            // Gives the respawned unit a second before the screen fades in.
            yield return new WaitForSeconds(1);

            SceneManager.FinishFadeTransition(1);

            _instance.ChangeStep(new CountdownStep());
        } else {
            // The normal path starts the dialog chain.
            _instance.ChangeStep(new DialogIntroStep1());
        }
    }

    #region Steps

    /// <summary>
    /// Besides showing the first line, this step prepares the lesson: both Gypsies gain 5 energy
    /// and the enemy Apprentice is set to 80 health.
    /// </summary>
    private class DialogIntroStep1 : TutorialStep {

        private const string kDialogText = "Ahh...the Vagabonds. None may hide from their slingshots.";

        public override void OnInitialize() {
            Analytics.SendEvent("Tutorial 3 Start");

            _logicPlayerGypsy1.ApplyEnergyDelta(5);
            _logicPlayerGypsy2.ApplyEnergyDelta(5);

            // Health is set through a delta. With 100 current health the delta is -20, and with 60
            // it is +20, so the result is 80 either way.
            _logicEnemyApprentice.ApplyHealthDelta(80.0f - _logicEnemyApprentice.Health);

            SceneManager.FinishFadeTransition(1);

            TutorialDialog.Show(kDialogText);
        }

        /// <summary>
        /// A click on an unfinished line only completes the text, and a second click advances. The
        /// FullText check ignores clicks while a different dialog is showing.
        /// </summary>
        public override void OnTutorialDialogButtonClicked() {
            if (TutorialDialog.FullText == kDialogText) {
                if (!TutorialDialog.TextComplete) {
                    TutorialDialog.CompleteText();
                }
                else {
                    _instance.ChangeStep(new DialogIntroStep2());
                }
            }
        }
    }

    private class DialogIntroStep2 : TutorialStep {

        private const string kDialogText = "The enemy has retreated to the hills. Time for some payback.\n\nPerhaps it is time to give the enemy a taste of a Champ's full potential.";

        public override void OnInitialize() {
            TutorialDialog.Show(kDialogText);
        }

        /// <summary>
        /// Same two-click pattern as the first dialog step.
        /// </summary>
        public override void OnTutorialDialogButtonClicked() {
            if (TutorialDialog.FullText == kDialogText) {
                if (!TutorialDialog.TextComplete) {
                    TutorialDialog.CompleteText();
                }
                else {
                    _instance.ChangeStep(new DialogIntroStep3());
                }
            }
        }
    }

    private class DialogIntroStep3 : TutorialStep {

        private const string kDialogText = "An ultimate ability uses all of a Champ's energy, but the results are quite impressive.";

        public override void OnInitialize() {
            TutorialDialog.Show(kDialogText);
        }

        public override void OnTutorialDialogButtonClicked() {
            if (TutorialDialog.FullText == kDialogText) {
                if (!TutorialDialog.TextComplete) {
                    TutorialDialog.CompleteText();
                }
                else {
                    // Only the last dialog step hides the box, since the next step shows no
                    // dialog.
                    TutorialDialog.Hide();
                    _instance.ChangeStep(new ApprenticeMoveStep());
                }
            }
        }
    }

    /// <summary>
    /// Scripts the enemy Apprentice walking to tile (2, 1), then polls each frame until she is
    /// there.
    /// </summary>
    private class ApprenticeMoveStep : TutorialStep {
        public override void OnInitialize() {
            _instance.StartCoroutine(DoOnInitialize());
        }

        /// <summary>
        /// Advances only once the unit stands on (2, 1) and is no longer moving, so the next step
        /// starts after the walk has ended.
        /// </summary>
        public override void OnUpdate() {
            if (_enemyApprentice.TilePosition == new Vector2i(2, 1)
                && !_enemyApprentice.IsMoving) {
                _instance.ChangeStep(new TapLowVagabondStep());
            }
        }

        private IEnumerator DoOnInitialize() {

            var position = new Vector3(2, 15, 19f);
            var rotation = new Vector3(50, 165, 0);
            float duration = 1;

			// On mobile the target position is moved closer and camera input is unlocked. On other
			// platforms the camera stays locked from setup.
			if(UI.IsForMobile)
			{
                position = new Vector3(2.8f, 11.2f, 15.9f);
                Camera.main.GetComponent<CameraController>().Unlock(CameraController.LockFlags.All);
			}

            Camera.main.GetComponent<CameraController>().TweenTo(position, rotation, duration);

            // Waits out the one-second camera tween before the move is issued.
            yield return new WaitForSeconds(1);

            var abilities = _enemyApprentice.GetComponent<AbilityController>();
            // The first ability of the unit's controller is used as the move.
            var moveAbility = abilities.Abilities[0];

            abilities.UseAbility(moveAbility, new Vector2i(2, 1));
        }
    }

    /// <summary>
    /// Points the player at the first Gypsy and lets only that unit be selected. Selecting it moves
    /// on.
    /// </summary>
    private class TapLowVagabondStep : TutorialStep {

        public override void OnInitialize() {
            UnitSpeechBubble.ShowForUnit(_playerGypsy1, "Their Apprentice is hurt. Let's take her out before she heals!", UnitSpeechBubble.BubblePosition.Right);
            TutorialArrow.ShowOnGameObject(_playerGypsy1.gameObject, 315f);
            BarHudPanel.AnimationEnabled = true;

            TutorialUtility.LimitSelectabilityToUnit(_playerGypsy1);
        }

        /// <summary>
        /// Selecting any other unit is ignored, so the step waits until the first Gypsy is chosen.
        /// </summary>
        public override void OnSelectedUnitChanged(Attributes attributes, AbilityController abilities) {
            if (attributes == _playerGypsy1) {
                UnitSpeechBubble.HideForUnit(_playerGypsy1);
                TutorialArrow.Disable();

                _instance.ChangeStep(new LowVagabondAbilityStep());
            }
        }
    }

    /// <summary>
    /// Limits the first Gypsy to ability index 3. The arrow to that ability is refreshed every
    /// update, not just once.
    /// </summary>
    private class LowVagabondAbilityStep : TutorialStep {
        public override void OnInitialize() {
            GestureControl.Disable();

            TutorialUtility.RestrictAbilities(_playerGypsy1, new List<int> { 3 }); // desperate shot
        }

        public override void OnUpdate() {
            TutorialUtility.ShowTutorialArrowForAbility(3);
        }

        /// <summary>
        /// Any ability selection advances, since index 3 is the only one allowed.
        /// </summary>
        public override void OnSelectedAbilityChanged(Ability ability) {
            TutorialArrow.Disable();

            _instance.ChangeStep(new OutOfRangeStep());
        }
    }

    /// <summary>
    /// Shows a fixed three-second speech, then clears the selection so the player has to pick the
    /// other Gypsy.
    /// </summary>
    private class OutOfRangeStep : TutorialStep {
        public override void OnInitialize() {
            _instance.StartCoroutine(DoOnInitialize());
        }

        private IEnumerator DoOnInitialize() {
            UnitSpeechBubble.ShowForUnit(_playerGypsy1, "Oh no! I'm out of range!",
                UnitSpeechBubble.BubblePosition.Right);
            yield return new WaitForSeconds(3);

            UnitSpeechBubble.HideForUnit(_playerGypsy1);
            GameModel.Instance.UIController.SelectedCharacter = null;

            _instance.ChangeStep(new TapHighVagabondStep());
        }
    }

    /// <summary>
    /// Mirrors TapLowVagabondStep for the second Gypsy, and on mobile it first focuses the camera
    /// on tile (4, 4).
    /// </summary>
    private class TapHighVagabondStep : TutorialStep {

        public override void OnInitialize() {
            // Gestures were disabled in LowVagabondAbilityStep and are turned back on here for
            // selection.
            GestureControl.Enable();

            if (UI.IsForMobile) {
                var tile = Map.Instance.TileAt(new Vector2i(4, 4));
                Camera.main.GetComponent<CameraController>().FocusOn(tile.TileCenterWorldPosition);
            }

            UnitSpeechBubble.ShowForUnit(_playerGypsy2, "I can reach her.", UnitSpeechBubble.BubblePosition.Left);
            TutorialArrow.ShowOnGameObject(_playerGypsy2.gameObject, 315f);
            BarHudPanel.AnimationEnabled = true;

            TutorialUtility.LimitSelectabilityToUnit(_playerGypsy2);
        }

        public override void OnSelectedUnitChanged(Attributes attributes, AbilityController abilities) {
            if (attributes == _playerGypsy2) {
                UnitSpeechBubble.HideForUnit(_playerGypsy2);
                TutorialArrow.Disable();

                _instance.ChangeStep(new HighVagabondAbilityStep());
            }
        }
    }


    /// <summary>
    /// Same restriction and arrow as for the first Gypsy, applied to the second.
    /// </summary>
    private class HighVagabondAbilityStep : TutorialStep {
        public override void OnInitialize() {
            GestureControl.Disable();

            TutorialUtility.RestrictAbilities(_playerGypsy2, new List<int> { 3 }); // desperate shot
        }

        public override void OnUpdate() {
            TutorialUtility.ShowTutorialArrowForAbility(3);
        }

        public override void OnSelectedAbilityChanged(Ability ability) {
            TutorialArrow.Disable();

            _instance.ChangeStep(new UseDesperateShotStep());
        }
    }

    /// <summary>
    /// Marks the Apprentice's tile with a red glow and locks the chosen Gypsy as the selected
    /// character. Only the Apprentice stays targetable until an ability is aimed at (2, 1).
    /// </summary>
    private class UseDesperateShotStep : TutorialStep {
        /// <summary>
        /// Created in OnInitialize and destroyed once the right tile is targeted.
        /// </summary>
        private GameObject _glowOverlay;

        public override void OnInitialize() {
            var tile = Map.Instance.TileAt(new Vector2i(2, 1));
            _glowOverlay = GameObject.Instantiate(Resources.Load("UI/RedTileGlowOverlay")) as GameObject;
            // Parented to the tile and lifted 0.02 above it so it sits just over the tile surface.
            _glowOverlay.transform.parent = tile.transform;
            _glowOverlay.transform.localPosition = new Vector3(0, 0.02f, 0);

            GestureControl.Enable();

            GameModel.Instance.UIController.LockSelectedCharacter();

			TutorialArrow.ShowOnGameObject(_enemyApprentice.gameObject, 315f);

            // Limit selectable units to just the apprentice so we know when the player is targeting her
            foreach (var unit in GameModel.Instance.UnitsByPlayer[2]) {
                unit.IsTargetable = (unit == _enemyApprentice);
            }
        }

        /// <summary>
        /// Commands aimed at any other tile leave the step unchanged.
        /// </summary>
        public override void OnAbilityCommandProcessed(Ability ability, Vector2i targetLocation) {
            if (targetLocation == new Vector2i(2, 1)) {
                TutorialArrow.Disable();
                GameObject.Destroy(_glowOverlay);

                GameModel.Instance.UIController.UnlockSelectedCharacter();
                GameModel.Instance.UIController.SelectedCharacter = null;

                _instance.ChangeStep(new RespawnStep());
                Analytics.SendEvent("Tutorial 3-1c");       // ending
            }
        }
    }

    /// <summary>
    /// Announces the enemy respawn, performs the actual respawn after kDialogPauseDuration, then
    /// plays two explanatory speeches.
    /// </summary>
    private class RespawnStep : TutorialStep {
        public override void OnInitialize() {
            _instance.StartCoroutine(DoOnInitialize());
        }

        private IEnumerator DoOnInitialize() {

            // prevent the selection of the apprentice for now
            MainGameTopBar.Show(false);
            GestureControl.Disable();
            TutorialUtility.LimitSelectabilityToUnit(null);

            // "fake" the enemy apprentice respawn
            var update = new OutgoingGameUpdate();
            update.type = OutgoingGameUpdate.Type.UnitWillRespawn;
            update.UnitWillRespawn = new UnitWillRespawn();
            update.UnitWillRespawn.PlayerId = 2;
            update.UnitWillRespawn.RespawnTime = 5f;
            update.UnitWillRespawn.UnitId = 4;
            // The notice carries a 5-second respawn time, while the real respawn below follows
            // after kDialogPauseDuration, 4 seconds.
            GameModel.Instance.ProcessUpdate(update);

            yield return new WaitForSeconds(kDialogPauseDuration);

            (GameModel.Instance.LocalGame as TutorialGame).RespawnTutorialUnit(2, 4, "gllunit_3", 1);

            // Two seconds after the respawn the speeches start. Each one stays three seconds, and
            // on mobile the camera refocuses first.
            yield return new WaitForSeconds(2);

            if (UI.IsForMobile) {
                var tile = Map.Instance.TileAt(new Vector2i(0, 4));
                Camera.main.GetComponent<CameraController>().FocusOn(tile.TileCenterWorldPosition);
            }
            UnitSpeechBubble.ShowForUnit(_playerGypsy1, "The Apprentice respawned! Be careful, she's invulnerable for a few seconds.", UnitSpeechBubble.BubblePosition.Right);
            yield return new WaitForSeconds(3);
            UnitSpeechBubble.HideForUnit(_playerGypsy1);

            if (UI.IsForMobile) {
                var tile = Map.Instance.TileAt(new Vector2i(4, 4));
                Camera.main.GetComponent<CameraController>().FocusOn(tile.TileCenterWorldPosition);
            }
            UnitSpeechBubble.ShowForUnit(_playerSquire2, "Don't worry! If our allies fall, they will revive too!", UnitSpeechBubble.BubblePosition.Left);
            yield return new WaitForSeconds(3);
            UnitSpeechBubble.HideForUnit(_playerSquire2);

            // The normal path joins the rematch path here.
            _instance.ChangeStep(new CountdownStep());
          
        }
    }

    /// <summary>
    /// Fades the music for a second, starts the battle track, marks the enemy units, waits three
    /// seconds, then runs a ten-second countdown.
    /// </summary>
    private class CountdownStep : TutorialStep {
        public override void OnInitialize() {
            _instance.StartCoroutine(DoOnInitialize());
        }

        private IEnumerator DoOnInitialize() {

            // Focus on the center of the map after the respawn
            if (UI.IsForMobile) {
                var tile = Map.Instance.TileAt(new Vector2i(2, 2));
                Camera.main.GetComponent<CameraController>().FocusOn(tile.TileCenterWorldPosition, 0f);
            }

            AudioManager.FadeMusic(1);
            yield return new WaitForSeconds(1);

            AudioManager.PlayMusic("Audio/Music/mus_battle_field");

            // add exclamation points above the enemy units
            TutorialUtility.ShowExclamationPoints(GameModel.Instance.UnitsByPlayer[2]);

            yield return new WaitForSeconds(3);

            // count down timer for 10 seconds
            GameModel.Instance.StartCountDown(10);

            // The step waits the same ten seconds as the countdown before starting the battle, so
            // the two numbers must change together.
            yield return new WaitForSeconds(10);

            _instance.ChangeStep(new BattleStep());
        }
    }

    /// <summary>
    /// Undoes every restriction set earlier, starts the AI and waits for the game to end.
    /// </summary>
    private class BattleStep : TutorialStep {
        public override void OnInitialize() {
            _instance.StartCoroutine(DoOnInitialize());
        }

        /// <summary>
        /// Any game end leads to VictoryStep; the command is not inspected.
        /// </summary>
        public override void OnGameEnded(GameStateChange command) {
            _instance.ChangeStep(new VictoryStep());
        }

        private IEnumerator DoOnInitialize() {
            (GameModel.Instance.LocalGame as TutorialGame).EnableRespawns();

            OffscreenLocatorManager.Enable();

            GestureControl.Enable();
            MainGameTopBar.CancelButtonEnabled = true;

            TutorialUtility.UnlimitSelectability();
            TutorialUtility.UnrestrictAbilities(_playerGypsy1);
            TutorialUtility.UnrestrictAbilities(_playerGypsy2);

            BarHudPanel.AnimationEnabled = false;
            UnitUIManager.EnableUnitIdleIndicators();

            // The clock is reset so battle timing starts here rather than at the tutorial's start.
            TimeManager.ResetGameClock();

            // Make all enemy units targetable again
            foreach (var unit in GameModel.Instance.UnitsByPlayer[2]) {
                unit.IsTargetable = true;
            }

            // The AI component is taken from the manager's own GameObject.
            MasterAI ai = (MasterAI)_instance.GetComponent(typeof(MasterAI));

            // Delay AI into combat a bit
            ai.AIThinkDelay = 5;

            ai.StartAI(2, 1, false, true, 4);

            // The AI think delay is 5 for the first 2.5 seconds and 2 afterwards.
            yield return new WaitForSeconds(2.5f);

            // Extend AI combat back to normal
            ai.AIThinkDelay = 2;
        } // DoOnInitialize
    }
    /// <summary>
    /// Marks the tutorial finished and shows the victory overlay. Continue goes to the army
    /// management lobby, and rematch rebuilds this scene with the rematch flag set.
    /// </summary>
    private class VictoryStep : TutorialStep {
        public override void OnInitialize() {
            _instance.SendTutorialEndedEvent("Tutorial 3 Victory");
            Preferences.TutorialBattle3Finished = true;

            TutorialVictoryOverlay.Show(3);
        }

        public override void OnVictoryOverlayContinueButtonClicked() {
            _instance.SendTutorialEndedEvent("Tutorial 3 End");

            SceneManager.TransitionToArmyManagement(new ArmyManagementSceneInfo(ArmyManagementPageControl.Page.Lobby, true, null));
            // Resets to NotStartedStep after starting the transition.
            _instance.ChangeStep(new NotStartedStep());
        }

        public override void OnVictoryOverlayRematchButtonClicked() {
            // Passing true makes DoStartTutorial take the short rematch path.
            SceneManager.TransitionToMainGame(GetSceneInfo(true));
        }
    }

    #endregion
}
