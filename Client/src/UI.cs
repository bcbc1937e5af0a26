/*
 * Static helpers for screen size, DPI scaling, choosing between mobile and tablet layouts, and
 * setting alpha across NGUI widget trees. Screen size and the mobile flag are read once and
 * cached, so later changes are not seen. Scale is device DPI over the layout's baseline DPI, and
 * CameraScale is derived from it.
 */
using UnityEngine;

public class UI
{
    public const float kMinTabletHeight = 4.0f;
    public static int ScreenWidth {
        get {
            // Zero also means "not read yet", so a zero Screen.width is read again on the next
            // access.
            if (_screenWidth == 0) {
                _screenWidth = Screen.width;
            }
            return _screenWidth;
        }
    }

    public static int ScreenHeight {
        get {
            if (_screenHeight == 0) {
                _screenHeight = Screen.height;
            }
            return _screenHeight;
        }
    }
    
    private const int kUiLayer = 10;

    private static int _screenWidth;
    private static int _screenHeight;

    public static UICamera UICamera
    {
        // Searches for the camera on every access.
        get { return NGUITools.FindCameraForLayer(kUiLayer).GetComponent<UICamera>(); }
    }

    public static bool IsRetina()
    {
        // Only non-mobile layouts above 210 DPI count.
        return (!IsForMobile && (DeviceDpi > 210));
    }

    public static void SetAlphaRecursively(GameObject gameObject, float alpha)
    {
        UIWidget[] widget = gameObject.GetComponentsInChildren<UIWidget>();

        foreach (UIWidget w in widget)
        {
            // Overwrites the fade alpha rather than multiplying it.
            Color tempColor = w.fade;
            tempColor.a = alpha;
            w.fade = tempColor;
        }
    }

    public static void MultiplyAlphaRecursively(GameObject gameObject, float alpha)
    {
        UIWidget[] widget = gameObject.GetComponentsInChildren<UIWidget>();

        foreach (UIWidget w in widget)
        {
            // Multiplies, so repeated calls compound: two calls with 0.5 give 0.25.
            w.alpha *= alpha;
        }
    }

    private static float kBaseMobileDpi = 326;
    private static float kBaseTabletDpi = 132;
    
    /// <summary>
    /// -1 means not yet read, 0 means false, 1 means true.
    /// </summary>
    private static int _isForMobile = -1;

    public static float Scale {
        // For example, 264 DPI on a tablet layout gives 264 / 132 = 2.
        get { return DeviceDpi/BaseDpi; }
    }

    public static float CameraScale {
        // With Scale 2 on tablet this gives 1 / 2 = 0.5; mobile starts from 0.6 instead of 1.
        get { return (IsForMobile ? 0.6f : 1)/Scale; }
    }
    
    public static bool IsForMobile {
        get {
            if (_isForMobile < 0) {
                _isForMobile = (Preferences.IsForMobile) ? 1 : 0;
            }
            return _isForMobile > 0;
        }
    }

    public static string PathByScreen(string name)
    {
        // "UI/ToastNotification" becomes "UI/ToastNotificationMobile" on mobile; null passes
        // through unchanged.
        return name == null || !IsForMobile ? name : name + "Mobile";
    }
    
    public static float DeviceDpi {
        // Screen.dpi is 0 when the platform cannot report it, so the emulated preference is used
        // instead.
        get { return (Screen.dpi > 0) ? Screen.dpi : Preferences.EmulatedDpi; }
    }

    public static float BaseDpi {
        get { return IsForMobile ? kBaseMobileDpi : kBaseTabletDpi; }
    }
}
