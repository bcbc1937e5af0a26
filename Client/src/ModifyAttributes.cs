/*
 * Each frame, moves the sibling Attributes component's energy or health up and down with time,
 * depending on AttributeType, and passes on the new value with its change since the last reading.
 * Any other type does nothing.
 */
using UnityEngine;
using TickShared;

public sealed class ModifyAttributes : MonoBehaviour
{
    public UnitAttributeChanged.AttributeType AttributeType;
    private Attributes _attributes;

    void Awake()
    {
        _attributes = GetComponent<Attributes>();
    }

    void Update()
    {
        switch (AttributeType)
        {
            case UnitAttributeChanged.AttributeType.MaxEnergy:
                // Mathf.PingPong runs from 0 to range and back. For example, MaxEnergy 50 makes
                // energy swing between 0.01 and 100.01 every 200 seconds. The 0.01 offset keeps
                // the value above zero.
                float range = _attributes.MaxEnergy * 2.0f;
                float cachedEnergy = _attributes.Energy;
                float newEnergy = 0.01f + Mathf.PingPong(Time.time, range);
                _attributes.UpdateEnergy(newEnergy, newEnergy - cachedEnergy);
                break;
            case UnitAttributeChanged.AttributeType.MaxHealth:
                // Health swings over MaxHealth alone, so it peaks at MaxHealth + 0.01.
                range = _attributes.MaxHealth;
                float cachedHealth = _attributes.Health;
                float newHealth = 0.01f + Mathf.PingPong(Time.time, range);
                _attributes.UpdateHealth(newHealth, newHealth - cachedHealth);
                break;
            default:
                return;
        }
    }
}
