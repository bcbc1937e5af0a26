/*
 * Shows or hides this object to follow the environment preference, at Start and on every change
 * until the object is destroyed.
 */
using UnityEngine;

public class MapEnvironment : MonoBehaviour
{
    protected virtual void Start()
    {
        gameObject.SetActive(Preferences.EnvironmentEnabled);
        Preferences.EnvironmentEnabledChanged += HandleEnvironmentEnabledChanged;
    }

    protected virtual void OnDestroy()
    {
        Preferences.EnvironmentEnabledChanged -= HandleEnvironmentEnabledChanged;
    }

    private void HandleEnvironmentEnabledChanged(bool newValue)
    {
        gameObject.SetActive(newValue);
    }
}
