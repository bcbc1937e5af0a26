/*
 * Signs an existing user in. Start activates the game socket and subscribes to button and socket
 * events. The username must pass the shared validator and a server UserExists check before the
 * login button calls AuthenticationManager.AttemptAuthentication. In the ArmyManagement scene a
 * standalone processing overlay is shown while the request is pending, and _processingOverlay also
 * acts as a busy flag that blocks further clicks until a UserAuth reply or a socket close clears
 * it. A failed UserAuth marks the password field invalid, and the forgot button pushes
 * SignUpForgotPage.
 */
using UnityEngine;

using TickApi;

public class SignUpLoginPage : OverlayPage
{
	const string kPrefabPath = "UI/Overlays/SignUp/SignUpLoginPage";

	// Inspector
	[SerializeField] TextField _usernameInput;
	[SerializeField] UILabel _usernameErrorLabel;
	[SerializeField] TextField _passwordInput;
	[SerializeField] UILabel _passwordErrorLabel;
	[SerializeField] GameObject _loginButton;
	[SerializeField] GameObject _forgotButton;

	// State
	Overlay _processingOverlay;

	public static SignUpLoginPage Create()
	{
		var prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		SignUpLoginPage ret = (GameObject.Instantiate(prefab) as GameObject)
			.GetComponent<SignUpLoginPage>();
		return ret;
	}

	protected virtual void Start()
	{
		GameSocket.Activate();

		_usernameInput.TextFieldValidator = delegate(string text)
				{
					// Same validation as Username page
					return Utility.UsernameValidator(text, _usernameErrorLabel);
				};
		_usernameErrorLabel.gameObject.SetActive(false);

		_passwordErrorLabel.gameObject.SetActive(false);

		UIEventListener.Get(_loginButton).onClick += HandleButtonClicked;
		UIEventListener.Get(_forgotButton).onClick += HandleButtonClicked;

		GameSocket.FrameReceived += HandleFrameReceived;
		GameSocket.SocketOpened += HandleSocketOpened;
		GameSocket.SocketClosed += HandleSocketClosed;
	}

	protected virtual void Update()
	{
		_usernameErrorLabel.gameObject.SetActive(_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Invalid);
		_passwordErrorLabel.gameObject.SetActive(_passwordInput.ThisValidationStatus == TextField.ValidationStatus.Invalid);
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_loginButton).onClick -= HandleButtonClicked;
		UIEventListener.Get(_forgotButton).onClick -= HandleButtonClicked;

		GameSocket.FrameReceived -= HandleFrameReceived;
		GameSocket.SocketOpened -= HandleSocketOpened;
		GameSocket.SocketClosed -= HandleSocketClosed;

		// Undoes the Activate in Start only when the user is still unauthenticated and the main
		// game is a tutorial; otherwise the socket stays active after the page closes.
		if (!AuthenticationManager.IsAuthenticated &&
				SceneManager.MainGameInfo != null && SceneManager.MainGameInfo.IsTutorial)
		{
			GameSocket.Deactivate();
		}
	}

	void HandleSocketOpened()
	{
		if (_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Waiting)
		{
			ServerInbound request = RequestFactory.CreateUserRequest(MmppUser.FunctionEnum.UserExists);
			request.MmppUser.UserExists.Username = _usernameInput.text;
			GameSocket.Send(request);
		}
	}

	/// <summary>
	/// Closing the overlay here keeps the page from staying locked when the connection drops before
	/// a UserAuth reply arrives.
	/// </summary>
	void HandleSocketClosed(string reason, bool intentional)
	{
		if (_processingOverlay != null)
		{
			_processingOverlay.Close();
			_processingOverlay = null;
		}
	}

	void HandleButtonClicked(GameObject clickedObject)
	{
		if (!IsActive || _processingOverlay != null)
		{
			return;
		}

		if (clickedObject == _loginButton)
		{
			// Waiting or Invalid usernames send nothing; only a Blank field gets an explicit
			// error.
			if (_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Valid)
			{
				AuthenticationManager.AttemptAuthentication(_usernameInput.text, _passwordInput.text);

				if (SceneManager.CurrentScene == SceneManager.Scene.ArmyManagement)
				{
					_processingOverlay = OverlayManager.CreateStandalone(
							LockedOverlay.Create(),
							ProcessingOverlayPage.Create(_processingPosition),
							-8f
					);
				}

			}
			else if (_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Blank)
			{
				_usernameInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
				_usernameErrorLabel.SetFormat("error_username_blank");
			}
		}
		else if (clickedObject == _forgotButton)
		{
			ParentOverlay.PushPage(SignUpForgotPage.Create());
		}
	}

	void HandleFrameReceived(ServerOutbound frame)
	{
		if (!IsActive)
		{
			return;
		}

		if (frame.ApiModule != ServerOutbound.ApiModuleEnum.MmppUser)
		{
			return;
		}

		MmppUserResponse.ResponseEnum responseEnum = frame.MmppUser.Response;
		switch (responseEnum)
		{
		case MmppUserResponse.ResponseEnum.UserExists:
			{
				// Replies for a username other than the current text, or replies that arrive after
				// the field has left Waiting, are ignored.
				if (_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Waiting &&
						frame.MmppUser.UserExists.Username == _usernameInput.text)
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
			}
			break;
		case MmppUserResponse.ResponseEnum.UserAuth:
			{
				// Cleared on every UserAuth reply, success or failure, so clicks are accepted
				// again.
				if (_processingOverlay != null)
				{
					_processingOverlay.Close();
					_processingOverlay = null;
				}

				if (!frame.MmppUser.UserAuth.Result)
				{
					_passwordInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
					_passwordErrorLabel.SetFormat("error_password_incorrect");

					Analytics.SendEvent("Reg: Sign In Fail");
				}
			}
			break;
		}
	}

	/// <summary>
	/// Places the spinner between the two buttons on mobile, e.g. login y -100 and forgot y -200
	/// give y -150. Elsewhere it goes 80 units below the forgot button, so forgot y -200 gives
	/// -280.
	/// </summary>
	Vector3 _processingPosition
	{
		get
		{
			if (UI.IsForMobile)
			{
				return new Vector3(0, (_loginButton.transform.localPosition.y + _forgotButton.transform.localPosition.y) / 2, 0);
			}
			else
			{
				return new Vector3(0, _forgotButton.transform.localPosition.y - 80, 0);
			}
		}
	}
}
