/*
 * Overlay that hosts the sign-up pages. It never shows a close button and hides the back button on
 * the email and validating pages.
 */
using UnityEngine;

public class SignUpOverlay : Overlay
{
	const string kPrefabPath = "UI/Overlays/SignUp/SignUpOverlay";

	public static SignUpOverlay Create()
	{
		var prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		SignUpOverlay ret = (GameObject.Instantiate(prefab) as GameObject)
			.GetComponent<SignUpOverlay>();
		return ret;
	}

	public override bool ShouldShowCloseButton()
	{
		return false;
	}

	/// <summary>
	/// Other pages fall back to the base Overlay rule.
	/// </summary>
	public override bool ShouldShowBackButton()
	{
		OverlayPage curPage = PeekPage();
		if ((curPage is SignUpEmailPage) || (curPage is SignUpValidatingPage))
		{
			return false;
		}

		return base.ShouldShowBackButton();
	}
}
