/*
 * Builds a page that shows one unit in one of four states and carries out the purchases offered
 * there. A Create overload loads the prefab and calls Initialize, which picks the action group for
 * the state, fills the title and prices, and adds the sidebar tabs. Start then hooks the buttons,
 * the selected-unit event and socket frames, and OnDestroy removes the same handlers. A buy or
 * level-up click stores the chosen currency, cost and balances and sends a request;
 * HandleFrameReceived later matches the reply using those fields and reports analytics and toasts.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TickApi;
using TickShared;

/// <summary>
/// Displays information about a unit.
/// </summary>
public class UnitDetailPage : OverlayTabPage
{
    /// <summary>
    /// Passed through UI.PathByScreen in both Create overloads before loading.
    /// </summary>
    private const string kPrefabPath = "UI/Overlays/UnitDetail/UnitDetailPage";
    public delegate void ButtonClickedDelegate();
    /// <summary>
    /// Looks up the sprite inside the Bp buy button on each read rather than caching it.
    /// </summary>
    public UISprite RecruitButtonSprite { get { return _buyBpButton.GetComponentInChildren<UISprite>(); } }
    public UISprite UpgradeButtonSprite { get { return _upgradeButton.GetComponentInChildren<UISprite>(); } }
    
    // set this before pushing to the overlay if you want to pop this overlay when "Okay" is pressed
    [HideInInspector]
    public bool ContinueButtonDoesPop = false;

    /// <summary>
    /// Hidden in every state but Owned, the only state that adds tabs beyond abilities.
    /// </summary>
    [SerializeField]
    GameObject _sidebar;
    [SerializeField]
    UnitLevelDisplay _levelDisplay;
    /// <summary>
    /// Holds the action buttons on Owned pages; DoSelectTab fades it in on the overview tab, and
    /// fades it out and hides it on the others.
    /// </summary>
    [SerializeField]
    GameObject _actionObject;
    /// <summary>
    /// Initialize turns on only the one of these four groups that matches the state; _upgradeAction
    /// and _levelUpAction are toggled separately by HandleUnitChanged.
    /// </summary>
    [SerializeField]
    GameObject _acquiredAction;
    [SerializeField]
    GameObject _ownedAction;
    [SerializeField]
    GameObject _storeAction;
    [SerializeField]
    GameObject _upgradeToAction;
    [SerializeField]
    GameObject _upgradeAction;
    [SerializeField]
    GameObject _levelUpAction;
    /// <summary>
    /// Shows the Qp price of the next level; HandleUnitChanged rewrites it whenever the shown unit
    /// changes.
    /// </summary>
    [SerializeField]
    UILabel _levelUpLabel;

    /// <summary>
    /// All six buttons route to HandleOnClick, which tells them apart by reference.
    /// </summary>
    [SerializeField]
    GameObject _continueButton;
    [SerializeField]
    GameObject _upgradeButton;
    [SerializeField]
    GameObject _levelUpButton;
    [SerializeField]
    GameObject _buyBpButton;
    [SerializeField]
    GameObject _buyQpButton;
    [SerializeField]
    GameObject _upgradeToButton;

    /// <summary>
    /// _unit is set only by the Unit overload of Create and stays null on store and upgrade-to
    /// pages; _baseUnit is set only by the stats overload, as the unit being upgraded from.
    /// </summary>
    Unit _unit;
    Unit _baseUnit;
    /// <summary>
    /// Set by both Create overloads, so names, tiers and prices are read from here rather than from
    /// _unit.
    /// </summary>
    TickShared.ClientUnitStats _unitStats;
    /// <summary>
    /// Currency, cost and balances of the last buy request are saved at click time so the AddUnit
    /// reply can be logged; e.g. Bp 500 and cost 300 store 200 as predicted and 500 as current.
    /// </summary>
    TickApi.CurrencyEnum _selectedCurrency;
    int _selectedCost;
    int _predictedBalance;
    int _currentBalance;
    StateEnum _state;
    /// <summary>
    /// True between sending an AddUnit request and handling its reply, so a reply to another page's
    /// request is ignored.
    /// </summary>
    bool _addUnitPending;

    /// <summary>
    /// RecruitButtonClicked is raised only by the Bp buy button, after the prompt or request; each
    /// event is raised after the click's own handling.
    /// </summary>
    public event ButtonClickedDelegate ContinueButtonClicked;
    public event ButtonClickedDelegate RecruitButtonClicked;
    public event ButtonClickedDelegate UpgradeButtonClicked;

    public static void ShowLevelUpErrorNotification(string name, LevelUnitResponse.ErrorEnum levelError)
    {
        // Maps each known level-up error to its own toast key, all with the error image and the
        // unit name as argument; any other value gets the generic key.
        switch(levelError)
        {
        case LevelUnitResponse.ErrorEnum.DeletedUnit:
			ToastManager.ShowMessage("notification_error_img", "toast_level_up_deleted_unit", name);
            break;
        case LevelUnitResponse.ErrorEnum.MaxLevel:
			ToastManager.ShowMessage("notification_error_img", "toast_level_up_max_level", name);
            break;
        case LevelUnitResponse.ErrorEnum.Unaffordable:
			ToastManager.ShowMessage("notification_error_img", "toast_level_up_unaffordable", name);
            break;
        case LevelUnitResponse.ErrorEnum.BadUnit:
			ToastManager.ShowMessage("notification_error_img", "toast_level_up_bad_unit", name);
            break;
        default:
			ToastManager.ShowMessage("notification_error_img", "toast_level_up_error", name);
            break;
        }
    }

    public static void SendLevelUpEvent(Unit unit, string clickFrom, bool success, string errorMessage = null)
    {
        TickShared.ClientUnitStats stats = unit.ClientStats;
        string eventName = success ? "Champ: Buy Level Up Success" : "Champ: Buy Level Up Fail";
        Dictionary<string, object> eventMap = new Dictionary<string, object>();
        eventMap["unit"] = stats.TickObjectName;
        // Logs the level being bought, one above the level the current XP gives (XP at level 3
        // logs 4), with the price read at that same XP.
        eventMap["champ_level"] = UnitLevelData.CurrentLevelForXp(stats.Tier, (int)unit.ServerUnit.Xp) + 1;
        eventMap["price"] = UnitLevelData.LevelUpPriceForXp(stats.Tier, (int)unit.ServerUnit.Xp);
        eventMap["click_from"] = clickFrom;
        // The error is attached only on failure, so callers may pass an error string on success
        // too, as HandleFrameReceived does.
        if (!success && errorMessage != null)
        {
            eventMap["error"] = errorMessage;
        }
        Analytics.SendEvent(eventName, eventMap);
    }

    public static void SendAnalyticsEvent(TickShared.ClientUnitStats unitStats, bool owned, string clickedFrom)
    {
        Dictionary<string, object> eventMap = new Dictionary<string, object>();
        eventMap["unit"] = unitStats.TickObjectName;
        eventMap["tier"] = unitStats.Tier;
        eventMap["click_from"] = clickedFrom;
        // The same map goes to a Champ event for owned units and to a Store event otherwise.
        if(owned)
        {
            Analytics.SendEvent("Champ: Unit Details", eventMap);
        }
        else
        {
            Analytics.SendEvent("Store: Unit Details", eventMap);
        }
    }

    /// <summary>
    /// Shows an existing unit: _unit drives the XP display, the level-up price and the owned tabs,
    /// and its stats fill _unitStats.
    /// </summary>
    public static UnitDetailPage Create(Unit unit, StateEnum state, UnitDetailSidebar.TabIndex tabIndex)
    {
        GameObject originalObject = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
        GameObject pageObject = Instantiate(originalObject) as GameObject;
        UnitDetailPage page = pageObject.GetComponent<UnitDetailPage>();
        page._unit = unit;
        page._unitStats = unit.ClientStats;
        page._baseUnit = null;
        page.Initialize(state, tabIndex);
        return page;
    }

    /// <summary>
    /// Shows a unit type from its stats alone, with no XP; baseUnit is read only by the upgrade-to
    /// label and click.
    /// </summary>
    public static UnitDetailPage Create(TickShared.ClientUnitStats unitStats, StateEnum state, UnitDetailSidebar.TabIndex tabIndex, Unit baseUnit = null)
    {
        GameObject originalObject = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
        GameObject pageObject = Instantiate(originalObject) as GameObject;
        UnitDetailPage page = pageObject.GetComponent<UnitDetailPage>();
        page._unit = null;
        page._unitStats = unitStats;
        page._baseUnit = baseUnit;
        page.Initialize(state, tabIndex);
        return page;
    }

    public override void SelectTab(TabBar tabBar)
    {
        // Analytics fire only when the tab actually changes, named from its key with a prefix
        // chosen by state; Acquired and UpgradeTo pages log nothing.
        if (_selectedTab != tabBar)
        {
            string tabKey = tabBar.Key;
            switch (_state)
            {
                case StateEnum.Acquired:
                    break;
                case StateEnum.Owned:
                    Analytics.SendEvent("Champ: " + tabKey);
                    break;
                case StateEnum.Store:
                    Analytics.SendEvent("Store: " + tabKey);
                    break;
            }
        }
        base.SelectTab(tabBar);

        // Stopping the earlier fade before starting a new one cancels a deactivate still waiting
        // from an earlier switch, which would otherwise hide _actionObject after the user returned
        // to overview. Stopping by name reaches only coroutines started by name, as here.
        StopCoroutine("DoSelectTab");
        StartCoroutine("DoSelectTab", tabBar);
    }

    private IEnumerator DoSelectTab(TabBar tabBar)
    {
        // Only Owned pages show _actionObject, so other states skip the fade.
        if (_state == StateEnum.Owned)
        {
            // only fade if within this page
            if (tabBar.Key == "overview")
            {
                _actionObject.SetActive(true);
            }

            // Fades to fully visible on overview and to transparent elsewhere, over half a second.
            float targetAlpha = tabBar.Key == "overview" ? 1.0f : 0.0f;

            Hashtable fadeHash = new Hashtable();
            fadeHash.Add("alpha", targetAlpha);
            fadeHash.Add("time", 0.5f);
            iTween.FadeTo(_actionObject, fadeHash);

            if (tabBar.Key != "overview")
            {
                // Deactivation waits for the fade, so the group disappears only after it has faded
                // out.
                yield return new WaitForSeconds(kFadeDuration);
                _actionObject.SetActive(false);
            }
        }
    }

    void Initialize(StateEnum state, UnitDetailSidebar.TabIndex tabIndex)
    {
        // _state must be set first, because the SelectTab call at the end reads it for analytics.
        _state = state;

        _acquiredAction.SetActive(state == StateEnum.Acquired);
        _ownedAction.SetActive(state == StateEnum.Owned);
        _storeAction.SetActive(state == StateEnum.Store);
        _upgradeToAction.SetActive(state == StateEnum.UpgradeTo);
        // Stats are set in every state, but XP only when a Unit exists, without animation since
        // this is the first fill.
        _levelDisplay.UpdateUnitStats(_unitStats);

        if (_unit != null)
        {
            _levelDisplay.UnitIndex = _unit.Index;
            _levelDisplay.UpdateXp((int)_unit.ServerUnit.Xp, false);
        }

        // The title is a format key or pattern filled from Values: Store uses a bare {0} so only
        // the name shows, and Owned and UpgradeTo get an empty title.
        string title = string.Empty;
        switch (state)
        {
            case StateEnum.Acquired:
                title = "unit_page_acquired_title";
                break;
            case StateEnum.Store:
                title = "{0}";
                break;
        }

        Title = title;
        Values = new object[] { Unit.GetDisplayName(_unitStats)};

        // Store pages show both prices on their buy buttons, each after its currency icon tag.
        if (state == StateEnum.Store)
        {
            var _buyBpButtonText = _buyBpButton.GetComponentInChildren<UILabel>();
            var _buyQpButtonText = _buyQpButton.GetComponentInChildren<UILabel>();
            _buyBpButtonText.SetFormat("{0}{1}", "[ep_icon]", PricingUpgradeConf.BpPriceOfUnit(_unitStats.TickObjectName));
            _buyQpButtonText.SetFormat("{0}{1}", "[qp_icon]", PricingUpgradeConf.QpPriceOfUnit(_unitStats.TickObjectName));
        }
        else if(state == StateEnum.UpgradeTo && _baseUnit != null)
        {
            // The upgrade-to label is filled only when a base unit exists; without one, the click
            // handler for this button also does nothing.
            var _upgradeToButtonText = _upgradeToButton.GetComponentInChildren<UILabel>();
            _upgradeToButtonText.SetFormat("unit_page_upgrade_to", Unit.GetDisplayName(_unitStats));
        }
        OverlayTab tab;
        TickShared.ClientUnitStats activeClientUnitStats = _unitStats;
        Unit activeUnit = _unit;
        bool owned = state == StateEnum.Owned;

        // The abilities tab is built in every state; its second argument is true for every state
        // but Owned.
        tab = UnitAbilitiesTab.Create(activeClientUnitStats, !owned, activeUnit);
            SetupTab(tab);
            AddSidebarTab("abilities", tab);
        // only create if state is owned
        if (owned)
        {
            // Owned pages add the overview, tips and relics tabs, built from the live unit or its
            // stats, and start with _actionObject hidden so DoSelectTab can fade it in.
            tab = UnitOverviewTab.Create(_unit);
            SetupTab(tab);
            AddSidebarTab("overview", tab);

            tab = UnitTipsTab.Create(_unitStats);
            SetupTab(tab);
            AddSidebarTab("tips", tab);

            tab = EquipTab.Create(_unit);
            SetupTab(tab);
            AddSidebarTab("relics", tab);

            _actionObject.SetActive(false);
        }
        else
        {
            // With only the abilities tab, the sidebar is hidden.
            _sidebar.gameObject.SetActive(false);
        }
        // Selects the starting tab by the enum's integer value, which also runs the analytics and
        // fade logic in SelectTab.
        SelectTab((int)tabIndex);
    }

    protected override void Awake()
    {
        base.Awake();
        // Instantiate runs Awake at once for an active prefab, so this overrides the field's
        // default before Create returns; a caller that wants Okay not to pop must set the flag to
        // false afterwards.
        ContinueButtonDoesPop = true;
    }

    protected override void Start()
    {
        base.Start();
        // Start runs after Create has called Initialize, so _unit is set by now; this first call
        // fills the level-up and upgrade actions on owned pages and returns at once on the others.
        HandleUnitChanged(_unit);
        if (ArmyManagementInventoryManager.Instance != null)
        {
            ArmyManagementInventoryManager.Instance.SelectedUnitChanged += HandleUnitChanged;
        }
        UIEventListener.Get(_continueButton).onClick += HandleOnClick;
        UIEventListener.Get(_levelUpButton).onClick += HandleOnClick;
        UIEventListener.Get(_upgradeButton).onClick += HandleOnClick;
        UIEventListener.Get(_buyBpButton).onClick += HandleOnClick;
        UIEventListener.Get(_buyQpButton).onClick += HandleOnClick;
        UIEventListener.Get(_upgradeToButton).onClick += HandleOnClick;
        // Every live page receives every socket frame; HandleFrameReceived filters them.
        GameSocket.FrameReceived += HandleFrameReceived;
    }

    protected override void OnDestroy()
    {
        if (ArmyManagementInventoryManager.Instance != null)
        {
            ArmyManagementInventoryManager.Instance.SelectedUnitChanged -= HandleUnitChanged;
        }
        UIEventListener.Get(_continueButton).onClick -= HandleOnClick;
        UIEventListener.Get(_levelUpButton).onClick -= HandleOnClick;
        UIEventListener.Get(_upgradeButton).onClick -= HandleOnClick;
        UIEventListener.Get(_buyBpButton).onClick -= HandleOnClick;
        UIEventListener.Get(_buyQpButton).onClick -= HandleOnClick;
        UIEventListener.Get(_upgradeToButton).onClick -= HandleOnClick;
        GameSocket.FrameReceived -= HandleFrameReceived;
        // The removals above mirror what Start added, so a destroyed page no longer reacts to
        // frames, clicks or unit changes.
        base.OnDestroy();
    }

    void HandleUnitChanged(Unit unit)
    {
        // Ignores pages with no unit and changes to any other unit.
        if(_unit == null || _unit != unit)
        {
            return;
        }
        bool canSpecialize = PricingUpgradeConf.CanSpecialize(_unitStats);
        // Level-up shows only below max level; at max level, upgrade shows if the unit can
        // specialize, and otherwise neither shows.
        bool isMaxLevel = UnitLevelData.IsMaxLevelForXp(_unitStats.Tier, (int)_unit.ServerUnit.Xp);

        // XP is updated with animation, and the value UpdateXp returns is queued with
        // LevelUpFxManager.
        LevelUpFxManager.QueueLevelupFx(_levelDisplay.UpdateXp((int)_unit.ServerUnit.Xp, true));

        _levelUpAction.SetActive(!isMaxLevel);
        _upgradeAction.SetActive(canSpecialize && isMaxLevel);

        if(_levelUpButton != null)
        {
            var levelUpText = _levelUpLabel;
            int tier = _unitStats.Tier;
            int pricingXp = (int)_unit.ServerUnit.Xp;
            // The price is recomputed from the new XP, so the label follows each level bought.
            levelUpText.SetFormat("{0}{1}", "[qp_icon]", UnitLevelData.LevelUpPriceForXp(tier, pricingXp));
        }
    }

    void SetupTab(OverlayTab tab)
    {
        // Parents the tab and resets its local transform so it sits at the page origin at unit
        // scale, and copies the layer so a camera culling by layer draws it with the page.
        tab.transform.parent = this.gameObject.transform;
        tab.transform.localPosition = Vector3.zero;
        tab.transform.localRotation = Quaternion.identity;
        tab.transform.localScale = Vector3.one;
        tab.gameObject.layer = this.gameObject.layer;
    }

    void HandleOnClick(GameObject clickedObject)
    {
        // Clicks are ignored while IsActive is false.
        if(!IsActive)
        {
            return;
        }
        string tickObjectName = _unitStats.TickObjectName;
        if (clickedObject == _continueButton)
        {
            // By default, the Okay button just closes the overlay.
            // It can also be told to pop, which goes back a page
            if (ContinueButtonDoesPop)
                ParentOverlay.PopPage();

            // Callback for specific handling
            if (ContinueButtonClicked != null)
                ContinueButtonClicked();
        }
        else if(clickedObject == _upgradeButton)
        {
            // Upgrade uses the inventory manager's selected unit, not _unit, and pushes the
            // upgrade page only when a unit is selected; UpgradeButtonClicked fires either way.
            Unit heldUnit = ArmyManagementInventoryManager.Instance.SelectedUnit;
            if(heldUnit != null)
            {
                ParentOverlay.PushPage(UpgradePage.Create(heldUnit));
                Dictionary<string,object> eventMap = new Dictionary<string, object>();
                eventMap["unit"] = _unitStats.TickObjectName;
                eventMap["tier"] = _unitStats.Tier;
                eventMap["click_from"] = "unit details";
                Analytics.SendEvent("Store: Upgrade Unit", eventMap);
            }
            if(UpgradeButtonClicked != null)
            {
                UpgradeButtonClicked();
            }
        }
        else if (clickedObject == _levelUpButton)
        {
            // Purchasing a level up
            int tier = _unitStats.Tier;
            int pricingXp = (int)_unit.ServerUnit.Xp;
            // Affordability is checked on the client first; only an affordable request reaches the
            // server, whose reply arrives in HandleFrameReceived.
            if (Preferences.Qp >= UnitLevelData.LevelUpPriceForXp(tier, pricingXp))
            {
              TickApi.ServerInbound tickRequest = RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.LevelUnit);
              tickRequest.TickManager.LevelUnit.Currency = TickApi.CurrencyEnum.Qp;
              // The server is told which unit by its inventory index.
              tickRequest.TickManager.LevelUnit.Index = (uint)_unit.Index;
              GameSocket.Send(tickRequest);
            }
            else
            {
              // Without enough Qp, the purchase page opens and a failed level-up is logged under
              // the Unaffordable error name.
              LobbyTopBar.ShowIapPage("not enough qp level up");
              SendLevelUpEvent(_unit, "Champ Overview", false, TickApi.LevelUnitResponse.ErrorEnum.Unaffordable.ToString());
            }
        }
        else if(clickedObject == _buyBpButton)
        {
            int bpCost = PricingUpgradeConf.BpPriceOfUnit(tickObjectName);
            // Buying is refused when the balance would go negative; e.g. Bp 200 and cost 250 give
            // -50 and show the prompt, while an equal balance and cost are allowed.
            if((Preferences.Bp - bpCost) < 0)
            {
                GenericPrompt prompt = GenericPrompt.Create("prompt_insufficient_bp_title", "prompt_insufficient_bp_text", "okay", null, string.Empty, null);
                OverlayManager.PushOverlay(BlankOverlay.Create(), prompt, -5.0f, true);
            }
            else
            {
                // Stored before sending so the reply handler can log the currency, the price and
                // both balances.
                _selectedCurrency = TickApi.CurrencyEnum.Bp;
                _selectedCost = bpCost;
                _predictedBalance = Preferences.Bp - bpCost;
                _currentBalance = Preferences.Bp;
                TickApi.ServerInbound request = RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.AddUnit);
                request.TickManager.AddUnit.Currency = TickApi.CurrencyEnum.Bp;
                // Set before sending so the reply, which arrives through the frame event, is
                // claimed by this page.
                _addUnitPending = true;
                request.TickManager.AddUnit.UnitId = tickObjectName;
                GameSocket.Send(request);
            }
            Dictionary<string,object> eventMap = new Dictionary<string, object>();
            eventMap["unit"] = _unitStats.TickObjectName;
            eventMap["tier"] = _unitStats.Tier;
            eventMap["currency"] = _selectedCurrency.ToString();
            eventMap["price"] = _selectedCost;
            Analytics.SendEvent("Store: Buy Unit", eventMap);
            if(RecruitButtonClicked != null)
            {
                RecruitButtonClicked();
            }
        }
        else if(clickedObject == _buyQpButton)
        {
            int qpCost = PricingUpgradeConf.QpPriceOfUnit(tickObjectName);
            // Unlike the Bp path, a Qp shortfall opens the purchase page instead of a prompt, and
            // no Buy Unit event is sent.
            if((Preferences.Qp - qpCost) < 0)
            {
                LobbyTopBar.ShowIapPage("unit store not enough qp");
            }
            else
            {
                _selectedCurrency = TickApi.CurrencyEnum.Qp;
                _selectedCost = qpCost;
                _predictedBalance = Preferences.Qp - qpCost;
                _currentBalance = Preferences.Qp;
                TickApi.ServerInbound request = RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.AddUnit);
                request.TickManager.AddUnit.Currency = TickApi.CurrencyEnum.Qp;
                _addUnitPending = true;
                request.TickManager.AddUnit.UnitId = tickObjectName;
                GameSocket.Send(request);
                Dictionary<string,object> eventMap = new Dictionary<string, object>();
                eventMap["unit"] = _unitStats.TickObjectName;
                eventMap["tier"] = _unitStats.Tier;
                eventMap["currency"] = _selectedCurrency.ToString();
                eventMap["price"] = _selectedCost;
                Analytics.SendEvent("Store: Buy Unit", eventMap);
            }
        }
        else if(clickedObject == _upgradeToButton)
        {
            // Only a page created with a base unit can price an upgrade; otherwise the click does
            // nothing.
            if(_baseUnit != null)
            {
                // Spawn confirm unit image 
                var confirmImage = StoreBuyItemPage.CreateUnitItemImage(_unitStats);

                // Get cost multiplier based on _baseUnit.tier.  Multiply costs by this 
                var upgradeCostMultiplier = PricingUpgradeConf.GetUpgradeCostMultiplierForTier(_baseUnit.ClientStats.Tier);

                // Calculate BP cost of upgrade
                var bpUpgradePrice = PricingUpgradeConf.BpUpgradePrice(_baseUnit.ClientStats.TickObjectName,_unitStats.TickObjectName);
                // Costs are scaled by the base unit's tier multiplier and then rounded; e.g. 90
                // with 1.25 gives 112.5, which Mathf.RoundToInt rounds to the even 112.
                var totalBpCost = Mathf.RoundToInt(bpUpgradePrice*upgradeCostMultiplier);

                // Calculate QP cost of upgrade
                var qpUpgradePrice = PricingUpgradeConf.QpUpgradePrice(_baseUnit.ClientStats.TickObjectName,_unitStats.TickObjectName);
                var totalQpCost = Mathf.RoundToInt(qpUpgradePrice*upgradeCostMultiplier);

                // Populate purchase data
                var purchaseData = new StoreUpgradeUnitItem(); 
                purchaseData.ItemId = _unitStats.TickObjectName;
                purchaseData.UnitStats = _unitStats;
                purchaseData.BpCost = totalBpCost;
                purchaseData.QpCost = totalQpCost;
                purchaseData.ItemImage = confirmImage;
                purchaseData.HeaderText = "unit_page_upgrade_with";
                purchaseData.ButtonText = "unit_page_upgrade";
                purchaseData.PageTitle = "unit_page_upgrade_to_title";
                purchaseData.PageValues = new object[] { Unit.GetDisplayName(_unitStats)};
                purchaseData.BaseUnitStats = _baseUnit.ClientStats;
                purchaseData.UnitInventoryIndex = _baseUnit.Index;

                // Create confirm page
                var page = StoreBuyItemPage.CreateStoreBuyItemPage(purchaseData);
                // Pushed onto the topmost overlay, which need not be this page's parent.
                OverlayManager.PeekOverlay().PushPage(page);
                Dictionary<string,object> eventMap = new Dictionary<string, object>();
                eventMap["unit"] = _baseUnit.ClientStats.TickObjectName;
                eventMap["tier"] = _baseUnit.ClientStats.Tier;
                eventMap["unit_upgrade"] = _unitStats.TickObjectName;
                eventMap["click_from"] = "upgrade";
                Analytics.SendEvent("Store: Upgrade Unit BP-QP", eventMap);
            }
        }
    }

    void HandleFrameReceived(TickApi.ServerOutbound frame)
    {
        // Every page that is alive gets every manager frame, so a recruit reply is handled only by
        // the page that sent the request, and a level-up reply only by a page showing a unit.
        if (frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickManager)
        {
            if (frame.TickManager.Response == TickManagerResponse.ResponseEnum.AddUnit && _addUnitPending)
            {
                // Clearing the flag first keeps a repeated AddUnit frame from being handled twice.
                _addUnitPending = false;
                Dictionary<string, object> eventMap = new Dictionary<string,object>();
                eventMap["currency"] = _selectedCurrency.ToString();
                eventMap["price"] = _selectedCost;
                // The balance key matches the currency used; e.g. a Qp purchase logs under
                // qp_balance.
                string neededCurrency = (_selectedCurrency == CurrencyEnum.Bp) ? "bp_balance" : "qp_balance";
                eventMap["unit"] = _unitStats.TickObjectName;
                eventMap["tier"] = _unitStats.Tier;
                if(frame.TickManager.AddUnit.Result)
                {
                    // Success logs the balance predicted at click time, closes every overlay and
                    // shows a toast with the unit's name.
                    eventMap[neededCurrency] = _predictedBalance;
                    Analytics.SendEvent("Store: Buy Unit Success", eventMap);
                    OverlayManager.PopAllOverlays();
                    ToastManager.ShowMessage("success_icon", "toast_add_unit_success", Unit.GetDisplayName(_unitStats));
                }
                else
                {
                    // Failure logs the balance as it was at click time, plus the error name.
                    eventMap[neededCurrency] = _currentBalance;
                    eventMap["error"] = frame.TickManager.AddUnit.Error.ToString();
                    Analytics.SendEvent("Store: Buy Unit Failure", eventMap);
                    switch(frame.TickManager.AddUnit.Error)
                    {
                        case AddUnitResponse.ErrorEnum.NotPurchasable:
			              ToastManager.ShowMessage("notification_error_img", "toast_add_unit_not_purchasable", Unit.GetDisplayName(_unitStats));
                            break;
                        case AddUnitResponse.ErrorEnum.Unaffordable:
			              // Unaffordable adds the currency name in capitals; e.g. Bp becomes BP.
			              ToastManager.ShowMessage("notification_error_img", "toast_add_unit_unaffordable", Unit.GetDisplayName(_unitStats), _selectedCurrency.ToString().ToUpper());
                            break;
                        default:
			              ToastManager.ShowMessage("notification_error_img", "toast_add_unit_error", Unit.GetDisplayName(_unitStats));
                            break;
                    }
                }
            }
            else if(frame.TickManager.Response == TickManagerResponse.ResponseEnum.LevelUnit && _unit != null)
            {
                bool success = frame.TickManager.LevelUnit.Result;
                LevelUnitResponse.ErrorEnum error = frame.TickManager.LevelUnit.Error;
                if(!success)
                {
                    ShowLevelUpErrorNotification(Unit.GetDisplayName(_unitStats), error);
                }
                // Logged on success and failure alike; SendLevelUpEvent drops the error string
                // when success is true.
                SendLevelUpEvent(_unit, "Champ Overview", success, error.ToString());
            }
        }
    }

    /// <summary>
    /// Set once in Initialize and kept for the page's life: Owned adds the overview, tips and
    /// relics tabs and the level-up actions, Store shows priced buy buttons, UpgradeTo shows the
    /// upgrade button, and Acquired shows the acquired title.
    /// </summary>
    public enum StateEnum
    {
        Acquired,
        Owned,
        Store,
        UpgradeTo
    }
}
