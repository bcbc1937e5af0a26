/*
 * Confirmation page shown after a password reset request succeeds, with one button that leads back
 * to signing in.
 */
using UnityEngine;

public class SignUpRecoveringPage : OverlayPage
{
	const string kPrefabPath = "UI/Overlays/SignUp/SignUpRecoveringPage";

	// Inspector
	[SerializeField] GameObject _backToLoginButton;

	public static SignUpRecoveringPage Create()
	{
		var prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		SignUpRecoveringPage ret = (GameObject.Instantiate(prefab) as GameObject)
			.GetComponent<SignUpRecoveringPage>();
		return ret;
	}

	protected virtual void Start()
	{
		UIEventListener.Get(_backToLoginButton).onClick += HandleButtonClicked;
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_backToLoginButton).onClick -= HandleButtonClicked;
	}

	void HandleButtonClicked(GameObject clickedObject)
	{
		if (!IsActive)
		{
			return;
		}

		if (clickedObject == _backToLoginButton)
		{
			// Two pops remove this page and the SignUpForgotPage beneath it, which in the shown
			// flow leaves the login page on top.
			ParentOverlay.PopPage();
			ParentOverlay.PopPage();
		}
	}
}
