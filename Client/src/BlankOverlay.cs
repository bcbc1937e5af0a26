/*
 * Loads the screen-specific blank overlay prefab, instantiates it and returns its Overlay
 * component.
 */
using UnityEngine;

public class BlankOverlay
{
	private const string kPrefabPath = "UI/Overlays/BlankOverlay";
	
	public static Overlay Create()
	{
		GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		Overlay overlay = (Object.Instantiate(prefab) as GameObject).GetComponent<Overlay>();
		return overlay;
	}
}
