/*
 * Shows a unit's detail page with its name, description, tier, ability icons and tooltip, plus a
 * 3D model of the unit. The model sits under a separate root object with its own camera, and that
 * camera draws into a rectangle of the page. Create builds both the page and the 3D root, switches
 * the model to a transparent shader and starts it fully transparent. Update then fades the model
 * in while the page is active and on top, and fades it out otherwise. Start wires the buttons and
 * OnDestroy unwires them and destroys the 3D root. The page offers either a continue button or a
 * recruit button, which opens a store purchase page.
 */
using System.Collections.Generic;
using UnityEngine;
using TickShared;

public class UnitAcquiredPage : OverlayPage
{
    private const string kPrefabPath = "UI/Overlays/Tutorial/UnitAcquiredPage";
    private const string kUnit3dRootPrefabPath = "UI/Overlays/Tutorial/UnitAcquired3dRoot";
    /// <summary>
    /// Degrees per second that the camera orbits the unit while a rotate button is held.
    /// </summary>
    private const float kRotationSpeed = 300f;

    // Properties
    public bool ContinueButtonDoesPop;

    /// <summary>
    /// Ability buttons and icon sprites are matched by index: slot i shows ability i + 1 of the
    /// unit.
    /// </summary>
    [SerializeField] private UIImageButton[] _abilityButtons;
    [SerializeField] private UISprite[] _abilityIconSprites;
    /// <summary>
    /// Widget whose on-screen area the unit camera's viewport is fitted to each frame.
    /// </summary>
    [SerializeField] private UIWidget _cameraRect;
    [SerializeField] private GameObject _continueButton;
    [SerializeField] private GameObject _rotateLeftButton;
    [SerializeField] private GameObject _rotateRightButton;
    [SerializeField] private UILabel _summaryLabel;
    [SerializeField] private TierSprite _tierSprite;
    [SerializeField] private UILabel _tooltipLabel;
    [SerializeField] private UILabel _unitNameLabel;
    [SerializeField] private GameObject _recruitButton;
    [SerializeField] private UILabel _qpLabel;
    [SerializeField] private UILabel _bpLabel;

    private ClientUnitStats _unitStats;

    private GameObject _unit3dRoot;
    private Attributes _unit;
    private Renderer[] _unitRenderers;
    private Camera _unitCamera;
    private bool _rotatingLeft, _rotatingRight;

    /// <summary>
    /// Fade value from 0 to 1, written to the _Alpha property of every unit renderer.
    /// </summary>
    private float _unitAlpha;

    /// <summary>
    /// Looks the sprite up again on every access.
    /// </summary>
    public UISprite RecruitButtonSprite { get { return _recruitButton.GetComponentInChildren<UISprite>(); } }

    // Events
    public delegate void ButtonClickedDelegate();
    public event ButtonClickedDelegate RecruitButtonClicked;
    public event ButtonClickedDelegate ContinueButtonClicked;

    public static void SendAnalyticsEvent(TickShared.ClientUnitStats unitStats, string clickedFrom)
    {
        var trackedParameters = new Dictionary<string, System.Object>();
        trackedParameters["unit"] = unitStats.DisplayName;
        trackedParameters["tier"] = unitStats.Tier;
        trackedParameters["click_from"] = clickedFrom;

        Analytics.SendEvent("Store: Unit Details", trackedParameters);
    }

