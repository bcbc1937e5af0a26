using UnityEngine;

/// <summary>
/// Side panel that fades in and out as a whole and separately fades its main widgets with whether a
/// unit is selected. Awake stores the single instance, which static Show and Hide use, so they
/// require an awake instance. Start subscribes to selection and preference changes, and OnDestroy
/// unsubscribes. A selection change refreshes the gem display once. Every frame, Update advances
/// both fades and rewrites the name, portrait and level from the focused unit.
/// </summary>
public class SideHUD : MonoBehaviour
{
    private const float kHudFadeDuration = 0.25f;
    private const float kMainFadeDuration = 0.15f;

    private static SideHUD _instance = null;

    private float _hudAlpha;
    private float _mainAlpha;
    /// <summary>
    /// Starts true with alpha 0, so the HUD fades in over 0.25 seconds after it appears.
    /// </summary>
    private bool _showing;

    private Attributes _focusedAttributes = null;

    [SerializeField] private UILabel _nameLabel = null;
    [SerializeField] private UnitImage _unitImage = null;
    
    [SerializeField] private SmallGemDisplay _gemDisplay = null;
    [SerializeField] private UILabel _levelLabel = null;
    [SerializeField] private GameObject _mainWidgetsParent = null;
    [SerializeField] private GameObject _levelDisplay = null;

    void Update()
    {
        UpdateFade();
        UpdateMainPanel();
    }

    public static void Show(bool instant)
    {
        _instance._showing = true;
        if (instant)
        {
            // Instant show or hide just snaps the alpha; the _showing flag still sets the
            // direction of later fading.
            _instance._hudAlpha = 1;
        }
    }

    public static void Hide(bool instant)
    {
        _instance._showing = false;
        if (instant)
        {
            _instance._hudAlpha = 0;
        }
    }

    void Awake()
    {
        _instance = this;

        _hudAlpha = 0;
        _mainAlpha = 0;
        _showing = true;
        _focusedAttributes = null;
    }

    void Start()
    {
        GameModel.Instance.UIController.SelectedUnitChanged += HandleSelectedUnitChanged;
        Preferences.MainGameSideHudEnabledChanged += HandleMainGameSideHudEnabled;

        // Applies the current preference once, since the event only reports later changes. A
        // deactivated object also stops its own Update.
        HandleMainGameSideHudEnabled(Preferences.MainGameSideHudEnabled);
    }

    void OnDestroy()
    {
        GameModel.Instance.UIController.SelectedUnitChanged -= HandleSelectedUnitChanged;
        Preferences.MainGameSideHudEnabledChanged -= HandleMainGameSideHudEnabled;
    }

    void HandleMainGameSideHudEnabled(bool newValue)
    {
        gameObject.SetActive(newValue);
    }

    private void HandleSelectedUnitChanged(Attributes attributes, AbilityController abilities)
    {
        _focusedAttributes = attributes;

        // A null selection leaves the gem display showing the last unit. The main panel stops
        // refreshing and fades out instead.
        if (attributes != null)
        {
            TickShared.StartingUnit startingUnit = attributes.StartingUnit;
            _gemDisplay.ShowForUnit(startingUnit);
        }
    }

    private void UpdateFade()
    {
        // Show/hide the whole thing.
        if (_showing)
        {
            // At 60 frames per second each step adds about 0.067, so a full fade takes about 15
            // frames.
            _hudAlpha += Time.deltaTime / kHudFadeDuration;
        }
        else
        {
            _hudAlpha -= Time.deltaTime / kHudFadeDuration;
        }
        _hudAlpha = Mathf.Clamp(_hudAlpha, 0f, 1f);

        // Fade just the main part.
        Attributes player = GameModel.Instance.UIController.SelectedAttributes;
        if (player == null)
        {
            _mainAlpha -= Time.deltaTime / kMainFadeDuration;
        }
        else
        {
            _mainAlpha += Time.deltaTime / kMainFadeDuration;
        }
        _mainAlpha = Mathf.Clamp(_mainAlpha, 0f, 1f);

        UI.SetAlphaRecursively(gameObject, _hudAlpha);
        // Runs after the whole HUD's alpha is set, so the main part's factor is applied on top.
        // Reversing the order would let the recursive set overwrite it.
        UI.MultiplyAlphaRecursively(_mainWidgetsParent, _mainAlpha);
    }

    private void UpdateMainPanel()
    {
        if (_focusedAttributes == null)
        {
            return;
        }

        _nameLabel.SetFormat(Unit.GetDisplayName(_focusedAttributes.ClientStats));
        _unitImage.ChangeToUnit(_focusedAttributes.ClientStats, UnitImage.Size.C116x116);

        TickShared.StartingUnit startingUnit = _focusedAttributes.StartingUnit;
        if (startingUnit != null)
        {
            _levelDisplay.SetActive(true);
            // The shown level is derived from the unit's tier and its XP truncated to an int.
            _levelLabel.SetFormat("level_format", UnitLevelData.CurrentLevelForXp(_focusedAttributes.ClientStats.Tier, (int)startingUnit.Xp));
        }
        else
        {
            _levelDisplay.SetActive(false);
            _levelLabel.SetFormat(string.Empty);
        }
    }
}
