using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

/*
 *  Represents IapConfigValues which holds information about the market skus for the 
 *  various gem packs we sell.
 */
public class IapConfigValue : ConfigValue
{
    public IapConfigValue(string version, ConfigKey configKey, object obj)
    {
        // For any other key the object is left empty.
        if (configKey != ConfigKey.IapConf)
        {
            return;
        }

        Version = version;
        base.ConfigKey = configKey;
        _value = obj as string;
    }

    /// <summary>
    /// Passes the stored base64 string on through Value, since a plain ConfigValue returns the raw
    /// string.
    /// </summary>
    public IapConfigValue(ConfigValue configValue) : this(configValue.Version, configValue.ConfigKey, configValue.Value) { }

    /*
     *  The reason we have this non-standard get/set functionality here is
     *  because we need to handle the fact that the IabProducts that are
     *  sent down to us from server are given with base64 encoded strings
     */
    [XmlIgnore]
    public override object Value
    {
        get
        {
            if (_value == null)
            {
                return null;
            }

            // Each read decodes the base64 and deserializes the list again, returning a new list
            // every time.
            byte[] protoBytesEncoded = Convert.FromBase64String(_value);
            List<TickApi.IapProduct> productList = TickApi.GetConfigResponse.Deserialize(protoBytesEncoded).IapConf;
            return productList;
        }
        set
        {
            TickApi.GetConfigResponse protoResponse = new TickApi.GetConfigResponse();
            // A value that is not a product list is serialized as a response with no products.
            protoResponse.IapConf = value as List<TickApi.IapProduct>;

            byte[] protoBytesDecoded = TickApi.GetConfigResponse.SerializeToBytes(protoResponse);
            _value = Convert.ToBase64String(protoBytesDecoded);
        }
    }

    /*
     * We need to store it into base 64 encoded strings.
     */
    public override void Save()
    {
        // Saved through a plain ConfigValue so the XML holds the base64 string, and the file reads
        // back through ReadConfigFromFile.
        var configValue = new ConfigValue(Version, ConfigKey.IapConf, this._value);
        configValue.Save();
    }
}
