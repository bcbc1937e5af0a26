/*
 * Converts points between several coordinate spaces. UI space is always 2 units tall, and its
 * width follows the screen aspect. Local UI space is 640 units tall on mobile and 768 otherwise.
 * The others are screen pixels, camera viewport fractions, and world space as seen by Camera.main.
 * Each conversion divides by the source space's size and multiplies by the target's, so results
 * depend on UI.ScreenWidth and UI.ScreenHeight at the time of the call. The widget helpers turn a
 * UIWidget's transform into a UI-space rect, which feeds the camera viewport setup and the
 * on-screen tests.
 */
using UnityEngine;

public class Coords
{
    /// <summary>
    /// IsUiOnScreen treats UI space as centered on the origin, so on-screen y runs from -1 to 1.
    /// </summary>
    private static float UI_HEIGHT = 2f;
    private static float LOCAL_UI_HEIGHT_DESKTOP = 768;
    private static float LOCAL_UI_HEIGHT_MOBILE = 640;

    /// <summary>
    /// Width follows the aspect ratio, e.g. 2 * 1920 / 1080 ≈ 3.56 on a 1920x1080 screen.
    /// </summary>
    public static float UiWidth { get { return UiHeight * UI.ScreenWidth / UI.ScreenHeight; } }
    public static float UiHeight { get { return UI_HEIGHT; } }
    public static Vector2 UiSize { get { return new Vector2( UiWidth, UiHeight ); } }

    /// <summary>
    /// Rounded up to whole units, e.g. 768 * 1920 / 1080 = 1365.33 becomes 1366 on desktop.
    /// </summary>
    public static float LocalUiWidth { get { return Mathf.Ceil( LocalUiHeight * UI.ScreenWidth / UI.ScreenHeight ); } }
    public static float LocalUiHeight { get { return UI.IsForMobile ? LOCAL_UI_HEIGHT_MOBILE : LOCAL_UI_HEIGHT_DESKTOP; } }
    public static Vector2 LocalUiSize { get { return new Vector2( LocalUiWidth, LocalUiHeight ); } }

    public static Vector2 UiToLocalUi( Vector2 uiCoord )
    {
        // Each axis is rescaled by the ratio of the two space sizes, e.g. UI x of 1 at 1920x1080
        // on desktop gives 1 / 3.556 * 1366 ≈ 384.
        float localUiX = uiCoord.x / UiWidth * LocalUiWidth;
        float localUiY = uiCoord.y / UiHeight * LocalUiHeight;

        return new Vector2( localUiX, localUiY );
    }

    public static Vector2 LocalUiToScreen( Vector2 localUiCoord, bool centerOrigin )
    {
        // The y axis is scaled by Unity's Screen.height, while x and the origin shift use the
        // UI.ScreenWidth and UI.ScreenHeight values.
        float screenX = localUiCoord.x / LocalUiWidth * UI.ScreenWidth;
        float screenY = localUiCoord.y / LocalUiHeight * Screen.height;
        Vector2 screenCoord = new Vector2( screenX, screenY );

        // Adding half the screen size moves the origin to the bottom-left corner, so a coordinate
        // of zero lands on the screen's center pixel.
        if( !centerOrigin )
        {
            screenCoord += new Vector2( UI.ScreenWidth / 2, UI.ScreenHeight / 2 );
        }

        return screenCoord;
    }

    public static Vector2 UiToScreen( Vector2 UiCoord, bool centerOrigin )
    {
        float screenX = UiCoord.x / UiWidth * UI.ScreenWidth;
        float screenY = UiCoord.y / UiHeight * Screen.height;
        Vector2 screenCoord = new Vector2( screenX, screenY );

        if( !centerOrigin )
        {
            screenCoord += new Vector2( UI.ScreenWidth / 2, UI.ScreenHeight / 2 );
        }

        return screenCoord;
    }

    // only works if the widght is anchored to its center, middle
    public static Rect UiRectForWidget( UIWidget widget )
    {
        // Position is read from the world position and size from lossyScale, so the widget's
        // accumulated scale is taken as its UI-space width and height.
        Rect widgetRect = new Rect();
        widgetRect.x = widget.transform.position.x;
        widgetRect.y = widget.transform.position.y;
        widgetRect.width = widget.transform.lossyScale.x;
        widgetRect.height = widget.transform.lossyScale.y;

        //pivot offset is -.5 to .5
        widgetRect.x += widget.pivotOffset.x * widgetRect.width;
        // Example: with pivotOffset.y of 0.5 and height 0.4, y moves down by 0.2.
        widgetRect.y -= ( 1 - widget.pivotOffset.y ) * widgetRect.height;

        return widgetRect;
    }

