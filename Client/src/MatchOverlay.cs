/*
 * Drives the full-screen matchmaking and challenge prompt from MatchManager's state, recomputed
 * every LateUpdate. Each state picks a message key, an optional sub-message with a countdown, and
 * either one button or an accept and decline pair; an empty message hides the prompt. Visibility
 * fades through an alpha value, and the buttons take clicks only at full alpha. All three buttons
 * share one click handler, which acts according to the state current at the moment of the click.
 */
using UnityEngine;
using System;

public class MatchOverlay : MonoBehaviour {
	private const float kFadeDuration = 0.2f;

	[SerializeField]
	private GameObject _background;
	
	[SerializeField]
	private GameObject _singleButton;
	
	[SerializeField]
	private GameObject _leftButton;
	
	[SerializeField]
	private GameObject _rightButton;

	[SerializeField]
	private UILabel _messageLabel;

	[SerializeField]
	private UILabel _subMessageLabel;

	private float _alpha;

	protected virtual void Awake() {
		// Unity sends no LateUpdate to an inactive object, so the object is forced active and
		// hidden through alpha instead.
		gameObject.SetActive(true);
		_alpha = 0.0f;
	}
	
	protected virtual void Start() {
		// All three buttons share one handler, which tells them apart only by comparing the
		// clicked object with _rightButton.
		UIEventListener.Get(_singleButton).onClick += HandleButtonClicked;
		UIEventListener.Get(_leftButton).onClick += HandleButtonClicked;
		UIEventListener.Get(_rightButton).onClick += HandleButtonClicked;
	}

