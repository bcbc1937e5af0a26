/*
 * Final sign-up page, pushed after the email is accepted. Its done button calls
 * AuthenticationManager.FinishRegistration, and SignUpOverlay hides the back button while this
 * page is shown.
 */
using UnityEngine;

public class SignUpValidatingPage : OverlayPage
{
	const string kPrefabPath = "UI/Overlays/SignUp/SignUpValidatingPage";

	// Inspector
	[SerializeField] GameObject _doneButton;

	public static SignUpValidatingPage Create()
	{
		var prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		SignUpValidatingPage ret = (GameObject.Instantiate(prefab) as GameObject)
			.GetComponent<SignUpValidatingPage>();
		return ret;
	}

	protected virtual void Start()
	{
		UIEventListener.Get(_doneButton).onClick += HandleButtonClicked;
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_doneButton).onClick -= HandleButtonClicked;
	}

	/// <summary>
	/// Clicks are ignored while the page is not active, the same guard the other sign-up pages use.
	/// </summary>
	void HandleButtonClicked(GameObject clickedObject)
	{
		if (!IsActive)
		{
			return;
		}

		if (clickedObject == _doneButton)
		{
			AuthenticationManager.FinishRegistration();
		}
	}
}
