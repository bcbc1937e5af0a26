/*
 * Binds a BoolSetting to a row with a ToggleSwitch. Assigning Setting pushes the value and label
 * text into the UI, and switch changes write back into the setting.
 */
using UnityEngine;

public class UIBoolSettingItem : MonoBehaviour 
{
    public ToggleSwitch ToggleSwitch;
    public UILabel Label;
    private BoolSetting setting;

    public BoolSetting Setting {
        get { return setting; }
        set {
            setting = value;
            // If this changes the switch after Start, ValueChanged writes the same value back into
            // the setting.
            this.ToggleSwitch.SwitchEnabled = setting.Value;
            Label.text = setting.DisplayText;
        }
    }

    void Start()
    {
        this.ToggleSwitch.ValueChanged += HandleValueChanged;
    }

    void HandleValueChanged (ToggleSwitch toggleSwitch)
    {
        setting.Value = toggleSwitch.SwitchEnabled;
    }
}
