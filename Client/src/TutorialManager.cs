/*
 * Base class for tutorial scripts: it holds the current TutorialStep and forwards game and UI
 * events to it. Start subscribes to the UI controller, the game model, the victory overlay, the
 * dialog and every existing unit's AbilityController, and OnDestroy removes the same handlers.
 * HandleUnitSpawned subscribes each unit added later. Subclasses move the tutorial forward only by
 * calling ChangeStep. Awake installs NotStartedStep, so _step is not null when events arrive.
 */
using System;
using TickShared;

public abstract class TutorialManager : UnityEngine.MonoBehaviour 
{
	protected const int kPlayerId = 1;
	protected const int kEnemyId = 2;

	protected TutorialStep _step;
	/// <summary>
	/// Left at default(DateTime) until SetTutorialStartTime is called; SendTutorialEndedEvent
	/// measures from it.
	/// </summary>
	private DateTime _startTime;
	
	#region Steps
	
	// This class provides overridable stubs
	// for all trackable events.
	public abstract class TutorialStep
	{
		public virtual void OnInitialize() {}
		public virtual void OnUpdate() {}
		
		public virtual void OnAbilitySelectPanelButtonClicked(int index) {}
		
		public virtual void OnVictoryOverlayContinueButtonClicked() {}
		public virtual void OnVictoryOverlayRematchButtonClicked() {}

		public virtual void OnSelectedUnitChanged(Attributes attributes, AbilityController abilities) {}

		public virtual void OnSelectedAbilityChanged(Ability ability) {}
		public virtual void OnAbilityCommandProcessed(Ability ability, Vector2i targetLocation) {}
		
		public virtual void OnGameEnded(GameStateChange command) {}

		public virtual void OnUnitSpawned(Attributes spawnedUnit) {}
		
		public virtual void OnTutorialDialogButtonClicked() {}
	}

	// Represents a state before the tutorial starts.
	public class NotStartedStep : TutorialStep
	{
		
	}
	#endregion
	
	// Step changes the tutorial manager to a new step;
	// sends step object an initialize event.
	public void ChangeStep(TutorialStep newStep)
	{
		// Assigned before OnInitialize, so a step that calls ChangeStep from its own
		// initialization is not overwritten afterwards.
		_step = newStep;
		newStep.OnInitialize();
	}
	// The following handle events, relay them to the step object.

	protected virtual void Awake()
	{
		ChangeStep(new NotStartedStep());
	}

	protected virtual void Start()
	{
		GameModel.Instance.UIController.SelectedUnitChanged += HandleSelectedUnitChanged;
		GameModel.Instance.UIController.SelectedAbilityChanged += HandleSelectedAbilityChanged;
		GameModel.Instance.GameEnded += HandleGameEnded;
		GameModel.Instance.UnitSpawned += HandleUnitSpawned;

		TutorialVictoryOverlay.ContinueButtonClicked += HandleVictoryOverlayContinueButtonClicked;
		TutorialVictoryOverlay.RematchButtonClicked += HandleVictoryOverlayRematchButtonClicked;

		TutorialDialog.ButtonClicked += HandleTutorialDialogButtonClicked;
		
		// Covers only the units present at Start; units spawned later are hooked in
		// HandleUnitSpawned.
		foreach (Attributes unit in GameModel.Instance.Units())
		{
			unit.GetComponent<AbilityController>().AbilityCommandProcessed += HandleAbilityCommandProcessed;
		}
	}

	protected virtual void Update()
	{
		// Runs the current step's per-frame logic, such as re-pointing the ability arrow.
		_step.OnUpdate();
	}

	protected virtual void OnDestroy()
	{
		GameModel.Instance.UIController.SelectedUnitChanged -= HandleSelectedUnitChanged;
		GameModel.Instance.UIController.SelectedAbilityChanged -= HandleSelectedAbilityChanged;
		GameModel.Instance.GameEnded -= HandleGameEnded;
		GameModel.Instance.UnitSpawned -= HandleUnitSpawned;

		TutorialVictoryOverlay.ContinueButtonClicked -= HandleVictoryOverlayContinueButtonClicked;
		TutorialVictoryOverlay.RematchButtonClicked -= HandleVictoryOverlayRematchButtonClicked;
		TutorialDialog.ButtonClicked -= HandleTutorialDialogButtonClicked;

		foreach (Attributes unit in GameModel.Instance.Units())
		{
			// Skips units that compare equal to null, as Unity objects do once they are destroyed.
			if (unit != null)
			{
				unit.GetComponent<AbilityController>().AbilityCommandProcessed -= HandleAbilityCommandProcessed;
			}
		}
	}

	protected void SetTutorialStartTime()
	{
		_startTime = DateTime.UtcNow;
	}
	
	private void HandleSelectedUnitChanged(Attributes attributes, AbilityController abilities)
	{
		_step.OnSelectedUnitChanged(attributes, abilities);
	}

	private void HandleSelectedAbilityChanged(Ability ability)
	{
		_step.OnSelectedAbilityChanged(ability);
	}
	

	private void HandleAbilityCommandProcessed(Ability ability, Vector2i targetLocation)
	{
		_step.OnAbilityCommandProcessed(ability, targetLocation);
	}

	private void HandleVictoryOverlayContinueButtonClicked()
	{
		_step.OnVictoryOverlayContinueButtonClicked();
	}
	
	private void HandleVictoryOverlayRematchButtonClicked()
	{
		_step.OnVictoryOverlayRematchButtonClicked();
	}

	private void HandleGameEnded(GameStateChange command)
	{
		_step.OnGameEnded(command);
	}
	
	private void HandleUnitSpawned(Attributes spawnedUnit)
	{
		// The new unit is subscribed before the step is notified, so its ability commands reach
		// later steps.
		spawnedUnit.GetComponent<AbilityController>().AbilityCommandProcessed += HandleAbilityCommandProcessed;
		_step.OnUnitSpawned(spawnedUnit);
	}

	private void HandleTutorialDialogButtonClicked()
	{
		_step.OnTutorialDialogButtonClicked();
	}

	protected void SendTutorialEndedEvent(string eventName)
	{
		System.Collections.Generic.Dictionary<string,object> parameters = new System.Collections.Generic.Dictionary<string, object>();
		// Whole seconds since the start time; for example, 95.6 seconds is sent as 96.
		parameters["duration"] = Convert.ToInt32((DateTime.UtcNow - _startTime).TotalSeconds);
		Analytics.SendEvent(eventName, parameters);
	}
}
