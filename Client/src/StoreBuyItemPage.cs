/*
 * Shows a unit recruit or upgrade offer with one buy box for BP and one for QP.
 * CreateStoreBuyItemPage builds the page from a StoreBuyItem and fills both cost boxes from the
 * balances at that moment. A buy-button click records the chosen currency, cost and balances in
 * fields. If the predicted balance is not negative, it sends an AddUnit or UpgradeUnit request
 * over GameSocket; otherwise it shows an insufficient-funds prompt. When the server's TickManager
 * reply arrives, HandleFrameReceived reads those same fields for analytics and toasts. The item's
 * runtime type must match the request type, because the reply handler casts it.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreBuyItemPage : OverlayPage
{
    #region Constants
    
	public delegate void ButtonClickedDelegate();
    private const string kPrefabPath = "UI/Overlays/StorePages/StoreBuyItemPage";
    private const string kUnitImagePrefabPath = "UI/Overlays/StorePages/StoreBuyItemUnitImage";

    #endregion // Constants

    #region Variables

    [SerializeField] private GameObject _topPanel;
    [SerializeField] private UILabel _bpCostLabel;
    [SerializeField] private UILabel _qpCostLabel;
	[SerializeField] private StoreBuyItemCostBox _bpCostBox;
	[SerializeField] private StoreBuyItemCostBox _qpCostBox;
	private StoreBuyItem _item;
	/// <summary>
	/// These four fields are written by HandleButtonClicked and read later by HandleFrameReceived
	/// when the server reply arrives.
	/// </summary>
	private TickApi.CurrencyEnum _selectedCurrency;
	private int _selectedCost;
	private int _predictedBalance;
	private int _currentBalance;
	private event ButtonClickedDelegate _recruitButtonClicked;

	#endregion // Variables

    #region Properties

	/// <summary>
	/// Subscribers here are invoked after every handled buy-button click.
	/// </summary>
	public event ButtonClickedDelegate RecruitButtonClicked
	{
		add { _recruitButtonClicked += value; }
		remove { _recruitButtonClicked -= value; }
	}

    /// <summary>
    /// This is the first sprite found under the BP box's buy button.
    /// </summary>
    public UISprite RecruitButtonSprite { get { return _bpCostBox.BuyButton.GetComponentInChildren<UISprite>(); } }


	#endregion // Properties

	#region Public Methods

	/// <summary>
	/// The item's image is reparented into the top panel at its origin. Both cost boxes are filled
	/// from the BP and QP balances read once here, so they do not update if the balances change
	/// afterwards.
	/// </summary>
	public static StoreBuyItemPage CreateStoreBuyItemPage(StoreBuyItem item)
    {
		var prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
		var page = (Instantiate(prefab) as GameObject).GetComponent<StoreBuyItemPage>();
		
        item.ItemImage.transform.parent = page._topPanel.transform;
		item.ItemImage.transform.localPosition = Vector3.zero;
        
		page._bpCostLabel.SetFormat ("{0}{1}", "[ep_icon]", item.BpCost);
		page._qpCostLabel.SetFormat ("{0}{1}", "[qp_icon]", item.QpCost);

		int currentBp = Preferences.Bp;
		int bpCost = item.BpCost;
		page._bpCostBox.SetContent(item.HeaderText, item.ButtonText, currentBp, bpCost);

		int currentQp = Preferences.Qp;
		int qpCost = item.QpCost;
		page._qpCostBox.SetContent(item.HeaderText, item.ButtonText, currentQp, qpCost);

		page.Title = item.PageTitle;
		page.Values = item.PageValues;
		page._item = item;
		
		return page;
    }

    public static GameObject CreateUnitItemImage(TickShared.ClientUnitStats unit)
    {
        var prefab = Resources.Load(UI.PathByScreen(kUnitImagePrefabPath)) as GameObject;
		GameObject gameObject = Instantiate(prefab) as GameObject;

		UnitImage unitImage = gameObject.GetComponentInChildren<UnitImage>();
		// The UnitImage.Size value is chosen by platform.
		unitImage.ChangeToUnit(unit, (UnitImage.Size)(UI.IsForMobile ? 16 : 7));

		TierSprite tierImage = gameObject.GetComponentInChildren<TierSprite>();
		// The tier sprite may be absent from the prefab, so it is updated only when found.
		if (tierImage != null)
		{
			tierImage.ChangeToUnit(unit);
		}
		
		return gameObject;
    }

	#endregion //Public Methods

    #region Monobehaviour

	/// <summary>
	/// These subscriptions are paired with removals in OnDestroy. They include the static
	/// GameSocket event, which would otherwise keep calling into this page.
	/// </summary>
	protected virtual void Start() 
	{
		UIEventListener.Get(_bpCostBox.BuyButton).onClick += HandleButtonClicked;
		UIEventListener.Get(_qpCostBox.BuyButton).onClick += HandleButtonClicked;
		GameSocket.FrameReceived += HandleFrameReceived;
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_bpCostBox.BuyButton).onClick -= HandleButtonClicked;
		UIEventListener.Get(_qpCostBox.BuyButton).onClick -= HandleButtonClicked;
		GameSocket.FrameReceived -= HandleFrameReceived;
	}

	#endregion // MonoBehaviour
    
    #region Event Handlers

    /// <summary>
    /// Only TickManager frames with an AddUnit or UpgradeUnit response are handled. The analytics
    /// balance key follows the currency chosen at click time.
    /// </summary>
    private void HandleFrameReceived(TickApi.ServerOutbound frame)
    {
		if (frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickManager)
		{
			Dictionary<string, object> properties = new Dictionary<string, object>()
			{
				{"currency"	,_selectedCurrency},
				{"price"	,_selectedCost},
			};
			string currencyKey = _selectedCurrency == TickApi.CurrencyEnum.Bp ? "bp_balance" : "qp_balance";

			if (frame.TickManager.Response == TickApi.TickManagerResponse.ResponseEnum.AddUnit)
			{
				// The cast requires the page to have been built with a StoreBuyUnitItem whenever
				// an AddUnit reply arrives.
				StoreBuyUnitItem buyUnitItem = (StoreBuyUnitItem)_item;
				properties.Add("unit", buyUnitItem.UnitStats.TickObjectName);
				properties.Add("tier", buyUnitItem.UnitStats.Tier);
                if (frame.TickManager.AddUnit.Result)
                {
					// Success reports the balance predicted at click time, while failure reports
					// the balance before the purchase.
					properties.Add(currencyKey, _predictedBalance);
					Analytics.SendEvent("Store: Buy Unit Success", properties);
                    OverlayManager.PopAllOverlays();
					ToastManager.ShowMessage("success_icon", string.Empty, Unit.GetDisplayName(buyUnitItem.UnitStats));
                }
                else
				{
					properties.Add(currencyKey, _currentBalance);
					properties.Add("error", frame.TickManager.AddUnit.Error.ToString());
					Analytics.SendEvent("Store: Buy Unit Failure", properties);

					switch (frame.TickManager.AddUnit.Error)
					{
						case TickApi.AddUnitResponse.ErrorEnum.NotPurchasable:
							ToastManager.ShowMessage("notification_error_img", "toast_add_unit_not_purchasable", Unit.GetDisplayName(buyUnitItem.UnitStats));
						break;
						case TickApi.AddUnitResponse.ErrorEnum.Unaffordable:
							ToastManager.ShowMessage("notification_error_img", "toast_add_unit_unaffordable", Unit.GetDisplayName(buyUnitItem.UnitStats), _selectedCurrency.ToString().ToUpper());
						break;
                        default:
							ToastManager.ShowMessage("notification_error_img", "toast_recruit_unit_error", Unit.GetDisplayName(buyUnitItem.UnitStats));
						break;
					}
				}
			}
			else if (frame.TickManager.Response == TickApi.TickManagerResponse.ResponseEnum.UpgradeUnit)
			{
				// Upgrade analytics report BaseUnitStats as the unit and UnitStats as the upgrade
				// target.
				StoreUpgradeUnitItem upgradeUnitItem = (StoreUpgradeUnitItem)_item;
				properties.Add("unit", upgradeUnitItem.BaseUnitStats.TickObjectName);
				properties.Add("tier", upgradeUnitItem.BaseUnitStats.Tier);
				properties.Add("unit_upgrade", upgradeUnitItem.UnitStats.TickObjectName);
                if (frame.TickManager.UpgradeUnit.Result)
				{
					properties.Add(currencyKey, _predictedBalance);
					Analytics.SendEvent("Store: Upgrade Unit Success", properties);

					// The upgrade effect is queued for the unit's inventory index before all
					// overlays are closed.
					LevelUpFxManager.QueueUpgradeFx(upgradeUnitItem.UnitInventoryIndex);
					OverlayManager.PopAllOverlays();
					ToastManager.ShowMessage("success_icon", "toast_upgrade_unit_success", Unit.GetDisplayName(upgradeUnitItem.BaseUnitStats), Unit.GetDisplayName(upgradeUnitItem.UnitStats));
				}
				else
				{
					properties.Add(currencyKey, _currentBalance);
					properties.Add("error", frame.TickManager.UpgradeUnit.Error.ToString());
					Analytics.SendEvent("Store: Upgrade Unit Fail", properties);

					switch (frame.TickManager.UpgradeUnit.Error)
					{
						case TickApi.UpgradeUnitResponse.ErrorEnum.DeletedUnit:
							ToastManager.ShowMessage("notification_error_img", "toast_upgrade_unit_deleted_unit", Unit.GetDisplayName(upgradeUnitItem.BaseUnitStats), Unit.GetDisplayName(upgradeUnitItem.UnitStats));
						break;
						
						// The case below shouldn't happen as the store *should* not be showing any units for upgrade if requirements aren't met.
						case TickApi.UpgradeUnitResponse.ErrorEnum.Requirements:
							ToastManager.ShowMessage("notification_error_img", "toast_upgrade_unit_requirements", Unit.GetDisplayName(upgradeUnitItem.BaseUnitStats), Unit.GetDisplayName(upgradeUnitItem.UnitStats));
						break;
						case TickApi.UpgradeUnitResponse.ErrorEnum.Unaffordable:
							ToastManager.ShowMessage("notification_error_img", "toast_upgrade_unit_unaffordable", Unit.GetDisplayName(upgradeUnitItem.BaseUnitStats), Unit.GetDisplayName(upgradeUnitItem.UnitStats), _selectedCurrency.ToString().ToUpper());	
						break;
						default:
							ToastManager.ShowMessage("notification_error_img", "toast_upgrade_unit_error", Unit.GetDisplayName(upgradeUnitItem.BaseUnitStats), Unit.GetDisplayName(upgradeUnitItem.UnitStats));
						break;
					}
				}
			}
		}
    }

    /// <summary>
    /// Clicks are ignored while the page is inactive or has no item.
    /// </summary>
    private void HandleButtonClicked(GameObject clickedObject)
    {
		if(!IsActive || _item == null) 
		{ 
			return;
		}

		// The clicked box is found by comparing GameObjects with each box's buy button. Any other
		// object returns without firing the event.
		if (_bpCostBox.BuyButton == clickedObject)
		{
			_selectedCurrency = TickApi.CurrencyEnum.Bp;
			_selectedCost = _item.BpCost;
			// For example, a BP balance of 300 and a cost of 500 give -200, so the prompt path
			// runs instead of a request.
			_predictedBalance = Preferences.Bp - _item.BpCost;
			_currentBalance = Preferences.Bp;
		}
		else if (_qpCostBox.BuyButton == clickedObject)
		{
			_selectedCurrency = TickApi.CurrencyEnum.Qp;
			_selectedCost = _item.QpCost;
			_predictedBalance = Preferences.Qp - _item.QpCost;
			_currentBalance = Preferences.Qp;
		}
		else
		{	// If neither button is clicked, no action
			return;
		}

		if (_predictedBalance >= 0)
		{
			if (_item is StoreBuyUnitItem)
			{
				TickApi.ServerInbound frame = RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.AddUnit);
				frame.TickManager.AddUnit.Currency = _selectedCurrency;
				frame.TickManager.AddUnit.UnitId = _item.ItemId;
				GameSocket.Send(frame);
				
			}
			else if (_item is StoreUpgradeUnitItem)
			{
				TickApi.ServerInbound frame = RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.UpgradeUnit);
				frame.TickManager.UpgradeUnit.Currency = _selectedCurrency;
				frame.TickManager.UpgradeUnit.UnitId = _item.ItemId;
				// The inventory index is sent as uint, so it is assumed to be non-negative.
				frame.TickManager.UpgradeUnit.Index = (uint)((StoreUpgradeUnitItem)_item).UnitInventoryIndex;

				GameSocket.Send(frame);
			}
		}
        else
        {
            if (_selectedCurrency == TickApi.CurrencyEnum.Qp)
            {
                // Choosing "yes" closes the prompt's overlay and opens the IAP page. The BP prompt
                // below offers only an acknowledgement.
                GenericPrompt prompt = GenericPrompt.Create("prompt_insufficient_qp_title", "prompt_insufficient_qp_text", "yes", delegate(GenericPrompt closedPrompt) {
					closedPrompt.ParentOverlay.Close();
					LobbyTopBar.ShowIapPage("not enough qp prompt");
				}, "no", null);
                OverlayManager.PushOverlay(BlankOverlay.Create(), prompt, -5.0f);
            }
            else // if TickApi.CurrencyEnum.Bp
			{
                GenericPrompt prompt = GenericPrompt.Create("prompt_insufficient_bp_title", "prompt_insufficient_bp_text", "okay", null, string.Empty, null);
                OverlayManager.PushOverlay(BlankOverlay.Create(), prompt, -5.0f);
			}
        }

		// The event fires after either outcome, whether a request was sent or a prompt was shown.
		if (_recruitButtonClicked != null)
		{
			_recruitButtonClicked();
		}
    }

    #endregion // Event Handlers
}
