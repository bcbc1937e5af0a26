/*
 * Every frame, rebuilds a label listing one team's debug units by display name, each followed by
 * the gem strings in the Gems slot with the same index. Team 0 reads the first player's debug
 * list; any other value reads the second player's.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArmyCompositionLabel : MonoBehaviour 
{
	private UILabel label;
	public int teamNumber;
	public List<string>[] Gems;

	protected virtual void Awake()
	{
		label = GetComponent<UILabel>();
		// Gems has six slots, indexed by each unit's position in the debug list, so that list is
		// expected to hold at most six units.
		Gems = new List<string>[6];
		for(int i=0;i<6;i++)
		{
			Gems[i] = new List<string>();
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		string text = string.Empty;
		if(teamNumber == 0)
		{
			text += "Your army:\n";
	        for (int i = 0; i < Preferences.DebugPlayer1Units.Length; i++)
	        {
	            string unit = Preferences.DebugPlayer1Units[i];
				text += ResourceManager.GetClientUnitStats(unit).DisplayName + "\n";
				foreach(string gem in Gems[i])
				{
					text += gem + "\n";
				}
			}
        }
		else
		{
			text += "Ai army:\n";
	        for (int i = 0; i < Preferences.DebugPlayer2Units.Length; i++)
	        {
	            string unit = Preferences.DebugPlayer2Units[i];
				text += ResourceManager.GetClientUnitStats(unit).DisplayName + "\n";
				foreach(string gem in Gems[i])
				{
					text += gem + "\n";
				}
			}
        }
		label.text = text;
	}
}
