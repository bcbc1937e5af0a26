using UnityEngine;

/// <summary>
/// A special overlay shader that allows you to show a texture with some opacity, but
/// also a spotlight light in the screen that shows through. Use
/// ScreenSpotlight.FadeIn() with a position to pop open a hole in the texture.
/// Similarly, ScreenSpotlight.FadeOut() to slowly close it.
/// </summary>
public class ScreenSpotlight : MonoBehaviour
{
    // Singleton so we have something to hold onto
    private static ScreenSpotlight _instance;

    [SerializeField] private UITexture _texture;
    [SerializeField] private UIAnchor _anchor;

    // transition animation
    private float _fadeDuration;
    private bool _fadingIn;

    /// <summary>
    /// Commands the texture overlay to fade into a spotlight.
    /// </summary>
    /// <param name="duration">A floating point value, the number of seconds to take to open.</param>
    /// <param name="position">The position of the spotlight on the screen in pixels.</param>
    /// <param name="innerRadius">The radius of the inner spotlight's perfect brightness.</param>
    /// <param name="outerRadius">The radius of the outer spotlight's edge.</param>
    /// <param name="color">The color of the spotlight.</param>
    /// <param name="zDepth">The Z coordinate to layer the spotlight.</param>
    public static void FadeIn(float duration, Vector2 position, float innerRadius, float outerRadius, Color color, float zDepth = -2)
    {
        // Convert from logical pixels to screen pixels
        position = Coords.UiToScreen(position, false);
        // Radii are given in UI units and scaled by the ratio of screen height to UI height. For
        // example, 100 on a 640 high UI shown on a 1280 pixel screen becomes 200.
        innerRadius = innerRadius * (Screen.height / Coords.LocalUiHeight);
        outerRadius = outerRadius * (Screen.height / Coords.LocalUiHeight);

        // Set up our overlay
        if(_instance == null)
        {
            // Childs to the UICamera so it moves appropriately
            UICamera uiCamera = UI.UICamera;
            GameObject panelPrefab = Resources.Load("UI/ScreenSpotlightPanel") as GameObject;
            GameObject panelObject = NGUITools.AddChild(uiCamera.gameObject, panelPrefab);

            _instance = panelObject.GetComponent<ScreenSpotlight>();
            // Each spotlight gets its own material instance, so setting its values does not change
            // the shared material.
            _instance._texture.material = new Material(_instance._texture.shader);
            // A new spotlight starts with _Fade at zero and opens from there.
            _instance._texture.material.SetFloat("_Fade", 0f);
        }

        // Set up our input variables
        _instance._anchor.depthOffset = zDepth;
        _instance._texture.material.SetColor("_Color", color);
        _instance._texture.material.SetVector("_Center", new Vector4(position.x, position.y, 0.0f, 0.0f));
        _instance._texture.material.SetFloat("_InnerRadius", innerRadius);
        _instance._texture.material.SetFloat("_OuterRadius", outerRadius);

        // Tell it to start fading
        _instance._fadeDuration = duration;
        // A repeated FadeIn only changes the direction and the rate. The fade continues from its
        // current value.
        _instance._fadingIn = true;
    }

    /// <summary>
    /// Commands the texture overlay to fade back to being an opaque overlay.
    /// Using this function presumes you've done FadeIn at some point in the past.
    /// Destroys itself once the fade has finished.
    /// </summary>
    /// <param name="duration">A floating point value, the number of seconds to take to close.</param>
    public static void FadeOut(float duration)
    {
        // Does nothing when there is no spotlight.
        if(_instance != null )
        {
            _instance._fadeDuration = duration;
            _instance._fadingIn = false;
        }
    }

    protected virtual void Update()
    {
        // Transition fade-in/fade-out
        {
            float dir = (_fadingIn ? 1f : -1f);
            float fadeValue = _texture.material.GetFloat("_Fade");
            // The rate is one full fade per duration. For example, with a duration of 0.5, a 0.1 s
            // frame moves the fade by 0.2.
            fadeValue += Time.deltaTime * dir / _fadeDuration;
            fadeValue = Mathf.Clamp(fadeValue, 0f, 1f);
            _texture.material.SetFloat("_Fade", fadeValue);

            // destroy when finished fading
            if (!_fadingIn && fadeValue <= 0f)
            {
                // Clears the static reference only if it still points here, so a newer instance is
                // not dropped.
                if (_instance == this)
                {
                    _instance = null;
                }
                Destroy(gameObject);
                return;
            }
        }
    }
}
