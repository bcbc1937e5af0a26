/*
 * Plays a plant's animations, temporary effect prefabs and sounds in response to events from an
 * Effect component on the same object. Awake registers each assigned clip with the Animation under
 * the clip's own name and starts Grow. Start subscribes to the Effect's damage, animate and
 * deactivate events, and OnDestroy unsubscribes them. Damage and Hit trigger a shake and Attack
 * plays the attack clip. Deactivation plays the death clip and spawns both the death and damage
 * effects and sounds.
 */
using UnityEngine;
using TickShared;
using Animation = UnityEngine.Animation;

public class PlantController : MonoBehaviour 
{
	public Animation  				AnimationTarget;
	public AnimationClip  			Grow;
	public AnimationClip  			Shake;
	public AnimationClip  			Attack;
	public AnimationClip  			Death;
	
	public GameObject 	 			DamageEffect;
	public float 		  			DamageEffectLife = 2.0f;
	public GameObject    		 	DeathEffect;
	public float		 		  	DeathEffectLife = 2.0f;
	
	public AudioClip		 		DamageAudio;
	public AudioClip		 		ShakeAudio;
	public AudioClip		 		AttackAudio;
	public AudioClip		 		DeathAudio;
	
	private string 					GrowName;
	private string 					ShakeName;
	private string 					AttackName;
	private string 					DeathName;
	
	private Effect					_effect;
		
	// Use this for initialization
	protected virtual void Awake () 
	{
		// Each name field is set only when its clip is assigned, and every later use checks the
		// clip for null first, so unset names are never played.
		if( null != Grow )
		{
			GrowName = Grow.name;
			AnimationTarget.AddClip( Grow, GrowName );
			AnimationTarget.Play( GrowName );
		}
		if( null != Shake )
		{
			ShakeName = Shake.name;
			AnimationTarget.AddClip( Shake, ShakeName );
		}
		if( null != Attack )
		{
			AttackName = Attack.name;
			AnimationTarget.AddClip( Attack, AttackName );
		}
		if( null != Death )
		{
			DeathName = Death.name;
			AnimationTarget.AddClip( Death, DeathName );
		}
	}
	
	protected virtual void Start()
	{
		// Without an Effect no handlers are attached, and the plant only ever plays Grow.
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
	
	
	private void HandleEffectWillTakeDamage()
	{
		
		PlayShakeEffect();
		
		if( null != DamageEffect)
		{
			HandelPlantEffects(DamageEffect,DamageEffectLife);
		}
		
		if(null != DamageAudio)
		{
			HandelPlayAudio(DamageAudio);
		}
	}
	
	private void PlayShakeEffect()
	{
		if( null != Shake )
		{
			AnimationTarget.CrossFade( ShakeName );
		}
		
		if(null != ShakeAudio)
		{
			HandelPlayAudio(ShakeAudio);
		}
	}
	
	private void HandleEffectWillAnimate(TickShared.Animation animation) {
		// Animation values other than Attack and Hit do nothing.
		switch (animation) {
		case TickShared.Animation.Attack:
			if( null != Attack )
			{
				AnimationTarget.CrossFade( AttackName );
			}
	
			if(null != AttackAudio)
			{
				HandelPlayAudio(AttackAudio);
			}
			break;
		case TickShared.Animation.Hit:
			PlayShakeEffect();
			break;
		}
	}
	
	private void HandleEffectWillDeactivate ()
	{
		if( null != Death )
		{
			// Uses Play rather than CrossFade, so the death clip starts at once instead of
			// blending out of a shake or attack.
			AnimationTarget.Play( DeathName );
		}
		
		if( DeathEffect != null)
		{
				HandelPlantEffects(DeathEffect,DeathEffectLife);
		}
		
		if( null != DamageEffect)
		{
			HandelPlantEffects(DamageEffect,DamageEffectLife);
		}
		
		if(null != DeathAudio)
		{
			HandelPlayAudio(DeathAudio);
		}
		
		if(null != DamageAudio)
		{
			HandelPlayAudio(DamageAudio);
		}
	}
	
	private void HandelPlantEffects(GameObject EffectsPrefab,float EffectLife = 2.0f)
	{
	 	if(null != EffectsPrefab)
		{
			// The effect copies the plant's position and rotation but is not parented to it. It
			// stays in place and is removed after EffectLife seconds on its own timer.
			GameObject TemporaryDamageEffect = Instantiate( EffectsPrefab, gameObject.transform.position, gameObject.transform.rotation ) as GameObject;
			TemporaryDamageEffect.isStatic = gameObject.isStatic;
			Destroy( TemporaryDamageEffect, EffectLife );
		}
	}
	
	private void HandelPlayAudio(AudioClip SoundClip)
	{
		if(SoundClip != null)
		{
			AudioManager.PlaySound( SoundClip, gameObject, false, true );		
		}
	}
}
