/*
 * Four switches flip the FPS display, ability tooltips, music and sound-effect preferences when
 * clicked. The switches keep no state of their own: Update copies the preferences onto them every
 * frame, so a click shows on the next frame and changes made elsewhere show too.
 */
using UnityEngine;

/// <summary>
/// This component is shown on all <see cref="SettingsOverlay"/>'s pages.  Unlike most normal pages, this page does
/// <b>NOT</b> need to be hidden on <see cref="IOverlay.TransitionOut"/> as it will transition out with the entire overlay.
/// </summary>
public class StaticSettings : MonoBehaviour
{

	[SerializeField] private ToggleSwitch _fpsToggle;
	[SerializeField] private ToggleSwitch _tooltipsToggle;
	[SerializeField] private ToggleSwitch _musicToggle;
	[SerializeField] private ToggleSwitch _sfxToggle;

	protected virtual void Start()
	{
		UIEventListener.Get(_fpsToggle.gameObject).onClick += HandleSwitchClicked;
		UIEventListener.Get(_tooltipsToggle.gameObject).onClick += HandleSwitchClicked;
		UIEventListener.Get(_musicToggle.gameObject).onClick += HandleSwitchClicked;
		UIEventListener.Get(_sfxToggle.gameObject).onClick += HandleSwitchClicked;
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_fpsToggle.gameObject).onClick -= HandleSwitchClicked;
		UIEventListener.Get(_tooltipsToggle.gameObject).onClick -= HandleSwitchClicked;
		UIEventListener.Get(_musicToggle.gameObject).onClick -= HandleSwitchClicked;
		UIEventListener.Get(_sfxToggle.gameObject).onClick -= HandleSwitchClicked;
	}

	protected virtual void Update()
	{
		_fpsToggle.SwitchEnabled = Preferences.FpsDisplayEnabled;
		_tooltipsToggle.SwitchEnabled = Preferences.AbilityTooltipsEnabled;
		_musicToggle.SwitchEnabled = Preferences.MusicEnabled;
		_sfxToggle.SwitchEnabled = Preferences.SfxEnabled;
	}

	/// <summary>
	/// One handler serves all four switches, picking the preference by the clicked object; each
	/// click inverts the stored preference rather than reading the switch.
	/// </summary>
	private void HandleSwitchClicked(GameObject clickedObject)
	{
		if (clickedObject == _fpsToggle.gameObject)
		{
			Preferences.FpsDisplayEnabled = !Preferences.FpsDisplayEnabled;
		}
		else if (clickedObject == _tooltipsToggle.gameObject)
		{
			Preferences.AbilityTooltipsEnabled = !Preferences.AbilityTooltipsEnabled;
		}
		else if (clickedObject == _musicToggle.gameObject)
		{
			Preferences.MusicEnabled = !Preferences.MusicEnabled;
		}
		else if (clickedObject == _sfxToggle.gameObject)
		{
			Preferences.SfxEnabled = !Preferences.SfxEnabled;
		}
	}
}
