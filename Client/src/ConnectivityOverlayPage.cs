/*
 * Loads the screen-specific reconnect prefab chosen by UI.PathByScreen, instantiates a copy and
 * returns its ConnectivityOverlayPage component so it can be pushed onto an overlay.
 */
using UnityEngine;

public class ConnectivityOverlayPage : OverlayPage
{
	private const string kPrefabPath = "UI/Overlays/Reconnect/ConnectivityOverlayPage";

	public static ConnectivityOverlayPage Create()
	{
		GameObject original = Resources.Load(UI.PathByScreen("UI/Overlays/Reconnect/ConnectivityOverlayPage")) as GameObject;
		ConnectivityOverlayPage component = (Object.Instantiate(original) as GameObject).GetComponent<ConnectivityOverlayPage>();
		return component;
	}
}
