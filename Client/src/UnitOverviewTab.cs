/*
 * Shows one owned unit's class, stats, level progress and gems, and redraws from the stored unit
 * whenever the army inventory changes. Create builds it from a prefab and fills it at once; Start
 * then subscribes to the inventory event and redraws again. Clicking the gem display switches the
 * parent page to the relics tab.
 */
using UnityEngine;

/// <summary>
/// A tab to show off the unit's stats and resistances.
/// </summary>
public class UnitOverviewTab : OverlayTab
{
    private const string kPrefabPath = "UI/Overlays/UnitDetail/UnitOverviewTab";
    
    [SerializeField]
    UILabel _classLabel;
    [SerializeField]
    UILabel _statsLabel;
    [SerializeField]
    UnitLevelDisplay _unitLevelDisplay;
    [SerializeField]
    LargeGemDisplay _gemDisplay;

    /// <summary>
    /// These two widgets are used to help determine where to display text that
    /// goes over the Stats and the Gem respectively
    /// </summary>
    [SerializeField]
    UIWidget _gemDisplaySizeWidget;
    public static UIWidget GemDisplaySizeWidget { get { return _instance._gemDisplaySizeWidget; } }
    [SerializeField]
    UIWidget _statsDisplaySizeWidget;
    public static UIWidget StatsDisplaySizeWidget { get { return _instance._statsDisplaySizeWidget; } }
    
    Unit _unit;

    /// <summary>
    /// Set by each Awake, so the static widget getters return the widgets of the most recently
    /// woken tab.
    /// </summary>
    private static UnitOverviewTab _instance;
    
    public static UnitOverviewTab Create(Unit unit)
    {
        GameObject originalObject = Resources.Load(UI.PathByScreen(kPrefabPath)) as GameObject;
        GameObject tabObject = Instantiate(originalObject) as GameObject;
        UnitOverviewTab tab = tabObject.GetComponent<UnitOverviewTab>();
        
        tab.UpdateForUnit(unit);

        return tab;
    }
    
    protected virtual void Awake()
    {
        _instance = this;
    }

    protected virtual void Start()
    {
        UIEventListener.Get(_gemDisplay.gameObject).onClick += HandleOnClick;
        ArmyManagement.InventoryChanged += HandleInventoryChanged;
        // Redraws right away, picking up any inventory change between Create and Start.
        HandleInventoryChanged();
    }

    protected virtual void OnDestroy()
    {
        UIEventListener.Get(_gemDisplay.gameObject).onClick -= HandleOnClick;
        ArmyManagement.InventoryChanged -= HandleInventoryChanged;
    }

    void UpdateForUnit(Unit unit)
    {
        // True only when redrawing the same unit, as from HandleInventoryChanged, so XP gains
        // animate; the first fill from Create sees a null _unit and sets the bar without
        // animation.
        bool animateXp = (_unit == unit);
        _unit = unit;
        _classLabel.SetFormat(Unit.GetClassStats(unit.ClientStats));
        _statsLabel.SetFormat(unit.GetFormattedStats());

        if(_unitLevelDisplay != null)
        {
            _unitLevelDisplay.UnitIndex = unit.Index;
            _unitLevelDisplay.UpdateUnitStats(unit.ClientStats);
            _unitLevelDisplay.UpdateXp((int)unit.ServerUnit.Xp, animateXp);
        }

        _gemDisplay.ShowForUnit(unit);
    }

    void HandleOnClick(GameObject clickedObject)
    {
        if(clickedObject == _gemDisplay.gameObject)
        {
            // Casts the sidebar enum to the integer index the parent page uses to choose a tab.
            ParentOverlayTabPage.SelectTab((int)UnitDetailSidebar.TabIndex.Relics);
        }
    }

    void HandleInventoryChanged()
    {
        UpdateForUnit(_unit);
    }
}
