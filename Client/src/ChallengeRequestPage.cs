/*
 * Lets the player type a username and either challenge that player or accept a challenge already
 * received from them. Start hooks the confirm button, socket frames and authentication changes,
 * and OnDestroy removes the same three handlers. A username left Waiting gets a UserExists request
 * once authentication arrives, and the matching reply sets the field Valid or Invalid. A
 * matchmaker reply to a challenge request either pops the overlay or marks the field Invalid with
 * an error message.
 */
using System.Collections.Generic;
using TickApi;
using UnityEngine;

/// ChallengeRequestPage allows users to send challenges and hides other online elements.
public class ChallengeRequestPage : OverlayPage
{
	private const string kPrefabPath = "UI/Overlays/Challenge/ChallengeRequestPage";

	[SerializeField] private TextField _usernameInput;
	[SerializeField] private UILabel _usernameErrorLabel;
	[SerializeField] private GameObject _confirmButton;

	public static ChallengeRequestPage Create()
	{
		GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		ChallengeRequestPage page = (Instantiate(prefab) as GameObject).GetComponent<ChallengeRequestPage>();
		return page;
	}
	
	protected virtual void Start()
	{
		// Validation goes to the shared username validator, which is also handed the error label;
		// the label starts hidden and Update decides its visibility.
		_usernameInput.TextFieldValidator = text => Utility.UsernameValidator(text, _usernameErrorLabel);
		_usernameErrorLabel.gameObject.SetActive(false);
		UIEventListener.Get(_confirmButton).onClick += HandleButtonClicked;
		GameSocket.FrameReceived += HandleFrameReceived;
		AuthenticationManager.AuthenticationChanged += HandleAuthenticationChanged;
		
		Dictionary<string, object> eventData = new Dictionary<string, object>();
		eventData["challenge_type"] = "challenge";
		Analytics.SendEvent("Challenge", eventData);
	}
	
	protected virtual void Update()
	{
		// Polled every frame, so the label is visible exactly while the status is Invalid,
		// whichever handler set that status.
		_usernameErrorLabel.gameObject.SetActive(
			_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Invalid);
	}
	
	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_confirmButton).onClick -= HandleButtonClicked;
		GameSocket.FrameReceived -= HandleFrameReceived;
		AuthenticationManager.AuthenticationChanged -= HandleAuthenticationChanged;
	}

    private void HandleAuthenticationChanged(bool isAuthenticated)
	{
		// Only a field still Waiting is checked; HandleFrameReceived matches the reply back by
		// username.
		if (isAuthenticated && _usernameInput.ThisValidationStatus == TextField.ValidationStatus.Waiting)
		{
			ServerInbound request = RequestFactory.CreateUserRequest(MmppUser.FunctionEnum.UserExists);
			request.MmppUser.UserExists.Username = _usernameInput.text;
			GameSocket.Send(request);
		}
	}

    private void HandleButtonClicked(GameObject clickedObject)
    {
		// Clicks are ignored unless this page is active.
		if (!IsActive)
		{
			return;
		}
		
		if (clickedObject == _confirmButton)
		{
			// If the username is same as self we should quit immediately
			if (_usernameInput.text.ToLower() == Preferences.Username.ToLower())
			{
				// Both sides are lowercased, so "BOB" is rejected as self when the saved name is
				// "bob", with no request sent.
				_usernameInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
				_usernameErrorLabel.SetFormat("error_challenge_self");
			}
			else if (MatchManager.ReadyState == MatchManager.ReadyStateEnum.ReceivedChallenge &&
					 MatchManager.ChallengeOpponent.Username != null &&
					 _usernameInput.text.ToLower() == MatchManager.ChallengeOpponent.Username.ToLower())
			{
				// We can accept the challenge since the input is valid
				MatchManager.RespondToChallenge(true);
				// Accepting closes the overlay at once rather than waiting for a reply frame on
				// this page.
				ParentOverlay.Close();
			}
			else
			{
				// Any other name starts a new challenge; a RequestChallenge frame, handled below,
				// then pops the overlay or shows an error.
				MatchManager.EnterChallengeGame(_usernameInput.text, MatchManager.PvpType.Challenge);
			}
		}
    }
    
	private void HandleFrameReceived(ServerOutbound frame)
	{
		if (!IsActive)
		{
			return;
		}
		
		switch (frame.ApiModule)
		{
		case ServerOutbound.ApiModuleEnum.MmppUser:
			MmppUserResponse.ResponseEnum mmppResponse = frame.MmppUser.Response;
			switch (mmppResponse)
			{
			case MmppUserResponse.ResponseEnum.UserExists:
				// A reply for a username other than the text now in the field is dropped, so only
				// the current text's reply changes its status.
				if (_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Waiting
				    && frame.MmppUser.UserExists.Username == _usernameInput.text)
				{
					if (frame.MmppUser.UserExists.Result)
					{
						_usernameInput.ThisValidationStatus = TextField.ValidationStatus.Valid;
					}
					else
					{
						_usernameInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
						_usernameErrorLabel.SetFormat("error_username_doesnt_exist");
					}
				}
				break;
			}
			break;
		case ServerOutbound.ApiModuleEnum.TickMatchmaker:
			TickMatchmakerResponse.ResponseEnum matchmakingResponse = frame.TickMatchmaker.Response;
			switch (matchmakingResponse)
			{
			case TickMatchmakerResponse.ResponseEnum.RequestChallenge:
				if (frame.TickMatchmaker.RequestChallenge.Result)
				{
					// Success pops the whole overlay, not just this page.
					OverlayManager.PopOverlay();
				}
				else
				{
					// Every failure marks the field Invalid so Update shows the label; InvalidArmy
					// shows its own display instead of a message, and unlisted errors get a
					// generic one.
					_usernameInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
					switch (frame.TickMatchmaker.RequestChallenge.Error)
					{
					case RequestChallengeResponse.ErrorEnum.BadUsername:
						_usernameErrorLabel.SetFormat("error_challenge_bad_username", _usernameInput.text);
						break;
					case RequestChallengeResponse.ErrorEnum.PendingChallenge:
						_usernameErrorLabel.SetFormat("error_challenge_pending_challenge", _usernameInput.text);
						break;
					case RequestChallengeResponse.ErrorEnum.InGame:
						_usernameErrorLabel.SetFormat("error_challenge_in_game", _usernameInput.text);
						break;
					case RequestChallengeResponse.ErrorEnum.Offline:
					{
						_usernameErrorLabel.SetFormat("error_challenge_offline", _usernameInput.text);
						break;
					}
					case RequestChallengeResponse.ErrorEnum.InQueue:
						_usernameErrorLabel.SetFormat("error_challenge_in_queue", _usernameInput.text);
						break;
					case RequestChallengeResponse.ErrorEnum.Blocked:
						_usernameErrorLabel.SetFormat("error_challenge_blocked", _usernameInput.text);
						break;
					case RequestChallengeResponse.ErrorEnum.InvalidArmy:
						MatchManager.ShowInvalidArmy();
						break;
					default:
						_usernameErrorLabel.SetFormat("error_challenge_error");
						break;
					}
				}
				break;
			}
			break;
		}
	}
}
