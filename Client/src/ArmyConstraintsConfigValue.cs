/*
 * Stores army constraint settings as a Base64 string of their serialized bytes, decoding on each
 * Value read and encoding on each write. Save persists that string under the ArmyConstraintsConf
 * key through a plain ConfigValue.
 */
using System;

public class ArmyConstraintsConfigValue : ConfigValue
{
    //-------------------------------------------
    public ArmyConstraintsConfigValue(string version, ConfigKey configKey, object obj)
    {
        // A key other than ArmyConstraintsConf skips every assignment below.
        if(configKey != ConfigKey.ArmyConstraintsConf)
            return;

		Version = version;
		ConfigKey = configKey;
        _value = obj as string;
	}
	
    //-------------------------------------------
	public ArmyConstraintsConfigValue(ConfigValue configValue) : this(configValue.Version, configValue.ConfigKey, configValue.Value)
    {
	}
	
	//-------------------------------------------
    public override object Value
    {
        get
        {
            if(_value == null)
                return null;

            // Each read decodes and deserializes the stored string again; edits to a returned
            // object reach _value only when it is assigned back through the setter.
            byte[] bytes = System.Convert.FromBase64String(_value);
            return TickApi.ArmyConstraints.Deserialize(bytes);
        }
        set
        {
            byte[] bytes = TickApi.ArmyConstraints.SerializeToBytes(value as TickApi.ArmyConstraints);
            _value = System.Convert.ToBase64String(bytes);
        }
    }

    //-------------------------------------------
    public override void Save()
    {
        ConfigValue config = new ConfigValue(Version, ConfigKey.ArmyConstraintsConf, _value);
        config.Save();
    }
}
