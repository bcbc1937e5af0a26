/*
 * Editor-configured visual and audio settings for an effect, plus three events for listeners. The
 * Raise methods skip calls when nobody subscribes. Remove notifies EffectWillDeactivate listeners
 * first, then destroys the GameObject after DeactivationDuration seconds, which gives deactivation
 * visuals time to play.
 */
using UnityEngine;
using TickShared;

/// <summary>
/// Component for effects.
/// </summary>
public class Effect : MonoBehaviour {
	#region Editor Inputs
	
	public GameObject PersistentEffectVisualPrefab;
	public bool       PersistentEffectVisualParentToRoot = true;
	public GameObject SelfPersistentEffectVisualPrefab;
	
	public float      InstantEffectDuration  = 0.50f;
	public GameObject InstantEffectVisual;
	public bool       InstantEffectVisualParentToRoot;
	
	public float      InstantEffectDuration2 = 0.50f;
	public GameObject InstantEffectVisual2;
	public bool       InstantEffectVisualParentToRoot2;
	
	public float      DeactivationDuration   = 0f;
	
	public AudioClip   PersistentEffectAudio;
	public AudioClip[] InstantEffectAudio     = new AudioClip[0];
	#endregion
	
	#region Delegates and Events
	
	public delegate void EffectEvent();
	public delegate void AnimateEvent(TickShared.Animation animation);
	
	public event EffectEvent  EffectWillDeactivate;
	public event EffectEvent  EffectWillTakeDamage;
	public event AnimateEvent EffectWillAnimate;

	#endregion
	
	#region Methods
	
	public void RaiseEffectWillTakeDamage () {
		if (EffectWillTakeDamage != null) {
			EffectWillTakeDamage();
		}
	}
	
	public void RaiseEffectWillAnimate(TickShared.Animation animation) {
		if (EffectWillAnimate != null) {
			EffectWillAnimate(animation);
		}
	}
	
	public void Remove()
	{

		if (EffectWillDeactivate != null)
		{
			EffectWillDeactivate();
		}

		Destroy(gameObject, DeactivationDuration);       
		
	}
	
	#endregion
}
