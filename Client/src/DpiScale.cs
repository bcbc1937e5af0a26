using UnityEngine;

public class DpiScale : MonoBehaviour
{
    protected virtual void Start()
    {
        // Scale for our virtual UI height coordinates, and use the device DPI for better consistency.
        transform.localScale *= Coords.LocalUiHeight / UI.ScreenHeight;
        transform.localScale *= UI.DeviceDpi / 132.0f;
    }
}
