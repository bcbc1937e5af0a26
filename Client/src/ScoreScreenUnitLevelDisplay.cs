/*
 * Shows one army slot's unit on the score screen and opens overlay pages for it. Both click paths
 * find the unit the same way: the serialized slot goes through the preferences' active army index
 * and is matched against the grid's units. Each path then pushes a page onto the open overlay, or
 * starts a new unit-detail overlay when none is open.
 */
using System;
using UnityEngine;

public class ScoreScreenUnitLevelDisplay : UnitLevelDisplay
{
	[SerializeField]
	private int _slot;
	
	[SerializeField]
	private GameObject _viewButton;
	
	public GameObject ViewButton { get { return _viewButton; } }
	
	protected override void Start()
	{
		base.Start();
		
		// Subscribed after the base setup and removed in OnDestroy before the base teardown, so
		// the handler does not outlive this component.
		UIEventListener.Get(_viewButton).onClick += HandleButtonClicked;
	}
	
	protected override void OnDestroy()
	{
		UIEventListener.Get(_viewButton).onClick -= HandleButtonClicked;
		
		base.OnDestroy();
	}
	
	/// <summary>
	/// Clicking the display itself opens the level page, built from the unit's current XP. When no
	/// grid unit matches the slot, nothing happens.
	/// </summary>
	private void OnClick()
    {
        Unit unit = TileGrid.Instance.Units.Find(u => u.Index == Preferences.GetActiveArmyIndex(_slot));
        if (unit == null)
        {
            return;
        }

        UnitLevelOverlayPage page = UnitLevelOverlayPage.Create(unit.ClientStats, (int)unit.ServerUnit.Xp);
        if (OverlayManager.OverlayCount() == 0)
        {
            UnitDetailOverlay overlay = UnitDetailOverlay.Create(unit.ClientStats);
            OverlayManager.PushOverlay(overlay, page);
        }
        else
        {
            OverlayManager.PeekOverlay().PushPage(page);
        }

        Analytics.SendEvent("Champ: Level");
    }

	private void HandleButtonClicked(GameObject clickedObject)
	{
		if (clickedObject == _viewButton)
		{
			Unit unit = TileGrid.Instance.Units.Find(u => u.Index == Preferences.GetActiveArmyIndex(_slot));
			if (unit == null)
			{
                return;
			}
            ArmyManagementInventoryManager.Instance.SelectedUnit = unit;

			UnitDetailPage page = UnitDetailPage.Create(
				unit,
				UnitDetailPage.StateEnum.Owned,
				UnitDetailSidebar.TabIndex.Overview);
            if (OverlayManager.OverlayCount() == 0)
            {
                UnitDetailOverlay overlay = UnitDetailOverlay.Create(unit.ClientStats);
                OverlayManager.PushOverlay(overlay, page);
            }
            else
            {
                OverlayManager.PeekOverlay().PushPage(page);
            }

		}
	}
}
