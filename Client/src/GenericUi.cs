/*
 * Adds a generic button prefab under parent with the given label, and scales its sliced background
 * and box collider to width by height so the clickable area matches the drawn button.
 */
using UnityEngine;

public class GenericUi
{
	public static GameObject CreateButton(GameObject parent, string text, float width, float height)
	{
		var buttonTemplate = Resources.Load("UI/Generic/GenericButton") as GameObject;
		var buttonObject = NGUITools.AddChild(parent, buttonTemplate);
		buttonObject.GetComponentInChildren<UILabel>().text = text;

		var background = buttonObject.GetComponentInChildren<UISlicedSprite>();
		background.transform.localScale = new Vector3(width, height, 1f);

		// fix up the colliders.
		var collider = buttonObject.GetComponent<BoxCollider>();
		collider.size = new Vector3(width, height, 0.0f);
		// Moves the collider center to z of -1 and keeps its x and y.
		collider.center = Vector3Utility.ModifyZ(collider.center, -1.0f);

		return buttonObject;
	}
}