    public static void SetCameraViewportRect( Camera camera, UIWidget widget )
    {
        Rect uiRect = UiRectForWidget( widget );
        Vector2 bottomLeftUi = new Vector2( uiRect.x, uiRect.y );
        Vector2 topRightUi = bottomLeftUi + new Vector2( uiRect.width, uiRect.height );
        Vector2 bottomLeftViewport = UiToViewport( bottomLeftUi );
        Vector2 topRightViewport = UiToViewport( topRightUi );
        // Viewport values are fractions measured from the bottom-left, e.g. the UI center (0,0)
        // maps to (0.5,0.5).
        Rect viewportRect = new Rect( bottomLeftViewport.x, bottomLeftViewport.y, topRightViewport.x - bottomLeftViewport.x, topRightViewport.y - bottomLeftViewport.y );

        camera.rect = viewportRect;
    }

    public static Vector2 WorldToUi( Vector3 worldCoord )
    {
        return (Vector2)WorldToUiWithZ( worldCoord );
    }

    // z is vertical offset, relative to GUI scaling, no necessarily linear.  use anchor depth function to get what we should set it to.
    public static Vector3 WorldToUiWithZ( Vector3 worldCoord )
    {
        //this forces the camera to be in front of the world coord
        Vector3 originalCameraPosition = Camera.main.transform.position;
        // Steps the camera back one unit along its forward axis until the point has positive
        // depth, so WorldToScreenPoint never projects a point that lies behind the camera.
        while( Vector3.Dot( Camera.main.transform.forward, worldCoord - Camera.main.transform.position ) <= 0 )
        {
            Camera.main.transform.position = Camera.main.transform.position - Camera.main.transform.forward;
        }

        Vector3 screenCoord3 = Camera.main.WorldToScreenPoint( worldCoord );
        Vector2 screenCoord2 = screenCoord3;
        
        // Restoring before any return keeps the main camera from staying displaced after the
        // projection.
        Camera.main.transform.position = originalCameraPosition;

        Vector2 uiCoord = ScreenToUi( screenCoord2, false );

        // z is the projected depth divided by the local UI height (640 or 768);
        // AnchorDepthOffsetToLocalUi turns such a value back into local UI units.
        return new Vector3( uiCoord.x, uiCoord.y, screenCoord3.z / LocalUiSize.y );
    }

    public static bool IsWidgetOnScreen( UIWidget widget )
    {
        Rect widgetRect = UiRectForWidget( widget );
        Vector2 bottomLeftUi = new Vector2( widgetRect.x, widgetRect.y );
        Vector2 topRightUi = bottomLeftUi + new Vector2( widgetRect.width, widgetRect.height );

        // Only two corners are tested, so a widget counts as on screen when its bottom-left or
        // top-right corner lies within the bounds.
        return IsUiOnScreen( bottomLeftUi ) || IsUiOnScreen( topRightUi );
    }

    public static bool IsUiOnScreen( Vector2 uiCoord )
    {
        return ( uiCoord.x >= -UiSize.x / 2f && uiCoord.x <= UiSize.x / 2f &&
                uiCoord.y >= -UiSize.y / 2f && uiCoord.y <= UiSize.y / 2f );

    }

    public static bool IsWorldOnScreen( Vector3 worldCoord )
    {

        return IsUiOnScreen( WorldToUi( worldCoord ) );
    }

    public static Vector3 ApplyCameraOffset( Vector3 worldCoord, Vector3 cameraOffset )
    {
        // The offset is expressed in camera axes: x moves along the camera's right, y along its
        // up, and z along its forward.
        worldCoord += cameraOffset.x * Camera.main.transform.right;
        worldCoord += cameraOffset.y * Camera.main.transform.up;
        worldCoord += cameraOffset.z * Camera.main.transform.forward;

        return worldCoord;
    }

    private static Vector2 ScreenToUi( Vector2 screenCoord, bool centerOrigin )
    {
        if( !centerOrigin )
        {
            screenCoord -= new Vector2( UI.ScreenWidth / 2, UI.ScreenHeight / 2 );
        }

        // Pixels are normalized by screen height and then scaled to UI units, e.g. 540 pixels from
        // center on a 1080-tall screen gives 1.
        screenCoord /= UI.ScreenHeight;

        return screenCoord * UI_HEIGHT;
    }   
    
    public static float AnchorDepthOffsetToLocalUi( float depth )
    {
        // Example: a depth of 0.5 on desktop gives 0.5 * 768 / 2 = 192.
        return depth * LocalUiHeight / 2;
    }
    
    private static Vector2 UiToViewport( Vector2 uiCoord )
    {
        // Dividing by the UI size and then adding 0.5 maps the centered range -size/2..size/2 onto
        // 0..1.
        uiCoord = new Vector2( uiCoord.x / UiSize.x, uiCoord.y / UiSize.y );
        uiCoord += new Vector2( .5f, .5f );

        return uiCoord;
    }
}
