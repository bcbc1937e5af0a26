/*
 * Draws a bordered bar split into equal sections and feeds fill, highlight and glow values to a
 * custom shader. SetNumSections or SetSectionAmount must be called first. They build the
 * foreground texture and material, and they set the UV widths that LateUpdate uses, which stay
 * zero until then. Each LateUpdate optionally polls TrackedProperty, decays the highlight and
 * pushes the amounts to the material. A pulse fires when Percent crosses into a higher section,
 * and again every second while the bar is full, but only if PulseEnabled is set.
 */
using UnityEngine;

public class SectionedBar : MonoBehaviour
{
    public delegate float PercentDelegate();

    public const float kHealthBarTickAmount = 100f;

    /// <summary>
    /// When set, this is polled every LateUpdate and overwrites Percent.
    /// </summary>
    public PercentDelegate TrackedProperty;

    public Vector2 Size { get { return _texture.transform.localScale; } }
    public UIWidget Texture { get { return _texture; } }

    public float Percent
    {
        get { return _percent; }
        set
        {
            int prevSection = AmountToSections(_percent);

            _percent = value;

            int curSection = AmountToSections(_percent);
            // Only upward section crossings pulse. With sections of 0.25, going from 0.49 to 0.51
            // moves from section 1 to 2 and pulses, while the reverse does not.
            if (prevSection != curSection && curSection > prevSection)
            {
                DoPulse();
            }
        }
    }

    public bool PulseEnabled;
    /// <summary>
    /// Extra highlighted span drawn beyond Percent. It shrinks by AnimatingPercentRate per second
    /// until it reaches 0.
    /// </summary>
    public float AnimatingPercent;
    public float AnimatingPercentRate = 1f;

    public Texture2D FillTexture;
    public Texture2D HighlightTexture;

    [SerializeField] private UITexture _texture;

    private const float kPadding = 1f;
    private const float kPulseInterval = 1f;
    private const float kPulseDuration = 1f;

    private float _percent;
    private float _sectionAmount;
    private Texture2D _foregroundTexture;
    private float _lastPulseTime = -1f;
    /// <summary>
    /// Glow phase from 0 to 1. Awake starts it at 1 so no glow shows until a pulse resets it.
    /// </summary>
    private float _pulseProgress;

    const float kBorderThickness = 1f;

    private float _borderUvWidth;
    private float _fillUvWidth;
    private float _minFillUvWidth;

    private int AmountToSections(float amount)
    {
        return Mathf.FloorToInt(amount / _sectionAmount);
    }

    public void SetNumSections(int sections)
    {
        SetSectionAmount(1f / sections);
    }

    public void SetSectionAmount(float newSectionAmount)
    {
        _sectionAmount = newSectionAmount;
        // A section amount that does not divide 1 evenly rounds up, e.g. 0.3 gives 4 sections with
        // a narrower last one.
        int sections = Mathf.CeilToInt(1f / _sectionAmount);
        InitializeForeground(sections);
        Percent = 0f;
    }

    void Awake()
    {
        PulseEnabled = false;
        AnimatingPercent = 0f;
        _pulseProgress = 1f;
    }

    /// <summary>
    /// Builds a texture whose pixel size is the widget's scale: clear interior, a 1-pixel black
    /// border and 1-pixel dividers. Fill width excludes the two side borders, so a 102-pixel bar
    /// with 4 sections has 25-pixel sections and dividers at x = 26, 51 and 76.
    /// </summary>
    private void InitializeForeground(int sections)
    {
        TickShared.Vector2i size = Vector2iUtility.RoundToInt(Size);
        _foregroundTexture = new Texture2D(size.X, size.Y, TextureFormat.ARGB32, false);

        Color[] pixels = new Color[size.X * size.Y];

        // Transparent out everything.
        Utility.DrawRect(pixels, size, Color.clear, new Rect(0f, 0f, (float)size.X, (float)size.Y));

        // Left side
        Utility.DrawRect(pixels, size, Color.black, new Rect(0f, 0f, kBorderThickness, (float)size.Y));

        // Bottom
        Utility.DrawRect(pixels, size, Color.black, new Rect(0f, 0f, (float)size.X, kBorderThickness));

        // Right side
        Utility.DrawRect(pixels, size, Color.black, new Rect(size.X - kBorderThickness, 0f, kBorderThickness, (float)size.Y));

        // Top
        Utility.DrawRect(pixels, size, Color.black, new Rect(0f, size.Y - kBorderThickness, (float)size.X, kBorderThickness));

        float fillWidth = size.X - 2;
        float sectionWidth = fillWidth * _sectionAmount;

        // Interior sections.
        for (int i = 0; i < (sections - 1); ++i)
        {
            Utility.DrawRect(pixels, size, Color.black, new Rect(kBorderThickness + (i + 1) * sectionWidth, 0f, kBorderThickness, (float)size.Y));
        }

        _foregroundTexture.SetPixels(pixels);
        // Point filtering keeps the 1-pixel lines crisp. Apply uploads without mipmaps and makes
        // the texture no longer readable.
        _foregroundTexture.filterMode = FilterMode.Point;
        _foregroundTexture.wrapMode = TextureWrapMode.Clamp;
        _foregroundTexture.Apply(false, true);

        Material mat = new Material(Shader.Find("Custom/SectionedBar"));

        mat.SetTexture("_ForegroundTex", _foregroundTexture);
        mat.SetTexture("_FillTex", FillTexture);
        mat.SetTexture("_HighlightTex", HighlightTexture);
        mat.SetFloat("_Glow", 0f);

        _texture.material = mat;

        // UV widths for the border, the fill interior and the smallest visible fill. On a
        // 102-pixel bar they are 1/102, 100/102 and 2/102.
        _borderUvWidth = kBorderThickness / size.X;
        _fillUvWidth = 1f - 2f * _borderUvWidth;
        _minFillUvWidth = 2f * kBorderThickness / size.X;
    }

    void LateUpdate()
    {
        if (TrackedProperty != null)
        {
            Percent = TrackedProperty();
        }

        AnimatingPercent = Mathf.Max(0f, AnimatingPercent - AnimatingPercentRate * Time.deltaTime);
        // A Percent above zero is mapped into the interior, so 0.5 on a 102-pixel bar gives (1 +
        // 50)/102. The minimum keeps any tiny nonzero value visible, and 0 hides the fill.
        float fillAmount = Percent > 0f ? Mathf.Max(_minFillUvWidth, _borderUvWidth + _fillUvWidth * Percent) : 0f;
        float highlightAmount = AnimatingPercent > 0f ? Mathf.Max(_minFillUvWidth, _borderUvWidth + _fillUvWidth * (Percent + AnimatingPercent)) : 0f;

        _texture.material.SetFloat("_FillAmount", fillAmount);
        _texture.material.SetFloat("_HighlightAmount", highlightAmount);

        // Kinda glowy.
        if (_percent >= 1.0f)
        {
            if (Time.time - _lastPulseTime >= kPulseInterval)
            {
                DoPulse();
            }
        }

        // The glow follows sin(progress * pi), a single one-second hump, and stays 0 once progress
        // passes 1.
        float pulse = _pulseProgress < 1f ? Mathf.Sin(_pulseProgress * Mathf.PI) : 0f;
        _pulseProgress += Time.deltaTime / kPulseDuration;

        _texture.material.SetFloat("_Glow", pulse);
    }

    private void DoPulse()
    {
        if (!PulseEnabled)
        {
            return;
        }
        _pulseProgress = 0f;
        _lastPulseTime = Time.time;
    }
}
