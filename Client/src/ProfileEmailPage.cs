/*
 * Collects an email address, checks its format through the text field's validator and, on confirm,
 * asks AuthenticationManager to verify it. The server's EmailVerify reply either stores the
 * address and pushes ProfileValidatingPage, or marks the field invalid as already in use. When the
 * email becomes validated while this page is active, its overlay closes and the player profile
 * overlay is pushed. Every handler ignores input while the page is inactive, such as when the
 * validating page covers it.
 */
using UnityEngine;

public class ProfileEmailPage : OverlayPage
{
	private const string kPrefabPath = "UI/Overlays/Profile/ProfileEmailPage";

	[SerializeField]
	private TextField _emailInput;

	[SerializeField]
	private UILabel _emailErrorLabel;

	[SerializeField]
	private UILabel _messageLabel;

	[SerializeField]
	private GameObject _confirmButton;

	public static ProfileEmailPage Create()
	{
		GameObject original = Resources.Load(UI.PathByScreen("UI/Overlays/Profile/ProfileEmailPage")) as GameObject;
		ProfileEmailPage component = (Object.Instantiate(original) as GameObject).GetComponent<ProfileEmailPage>();
		return component;
	}

	protected virtual void Start()
	{
		_emailInput.TextFieldValidator = EmailValidator;
		_emailErrorLabel.gameObject.SetActive(false);
		UIEventListener.Get(_confirmButton).onClick += HandleButtonClicked;
		Preferences.EmailValidatedChanged += HandleEmailValidatedChanged;
		GameSocket.FrameReceived += HandleFrameReceived;
		Analytics.SendEvent("Email: Collect");
	}

	protected virtual void Update()
	{
		// The validator only sets the error text; this line shows or hides the label each frame
		// based on the current status.
		_emailErrorLabel.gameObject.SetActive(_emailInput.ThisValidationStatus == TextField.ValidationStatus.Invalid);
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_confirmButton).onClick -= HandleButtonClicked;
		Preferences.EmailValidatedChanged -= HandleEmailValidatedChanged;
		// The Preferences and GameSocket events are static, so unsubscribing here keeps them from
		// calling into a destroyed page.
		GameSocket.FrameReceived -= HandleFrameReceived;
	}

	private TextField.ValidationStatus EmailValidator(string text)
	{
		if (Utility.IsEmailFormat(text))
		{
			return TextField.ValidationStatus.Valid;
		}
		_emailErrorLabel.SetFormat("error_email_invalid");
		return TextField.ValidationStatus.Invalid;
	}

	private void HandleEmailValidatedChanged(bool validated)
	{
		if (validated && IsActive)
		{
			ParentOverlay.Close();
			OverlayManager.PushOverlay(BlankOverlay.Create(), PlayerProfileOverlayPage.Create(), -4.5f);
		}
	}

	private void HandleButtonClicked(GameObject clickedObject)
	{
		if (!IsActive)
		{
			return;
		}
		if (clickedObject == _confirmButton)
		{
			if (_emailInput.ThisValidationStatus == TextField.ValidationStatus.Valid)
			{
				AuthenticationManager.AttemptEmailValidation(_emailInput.text);
			}
		}
	}

	private void HandleFrameReceived(TickApi.ServerOutbound frame)
	{
		// Frames for other modules, and MmppUser responses other than EmailVerify, are ignored.
		if (!IsActive || frame.ApiModule != TickApi.ServerOutbound.ApiModuleEnum.MmppUser)
		{
			return;
		}
		switch (frame.MmppUser.Response)
		{
		case TickApi.MmppUserResponse.ResponseEnum.EmailVerify:
			if (frame.MmppUser.EmailVerify.Result)
			{
				Preferences.Email = _emailInput.text;
				ParentOverlay.PushPage(ProfileValidatingPage.Create());
				Analytics.SendEvent("Email: Collect Success");
			}
			else
			{
				_emailInput.ThisValidationStatus = TextField.ValidationStatus.Invalid;
				_emailErrorLabel.SetFormat("error_email_in_use");
				Analytics.SendEvent("Email: Collect Fail");
			}
			break;
		}
	}
}
