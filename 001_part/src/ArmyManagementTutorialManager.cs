using UnityEngine;

/// <summary>
/// First-time tutorial of the army-management scene, held by that scene. It is active from its start
/// until it ends; the step that points at the play button is PlayButtonStep.
/// </summary>
public class ArmyManagementTutorialManager : LobbyTutorialManager {
	public class PlayButtonStep : TutorialStep {}

	private static ArmyManagementTutorialManager _instance;

	public static bool IsTutorialActive {
		get { return _instance != null && !(_instance._step is NotStartedStep || _instance._step is EndStep); }
	}

	public static TutorialStep Step {
		get { return _instance != null ? _instance._step : null; }
	}

	protected override void Awake() {
		base.Awake();
		_instance = this;
	}
}
