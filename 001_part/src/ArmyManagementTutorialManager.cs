using UnityEngine;

/// <summary>
/// First-time tutorial of the army-management scene: while it is unfinished it points the player at
/// the play button. Reaching the Play page ends it and opens the sign-up flow; the sign-up's
/// UserAuth marks it finished, so an unfinished tutorial runs again on the next visit. Starts from
/// Update once no overlay is open, so clearing the flag in the debug menu and closing the menu
/// runs it again.
/// </summary>
public class ArmyManagementTutorialManager : LobbyTutorialManager {
	public class PlayButtonStep : TutorialStep {
		public override void OnInitialize() {
			var rect = Coords.UiRectForWidget(LobbyTopBar.PlayButtonSprite);
			UiRestrictor.Restrict(rect);
			TutorialArrow.ShowAt2dPosition(new Vector2(rect.center.x, rect.center.y), 90f, false);
			ScreenSpotlight.FadeIn(1f, new Vector2(rect.center.x, rect.center.y), 100, 150, kSpotlightBackgroundColor, kSpotlightDepth);
		}

		public override void OnUpdate() {
			if (LobbyTopBar.Instance.ActivePage == ArmyManagementPageControl.Page.Play) {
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

	protected override void Update() {
		if (_step is NotStartedStep && !Preferences.ArmyManagementTutorialFinished && OverlayManager.OverlayCount() == 0) {
			Initialize();
		}
		base.Update();
	}

	protected override void Initialize() {
		base.Initialize();
		SceneManager.IsShowingTutorial = true;
		ChangeStep(new PlayButtonStep());
	}

	/// <summary>
	/// The tutorial ran with the socket off; it is turned on for the sign-up.
	/// </summary>
	protected override void EndTutorial() {
		base.EndTutorial();
		GameSocket.Activate();
		AuthenticationManager.Instance.AuthenticationFlow();
	}
}
