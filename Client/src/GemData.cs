/*
 * Loads the gem configuration JSON and answers lookups about gem attributes, categories, types,
 * prices and names. A static instance holds the parsed data; it is built on first access and
 * rebuilt when the gem config changes. Other helpers match inventory gems to units by id and
 * convert gems between the TickApi and TickShared shapes, filling attribute modifiers from the
 * config.
 */
using System.Collections.Generic;

using UnityEngine;
using JsonFx.Json;

public class GemData
{
	const string kGemDataPath = "GemData";

	private Dictionary<string, GemAttributeData> _gemAttributes = new Dictionary<string, GemAttributeData>();
	private Dictionary<string, GemTypeData> _gemTypes = new Dictionary<string, GemTypeData>();
	private Dictionary<string, object> _dataDict;
	private static GemData _cachedGemData = null;

	public static List<string> GemTypes
	{
		get
		{
			var types = Utility.GetValue<Dictionary<string, object>>(_gemData._dataDict, "gem_types", null);
						
			return new List<string>(types.Keys);
		}
	}

	/// <summary>
	/// The first read triggers UpdateData, and later reads reuse the cache until UpdateConf
	/// replaces it.
	/// </summary>
	private static GemData _gemData
	{
		get
		{
			if (_cachedGemData == null)
			{
				UpdateData();
			}

			return _cachedGemData;
		}
		set { _cachedGemData = value; }
	}

	public static void UpdateConf(List<ConfigKey> changedConfigs)
	{
		if (changedConfigs.Contains(ConfigKey.GemConf))
		{
			UpdateData();
		}
	}

	private static void UpdateData()
	{
		ConfigValue conf = ConfigManager.GetConfig(ConfigKey.GemConf);
		
		string configJson = null;
		
		// The remote config wins when it is present; otherwise the bundled GemData text asset from
		// Resources is parsed.
		if (conf != null && conf.Value != null)
		{
			configJson = conf.Value as string;
		}
		else
		{
			var file = Resources.Load(kGemDataPath) as TextAsset;
			configJson = file.text;
		}

		using (var stream = new System.IO.StringReader(configJson))
		{
			var reader = new JsonReader(stream);
			
			_gemData = new GemData(reader.Deserialize<Dictionary<string, object>>());
		}
	}

	/// <summary>
	/// Builds id-keyed tables for attributes and types once, so later lookups are dictionary hits;
	/// the raw dictionary is kept for the category list, which is scanned on each call.
	/// </summary>
	public GemData(Dictionary<string, object> data)
	{
		_dataDict = data;

		var attributes = Utility.GetValue<Dictionary<string, object>>(_dataDict, "gem_attributes", null);
		foreach (var id in attributes.Keys)
		{
			var attribute = Utility.GetValue<Dictionary<string, object>>(attributes, id, null);
			_gemAttributes.Add(id, new GemAttributeData(id, attribute));
		}

		var gemTypes = Utility.GetValue<Dictionary<string, object>>(_dataDict, "gem_types", null);
		foreach (var id in gemTypes.Keys)
		{
			var gemType = Utility.GetValue<Dictionary<string, object>>(gemTypes, id, null);
			_gemTypes.Add(id, new GemTypeData(id, gemType));
		}
	}

	public static string CategoryForAttribute(string attributeId)
	{
		var categories = Utility.GetValue<Dictionary<string, object>[]>(_gemData._dataDict, "gem_attribute_categories", null);

		// Categories are scanned in config order and the first one that lists the attribute wins;
		// no match logs an error and returns null.
		foreach (var category in categories)
		{
			var categoryName = Utility.GetValue<string>(category, "id", null);
			var attributes = Utility.GetValue<string[]>(category, "attributes", null);

			if (System.Linq.Enumerable.Contains(attributes, attributeId))
			{
				return categoryName;
			}
		}

		Debug.LogError("Category not found for attribute: " + attributeId);

		return null;
	}

	public static GemAttributeData GetAttributeOfGem(TickApi.Gem gem, string category)
	{
		foreach (var attributeId in gem.AttributeIds)
		{
			// Attribute ids are numbers on the gem but string keys in the config, so ToString runs
			// before both lookups.
			if (CategoryForAttribute(attributeId.ToString()) == category)
			{
				return _gemData._gemAttributes[attributeId.ToString()];
			}
		}

		Debug.LogError("Attribute of category " + category + " not found");

		return null;
	}

