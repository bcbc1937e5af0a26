using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Side panel that shows the inventory manager's selected unit: its image, name, level, XP, gems,
/// tier and upgrade button. It also sends level-up requests and reports their results. Start
/// subscribes to selection changes, three click sources and the static socket frame event, and
/// OnDestroy removes the same handlers. HandleSelectedUnitChanged refreshes every widget. The click
/// and frame handlers read the manager's SelectedUnit rather than _selectedUnit.
/// </summary>
public class UnitPanel : MonoBehaviour
{
    [SerializeField]
    private UnitNameLabel _unitNameLabel;

    [SerializeField]
    private UnitImage _unitImage;

    [SerializeField]
    private GameObject _unitDisplay;

    [SerializeField]
    private GameObject _infoButton;

    [SerializeField]
    private GameObject _upgradeButton;

    [SerializeField]
    private UILabel _cannotUpgradeLabel;

    [SerializeField]
    private UnitLevelDisplay _levelDisplay;

    [SerializeField]
    private GemDisplay _gemDisplay;

    [SerializeField]
    private TierSprite _tierSprite;

    [SerializeField]
    private UILabel _levelLabel;

    /// <summary>
    /// Kept only to tell whether a selection notification repeats the current unit, which is
    /// treated as a refresh after a level up.
    /// </summary>
    private Unit _selectedUnit;

    protected virtual void Start()
    {
        // Called before subscribing so the panel starts in its empty state until a selection
        // arrives.
        HandleSelectedUnitChanged(null);
        if (ArmyManagementInventoryManager.Instance != null)
        {
            ArmyManagementInventoryManager.Instance.SelectedUnitChanged += HandleSelectedUnitChanged;
        }
        UIEventListener.Get(_upgradeButton).onClick += HandleUpgradeButtonClicked;
        UIEventListener.Get(_infoButton).onClick += HandleInfoButtonClicked;
        UIEventListener.Get(_gemDisplay.gameObject).onClick += HandleGemDisplayClicked;
        // GameSocket.FrameReceived is static, so this subscription would outlive the panel unless
        // OnDestroy removes it.
        GameSocket.FrameReceived += HandleFrameReceived;
    }

    protected virtual void OnDestroy()
    {
        if (ArmyManagementInventoryManager.Instance != null)
        {
            ArmyManagementInventoryManager.Instance.SelectedUnitChanged -= HandleSelectedUnitChanged;
        }
        UIEventListener.Get(_upgradeButton).onClick -= HandleUpgradeButtonClicked;
        UIEventListener.Get(_infoButton).onClick -= HandleInfoButtonClicked;
        UIEventListener.Get(_gemDisplay.gameObject).onClick -= HandleGemDisplayClicked;
        GameSocket.FrameReceived -= HandleFrameReceived;
    }

    private void HandleSelectedUnitChanged(Unit unit)
    {
        // Compared with == before the field is overwritten; a true result makes UpdateXp animate
        // and queues level-up effects.
        bool isSameUnit = (_selectedUnit == unit);
        _selectedUnit = unit;
        _unitNameLabel.ChangeToUnit(unit);
        
        if (unit == null)        
        {
            _infoButton.collider.enabled = false;
            _cannotUpgradeLabel.gameObject.SetActive(false);
            // Passing null hides the unit image; the size argument is ignored on this path.
            _unitImage.ChangeToUnit(null, UI.IsForMobile ? UnitImage.Size.R230x134 : UnitImage.Size.R434x338);
            // Resets the XP display without animation so nothing carries over from the previous
            // unit.
            _levelDisplay.UpdateXp(0, false);
            _unitDisplay.SetActive(false);
        }
        else
        {
            _unitImage.ChangeToUnit(unit.ClientStats, UI.IsForMobile ? UnitImage.Size.R230x134 : UnitImage.Size.R434x338);
            if (_gemDisplay != null) _gemDisplay.ShowForUnit(unit);
            _infoButton.collider.enabled = true;
            int currentTier = unit.ClientStats.Tier;
            int currentXp = (int)unit.ServerUnit.Xp;
            _levelDisplay.UnitIndex = unit.Index;
            _levelDisplay.UpdateUnitStats(unit.ClientStats);
            // UpdateXp returns the levels gained, and they are queued as effects only when the
            // same unit was refreshed, not on a fresh selection.
            List<Pair<float, int>> newLevels = _levelDisplay.UpdateXp(currentXp, isSameUnit);

            if (isSameUnit) LevelUpFxManager.QueueLevelupFx(newLevels);

            bool canSpecialize = PricingUpgradeConf.CanSpecialize(unit.ClientStats);
            // canLevel is true while XP is below the tier's maximum. The upgrade button shows if
            // either leveling or specializing is possible; otherwise the cannot-upgrade label
            // shows, so exactly one of the two is active.
            bool canLevel = UnitLevelData.IsMaxLevelForXp(currentTier, currentXp) == false;
            bool canHandleUpgrade = canSpecialize || canLevel;

            _upgradeButton.SetActive(canHandleUpgrade);
            _cannotUpgradeLabel.gameObject.SetActive(!canHandleUpgrade);

            _unitDisplay.SetActive(true);

            _levelLabel.SetFormat("level_format", UnitLevelData.CurrentLevelForXp(unit.ClientStats.Tier, (int)unit.ServerUnit.Xp));
			_tierSprite.ChangeToUnit(unit.ClientStats);

			UILabel upgradeLabel = _upgradeButton.GetComponentInChildren<UILabel>();
			if (upgradeLabel != null)
			{
                // Reaching this branch means the button is visible only because canSpecialize is
                // true, so it shows upgrade text. The other branch shows the QP level-up price
                // computed from the same tier and XP.
                if (canLevel == false)
                {
                    float scale = UI.IsForMobile ? 24f : 15f;
                    upgradeLabel.transform.localScale = new Vector3(scale, scale, 1f);
                    upgradeLabel.SetFormat("am_page_upgrade");
                }
                else
                {
                    float scale = UI.IsForMobile ? 18f : 15f;
                    upgradeLabel.transform.localScale = new Vector3(scale, scale, 1f);
                    upgradeLabel.SetFormat("am_page_level_up", "[qp_icon]", UnitLevelData.LevelUpPriceForXp(currentTier, currentXp));
                }
			}
        }
    }

