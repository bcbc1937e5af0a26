/*
 * Runs the second tutorial battle as a chain of nested steps that each set up the scene in
 * OnInitialize or OnUpdate and move on by calling ChangeStep on the single manager instance when a
 * callback fires (dialog button, unit or ability selection, a processed ability command, game
 * end). GetSceneInfo builds the match of player 1 against the "Bandits" as player 2, and the
 * static accessors re-read units from GameModel by player and index on every use. Awake must run
 * before StartTutorial, whose setup coroutine either plays the scripted heal and move lessons or,
 * on a rematch, skips to the countdown. The steps then lead through the AI battle, victory and the
 * unit award to the third tutorial's scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TickShared;
using TickLogic;
using WaitForSeconds = UnityEngine.WaitForSeconds;

public class TutorialBattle2Manager : TutorialManager
{
    /// <summary>
    /// Passed to the scene info as the kill target; it equals the number of entries in kEnemyUnits.
    /// </summary>
    public const uint kKillsToWin = 3;

    private const float kDialogPauseDuration = 4.0f;

    /// <summary>
    /// Set in Awake; StartTutorial and every step's coroutine and ChangeStep call go through it, so
    /// StartTutorial needs Awake to have run first.
    /// </summary>
    private static TutorialBattle2Manager _instance = null;

    /// <summary>
    /// Five entries for player 1; the accessors below address player 1 units by indexes 0 to 4, one
    /// per entry here.
    /// </summary>
    private static readonly List<string> kPlayerUnits = new List<string>()
    {
        { "gllunit_2" },
        { "gllunit_0" },
        { "gllunit_0" },
        { "gllunit_4" },
        { "gllunit_4" }
    };

    /// <summary>
    /// Three entries for player 2, the Bandits side.
    /// </summary>
    private static readonly List<string> kEnemyUnits = new List<string>()
    {
        { "gllunit_2" },
        { "gllunit_0" },
        { "gllunit_0" }
    };

    /// <summary>
    /// Logic-side units for the same slots as the Attributes accessors below; each access fetches
    /// again from LocalGame, so they follow whatever game StartOfflineGame set up.
    /// </summary>
    private static TickLogic.Unit _logicPlayerSquire1              { get { return GameModel.Instance.LocalGame.GetUnit(1, 1); } }
    private static TickLogic.Unit _logicPlayerApprentice           { get { return GameModel.Instance.LocalGame.GetUnit(1, 0); } }

    /// <summary>
    /// Player id 1 is the blue side built in GetSceneInfo.
    /// </summary>
    private static Attributes _playerApprentice          { get { return GameModel.Instance.GetUnit(1, 0); } }
    private static Attributes _playerSquire1             { get { return GameModel.Instance.GetUnit(1, 1); } }
    private static Attributes _playerSquire2             { get { return GameModel.Instance.GetUnit(1, 2); } }
    private static Attributes _playerGypsy1              { get { return GameModel.Instance.GetUnit(1, 3); } }
    private static Attributes _playerGypsy2              { get { return GameModel.Instance.GetUnit(1, 4); } }

    /// <summary>
    /// VictoryStep calls this with isRematch true to reload the same battle; the default builds a
    /// fresh run.
    /// </summary>
    public static MainGameSceneInfo GetSceneInfo(bool isRematch = false)
    {
        TickShared.Player blue = MainGameSceneInfo.CreatePlayer(1, Preferences.Username, Utility.CreateStartingUnits(kPlayerUnits));
        TickShared.Player red = MainGameSceneInfo.CreatePlayer(2, "Bandits", Utility.CreateStartingUnits(kEnemyUnits));

        return new MainGameSceneInfo(blue, red, "TutorialBattle2", MainGameSceneInfo.Type.TutorialBattle, (int)kKillsToWin, isRematch);
    }

    public static void StartTutorial()
    {
        // Uses _instance, so this throws if no manager has run Awake yet.
        _instance.StartCoroutine(DoStartTutorial());
    }

    protected override void Awake()
    {
        // Assigned before base.Awake runs.
        _instance = this;

        base.Awake();
    }

    private static IEnumerator DoStartTutorial()
    {
        // HUD, offscreen locators and the cancel button stay off through the scripted steps;
        // BattleStep turns them back on.
        _instance.SetTutorialStartTime();
  
        OffscreenLocatorManager.Disable();
        MainGameTopBar.CancelButtonEnabled = false;
        MainGameTopBar.Hide(true);

        // Fixed starting pose with all camera movement locked; later steps tween from here and
        // unlock only on mobile.
        Camera.main.transform.position = new Vector3(25, 14.2f, 18.5f);
        Camera.main.transform.rotation = Quaternion.Euler(new Vector3(50, 165, 0));
        Camera.main.GetComponent<CameraController>().Lock(CameraController.LockFlags.All);

        // The offline game has to exist before the TutorialGame cast and the unit lookups below,
        // since the accessors read from GameModel's current game.
        GameModel.Instance.StartOfflineGame();
        TutorialUtility.LimitSelectabilityToUnit(null);
        (GameModel.Instance.LocalGame as TutorialGame).DisableRespawns();

        UnitUIManager.DisableUnitIdleIndicators();
        UnitUIManager.Instance.UnitUIForUnit(_playerGypsy1).gameObject.SetActive(false);
        UnitUIManager.Instance.UnitUIForUnit(_playerGypsy2).gameObject.SetActive(false);

        // Both gypsies and the second squire cannot be targeted; BattleStep also keeps the gypsies
        // unselectable for the whole fight.
        _playerGypsy1.IsTargetable = false;
        _playerGypsy2.IsTargetable = false;
        _playerSquire2.IsTargetable = false;

        // Give the apprentice 5 energy
        _logicPlayerApprentice.ApplyEnergyDelta(5);
        BarHudPanel.HideAbilities(3);

        // Rematch path skips the dialogs and the heal and move lessons: it moves the apprentice
        // straight onto the energy tile and goes to the countdown.
        if (SceneManager.MainGameInfo.IsTutorialRematch)
        {
            Vector3 pos = new Vector3(2, 15, 21);
            Vector3 rot = new Vector3(50, 165, 0);
            float duration = 1f;
            Camera.main.GetComponent<CameraController>().TweenTo(pos, rot, duration);

            if (UI.IsForMobile)
            {
                Camera.main.GetComponent<CameraController>().Unlock(CameraController.LockFlags.All);
            }

            // Waits one frame after the camera tween and unlock before issuing the move command.
            yield return null;

            AbilityController apprenticeAbilities = _playerApprentice.GetComponent<AbilityController>();
            // The ability list is indexed by the eAbilityIds value cast to int.
            Ability moveAbility = apprenticeAbilities.Abilities[(int)eAbilityIds.MOVE];
            // Same tile (2,3) that UseMoveStep highlights as the energy vent in the normal path.
            apprenticeAbilities.UseAbility(moveAbility, new Vector2i(2, 3));

            // Two seconds to let the move play, then the fade finishes over one second before the
            // countdown starts.
            yield return new WaitForSeconds(2.0f);

            SceneManager.FinishFadeTransition(1.0f);
            _instance.ChangeStep(new CountdownStep());
        }
        else
        {
            _instance.ChangeStep(new DialogIntroStep1());
        }
    }

    // "The Apprentice is yours..."
    private class DialogIntroStep1 : TutorialStep
    {
        private const string kDialogText = "The Apprentice is yours. Her powerful magic will be an invaluable asset.\n\n" +
                                           "Unfortunately, we've no time to celebrate. We must save the Vagabonds.";

        public override void OnInitialize()
        {
            Analytics.SendEvent("Tutorial 2 Start");

            // Halves squire 1's health so the heal lesson has a wounded target, e.g. max health 10
            // gives a delta of -5.
            _logicPlayerSquire1.ApplyHealthDelta(-_logicPlayerSquire1.MaxHealth / 2);
            SceneManager.FinishFadeTransition(1.0f);
            TutorialDialog.Show(kDialogText);
        }

        /// <summary>
        /// Reacts only while this step's text is showing: the first click completes the typing, the
        /// second hides the dialog and advances.
        /// </summary>
        public override void OnTutorialDialogButtonClicked()
        {
            if (TutorialDialog.FullText == kDialogText)
            {
                if (!TutorialDialog.TextComplete)
                {
                    TutorialDialog.CompleteText();
                }
                else
                {
                    TutorialDialog.Hide();
                    _instance.ChangeStep(new CagedStep());
                }
            }
        }
    }

    private class CagedStep : TutorialStep
    {
        public override void OnInitialize()
        {
            // Runs on the manager's coroutine runner, and the step advances only when the
            // coroutine ends.
            _instance.StartCoroutine(DoOnInitialize());
        }

        private IEnumerator DoOnInitialize()
        {
            Vector3 pos = new Vector3(5.5f, 4.0f, 12.0f);
            Vector3 rot = new Vector3(20, 180, 0);
            float duration = 1f;
            Camera.main.GetComponent<CameraController>().TweenTo(pos, rot, duration);
         
            // Dims the screen around the spotlight; the 3 second wait below covers the 1 second
            // tween plus a hold before fading out.
            ScreenSpotlight.FadeIn(1.0f, new Vector2(0, 0.25f), 200, 400, new Color(0, 0, 0, 0.75f), -2f);

            yield return new WaitForSeconds(3f);

            ScreenSpotlight.FadeOut(1.0f);
            _instance.ChangeStep(new DialogIntroStep2());
        }
    }

    private class DialogIntroStep2 : TutorialStep
    {
        private const string kDialogText = "One of your Squires is injured from the prior battle.\n\n" +
                                           "Be prepared to use your Apprentice's heal ability to assist him.";

        public override void OnInitialize()
        {
            Vector3 pos = new Vector3(2, 15, 21);
            Vector3 rot = new Vector3(50, 165, 0);

            float duration = 1f;

            // On mobile the camera goes to a closer position and is unlocked; other platforms keep
            // it locked until the battle.
            if (UI.IsForMobile)
            {
                pos = new Vector3(3.1f, 10.5f, 18.3f);
                Camera.main.GetComponent<CameraController>().Unlock(CameraController.LockFlags.All);
            }

            Camera.main.GetComponent<CameraController>().TweenTo(pos, rot, duration);

            TutorialDialog.Show(kDialogText);
        }

        public override void OnTutorialDialogButtonClicked()
        {
            // Same two-click pattern as DialogIntroStep1: finish typing, then hide and advance.
            if (TutorialDialog.FullText == kDialogText)
            {
                if (!TutorialDialog.TextComplete)
                {
                    TutorialDialog.CompleteText();
                }
                else
                {
                    TutorialDialog.Hide();
                    _instance.ChangeStep(new TapApprenticeToHealStep());
                }
            }
        }
    }

    // "I can heal." -> Choose Apprentice 
    private class TapApprenticeToHealStep : TutorialStep
    {
        public override void OnInitialize()
        {
            UnitSpeechBubble.ShowForUnit(_playerApprentice, "I can heal.", UnitSpeechBubble.BubblePosition.Right);
            // Only the apprentice can be selected, so the arrow points at the only valid tap.
            TutorialUtility.LimitSelectabilityToUnit(_playerApprentice);
            TutorialArrow.ShowOnGameObject(_playerApprentice.gameObject, 315f);
            BarHudPanel.AnimationEnabled = true;
        }

        public override void OnSelectedUnitChanged(Attributes attributes, AbilityController abilities)
        {
            // Selecting any other unit is ignored and the step waits.
            if (attributes == _playerApprentice)
            {
                UnitSpeechBubble.HideForUnit(_playerApprentice);
                TutorialArrow.Disable();
                _instance.ChangeStep(new SelectHealStep());
                Analytics.SendEvent("Tutorial 2-1a");
            }
        }
    }

    // -> Choose heal
    private class SelectHealStep : TutorialStep
    {
        /// <summary>
        /// Runs every frame, so the heal-only restriction and arrow are reapplied continuously and
        /// gestures stay off until an ability is picked.
        /// </summary>
        public override void OnUpdate()
        {
            GestureControl.Disable();
            TutorialUtility.RestrictAbilities(_playerApprentice, new List<int>() { (int)eAbilityIds.HEAL });
            TutorialUtility.ShowTutorialArrowForAbility((int)eAbilityIds.HEAL);
        }

        /// <summary>
        /// Any ability change advances; with the restriction above, heal is the only one on offer.
        /// </summary>
        public override void OnSelectedAbilityChanged(Ability ability)
        {
            GestureControl.Enable();
            TutorialArrow.Disable();
            _instance.ChangeStep(new UseHealStep());
            Analytics.SendEvent("Tutorial 2-1b");
        }
    }

    // -> Use heal on Squire
    private class UseHealStep : TutorialStep
    {
        public override void OnInitialize()
        {
            // Locks selection so the player stays on the apprentice while choosing a heal target.
            GameModel.Instance.UIController.LockSelectedCharacter();
            TutorialArrow.ShowOnGameObject(_playerSquire1.gameObject, 315f );
        }

        /// <summary>
        /// Advances on any processed ability command, whatever target was chosen.
        /// </summary>
        public override void OnAbilityCommandProcessed(Ability ability, Vector2i targetLocation)
        {
            GameModel.Instance.UIController.UnlockSelectedCharacter();
            // Clearing the selection means tapping the apprentice again in the next step registers
            // as a fresh selection change.
            GameModel.Instance.UIController.SelectedCharacter = null;
            TutorialArrow.Disable();
            _instance.ChangeStep(new TapApprenticeToMoveStep());
            Analytics.SendEvent("Tutorial 2-1c");
        }
    }

    // "I need energy" -> Choose Apprentice
    private class TapApprenticeToMoveStep : TutorialStep
    {

        public override void OnInitialize()
        {
            // Sets energy to exactly 2 whatever it was: at 5 the delta is -3, at 0 it is +2.
            _logicPlayerApprentice.ApplyEnergyDelta(2 - _logicPlayerApprentice.Energy);
            UnitSpeechBubble.ShowForUnit(_playerApprentice, "I need energy.", UnitSpeechBubble.BubblePosition.Right);
            TutorialArrow.ShowOnGameObject(_playerApprentice.gameObject, 315f);
            // Only move is left available, so the lesson has to go through the energy tile.
            TutorialUtility.RestrictAbilities(_playerApprentice, new List<int>() { (int)eAbilityIds.MOVE });
            BarHudPanel.AnimationEnabled = true;
        }

        public override void OnSelectedUnitChanged(Attributes attributes, AbilityController abilities)
        {
            if (attributes == _playerApprentice)
            {
                TutorialArrow.Disable();
                _instance.ChangeStep(new SelectMoveStep());
                Analytics.SendEvent("Tutorial 2-1d");
            }
        }
    }

    // "I see an energy vent." -> Choose move
    private class SelectMoveStep : TutorialStep
    {
        public override void OnInitialize()
        {
            GestureControl.Disable();
            TutorialUtility.RestrictAbilities(_playerApprentice, new List<int>() { (int)eAbilityIds.MOVE });
            // Shows the hint once; OnUpdate below keeps only the arrow refreshed each frame.
            UnitSpeechBubble.ShowForUnit(_playerApprentice, "I see an energy vent.", UnitSpeechBubble.BubblePosition.Left);
        }

        public override void OnUpdate()
        {
            TutorialUtility.ShowTutorialArrowForAbility((int)eAbilityIds.MOVE);
        }

        /// <summary>
        /// Any ability change ends the step; move is the only one allowed.
        /// </summary>
        public override void OnSelectedAbilityChanged(Ability ability)
        {
            GestureControl.Enable();
            TutorialArrow.Disable();
            UnitSpeechBubble.HideForUnit(_playerApprentice);
            _instance.ChangeStep(new UseMoveStep());
            Analytics.SendEvent("Tutorial 2-1e");
        }
    }

    // -> Choose highlighted tile
    private class UseMoveStep : TutorialStep
    {
        /// <summary>
        /// Owned by this step; created in OnInitialize and destroyed once the apprentice moves to
        /// the tile.
        /// </summary>
        private GameObject _glowOverlay = null;

        public override void OnInitialize()
        {
            // Highlight the energy tile
            Tile tile = Map.Instance.TileAt(new Vector2i(2, 3));
            // Parented to the tile and lifted 0.02 above it.
            _glowOverlay = Instantiate(Resources.Load("UI/TileGlowOverlay")) as GameObject;
            _glowOverlay.transform.parent = tile.transform;
            _glowOverlay.transform.localPosition = new Vector3(0, 0.02f, 0);

            GameModel.Instance.UIController.LockSelectedCharacter();
            // Movement is limited to this tile until UnlimitMovement runs on success.
            TutorialUtility.LimitMovementToTile(tile);

            TutorialArrow.ShowOnGameObject(tile.gameObject, 45f);
        }

        public override void OnAbilityCommandProcessed(Ability ability, Vector2i targetLocation)
        {
            // A move to any other tile leaves the step, lock and overlay in place.
            if (targetLocation == new Vector2i(2, 3))
            {
                GameModel.Instance.UIController.UnlockSelectedCharacter();
                GameModel.Instance.UIController.SelectedCharacter = null;
                TutorialArrow.Disable();
                Destroy(_glowOverlay);
                TutorialUtility.UnlimitMovement();
                _instance.ChangeStep(new EnergyTileStep());
                Analytics.SendEvent("Tutorial 2-1f");
            }
        }
    }

    // "I gain double energy from this tile" 
    private class EnergyTileStep : TutorialStep
    {
        public override void OnInitialize()
        {
            _instance.StartCoroutine(DoOnInitialize());
        }

        private IEnumerator DoOnInitialize()
        {
            // Passing null here is the same call DoStartTutorial makes before any unit is offered.
            TutorialUtility.LimitSelectabilityToUnit(null);

            // The move command is processed before the unit arrives, so this polls each frame
            // until the apprentice stands on (2,3) and has stopped moving.
            while (_playerApprentice.TilePosition != new Vector2i(2, 3) || _playerApprentice.IsMoving)
            {
                yield return null;
            }

            UnitSpeechBubble.ShowForUnit(_playerApprentice, "I gain twice the energy here.", UnitSpeechBubble.BubblePosition.Right);
            yield return new WaitForSeconds(3.0f);
            UnitSpeechBubble.HideForUnit(_playerApprentice);
            _instance.ChangeStep(new CountdownStep());
        }
    }

    // Set music, 'ready, set, go'
    private class CountdownStep : TutorialStep
    {
        public override void OnInitialize()
        {
            _instance.StartCoroutine(DoOnInitialize());
        }

        private IEnumerator DoOnInitialize()
        {
            // Fades the current music for 1 second, then starts the battle track after the
            // matching wait.
            AudioManager.FadeMusic(1f, null);
            yield return new WaitForSeconds(1f);
            AudioManager.PlayMusic(@"Audio/Music/mus_battle_field");

            // Marks every player 2 unit before the countdown begins.
            TutorialUtility.ShowExclamationPoints(GameModel.Instance.UnitsByPlayer[2]);

            yield return new WaitForSeconds(3f);

            // The 10 passed here matches the 10 second wait before the battle step starts.
            GameModel.Instance.StartCountDown(10);

            yield return new WaitForSeconds(10f);

            _instance.ChangeStep(new BattleStep());
        }
    }

    // Watch for enemies
    private class BattleStep : TutorialStep
    {
        public override void OnInitialize()
        {
            _instance.StartCoroutine(DoOnInitialize());
        }

        /// <summary>
        /// Any game end goes to VictoryStep; the winner is not checked here.
        /// </summary>
        public override void OnGameEnded(GameStateChange command)
        {
            _instance.ChangeStep(new VictoryStep());
        }

        private IEnumerator DoOnInitialize()
        {
            // Allow all abilities now
            foreach (Attributes unit in GameModel.Instance.Units())
            {
                // Every unit on both sides is limited to move, shock bolt and heal.
                TutorialUtility.RestrictAbilities(unit, new List<int>() { (int)eAbilityIds.MOVE, (int)eAbilityIds.SHOCK_BOLT, (int)eAbilityIds.HEAL });
            }

            OffscreenLocatorManager.Enable();
            MainGameTopBar.CancelButtonEnabled = true;
            MainGameTopBar.Show(false);
            TutorialUtility.UnlimitSelectability();
            BarHudPanel.AnimationEnabled = false;
            BarHudPanel.HideAbilities(3);
            // The gypsies stay unselectable, and they were already made untargetable at start, so
            // they sit out the fight.
            _playerGypsy1.IsSelectable = false;
            _playerGypsy2.IsSelectable = false;

            GameModel.Instance.UIController.UnlockSelectedCharacter();

            UnitUIManager.EnableUnitIdleIndicators();
            TimeManager.ResetGameClock();

            MasterAI masterAI = _instance.GetComponent<MasterAI>();
            // The AI starts with a 5 second think delay and drops to 0.5 seconds after the 2.5
            // second wait below.
            masterAI.AIThinkDelay = 5;
            masterAI.StartAI(2, 1, true, true, 1);

            yield return new WaitForSeconds(2.5f);
            masterAI.AIThinkDelay = 0.5f;
       }
    }

    private class VictoryStep : TutorialStep
    {
        public override void OnInitialize()
        {
            _instance.SendTutorialEndedEvent("Tutorial 2 Victory");
            // Marked finished on reaching victory, before the player chooses continue or rematch.
            Preferences.TutorialBattle2Finished = true;

            TutorialVictoryOverlay.Show(3);
        }

        public override void OnVictoryOverlayContinueButtonClicked()
        {
            Analytics.SendEvent("Tutorial 2-2");
            _instance.ChangeStep(new VagabondAcquiredStep());
        }

        public override void OnVictoryOverlayRematchButtonClicked()
        {
            // Reloads this battle with the rematch flag, which DoStartTutorial reads to skip the
            // lessons.
            SceneManager.TransitionToMainGame(GetSceneInfo(isRematch: true));
        }
    }

    // Award Vagabond
    private class VagabondAcquiredStep : TutorialStep
    {
        private UnitAcquiredPage _unitAcquiredPage;

        public override void OnInitialize()
        {
            // Both the detail overlay and the acquired page are built from the same "unit_15"
            // stats.
            Overlay detailOverlay = UnitDetailOverlay.Create(ResourceManager.GetClientUnitStats("unit_15"));
            _unitAcquiredPage = UnitAcquiredPage.Create(ResourceManager.GetClientUnitStats("unit_15"), isRecruit: false);
            // Continue does not pop the overlay by itself; HandleContinueButtonClicked below takes
            // over and leaves for the next scene.
            _unitAcquiredPage.ContinueButtonDoesPop = false;
            _unitAcquiredPage.ContinueButtonClicked += HandleContinueButtonClicked;
            OverlayManager.PushOverlay(detailOverlay, _unitAcquiredPage, -0.675f);

            _instance.StartCoroutine(DoOnInitialize());
        }

        private IEnumerator DoOnInitialize()
        {
            AudioManager.FadeMusic(0.5f, null);
            yield return new WaitForSeconds(0.5f);
            AudioManager.PlayMusic(@"Audio/Music/tutorial_wip");
        }

        private void HandleContinueButtonClicked()
        {
            // Deactivates the page, reports the end, loads the third tutorial's scene and resets
            // this manager to NotStartedStep.
            _unitAcquiredPage.IsActive = false;
            _instance.SendTutorialEndedEvent("Tutorial 2 End");
            SceneManager.TransitionToMainGame(TutorialBattle3Manager.GetSceneInfo());
            _instance.ChangeStep(new NotStartedStep());
        }
    }
}
