// Stand-in for Unibill: billing that lists no products and ends every purchase unpaid.
using System;

/// <summary>
/// Initialise reports SUCCESS with an empty product list, so GetPurchasableItemById finds nothing
/// and initiatePurchase only raises onPurchaseFailed.
/// </summary>
public enum UnibillState
{
	SUCCESS,
	CRITICAL_ERROR
}

public class PurchasableItem
{
	public string Id { get; }
	public string localizedPriceString { get; }
}

namespace Unibill
{
	public class Purchase
	{
		public string purchaseData { get; }
		public string receipt { get; }
	}
}

public static class Unibiller
{
	public static event Action<UnibillState> onBillerReady;
	public static event Action<PurchasableItem> onPurchaseComplete;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<PurchasableItem> onPurchaseCancelled;

	public static PurchasableItem[] AllPurchasableItems { get; } = new PurchasableItem[0];

	public static void Initialise()
	{
		UnityEngine.Debug.Log("[Unibill] Initialise: " + AllPurchasableItems.Length + " products");
		onBillerReady?.Invoke(UnibillState.SUCCESS);
	}

	public static PurchasableItem GetPurchasableItemById(string id) { return Array.Find(AllPurchasableItems, i => i.Id == id); }

	public static void initiatePurchase(PurchasableItem item)
	{
		UnityEngine.Debug.Log("[Unibill] initiatePurchase " + item.Id + ": unpaid");
		onPurchaseFailed?.Invoke(item);
	}

	public static Unibill.Purchase[] GetAllPurchaseReceipts(PurchasableItem item) { return new Unibill.Purchase[0]; }
}