    /// <summary>
    /// Repeats the panel's branch choice from current data. Below max XP it sends a QP LevelUnit
    /// request if the local Qp balance covers the price; otherwise it opens the purchase page and
    /// logs an Unaffordable failure. At max XP it opens the upgrade page overlay instead.
    /// </summary>
    private void HandleUpgradeButtonClicked(GameObject clickedObject)
    {
        Unit unit = ArmyManagementInventoryManager.Instance.SelectedUnit;

        if (unit == null)
        {
            return;
        }

        int currentTier = unit.ClientStats.Tier;
        int currentXp = (int)unit.ServerUnit.Xp;
        bool isMaxXp = UnitLevelData.IsMaxLevelForXp(currentTier, currentXp);

        if (isMaxXp == false)
        {
            int price = UnitLevelData.LevelUpPriceForXp(currentTier, currentXp);

            if (Preferences.Qp >= price)
            {
                TickApi.ServerInbound request = RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.LevelUnit);
                request.TickManager.LevelUnit.Currency = TickApi.CurrencyEnum.Qp;
                request.TickManager.LevelUnit.Index = (uint)unit.Index;

                // The result arrives later through HandleFrameReceived.
                GameSocket.Send(request);
            }
            else
            {
                LobbyTopBar.ShowIapPage("not enough qp level up");
                UnitDetailPage.SendLevelUpEvent(unit, "Army Management", false, TickApi.LevelUnitResponse.ErrorEnum.Unaffordable.ToString());
            }
        }
        else
        {
            UnitDetailOverlay unitDetailOverlay = UnitDetailOverlay.Create(unit.ClientStats);
            UpgradePage upgradePage = UpgradePage.Create(unit);

            OverlayManager.PushOverlay(unitDetailOverlay, upgradePage, -4f, true);

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["unit"] = unit.ClientStats.TickObjectName;
            parameters["tier"] = unit.ClientStats.Tier;
            parameters["click_from"] = "am";
            Analytics.SendEvent("Store: Upgrade Unit", parameters);
        }
    }

    /// <summary>
    /// Opens the owned-unit detail page on the Overview tab; the gem handler below differs only in
    /// the Relics tab and its analytics label.
    /// </summary>
    private void HandleInfoButtonClicked(GameObject clickedObject)
    {
        Unit unit = ArmyManagementInventoryManager.Instance.SelectedUnit;

        if (unit == null)
        {
            return;
        }

        UnitDetailOverlay unitDetailOverlay = UnitDetailOverlay.Create(unit.ClientStats);
        UnitDetailPage unitDetailPage = UnitDetailPage.Create(unit, UnitDetailPage.StateEnum.Owned, UnitDetailSidebar.TabIndex.Overview);
        UnitDetailPage.SendAnalyticsEvent(unit.ClientStats, true, "AM Side Panel");

        OverlayManager.PushOverlay(unitDetailOverlay, unitDetailPage, -4f, true);
    }

    private void HandleGemDisplayClicked(GameObject clickedObject)
    {
        Unit unit = ArmyManagementInventoryManager.Instance.SelectedUnit;

        if (unit == null)
        {
            return;
        }

        UnitDetailOverlay unitDetailOverlay = UnitDetailOverlay.Create(unit.ClientStats);
        UnitDetailPage unitDetailPage = UnitDetailPage.Create(unit, UnitDetailPage.StateEnum.Owned, UnitDetailSidebar.TabIndex.Relics);
        UnitDetailPage.SendAnalyticsEvent(unit.ClientStats, true, "AM Side Panel Gems");

        OverlayManager.PushOverlay(unitDetailOverlay, unitDetailPage, -4f, true);
    }

    /// <summary>
    /// Reacts only to TickManager LevelUnit responses. A response is skipped while any overlay is
    /// open, so only level-ups sent from this panel with no overlay pushed are reported here.
    /// </summary>
    private void HandleFrameReceived(TickApi.ServerOutbound frame)
    {
        switch (frame.ApiModule)
        {
            case TickApi.ServerOutbound.ApiModuleEnum.TickManager:
                switch (frame.TickManager.Response)
                {
                    case TickApi.TickManagerResponse.ResponseEnum.LevelUnit:
                        {
                            if (OverlayManager.OverlayCount() != 0)
                            {
                                break;
                            }

                            // Uses whichever unit is selected when the response arrives, not
                            // necessarily the one the request was sent for.
                            Unit unit = ArmyManagementInventoryManager.Instance.SelectedUnit;
                            TickShared.ClientUnitStats stats = unit.ClientStats;
                            bool result = frame.TickManager.LevelUnit.Result;
                            TickApi.LevelUnitResponse.ErrorEnum error = frame.TickManager.LevelUnit.Error;

                            // An error notification appears only on failure, but the analytics
                            // event is sent for both outcomes with the error text.
                            if (result == false)
                            {
                                UnitDetailPage.ShowLevelUpErrorNotification(Unit.GetDisplayName(stats), error);
                            }

                            UnitDetailPage.SendLevelUpEvent(unit, "Army Management", result, error.ToString());
                        }
                        break;
                }
                break;
        }
    }
}
