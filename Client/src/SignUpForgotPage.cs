/*
 * Asks for a username and requests a password reset for it. The username is checked locally with
 * the shared validator and then against the server with a UserExists request. The field becomes
 * Valid only when the server confirms the user exists, and only then does the confirm button call
 * AuthenticationManager.AttemptResetPassword. A successful ResetPassword reply pushes
 * SignUpRecoveringPage, while a failure maps the error code to a message and reports it to
 * Analytics.
 */
using UnityEngine;
using System.Collections.Generic;

using TickApi;

public class SignUpForgotPage : OverlayPage
{
	const string kPrefabPath = "UI/Overlays/SignUp/SignUpForgotPage";

	// Inspector
	[SerializeField] TextField _usernameInput;
	[SerializeField] UILabel _usernameErrorLabel;
	[SerializeField] UILabel _messageLabel;
	[SerializeField] GameObject _confirmButton;

	public static SignUpForgotPage Create()
	{
		var prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		SignUpForgotPage ret = (GameObject.Instantiate(prefab) as GameObject)
			.GetComponent<SignUpForgotPage>();
		return ret;
	}

	protected virtual void Start()
	{
		_usernameInput.TextFieldValidator = delegate(string text)
				{
					// Same validation as Username page
					return Utility.UsernameValidator(text, _usernameErrorLabel);
				};
		_usernameErrorLabel.gameObject.SetActive(false);

		UIEventListener.Get(_confirmButton).onClick += HandleButtonClicked;

		GameSocket.FrameReceived += HandleFrameReceived;
		GameSocket.SocketOpened += HandleSocketOpened;
		Analytics.SendEvent("Reg: Password Recover");
	}

	protected virtual void Update()
	{
		_usernameErrorLabel.gameObject.SetActive(_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Invalid);
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_confirmButton).onClick -= HandleButtonClicked;

		GameSocket.FrameReceived -= HandleFrameReceived;
		GameSocket.SocketOpened -= HandleSocketOpened;
	}

	/// <summary>
	/// Sends the UserExists check for the current text when the socket opens while the field is
	/// Waiting; the reply is handled in HandleFrameReceived.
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

	void HandleButtonClicked(GameObject clickedObject)
	{
		if (!IsActive)
		{
			return;
		}

		if (clickedObject == _confirmButton)
		{
			if (_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Valid)
			{
				AuthenticationManager.AttemptResetPassword(_usernameInput.text);
			}
		}
	}

	void HandleFrameReceived(ServerOutbound frame)
	{
		if (!IsActive)
		{
			return;
		}

		// As on the other pages, frames of other API modules are skipped.
		if (frame.ApiModule != ServerOutbound.ApiModuleEnum.MmppUser)
		{
			return;
		}
		MmppUserResponse.ResponseEnum responseEnum = frame.MmppUser.Response;
		switch (responseEnum)
		{
		case MmppUserResponse.ResponseEnum.UserExists:
			{
				// A reply is applied only while the field is Waiting and only if its username
				// equals the current text, so a late reply for text the user has since changed is
				// ignored.
				if (_usernameInput.ThisValidationStatus == TextField.ValidationStatus.Waiting &&
						frame.MmppUser.UserExists.Username == _usernameInput.text)
				{
					// Here an existing user is the good case, the opposite of the sign-up username
					// page.
					if (frame.MmppUser.UserExists.Result)
					{
						_usernameInput.ThisValidationStatus = TextField.ValidationStatus.Valid;
					}
					else
					{
						_usernameInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
						_usernameErrorLabel.SetFormat("error_reset_password_bad_user");
					}
				}
			}
			break;
		case MmppUserResponse.ResponseEnum.ResetPassword:
			{
				if (frame.MmppUser.ResetPassword.Result)
				{
					ParentOverlay.PushPage(SignUpRecoveringPage.Create());

					Analytics.SendEvent("Reg: Password Succeeded");
				}
				else
				{
					// Any failure marks the field Invalid, so Update shows the chosen message
					// below it.
					_usernameInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
					switch (frame.MmppUser.ResetPassword.Error)
					{
					case ResetPasswordResponse.ErrorEnum.BadEmail:
						_usernameErrorLabel.SetFormat("error_reset_password_bad_email");
						break;
					case ResetPasswordResponse.ErrorEnum.BadUser:
						_usernameErrorLabel.SetFormat("error_reset_password_bad_user");
						break;
					case ResetPasswordResponse.ErrorEnum.MaxAttempts:
						_usernameErrorLabel.SetFormat("error_reset_password_max_attempts");
						break;
					// Error codes not listed above get a generic message.
					default:
						_usernameErrorLabel.SetFormat("error_reset_password_error");
						break;
					}

					// The error code's enum name is sent as the analytics property, e.g.
					// MaxAttempts becomes the string "MaxAttempts".
					Dictionary<string, object> data = new Dictionary<string, object>();
					data["error"] = frame.MmppUser.ResetPassword.Error.ToString();
					Analytics.SendEvent("Reg: Password Recover Fail", data);
				}
			}
			break;
		}
	}
}
