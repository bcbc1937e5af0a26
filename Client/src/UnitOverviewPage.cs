/*
 * Shows a unit overview with the unit's name, a circle portrait and a set of tabs. Each tab is
 * backed by a UnitOverviewPageTabWidgets that is initialized for the unit when the page is
 * created. Choosing a tab updates the highlights and cross-fades: other tabs start hiding, and the
 * chosen tab shows after the fade time unless another tab was chosen in the meantime. The recruit
 * button pushes a RecruitPage onto the parent overlay. Both kinds of click raise public events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TickShared;

public class UnitOverviewPage : OverlayPage
{
    private const string kPrefabPath = "UI/Overlays/UnitDetail/UnitOverviewPage";

    // Properties
    private ClientUnitStats _unitStats;
    /// <summary>
    /// Starts at 0, so Create passes instant = true to force the first switch even though the index
    /// already matches.
    /// </summary>
    private int _activeTabIndex = 0;

    [SerializeField] private UILabel _bpLabel;
    [SerializeField] private UILabel _qpLabel;
    [SerializeField] private GameObject _recruitButton;
    /// <summary>
    /// Tab buttons, highlight sprites and tab widgets are matched by index. Loops are bounded by
    /// the number of tab buttons.
    /// </summary>
    [SerializeField] private UIImageButton[] _tabButtons;
    [SerializeField] private UISprite[] _tabHighlightSprites;
    [SerializeField] private UnitOverviewPageTabWidgets[] _tabWidgets;
    [SerializeField] private UnitImage _unitCircleImage;
    [SerializeField] private UILabel _unitNameLabel;

    // Static
    public static UnitOverviewPage Create(ClientUnitStats unitStats)
    {
        GameObject prefab = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
        UnitOverviewPage page = (Object.Instantiate(prefab) as GameObject).GetComponent<UnitOverviewPage>();
        page._unitStats = unitStats;
        page._unitNameLabel.text = unitStats.DisplayName.ToUpper();
        page._unitCircleImage.ChangeToUnit(unitStats, UnitImage.Size.C116x116);
        foreach (UnitOverviewPageTabWidgets widget in page._tabWidgets)
        {
            widget.InitializeForUnit(unitStats);
        }
        page.SwitchActiveTab(0, true);
        return page;
    }

    // Events
    public delegate void ButtonClickedDelegate();
    /// <summary>
    /// Private backing events. The public accessors only forward add and remove, so only this class
    /// can raise them.
    /// </summary>
    private event ButtonClickedDelegate _tabButtonClicked, _recruitButtonClicked;
    public event ButtonClickedDelegate TabButtonClicked
    {
        add { _tabButtonClicked += value; }
        remove { _tabButtonClicked -= value; }
    }
    public event ButtonClickedDelegate RecruitButtonClicked
    {
        add { _recruitButtonClicked += value; }
        remove { _recruitButtonClicked -= value; }
    }

    // Lifecycle
    protected virtual void Start()
    {
        foreach (UIImageButton button in _tabButtons)
        {
            UIEventListener.Get(button.gameObject).onClick += HandleOnClick;
        }
        UIEventListener.Get(_recruitButton).onClick += HandleOnClick;
    }

    protected virtual void OnDestroy()
    {
        foreach (UIImageButton button in _tabButtons)
        {
            UIEventListener.Get(button.gameObject).onClick -= HandleOnClick;
        }
        UIEventListener.Get(_recruitButton).onClick -= HandleOnClick;
    }

    // Private
    private void HandleOnClick(GameObject clickedObject)
    {
        if (!IsActive)
        {
            return;
        }
        for (int i = 0; i < _tabButtons.Length; ++i)
        {
            if (clickedObject == _tabButtons[i].gameObject)
            {
                // Clicking the tab that is already active changes nothing, but TabButtonClicked is
                // still raised.
                SwitchActiveTab(i, false);
                if (_tabButtonClicked != null)
                {
                    _tabButtonClicked();
                }
            }
        }
        if (clickedObject == _recruitButton)
        {
            RecruitPage page = RecruitPage.Create(_unitStats);
            ParentOverlay.PushPage(page);
            if (_recruitButtonClicked != null)
            {
                _recruitButtonClicked();
            }
        }
    }

    private void SwitchActiveTab(int index, bool instant)
    {
        // Skips a repeat switch unless it is instant, which always re-applies the sprites and tab
        // visibility.
        if (_activeTabIndex == index && !instant)
        {
            return;
        }
        _activeTabIndex = index;

        for (int i = 0; i < _tabButtons.Length; ++i)
        {
            bool active = index == i;
            _tabHighlightSprites[i].enabled = active;
            
            string spriteName = active ? "button_sidebar_d" : "button_sidebar";
            string disabledSpriteName = "button_sidebar_d";
            Utility.UpdateUIImageButton(_tabButtons[i], spriteName, spriteName, disabledSpriteName);
        }

        // The fade runs as a coroutine, so the sprite changes take effect at once while the
        // widgets fade over time.
        StartCoroutine(FadeTabWidgets(index, instant));
    }

    private IEnumerator FadeTabWidgets(int index, bool instant)
    {
        for (int i = 0; i < _tabButtons.Length; ++i)
        {
            if (i != index)
            {
                _tabWidgets[i].Hide(instant);
            }
        }
        if (!instant)
        {
            yield return new WaitForSeconds(kFadeDuration);
        }
        // If another tab was chosen during the wait, this run shows nothing. For example, clicking
        // tab 1 and then tab 2 within the fade leaves _activeTabIndex at 2, so tab 1 is never
        // shown.
        if (_activeTabIndex != index)
        {
            yield break;
        }
        _tabWidgets[index].Show(instant);
    }
}
