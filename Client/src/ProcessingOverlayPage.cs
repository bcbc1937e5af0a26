/*
 * Overlay page built from a screen-specific prefab that holds a ProcessingPopup; Start moves the
 * popup to the position given to Create, which defaults to the origin, and the page never asks for
 * a close button.
 */
using UnityEngine;

public class ProcessingOverlayPage : OverlayPage
{
	const string kPrefabPath = "UI/Overlays/SignUp/ProcessingOverlayPage";

	// Inspector
	[SerializeField] ProcessingPopup _processingPopup;

	Vector3 _processingPosition;

	public static ProcessingOverlayPage Create(Vector3 processingPosition = new Vector3())
	{
		var prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		ProcessingOverlayPage ret = (GameObject.Instantiate(prefab) as GameObject)
			.GetComponent<ProcessingOverlayPage>();
		ret._processingPosition = processingPosition;
		return ret;
	}

	protected virtual void Start()
	{
		_processingPopup.transform.localPosition = _processingPosition;
	}

	public virtual bool ShouldShowCloseButton()
	{
		return false;
	}
}
