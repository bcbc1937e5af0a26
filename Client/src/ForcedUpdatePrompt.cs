/*
 * Creates the forced-update prompt under the UI camera and fills its label with the current and
 * the newer client versions.
 */
using UnityEngine;

public class ForcedUpdatePrompt : MonoBehaviour {
	[SerializeField] private UILabel _versionLabel;
	
	public static void Show(ClientVersion configVersion) {
		GameObject newPrompt = Prompt.CreateSpecific("UI/Prompts/ForcedUpdatePrompt");
		ForcedUpdatePrompt updatePrompt = newPrompt.GetComponent<ForcedUpdatePrompt>();
		updatePrompt._versionLabel.text = string.Format("Current version: {0}\nNew version: {1}", ClientVersion.Current.ToString(), configVersion.ToString());
	}
	
}