    // Static
    public static UnitAcquiredPage Create(ClientUnitStats unitStats, bool isRecruit)
    {
        // The page prefab path depends on the screen. The 3D root below is loaded from a fixed
        // path.
        GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
        UnitAcquiredPage page = (Object.Instantiate(prefab) as GameObject).GetComponent<UnitAcquiredPage>();
        page._unitStats = unitStats;
        page._unitNameLabel.text = unitStats.DisplayName.ToUpper();
        page._summaryLabel.text = unitStats.Description;
        page._tierSprite.ChangeToUnit(unitStats);
        // Icons start at ability 1, so Abilities needs one more entry than there are icons. With
        // three icons, abilities 1, 2 and 3 are shown and entry 0 is skipped.
        for (int i = 0; i < page._abilityIconSprites.Length; ++i)
        {
            page._abilityIconSprites[i].spriteName = unitStats.Abilities[i+1].IconName;
        }
        // Opens with the third button selected, which is ability 3.
        page.SwitchToAbility(2);

        prefab = Resources.Load(kUnit3dRootPrefabPath) as GameObject;
        // The 3D root is not parented to the page, so OnDestroy must destroy it explicitly.
        page._unit3dRoot = Object.Instantiate(prefab) as GameObject;
        Attributes unit = Attributes.Create(unitStats.PrefabId, unitStats);
        unit.transform.parent = page._unit3dRoot.transform;
        unit.transform.localPosition = Vector3.zero;
        // Turns the unit to face down negative Z.
        unit.transform.forward = new Vector3(0, 0, -1);
        page._unitRenderers = unit.GetComponentsInChildren<Renderer>();
        foreach (Renderer unitRenderer in page._unitRenderers)
        {
            // Character-shader renderers get the transparent variant so _Alpha can fade them.
            // Every renderer starts at alpha 0, so the model stays invisible until Update fades it
            // in. Reading Renderer.material gives each renderer its own material instance.
            if (unitRenderer.material.shader.name == "Custom/Character")
            {
                unitRenderer.material.shader = Resources.Load("Shaders/CharacterTransparent") as Shader;
            }
            unitRenderer.material.SetFloat("_Alpha", 0.0f);
        }
        page._unit = unit;
        page._unitCamera = page._unit3dRoot.GetComponentInChildren<Camera>();

        // Continue and recruit are mutually exclusive. Prices appear only for a recruit.
        page._continueButton.SetActive(!isRecruit);
        page._recruitButton.SetActive(isRecruit);
        if (isRecruit)
        {
            page._bpLabel.text = string.Format("[ep_icon]{0}", PricingUpgradeConf.BpPriceOfUnit(unitStats.TickObjectName));
            page._qpLabel.text = string.Format("[qp_icon]{0}", PricingUpgradeConf.QpPriceOfUnit(unitStats.TickObjectName));
        }

        page.Title = isRecruit ? unitStats.DisplayName.ToUpper() : "NEW CHAMP ACQUIRED";

        return page;
    }

    // MonoBehaviour
    protected virtual void Awake()
    {
        _unitAlpha = 0;
        // Continue pops the page by default. Setting this false keeps the page on the stack while
        // ContinueButtonClicked is still raised.
        ContinueButtonDoesPop = true;
    }

    protected virtual void Start()
    {
        // Attenuation is turned off for the page's lifetime and turned back on in OnDestroy.
        AudioManager.ToggleAttenuation(false);

        UIEventListener.Get(_rotateLeftButton).onPress += HandleOnPress;
        UIEventListener.Get(_rotateRightButton).onPress += HandleOnPress;
        foreach (UIImageButton abilityButton in _abilityButtons)
        {
            UIEventListener.Get(abilityButton.gameObject).onClick += HandleOnClick;
        }
        UIEventListener.Get(_continueButton).onClick += HandleOnClick;
        UIEventListener.Get(_recruitButton).onClick += HandleOnClick;
        UIEventListener.Get(_tierSprite.gameObject).onClick += HandleOnClick;
    }

    protected virtual void Update()
    {
        // The viewport is recomputed every frame so it follows the widget's current layout.
        Coords.SetCameraViewportRect(_unitCamera, _cameraRect);
        if (_rotatingLeft)
        {
            // The camera orbits the unit rather than the unit turning. If both flags are set, the
            // two rotations cancel out.
            _unitCamera.transform.RotateAround(_unit.transform.position, Vector3.up, -kRotationSpeed * Time.deltaTime);
        }
        if (_rotatingRight)
        {
            _unitCamera.transform.RotateAround(_unit.transform.position, Vector3.up, kRotationSpeed * Time.deltaTime);
        }
        // The model is meant to be visible only while the page is active and its overlay is the
        // topmost one, meaning its depth offset equals the manager's minimum z depth.
        bool shouldBeVisible = IsActive && OverlayManager.MinZDepth == ParentOverlay.DepthOffset;
        // Capping deltaTime at 0.05 keeps a long frame from jumping the fade. A 0.2 second hitch
        // advances the fade as if 0.05 seconds had passed.
        float alphaUpdate = Mathf.Min(Time.deltaTime, 0.05f) / kFadeDuration;
        alphaUpdate *= shouldBeVisible ? 1 : -1;
        _unitAlpha = Mathf.Clamp01(_unitAlpha + alphaUpdate);
        foreach (Renderer unitRenderer in _unitRenderers)
        {
            unitRenderer.material.SetFloat("_Alpha", _unitAlpha);
        }
        // Once the model is fully transparent, its camera stops rendering.
        _unitCamera.enabled = _unitAlpha > 0;
    }

    protected virtual void OnDisable()
    {
        // Resetting alpha here means a re-enabled page fades the model in from zero.
        _unitAlpha = 0;
        if (_unitCamera != null)
        {
            _unitCamera.enabled = false;
        }
    }

