/*
 * Acts as the drop target that sells a gem: placing an icon here sends a sell request over the
 * game socket, sends an analytics event, destroys the icon and clears the focus panel. Socket
 * frames are watched while the slot exists; a sell response shows a success toast and a second
 * analytics event, or an error toast for the two known errors.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipTabGemSellSlot : EquipTabGemSlot {

	/// <summary>
	/// The gem from the most recent SetGem, used to name the gem in the success event.
	/// </summary>
	private TickApi.Gem _gemBeingSold;

	protected virtual void Start()
	{
		GameSocket.FrameReceived += HandleFrameReceived;
	}

	protected virtual void OnDestroy()
	{
		GameSocket.FrameReceived -= HandleFrameReceived;
	}

	/// <summary>
	/// Ignores equip; the icon is destroyed here, before the server answers.
	/// </summary>
	public override void SetGem(EquipTabGemIcon gemIcon, bool equip)
	{
		TickApi.ServerInbound frame = RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.SellGem);
		frame.TickManager.SellGem.GemId = gemIcon.Gem.Id;
		GameSocket.Send(frame);

		_gemBeingSold = gemIcon.Gem;
		
		Dictionary<string, object> analyticEventContext = new Dictionary<string, object>();
		analyticEventContext["relic_name"] = GemData.GetNameOfGem(gemIcon.Gem);
		analyticEventContext["bp"] = GemData.GetPriceOfGem(gemIcon.Gem);
		Analytics.SendEvent("Champ: Relic Sell", analyticEventContext);

		Destroy(gemIcon.gameObject);
		EquipTabGemFocus.DisplayForGem(null);
		Unhighlight();
	}

	private void HandleFrameReceived(TickApi.ServerOutbound frame)
	{
		// Only sell responses are handled; errors other than the two listed show nothing.
		if (frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickManager &&
		    frame.TickManager.Response == TickApi.TickManagerResponse.ResponseEnum.SellGem) {
			if (frame.TickManager.SellGem.Result) {
				AudioManager.PlaySound("Audio/UI/sfx_ui_item_sell");
				ToastManager.ShowMessage("success_icon", "toast_sell_gem_success");
				
				Dictionary<string, object> analyticEventContext = new Dictionary<string, object>();
				analyticEventContext["relic_name"] = GemData.GetNameOfGem(_gemBeingSold);
				analyticEventContext["bp"] = GemData.GetPriceOfGem(_gemBeingSold);
				Analytics.SendEvent("Champ: Relic Sell Success", analyticEventContext);
			} else {
				switch (frame.TickManager.SellGem.Error) {
				case TickApi.SellGemResponse.ErrorEnum.BadGemId:
					ToastManager.ShowMessage("notification_error_img", "toast_equip_gem_bad_gem_id");
					break;
				case TickApi.SellGemResponse.ErrorEnum.InvalidPrice:
					ToastManager.ShowMessage("notification_error_img", "toast_sell_gem_invalid_price");
					break;
				}
			}
		}
	}
}
