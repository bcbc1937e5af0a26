/*
 * Tells the user that a verification email was sent to the address in Preferences.Email and offers
 * a resend button that pops back to the email page; once the email is validated, it closes its
 * overlay and opens the player profile overlay.
 */
using UnityEngine;

public class ProfileValidatingPage : OverlayPage
{
	private const string kPrefabPath = "UI/Overlays/Profile/ProfileValidatingPage";

	[SerializeField]
	private UILabel _messageLabel;

	[SerializeField]
	private GameObject _resendButton;

	public static ProfileValidatingPage Create()
	{
		GameObject original = Resources.Load(UI.PathByScreen("UI/Overlays/Profile/ProfileValidatingPage")) as GameObject;
		ProfileValidatingPage component = (Object.Instantiate(original) as GameObject).GetComponent<ProfileValidatingPage>();
		return component;
	}

	protected virtual void Start()
	{
		UIEventListener.Get(_resendButton).onClick += HandleButtonClicked;
		Preferences.EmailValidatedChanged += HandleEmailValidatedChanged;
		// Preferences.Email is set by ProfileEmailPage just before it pushes this page.
		_messageLabel.SetFormat("profile_page_email_sent", Preferences.Email);
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_resendButton).onClick -= HandleButtonClicked;
		Preferences.EmailValidatedChanged -= HandleEmailValidatedChanged;
	}

	private void HandleEmailValidatedChanged(bool validated)
	{
		if (validated)
		{
			ParentOverlay.Close();
			// Same follow-up as in ProfileEmailPage, which may also be alive underneath this page
			// but reacts to the event only while it is active.
			OverlayManager.PushOverlay(BlankOverlay.Create(), PlayerProfileOverlayPage.Create(), -4.5f);
		}
	}

	private void HandleButtonClicked(GameObject clickedObject)
	{
		// Resend sends nothing itself; popping destroys this page and reactivates
		// ProfileEmailPage, where the address is confirmed again.
		if (IsActive && clickedObject == _resendButton)
		{
			ParentOverlay.PopPage();
		}
	}
}
