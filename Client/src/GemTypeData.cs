/*
 * Wraps one gem type entry from the gem config: it reads name and visual on each access and turns
 * its price id into a price through PricingUpgradeConf.
 */
using System.Collections.Generic;
using UnityEngine;

public class GemTypeData {
	private string _id;
	private Dictionary<string, object> _data;
	
	public GemTypeData(string id, Dictionary<string, object> data)
	{
		_id = id;
		_data = data;
	}

	public string Id
	{
		get { return _id; }
	}

	public string Name
	{
		get { return Utility.GetValue<string>(_data, "name", null); }
	}

	public string Visual
	{
		get { return Utility.GetValue<string>(_data, "visual", null); }
	}

	public int Price
	{
		get {
			var priceId = Utility.GetValue<string>(_data, "price", null);

			return PricingUpgradeConf.PriceOfGemType(priceId);
		}
	}
}
