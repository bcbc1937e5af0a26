/*
 * One chest tile in the store grid. StorePanel creates it with Create, fills it with UpdateChest,
 * and destroys it when the tab changes. The name stored by UpdateChest is what both the tile click
 * and the quick-buy button use to open the chest page and report the purchase attempt.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreChestItem : MonoBehaviour
{
	const string kPrefabPath = "UI/Store/StoreChestItem";//For screens that we want to uniquely determine the path
	[SerializeField]
	private UISprite _itemSprite;	
	[SerializeField]
	private UILabel _nameLabel;
	[SerializeField]
	private UILabel _battlePointsLabel;
	
	[SerializeField]
	private UIImageButton _quickBuyButton;
	
	[SerializeField]
	private GameObject _sizeObject;
	
	/// <summary>
	/// Set by UpdateChest and read by OnClick, so UpdateChest must run before a click can open the
	/// right chest.
	/// </summary>
	private string _chestName;
	
	public Vector2 Size { get { return _sizeObject.transform.localScale; } }
		
	public static StoreChestItem Create(UIGrid parent)
	{
        GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
        GameObject instantiated = (GameObject)Object.Instantiate(prefab);
		StoreChestItem chestItem = instantiated.GetComponent<StoreChestItem>();
		chestItem.transform.parent = parent.transform;
		// Setting transform.parent keeps the world transform, so the local scale is reset to the
		// prefab's own value and the position is zeroed; the grid lays out the final position.
		chestItem.transform.localScale = prefab.transform.localScale;
		chestItem.transform.localPosition = Vector3.zero;
		
		return chestItem;
	}
	
	public void UpdateChest(string chestName)
	{
		// Stored before the config lookup, so clicks still carry the name even when the chest has
		// no config entry.
		_chestName = chestName;

		Dictionary<string, object> chest = PricingUpgradeConf.GetStoreChest(chestName);
		if (chest == null)
		{
			return;
		}
		
		
		// A missing key leaves the label or sprite as it was.
		if (chest.ContainsKey("name"))
		{
			_nameLabel.SetFormat(chest["name"] as string);
		}
		
		if (chest.ContainsKey("image"))
		{	
			_itemSprite.spriteName = chest["image"] as string;
		}
	
		// Update the pricing data
		_battlePointsLabel.SetFormat("{0}{1}", "[qp_icon]", PricingUpgradeConf.QpPriceOfChest(chestName));
	}
	
	protected virtual void Start()
	{
		UIEventListener.Get(_quickBuyButton.gameObject).onClick += HandleQuickBuyClicked;
	}
	
	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_quickBuyButton.gameObject).onClick -= HandleQuickBuyClicked;
	}
	
	private void OnClick()
	{
		Overlay overlay = BlankOverlay.Create();	
		ChestPage page = ChestPage.Create(_chestName, null);
		
		OverlayManager.PushOverlay(overlay, page);
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		data["chest_name"] = _chestName;
		data["price"] = PricingUpgradeConf.QpPriceOfChest(_chestName);
		data["qp_balance"] = Preferences.Qp;
		Analytics.SendEvent("Store: Buy Chest", data);
	}
	
	private void HandleQuickBuyClicked(GameObject clickedObject)
	{
		OnClick();
	}
}
