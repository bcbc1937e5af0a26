/*
 * Receives animation events on a unit's model and turns them into spawned effect prefabs, shown or
 * hidden child objects, and audio calls. It also exposes the unit's spawn nodes and per-ability
 * projectiles to other code. Effects and toggles are looked up by name in lists set in the
 * inspector, and each spawned effect is destroyed after a lifetime given in animation frames.
 * Footfall audio reads the VisualVelocity of the sibling Attributes, which Awake caches along with
 * adding an AudioSource.
 */
using UnityEngine;
using TickShared;
using System.Collections.Generic;

[System.Serializable]
public class VisualFx
{
    public string Name;
    public GameObject FxPrefab;
    public GameObject SpawnParent;
    public int FrameDuration;
    public bool Rotation;
    public bool Parent = true;
}

[System.Serializable]
public class ShowHideObject
{
    public string Name;
    public GameObject ShowHideGameObject;
}


public class FxHandler : MonoBehaviour {
    
    // internal data
    [SerializeField]
    List<VisualFx> visualFxs;

    [SerializeField]
    List<ShowHideObject> showHideObjects;

    // spawn nodes on the unit at which FxPrefabs can be parented
    [SerializeField]
    GameObject receiveEffectSpawn;

    [SerializeField]
    GameObject selfPersistentEffectSpawn;

    [SerializeField]
    GameObject selfPersistentEffectSpawn2;

    [SerializeField]
    GameObject basicAbilitySpawn;

    [SerializeField]
    GameObject utilityAbilitySpawn;

    [SerializeField]
    GameObject mainAbilitySpawn;

    [SerializeField]
    Projectile basicAbilityProjectile;

    [SerializeField]
    Projectile utilityAbilityProjectile;

    [SerializeField]
    Projectile mainAbilityProjectile;

    [SerializeField]
    bool NoFootfallAudioOnStop;

    // hover audio
	[SerializeField]
	AudioClip HoverEffectAudio;

	[SerializeField]
	AudioClip[] FootfallEffectAudio = new AudioClip[0];

    Attributes _attributes;

    /// <summary>
    /// This default of 1 second applies to both fade handlers until HandleSetAudioFadeDuration
    /// changes it.
    /// </summary>
    float audioFadeDuration = 1.0f;


    // properties
    public GameObject ReceiveEffectSpawn
    {
        get { return receiveEffectSpawn; }
    }

    public GameObject SelfPersistentEffectSpawn
    {
        get { return selfPersistentEffectSpawn; }
    }

    public GameObject SelfPersistentEffectSpawn2
    {
        get { return selfPersistentEffectSpawn2; }
    }

    public GameObject BasicAbilitySpawn
    {
        get { return basicAbilitySpawn; }
    }

    public GameObject UtilityAbilitySpawn
    {
        get { return utilityAbilitySpawn; }
    }

    public GameObject MainAbilitySpawn
    {
        get { return mainAbilitySpawn; }
    }

    // methods
    public GameObject SpawnNodeFromSlot(TickShared.VisualFxSpawnSlot slot)
    {
        // An unmatched slot returns null. Underfoot maps to the first persistent spawn node; the
        // second is reachable only through its property.
        GameObject node = null;
        switch(slot)
        {
            case VisualFxSpawnSlot.Self:
                node = this.gameObject;
                break;
            case VisualFxSpawnSlot.Recepient:
                node = ReceiveEffectSpawn;
                break;
            case VisualFxSpawnSlot.Underfoot:
                node = SelfPersistentEffectSpawn;
                break;
            case VisualFxSpawnSlot.BasicAbility:
                node = basicAbilitySpawn;
                break;
            case VisualFxSpawnSlot.UtilityAbility:
                node = utilityAbilitySpawn;
                break;
            case VisualFxSpawnSlot.MainAbility:
                node = mainAbilitySpawn;
                break;
        }
        return node;

    }

    public Projectile ProjectileForIndex(int abilityIndex)
    {
        // Indices are 1-based: 1 is basic, 2 is utility and 3 is main. Any other value, including
        // 0, gives null.
        Projectile result = null;
        switch(abilityIndex)
        {
            case 1:
                result = basicAbilityProjectile;
                break;
            case 2:
                result = utilityAbilityProjectile;
                break;
            case 3:
                result = mainAbilityProjectile;
                break;
        }
        return result;
    }