    protected virtual void OnDestroy()
    {
        AudioManager.ToggleAttenuation(true);

        UIEventListener.Get(_rotateLeftButton).onPress -= HandleOnPress;
        UIEventListener.Get(_rotateRightButton).onPress -= HandleOnPress;
        foreach (UIImageButton abilityButton in _abilityButtons)
        {
            UIEventListener.Get(abilityButton.gameObject).onClick -= HandleOnClick;
        }
        UIEventListener.Get(_continueButton).onClick -= HandleOnClick;
        UIEventListener.Get(_recruitButton).onClick -= HandleOnClick;
        UIEventListener.Get(_tierSprite.gameObject).onClick -= HandleOnClick;

        // Destroys the separately created 3D root, including the unit and its camera.
        Destroy(_unit3dRoot);
    }

    // Private
    private void HandleOnClick(GameObject clickedObject)
    {
        // Clicks are ignored while the page is inactive.
        if (!IsActive)
        {
            return;
        }
        if (clickedObject == _continueButton)
        {
            // The page is popped before listeners are notified.
            if (ContinueButtonDoesPop)
            {
                ParentOverlay.PopPage();
            }
            if (ContinueButtonClicked != null)
            {
                ContinueButtonClicked();
            }
        }
        else if (clickedObject == _recruitButton)
        {
            // Recruit raises its event, then builds a purchase item with the same prices shown on
            // the labels. It logs a store event tagged "unit detail" and pushes the buy page onto
            // the same overlay.
            if (RecruitButtonClicked != null)
            {
                RecruitButtonClicked();
            }

            StoreBuyUnitItem item = new StoreBuyUnitItem();
            item.ItemId = _unitStats.TickObjectName;
            item.UnitStats = _unitStats;
            item.BpCost = PricingUpgradeConf.BpPriceOfUnit(_unitStats.TickObjectName);
            item.QpCost = PricingUpgradeConf.QpPriceOfUnit(_unitStats.TickObjectName);
            item.ItemImage = StoreBuyItemPage.CreateUnitItemImage(_unitStats);
            item.HeaderText = "Recruit with";
            item.ButtonText = "RECRUIT";
            item.PageTitle = _unitStats.DisplayName.ToUpper();
            OverlayPage page = StoreBuyItemPage.CreateStoreBuyItemPage(item);

            var trackedParameters = new Dictionary<string, System.Object>();
            trackedParameters["unit"] = _unitStats.DisplayName;
            trackedParameters["tier"] = _unitStats.Tier;
            trackedParameters["click_from"] = "unit detail";
            Analytics.SendEvent("Store: Buy Unit BP-QP", trackedParameters);

            ParentOverlay.PushPage(page);
        }
        else
        {
            // Ability button i shows the tooltip of ability i + 1 and plays the matching
            // animation.
            for (int i = 0; i < _abilityButtons.Length; ++i)
            {
                if (clickedObject == _abilityButtons[i].gameObject)
                {
                    SwitchToAbility(i);
                    PlayAnimationForAbility(i);
                }
            }
        }
    }

    private void HandleOnPress(GameObject pressedObject, bool isDown)
    {
        // A press is ignored while inactive, but a release always clears the flag, so rotation
        // cannot stay stuck on.
        if (isDown && !IsActive)
        {
            return;
        }
        if (pressedObject == _rotateLeftButton)
        {
            _rotatingLeft = isDown;
        }
        else if (pressedObject == _rotateRightButton)
        {
            _rotatingRight = isDown;
        }
    }

    private void SwitchToAbility(int index)
    {
        // The same offset as the icons: button 2 shows ability 3.
        ClientAbilityStats ability = _unitStats.Abilities[index+1];
        _tooltipLabel.text = ability.AbilityTooltip;
        for (int i = 0; i < _abilityButtons.Length; ++i)
        {
            bool active = index == i;

            // The selected button uses abilities_selected in every state. The other buttons use
            // unselected_bg, with a separate disabled sprite.
            string spriteName = active ? "abilities_selected" : "unselected_bg";
            string disabledSpriteName = active ? "abilities_selected" : "ability_selected_bg";
            Utility.UpdateUIImageButton(_abilityButtons[i], spriteName, spriteName, disabledSpriteName);
        }
    }

    /// <summary>
    /// Button index 0, 1 and 2 maps to animation atk, util and main; any other index passes
    /// undefined.
    /// </summary>
    private void PlayAnimationForAbility(int index)
    {
        AnimationController.AnimationType parameter = AnimationController.AnimationType.undefined;
        switch (index)
        {
            case 0:
                parameter = AnimationController.AnimationType.atk;
                break;
            case 1:
                parameter = AnimationController.AnimationType.util;
                break;
            case 2:
                parameter = AnimationController.AnimationType.main;
                break;
        }
        // Looks up the AnimationController on the unit on every click.
        _unit.GetComponent<AnimationController>().PlayAnimation(parameter);
    }
}
