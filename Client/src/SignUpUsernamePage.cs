/*
 * Creates a new account from a username and two password fields. Each field has its own validator.
 * The username uses the shared validator and then a server UserExists check, where an existing
 * name counts as taken, and the passwords are checked for length and for matching. The sign-up
 * button calls AuthenticationManager.AttemptRegistration only when all three fields are Valid and
 * otherwise turns each Blank field into an error. In ArmyManagement it also shows a processing
 * overlay that blocks clicks until a UserAuth reply or a socket close. The login button pushes
 * SignUpLoginPage.
 */
using UnityEngine;

using TickApi;

public class SignUpUsernamePage : OverlayPage
{
	const string kPrefabPath = "UI/Overlays/SignUp/SignUpUsernamePage";

	// Inspector
	[SerializeField] TextField _usernameInput;
	[SerializeField] UILabel _usernameErrorLabel;
	[SerializeField] TextField _passwordInput;
	[SerializeField] UILabel _passwordErrorLabel;
	[SerializeField] TextField _passwordRepeatInput;
	[SerializeField] UILabel _passwordRepeatErrorLabel;
	[SerializeField] GameObject _signUpButton;
	[SerializeField] GameObject _loginButton;

	// Processing popup
	GameObject _loadingSpinner;

	// State
	Overlay _processingOverlay;

	public static SignUpUsernamePage Create()
	{
		var prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		SignUpUsernamePage ret = (GameObject.Instantiate(prefab) as GameObject)
			.GetComponent<SignUpUsernamePage>();
		return ret;
	}

	protected virtual void Start()
	{
		_usernameInput.TextFieldValidator = delegate(string text)
				{
					return Utility.UsernameValidator(text, _usernameErrorLabel);
				};

		_passwordInput.TextFieldValidator = PasswordValidator;
		_passwordRepeatInput.TextFieldValidator = PasswordRepeatValidator;

		_usernameErrorLabel.gameObject.SetActive(false);
		_passwordErrorLabel.gameObject.SetActive(false);
		_passwordRepeatErrorLabel.gameObject.SetActive(false);

		UIEventListener.Get(_signUpButton).onClick += HandleButtonClicked;
		UIEventListener.Get(_loginButton).onClick += HandleButtonClicked;

		GameSocket.FrameReceived += HandleFrameReceived;
		GameSocket.SocketOpened += HandleSocketOpened;
		GameSocket.SocketClosed += HandleSocketClosed;
		Analytics.SendEvent("Reg: Create Account");
	}

	protected virtual void Update()
	{
		_usernameErrorLabel.gameObject.SetActive(_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Invalid);
		_passwordErrorLabel.gameObject.SetActive(_passwordInput.ThisValidationStatus == TextField.ValidationStatus.Invalid);
		_passwordRepeatErrorLabel.gameObject.SetActive(_passwordRepeatInput.ThisValidationStatus == TextField.ValidationStatus.Invalid);
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_signUpButton).onClick -= HandleButtonClicked;
		UIEventListener.Get(_loginButton).onClick -= HandleButtonClicked;

