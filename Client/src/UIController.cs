/*
 * Holds the player's selected unit and ability and raises events when they change. Setting
 * SelectedCharacter looks up the unit's AbilityController and Attributes, notifies listeners,
 * clears the ability, then may auto-select one through ForceSelectAbilityIndex; while the
 * selection is locked the setter ignores writes. UseSelectedAbility checks the selected ability
 * against a tile and either uses it through the controller or shows a floating text key for the
 * failure. A static table, built on first use, maps each TargetResult to that key.
 */
using UnityEngine;
using TickShared;

public class UIController : MonoBehaviour {
	/// <summary>
	/// Static, so the one-time fill of floatingMessages is shared by all instances.
	/// </summary>
	static bool initialized = false;
	
	public delegate void AbilityChangeDelegate(Ability ability);
	public event AbilityChangeDelegate SelectedAbilityChanged;
	
	public delegate void UnitChangeDelegate(Attributes attributes, AbilityController abilities);
	public event UnitChangeDelegate SelectedUnitChanged;
	
	private GameObject selectedCharacter;
	private AbilityController selectedAbilityController;
	private Attributes selectedAttributes;
	private Ability selectedAbility;
	private bool selectedCharacterLocked;

	public static string FloatingTextFromTargetResult(Targetability.TargetResult targetResult)
	{
		Intialize();
		// The enum value is the array index; results with no entry give null, which
		// ShowTargetabilityFloatingText skips.
		return floatingMessages[(int)targetResult];
	}

	private static string[] floatingMessages;
	private static void Intialize()
	{
		if(!initialized)
		{
			// Any TargetResult used as an index must be below 28.
			floatingMessages = new string[28];
			
			floatingMessages[(int)Targetability.TargetResult.Immobilized] 				= "targetability_immobilized";
			floatingMessages[(int)Targetability.TargetResult.Silenced] 					= "targetability_silenced";
			floatingMessages[(int)Targetability.TargetResult.Unconscious] 				= "targetability_disabled";
			// InsufficientResources and InsufficientEnergy share the same key.
			floatingMessages[(int)Targetability.TargetResult.InsufficientResources] 	= "targetability_not_enough_energy";
			floatingMessages[(int)Targetability.TargetResult.CannotTargetOpponent] 		= "targetability_cannot_target_enemy";
			floatingMessages[(int)Targetability.TargetResult.CannotTargetFriendly] 		= "targetability_cannot_target_ally";
            floatingMessages[(int)Targetability.TargetResult.CannotBeMaxHealth] = "targetability_cannot_target_max_health";
            floatingMessages[(int)Targetability.TargetResult.CannotBeMaxEnergy] = "targetability_cannot_target_max_energy";
			floatingMessages[(int)Targetability.TargetResult.CannotTargetSelf] 			= "targetability_cannot_target_self";
			floatingMessages[(int)Targetability.TargetResult.NoOpponent] 				= "targetability_no_enemy_here";
			floatingMessages[(int)Targetability.TargetResult.NoFriendly] 				= "targetability_no_ally_here";
			floatingMessages[(int)Targetability.TargetResult.NoPath] 					= "targetability_no_path";
			floatingMessages[(int)Targetability.TargetResult.OutOfRange] 				= "targetability_not_in_range";
			floatingMessages[(int)Targetability.TargetResult.NonTargetable] 			= "targetability_unit_not_targetable";
			floatingMessages[(int)Targetability.TargetResult.Moving] 					= "targetability_cannot_target_moving";
			floatingMessages[(int)Targetability.TargetResult.Invulnerable] 				= "targetability_cannot_target_invulnerable";
			floatingMessages[(int)Targetability.TargetResult.CannotTargetRespawning] 	= "targetability_cannot_target_respawn";
			floatingMessages[(int)Targetability.TargetResult.IllegalElevation] 			= "targetability_blocking_elevation";
			floatingMessages[(int)Targetability.TargetResult.NotTraversable]			= "targetability_unit_blocking";
			floatingMessages[(int)Targetability.TargetResult.InsufficientHealth]		= "targetability_not_enough_health";
			floatingMessages[(int)Targetability.TargetResult.InsufficientEnergy]		= "targetability_not_enough_energy";
			floatingMessages[(int)Targetability.TargetResult.CasterCannotBeMaxHealth]	= "targetability_cannot_be_max_health";
			floatingMessages[(int)Targetability.TargetResult.SelfRequired]				= "targetability_must_target_self";
			
			initialized = true;
		}
	}
	
	public static void ShowTargetabilityFloatingText(Targetability.TargetResult targetability, Vector3 position, bool isUIPosition)
	{
		MainGameSceneInfo sceneInfo = SceneManager.MainGameInfo;
		// Text is shown only when a main game scene is set and the game has started.
		if(sceneInfo != null && GameModel.Instance.IsStarted)
		{
			string message = FloatingTextFromTargetResult(targetability);
			if(message != null) {
				FloatingText.Create(message, position, Color.white, isUIPosition);
			}
		}
	}

