/*
 * Scripts the first tutorial battle as a chain of TutorialStep subclasses, where each step creates
 * the next one and installs it through the inherited ChangeStep. DoStartTutorial prepares the
 * offline game: it locks the camera, hides the top bar, hides the caged units and makes them
 * untargetable, and turns respawns off. On a rematch it then jumps straight to the countdown;
 * otherwise it opens the intro dialogs. The steps walk the player through selecting the squire,
 * moving it to tile (3,2) and striking at tile (3,1), then hand the enemy to the AI until the game
 * ends in VictoryStep. Every step reaches the manager through the static _instance, so
 * StartTutorial only works after Awake has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TickShared;
using UnityEngine;

public class TutorialBattle1Manager : TutorialManager
{
	/// <summary>
	/// Public so other code can read it; GetSceneInfo passes it into the MainGameSceneInfo for this
	/// battle.
	/// </summary>
	public const int kKillsToWin = 2;

	/// <summary>
	/// Only used halved, so the caged-unit speech bubble in CagedStep stays up for 4.0 / 2 = 2
	/// seconds.
	/// </summary>
	private const float kDialogPauseDuration = 4.0f;

	/// <summary>
	/// The code below treats player unit 1 as the squire and units 2 to 5 as the caged units; the
	/// enemy's unit 1 is its squire.
	/// </summary>
	private static readonly List<string> kPlayerUnits = new List<string>() {"gllunit_0", "gllunit_0", "gllunit_2", "gllunit_2", "gllunit_4", "gllunit_4"};
	private static readonly List<string> kEnemyUnits = new List<string>() {"gllunit_0", "gllunit_0"};

	/// <summary>
	/// These read the squires from the local TickLogic game, where energy and health deltas are
	/// applied; the Attributes properties below are used for selection, UI and abilities.
	/// </summary>
	private static TickLogic.Unit _logicPlayerSquire { get { return GameModel.Instance.LocalGame.GetUnit(kPlayerId, 1); } }
	private static TickLogic.Unit _logicEnemySquire { get { return GameModel.Instance.LocalGame.GetUnit(kEnemyId, 1); } }

	/// <summary>
	/// Anchor for the CagedStep speech bubble; it is also one of the units in _playerCagedUnits.
	/// </summary>
	private static Attributes _cagedUnit { get { return GameModel.Instance.GetUnit(kPlayerId, 3); } }
	/// <summary>
	/// Rebuilt as a new array on every read, looking up player units 2 through 5 each time.
	/// </summary>
	private static Attributes[] _playerCagedUnits
	{
		get
		{
			return new Attributes[]
			{
				GameModel.Instance.GetUnit(kPlayerId, 2),
				GameModel.Instance.GetUnit(kPlayerId, 3),
				GameModel.Instance.GetUnit(kPlayerId, 4),
				GameModel.Instance.GetUnit(kPlayerId, 5)
			};
		}
	}

	private static Attributes _playerSquire { get { return GameModel.Instance.GetUnit(kPlayerId, 1); } }
	private static Attributes _enemySquire { get { return GameModel.Instance.GetUnit(kEnemyId, 1); } }

#region scene info

	/// <summary>
	/// isRematch is true only when VictoryStep's rematch button rebuilds the scene; DoStartTutorial
	/// checks SceneManager.MainGameInfo.IsTutorialRematch to decide whether to skip the intro.
	/// </summary>
	public static MainGameSceneInfo GetSceneInfo(bool isRematch = false)
	{
        Player localPlayer = MainGameSceneInfo.CreatePlayer(kPlayerId, Preferences.Username, Utility.CreateStartingUnits(kPlayerUnits), false);
        Player opponent = MainGameSceneInfo.CreatePlayer(kEnemyId, "tutorial1_opponent", Utility.CreateStartingUnits(kEnemyUnits), false);

		return new MainGameSceneInfo(localPlayer, opponent, "Tutorial1", MainGameSceneInfo.Type.TutorialBattle, kKillsToWin, isRematch);
	}

#endregion

	/// <summary>
	/// Set in Awake; the static members and every nested step use it to start coroutines and to
	/// call ChangeStep.
	/// </summary>
	private static TutorialBattle1Manager _instance;

#region user interface
	protected override void Awake()
	{
		// Assigned before base.Awake, which installs NotStartedStep, so the instance exists before
		// any step is set.
		_instance = this;

		base.Awake();
	}
#endregion

	/// <summary>
	/// Throws if called before Awake has set _instance.
	/// </summary>
	public static void StartTutorial()
	{
		_instance.StartCoroutine(DoStartTutorial());
	}

	private static IEnumerator DoStartTutorial()
	{
		// Starts the clock that SendTutorialEndedEvent measures its duration from.
		_instance.SetTutorialStartTime();

		OffscreenLocatorManager.Disable();

		// Hide the cancel button so players don't go back to the main menu without finishing the tutorial.
		MainGameTopBar.CancelButtonEnabled = false;
		MainGameTopBar.Hide(true);

		// Lock the camera so the player doesn't get confused.
		Camera.main.transform.position = new Vector3(25.0f, 14.2f, 18.5f);
		Camera.main.transform.rotation = Quaternion.Euler(new Vector3(50.0f, 165.0f, 0.0f));
		Camera.main.GetComponent<CameraController>().Lock(CameraController.LockFlags.All);
		// Start the game immediately
		GameModel.Instance.StartOfflineGame();

		// Prevent player from selecting squire until the movement step.
		TutorialUtility.LimitSelectabilityToUnit(null);

		// Hide idle indicators for all units to avoid confusion.
		UnitUIManager.DisableUnitIdleIndicators();

		// Disable the bars of the caged units so they don't pop up.
		foreach(Attributes unit in _playerCagedUnits)
		{
			// Hides each caged unit's UI object and makes the unit untargetable until the battle;
			// BattleStep later makes them unselectable too.
			UnitUIManager.Instance.UnitUIForUnit(unit).gameObject.SetActive(false);
			unit.IsTargetable = false;
		}

		// Disable respawns.
		(GameModel.Instance.LocalGame as TickLogic.TutorialGame).DisableRespawns();

		// Begin play with default energy amount.
		_logicPlayerSquire.ApplyEnergyDelta(5.0f);

		// Rematch path: damages the enemy squire, replays the squire's move, fades in and skips
		// every dialog and input step.
		if(SceneManager.MainGameInfo.IsTutorialRematch)
		{
			// Skip intro; move the enemy squire to be in danger and begin counting down

			Vector3 endPosition = new Vector3(1.1f, 16.7f, 21.6f);
			Vector3 endRotation = new Vector3(50.0f, 165.0f, 0.0f);
			float duration = 1.0f;
			// Same position and rotation that DialogIntroStep3 uses on desktop.
			Camera.main.GetComponent<CameraController>().TweenTo(endPosition, endRotation, duration);
			if(UI.IsForMobile) Camera.main.GetComponent<CameraController>().Unlock(CameraController.LockFlags.All);

			// Waits one frame after starting the tween before the health change and the move
			// order.
			yield return null;

			// Lowers the enemy squire's health by 45 so the countdown starts with it already in
			// danger.
			_logicEnemySquire.ApplyHealthDelta(-45.0f);
			AbilityController abilities = _playerSquire.GetComponent<AbilityController>();
			Ability moveAbility = abilities.Abilities[0];
			// Issues the same move to (3,2) with ability slot 0 that the player makes in
			// UseMoveStep on the normal path.
			abilities.UseAbility(moveAbility, new Vector2i(3, 2));

			// Gives the move two seconds to play before the fade finishes and the countdown
			// starts.
			yield return new WaitForSeconds(2.0f);

			SceneManager.FinishFadeTransition(1.0f);

			_instance.ChangeStep(new CountdownStep());
		}
		else
		{
			_instance.ChangeStep(new DialogIntroStep1());
		}
	}

	#region Tutorial Steps

	// Step 1 - Show initial dialog
	class DialogIntroStep1 : TutorialManager.TutorialStep
	{		
		/// <summary>
		/// Translated once when the step is built; the click handler compares it with
		/// TutorialDialog.FullText.
		/// </summary>
		string _dialogText = LanguageManager.Translate("tutorial_battle1_skylar1");
		
		public override void OnInitialize()
		{
			Analytics.SendEvent("Tutorial 1 Start");
			MobileAppTracking.TrackAction("Tutorial 1 Start");
			
			// Fades in from the scene transition as the first dialog appears.
			SceneManager.FinishFadeTransition(1.0f);
		
			TutorialDialog.Show(_dialogText);
		}
		/// <summary>
		/// The first click while text is still typing completes it, the next click advances; clicks
		/// arriving while the dialog shows other text are ignored.
		/// </summary>
		public override void OnTutorialDialogButtonClicked()
		{
			// Check for 'short-circuit' event from an intro cutscene.
			if(TutorialDialog.FullText != _dialogText)
			{
				return;
			}
			
			if(!TutorialDialog.TextComplete)
			{
				TutorialDialog.CompleteText();
				return;
			}

			_instance.ChangeStep(new DialogIntroStep2());
			return;
		}
	}

	// Step 2 - keep rolling dialog
	class DialogIntroStep2 : TutorialManager.TutorialStep
	{
		string _dialogText = LanguageManager.Translate("tutorial_battle1_skylar2");
		
		public override void OnInitialize()
		{
			TutorialDialog.Show(_dialogText);
		}
		public override void OnTutorialDialogButtonClicked()
		{
			// Check for 'short-circuit' event from an intro cutscene.
			if(TutorialDialog.FullText != _dialogText)
			{
				return;
			}
			
			if(!TutorialDialog.TextComplete)
			{
				TutorialDialog.CompleteText();
				return;
			}
		
			// Hidden before CagedStep so the dialog does not cover the camera pan.
			TutorialDialog.Hide();

			_instance.ChangeStep(new CagedStep());
		}
	}

	// Step 3 - Transition to caged units.
	class CagedStep : TutorialManager.TutorialStep
	{
		public override void OnInitialize()
		{
			// Steps are not MonoBehaviours, so the coroutine runs on the manager instance.
			_instance.StartCoroutine(DoOnInitialize());
		}
		private IEnumerator DoOnInitialize()
		{
			// First pan the camera to the caged units.
			Vector3 endPosition = new Vector3(5.5f, 5.0f, 10f);
			Vector3 endRotation = new Vector3(25.0f, 180.0f, 0.0f);
			float duration = 1.0f;
			// The one-second wait below matches this tween's duration, so the bubble appears after
			// the pan ends.
			Camera.main.GetComponent<CameraController>().TweenTo(endPosition, endRotation, duration);

			// Then pop up the speech bubble.
			yield return new WaitForSeconds( 1.0f );
			UnitSpeechBubble.ShowForUnit( TutorialBattle1Manager._cagedUnit,
											LanguageManager.Translate("tutorial_battle1_skylar3"),
											UnitSpeechBubble.BubblePosition.Left );
			
			// Then live it for a while.
			yield return new WaitForSeconds( kDialogPauseDuration / 2.0f );
			UnitSpeechBubble.HideForUnit( TutorialBattle1Manager._cagedUnit );
			// DialogIntroStep3 then tweens the camera back to the battlefield.
			_instance.ChangeStep(new DialogIntroStep3());
		}
	}

	// Step 4 - Back to mission briefing
	class DialogIntroStep3 : TutorialManager.TutorialStep
	{
		string _dialogText = LanguageManager.Translate("tutorial_battle1_skylar4");

		public override void OnInitialize()
		{
			Vector3 endPosition = new Vector3(1.1f, 16.7f, 21.6f);
			Vector3 endRotation = new Vector3(50.0f, 165.0f, 0.0f);
			float duration = 1.0f;

			// On mobile the camera moves to a closer position and is unlocked; desktop keeps the
			// lock set at start.
			if(UI.IsForMobile)
			{
				endPosition = new Vector3(2.1f, 9.1f, 15.3f);
				Camera.main.GetComponent<CameraController>().Unlock(CameraController.LockFlags.All);
			}
			Camera.main.GetComponent<CameraController>().TweenTo(endPosition, endRotation, duration);

			TutorialDialog.Show(_dialogText);
		}
		public override void OnTutorialDialogButtonClicked()
		{
			// Check for 'short-circuit' event from an intro cutscene.
			if(TutorialDialog.FullText != _dialogText)
			{
				return;
			}
			
			if(!TutorialDialog.TextComplete)
			{
				TutorialDialog.CompleteText();
				return;
			}

			TutorialDialog.Hide();

			_instance.ChangeStep(new TapSquireToMoveStep());
		}
	}

	// Step 5 - Tap the squire.
	class TapSquireToMoveStep : TutorialManager.TutorialStep
	{
		public override void OnInitialize()
		{
			// Lock selection to just the squire.
			TutorialUtility.LimitSelectabilityToUnit(_playerSquire);

			// Let the player know what to tap.
			if(UI.IsForMobile)
			{
				// Mobile only: focuses the camera on tile (4,4).
				Tile playerTile = Map.Instance.TileAt(new Vector2i(4, 4));
				Camera.main.GetComponent<CameraController>().FocusOn(playerTile.TileCenterWorldPosition, 20f);
			}
			UnitSpeechBubble.ShowForUnit(_playerSquire, LanguageManager.Translate("tutorial_battle1_skylar5"), UnitSpeechBubble.BubblePosition.Left);
			TutorialArrow.ShowOnGameObject(_playerSquire.gameObject, 315.0f);

			// Later steps call HideAbilities(2) once the short sword is introduced.
			BarHudPanel.HideAbilities(1);
			BarHudPanel.AnimationEnabled = true;
		}
		/// <summary>
		/// Any selection other than the player squire leaves this step active.
		/// </summary>
		public override void OnSelectedUnitChanged(Attributes attributes, AbilityController abilities)
		{
			if(attributes == _playerSquire)
			{
				UnitSpeechBubble.HideForUnit(_playerSquire);
				TutorialArrow.Disable();
				_instance.ChangeStep(new SelectMoveStep());
				Analytics.SendEvent("Tutorial 1-2a");
			}
		}
	}

	// Step 6 - Select the move ability.
	class SelectMoveStep : TutorialManager.TutorialStep
	{
		public override void OnInitialize()
		{
			// Gestures stay off until an ability is picked and are re-enabled in
			// OnSelectedAbilityChanged.
			GestureControl.Disable();
		}
		public override void OnUpdate()
		{
			// Called every frame through OnUpdate, pointing at ability slot 0.
			TutorialUtility.ShowTutorialArrowForAbility(0);
		}
		/// <summary>
		/// Advances on any change of selected ability; the ability argument is not checked.
		/// </summary>
		public override void OnSelectedAbilityChanged(Ability ability)
		{
			TutorialArrow.Disable();

			GestureControl.Enable();
			_instance.ChangeStep(new UseMoveStep());
			Analytics.SendEvent("Tutorial 1-2b");
		}
	}

	// Step 7 - Select the target location for the move ability.
	class UseMoveStep : TutorialManager.TutorialStep
	{
		/// <summary>
		/// Created in OnInitialize and destroyed only when the move to (3,2) is processed.
		/// </summary>
		private GameObject _glowOverlay;

		public override void OnInitialize()
		{
			// Let the player know where to tap.
			Tile target = Map.Instance.TileAt(new Vector2i(3, 2));

			// Selection is locked and movement limited to the target tile until the correct
			// command arrives.
			GameModel.Instance.UIController.LockSelectedCharacter();
			TutorialUtility.LimitMovementToTile(target);

			// The overlay is parented to the tile and lifted 0.02 above it.
			_glowOverlay = Instantiate(Resources.Load("UI/TileGlowOverlay")) as GameObject;
			_glowOverlay.transform.parent = target.transform;
			_glowOverlay.transform.localPosition = new Vector3(0, 0.02f, 0);

			TutorialArrow.ShowOnGameObject(target.gameObject, 270f);
			UnitSpeechBubble.ShowForUnit(_playerSquire, LanguageManager.Translate("tutorial_battle1_skylar6"), UnitSpeechBubble.BubblePosition.Left);
		}
		public override void OnAbilityCommandProcessed(Ability ability, Vector2i targetLocation)
		{
			// Commands to any other tile leave the step and its restrictions in place.
			if(targetLocation == new Vector2i(3, 2))
			{
				GameModel.Instance.UIController.UnlockSelectedCharacter();
				GameModel.Instance.UIController.SelectedCharacter = null; // deselects after game engine ticks
				TutorialUtility.UnlimitMovement();
				TutorialArrow.Disable();
				Destroy(_glowOverlay);
				UnitSpeechBubble.HideForUnit(_playerSquire);

				_instance.ChangeStep(new TapSquireToShortSwordStep());
				Analytics.SendEvent("Tutorial 1-2c");
			}
		}
	}

	/// <summary>
	/// Waits for the squire to finish its move, then asks the player to tap it again for the short
	/// sword.
	/// </summary>
	class TapSquireToShortSwordStep : TutorialManager.TutorialStep
	{
		public override void OnInitialize()
		{
			_instance.StartCoroutine(DoOnInitialize());
		}

		public override void OnSelectedUnitChanged(Attributes attributes, AbilityController abilities)
		{
			if(attributes == _playerSquire)
			{
				UnitSpeechBubble.HideForUnit(_playerSquire);
				TutorialArrow.Disable();
				_instance.ChangeStep(new SelectShortSwordStep());
				Analytics.SendEvent("Tutorial 1-2d");
			}
		}

		private IEnumerator DoOnInitialize()
		{
			// Nothing is selectable while the squire is still walking to (3,2).
			TutorialUtility.LimitSelectabilityToUnit(null);

			BarHudPanel.HideAbilities(2);
			BarHudPanel.AnimationEnabled = true;

			// Leaves the squire only ability 1; BattleStep restores abilities 0 and 1 on every
			// unit.
			TutorialUtility.RestrictAbilities(_playerSquire, new List<int>() { 1 });

			// Wait until the squire is in position to tap to attack.
			while(_playerSquire.TilePosition != new Vector2i(3, 2) || _playerSquire.IsMoving)
			{
				yield return null;
			}

			TutorialUtility.LimitSelectabilityToUnit(_playerSquire);
			UnitSpeechBubble.ShowForUnit(_playerSquire, LanguageManager.Translate("tutorial_battle1_skylar7"), UnitSpeechBubble.BubblePosition.Left);
			TutorialArrow.ShowOnGameObject(_playerSquire.gameObject, 315.0f);
		}
	}

	// Step 8 - Select the short sword ability.
	class SelectShortSwordStep : TutorialManager.TutorialStep
	{
		public override void OnInitialize()
		{
			GestureControl.Disable();
			
			if(UI.IsForMobile)
			{
				// Mobile only: focuses on (3,1), the tile that UseShortSwordStep requires as the
				// target.
				Tile enemyTile = Map.Instance.TileAt(new Vector2i(3, 1));
				Camera.main.GetComponent<CameraController>().FocusOn(enemyTile.TileCenterWorldPosition, 20f);
			}
		}
		public override void OnUpdate()
		{
			TutorialUtility.ShowTutorialArrowForAbility(1);
		}
		public override void OnSelectedAbilityChanged(Ability ability)
		{
			TutorialArrow.Disable();
			GestureControl.Enable();
			
			_instance.ChangeStep(new UseShortSwordStep());
			Analytics.SendEvent("Tutorial 1-2e");
		}
	}

	// Step 9 - Select the target location for the short sword ability.
	class UseShortSwordStep : TutorialManager.TutorialStep
	{
		private GameObject _glowOverlay;

		public override void OnInitialize()
		{
			Tile target = Map.Instance.TileAt(new Vector2i(3, 1));

			// The red overlay marks the attack tile, unlike the movement step's overlay.
			_glowOverlay = Instantiate(Resources.Load("UI/RedTileGlowOverlay")) as GameObject;
			_glowOverlay.transform.parent = target.transform;
			_glowOverlay.transform.localPosition = new Vector3(0, 0.02f, 0);

			GameModel.Instance.UIController.LockSelectedCharacter();

			// Let the player know what to tap.
			TutorialArrow.ShowOnGameObject(_enemySquire.gameObject, 315.0f);
		}
		public override void OnAbilityCommandProcessed(Ability ability, Vector2i targetLocation)
		{
			// Only an attack at (3,1) ends the step; other targets keep the selection locked.
			if(targetLocation == new Vector2i(3, 1))
			{
				GameModel.Instance.UIController.UnlockSelectedCharacter();
				GameModel.Instance.UIController.SelectedCharacter = null; // deselects after game engine ticks
				TutorialArrow.Disable();
				Destroy(_glowOverlay);

				_instance.ChangeStep(new CountdownStep());
				Analytics.SendEvent("Tutorial 1-2f");
			}
		}
	}

	// Step 10 - Countdown for next step.
	class CountdownStep : TutorialManager.TutorialStep
	{
		public override void OnInitialize()
		{
			_instance.StartCoroutine(DoOnInitialize());
		}
		private IEnumerator DoOnInitialize()
		{
			// Selection is disabled for the whole countdown.
			TutorialUtility.LimitSelectabilityToUnit(null);

			// Fades out the current music for one second before the battle track starts.
			AudioManager.FadeMusic(1.0f);
			yield return new WaitForSeconds(1.0f);

			AudioManager.PlayMusic("Audio/Music/mus_battle_field", true);

			GameModel.Instance.StartCountDown(10);
			// The ten-second wait matches StartCountDown(10), so BattleStep begins when the
			// countdown ends.
			yield return new WaitForSeconds(10.0f);

			_instance.ChangeStep(new BattleStep());
		}
	}

	// Step 11 - Battle.
	class BattleStep : TutorialManager.TutorialStep
	{
		public override void OnInitialize()
		{	
			_instance.StartCoroutine(DoOnInitialize());
		}

		/// <summary>
		/// Any game end moves to VictoryStep; the command is not inspected.
		/// </summary>
		public override void OnGameEnded(GameStateChange command)
		{
			_instance.ChangeStep(new VictoryStep());
		}

		private IEnumerator DoOnInitialize()
		{
			// Restore player abilities to all units and reset time.
			foreach (Attributes unit in GameModel.Instance.Units())
			{
				// Every unit in the game gets abilities 0 and 1 back, which lifts the squire's
				// earlier restriction.
				TutorialUtility.RestrictAbilities(unit, new List<int>() { 0, 1 });
			}

			OffscreenLocatorManager.Enable();

			// Re-enables the cancel button and top bar that DoStartTutorial hid.
			MainGameTopBar.CancelButtonEnabled = true;
			MainGameTopBar.Show(false);
			TutorialUtility.UnlimitSelectability();
			BarHudPanel.AnimationEnabled = false;
			BarHudPanel.HideAbilities(2);

			// Set up the player cage units to be uninteractable.
			foreach(Attributes unit in _playerCagedUnits)
			{
				// The caged units stay in play but cannot be selected during the battle.
				unit.IsSelectable = false;
			}

			// Show idle indicators on idle squires.
			UnitUIManager.EnableUnitIdleIndicators();

			TimeManager.ResetGameClock();

			// Start AI, give it a big delay at first
			MasterAI ai = _instance.GetComponent<MasterAI>();
			// The AI thinks every 5 seconds for the first 2.5 seconds of the battle, then every
			// 0.5 seconds.
			ai.AIThinkDelay = 5.0f;
			ai.StartAI(kEnemyId, 1, true, true, 1);

			yield return new WaitForSeconds(2.5f);
			
			// reset ai think delay to something quick
			ai.AIThinkDelay = 0.5f;
		}
	}

	// Step 12 - Victory.
	class VictoryStep : TutorialManager.TutorialStep
	{
		public override void OnInitialize()
		{
			// Reports the time since SetTutorialStartTime.
			_instance.SendTutorialEndedEvent("Tutorial 1 Victory");

			// Saves completion before the overlay is shown, so it is recorded even if the player
			// never presses a button.
			Preferences.TutorialBattle1Finished = true;
			TutorialVictoryOverlay.Show(3);
		}
		public override void OnVictoryOverlayContinueButtonClicked()
		{
			_instance.SendTutorialEndedEvent("Tutorial 1 End");

			// Go to the army management screen.
			ArmyManagementSceneInfo sceneInfo = new ArmyManagementSceneInfo(ArmyManagementPageControl.Page.ArmyManagement, false, null);
			SceneManager.TransitionToArmyManagement(sceneInfo);

			// Set tutorial to end
			_instance.ChangeStep(new NotStartedStep());
		}
		public override void OnVictoryOverlayRematchButtonClicked()
		{
			// Reloads the battle with isRematch true, so DoStartTutorial skips the intro.
			SceneManager.TransitionToMainGame(GetSceneInfo(true));
		}
	}
	#endregion
}
