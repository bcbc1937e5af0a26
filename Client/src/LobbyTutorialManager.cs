/*
 * Base for lobby tutorials run as a state machine: the current TutorialStep gets every frame's
 * Update and every click on the tutorial dialog's button, and subclasses move between steps with
 * ChangeStep. It starts in NotStartedStep and finishes in EndStep, whose empty handlers ignore
 * further calls.
 */
using System;
using UnityEngine;

public abstract class LobbyTutorialManager : MonoBehaviour {
	
	// Steps
	public abstract class TutorialStep {
		protected static Color kSpotlightBackgroundColor = new Color(0f, 0f, 0f, 0.4f);
		protected static float kSpotlightDepth = -4.5f;
		protected float _bubbleWidth { get { return UI.IsForMobile ? 525 : 475; } }
		
		public virtual void OnInitialize() {}
		public virtual void OnDialogButtonClicked() {}
		public virtual void OnUpdate() {}
	}
	
	public class NotStartedStep : TutorialStep {}
	
	public class EndStep : TutorialStep {}

	protected TutorialStep _step;
	
	protected DateTime _startTime;
	
	protected virtual void Awake() {
		_step = new NotStartedStep();
	}
	
	protected virtual void Start() {
		ArmyManagementTutorialDialog.ButtonClicked += HandleDialogButtonClicked;
	}
	
	protected virtual void OnDestroy() {
		ArmyManagementTutorialDialog.ButtonClicked -= HandleDialogButtonClicked;
	}
	
	protected virtual void Update() {
		_step.OnUpdate();
	}
	
	/// <summary>
	/// The step is stored before OnInitialize runs, so a ChangeStep called from inside OnInitialize
	/// replaces it and wins.
	/// </summary>
	protected void ChangeStep(TutorialStep newStep) {
		_step = newStep;
		newStep.OnInitialize();
	}
	
	protected virtual void Initialize() {
		_startTime = DateTime.UtcNow;
	}
	
	/// <summary>
	/// Drops the dialog subscription, switches to the inert EndStep and hides every tutorial
	/// overlay.
	/// </summary>
	protected virtual void EndTutorial() {
		ArmyManagementTutorialDialog.ButtonClicked -= HandleDialogButtonClicked;
		
		ChangeStep(new EndStep());
		UiRestrictor.Unrestrict();
		ArmyManagementTutorialDialog.Hide();
		ScreenSpotlight.FadeOut(1.0f);
		TutorialArrow.Disable();
		SceneManager.IsShowingTutorial = false;
	}
	
	private void HandleDialogButtonClicked() {
		_step.OnDialogButtonClicked();
	}
}
