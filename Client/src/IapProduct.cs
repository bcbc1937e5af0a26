/*
 * Holds one purchasable product built from two sources: server config sets the quantities, the
 * billing market sets the price, and either may set Id first.
 */
using Parsing;
using ProtoBuf;
using UnityEngine;

public class IapProduct
{
    public string Id; // This is also Sku
    public int BaseQuantity;
    public int BonusQuantity;
    /// <summary>
    /// Null until market data arrives, and IapManager.Products leaves out products without a price.
    /// </summary>
    public string Price;
    
	#region Constructor
	public IapProduct()
	{
	}
	#endregion Constructor
	
	#region Procedures
	public void ModifyProductFromServer(TickApi.IapProduct modifier)
	{
		Id = modifier.Sku;
		BaseQuantity = (int) modifier.BaseValue;
		BonusQuantity = (int) modifier.BonusValue;
	}

	public void ModifyProductFromMarket(PurchasableItem modifier)
	{
		Id = modifier.Id;
		Price = modifier.localizedPriceString;
	}
	#endregion Procedures
}
