/*
 * A grid slot in the equipment tab that turns placing or removing a gem into server requests:
 * equipping first unequips the gem from any earlier holder, then equips it on the tab's current
 * unit, and releasing sends an unequip. Lock and Unlock switch the slot between a locked sprite
 * with a level label and the normal sprite. A locked or inactive slot reports no collision. Server
 * replies come through a socket event that is subscribed in Start and removed in OnDestroy, and
 * only failed equip or unequip replies produce toasts.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipTabGemTileGridSlot : EquipTabGemSlot
{
	public int SpriteDepth;
	
	[SerializeField]
	private UILabel _lockedLabel;
	[SerializeField]
	private UISprite _sprite;
	
	private bool _locked;

	private const string kNormalSpriteName = "item_platform";
	private const string kLockedSpriteName = "item_platform_locked";
	
	public UISprite Sprite
	{
		get
		{
			return _sprite;
		}
	}
	
	public override void SetGem(EquipTabGemIcon gemIcon, bool equip)
	{
		if (equip)
		{
			// An index of -1 means the gem has no holder. Otherwise the unequip for that unit's
			// index is sent before the equip below, over the same socket.
			if (gemIcon.EquippedUnitIndex != -1)
			{
				// Unequip the gem from the last holder
				TickApi.ServerInbound inbound = RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.UnequipGem);
				inbound.TickManager.UnequipGem.GemId = gemIcon.Gem.Id;
				inbound.TickManager.UnequipGem.Index = (uint) gemIcon.EquippedUnitIndex;
				GameSocket.Send(inbound);

				var nameOfGem = GemData.GetNameOfGem(gemIcon.Gem);
				var nameOfUnit = Unit.GetDisplayName(ResourceManager.GetClientUnitStats(gemIcon.EquippedUnit.UnitId));
				// The success toast and the reset of the index below happen as soon as the request
				// is sent, without waiting for the server's reply.
				ToastManager.ShowMessage("success_icon", "toast_unequip_gem_success", nameOfGem, nameOfUnit);
				gemIcon.EquippedUnitIndex = -1;
			}

			TickApi.ServerInbound eqInbound = RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.EquipGem);
			eqInbound.TickManager.EquipGem.GemId = gemIcon.Gem.Id;
			// The target is the unit the tab currently shows, not the gem's previous holder.
			eqInbound.TickManager.EquipGem.Index = (uint) EquipTab.Unit.Index;
			GameSocket.Send(eqInbound);

			
			var eqDict = new Dictionary<string, object>();
			eqDict["unit"] = Unit.GetDisplayName(EquipTab.Unit.ClientStats);
			eqDict["relic_name"] = GemData.GetNameOfGem(gemIcon.Gem);
			Analytics.SendEvent("Champ: Relic Equip", eqDict);
		}

		// The base call runs whether or not equip is set. With equip false, no request is sent and
		// only the base handling of the slot happens.
		base.SetGem(gemIcon, equip);
	}
	
	public override void ReleaseGem(bool equip)
	{
		// A null icon means the slot is empty, so there is nothing to unequip.
		if (_gemIcon != null && equip)
		{
			TickApi.ServerInbound inbound = RequestFactory.CreateManagerRequest(TickApi.TickManager.FunctionEnum.UnequipGem);
			inbound.TickManager.UnequipGem.GemId = _gemIcon.Gem.Id;
			inbound.TickManager.UnequipGem.Index = (uint) EquipTab.Unit.Index;
			GameSocket.Send(inbound);
		}

		base.ReleaseGem(equip);
	}
	
	public override bool CollisionCheck(Vector2 position)
	{
		// Returning false here makes a locked slot or a hidden grid cell report no collision at
		// any position.
		if (_locked || !gameObject.activeInHierarchy)
			return false;

		return base.CollisionCheck(position);
	}
	
	public void Hide()
	{
		gameObject.SetActive(false);
	}
	
	public void Lock(int requiredLevel)
	{
		gameObject.SetActive(true);
		_locked = true;
		_sprite.spriteName = kLockedSpriteName;

		// The label shows the required level through a localized format wrapped in a fixed colour
		// tag.
		_lockedLabel.SetFormat("[83ff4d]{0}", new LanguageFormat("gem_page_grid_unlock",
			requiredLevel));
		_lockedLabel.gameObject.SetActive(true);
	}
	
	public void Unlock()
	{
		gameObject.SetActive(true);
		_locked = false;
		_sprite.spriteName = kNormalSpriteName;
		
		_lockedLabel.gameObject.SetActive(false);
	}

    protected override void Awake()
    {
	    base.Awake();

	    // Every slot starts unlocked with its label hidden until Lock or Unlock is called.
	    _locked = false;
		_lockedLabel.gameObject.SetActive(false);
    }

    protected virtual void Start()
    {
        // Start and OnDestroy pair up, so a destroyed slot does not stay attached to the static
        // socket event.
        GameSocket.FrameReceived += HandleFrameReceived;
    }

    protected virtual void OnDestroy()
    {
        GameSocket.FrameReceived -= HandleFrameReceived;
    }

    private void HandleFrameReceived(TickApi.ServerOutbound frame)
    {
        if (frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickManager)
        {
            if (frame.TickManager.Response == TickApi.TickManagerResponse.ResponseEnum.EquipGem)
            {
                // Successful replies do nothing here, and error values without a case show no
                // toast.
                if (!frame.TickManager.EquipGem.Result)
                {
                    switch (frame.TickManager.EquipGem.Error)
                    {
                        case TickApi.EquipGemResponse.ErrorEnum.AlreadyEquipped:
                            ToastManager.ShowMessage("notification_error_img", "toast_equip_gem_already_equipped");
                            break;
                        case TickApi.EquipGemResponse.ErrorEnum.BadGemId:
                            ToastManager.ShowMessage("notification_error_img", "toast_equip_gem_bad_gem_id");
                            break;
                        case TickApi.EquipGemResponse.ErrorEnum.BadUnit:
                            ToastManager.ShowMessage("notification_error_img", "toast_equip_gem_bad_unit");
                            break;
                        case TickApi.EquipGemResponse.ErrorEnum.MaxGems:
                            ToastManager.ShowMessage("notification_error_img", "toast_equip_gem_max_gems");
                            break;
                    }
                }
            }
            else if (frame.TickManager.Response == TickApi.TickManagerResponse.ResponseEnum.UnequipGem)
            {
                if (!frame.TickManager.UnequipGem.Result)
                {
                    switch (frame.TickManager.UnequipGem.Error)
                    {
                        case TickApi.UnequipGemResponse.ErrorEnum.BadUnit:
                            ToastManager.ShowMessage("notification_error_img", "toast_unequip_gem_bad_unit");
                            break;
                        case TickApi.UnequipGemResponse.ErrorEnum.NotEquipped:
                            ToastManager.ShowMessage("notification_error_img", "toast_equip_gem_not_equipped");
                            break;
                    }
                }
            }
        }
    }
}
