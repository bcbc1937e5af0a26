/*
 * Builds an overlay from its prefab that never shows its back or close buttons, so Overlay.Update
 * fades both out and their click handlers do nothing.
 */
using UnityEngine;

public class LockedOverlay : Overlay
{
	private const string kPrefabPath = "UI/Overlays/Reconnect/LockedOverlay";

	public static LockedOverlay Create()
	{
		GameObject original = Resources.Load("UI/Overlays/Reconnect/LockedOverlay") as GameObject;
		LockedOverlay component = (Object.Instantiate(original) as GameObject).GetComponent<LockedOverlay>();
		return component;
	}

	public override bool ShouldShowCloseButton()
	{
		return false;
	}

	public override bool ShouldShowBackButton()
	{
		return false;
	}
}
