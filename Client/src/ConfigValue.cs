/*
 * Holds one config entry's version, key and data as a string, and saves itself as XML in the
 * config folder under its key's name. The data is exposed through the virtual Value property,
 * which subclasses override to convert other types to and from the stored string.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System;
using System.Text;
using UnityEngine;


[Serializable]
public class ConfigValue
{
    [XmlElement(DataType = "string")]
    public string Version;

    [XmlElement]
    public ConfigKey ConfigKey;

    [XmlElement(DataType = "string")]
    public string _value;

    public ConfigValue(string version, ConfigKey configKey, object obj)
    {
        Version = version;
        ConfigKey = configKey;
        Value = obj;
    }

    public ConfigValue() { }
    
    [XmlIgnore]
    public virtual object Value
    {
        get
        {
            return _value;
        }
        set
        {
            // Non-string values become null here.
            _value = value as string;
        }
    }

    protected string _path { get { return ConfigManager.ConfigPath + ConfigKey.ToString(); } }

    public virtual void Save()
    {
        try
        {
            // An entry without data writes nothing and leaves any earlier file in place; write
            // errors are ignored.
            if (Value == null)
            {
                return;
            }

            using (Stream stream = File.Open(_path, FileMode.Create))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ConfigValue));
                XmlTextWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
                serializer.Serialize(writer, this);
            }
        }
        catch (Exception)
        {
        }
    }

    public override string ToString()
    {
        return ConfigKey.ToString();
    }
}
