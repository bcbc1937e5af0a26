using UnityEngine;

/// <summary>
/// A sprite in the effects panel that is placed in world or UI space and can bounce, oscillate its
/// alpha and fade in and out. The public Create overloads instantiate the prefab, set the sprite
/// and the placement, and call Update once so the first frame is already placed. Each frame then
/// sets the position and alpha. Dismiss destroys the effect at once, or starts a fade-out that
/// destroys it when alpha reaches 0.
/// </summary>
public class UIEffect : MonoBehaviour
{
    public enum PositionType
    {
        Worldspace,
        Ui
    }

    public PositionType Type;

    [SerializeField] private UISprite _sprite;

    // How long it takes to fade in/out.
    public float FadeDuration;

    // Bounce offset.  Zero length to turn off.
    public Vector3 BounceOffset;
    public float BounceDuration;

    // Alpha range to oscillate between.
    public FloatRange AlphaRange;
    public float AlphaDuration;

    // Offsets.
    public Vector3 PixelOffset;
    public Vector3 CameraOffset;

    // Tracking.
    public Vector3 Position;
    public GameObject Parent;

    // Fade stuff.
    private bool _fadingOut = false;
    private float _baseAlpha;

    public static UIEffect Create(string spriteName, Vector3 position, PositionType type, float fadeDuration)
    {
        UIEffect effect = Create();

        effect._sprite.spriteName = spriteName;
        effect._sprite.MakePixelPerfect();
        effect.Type = type;
        effect.Position = position;
        effect.FadeDuration = fadeDuration;
        // A zero fade duration starts fully visible; otherwise alpha starts at 0 and fades in.
        effect._baseAlpha = fadeDuration == 0f ? 1f : 0f;

        effect.Update();

        return effect;
    }

    public static UIEffect Create(string spriteName, GameObject parent, float fadeDuration)
    {
        UIEffect effect = Create();

        effect._sprite.spriteName = spriteName;
        effect._sprite.MakePixelPerfect();
        // Type is left as the prefab has it. In Worldspace mode the effect follows the parent's
        // position every frame.
        effect.Parent = parent;
        effect.FadeDuration = fadeDuration;
        effect._baseAlpha = fadeDuration == 0f ? 1f : 0f;

        effect.Update();

        return effect;
    }

    private static UIEffect Create()
    {
        var effectResource = Resources.Load("UIEffects/UIEffect") as GameObject;
        var effectObject = NGUITools.AddChild(GUIEffectsPanel.Instance.gameObject, effectResource);

        var effect = effectObject.GetComponent<UIEffect>();

        return effect;
    }

    public void Dismiss()
    {
        if (FadeDuration == 0f)
        {
            Destroy(gameObject);
        }
        else
        {
            _fadingOut = true;
        }
    }

    void Awake()
    {
        // Defaults: no bounce, a one-second bounce period, full alpha range and no oscillation.
        // The Create overloads set their own fields afterwards.
        BounceOffset = Vector3.zero;
        BounceDuration = 1f;
        AlphaRange = FloatRange.FromStartEnd(0f, 1f);
        AlphaDuration = 0f;
    }

    void Update()
    {
        UpdatePosition();
        UpdateAlpha();
    }

    private void UpdatePosition()
    {
        if (Type == PositionType.Ui)
        {
            // In Ui mode Position is used directly as the transform's position, with no
            // conversion.
            transform.position = Position;
        }
        else
        {
            if (Parent != null)
            {
                Position = Parent.transform.position;
            }

            transform.position = Coords.WorldToUiWithZ(Position + CameraOffset);
        }

        Vector3 localPosition = transform.localPosition;
        localPosition += PixelOffset;

        float t = (Time.time % BounceDuration) / BounceDuration;
        // The bounce factor runs 0 to 1 over each period, e.g. with a period of 1 at Time 0.25 it
        // is 1 and the full offset applies.
        localPosition += BounceOffset * (0.5f + 0.5f * Mathf.Sin(t * 2 * Mathf.PI));

        transform.localPosition = localPosition;
    }

    private void UpdateAlpha()
    {
        if (_fadingOut)
        {
            // Fades move alpha by 1/FadeDuration per second. Dismiss only sets this flag when
            // FadeDuration is nonzero, so the division is reached only then.
            _baseAlpha = Mathf.Max(_baseAlpha - Time.deltaTime / FadeDuration, 0f);
            if (_baseAlpha == 0f)
            {
                Destroy(gameObject);
                return;
            }
        }
        else if (FadeDuration != 0f)
        {
            _baseAlpha = Mathf.Min(_baseAlpha + Time.deltaTime / FadeDuration, 1f);
        }
        else
        {
            _baseAlpha = 1f;
        }

        float alphaFactor = 1f;
        if (AlphaDuration > 0f)
        {
            // The factor oscillates between AlphaRange.Start and End, e.g. a range of 0.2 to 1
            // maps 0..1 to 0.2..1.
            float t = (Time.time % AlphaDuration) / AlphaDuration;
            alphaFactor = 0.5f + 0.5f * Mathf.Sin(t * 2 * Mathf.PI);
            alphaFactor *= AlphaRange.End - AlphaRange.Start;
            alphaFactor += AlphaRange.Start;
        }

        // The final alpha is the fade level times the oscillation factor.
        _sprite.alpha = _baseAlpha * alphaFactor;
    }
}
