using UnityEngine;

/// <summary>
/// Debug button that removes the last test unit from its team's army.
/// </summary>
[RequireComponent(typeof(UIButton))]
public class ArmyResetButton : MonoBehaviour 
{
	public int TeamNumber;
	private void Start () 
	{
		//subscribe the click handler to the onClick event
		UIEventListener.Get(this.gameObject).onClick += HandleButtonClicked;
	}
	
	private void HandleButtonClicked(GameObject clickedObject)
	{
        // TeamNumber picks the army whose last debug unit is removed.
        Preferences.RemoveLastDebugUnit(TeamNumber);
	}
}