    // event handler for SpawnFx animation events
    private void HandleSpawnFxAnimationEvent(string visualFxName)
    {
        // The handler does nothing when the list, the named entry, its prefab or its spawn parent
        // is missing. The first entry with a matching name wins.
        if (visualFxs == null)
        {
            return;
        }

        VisualFx vfxInfo = visualFxs.Find((VisualFx obj) => obj.Name == visualFxName);

        if (vfxInfo == null)
        {
            return;
        }

        if (vfxInfo.FxPrefab == null)
        {
            return;
        }

        if (vfxInfo.SpawnParent == null)
        {
            return;
        }

        GameObject vfxClone;
        if (vfxInfo.Parent)
        {
            // parent it to the transform if specified
            vfxClone = Instantiate(vfxInfo.FxPrefab,
                                                 vfxInfo.SpawnParent.transform.position,
                                                 vfxInfo.SpawnParent.transform.rotation)
                                                as GameObject;
            vfxClone.transform.parent = vfxInfo.SpawnParent.transform;
            vfxClone.transform.localPosition = new Vector3(0, 0, 0);
        }
        else
        {
            // spawn it without a parent, for use with projectiles and any
            // other singleton effects
            vfxClone = Instantiate(vfxInfo.FxPrefab,
                                         vfxInfo.SpawnParent.transform.position,
                vfxInfo.SpawnParent.transform.rotation) as GameObject;
        }


        // For a parented clone this aligns it with the spawn parent. For an unparented clone,
        // local rotation is world rotation, so it ends up with identity world rotation.
        if (vfxInfo.Rotation)
        {
            vfxClone.transform.localRotation = Quaternion.identity;
        }

        // A FrameDuration of 31 keeps the clone for 1 second; 0 or 1 removes it almost at once.
        Destroy(vfxClone, AnimFrameToTime(vfxInfo.FrameDuration));
    }

    private void HandlePlayAudio(UnityEngine.Object audioObject)
    {
        // The event object may be a clip, which is played through AudioManager on this object, or
        // an AudioSource, which is played directly. Anything else is ignored.
        AudioClip clip = audioObject as AudioClip;
        if (clip != null)
        {
            AudioManager.PlaySound(clip, gameObject, false, false);
        }
        else
        {
            AudioSource soundSource = audioObject as AudioSource;
            if (soundSource != null)
            {
                soundSource.Play();
            }
        }
    }

    private void Awake()
    {
        // add the audio source to this effect prefab
        gameObject.AddComponent<AudioSource>();
        _attributes = GetComponent<Attributes>();
    }

    // event handler for HideGameObject animation events
    void HideGameObjectAnimationEvent(string objectToHideName)
    {
        if (showHideObjects != null)
        {
            // The first entry whose name matches is deactivated.
            ShowHideObject showHide = showHideObjects.Find(
            (ShowHideObject obj) => obj.Name == objectToHideName);
            GameObject go = showHide.ShowHideGameObject;
            go.SetActive(false);
        }
    }

    // event handler for ShowGameObject event
    void ShowGameObjectAnimationEvent(string objectToShowName)
    {
        if (showHideObjects != null)
        {
            // The first entry whose name matches is activated.
            ShowHideObject showHide = showHideObjects.Find(
            (ShowHideObject obj) => obj.Name == objectToShowName);
            GameObject go = showHide.ShowHideGameObject;
            go.SetActive(true);
        }
    }


    private void HandleAbilityUsedAnimationEvent()
    {
    }

    private void HandlePlayFootfallAudio()
    {
        // Vertical velocity is dropped, so only horizontal motion counts as moving.
        Vector3 velocity = _attributes.VisualVelocity;
        Vector3 absoluteVelocity = velocity;
        absoluteVelocity.y = 0;
        float speed = absoluteVelocity.magnitude;

        // With NoFootfallAudioOnStop off, a random clip plays on every footfall event whatever the
        // speed. With it on, a clip plays only while horizontal speed is above zero. Random.Range
        // with ints excludes the upper bound, so any clip index can come up.
        if(FootfallEffectAudio.Length > 0 && !NoFootfallAudioOnStop)
        {
            AudioManager.PlaySound(FootfallEffectAudio[Random.Range(0,FootfallEffectAudio.Length)], gameObject, false, true);
        }
        else if (FootfallEffectAudio.Length > 0 && speed > 0f)
        {
            AudioManager.PlaySound(FootfallEffectAudio[Random.Range(0, FootfallEffectAudio.Length)], gameObject, false, true);
        }
    }

    private void HandlePlayHoverAudio()
    {
        if (HoverEffectAudio != null)
        {
            AudioManager.PlaySound(HoverEffectAudio, gameObject, true, true);
        }
    }

    private void HandleStopAudio(AudioClip audioClip)
    {
        if (audioClip != null)
        {
            AudioManager.StopSound(audioClip, gameObject);
        }
    }

    private void HandleStopAllAudio()
    {
        AudioManager.StopSound(null, gameObject);
    }

    private void HandleFadeHoverAudio()
    {
        if (HoverEffectAudio != null)
        {
            AudioManager.FadeSound(HoverEffectAudio, gameObject, audioFadeDuration);
        }
    }

    private void HandleFadeAllAudio()
    {
        AudioManager.FadeSound(null, gameObject, audioFadeDuration);
    }

    private void HandleSetAudioFadeDuration(float duration)
    {
        // This sets the fade time used by later calls to HandleFadeHoverAudio and
        // HandleFadeAllAudio.
        audioFadeDuration = duration;
    }

    private float AnimFrameToTime(int frame)
    {
        // Frames are counted from 1 at 30 per second: frame 1 or less gives 0, frame 16 gives 0.5
        // seconds and frame 31 gives 1 second.
        if(frame <= 1)
        {
            return 0;
        }
        return (frame - 1) / 30.0f;
    }
}
