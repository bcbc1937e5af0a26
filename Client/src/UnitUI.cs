/*
 * Positions and fades the health and energy bars that float above one target unit. Start links
 * each bar's tracked value to the target's health and energy. LateUpdate steps each bar's alpha
 * toward shown or hidden, and UpdateBars applies those alphas, moves the widget to the unit's
 * screen position, scales it to a fixed world size, and hides the bars when they are off screen or
 * fully faded. Target must be set before Start runs.
 */
using UnityEngine;

public class UnitUI : MonoBehaviour
{
    static readonly Vector3 kHealthBarCameraOffset = new Vector3(0f, 1.8f, 0f);
    static readonly Vector3 kBarWorldSize = new Vector3(1, 0.2f, 0);
    const string kAlliedHealthBarImage = "bar_health";
    const string kEnemyHealthBarImage = "bar_health_red";
    const float kFadeDuration = 0.25f;
    public SectionedBar HealthBar;
    public SectionedBar EnergyBar;
    public Attributes Target;
    [SerializeField] Texture2D _alliedHealthFillTexture;
    [SerializeField] Texture2D _enemyHealthFillTexture;
    float _currentHealthBarAlpha;
    float _currentEnergyBarAlpha;
    bool _showHealthBar;
    bool _showEnergyBar;
    Transform _transform;

    public void ChangeUIVisibility(bool healthBarVisible, bool energyBarVisible, bool instant = false)
    {
        _showHealthBar = healthBarVisible;
        _showEnergyBar = energyBarVisible;
        if (instant)
        {
            // instant jumps straight to the end alpha instead of fading over kFadeDuration.
            UpdateBars(_showHealthBar ? 1 : 0, _showEnergyBar ? 1 : 0);
        }
    }

    protected virtual void Awake()
    {
        _showHealthBar = true;
        _showEnergyBar = true;
        // Both alphas start at 0 while both bars are set to show, so the bars fade in on the first
        // frames.
        _currentHealthBarAlpha = 0;
        _currentEnergyBarAlpha = 0;
        _transform = transform;
    }

    protected virtual void Start()
    {
        //Set energy bar amounts
        EnergyBar.SetNumSections((int)Target.ClientStats.MaxEnergy);
        // Energy is floored so the bar fills only whole sections; for example, 2.7 of 5 energy
        // gives 0.4, and UpdateBars passes the 0.14 remainder to AnimatingPercent.
        EnergyBar.TrackedProperty = () => Mathf.Floor(Target.Energy) / Target.ClientStats.MaxEnergy;
        EnergyBar.AnimatingPercentRate = 0f;
        if (Target.IsPlayerControlled())
        {
            EnergyBar.PulseEnabled = true;
        }

        //Set health bar amounts and texture
        if (Target.IsAllied())
        {
            HealthBar.FillTexture = _alliedHealthFillTexture;
        }
        else
        {
            HealthBar.FillTexture = _enemyHealthFillTexture;
        }
        // Each section stands for 100 health; MaxHealth 400 gives 0.25 per section.
        HealthBar.SetSectionAmount(100f / Target.MaxHealth);
        HealthBar.TrackedProperty = () => Target.Health / Target.MaxHealth;
        Target.HealthChanged += HandleTargetHealthChanged;
    }

    private void HandleTargetHealthChanged(Attributes unit, float delta, float newValue)
    {
        float percent = newValue / Target.MaxHealth;
        // AnimatingPercent holds the drop from the bar's current percent; 0.8 falling to 0.5 gives
        // 0.3, and a heal gives 0.
        HealthBar.AnimatingPercent = Mathf.Max(HealthBar.Percent - percent, 0);
    }

    void LateUpdate()
    {
        if (Target == null)
        {
            return;
        }

        float newHealthBarAlpha = _showHealthBar ? 1 : 0;
        float newEnergyBarAlpha = _showEnergyBar ? 1 : 0;
        if (_currentHealthBarAlpha != newHealthBarAlpha)
        {
            // Alpha moves by deltaTime / kFadeDuration toward its target, so a full fade takes
            // 0.25 s; Clamp01 stops it at 0 or 1.
            newHealthBarAlpha = Mathf.Clamp01(_currentHealthBarAlpha + Time.deltaTime / kFadeDuration * Mathf.Sign(newHealthBarAlpha - _currentHealthBarAlpha));
        }

        if (_currentEnergyBarAlpha != newEnergyBarAlpha)
        {
            newEnergyBarAlpha = Mathf.Clamp01(_currentEnergyBarAlpha + Time.deltaTime / kFadeDuration * Mathf.Sign(newEnergyBarAlpha - _currentEnergyBarAlpha));
        }
        UpdateBars(newHealthBarAlpha, newEnergyBarAlpha);
    }

    private void UpdateBars(float newHealthBarAlpha, float newEnergyBarAlpha)
    {
        // Alpha is applied only while the bar is active, so an inactive bar keeps its stored
        // current alpha.
        if (HealthBar.gameObject.activeSelf && _currentHealthBarAlpha != newHealthBarAlpha)
        {
            UI.SetAlphaRecursively(HealthBar.gameObject, newHealthBarAlpha);
            _currentHealthBarAlpha = newHealthBarAlpha;
        }

        if (EnergyBar.gameObject.activeSelf && _currentEnergyBarAlpha != newEnergyBarAlpha)
        {
            UI.SetAlphaRecursively(EnergyBar.gameObject, newEnergyBarAlpha);
            _currentEnergyBarAlpha = newEnergyBarAlpha;
        }

        Vector3 unitTopCenter = Coords.ApplyCameraOffset(Target.transform.position, kHealthBarCameraOffset);
        _transform.position = Coords.WorldToUiWithZ(unitTopCenter);

        // Both bars hide when the health bar is off screen or its alpha is 0; the energy bar has
        // no separate check.
        if (!Coords.IsWidgetOnScreen(HealthBar.Texture) || newHealthBarAlpha == 0)
        {
            HealthBar.gameObject.SetActive(false);
            EnergyBar.gameObject.SetActive(false);
            return;
        }
        HealthBar.gameObject.SetActive(true);
        // The energy bar is hidden while the bar HUD panel is active and focused on this unit.
        bool barHudPanelIsShown = BarHudPanel.AnimationEnabled && BarHudPanel.FocusedUnit == Target &&
                                  BarHudPanel.Instance.gameObject.activeSelf;
        EnergyBar.gameObject.SetActive(!barHudPanelIsShown);

        // set the bar widget dimensions
        Vector3 topRight = (Vector3)Coords.UiToLocalUi(Coords.WorldToUiWithZ(Coords.ApplyCameraOffset(unitTopCenter, kBarWorldSize / 2)));
        // The scale is the screen span of a 1 by 0.2 world box centred above the unit, divided by
        // the health bar's own size, so the bar keeps one world size at any camera distance.
        Vector3 bottomLeft = (Vector3)Coords.UiToLocalUi(Coords.WorldToUiWithZ(Coords.ApplyCameraOffset(unitTopCenter, -kBarWorldSize / 2)));
        Vector3 screenBounds = topRight - bottomLeft;
        Vector3 barBounds = (Vector3)HealthBar.Size;
        transform.localScale = new Vector3(screenBounds.x / barBounds.x, screenBounds.y / barBounds.y, 1);

        // line up the bar's energy
        EnergyBar.AnimatingPercent = Target.Energy / Target.ClientStats.MaxEnergy - Mathf.Floor(Target.Energy) / Target.ClientStats.MaxEnergy;
    }
}
