/*
 * Wraps one gem attribute entry from the gem config and reads its name, visual, description key
 * and per-type value on each access; its category comes from the shared GemData.
 */
using System.Collections.Generic;

public class GemAttributeData {
	private string _id;
	private Dictionary<string, object> _data;	
	
	public GemAttributeData(string id, Dictionary<string, object> data)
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

	public string Category
	{
		get { return GemData.CategoryForAttribute(_id); }
	}

	public LanguageFormat Description(string type)
	{
		string langKey = Utility.GetValue<string>(_data, "description", null);
		return new LanguageFormat(langKey, Value(type));
	}

	public float Value(string type)
	{
		// The "value" map holds one number per gem type, keyed by the type string.
		var values = Utility.GetValue<Dictionary<string, object>>(_data, "value", null);
		return (float)Utility.GetValue<double>(values, type, 0);
	}
}