		GameSocket.FrameReceived -= HandleFrameReceived;
		GameSocket.SocketOpened -= HandleSocketOpened;
		GameSocket.SocketClosed -= HandleSocketClosed;
	}

	/// <summary>
	/// Sends the UserExists check for the current text when the socket opens while the username
	/// field is Waiting.
	/// </summary>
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
	/// Releases the click lock if the connection closes before the registration reply arrives.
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

		if (clickedObject == _signUpButton)
			{
				// A field that is Waiting for the server check is not Valid, so clicking during
				// the check sends nothing.
				if (_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Valid &&
						_passwordInput.ThisValidationStatus == TextField.ValidationStatus.Valid &&
						_passwordRepeatInput.ThisValidationStatus == TextField.ValidationStatus.Valid)
				{
					AuthenticationManager.AttemptRegistration(_usernameInput.text, _passwordInput.text);

					if (SceneManager.CurrentScene == SceneManager.Scene.ArmyManagement)
					{
						_processingOverlay = OverlayManager.CreateStandalone(
								LockedOverlay.Create(),
								ProcessingOverlayPage.Create(_processingPosition),
								-8f
						);
					}
				}
				else
				{
					// The three checks are independent, so several blank fields are flagged and
					// logged in one click; fields that are already Invalid keep their current
					// message.
					if (_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Blank)
					{
						_usernameInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
						_usernameErrorLabel.SetFormat("error_username_blank");
						Analytics.SendEvent("Reg: Username Blank");
					}

					if (_passwordInput.ThisValidationStatus == TextField.ValidationStatus.Blank)
					{
						_passwordInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
						_passwordErrorLabel.SetFormat("error_password_blank");
						Analytics.SendEvent("Reg: Password Blank");
					}

					if (_passwordRepeatInput.ThisValidationStatus == TextField.ValidationStatus.Blank)
					{
						_passwordRepeatInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
						_passwordRepeatErrorLabel.SetFormat("error_retype_password_blank");
						Analytics.SendEvent("Reg: Password Verify Blank");
					}
				}
			}
			else if (clickedObject == _loginButton)
			{
				Analytics.SendEvent("Reg: Sign In");
				ParentOverlay.PushPage(SignUpLoginPage.Create());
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
				// A reply is applied only while the field is still Waiting and only for the
				// current text, so answers for earlier text are dropped.
				if (_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Waiting &&
						frame.MmppUser.UserExists.Username == _usernameInput.text)
				{
					// The result is read the opposite way from the login and forgot pages: an
					// existing user means the name is unavailable.
					if (frame.MmppUser.UserExists.Result)
					{
						_usernameInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
						_usernameErrorLabel.SetFormat("error_username_taken");
						Analytics.SendEvent("Reg: Username Taken");
					}
					else
					{
						_usernameInput.ThisValidationStatus = TextField.ValidationStatus.Valid;
					}
				}
			}
			break;
		case MmppUserResponse.ResponseEnum.UserAuth:
			{
				// Cleared on every UserAuth reply so the page accepts clicks again.
				if (_processingOverlay != null)
				{
					_processingOverlay.Close();
					_processingOverlay = null;
				}

				if (!frame.MmppUser.UserAuth.Result)
				{
					_usernameInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
					_usernameErrorLabel.SetFormat("error_username_taken");
				}
			}
			break;
		}
	}

	/// <summary>
	/// Rechecks the repeat field first, so its match status is refreshed whenever the password is
	/// validated.
	/// </summary>
	TextField.ValidationStatus PasswordValidator(string text)
	{
		_passwordRepeatInput.Revalidate();

		// Fewer than five characters fails, so "abcd" is Invalid and "abcde" is Valid; each short
		// attempt is also reported to Analytics.
		if (text.Length < 5)
		{
			_passwordErrorLabel.SetFormat("error_password_too_short");
			Analytics.SendEvent("Reg: Password Too Short");
			return TextField.ValidationStatus.Invalid;
		}
		else
		{
			return TextField.ValidationStatus.Valid;
		}
	}

	/// <summary>
	/// Compares against the password field's current text with exact, case-sensitive string
	/// equality.
	/// </summary>
	TextField.ValidationStatus PasswordRepeatValidator(string text)
	{
		// Validation
		if (text == _passwordInput.text)
		{
			return TextField.ValidationStatus.Valid;
		}
		else
		{
			_passwordRepeatErrorLabel.SetFormat("error_retype_password_mismatch");
			Analytics.SendEvent("Reg: Password Mismatch");
			return TextField.ValidationStatus.Invalid;
		}
	}

	/// <summary>
	/// Uses the same placement rule as the login page. On mobile the spinner sits midway between
	/// the two buttons, e.g. y -60 and -140 give -100; otherwise it goes 80 units below the login
	/// button.
	/// </summary>
	Vector3 _processingPosition
	{
		get
		{
			if (UI.IsForMobile)
			{
				return new Vector3(0, (_signUpButton.transform.localPosition.y + _loginButton.transform.localPosition.y) / 2, 0);
			}
			else
			{
				return new Vector3(0, _loginButton.transform.localPosition.y - 80, 0);
			}
		}
	}
}