	protected virtual void LateUpdate() {
		bool singleButton = true;
		// These sprites are defaults: only the WaitingForMatch and WaitingForChallenge states
		// override the single sprite, and only ReceivedChallenge uses the left and right pair.
		string singleButtonSprite = "button_single", leftButtonSprite = "button_double", rightButtonSprite = "button_double_gray";
		string singleButtonText = string.Empty, leftButtonText = string.Empty, rightButtonText = string.Empty;
		// When locked for a match, the message starts as a single space, so the overlay stays
		// visible with blank text in states the switch does not cover.
		string message = MatchManager.LockedForMatch ? " " : string.Empty;
		string subMessage = string.Empty;
		
		string ourUsername = MatchManager.IsChallenger ? "match_challenger" : "match_challengee";
		// With no opponent, the format argument falls back to the localisation key for our own
		// role.
		string theirUsername = MatchManager.ChallengeOpponent != null ? MatchManager.ChallengeOpponent.Username : ourUsername;
		// Stays 0 for states without a countdown.
		int seconds = 0;

		switch (MatchManager.MatchState) {
		case MatchManager.MatchStateEnum.WaitingForMatch:
			singleButtonSprite = "button_single_gray";
			singleButtonText = "match_cancel";
			message = "match_matching_opponent";
			seconds = Mathf.RoundToInt(MatchManager.MatchWaitSeconds);
			subMessage = "match_time_in_queue";
			break;
		case MatchManager.MatchStateEnum.Canceling:
			message = "match_canceling_match";
			break;
		case MatchManager.MatchStateEnum.WaitingForChallenge:
			singleButtonSprite = "button_single_gray";
			singleButtonText = "match_cancel";
			message = "match_waiting_for_challenge";
			seconds = Mathf.RoundToInt(MatchManager.ChallengeExpireSeconds);
			subMessage = "match_expire";
			break;
		case MatchManager.MatchStateEnum.AcceptingChallenge:
			message = "match_accepting_challenge";
			break;
		case MatchManager.MatchStateEnum.DecliningChallenge:
			message = "match_declining_challenge";
			break;
		case MatchManager.MatchStateEnum.CancelingChallenge:
			message = "match_canceling_challenge";
			break;
		case MatchManager.MatchStateEnum.Ready:
			switch (MatchManager.ReadyState) {
			case MatchManager.ReadyStateEnum.RequestingMatch:
				message = "match_requesting_match";
				break;
			case MatchManager.ReadyStateEnum.RequestingChallenge:
				message = "match_requesting_challenge";
				break;
			case MatchManager.ReadyStateEnum.ReceivedChallenge:
				singleButton = false;
				leftButtonText = "match_accept";
				rightButtonText = "match_decline";
				message = "match_received_challenge";
				seconds = Mathf.RoundToInt(MatchManager.ChallengeExpireSeconds);
				subMessage = "match_expire";
				break;
			case MatchManager.ReadyStateEnum.DeclinedChallenge:
				singleButtonText = "okay";
				message = "match_declined_challenge";
				subMessage = "match_declined_limit";
				break;
			case MatchManager.ReadyStateEnum.WithdrawnChallenge:
				singleButtonText = "okay";
				message = "match_withdrawn_challenge";
				break;
			case MatchManager.ReadyStateEnum.ExpiredChallenge:
				singleButtonText = "okay";
				message = MatchManager.IsChallenger ? "match_expired_challenge" : "match_expired_challenge_opponent";
				break;
			}
			break;
		case MatchManager.MatchStateEnum.InMatch:
			message = "match_entering";
			break;
		}

		bool visible = message.Length > 0;
		if (visible) {
			_messageLabel.SetFormat(message, theirUsername);

			// For 125 seconds, TotalMinutes is about 2.08, which floors to 2, and Seconds is 5, so
			// the sub-message gets (2, 5).
			TimeSpan timeSpan = new TimeSpan(0, 0, seconds);
			_subMessageLabel.SetFormat(subMessage, Mathf.FloorToInt((float)timeSpan.TotalMinutes), timeSpan.Seconds);

			// A button appears only when the layout matches and it has text; for example,
			// Canceling sets no button text, so no button is shown.
			_singleButton.SetActive(singleButton && singleButtonText.Length > 0);
			_leftButton.SetActive(!singleButton && leftButtonText.Length > 0);
			_rightButton.SetActive(!singleButton && rightButtonText.Length > 0);
			if (_singleButton.activeSelf) {
				_singleButton.GetComponentInChildren<UILabel>().SetFormat(singleButtonText);
				// Passes the same sprite name for the first two slots and the name with "_d"
				// appended for the third.
				Utility.UpdateUIImageButton(_singleButton.GetComponent<UIImageButton>(), singleButtonSprite, singleButtonSprite, singleButtonSprite + "_d");
			}
			if (_leftButton.activeSelf) {
				_leftButton.GetComponentInChildren<UILabel>().SetFormat(leftButtonText);
				Utility.UpdateUIImageButton(_leftButton.GetComponent<UIImageButton>(), leftButtonSprite, leftButtonSprite, leftButtonSprite + "_d");
			}
			if (_rightButton.activeSelf) {
				_rightButton.GetComponentInChildren<UILabel>().SetFormat(rightButtonText);
				Utility.UpdateUIImageButton(_rightButton.GetComponent<UIImageButton>(), rightButtonSprite, rightButtonSprite, rightButtonSprite + "_d");
			}
		}

		// Buttons take clicks only at full alpha, so they cannot be pressed while fading in or
		// out; a hidden prompt keeps its last button set active.
		if (_singleButton.activeSelf) {
			_singleButton.collider.enabled = _alpha == 1.0f;
		}
		if (_leftButton.activeSelf) {
			_leftButton.collider.enabled = _alpha == 1.0f;
		}
		if (_rightButton.activeSelf) {
			_rightButton.collider.enabled = _alpha == 1.0f;
		}

		// This is the same 0.2-second linear fade as the badge: each frame adds or removes
		// deltaTime / 0.2 of alpha.
		float alphaDiff = Time.deltaTime / kFadeDuration;
		alphaDiff *= visible ? 1.0f : -1.0f;
		_alpha = Mathf.Clamp01(_alpha + alphaDiff);

		UI.SetAlphaRecursively(gameObject, _alpha);
		// Unlike the buttons, the background collider stays on at any non-zero alpha, including
		// during fade-out.
		_background.collider.enabled = _alpha > 0.0f;
	}

	protected virtual void OnDestroy() {
		UIEventListener.Get(_singleButton).onClick -= HandleButtonClicked;
		UIEventListener.Get(_leftButton).onClick -= HandleButtonClicked;
		UIEventListener.Get(_rightButton).onClick -= HandleButtonClicked;
	}

	private void HandleButtonClicked(GameObject clickedObject) {
		// Any button other than the right one counts as yes, so in ReceivedChallenge the left
		// button accepts and the right one declines.
		bool bYesButton = (clickedObject != _rightButton);
		switch(MatchManager.MatchState) {
			case MatchManager.MatchStateEnum.WaitingForMatch:
				MatchManager.ExitMatchQueue();
				break;
			case MatchManager.MatchStateEnum.WaitingForChallenge:
				MatchManager.WithdrawChallenge();
				break;
			case MatchManager.MatchStateEnum.Ready:
				switch(MatchManager.ReadyState) {
					case MatchManager.ReadyStateEnum.ReceivedChallenge:
						MatchManager.RespondToChallenge(bYesButton);
						break;
					// This dismisses the Declined, Withdrawn and Expired prompts behind their
					// "okay" button; states not listed in either switch ignore clicks.
					default:
						MatchManager.DismissReadyState();
						break;
				}
				break;
		}
	}
}
