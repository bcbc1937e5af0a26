/*
 * Debug overlay page with two buttons that step the music and sfx volume preferences. Each click
 * adds 0.5 and wraps to 0 once the value passes 1, and every frame both button labels are redrawn
 * from the stored preference as a whole percentage.
 */
using UnityEngine;

public class DebugAudioMenu : OverlayPage
{
	[SerializeField] private GameObject _musicVolumeButton;
	[SerializeField] private GameObject _sfxVolumeButton;


	//--- Overridable Functions ---
	protected virtual void Start()
	{
		UIEventListener.Get(_musicVolumeButton).onClick += HandleOnClick;
		UIEventListener.Get(_sfxVolumeButton).onClick += HandleOnClick;
	}

	protected virtual void Update()
	{
		UILabel musicVolumeLabel = _musicVolumeButton.GetComponentInChildren<UILabel>();
		UILabel sfxVolumeLabel = _sfxVolumeButton.GetComponentInChildren<UILabel>();

		// The volume is scaled to a percent and floored, so 0.5 shows as 50.
		musicVolumeLabel.text = "Music Volume: " + Mathf.FloorToInt( Preferences.MusicVolume * 100f ).ToString();
		sfxVolumeLabel.text = "Sfx Volume: " + Mathf.FloorToInt( Preferences.SfxVolume * 100f ).ToString();
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(_musicVolumeButton).onClick -= HandleOnClick;
		UIEventListener.Get(_sfxVolumeButton).onClick -= HandleOnClick;
	}

	private void HandleOnClick( GameObject clickedObject )
	{
		if ( clickedObject == _musicVolumeButton )
		{
			// Starting from 0, steps go 0, 0.5, 1 and back to 0, since 1 + 0.5 = 1.5 exceeds 1 and
			// resets.
			Preferences.MusicVolume += 0.5f;
			if(Preferences.MusicVolume > 1f)
			{
				Preferences.MusicVolume = 0f;
			}
		}
		else if ( clickedObject == _sfxVolumeButton )
		{
			Preferences.SfxVolume += 0.5f;
			if(Preferences.SfxVolume > 1f)
			{
				Preferences.SfxVolume = 0f;
			}
		}
	}
}
