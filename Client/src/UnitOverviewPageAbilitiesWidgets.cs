/*
 * Ability tab of the unit overview. It fills each ability button's icon and name from the unit's
 * abilities, offset by one, and shows the tooltip of the selected ability with matching highlight
 * and button sprites. It starts on the third button, and clicking an ability button while the tab
 * is active selects it.
 */
using UnityEngine;
using TickShared;

public class UnitOverviewPageAbilitiesWidgets : UnitOverviewPageTabWidgets
{
    // Properties
    private ClientUnitStats _unitStats;
    /// <summary>
    /// Button index; _selectedAbility reads the ability at this index + 1.
    /// </summary>
    private int _selectedAbilityIndex = 0;

    [SerializeField] private UIImageButton[] _abilityButtons;
    [SerializeField] private UISprite[] _abilityHighlightSprites;
    [SerializeField] private UISprite[] _abilityIconSprites;
    [SerializeField] private UILabel[] _abilityNameLabels;
    [SerializeField] private UILabel _tooltipLabel;
    [SerializeField] private GameObject _videoButton;

    // Lifecycle
    public override void InitializeForUnit(ClientUnitStats unitStats)
    {
        _unitStats = unitStats;
        // The loop is bounded by the number of buttons, so the icon and name arrays must be at
        // least that long, and Abilities needs one more entry.
        for (int i = 0; i < _abilityButtons.Length; ++i)
        {
            _abilityIconSprites[i].spriteName = unitStats.Abilities[i+1].IconName;
            _abilityNameLabels[i].text = unitStats.Abilities[i+1].AbilityName.ToUpper();
        }
        // Opens on the third button, which shows ability 3.
        SwitchToAbility(2);
    }

    protected virtual void Start()
    {
        foreach (UIImageButton button in _abilityButtons)
        {
            UIEventListener.Get(button.gameObject).onClick += HandleOnClick;
        }
    }

    protected virtual void OnDestroy()
    {
        foreach (UIImageButton button in _abilityButtons)
        {
            UIEventListener.Get(button.gameObject).onClick -= HandleOnClick;
        }
    }

    // Private
    private void HandleOnClick(GameObject clickedObject)
    {
        // Hide clears IsActive as the fade-out begins, so clicks during the fade are ignored.
        if (!IsActive)
        {
            return;
        }
        for (int i = 0; i < _abilityButtons.Length; ++i)
        {
            if (clickedObject == _abilityButtons[i].gameObject)
            {
                SwitchToAbility(i);
            }
        }
        if (clickedObject == _videoButton)
        {
            Debug.Log("TODO: Show video not implemented.");
        }
    }

    private ClientAbilityStats _selectedAbility { get { return _unitStats.Abilities[_selectedAbilityIndex+1]; } }
    private void SwitchToAbility(int index)
    {
        _selectedAbilityIndex = index;
        _tooltipLabel.text = _selectedAbility.AbilityTooltip;
        // The loop runs over the highlight sprites but also indexes the buttons, so the button
        // array must be at least as long.
        for (int i = 0; i < _abilityHighlightSprites.Length; ++i)
        {
            bool active = _selectedAbilityIndex == i;
            _abilityHighlightSprites[i].enabled = active;

            string spriteName = active ? "button_ability_d" : "button_ability";
            string disabledSpriteName = "button_ability_d";
            Utility.UpdateUIImageButton(_abilityButtons[i], spriteName, spriteName, disabledSpriteName);
        }
    }
}
