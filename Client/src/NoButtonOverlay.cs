using UnityEngine;

/// <summary>
/// This Overlay doesn't display back or close buttons. Overrides <see cref="Overlay.ShouldShowBackButton"/> and <see cref="Overlay.ShouldShowCloseButton"/>.
/// </summary>
public class NoButtonOverlay : Overlay
{
	private const string kPrefabPath = "UI/Overlays/NoButtonOverlay";
	
	public static NoButtonOverlay Create()
	{
		// This path is loaded without UI.PathByScreen, unlike the other overlays, so one prefab
		// serves every screen type.
		GameObject prefab = Resources.Load(kPrefabPath) as GameObject;
		NoButtonOverlay newOverlay = (Instantiate(prefab) as GameObject).GetComponent<NoButtonOverlay>();
		return newOverlay;
	}
	
	/// <summary>
	/// Both buttons are hidden, so the overlay must be closed by its page's own controls.
	/// </summary>
	public override bool ShouldShowBackButton ()
	{
		return false;
	}

	public override bool ShouldShowCloseButton()
    {
		return false;
	}
}
