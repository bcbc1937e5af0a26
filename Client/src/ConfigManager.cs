/*
 * Keeps a cache of versioned config entries, loaded from XML files in persistent storage at
 * startup and refreshed from the server. A GetVersions reply is compared with the cached versions
 * and produces one GetConfig request covering the out-of-date keys. The GetConfig reply either
 * stores data directly or gives URLs that are downloaded in coroutines. Stored data is written
 * back to disk through ConfigValue.Save, and listeners learn of changes through ConfigChanged.
 * Requested versions are tracked between request and download, so an entry keeps its old data and
 * version until the new data lands.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

public sealed class ConfigManager : MonoBehaviour
{
    public delegate void ConfigChangedDelegate(List<ConfigKey> changedConfigs);
    public static event ConfigChangedDelegate ConfigChanged;

    public delegate void ConfigDownloadFailedDelegate(ConfigKey failedConfig);
    public static event ConfigDownloadFailedDelegate ConfigDownloadFailed;

    public delegate void FeatureToggledDelegate(bool featureEnabled);
    public static event FeatureToggledDelegate PvpToggled;

    public static string ConfigPath { get { return _configPath; } }
    public static bool PveOnly { get { return _pveOnly; } }

    private static ConfigManager _instance;
    private static string _configPath;
    /// <summary>
    /// Set from the server's "pvp" feature flag; true when that feature is off.
    /// </summary>
    private static bool _pveOnly;

    private Dictionary<ConfigKey, ConfigValue> _configValues;
    /// <summary>
    /// Holds versions the server reported for entries that still hold older data. SetConfig applies
    /// and removes them when the new data arrives.
    /// </summary>
    private Dictionary<ConfigKey, string> _pendingVersions = new Dictionary<ConfigKey, string>();
    

    /*
     * Public methods
     */
    
    public static ConfigValue GetConfig(ConfigKey key)
    {
        // Returns null both for keys never loaded and for entries cleared to null after a failed
        // read or an empty download URL.
        var val = _instance._configValues;
        return val.ContainsKey(key) ? val[key] : null;
    }
    
    /// <summary>
    /// Creates the entry if missing, stores the data, then settles the version: an explicit version
    /// wins, otherwise a pending version from AddStubConfig is used. Either way the pending record
    /// is dropped, and the entry is written to disk.
    /// </summary>
    public static void SetConfig(ConfigKey key, object obj, string version = null)
    {
        if (!_instance._configValues.ContainsKey(key))
        {
            var configValue = new ConfigValue();
            configValue.ConfigKey = key;
            _instance._configValues.Add(key, configValue);
        }

        _instance._configValues[key].Value = obj;
        if (_instance._pendingVersions.ContainsKey(key))
        {
            if (string.IsNullOrEmpty(version))
            {
                // For example, an entry holding data at "v1" that the server reports at "v2" gets
                // pending "v2"; when the download calls this with no version, the entry becomes
                // "v2".
                version = _instance._pendingVersions[key];
            }
            _instance._pendingVersions.Remove(key);
        }
        if (!string.IsNullOrEmpty(version))
        {
            _instance._configValues[key].Version = version;
        }
        _instance._configValues[key].Save();

    }

    //Send in to notify this configKey has changed
    public static void Fire(ConfigKey key)
    {
        ConfigChanged(new List<ConfigKey>() { key });
    }

    public static void FireSome(List<ConfigKey> keys)
    {
        ConfigChanged(keys);
    }
    
    public static void FireAll()
    {
        // Copies the keys, so listeners receive every cached key, including entries whose value is
        // null.
        var keys = new List<ConfigKey>(_instance._configValues.Keys);

        ConfigChanged(keys);
    }

    public static ConfigValue ReadConfigFromFile(ConfigKey key)
    {
        try
        {
            // Uses the same file-name scheme as ConfigValue's save path: the config folder plus
            // the key's enum name.
            string file = _configPath + key.ToString();

            ConfigValue data = null;

            if (File.Exists(file))
            {
                using (Stream stream = File.OpenRead(file))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ConfigValue));
                    // Deserializes as the base ConfigValue type; Awake wraps the result in a
                    // subclass for keys that need one.
                    data = (ConfigValue)serializer.Deserialize(stream);
                }
            }

            if (data != null)
            {
                return data;
            }
            return null;
        }
        catch
        {
            // Any read or parse failure drops an already cached entry to null and reports no data.
            if (_instance._configValues.ContainsKey(key))
            {
                _instance._configValues[key] = null;
            }
            return null;
        }
    }

    /// <summary>
    /// Maps the preferred language to its config key, falling back to English for any language not
    /// listed.
    /// </summary>
    public static ConfigKey GetActiveLanguageConfig()
    {
        var selectedLanguage = ConfigKey.English;
        switch(Preferences.SelectedLanguage)
        {
            case Preferences.Language.French:
                selectedLanguage = ConfigKey.French;
                break;
            case Preferences.Language.German:
                selectedLanguage = ConfigKey.German;
                break;
            case Preferences.Language.Turkish:
                selectedLanguage = ConfigKey.Turkish;
                break;
            case Preferences.Language.Russian:
                selectedLanguage = ConfigKey.Russian;
                break;
        }
        return selectedLanguage;
    }

    /*
     * Unity lifecycle methods
     */

    void Awake()
    {
        _instance = this;
        // Ends with a slash because file names are appended directly to it.
        _configPath = Application.persistentDataPath + "/config/";
        _pveOnly = false;

        // Creates the folder if it is missing; an existing folder is not an error.
        Directory.CreateDirectory(_configPath);

        _configValues = new Dictionary<ConfigKey, ConfigValue>();

        // Every key in the enum is tried. Keys without a readable file get no entry, so GetConfig
        // returns null for them.
        foreach (ConfigKey key in Enum.GetValues(typeof(ConfigKey)))
        {
            ConfigValue data;
            if (key == ConfigKey.IapConf)
            {
                // IapConf and ArmyConstraintsConf are wrapped in their own ConfigValue subclasses.
                data = ReadIapConfFromFile();
            } 
            else if (key == ConfigKey.ArmyConstraintsConf)
            {
                data = ReadArmyConstraintsConfFromFile();
            }
            else
            {
                data = ReadConfigFromFile(key);
            }

            if(data != null)
            {
                _configValues[key] = data;
            }
        }
    }

    void Start()
    {
        GameSocket.FrameReceived += HandleFrameReceived;
    }

    void OnDestroy()
    {
        GameSocket.FrameReceived -= HandleFrameReceived;
    }

    /*
     * Event handlers
     */

    private void HandleFrameReceived(TickApi.ServerOutbound frame)
    {
        if (frame.ApiModule == TickApi.ServerOutbound.ApiModuleEnum.TickConfig)
        {
            switch (frame.TickConfig.Response)
            {
                case TickApi.TickConfigResponse.ResponseEnum.GetVersions:
                    MaybeRequestConfigs(frame.TickConfig.GetVersions);
                    break;
                case TickApi.TickConfigResponse.ResponseEnum.GetConfig:
                    SaveConfigs(frame.TickConfig.GetConfig);
                    break;
                default:
                    // Any other response in the config module throws.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Builds one GetConfig request and sets a flag for each key whose cached copy is missing,
    /// empty or at a different version than the server reports. Each check also records the
    /// reported version through AddStubConfig.
    /// </summary>
    private void MaybeRequestConfigs(TickApi.GetVersionsResponse getVersionsResponse)
    {
        TickApi.ServerInbound request = RequestFactory.CreateConfigRequest(TickApi.TickConfig.FunctionEnum.GetConfig);
        bool shouldRequest = false;
        
        if (ShouldRequestConfig(ConfigKey.UpgradeConf, getVersionsResponse.UpgradeConf))
        {
            request.TickConfig.GetConfig.UpgradeConf = true;
            shouldRequest = true;
        }
        
        if (ShouldRequestConfig(ConfigKey.PricingConf, getVersionsResponse.PricingConf))
        {
            request.TickConfig.GetConfig.PricingConf = true;
            shouldRequest = true;
        }

        if (ShouldRequestConfig(ConfigKey.UnitConf, getVersionsResponse.UnitConf))
        {
            request.TickConfig.GetConfig.UnitConf = true;
            shouldRequest = true;
        }

        if (ShouldRequestConfig(ConfigKey.SinglePlayerMissions, getVersionsResponse.SinglePlayerMissions))
        {
            request.TickConfig.GetConfig.SinglePlayerMissions = true;
            shouldRequest = true;
        }

        if(ShouldRequestConfig(ConfigKey.IapConf, getVersionsResponse.IapConf))
        {
            // IapConf is requested by market rather than by a flag. Because ShouldRequestConfig
            // returns true for IapConf on every call, this branch always runs and the request is
            // always sent.
            request.TickConfig.GetConfig.IapConf = TickApi.MarketEnum.Google;
            shouldRequest = true;
        }

        if (ShouldRequestConfig(ConfigKey.StoreConf, getVersionsResponse.StoreConf))
        {
            request.TickConfig.GetConfig.StoreConf = true;
            shouldRequest = true;
        }

        if (ShouldRequestConfig(ConfigKey.ClientStats, getVersionsResponse.ClientStats))
        {
            request.TickConfig.GetConfig.ClientStats = true;
            shouldRequest = true;
        }

        if (ShouldRequestConfig(ConfigKey.ArmyConstraintsConf, getVersionsResponse.ArmyConstraintsConf))
        {
            request.TickConfig.GetConfig.ArmyConstraintsConf = true;
            shouldRequest = true;
        }

        if (ShouldRequestConfig(ConfigKey.ConnectionConf, getVersionsResponse.ConnectionConf))
        {
            request.TickConfig.GetConfig.ConnectionConf = true;
            shouldRequest = true;
        }

        if (ShouldRequestConfig(ConfigKey.BannerNotices, getVersionsResponse.BannerNotices))
        {
            request.TickConfig.GetConfig.BannerNotices = true;
            shouldRequest = true;
        }

        if (ShouldRequestConfig(ConfigKey.NewsNotices, getVersionsResponse.NewsNotices))
        {
            request.TickConfig.GetConfig.NewsNotices = true;
            shouldRequest = true;
        }

        if (ShouldRequestConfig(ConfigKey.UnitLevelConf, getVersionsResponse.UnitLevelConf))
        {
            request.TickConfig.GetConfig.UnitLevelConf = true;
            shouldRequest = true;
        }

        if (ShouldRequestConfig(ConfigKey.GemConf, getVersionsResponse.GemConf))
        {
            request.TickConfig.GetConfig.GemConf = true;
            shouldRequest = true;
        }

        if (ShouldRequestConfig(ConfigKey.ChestConf, getVersionsResponse.ChestConf))
        {
            request.TickConfig.GetConfig.ChestConf = true;
            shouldRequest = true;
        }

        if (ShouldRequestConfig(ConfigKey.ServerFlagConf, getVersionsResponse.ServerFlagConf))
        {
            request.TickConfig.GetConfig.ServerFlagConf = true;
            shouldRequest = true;
        }
        
        // Only the language selected in preferences is checked and requested; other languages are
        // left as cached.
        var activeLanguage = GetActiveLanguageConfig();
        if (ShouldRequestConfig(activeLanguage, GetActiveLanguageVersion(activeLanguage, getVersionsResponse)))
        {
            SetActiveLanguageRequest(activeLanguage, request);
            shouldRequest = true;
        }

        // Applied from every GetVersions reply, whether or not any config is requested; PvpToggled
        // receives the feature's status.
        foreach (TickApi.ToggleFeatures feature in getVersionsResponse.Features)
        {
            if (feature.FeatureName == "pvp")
            {
                _pveOnly = !feature.Status;

                if (PvpToggled != null)
                {
                    PvpToggled(feature.Status);
                }
            }
        }       

        if (shouldRequest)
        {
            GameSocket.Send(request);
        }
    }

    /// <summary>
    /// Keys other than the five languages set no flag.
    /// </summary>
    private void SetActiveLanguageRequest(ConfigKey key, TickApi.ServerInbound request)
    {
        switch(key)
        {
            case ConfigKey.English:
                request.TickConfig.GetConfig.EnglishLangConf = true;
                break;
            case ConfigKey.French:
                request.TickConfig.GetConfig.FrenchLangConf = true;
                break;
            case ConfigKey.German:
                request.TickConfig.GetConfig.GermanLangConf = true;
                break;
            case ConfigKey.Turkish:
                request.TickConfig.GetConfig.TurkishLangConf = true;
                break;
            case ConfigKey.Russian:
                request.TickConfig.GetConfig.RussianLangConf = true;
                break;
        }
    }

    /// <summary>
    /// Returns null for keys other than the five languages.
    /// </summary>
    private string GetActiveLanguageVersion(ConfigKey key, TickApi.GetVersionsResponse getVersionsResponse)
    {
        string version = null;

        switch (key)
        {
            case ConfigKey.English:
                version = getVersionsResponse.EnglishLangConf;
                break;
            case ConfigKey.French:
                version = getVersionsResponse.FrenchLangConf;
                break;
            case ConfigKey.German:
                version = getVersionsResponse.GermanLangConf;
                break;
            case ConfigKey.Turkish:
                version = getVersionsResponse.TurkishLangConf;
                break;
            case ConfigKey.Russian:
                version = getVersionsResponse.RussianLangConf;
                break;
        }

        return version;
    }

    /// <summary>
    /// A missing entry, an entry without data, or a version mismatch means the key must be fetched.
    /// For example, a cached "v1" with data and a reported "v1" returns false, while a reported
    /// "v2" returns true.
    /// </summary>
    private bool ShouldRequestConfig(ConfigKey key, string version)
    {
        if (key == ConfigKey.IapConf)
        {
            // IapConf is requested on every versions reply, regardless of what is cached.
            AddStubConfig(key, version);
            return true;
        }

        ConfigValue value = _configValues.ContainsKey(key) ? _configValues[key] : null;
        if (value == null || value.Value == null || value.Version != version)
        {
            // For an entry without data the version is stored before the data arrives, so a later
            // check with the same version treats the stub as current unless its value is still null.
            AddStubConfig(key, version);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Creates or updates the cached entry with the new version and no data, keeping the subclass
    /// type that matches the key. An entry that holds data keeps its version until new data is set.
    /// </summary>
    private void AddStubConfig(ConfigKey key, string version)
    {
        ConfigValue oldValue = _configValues.ContainsKey(key) ? _configValues[key] : null;
        if (oldValue == null)
        {
            if (key == ConfigKey.IapConf)
            {
                oldValue = new IapConfigValue(version, key, null);
            }
            else if (key == ConfigKey.ArmyConstraintsConf)
            {
                oldValue = new ArmyConstraintsConfigValue(version, key, null);
            }
            else
            {
                oldValue = new ConfigValue(version, key, null);
            }
        }
        else if (oldValue.Value != null && oldValue.Version != version)
        {
            // The new version goes into _pendingVersions so SetConfig can apply it when the
            // download lands.
            _pendingVersions[key] = version;
        }
        else
        {
            // When the entry has no data or already matches, the version is taken directly and any
            // pending one is dropped.
            oldValue.Version = version;
            _pendingVersions.Remove(key);
        }

        _configValues[key] = oldValue;
    }

    /// <summary>
    /// Handles a GetConfig reply key by key. Keys delivered inline (IapConf and
    /// ArmyConstraintsConf) and keys with an empty URL join the batch reported at the end. Keys
    /// with a URL are reported one by one when their download finishes.
    /// </summary>
    private void SaveConfigs(TickApi.GetConfigResponse getConfigResponse)
    {
        List<ConfigKey> changedConfigs = new List<ConfigKey>();
        
        if (getConfigResponse.UpgradeConf != null)
        {
            FetchDataFromUrl(getConfigResponse.UpgradeConf, ConfigKey.UpgradeConf, changedConfigs, false);
        }

        if (getConfigResponse.PricingConf != null)
        {
            FetchDataFromUrl(getConfigResponse.PricingConf, ConfigKey.PricingConf, changedConfigs, false);
        }

        if (getConfigResponse.UnitConf != null)
        {
            FetchDataFromUrl(getConfigResponse.UnitConf, ConfigKey.UnitConf, changedConfigs, false);
        }

        if (getConfigResponse.SinglePlayerMissions != null)
        {
            FetchDataFromUrl(getConfigResponse.SinglePlayerMissions, ConfigKey.SinglePlayerMissions, changedConfigs, false);
        }

        // An empty product list counts as no data. The entry here is an IapConfigValue, from Awake
        // or AddStubConfig, whose Value setter encodes the product list.
        if(getConfigResponse.IapConf != null && getConfigResponse.IapConf.Count > 0)
        {
            SetConfig(ConfigKey.IapConf, getConfigResponse.IapConf);
            changedConfigs.Add(ConfigKey.IapConf);
        }

        if (getConfigResponse.StoreConf != null)
        {
            FetchDataFromUrl(getConfigResponse.StoreConf, ConfigKey.StoreConf, changedConfigs, false);
        }

        if (getConfigResponse.ClientStats != null)
        {
            // Only ClientStats is downloaded as binary and stored as Base64 text.
            FetchDataFromUrl(getConfigResponse.ClientStats, ConfigKey.ClientStats, changedConfigs, true);
        }

        if (getConfigResponse.ArmyConstraintsConf != null)
        {
            SetConfig(ConfigKey.ArmyConstraintsConf, getConfigResponse.ArmyConstraintsConf);
            changedConfigs.Add(ConfigKey.ArmyConstraintsConf);
        }

        if (getConfigResponse.ConnectionConf != null)
        {
            FetchDataFromUrl(getConfigResponse.ConnectionConf, ConfigKey.ConnectionConf, changedConfigs, false);
        }

        if (getConfigResponse.BannerNotices != null)
        {
            FetchDataFromUrl(getConfigResponse.BannerNotices, ConfigKey.BannerNotices, changedConfigs, false);
        }

        if (getConfigResponse.NewsNotices != null)
        {
            FetchDataFromUrl(getConfigResponse.NewsNotices, ConfigKey.NewsNotices, changedConfigs, false);
        }

        if (getConfigResponse.UnitLevelConf != null)
        {
            FetchDataFromUrl(getConfigResponse.UnitLevelConf, ConfigKey.UnitLevelConf, changedConfigs, false);
        }

        if (getConfigResponse.GemConf != null)
        {
            FetchDataFromUrl(getConfigResponse.GemConf, ConfigKey.GemConf, changedConfigs, false);
        }

        if (getConfigResponse.ChestConf != null)
        {
            FetchDataFromUrl(getConfigResponse.ChestConf, ConfigKey.ChestConf, changedConfigs, false);
        }

        if (getConfigResponse.ServerFlagConf != null)
        {
            FetchDataFromUrl(getConfigResponse.ServerFlagConf, ConfigKey.ServerFlagConf, changedConfigs, false);
        }

        if (getConfigResponse.EnglishLangConf != null)
        {
            FetchDataFromUrl(getConfigResponse.EnglishLangConf, ConfigKey.English, changedConfigs, false);
        }

        if (getConfigResponse.FrenchLangConf != null)
        {
            FetchDataFromUrl(getConfigResponse.FrenchLangConf, ConfigKey.French, changedConfigs, false);
        }

        if (getConfigResponse.GermanLangConf != null)
        {
            FetchDataFromUrl(getConfigResponse.GermanLangConf, ConfigKey.German, changedConfigs, false);
        }

        if (getConfigResponse.TurkishLangConf != null)
        {
            FetchDataFromUrl(getConfigResponse.TurkishLangConf, ConfigKey.Turkish, changedConfigs, false);
        }

        if (getConfigResponse.RussianLangConf != null)
        {
            FetchDataFromUrl(getConfigResponse.RussianLangConf, ConfigKey.Russian, changedConfigs, false);
        }
        
        if (changedConfigs.Count > 0 && ConfigChanged != null)
        {
            ConfigChanged(changedConfigs);
        }
    }

    /// <summary>
    /// An empty URL clears the entry and reports it changed at once. A non-empty URL starts a
    /// download whose result RetrieveDataFromUrl reports later, not through changedConfig.
    /// </summary>
    private void FetchDataFromUrl(string url, ConfigKey key, List<ConfigKey> changedConfig, bool binary)
    {
        if (!string.IsNullOrEmpty(url))
        { 
            // Appends the current tick count as a query parameter, so each request uses a distinct
            // URL.
            url = url + "?p=" + DateTime.UtcNow.Ticks;
            WWW webRequest = new WWW(url);
            StartCoroutine(RetrieveDataFromUrl(webRequest, key, binary));
        }
        else
        {
            _configValues[key] = null;
            changedConfig.Add(key);
        }
    }

    private IapConfigValue ReadIapConfFromFile()
    {
        ConfigKey key = ConfigKey.IapConf;
        var configValue = ReadConfigFromFile(key);
        if(configValue != null)
        {
            // Builds the subclass from the base entry read from disk, carrying over its version,
            // key and stored string.
            var iapConfigValue = new IapConfigValue(configValue);
            return iapConfigValue;
        }
        return null;
    }

    private ArmyConstraintsConfigValue ReadArmyConstraintsConfFromFile()
    {
        ConfigKey key = ConfigKey.ArmyConstraintsConf;
        var configValue = ReadConfigFromFile(key);
        if (configValue != null)
        {
            return new ArmyConstraintsConfigValue(configValue);
        }
        return null;
    }

    IEnumerator RetrieveDataFromUrl(WWW webRequest, ConfigKey key, bool binary)
    {
        // Waits until the download finishes.
        yield return webRequest;
 
        if (webRequest.error == null)
        {
            if (binary)
            {
                // Base64 turns the bytes into text, since ConfigValue stores its data as a string.
                SetConfig(key, Convert.ToBase64String(webRequest.bytes), null);
            }
            else
            {
                // SetConfig gets no version, so the pending version recorded when the key was
                // requested is applied.
                SetConfig(key, webRequest.text, null);
            }
            ConfigChanged(new List<ConfigKey>() { key });
        }
        else if (ConfigDownloadFailed != null)
        {
            // On failure the entry keeps whatever data and version it held, so the next versions
            // reply requests the key again.
            ConfigDownloadFailed(key);
        }
    }
}
