/*
 * Loads a prefab from Resources and adds it as a child of the UI camera. Returns null when there
 * is no camera.
 */
using UnityEngine;

public class Prompt {

	public static GameObject CreateSpecific(string prefabPath) {
		UICamera uicam = UI.UICamera;
		if (uicam == null) {
			Debug.LogWarning("No UI camera found for prompt creation");
			return null;
		}

		GameObject prefab = Resources.Load(prefabPath) as GameObject;
		GameObject newPrompt = NGUITools.AddChild(uicam.gameObject, prefab);
		return newPrompt;
	}

}
