/*
 * Serves unit level tables parsed from JSON. The root holds a "unit_level_conf" object keyed by
 * tier number as text. Each tier is an array of level entries: the array index is the level, and
 * each entry has an "xp" threshold and may carry a price or a "bonus". The table loads on first
 * use from the ConfigManager value or, without one, from a bundled resource, and reloads when
 * UpdateConf reports a change. Every public method is static and reads this one cached table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using UnityEngine;

public class UnitLevelData
{
	private const string kUnitLevelDataPath = "UnitLevel";
	
	/// <summary>
	/// The inner per-tier table, not the whole JSON root.
	/// </summary>
	private Dictionary<string, object> _data;
	public UnitLevelData(Dictionary<string, object> data)
	{
		_data = data["unit_level_conf"] as Dictionary<string, object>;
	}
	
	private static UnitLevelData _cachedData = null;
	private static UnitLevelData _unitLevelData
	{
		get
		{
			if (_cachedData == null)
			{
				UpdateData();
			}
			return _cachedData;
		}
		set
		{
			_cachedData = value;
		}
	}

	/// <summary>
	/// The level lookups below assume entries are sorted by rising xp.
	/// </summary>
	public static Dictionary<string, object>[] XpListForTier(int tier)
	{
		return _unitLevelData._data[tier.ToString()] as Dictionary<string, object>[];
	}
	public static int MaxXpForTier(int tier)
	{
		var data = XpListForTier(tier);
		int maxXp = 0;
		if (data.Length > 0)
		{
			// Threshold of the last entry, the top level; an empty tier gives 0.
			maxXp = (int)data[data.Length-1]["xp"];
		}
		return maxXp;
	}
	
	public static int MinXpForLevel(int tier, int level)
	{
		var data = XpListForTier(tier);
		
		// Levels past the table give 0.
		if (level < data.Length)
		{
			return (int)data[level]["xp"];
		}
		
		return 0;
	}
	
	public static int CurrentLevelForXp(int tier, int xp)
	{
		int minXp = 0;
		var xpData = XpListForTier(tier);
		
		// Scans from the top level down and returns the first index whose threshold the XP meets.
		// With thresholds 0, 100 and 250, xp 120 gives level 1 and xp 400 gives level 2; XP below
		// every threshold gives level 0.
		for (int i = xpData.Length-1; i >= 0; --i)
		{
			var xpSet = xpData[i];
			minXp = (int)xpSet["xp"];
			if (xp >= minXp)
			{
				return i;
			}
		}
		return 0;
	}

	public static int NextLevelForXp(int tier, int xp)
	{
		var xpData = XpListForTier(tier);

		int current = CurrentLevelForXp(tier, xp);
		// Clamped to the last index, so at the top level the next level equals the current one,
		// which is how IsMaxLevelForXp detects the cap.
		return Mathf.Clamp(current+1, 0, xpData.Length-1);
	}
	
	public static bool IsMaxLevelForXp(int tier, int xp)
	{
		return CurrentLevelForXp(tier, xp) == NextLevelForXp(tier, xp);
	}
	
	public static int LevelUpPriceForXp(int tier, int xp)
	{
		var nextLevel = NextLevelForXp(tier, xp);
		var xpData = XpListForTier(tier);
		
		// Price of reaching the next level; at max level this is the top entry's own price.
		return PricingUpgradeConf.GetQpPrice(xpData[nextLevel]["state"] as string, xpData[nextLevel]["price"] as string);
	}
	
	public static float AttributeBonusForUnit(Unit unit, string attributeId)
	{	
		float bonus = 0f;
		var tier = unit.ClientStats.Tier;
		var levelData = XpListForTier(tier);
		// Adds up every attribute bonus with the given id from levels the unit's XP has reached,
		// so bonuses from several levels stack.
		foreach (var xpLevel in levelData)
		{
			if (!xpLevel.ContainsKey("bonus"))
			{
				continue;
			}
			
			int xpNeeded = Utility.GetValue<int>(xpLevel, "xp", 0);
			if (unit.ServerUnit.Xp < xpNeeded)
			{
				continue;
			}
			
			
			var bonusInfo = Utility.GetValue<Dictionary<string, object>>(xpLevel, "bonus", null);
			var type = Utility.GetValue<string>(bonusInfo, "type", null);			
			if (type != "attribute")
			{
				continue;
			}
					
			var attribute = Utility.GetValue<Dictionary<string, object>>(bonusInfo, "attribute", null);
			var id = Utility.GetValue<string>(attribute, "id", null);
			float value = (float)Utility.GetValue<double>(attribute, "value", 0);
			if (id == attributeId)
			{
				bonus += value;
			}
		}
		return bonus;
	}
	
	public static int GemSlotsForTier(int tier)
	{
		int bonus = 0;
		var tierData = XpListForTier(tier);
		// Counts gem slots across all levels of the tier, reached or not.
		foreach (var xpLevel in tierData)
		{
			if (!xpLevel.ContainsKey("bonus"))
			{
				continue;
			}
			
			var bonusInfo = Utility.GetValue<Dictionary<string, object>>(xpLevel, "bonus", null);
			var type = Utility.GetValue<string>(bonusInfo, "type", null);			
			if (type == "gem_slot")
			{
				var count = Utility.GetValue<int>(bonusInfo, "count", 0);
				bonus += count;
			}
		}
		return bonus;
	}

	public static int GemSlotsForUnit(Unit unit)
	{
		var tier = unit.ClientStats.Tier;
		var gemSlots = UnitLevelData.GemSlotLevelRequirements(tier);
		
		// Each requirement is a level, and the unit unlocks one slot per requirement its current
		// level meets. With requirements 2, 2 and 5 and level 3, two slots are unlocked.
		var level = UnitLevelData.CurrentLevelForXp(unit.ClientStats.Tier, (int)unit.ServerUnit.Xp);
		
		int unlockedSlots = 0;
		foreach (var slot in gemSlots)
		{
			if (level >= slot)
			{
				++unlockedSlots;
			}
		}
		return unlockedSlots;
	}
	
	public static List<int> GemSlotLevelRequirements(int tier)
	{
		List<int> slotLevels = new List<int>();
		var tierData = XpListForTier(tier);
		foreach (var xpLevel in tierData)
		{
			if (!xpLevel.ContainsKey("bonus"))
			{
				continue;
			}
			
			var bonusInfo = Utility.GetValue<Dictionary<string, object>>(xpLevel, "bonus", null);
			var type = Utility.GetValue<string>(bonusInfo, "type", null);			
			if (type == "gem_slot")
			{
				int xp = Utility.GetValue<int>(xpLevel, "xp", 0);
				var count = Utility.GetValue<int>(bonusInfo, "count", 0);
				for (int i = 0; i < count; ++i)
				{
					// Lists the unlocking level once per slot, so an entry with count 2 at level 2
					// adds 2 twice. The level comes from running the entry's xp through
					// CurrentLevelForXp.
					slotLevels.Add(UnitLevelData.CurrentLevelForXp(tier, xp));
				}
			}
		}
		return slotLevels;
	}

	/// <summary>
	/// Updates all the config data.
	/// </summary>
	/// <param name="changedConfigs">List of ConfigKeys that were changed since last update.</param>
	public static void UpdateConf(List<ConfigKey> changedConfigs)
	{
		// Reloads only when the unit level config is among the changed keys.
		if (changedConfigs.Contains(ConfigKey.UnitLevelConf))
		{
			UpdateData();
		}
	}

	private static void UpdateData()
	{
		var config = ConfigManager.GetConfig(ConfigKey.UnitLevelConf);
		string currentData = null;
		// The config value wins; the bundled UnitLevel resource is used only when there is no
		// config value.
		if (config != null && config.Value != null)
		{
			currentData = config.Value as string;
		}
		else
		{
			var asset = Resources.Load(kUnitLevelDataPath) as TextAsset;
			currentData = asset.text;
		}						
		
		using (TextReader textReader = new StringReader(currentData))
		{
			JsonReader jsonReader = new JsonReader(textReader);				
			// Replaces the cached table, so later calls see the new data at once.
			_unitLevelData = new UnitLevelData(jsonReader.Deserialize<Dictionary<string, object>>());
		}
	}
}
