/*
 * Reads pricing, unit, store, upgrade and chest settings from JSON config and answers price,
 * availability and store-layout queries from them. Pricing, unit and store sections load lazily on
 * first read, from the ConfigManager value when present or a bundled text resource otherwise.
 * Upgrade, multiplier and chest data exist only after UpdateConfs has been told their keys
 * changed. UpdateConfs also replaces any cached section whose key changed. Unit and chest entries
 * name a state and a price tier, which GetTierPrices resolves against the pricing section to reach
 * the qp and bp amounts, with -1 marking a price that cannot be found.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using JsonFx.Json;


public static class PricingUpgradeConf {
    const string kPricingConfPath = "PricingConf";
    const string kUnitConfPath = "UnitConf";
    const string kStoreConfPath = "StoreConf";

    const string kQpKey = "qp";
    const string kBpKey = "bp";

    /// <summary>
    /// Backing stores for the lazy properties below. Null means not loaded, so a getter calls
    /// UpdateData again on every read while the loaded value stays null.
    /// </summary>
    static Dictionary<string, object> _cachedPricingConf = null;
    static Dictionary<string, object> _cachedUnitConf = null;
    /// <summary>
    /// Set only by UpdateConfs. Until the upgrade config key is reported as changed, this stays
    /// null and every query on it returns its empty or default answer.
    /// </summary>
    static Dictionary<string, object> _upgradeConf = null;
    static Dictionary<string, object> _cachedStoreConf = null;
    static Dictionary<string, object> _upgradeMultiplierConf = null;

    /// <summary>
    /// Filled only by UpdateConfs from the chest config's chest_conf entry. GetConf and
    /// QpPriceOfChest read it.
    /// </summary>
    static Dictionary<string, object> _chestConf = null;

    /// <summary>
    /// Loads the pricing_conf section on first read. The setter lets UpdateConfs swap in a fresh
    /// copy.
    /// </summary>
    static Dictionary<string, object> _pricingConf {
        get {
            if (_cachedPricingConf == null) {
                _cachedPricingConf = UpdateData(ConfigKey.PricingConf, kPricingConfPath, "pricing_conf");
            }
            return _cachedPricingConf;
        }
        set {
            _cachedPricingConf = value;
        }
    }

    static Dictionary<string, object> _unitConf {
        get {
            if (_cachedUnitConf == null) {
                _cachedUnitConf = UpdateData(ConfigKey.UnitConf, kUnitConfPath, "unit_conf");
            }
            return _cachedUnitConf;
        }
        set {
            _cachedUnitConf = value;
        }
    }

    /// <summary>
    /// Which section is loaded depends on UI.IsForMobile at the first read, and the result stays
    /// cached. A later change of that flag takes effect only after UpdateConfs reloads StoreConf.
    /// </summary>
    static Dictionary<string, object> _storeConf {
        get {
            if (_cachedStoreConf == null) {
                _cachedStoreConf = UpdateData(ConfigKey.StoreConf, kStoreConfPath, _storeConfKey);
            }
            return _cachedStoreConf;
        }
        set {
            _cachedStoreConf = value;
        }
    }

    public static List<string> StoreCategories {
        get {
            // Copies the store's order array into a new list, so callers may change it. A missing
            // order gives an empty list.
            return new List<string>(Utility.GetValue<string[]>(_storeConf, "order", new string[] {}));
        }
    }

    static string _storeConfKey {
        get {
            return UI.IsForMobile ? "mobile_store_conf" : "tablet_store_conf";
        }
    }

    /// <summary>
    /// Reloads each cached section whose key is in the list, bypassing the lazy getters. Returns
    /// true if at least one of the five handled keys was present; an empty list, or a list with
    /// only other keys, returns false and changes nothing.
    /// </summary>
    static public bool UpdateConfs(List<ConfigKey> changedConfigs) {
        bool updated = false;

        if (changedConfigs.Contains(ConfigKey.PricingConf)) {
            _pricingConf = UpdateData(ConfigKey.PricingConf, kPricingConfPath, "pricing_conf");
            updated = true;
        }

        if (changedConfigs.Contains(ConfigKey.UnitConf)) {
            _unitConf = UpdateData(ConfigKey.UnitConf, kUnitConfPath, "unit_conf");
            updated = true;
        }

        if (changedConfigs.Contains(ConfigKey.UpgradeConf)) {
            // Upgrade data arrives as one document holding both the per-unit upgrade lists and the
            // tier multipliers, so both caches are refreshed together.
            Dictionary<string, object> upgradeData = DictionaryForConfigKey(ConfigKey.UpgradeConf);
            _upgradeConf = Utility.GetValue<Dictionary<string, object>>(upgradeData, "upgrade_conf", null);
            _upgradeMultiplierConf = Utility.GetValue<Dictionary<string, object>>(upgradeData, "upgrade_cost_multiplier", null);
            updated = true;
        }

        if (changedConfigs.Contains(ConfigKey.StoreConf)) {
            _storeConf = UpdateData(ConfigKey.StoreConf, kStoreConfPath, _storeConfKey);;
            updated = true;
        }
        
        if (changedConfigs.Contains(ConfigKey.ChestConf)) {
            Dictionary<string, object> chestData = DictionaryForConfigKey(ConfigKey.ChestConf);
            _chestConf = Utility.GetValue<Dictionary<string, object>>(chestData, "chest_conf", null);
            updated = true;
        }

        return updated;
    }

    /// <summary>
    /// Returns null until UpdateConfs has loaded the chest data, since _chestConf has no lazy loader.
    /// </summary>
    static public Dictionary<string, object> GetStoreChest(string chestName)
    {
        if (chestName == null || _chestConf == null || !_chestConf.ContainsKey(chestName)) {
            return null;
        }
        return _chestConf[chestName] as Dictionary<string, object>;
    }

    static public List<string> AllUnits() {
        List<string> units = new List<string>();

        // The result is filtered through ItemAvailable, so only units whose state is set and is
        // not unavailable are listed.
        if (_pricingConf == null) {
            return units;
        }

        foreach (var u in _unitConf.Keys) {
            if (ItemAvailable(u, "unit_conf")) {
                units.Add(u);
            }
        }

        return units;
    }

    static public List<string> UpgradeChoicesForUnit(string baseUnitName) {
        List<string> units = new List<string>();

        // Don't have conf data
        if (_upgradeConf == null) {
            return units;
        }    

        if (!_upgradeConf.ContainsKey(baseUnitName)) {
            return units;
        }   

        // Each upgrade entry is a JSON array of unit names, deserialized as object[].
        object[] upgradeChoices = _upgradeConf[baseUnitName] as object[];
        foreach (object choice in upgradeChoices) {
            units.Add(choice as string);
        }     

        return units;
    }

    static public float GetUpgradeCostMultiplierForTier(int tier) {
        // Multipliers are keyed by the tier as text, so tier 2 reads key "2". A missing table or
        // key yields 1, which leaves the cost unchanged.
        string key = tier.ToString();

        if (_upgradeMultiplierConf == null || !_upgradeMultiplierConf.ContainsKey(key)) {
            return 1f;
        }

        return (float)Utility.GetValue<double>(_upgradeMultiplierConf, key, 0);
    }

    static public int PriceOfGemType(string type) {
        // Walks from pricing_conf's sell section to the entry for type and returns its bp amount,
        // defaulting to 0.
        Dictionary<string, object> sell = Utility.GetValue<Dictionary<string, object>>(_pricingConf, "sell", null);
        Dictionary<string, object> gem_conf = Utility.GetValue<Dictionary<string, object>>(sell, type, null);
        return Utility.GetValue<int>(gem_conf, kBpKey, 0);
    }

    static public int QpPriceOfChest(string name) {

        if (_pricingConf == null || _chestConf == null) {
            return -1;
        }

        // Chest entries carry the same state and price fields as units, so they share the tier
        // lookup.
        var tierPrices = TierPricesFromName(name, _chestConf);
        if (tierPrices == null || !tierPrices.ContainsKey(kQpKey)) {
            return -1;
        }
        return (int)tierPrices[kQpKey];
    }
    
    static public int BpPriceOfUnit(string name) {

        if ( _pricingConf == null ||
             _unitConf == null) {
            return -1;
        }

        var tierPrices = TierPricesFromName(name, _unitConf);

        if (tierPrices == null || !tierPrices.ContainsKey(kBpKey)) {
            return -1;
        }

        return (int)tierPrices[kBpKey];
    }

    static public int QpPriceOfUnit(string name) {

        if ( _pricingConf == null) {
            return -1;
        }
        // No separate unit_conf check is needed here, because TierPricesFromName returns null for
        // a null conf.
        var tierPrices = TierPricesFromName(name, _unitConf);
        if (tierPrices == null || !tierPrices.ContainsKey(kQpKey)) {
            return -1;
        }

        return (int)tierPrices[kQpKey];
    }

    /// <summary>
    /// Looks prices up by state and tier directly rather than by item name. Returns -1 when pricing
    /// is missing or the tier has no bp amount.
    /// </summary>
    static public int GetBpPrice(string state, string tier) {
        if (_pricingConf == null) {
            return -1;
        }

        Dictionary<string, object> tierPrices = GetTierPrices(state, tier);

        if ( null == tierPrices || !tierPrices.ContainsKey(kBpKey) ) {
            return -1;
        }

        return (int)tierPrices[kBpKey];   
    }

    static public int GetQpPrice(string state, string tier) {
        if ( _pricingConf == null || _unitConf == null) {
            return -1;
        }

        Dictionary<string, object> tierPrices = GetTierPrices(state, tier);
        if ( (tierPrices == null) || !tierPrices.ContainsKey(kQpKey) ) {
            return -1;
        }

        return (int)tierPrices[kQpKey];   
    }

    /// <summary>
    /// Charges only the difference between the two units' bp prices, clamped at zero. Base 300 and
    /// upgrade 500 give 200; base 500 and upgrade 300 give 0. If either price is unknown, the
    /// result is -1.
    /// </summary>
    static public int BpUpgradePrice(string baseUnitName, string upgradeUnitName) {
        int basePriceBp = BpPriceOfUnit(baseUnitName);
        int upgradePriceBp = BpPriceOfUnit(upgradeUnitName);

        if (basePriceBp == -1 || upgradePriceBp == -1) {
            return -1;
        }

        return Mathf.Max(0, upgradePriceBp - basePriceBp);
    }

    /// <summary>
    /// Applies the same rule as BpUpgradePrice to qp prices.
    /// </summary>
    static public int QpUpgradePrice(string baseUnitName, string upgradeUnitName) {
        int basePriceQp = QpPriceOfUnit(baseUnitName);
        int upgradePriceQp = QpPriceOfUnit(upgradeUnitName);

        if (basePriceQp == -1 || upgradePriceQp == -1) {
            return -1;
        }

        return Mathf.Max(0, upgradePriceQp - basePriceQp);
    }

    /// <summary>
    /// True when the unit has an upgrade list and at least one listed unit both has client stats
    /// and is available in unit_conf.
    /// </summary>
    static public bool CanSpecialize(TickShared.ClientUnitStats unitStats) {
        if ( (_pricingConf == null) || (_unitConf == null) || (_upgradeConf == null))
        {
            return false;
        }
                
        if ( !_upgradeConf.ContainsKey(unitStats.TickObjectName) ) {
           return false;
        }

        object[] specializationUnitsObj = _upgradeConf[unitStats.TickObjectName] as object[];
        if (specializationUnitsObj == null) {
            return false;
        }

        bool upgradeAvailable = false;

        // The |= keeps the result true once any choice qualifies. Choices without client stats are
        // skipped rather than failing the whole check.
        foreach (string specializationUnit in specializationUnitsObj) {
            if ( ResourceManager.GetClientUnitStats(specializationUnit) == null) {
                continue;
            }
            else {
                upgradeAvailable |= UnitAvailable(specializationUnit);
            }
        }

        return upgradeAvailable;
    }

    /// <summary>
    /// An item counts as available only if its entry exists and has a state other than unavailable.
    /// An entry with no state returns false.
    /// </summary>
    public static bool ItemAvailable(string itemName, string confName) {
        string itemState = null;
        var confDict = GetConf(confName);

        var item = Utility.GetValue<Dictionary<string, object>>(confDict, itemName, null);

        if (item != null) {
            itemState = Utility.GetValue<string>(item, "state", null);
        }

        return itemState != null && itemState != "unavailable";
    }

    public static bool UnitAvailable(string unitName) {
        return ItemAvailable(unitName, "unit_conf");
    }

    /// <summary>
    /// Returns null for a null or unknown category, or when the categories section is missing.
    /// </summary>
    public static string GetCategoryType(string category)
    {
        if (category != null) 
        {
            Dictionary<string, object> categories = Utility.GetValue<Dictionary<string, object>>(_storeConf, "categories", null);

            if (categories != null)
            {
                Dictionary<string, object> categoryArgs = Utility.GetValue<Dictionary<string, object>>(categories, category, null); 

                if (categoryArgs != null) {
                    return Utility.GetValue<string>(categoryArgs, "type", null);
                }

            }
        }
        return null;
    }

    /// <summary>
    /// Returns null, not an empty list, when the category is null or cannot be found, so callers
    /// must check. Custom categories hold objects, and only their key strings are collected,
    /// skipping objects without a key. Other types hold a plain string array.
    /// </summary>
    public static List<string> StoreItemsForCategory(string category) {
        List<string> items = null;

        if (category != null) 
        {
            Dictionary<string, object> categories = Utility.GetValue<Dictionary<string, object>>(_storeConf, "categories", null);

            if (categories != null)
            {
                Dictionary<string, object> categoryArgs = Utility.GetValue<Dictionary<string, object>>(categories, category, null); 

                if (categoryArgs != null) {
                    string type = Utility.GetValue<string>(categoryArgs, "type", null);
                    if (type == "custom")
                    {
                        items = new List<string>();
                        Dictionary<string,object>[] content =  Utility.GetValue<Dictionary<string,object>[]>(categoryArgs, "content", new Dictionary<string,object>[] {});
// { "type": "custom", "content" : [ { "key" : "m7_hitscan_all", "icon" : "m7_hitscan", "desc" : "m7_hitscan_all_desc" } ] }
                        foreach(Dictionary<string,object> dict in content)
                        {
                            string key = Utility.GetValue<string>(dict, "key", null);
                            if (key != null)
                            {
                                items.Add(key);
                            }
                        }
                    }
                    else
                    {
                        items = new List<string>(Utility.GetValue<string[]>(categoryArgs, "content", new string[] {}));
                    }
                }
            }
        }
        return items;
    }

    /// <summary>
    /// Finds the item by name in the given section, then uses the entry's price value as the tier
    /// and its state value as the pricing section. Returns null for a null conf, an unknown name or
    /// an entry that is not a dictionary.
    /// </summary>
    static Dictionary<string, object> TierPricesFromName(string name, Dictionary<string, object> conf) {
        Dictionary<string, object> data = null;

        if (conf != null && conf.ContainsKey(name)) {
            data = conf[name] as Dictionary<string, object>;
        }

        if (data == null) {
            return null;
        }

        string tier = data["price"] as string;
        string state = data["state"] as string;

        return GetTierPrices(state, tier);
    }

    /// <summary>
    /// Looks in the pricing section named by state first, then falls back to the available section
    /// for the same tier. A tier missing under its own state but present under available therefore
    /// still gets the available prices.
    /// </summary>
    static Dictionary<string, object> GetTierPrices(string state, string tier) {

        Dictionary<string, object> prices = null;

        if (_pricingConf != null) {
            Dictionary<string, object> tierState = Utility.GetValue<Dictionary<string, object>>(_pricingConf, state, null);
            if (tierState != null) {
                prices = Utility.GetValue<Dictionary<string, object>>(tierState, tier, null);
            }

            if (prices == null) {
                tierState = Utility.GetValue<Dictionary<string, object>>(_pricingConf, "available", null);
                if (tierState != null) {
                    prices = Utility.GetValue<Dictionary<string, object>>(tierState, tier, null);
                }
            }
        }

        return prices;
    }

    /// <summary>
    /// Unlike UpdateData, this has no bundled fallback and returns the whole document, so callers
    /// pick out their own sections.
    /// </summary>
    static Dictionary<string, object> DictionaryForConfigKey(ConfigKey key) {
        var config = ConfigManager.GetConfig(key);
        var reader = new JsonReader(config.Value as string);
        return reader.Deserialize() as Dictionary<string, object>;
    }

    /// <summary>
    /// Only unit_conf and chest_conf map to a section; any other name gives null.
    /// </summary>
    static Dictionary<string, object> GetConf(string confName) {
        if(confName.Equals("unit_conf")) {
            return _unitConf;
        }
        else if(confName.Equals("chest_conf")) {
            return _chestConf;
        }

        return null;
    }

    /// <summary>
    /// Prefers the config value from ConfigManager and otherwise reads the bundled text resource at
    /// path. It then parses the JSON and returns only the section under dataKey, or null when that
    /// section is absent.
    /// </summary>
    static Dictionary<string, object> UpdateData(ConfigKey configKey, string path, string dataKey) {

        var config = ConfigManager.GetConfig(configKey);
        string jsonText = null;

        if(null != config && null != config.Value) {
            jsonText = config.Value as string;
        }
        else {
            // Utilize local resources if not default config
            var file = Resources.Load (path) as TextAsset;
            jsonText = file.text;
        }

        Dictionary<string, object> conf = null;

        using (var sr = new StringReader(jsonText)) {

            var reader = new JsonReader(sr);
            var jsonDict = reader.Deserialize() as Dictionary<string, object>;
            conf = Utility.GetValue<Dictionary<string, object>>(jsonDict, dataKey, null);
        }

        return conf;
    }
}
