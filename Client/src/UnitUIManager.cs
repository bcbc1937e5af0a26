/*
 * Owns the floating UI of units and tile effects. It creates a UnitUI for each spawned unit and an
 * EffectUI for each tile effect that has health, keeps them in lists, finds them by target, and
 * destroys them on request. It also shows an idle-energy indicator for idle player-controlled
 * units, and hides its whole object when the unit UI preference is off. Instance is set in Awake,
 * and the static helpers use it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitUIManager : MonoBehaviour
{
    /// <summary>
    /// The static methods dereference this, so they need a manager that has already run Awake.
    /// </summary>
    public static UnitUIManager Instance;
    List<UnitUI> unitUIs;
    List<EffectUI> effectUIs;
    public UnitUI UnitUIPrefab;
    public EffectUI EffectUIPrefab;
    bool _unitIdleIndicatorsEnabled;

    public static void DisableUnitIdleIndicators()
    {
        Instance._unitIdleIndicatorsEnabled = false;
    }

    public static void EnableUnitIdleIndicators()
    {
        Instance._unitIdleIndicatorsEnabled = true;
    }

    protected virtual void Awake()
    {
        _unitIdleIndicatorsEnabled = true;

        unitUIs = new List<UnitUI>();
        effectUIs = new List<EffectUI>();
        Instance = this;
    }

    protected virtual void Start()
    {
        GameModel.Instance.UnitSpawned += CreateUIForUnit;
        GameModel.Instance.UnitWillBeDestroyed += DestroyUnitUI;
        GameModel.Instance.UnitIdle += HandleUnitIdle;
        GameModel.Instance.EffectApplied += CreateUIForTileEffect;
        Preferences.UnitUiEnabledChanged += HandleUnitUiEnabledChanged;
        // Called once here so the current preference applies without waiting for a change.
        HandleUnitUiEnabledChanged(Preferences.UnitUiEnabled);
    }

    protected virtual void OnDestroy()
    {
        GameModel.Instance.UnitSpawned -= CreateUIForUnit;
        GameModel.Instance.UnitWillBeDestroyed -= DestroyUnitUI;
        GameModel.Instance.UnitIdle -= HandleUnitIdle;
        GameModel.Instance.EffectApplied -= CreateUIForTileEffect;
        Preferences.UnitUiEnabledChanged -= HandleUnitUiEnabledChanged;
    }

    private void HandleUnitUiEnabledChanged(bool newValue)
    {
        // Deactivating this object also hides every bar, because each bar is added as its child.
        gameObject.SetActive(newValue);
    }

    private void HandleUnitIdle(Attributes unit)
    {
        if (unit.IsPlayerControlled() && unit.IsSelectable && _unitIdleIndicatorsEnabled && !unit.IsDead)
        {
            // The callback receives the indicator's transform and floats the full-energy text at
            // its position.
            IdleEnergyIndicator.Create(unit.transform, delegate(Transform targetTransform)
                {
                    FloatingText.Create("text_event_full_energy", targetTransform.position, Color.white, false);
                });
        }
    }

    public void CreateUIForUnit(Attributes unit)
    {
        // Target is set right after creation, before UnitUI.Start reads it on a later frame.
        UnitUI ui = NGUITools.AddChild(gameObject, UnitUIPrefab.gameObject).GetComponent<UnitUI>();
        ui.Target = unit;

        unitUIs.Add(ui);
    }

    public void CreateUIForTileEffect(ILogicEffectReceiver receiver, LogicEffect effect)
    {
        Tile tile = receiver as Tile;
        // Only tile receivers whose effect has a MaxHealth above 0 get a bar; units and effects
        // without health are skipped.
        if (tile != null && effect.MaxHealth > 0)
        {
            EffectUI ui = NGUITools.AddChild(gameObject, EffectUIPrefab.gameObject).GetComponent<EffectUI>();
            ui.Target = effect;
            ui.TargetTile = tile;
            effectUIs.Add(ui);
        }
    }

    public UnitUI UnitUIForUnit(Attributes unit)
    {
        // Linear search by reference that returns the first match, or null when none is found.
        foreach (UnitUI ui in unitUIs)
        {
            if (ui.Target == unit)
            {
                return ui;
            }
        }
        return null;
    }

    public EffectUI EffectUIForEffect(LogicEffect effect)
    {
        foreach (EffectUI ui in effectUIs)
        {
            if (ui.Target == effect)
            {
                return ui;
            }
        }
        return null;
    }

    public static void EnableUnitUiForUnit(Attributes unit)
    {
        // The unit must already have a UnitUI, because the lookup result is used without a check.
        Instance.UnitUIForUnit(unit).gameObject.SetActive(true);
    }

    public static void DisableUnitUiForUnit(Attributes unit)
    {
        Instance.UnitUIForUnit(unit).gameObject.SetActive(false);
    }

    public void DestroyUnitUI(Attributes unit)
    {
        UnitUI ui = UnitUIForUnit(unit);
        if (ui != null)
        {
            // The bar is removed from the list before it is destroyed, so later lookups never
            // return it.
            unitUIs.Remove(ui);
            Destroy(ui.gameObject);
        }
    }

    public void DestroyEffectUI(LogicEffect effect)
    {
        EffectUI ui = EffectUIForEffect(effect);
        if (ui != null)
        {
            // Same remove-then-destroy order as DestroyUnitUI.
            effectUIs.Remove(ui);
            Destroy(ui.gameObject);
        }
    }
}
