/*
 * Adds a spinner popup prefab as a child of a given UI object at a local position, then turns its
 * sprite about the z axis every frame.
 */
using UnityEngine;

public class ProcessingPopup : MonoBehaviour
{
	const string kPopupPrefab = "UI/Overlays/StorePages/ProcessingPopup";

	// 1 rotation per second = 360 degrees per second
	const float kSpinnerSpeed = 360.0f;

	// Inspector
	[SerializeField] UISprite _spinner;

	public static ProcessingPopup AddProcessingPopupToUIAtPosition(GameObject parent, Vector2 localPosition)
	{
		var prefab = Resources.Load(kPopupPrefab) as GameObject;
		ProcessingPopup ret = NGUITools.AddChild(parent, prefab).GetComponent<ProcessingPopup>();
		ret.transform.localPosition = localPosition;
		return ret;
	}

	/// <summary>
	/// Scaling by Time.deltaTime keeps the turn rate independent of frame rate: at 60 fps each
	/// frame rotates the sprite by 6 degrees.
	/// </summary>
	protected void Update()
	{
		// The spinner will rotate counter-clockwise
		_spinner.transform.Rotate(0, 0, -Time.deltaTime * kSpinnerSpeed);
	}
}
