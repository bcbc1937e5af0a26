/*
 * Collects an email address during sign-up. The text field checks the format locally, the confirm
 * button passes the address to AuthenticationManager, and the server's EmailVerify reply either
 * saves it and advances to SignUpValidatingPage or marks the field invalid. Start subscribes to
 * button and socket events, and OnDestroy removes the same handlers so the page stops reacting
 * once destroyed. Update shows the error label whenever the field is Invalid, whichever path set
 * that status.
 */
using UnityEngine;

using TickApi;

public class SignUpEmailPage : OverlayPage
{
	const string kPrefabPath = "UI/Overlays/SignUp/SignUpEmailPage";

	// Inspector
	[SerializeField] TextField _emailInput;
	[SerializeField] UILabel _emailErrorLabel;
	[SerializeField] UILabel _messageLabel;
	[SerializeField] GameObject _confirmButton;

	public static SignUpEmailPage Create()
	{
		var prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		SignUpEmailPage ret = (GameObject.Instantiate(prefab) as GameObject)
			.GetComponent<SignUpEmailPage>();
		return ret;
	}

	protected virtual void Start()
	{
		_emailInput.TextFieldValidator = EmailValidator;
		_emailErrorLabel.gameObject.SetActive(false);

		UIEventListener.Get(_confirmButton).onClick += HandleButtonClicked;

		GameSocket.FrameReceived += HandleFrameReceived;

		Analytics.SendEvent("Email: Collect");
	}

	protected virtual void Update()
	{
		_emailErrorLabel.gameObject.SetActive(_emailInput.ThisValidationStatus == TextField.ValidationStatus.Invalid);
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_confirmButton).onClick -= HandleButtonClicked;

		GameSocket.FrameReceived -= HandleFrameReceived;
	}

	/// <summary>
	/// Sets the error text before returning Invalid, so the label already holds the right message
	/// when Update reveals it.
	/// </summary>
	TextField.ValidationStatus EmailValidator(string text)
	{
		if (Utility.IsEmailFormat(text))
		{
			return TextField.ValidationStatus.Valid;
		}
		else
		{
			_emailErrorLabel.SetFormat("error_email_invalid");
			return TextField.ValidationStatus.Invalid;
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
			// Blank or Invalid input does nothing here; no request is sent.
			if (_emailInput.ThisValidationStatus == TextField.ValidationStatus.Valid)
			{
				AuthenticationManager.AttemptEmailValidation(_emailInput.text);
			}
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
		case MmppUserResponse.ResponseEnum.EmailVerify:
			{
				if (frame.MmppUser.EmailVerify.Result)
				{
					// The stored address is the field's current text, not a value taken from the
					// reply.
					Preferences.Email = _emailInput.text;
					Preferences.SignUpEmailFinished = true;

					ParentOverlay.PushPage(SignUpValidatingPage.Create());

					Analytics.SendEvent("Email: Collect Success");
				}
				else
				{
					_emailInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
					_emailErrorLabel.SetFormat("error_email_in_use");

					Analytics.SendEvent("Email: Collect Fail");
				}
			}
			break;
		}
	}
}
