/*
 * Plays sound effects and music through Unity AudioSource components. A sound effect gets a new
 * AudioSource on the target object, or on the manager's own object, after finished sources there
 * are removed. Music uses the one AudioSource found on the manager's object in Awake. Volumes come
 * from Preferences. Fades run as coroutines on the manager instance, and a counter bumped by each
 * new music track cancels a music fade that is in progress.
 */
using UnityEngine;
using System.Collections;

/* to make the sound for an object come from the object, add the sound effect to that object */

public class AudioManager: MonoBehaviour 
{
	public delegate void CallbackDelegate();

    /// <summary>
    /// Set in Awake along with _musicSource, so the static methods rely on one AudioManager having
    /// awoken first.
    /// </summary>
    private static AudioManager _instance;
    private static AudioSource _musicSource;
    private static bool _attenuationEnabled;
    /// <summary>
    /// Incremented by each PlayMusic call that starts a clip; a music fade remembers the value it
    /// started with and stops when that value changes.
    /// </summary>
    private static int _musicTrack;
    
    public static void PlaySound(string soundPath,
                                 GameObject source = null,
                                 bool loop = false,
                                 bool attenuated = false)
    {
        PlaySound(Resources.Load(soundPath) as AudioClip, source, loop, attenuated);
    }
    
    public static void PlaySound(AudioClip soundClip, GameObject source = null, bool loop = false, bool attenuated = false)
    {
		if(!Preferences.SfxEnabled)
			return;

		if(source == null)
			source = _instance.gameObject;

        // Finished sources are removed first so repeated sounds do not pile up AudioSource
        // components on the object; the music source is kept even when idle.
        CleanAudioSources(source);
        
        AudioSource audioSource = source.AddComponent<AudioSource>();
        audioSource.volume = Preferences.SfxVolume;
        audioSource.loop = loop;
        
        if (loop) 
		{    
            AudioSource previousAudioSource = SourceForClip(soundClip, source);
            if (previousAudioSource != null) 
			{
                return;  // sound already playing
            }
        }
        
        // Attenuation applies only when both the caller and the global toggle ask for it; volume
        // starts dropping beyond 15 units and stops dropping at 200.
        if (attenuated && _attenuationEnabled) {
		    audioSource.minDistance = 15f;
		    audioSource.maxDistance = 200f;
		} 
		else 
		{
		    // distances large enough that the sound is effectively not attenuated
            audioSource.minDistance = 10000f;
            audioSource.maxDistance = 10000.1f;
        }
        
        audioSource.clip = soundClip;
        audioSource.Play();
    }

    public static void ToggleAttenuation(bool enabled)
    {
        _attenuationEnabled = enabled;
    }

    public static AudioSource SourceForClip(AudioClip clip, GameObject gameObject)
    {
        AudioSource[] sources = gameObject.GetComponents<AudioSource>();
        foreach (AudioSource source in sources)
		{
            if (source.clip == clip && source.isPlaying)
			{
                return source;
            }
        }
        return null;
    }

    public static void FadeSound(AudioClip soundClip, GameObject source, float duration)
	{
        AudioSource[] sources = source.GetComponents<AudioSource>();
        foreach(AudioSource audioSource in sources) 
		{
            // A null clip matches every source on the object, so a null clip fades all of its
            // sounds here and stops all of them in StopSound.
            if (audioSource.clip == soundClip || soundClip == null) 
			{
                _instance.StartCoroutine(DoFadeOut(audioSource, duration, Preferences.SfxVolume));
            }
        }
    }
    
    public static void StopSound(AudioClip soundClip, GameObject source)
	{
        AudioSource[] sources = source.GetComponents<AudioSource>();
		foreach(AudioSource audioSource in sources)
		{
            if (audioSource.clip == soundClip || soundClip == null) 
			{
                audioSource.Stop();
				GameObject.Destroy(audioSource);
            }
        }
    }

    public static void CleanAudioSources(GameObject gameObject)
    {
        AudioSource[] sources = gameObject.GetComponents<AudioSource>();
        foreach (AudioSource audioSource in sources) 
		{
            if (!audioSource.isPlaying && audioSource != _musicSource) 
			{
                Destroy(audioSource);
            }
        }
    }

    public static void PlayMusic(string musicPath, bool loop = true)
    {
        PlayMusic(Resources.Load(musicPath) as AudioClip, loop);
    }

    public static void PlayMusic(AudioClip musicClip, bool loop = true)
	{
        // Returns early only when the same clip is already playing at the stored music volume, so
        // a clip mid-fade, with its volume lowered, restarts at full volume.
        if ((_musicSource.clip == musicClip) && _musicSource.isPlaying &&
			(_musicSource.volume == Preferences.MusicVolume)) 
		{
            return;  // music loop already playing
        }

		// in case a fade was happening
        _musicTrack++;

		// the ambient music players should always be low priority
        _musicSource.priority = 0;

        _musicSource.volume = Preferences.MusicVolume;
        _musicSource.loop = loop;
        _musicSource.clip = musicClip;
        _musicSource.Play();
    }

    public static void FadeMusic(float duration, CallbackDelegate callback = null)
	{
        _instance.StartCoroutine(DoFadeOut(_musicSource, duration, Preferences.MusicVolume, callback));
    }

    public static AudioClip CurrentMusic
	{
        get
		{
            return _musicSource.isPlaying ? _musicSource.clip : null;
        }
    }

    private static IEnumerator DoFadeOut(AudioSource audioSource, float duration, float volume, CallbackDelegate callback = null)
	{
        float startTime = Time.time;
        float endTime = startTime + duration;
        int track = _musicTrack;
        for (;;) 
		{
            // A new music track ends a fade of the music source, so it keeps playing.
            if (audioSource == _musicSource && track != _musicTrack)
            {
                yield break;
            }
            // Once the duration has passed, the source is stopped and the callback, if any, runs
            // once before the coroutine ends.
            if (Time.time > endTime) 
			{
                if (audioSource != null)
				{
                    audioSource.Stop();
                }

                if (callback != null)
                {
					callback();
                }

               yield break;
            } 
			else if (audioSource != null)
			{
                // Volume falls linearly from the starting level to zero; with volume 0.8 and
                // duration 2, at 0.5 seconds in it is 0.8 × (1 − 0.25) = 0.6.
                audioSource.volume = volume * (1 - ((Time.time - startTime) / duration));
            }

            yield return null;
        }
    }

    protected virtual void Awake()
    {
        _instance = this;
        _musicSource = GetComponent<AudioSource>();  // music player must be on game scene's main gameObject
        _attenuationEnabled = true;
        
        // Applies the saved music volume before anything plays; the change event is subscribed in
        // Start.
        HandleMusicVolumeChanged(Preferences.MusicVolume);
    }
    
    protected virtual void Start()
    {
        Preferences.MusicVolumeChanged += HandleMusicVolumeChanged;
    }

    void HandleMusicVolumeChanged (float newValue)
    {
		_musicSource.volume = newValue;
    }
}
