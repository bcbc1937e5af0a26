/*
 * Exposes server feature flags as a lazily loaded dictionary. The first read, or a config change
 * that includes ServerFlagConf, runs UpdateData. That method parses JSON from the config manager,
 * or from the bundled FlagConf text resource when the config holds no value, and keeps its
 * "server_flag_conf" object. Lookups return false, 0 or null for missing keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JsonFx.Json;
using UnityEngine;

public static class FlagConf
{
	#region Constants
    private const string kFlagConfPath = "FlagConf";
    #endregion

    #region Properties
    static private Dictionary<string, object> _flagConf
    {
        // Loads on first access; after that the cached dictionary is returned until UpdateConf
        // reloads it.
        get
        {
            if (_cachedFlagConf == null)
            {
                UpdateData();
            }
            return _cachedFlagConf;
        }
        set
        {
            _cachedFlagConf = value;
        }
    }
    #endregion

    #region Variables
    private static Dictionary<string, object> _cachedFlagConf;
	#endregion
    
    #region Public methods
    public static bool ContainsFlag(string key)
    {
        return _flagConf.ContainsKey(key);
    }

    public static bool GetBooleanFlag(string key)
    {
        return _flagConf.GetValue(key, false);
    }

    public static int GetIntegerFlag(string key)
    {
        return _flagConf.GetValue(key, 0);
    }

    public static string GetStringFlag(string key)
    {
        return _flagConf.GetValue<string>(key, null);
    }

    public static void UpdateConf(List<ConfigKey> changedConfigs)
    {
        // Changes to other config keys leave the cache untouched.
        if (changedConfigs.Contains(ConfigKey.ServerFlagConf))
        {
            UpdateData();
        }
    }
    #endregion

    #region Private methods
    private static void UpdateData()
    {
        var jsonConfigValue = ConfigManager.GetConfig(ConfigKey.ServerFlagConf);

        string jsonConfigText = null;
        if (jsonConfigValue != null && jsonConfigValue.Value != null)
        {
            jsonConfigText = jsonConfigValue.Value as string;
        }
        else
        {
            var resourcePricingConfig = Resources.Load(kFlagConfPath) as TextAsset;
            jsonConfigText = resourcePricingConfig.text;
        }

        using (TextReader reader = new StringReader(jsonConfigText))
        {
            var jsonReader = new JsonReader(reader);
            // Example: the text {"server_flag_conf": {"x": true}} makes GetBooleanFlag("x") return
            // true and ContainsFlag("y") return false.
            var conf = jsonReader.Deserialize() as Dictionary<string, object>;

            _flagConf = conf.GetValue<Dictionary<string, object>>("server_flag_conf", null);
        }
    }
    #endregion
}
