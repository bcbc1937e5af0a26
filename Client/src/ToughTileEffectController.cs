/*
 * Drives a tile effect's animation, particle effects and sounds from the Effect component on the
 * same object. Awake registers each assigned clip on AnimationTarget under its own name and starts
 * Land. Start subscribes to the Effect's damage, animate and deactivate events, and OnDestroy
 * unsubscribes them. The handlers cross-fade to the hit-react or attack clips, spawn timed effect
 * prefabs and play sounds. Update falls back to the idle loop once nothing else is playing.
 */
using ContractsUnity.GameUnityContracts;
using UnityEngine;
using LitJson;

public class ToughTileEffectController : MonoBehaviour
{
	public AudioClip DamageAudio;
	public AudioClip HitReactAudio;
	public AudioClip AttackAudio;
	public AudioClip DeathAudio;
	
	public Animation AnimationTarget;
	public AnimationClip Land;
	public AnimationClip HitReact;
	public AnimationClip Attack;
	public AnimationClip Death;
	public AnimationClip Idle;
	public GameObject DamageEffect;
	public GameObject DeathEffect;
	
	public GameObject RecieveEffectSpawn;
	
	/// <summary>
	/// Clip names are cached in Awake, and Update and the handlers look up clips by these names.
	/// They stay null for unassigned clips.
	/// </summary>
	private string LandName;
	private string HitReactName;
	private string AttackName;
	private string DeathName;
	private string IdleName;
	
	public float DamageEffectLife = 2.0f;
	public float DeathEffectLife = 2.0f;

	/// <summary>
	/// The Effect found in Start, kept so OnDestroy can unsubscribe from the same instance.
	/// </summary>
	private Effect _effect;

    protected virtual void Awake()
    {
		if (null != Land)
		{
			LandName = Land.name;
			AnimationTarget.AddClip(Land, LandName);
			AnimationTarget.Play(LandName);
		}

		if (null != HitReact)
		{
			HitReactName = HitReact.name;
			AnimationTarget.AddClip(HitReact, HitReactName);
		}

		if (null != Attack)
		{
			AttackName = Attack.name;
			AnimationTarget.AddClip(Attack, AttackName);
		}

		if (null != Death)
		{
			DeathName = Death.name;
			AnimationTarget.AddClip(Death, DeathName);
		}

		if (null != Idle)
		{
			IdleName = Idle.name;
			AnimationTarget.AddClip(Idle, IdleName);
			// Looping is set on the clip asset itself, so idle keeps repeating after the
			// cross-fade.
			Idle.wrapMode = WrapMode.Loop; // needs to stay on for idle
		}
	}

    protected virtual void Start()
    {
		_effect = gameObject.GetComponent<Effect>();
		if (_effect != null)
		{
			_effect.EffectWillDeactivate += HandleEffectWillDeactivate;
			_effect.EffectWillTakeDamage += HandleEffectWillTakeDamage;
            _effect.EffectWillAnimate += HandleEffectWillAnimate;
		}
	}

    protected virtual void OnDestroy()
    {
        if (_effect != null)
        {
            _effect.EffectWillDeactivate -= HandleEffectWillDeactivate;
            _effect.EffectWillTakeDamage -= HandleEffectWillTakeDamage;
            _effect.EffectWillAnimate -= HandleEffectWillAnimate;
        }
    }

    protected virtual void Update()
    {
		// Each clause passes when that clip is unassigned or its state is not enabled, that is,
		// not playing. Idle is cross-faded in only when all four pass.
		if (null != Idle && (null == Land || !AnimationTarget[LandName].enabled) && (null == HitReact || !AnimationTarget[HitReactName].enabled) &&
		    (null == Attack || !AnimationTarget[AttackName].enabled) && (null == Death || !AnimationTarget[DeathName].enabled))
		{
			AnimationTarget.CrossFade(IdleName);
		}
    }

	private void HandleEffectWillTakeDamage()
	{
		PlayHitReactEffect();
		
		if (null != DamageEffect)
		{
			HandleApplyFxToEffect(DamageEffect, DamageEffectLife);
		}
		 
		if (null != DamageAudio)
		{
			HandlePlayAudio(DamageAudio);
		}
	}

    void PlayHitReactEffect()
    {
		if (null != HitReact)
		{
			AnimationTarget.CrossFade(HitReactName);
		}
		if (null != HitReactAudio)
		{
			HandlePlayAudio(HitReactAudio);
		}
    }

    private void HandleEffectWillAnimate(TickShared.Animation animation)
    {
        switch (animation)
        {
            case TickShared.Animation.Attack:
                // Play attack animation.
                if (null != Attack)
                {
                    AnimationTarget.CrossFade(AttackName);
                }
                if (null != AttackAudio)
                {
                    HandlePlayAudio(AttackAudio);
                }
                break;
            // Receive reuses the hit-react animation and sound; other animation values are
            // ignored.
            case TickShared.Animation.Recieve:
                PlayHitReactEffect();
                break;
        }
    }

	/// <summary>
	/// Death starts with Play, which stops the other clips on its layer instead of blending. The
	/// damage effect and sound fire alongside the death ones.
	/// </summary>
	private void HandleEffectWillDeactivate()
	{
        if (null != Death)
        {
            AnimationTarget.Play(DeathName);
        }
        if(DeathEffect != null)
        {
            HandleApplyFxToEffect(DeathEffect,DeathEffectLife);
        }
		if (null != DamageEffect)
		{
			HandleApplyFxToEffect(DamageEffect, DamageEffectLife);
		}
		
		if (null != DeathAudio)
		{
			HandlePlayAudioOnFloater(DeathAudio);
		}
		
		if (null != DamageAudio)
		{
			HandlePlayAudioOnFloater(DamageAudio);
		}
	}
	
	private void HandleApplyFxToEffect( GameObject EffectsPrefab, float EffectLife )
	{
		if (null != EffectsPrefab)
		{
			GameObject instance = null;
			
			// Effects spawn at RecieveEffectSpawn when it is assigned, otherwise at this object.
			// They are not parented, so they stay in place if this object moves or is destroyed,
			// and they are removed after EffectLife seconds.
			if(this.RecieveEffectSpawn != null)
			{
				instance = Instantiate(EffectsPrefab, RecieveEffectSpawn.transform.position, RecieveEffectSpawn.transform.rotation) as GameObject;
			}
			else
			{
				instance = Instantiate(EffectsPrefab, transform.position, transform.rotation) as GameObject;
			}
			
			instance.isStatic = gameObject.isStatic;
			Destroy(instance, EffectLife);
		}
	}
	
	private void HandlePlayAudio(AudioClip SoundClip)
	{
		if(SoundClip != null)
			AudioManager.PlaySound(SoundClip, gameObject, false, true);
	}
	
	// This kind of sucks but sometimes we want sound to finish an animation
	// so we have to play the audio on a floater
	private void HandlePlayAudioOnFloater(AudioClip SoundClip)
	{
		if(SoundClip != null)
		{
			// A bare object at this position that destroys itself after the clip's length, for
			// example 1.5 seconds for a 1.5-second clip, so the sound plays independently of this
			// object.
			GameObject floater = new GameObject();
			float clipLength = SoundClip.length;
			floater.transform.position = gameObject.transform.position;
			Destroy(floater, clipLength);
			AudioManager.PlaySound(SoundClip, floater, false, true);
		}
	}
}