	public static GemTypeData GetTypeOfGem(TickApi.Gem gem)
	{
		// The dictionary indexer throws if the gem's type is absent from the config.
		return _gemData._gemTypes[gem.Type];
	}

	public static int GetPriceOfGem(TickApi.Gem gem) 
	{
		return GetTypeOfGem(gem).Price;
	}

	public static LanguageFormat GetNameOfGem(TickApi.Gem gem)
	{
		var prefix = GetAttributeOfGem(gem, "prefix").Name;
		var suffix = GetAttributeOfGem(gem, "suffix").Name;

		return new LanguageFormat("gem_page_gem_name", prefix, suffix);
	}

	public static List<TickApi.Gem> GetGemsForUnit(Unit unit)
	{
		List<TickApi.Gem> gemsForUnit = new List<TickApi.Gem>();

		if (ArmyManagement.Inventory != null)
		{
			foreach (TickApi.Gem gem in ArmyManagement.Inventory.Gems)
			{
				// Ids are compared element by element with SequenceEqual. Matching gems keep
				// inventory order, and a null inventory yields an empty list.
				var unitGemId = unit.ServerUnit.GemIds.Find(gemId => System.Linq.Enumerable.SequenceEqual(gemId, gem.Id));
				
				if (unitGemId != null)
				{
					gemsForUnit.Add(gem);
				}
			}
		}

		return gemsForUnit;
	}

	public static List<string> GetGemAttributesOfCategory(string categoryName)
	{
		var categories = Utility.GetValue<Dictionary<string, object>[]>(_gemData._dataDict, "gem_attribute_categories", null);

		foreach (var category in categories)
		{
			var categoryId = Utility.GetValue<string>(category, "id", null);

			if (categoryId == categoryName)
			{
				return new List<string>(Utility.GetValue<string[]>(category, "attributes", null));
			}
		}

		return null;
	}

	public static TickApi.Gem ConvertSharedGemToApiGem(TickShared.Gem gem)
	{
		TickApi.Gem apiGem = new TickApi.Gem();
		apiGem.Type = gem.GemType;
		List<uint> attrIds = new List<uint>();

		foreach (TickShared.UnitAttribute attr in gem.Attributes)
		{
			// The enum goes through int before the uint cast; only attribute ids are carried over,
			// not modifiers.
			attrIds.Add((uint)(int)attr.Id);
		}

		apiGem.AttributeIds = attrIds;
				
		return apiGem;
	}

	public static TickShared.Gem ConvertApiGemToSharedGem(TickApi.Gem gem)
	{
		TickShared.Gem sharedGem = new TickShared.Gem();
		sharedGem.GemType = gem.Type;
		sharedGem.Attributes = new List<TickShared.UnitAttribute>();

		for (int i = 0; i < gem.AttributeIds.Count; i++) {
			uint attrId = gem.AttributeIds[i];
			var attr = new TickShared.UnitAttribute();
			attr.Id = (TickShared.UnitAttribute.UnitAttributeType)(int)attrId;

			// Modifiers are chosen by position: index 0 takes the prefix attribute's value for
			// this gem type and index 1 the suffix's, while any further ids get no modifier
			// assigned here.
			if (i == 0) {
				attr.Modifier = GetAttributeOfGem(gem, "prefix").Value(gem.Type);
			} else if (i == 1) {
				attr.Modifier = GetAttributeOfGem(gem, "suffix").Value(gem.Type);
			}

			sharedGem.Attributes.Add(attr);
		}

		return sharedGem;
	}

	public static int UnitIndexForGem(TickApi.Gem gem)
	{
		// Returns the index in the full units list; deleted units still count toward the index but
		// are never matched, and -1 means no live unit holds the gem.
		for (var i = 0; i < ArmyManagement.Inventory.Units.Count; i++)
		{
			var unit = ArmyManagement.Inventory.Units[i];

			if (unit.Deleted) continue;

			foreach (var unitGemId in unit.GemIds)
			{
				if (System.Linq.Enumerable.SequenceEqual(gem.Id, unitGemId))
				{
					return i;
				}
			}
		}

		return -1;
	}
}
