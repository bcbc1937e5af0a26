/*
 * Holds the data passed to StoreBuyItemPage. The base class carries display text and BP/QP costs.
 * The subclasses add unit stats for recruiting, or base stats plus an inventory index for
 * upgrades.
 */
using UnityEngine;

public class StoreBuyItem
{
    public string ItemId;
    public GameObject ItemImage;
    public string PageTitle;
    public object[] PageValues;
    // Cost Box Properties
    public string HeaderText;
    public string ButtonText;
    public int BpCost;
    public int QpCost;
}

public class StoreBuyUnitItem : StoreBuyItem
{
	public TickShared.ClientUnitStats UnitStats;
}

public class StoreUpgradeUnitItem : StoreBuyItem
{
	public TickShared.ClientUnitStats UnitStats;
	public TickShared.ClientUnitStats BaseUnitStats;
	public int UnitInventoryIndex;
}
