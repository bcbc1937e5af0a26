using UnityEngine;

/// <summary>
/// Shows FpsCounter.Fps in the attached label in a colour band, and the FPS display preference
/// turns it on or off.
/// </summary>
public class UIFPSCounter : MonoBehaviour {

	private UILabel label;
	private float _previousFps;

	protected virtual void Start() {
		label = GetComponent<UILabel>();
		Preferences.FpsDisplayEnabledChanged += HandleFpsDisplayEnabledChanged;
		HandleFpsDisplayEnabledChanged(Preferences.FpsDisplayEnabled);
	}

	protected virtual void OnDestroy() {
		Preferences.FpsDisplayEnabledChanged -= HandleFpsDisplayEnabledChanged;
	}

	private void Update()
	{
		float fps = FpsCounter.Fps;
		// The label is redrawn only when the value changes; _previousFps starts at 0.
		if(_previousFps != fps)
		{
			label.SetFormat("fps_format", fps);
			// Below 10 is red, 10 up to 30 is yellow, and 30 or more is green; 25 gives yellow.
			if (fps < 10)
			{
				label.color = Color.red;
			}
			else if (fps < 30)
			{
				label.color = Color.yellow;
			}
			else
			{
				label.color = Color.green;
			}
			_previousFps = fps;
		}
	}

	private void HandleFpsDisplayEnabledChanged(bool newValue) {
		label.enabled = newValue;
	}
}
