using UnityEngine;

/// <summary>
/// First-time tutorial of the army-management scene, held by that scene. It is active from its start
/// until it ends; the step that points at the play button is PlayButtonStep.
/// </summary>
public class ArmyManagementTutorialManager : LobbyTutorialManager {
	public class PlayButtonStep : TutorialStep {
		public override void OnInitialize() {
			// The lobby's top bar holds the play button; without it there is nothing to point at.
			if (LobbyTopBar.Instance != null) {
				var rect = Coords.UiRectForWidget(LobbyTopBar.PlayButtonSprite);
				UiRestrictor.Restrict(rect);
				TutorialArrow.ShowAt2dPosition(rect.center, 90f, false);
				ScreenSpotlight.FadeIn(1f, rect.center, 100, 150, kSpotlightBackgroundColor, kSpotlightDepth);
			}
		}

		public override void OnUpdate() {
			// The tutorial ends once the play button has opened the Play page.
			if (ArmyManagementPageControl.Instance.CurrentPage == ArmyManagementPageControl.Page.Play) {
				Preferences.ArmyManagementTutorialFinished = true;
				_instance.EndTutorial();
			}
		}
	}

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

	protected override void Start() {
		base.Start();
		if (!Preferences.ArmyManagementTutorialFinished) {
			Initialize();
			ChangeStep(new PlayButtonStep());
		}
	}
}
