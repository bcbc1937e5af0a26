/*
 * Shows a small clickable badge for pending matchmaking or challenge events while the full match
 * overlay is not in view. Each LateUpdate maps MatchManager's state to a localisation key, and an
 * empty key means there is nothing to show. The badge fades toward visible or hidden over
 * kFadeDuration. Clicking it moves the lobby to the Play page and closes every overlay.
 */
using UnityEngine;

public class MatchBadge : MonoBehaviour {
	private const float kFadeDuration = 0.2f;

	public enum MatchBadgeType {
		TopBar,
		Overlay,
	}
	public MatchBadgeType type = MatchBadgeType.TopBar;

	[SerializeField]
	private GameObject _badgeButton;

	private float _alpha = 0.0f;

	protected virtual void Start() {
		UIEventListener.Get(_badgeButton).onClick += HandleButtonClicked;
	}

	protected virtual void LateUpdate() {
		// Left empty for any state the switch does not list, which makes the badge fade out.
		string message = string.Empty;

		switch (MatchManager.MatchState) {
		case MatchManager.MatchStateEnum.WaitingForMatch:
			message = "badge_waiting_for_match";
			break;
		case MatchManager.MatchStateEnum.WaitingForChallenge:
			message = "badge_waiting_for_challenge";
			break;
		case MatchManager.MatchStateEnum.Ready:
			switch (MatchManager.ReadyState) {
			case MatchManager.ReadyStateEnum.ReceivedChallenge:
				message = "badge_received_challenge";
				break;
			case MatchManager.ReadyStateEnum.DeclinedChallenge:
				message = "badge_declined_challenge";
				break;
			case MatchManager.ReadyStateEnum.WithdrawnChallenge:
				message = "badge_withdrawn_challenge";
				break;
			case MatchManager.ReadyStateEnum.ExpiredChallenge:
				message = "badge_expired_challenge";
				break;
			}
			break;
		}

		bool visible = CanBeActive() && message.Length > 0;
		if (visible) {
			_badgeButton.GetComponentInChildren<UILabel>().SetFormat(message);

			// Dismiss the challenge once it is withdrawn
			if (MatchManager.MatchState == MatchManager.MatchStateEnum.Ready &&
				MatchManager.ReadyState == MatchManager.ReadyStateEnum.WithdrawnChallenge) {
				// This runs only while this badge is visible, so a withdrawn challenge stays
				// pending when no badge can be active.
				MatchManager.DismissReadyState();
			}
		}

		// With deltaTime 0.05 the step is 0.05 / 0.2 = 0.25, so a full fade in or out takes four
		// such frames; Clamp01 keeps alpha between 0 and 1.
		float alphaDiff = Time.deltaTime / kFadeDuration;
		alphaDiff *= visible ? 1.0f : -1.0f;
		_alpha = Mathf.Clamp01(_alpha + alphaDiff);

		UI.SetAlphaRecursively(gameObject, _alpha);
		// The collider stays on while any alpha remains, so the badge can still be clicked during
		// its fade-out.
		_badgeButton.collider.enabled = _alpha > 0.0f;
	}

	protected virtual void OnDestroy() {
		UIEventListener.Get(_badgeButton).onClick -= HandleButtonClicked;
	}

	/// <summary>
	/// TopBar badges need the lobby top bar present and a page other than Play open; Overlay badges
	/// need at least one overlay open.
	/// </summary>
	private bool CanBeActive() {
		bool canBeActive = false;
		switch (type) {
		case MatchBadgeType.TopBar:
			canBeActive = LobbyTopBar.Instance != null && LobbyTopBar.Instance.ActivePage != ArmyManagementPageControl.Page.Play;
			break;
		case MatchBadgeType.Overlay:
			canBeActive = OverlayManager.OverlayCount() > 0;
			break;
		}
		return canBeActive;
	}

	private void HandleButtonClicked(GameObject clickedObject) {
		LobbyTopBar.TransitionToPage(ArmyManagementPageControl.Page.Play);
		OverlayManager.PopAllOverlays();
	}
}
