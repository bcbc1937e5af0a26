/*
 * Each frame, while GameModel.Instance exists, writes GameSocket.RecentLatencyMilliseconds into
 * the label through "ping_format". Its visibility follows the FPS display preference.
 */
using UnityEngine;

public class UIPingDisplay : MonoBehaviour {

	private UILabel label;
	
	protected virtual void Start() {
		label = GetComponent<UILabel>();
		Preferences.FpsDisplayEnabledChanged += HandleFpsDisplayEnabledChanged;
		HandleFpsDisplayEnabledChanged(Preferences.FpsDisplayEnabled);
	}

	protected virtual void Update()
	{
		if(GameModel.Instance != null)
		{
			// The text is updated even while the label is disabled.
			label.SetFormat("ping_format", GameSocket.RecentLatencyMilliseconds);
		}
	}

	protected virtual void OnDestroy() {
		Preferences.FpsDisplayEnabledChanged -= HandleFpsDisplayEnabledChanged;
	}

	private void HandleFpsDisplayEnabledChanged(bool newValue) {
		label.enabled = newValue;
	}
}