	public AbilityController SelectedAbilityController
	{
		get
		{
			return selectedAbilityController;
		}
	}
	
	public Attributes SelectedAttributes
	{
		get
		{
			return selectedAttributes;
		}
	}
	
	public GameObject SelectedCharacter {
		get {
			return selectedCharacter;
		}
		set {
			// While locked, every write is dropped, null included, and no event fires.
			if(selectedCharacterLocked)
			{
				return;
			}
			
			selectedCharacter = value;
			if (selectedCharacter != null) {
				selectedAbilityController = selectedCharacter.GetComponent<AbilityController>();
				selectedAttributes = selectedCharacter.GetComponent<Attributes>();
			} else {
				selectedAbilityController = null;
				selectedAttributes = null;
			}
			
			// This fires on every accepted write, even when the same character is set again.
			if (SelectedUnitChanged != null) {
				SelectedUnitChanged(selectedAttributes, selectedAbilityController);
			}

			// Going through the setter, listeners get a null ability only if one was selected;
			// null always passes IsAbilitySelectable.
			SelectedAbility = null;
			
			if(selectedAttributes != null)
			{
				int forceSelect = selectedAttributes.ForceSelectAbilityIndex;
				// A negative index means no ability is auto-selected.
				if (forceSelect >= 0) {
					SelectAbilityWithIndex(forceSelect);
				}
			}
			
		}
	}
	
	public Ability SelectedAbility {
		get {
			return selectedAbility; 
		}
		set {
			// Setting the same ability or an unselectable one does nothing and raises no event.
			if (value != selectedAbility && IsAbilitySelectable(value)) {
				selectedAbility = value;
				if (SelectedAbilityChanged != null) {
					SelectedAbilityChanged(selectedAbility);
				}
			}
		}
	}
	
	/// <summary>
	/// Unlike the setter, this skips IsAbilitySelectable.
	/// </summary>
	public void ForceSelectAbility(Ability ability)
	{
		if (ability != selectedAbility) {
			selectedAbility = ability;
			if (SelectedAbilityChanged != null) {
				SelectedAbilityChanged(selectedAbility);
			}
		}
	}
	
	/// <summary>
	/// Null is accepted so the selection can always be cleared; units not under player control are
	/// selectable only when EnemyControlEnabled is on.
	/// </summary>
	public bool IsAbilitySelectable(Ability ability) {
		if (ability == null) {
			return true;
		}
		if (SelectedAttributes == null) {
			return false;
		}
		if (!Preferences.EnemyControlEnabled && !SelectedAttributes.IsPlayerControlled()) {
			return false;
		}
		return ability.IsSelectable;
	}
	
	public void SelectAbilityWithIndex(int index) {
		// An index past the end leaves the selection unchanged, while a negative index such as -1
		// clears it.
		if (SelectedAbilityController == null || index >= SelectedAbilityController.Abilities.Length) {
			return;
		}
		if (index >= 0 && index < SelectedAbilityController.Abilities.Length) {
			SelectedAbility = SelectedAbilityController.Abilities[index];
		} else {
			SelectedAbility = null;
		}
	}
	
	public void SelectUnitWithIndex(int playerId, int unitIndex) {
		// If no unit is found, the current selection stays.
		Attributes attributes = GameModel.Instance.GetUnit(playerId, unitIndex);
		if (attributes != null) {
			SelectedCharacter = attributes.gameObject;
		}
	}
	
	public bool UseSelectedAbility(TickShared.Vector2i targetLocation, out Targetability.TargetResult targetResult) {
		bool useAbility = false;
		// This result is returned when no ability is selected.
		targetResult = Targetability.TargetResult.InvalidLocation;

		if (SelectedAbility != null) { 			
			targetResult = SelectedAbility.CheckRequirements(targetLocation);
			
			useAbility = targetResult == Targetability.TargetResult.Ok;
			
			if (useAbility) {
				SelectedAbilityController.UseAbility(SelectedAbility, targetLocation);
			}else
			{
                // The failure text appears only when the location has a tile.
                Tile locationTile = Map.Instance.TileAt(targetLocation);
                if (locationTile != null)
                {
                    ShowTargetabilityFloatingText(targetResult, locationTile.TileCenterWorldPosition, false);
				} 
			} 
		}
		
		return useAbility;
	}

	public void LockSelectedCharacter() {
		selectedCharacterLocked = true;
	}
	
	public void UnlockSelectedCharacter() {
		selectedCharacterLocked = false;
	}

    /// <summary>
    /// Clears the selection without raising any event.
    /// </summary>
    void Awake() {
        selectedCharacter = null;
        selectedAbility = null;
    }
}
