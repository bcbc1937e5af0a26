/*
 * Adds an AudioSource on Awake, then plays SoundClip through AudioManager if one is assigned.
 */
using UnityEngine;

public class PlayAudioOnAwake : MonoBehaviour {
    public AudioClip SoundClip;

    void Awake() {
        gameObject.AddComponent<AudioSource>();
        PlayAudio();
    }

    void PlayAudio() {
        if(SoundClip != null) {
            AudioManager.PlaySound(SoundClip, gameObject, false, true);
        }
    }
}
