using UnityEngine;

/// <summary>
/// An effect that can cover the whole UI area of the screen with a black curtain
/// and then remove it. Used for presenting errors, etc. Particularly useful
/// for animating the transition out of this curtain into errors.
/// </summary>
public class ScreenFader : MonoBehaviour
{
    /// <summary>
    /// A delegate to handle a callback from this fader
    /// </summary>
    public delegate void CallbackDelegate(ScreenFader screenFader);

    // State
    // Fading out is before creation in the curtain, Fading in is after removal, and black has no animation.
    private enum State { FadingOut, Black, FadingIn }
    private State _state;
    
    // Time in seconds at which the current fade started, and its length
    private float _fadeStart;
    private float _duration;
    private const float kSpinnerSpeed = 360f;

    // Callback
    private CallbackDelegate _callback;

    [SerializeField] private UITexture texture;
    [SerializeField] private GameObject spinner;
    [SerializeField] private UIAnchor centerAnchor;

    private bool _showQuarkLogo;
    
    /// <summary>
    /// Picks the logo or the no-logo prefab. With the logo, only the spinner fades during FadeOut.
    /// </summary>
    public static ScreenFader Create(bool showQuarkLogo = false)
    {
        GameObject faderPrefab = Resources.Load(UI.PathByScreen(showQuarkLogo ? "UI/ScreenFader" : "UI/ScreenFaderNoLogo")) as GameObject;
        var faderObject = Instantiate(faderPrefab) as GameObject;
        var fader = faderObject.GetComponent<ScreenFader>();
        fader._showQuarkLogo = showQuarkLogo;
        return fader;
    }
    
    /// <summary>
    /// Starts the curtain coming in. The callback fires once the curtain is fully opaque. zDepth
    /// sets its layer.
    /// </summary>
    public void FadeOut(float duration, CallbackDelegate callback = null, float zDepth = -10f)
    {
        _state = State.FadingOut;
        _fadeStart = Time.time;
        _duration = duration;
        _callback = callback;
        GameObject fadableObject = _showQuarkLogo ? spinner.gameObject : this.gameObject;
        // Starts from transparent so the first frame does not flash.
        UI.SetAlphaRecursively(fadableObject, 0);
        centerAnchor.depthOffset = zDepth;
    }
    
    public void FadeIn(float duration, CallbackDelegate callback = null, float zDepth = -10f)
    {
        // If a fade out is cut short, its callback still runs first, so whoever waits for it is
        // not left waiting.
        if (_state == State.FadingOut && _callback != null)
            _callback(this);
        
        _state = State.FadingIn;
        _fadeStart = Time.time;
        _duration = duration;
        _callback = callback;
        // The fade in always starts from fully opaque, even if the fade out never finished.
        UI.SetAlphaRecursively(this.gameObject, 1);
        centerAnchor.depthOffset = zDepth;
    }
	
	private void Update()
    {
        float deltaTime = Time.time - _fadeStart;
        // The fraction of the fade that has passed. For example, 0.25 s into a 0.5 s fade gives
        // 0.5.
        float alpha = deltaTime / _duration;
        
        if (_state == State.FadingOut)
        {
            if (alpha >= 1)
            {
                _state = State.Black;
                if (_callback != null)
                    _callback(this);
            }
            GameObject fadableObject = _showQuarkLogo ? spinner.gameObject : this.gameObject;
            // Alpha is set from the raw fraction, which can go slightly above 1 on the last frame.
            UI.SetAlphaRecursively(fadableObject, alpha);
        }
        
        else if (_state == State.FadingIn)
        {
            if (alpha >= 1)
            {
                // Destroy happens at the end of the frame, so the callback can still use the
                // fader.
                Destroy(this.gameObject);
                if (_callback != null)
                    _callback(this);
            }
            else
            {
                UI.SetAlphaRecursively(this.gameObject, 1f - alpha);
            }
        }
	}
}
