// Stand-in for Unibill: billing that lists the products a host or test registers and ends every purchase unpaid unless a test's own call lets the next one succeed.
using System;
using System.Collections.Generic;
using System.Linq;

public enum UnibillState
{
	SUCCESS,
	CRITICAL_ERROR
}

public class PurchasableItem
{
	public PurchasableItem(string id, string localizedPriceString)
	{
		Id = id;
		this.localizedPriceString = localizedPriceString;
	}

	public string Id { get; private set; }
	public string localizedPriceString { get; private set; }
}

namespace Unibill
{
	public class Purchase
	{
		public Purchase(string purchaseData, string receipt)
		{
			this.purchaseData = purchaseData;
			this.receipt = receipt;
		}

		public string purchaseData { get; private set; }
		public string receipt { get; private set; }
	}
}

public static class Unibiller
{
	private static readonly List<Tuple<PurchasableItem, Unibill.Purchase>> _purchases = new List<Tuple<PurchasableItem, Unibill.Purchase>>();

	public static event Action<UnibillState> onBillerReady;
	public static event Action<PurchasableItem> onPurchaseComplete;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<PurchasableItem> onPurchaseCancelled;

	public static PurchasableItem[] AllPurchasableItems { get; private set; } = new PurchasableItem[0];

	/// <summary>Set only by a test: the next purchase is paid and completes; it resets after use.</summary>
	public static bool NextPurchaseSucceeds { get; set; }

	/// <summary>The store's product list (the code gives Unibill none); registered by a host or test.</summary>
	public static void SetItems(params PurchasableItem[] items) { AllPurchasableItems = items; }

	public static void Initialise()
	{
		UnityEngine.Debug.Log("[Unibill] Initialise: " + AllPurchasableItems.Length + " products");
		onBillerReady?.Invoke(UnibillState.SUCCESS);
	}

	public static PurchasableItem GetPurchasableItemById(string id) { return Array.Find(AllPurchasableItems, i => i.Id == id); }

	public static void initiatePurchase(PurchasableItem item)
	{
		UnityEngine.Debug.Log("[Unibill] initiatePurchase " + item.Id + (NextPurchaseSucceeds ? ": paid" : ": unpaid"));
		if (!NextPurchaseSucceeds)
		{
			onPurchaseFailed?.Invoke(item);
			return;
		}
		NextPurchaseSucceeds = false;
		_purchases.Add(Tuple.Create(item, new Unibill.Purchase("{\"productId\":\"" + item.Id + "\"}", "receipt-" + item.Id + "-" + _purchases.Count)));
		onPurchaseComplete?.Invoke(item);
	}

	public static Unibill.Purchase[] GetAllPurchaseReceipts(PurchasableItem item) { return _purchases.Where(p => p.Item1 == item).Select(p => p.Item2).ToArray(); }
}
