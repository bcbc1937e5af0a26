using UnityEngine;

public class DeviceScale : MonoBehaviour
{
    // The device scale is what makes objects look consistent size across devices.
    public static float Scale { get { return UI.IsForMobile ? 2.0f : 1.0f; } }

    protected virtual void Start()
    {
        transform.localScale *= Scale;
    }
}
