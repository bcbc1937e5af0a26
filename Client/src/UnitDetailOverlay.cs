/*
 * Builds a unit detail overlay from a prefab whose path depends on the screen, fills its image
 * with the given unit's stats, and shifts the title when a tutorial game is running. The back
 * button appears when this overlay has more than one page or another overlay is open beneath it.
 * Pressing back pops a page if it can, and otherwise pops the overlay. The close button is hidden
 * while game info is set, and pressing it pops every open overlay.
 */
using UnityEngine;

using UnityEngine.SmartLocalization;

using TickShared;

public class UnitDetailOverlay : Overlay
{
    private const string kPrefabPath = "UI/Overlays/UnitDetail/UnitDetailOverlay";
	private const float kTutorialPadding = 20;

    [SerializeField]
    private UnitImage _unitImage;

    public static UnitDetailOverlay Create(ClientUnitStats unitStats)
    {
        GameObject prefabGo = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
        GameObject go = GameObject.Instantiate(prefabGo) as GameObject;

        UnitDetailOverlay unitDetailOverlay = go.GetComponent<UnitDetailOverlay>();
        unitDetailOverlay._unitImage.ChangeToUnit(unitStats, UnitImage.Size.R2048x1536);

		// Outside a game MainGameInfo is null, so the title keeps its prefab position.
		if(SceneManager.MainGameInfo != null && SceneManager.MainGameInfo.IsTutorial)
		{
			unitDetailOverlay._titleLabel.transform.localPosition = unitDetailOverlay._titleLabel.transform.localPosition.ModifyX(kTutorialPadding);
		}
        
        return unitDetailOverlay;
    }
    
    public override bool ShouldShowBackButton()
    {
        // One page with two overlays open still shows back, because pressing it can return to the
        // overlay below.
        return (IsActive && (PageCount() > 1 || OverlayManager.OverlayCount() > 1));
    }
    
    public override bool ShouldShowCloseButton()
    {
        // Adds to the base rule, so close is hidden whenever MainGameInfo is set, even if the base
        // would show it.
        return base.ShouldShowCloseButton() && SceneManager.MainGameInfo == null;
    }
    
    protected override bool ShouldShowTint()
    {
        return false;
    }
    
    protected override void HandleBackButtonOnClick (GameObject backButton)
    {
        if(IsActive)
        {
            // Visibility is checked again so that a click is ignored whenever the button should
            // not be shown.
            if(ShouldShowBackButton() == true)
            {
                if(PageCount() > 1)
                {
                    // If we've traveled deep into the overlay, we should pop back a page first
                    PopPage();
                }
                else
                {
                    // Otherwise, we need to close the overlay overall
                    OverlayManager.PopOverlay();
                }
            }
        }
    }
    
    protected override void HandleCloseButtonOnClick(GameObject closeButton)
    {
        if(IsActive)
        {
            // Regardless of how many overlays we've got open, 
            // we want to close this one and everything else in sight. 
            if(ShouldShowCloseButton() == true)
            {
                OverlayManager.PopAllOverlays();
            }
        }
    }
}
