/*
 * Drives a unit's legacy Animation component, plus an optional pet Animation mirrored alongside
 * it, from game state. Awake reads clip names into per-type name tables and sets wrap modes,
 * layers and idle speed; every later play request looks clips up through GetStateName and
 * GetStateNamePet. Each frame, Update chooses death, a run-style clip, stun or idle from
 * Attributes. Event handlers react to ability commands, health loss, visibility and rendering
 * preference changes, and game end. Damage briefly tints shared materials red.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

[RequireComponent(typeof(Attributes))]
public class AnimationController : MonoBehaviour
{
  /// <summary>
  /// Seconds a run started by PlayAnimation keeps priority over idle selection in Update; a run
  /// started at 10.0 blocks idle switching until ElapsedTime reaches 11.5.
  /// </summary>
  private const float kRunAnimationDisplayTime = 1.5f;

  /// <summary>
  /// Crossfade length used only when Update switches to idle or idle_alt; other crossfades use
  /// CrossFade's 0.3 default.
  /// </summary>
  public float BlendTime = 0.5f;
  public Animation AnimationTarget;
  /// <summary>
  /// Optional second Animation driven in parallel with AnimationTarget, with its own name table and
  /// prefix.
  /// </summary>
  public Animation AnimationTargetPet;
  public bool PlaySpawnOnAwake;

  /// <summary>
  /// Filled in Awake with every child renderer, and walked by the damage flash loops.
  /// </summary>
  public Renderer[] renderers;

  private Attributes _attributes;
  private Transform _transform;
  /// <summary>
  /// Set by HandleGameEnded and checked by PlayVictoryLoop before each pass, so clearing it ends
  /// the coroutine after its current wait.
  /// </summary>
  private bool _isPlayingVictoryLoop;
  /// <summary>
  /// Negative means no tracked run; PlayAnimation stamps it when run starts and clears it for any
  /// other type, and Update clears it when idle takes over.
  /// </summary>
  private float _runAnimationStartTime = -1f;

  /// <summary>
  /// Holds the text up to and including the first underscore of the last clip read, e.g. "minion_".
  /// </summary>
  private string _prefix;
  // The index in the array corresponds the index of the AnimationType.
  private string[] _animationNames;

  private string _prefixPet;
  /// <summary>
  /// Same layout as _animationNames for AnimationTargetPet; slots stay null when the pet has no
  /// clip of that type or there is no pet.
  /// </summary>
  private string[] _animationNamesPet;

  /// <summary>
  /// Values from idle upward are indices into the name tables, so their order matters (idle 0
  /// through util_exit 12); undefined never resolves to a name.
  /// </summary>
  public enum AnimationType 
  {
    undefined = -1,
    idle = 0,
    idle_alt,
    run,
    atk,
    util,
    main,
    hitreact,
    death,
    victory,
    stun,
    spawn,
    util_enter,
    util_exit,
  }
  
  /// <summary>
  /// Ability indices 1, 2 and 3 become atk, util and main; any other index yields undefined, which
  /// HandleAbilityProcessed ignores.
  /// </summary>
  public static AnimationType TypeFromAbilityIndex (int abilityIndex)
  {
    AnimationType type = AnimationType.undefined;
    
    switch (abilityIndex)
    {
      case 1:
        type = AnimationType.atk;
        break;
      case 2:
        type = AnimationType.util;
        break;
      case 3:
        type = AnimationType.main;
        break;
    }
    
    return type;
  }
  
  public void PlayAnimation (AnimationType animationType)
  {
    // Null when no clip was mapped for the type, which makes the method return early.
    string animationName = GetStateName(animationType);
    string animationNamePet = GetStateNamePet(animationType);

    // Returning when the clip already plays keeps its blend and the run timestamp from being
    // reset.
    if (animationName == null || AnimationTarget.IsPlaying(animationName))
    {
      return;
    }

    // Handle the currently playing animations.
    AnimationType[] animationTypes = new AnimationType[] { AnimationType.run, AnimationType.atk, AnimationType.util, AnimationType.main};
    // Any of run, atk, util or main that is playing and differs from the requested clip is faded
    // to weight 0 over 0.15 s, so it stops contributing under the new one.
    for (int i = 0; i < animationTypes.Length; i++)
    {
      {
        string stateName = GetStateName(animationTypes[i]);
        string stateNamePet = GetStateNamePet(animationTypes[i]);

        // Blend out the current animation if it's being played
        if (stateName != null && AnimationTarget.IsPlaying(stateName) && animationName != stateName)
        {
          AnimationTarget.Blend(stateName, 0, 0.15f);
          if (AnimationTargetPet != null)
          {
            AnimationTargetPet.Blend(stateNamePet, 0, 0.15f);
          }
        }
      }
    }
    
    // Save off start time for idle/run
    if (animationType == AnimationType.run)
    {
      // This timestamp lets Update keep the run visible for kRunAnimationDisplayTime before idle
      // may replace it.
      _runAnimationStartTime = TimeManager.ElapsedTime;
    }
    else
    {
      _runAnimationStartTime = -1f;
    }
    // Play the target animation
    AnimationTarget.Blend(animationName, 1.0f, 0.15f);
    // The requested clip is blended up to full weight over the same 0.15 s used for the fade-outs.
    if (AnimationTargetPet != null)
    {
      AnimationTargetPet.Blend(animationNamePet, 1.0f, 0.15f);
    }
  }

  protected virtual void Awake ()
  {
    renderers = gameObject.GetComponentsInChildren<Renderer>();
    _attributes = GetComponent<Attributes>();
    _transform = transform;

    _prefix = string.Empty;
    // GetNames also counts undefined, so the array has 14 slots for 13 usable indices and the last
    // slot stays null.
    _animationNames = new string[Enum.GetNames(typeof(AnimationType)).Length];

    _prefixPet = string.Empty;
    _animationNamesPet = new string[Enum.GetNames(typeof(AnimationType)).Length];

    // AnimationTarget is available but not initialized at this point.
    foreach (AnimationState a in AnimationTarget)
    {
      // Animation clip names are expected to be in a specific format.
      // e.g. minion_atk, minion_run
      string animationName = null;
      // Splits at the first underscore: "minion_idle_alt" gives prefix "minion_" and name
      // "idle_alt"; a clip without an underscore is skipped.
      int underscoreIndex = a.name.IndexOf('_');
      if (underscoreIndex >= 0)
      {
        _prefix = a.name.Substring(0, underscoreIndex + 1);
        animationName = a.name.Substring(underscoreIndex + 1);
      }

      // Map AnimationState clip name to AnimationType enum.
      if (!string.IsNullOrEmpty(animationName))
      {
        // Parsing ignores case but throws for a suffix that is not an AnimationType name, so every
        // clip must follow the prefix_type pattern; "minion_atk" lands in slot 3.
        AnimationType type = (AnimationType)Enum.Parse(typeof(AnimationType), animationName, true);
        _animationNames[(int)type] = _prefix + animationName;
      }
    }

    if (AnimationTargetPet != null)
    {
      foreach (AnimationState a in AnimationTargetPet)
      {
        // Animation clip names are expected to be in a specific format.
        // e.g. minion_atk, minion_run
        string animationName = null;
        int underscoreIndex = a.name.IndexOf('_');
        if (underscoreIndex >= 0)
        {
          _prefixPet = a.name.Substring(0, underscoreIndex + 1);
          animationName = a.name.Substring(underscoreIndex + 1);
        }

        // Map AnimationState clip name to AnimationType enum.
        if (!string.IsNullOrEmpty(animationName))
        {
          AnimationType type = (AnimationType)Enum.Parse(typeof(AnimationType), animationName, true);
          _animationNamesPet[(int)type] = _prefixPet + animationName;
        }
      }
    }

    // Looping is the default for all states; death and run are overridden just below.
    AnimationTarget.wrapMode = WrapMode.Loop;
    if (AnimationTargetPet != null)
    {
      AnimationTargetPet.wrapMode = WrapMode.Loop;
    }

    // Special wrap modes.
    SetAnimationStateWrapMode(AnimationType.death, WrapMode.Once);
    // PingPong plays the run clip forward then backward instead of restarting it.
    SetAnimationStateWrapMode(AnimationType.run, WrapMode.PingPong);
    
    // Layers.
    SetAnimationStateLayer(AnimationType.atk, 2);
    // Higher layers win in legacy Animation blending: atk, main and util on layer 2 override
    // death, victory, hitreact, stun and spawn on layer 1, which override idle and run on layer 0.
    SetAnimationStateLayer(AnimationType.death, 1);
    SetAnimationStateLayer(AnimationType.victory, 1);
    SetAnimationStateLayer(AnimationType.main, 2);
    SetAnimationStateLayer(AnimationType.util, 2);
    SetAnimationStateLayer(AnimationType.hitreact, 1);
    SetAnimationStateLayer(AnimationType.stun, 1);
    SetAnimationStateLayer(AnimationType.spawn, 1);
    
    // speed
    SetAnimationStateSpeed(AnimationType.idle, Random.Range(0.9f, 1.1f));

    // An AbilityController must sit on the same object; without one this subscription throws.
    AbilityController abilityController = GetComponent<AbilityController>();
    abilityController.AbilityCommandProcessed += HandleAbilityProcessed;

    _attributes.HealthChanged += HandleHealthChanged;
    
    // Play spawn animation at beginning
    if (PlaySpawnOnAwake)
    {
      GetComponent<Animation>().Play(GetStateName(AnimationType.spawn));
    }
    
    // Shared materials may be used by other units, so clearing flash values at spawn also clears
    // them there.
    ResetDamageFlash();
  }

  protected virtual void Start()
  {
    Preferences.UnitRenderingEnabledChanged += HandleUnitRenderingEnabledChanged;
    _attributes.VisibilityChanged += HandleUnitVisiblilityChanged;
    // Calling the handler once applies the current preference right away instead of waiting for a
    // change.
    HandleUnitRenderingEnabledChanged(Preferences.UnitRenderingEnabled);

    if(GameModel.Instance != null)
    {
      GameModel.Instance.GameEnded += HandleGameEnded;
    }
  }

  protected virtual void OnDestroy()
  {
    Preferences.UnitRenderingEnabledChanged -= HandleUnitRenderingEnabledChanged;
    _attributes.VisibilityChanged -= HandleUnitVisiblilityChanged;

    if(GameModel.Instance != null)
    {
      GameModel.Instance.GameEnded -= HandleGameEnded;
    }
  }

  /// <summary>
  /// Returns null when the type has no mapped clip, otherwise the target's state for that name.
  /// </summary>
  private AnimationState GetAnimationState(AnimationType animationType)
  {
    AnimationState animationState = null;
    string stateName = GetStateName(animationType);
    if (stateName != null)
    {
      animationState = AnimationTarget[stateName];
    }
    return animationState;
  }

  private AnimationState GetAnimationStatePet(AnimationType animationType)
  {
    AnimationState animationState = null;
    string stateName = GetStateNamePet(animationType);
    if (stateName != null)
    {
      animationState = AnimationTargetPet[stateName];
    }
    return animationState;
  }
  
  /// <summary>
  /// The bounds check turns undefined (-1) and any out-of-range cast into null instead of an
  /// exception.
  /// </summary>
  private string GetStateName(AnimationType animationType)
  {
    string stateName = null;

    int typeIndex = (int)animationType;
    if (typeIndex >= 0 && typeIndex < _animationNames.Length)
    {
      stateName = _animationNames[typeIndex];
    }

    return stateName;
  }

  private string GetStateNamePet(AnimationType animationType)
  {
    string stateName = null;

    int typeIndex = (int)animationType;
    if (typeIndex >= 0 && typeIndex < _animationNamesPet.Length)
    {
      stateName = _animationNamesPet[typeIndex];
    }

    return stateName;
  }

  /// <summary>
  /// The pet's state is only changed when the main target has a state for the type too; the same
  /// holds for the layer and speed setters.
  /// </summary>
  private void SetAnimationStateWrapMode(AnimationType animationType, WrapMode mode)
  {
    AnimationState animationState = GetAnimationState(animationType);

    AnimationState animationStatePet = GetAnimationStatePet(animationType);

    if (animationState != null)
    {
      animationState.wrapMode = mode;

      if(animationStatePet != null)
      {
        animationStatePet.wrapMode = mode;
      }
    }
  }
  
  private void SetAnimationStateLayer(AnimationType animationType, int layer)
  {
    AnimationState animationState = GetAnimationState(animationType);

    AnimationState animationStatePet = GetAnimationStatePet(animationType);

    if (animationState != null)
    {
      animationState.layer = layer;

      if (animationStatePet != null)
      {
        animationStatePet.layer = layer;
      }
    }
  }

  private void SetAnimationStateSpeed(AnimationType animationType, float speed)
  {
    AnimationState animationState = GetAnimationState(animationType);

    AnimationState animationStatePet = GetAnimationStatePet(animationType);

    if (animationState != null)
    {
      animationState.speed = speed;

      if (animationStatePet != null)
      {
        animationStatePet.speed = speed;
      }
    }
  }
  
  /// <summary>
  /// The pet only crossfades when the main target also has a clip for the type.
  /// </summary>
  private void CrossFade (AnimationType animationType, float blendTime = 0.3f)
  {
    string stateName = GetStateName(animationType);

    string stateNamePet = GetStateNamePet(animationType);

    if (stateName != null)
    {
      AnimationTarget.CrossFade(stateName, blendTime);

      if (stateNamePet != null)
      {
        AnimationTargetPet.CrossFade(stateNamePet, blendTime);
      }
    }
  }
  
  /// <summary>
  /// Unlike CrossFade, this switches at once, with no blend.
  /// </summary>
  private void Play (AnimationType animationType)
  {
    string stateName = GetStateName(animationType);

    string stateNamePet = GetStateNamePet(animationType);

    if (stateName != null)
    {
      AnimationTarget.Play(stateName);

      if (stateNamePet != null)
      {
        AnimationTargetPet.Play(stateNamePet);
      }
    }
  }

  private void HandleUnitVisiblilityChanged(bool newValue)
  {
    // Only direct children named "Root_M" or "model" are toggled; the rendering preference handler
    // also toggles "UnitCircle(Clone)".
    foreach(Transform child in transform)
    {
      if(child.name == "Root_M" || child.name == "model")
      {
        child.gameObject.SetActive(newValue);
      }
    }
  }

  private void HandleUnitRenderingEnabledChanged(bool newValue)
  {
    foreach(Transform child in transform)
    {
      if(child.name == "Root_M" || child.name == "model" || child.name == "UnitCircle(Clone)")
      {
        child.gameObject.SetActive(newValue);
      }
    }
  }

  private void HandleGameEnded(TickShared.GameStateChange endGameUpdate)
  {
    // Victory needs the unit active and alive; the three listed reasons also need the unit's
    // player in VictorPlayerIds, and every other reason turns it off.
    _isPlayingVictoryLoop = gameObject.activeInHierarchy && !_attributes.IsDead;

    switch(endGameUpdate.StateChangeReason)
    {
      case TickShared.GameStateChange.Reason.FinalBossDeath:
      case TickShared.GameStateChange.Reason.LastBaseTowerDeath:
      case TickShared.GameStateChange.Reason.LastHalfBaseTowersDeath:
        // A live unit whose player is listed wins on FinalBossDeath; a null victor list yields
        // false.
        _isPlayingVictoryLoop &= endGameUpdate.VictorPlayerIds != null && endGameUpdate.VictorPlayerIds.Contains(_attributes.PlayerId);
        break;
      default:
        _isPlayingVictoryLoop = false;
        break;
    }

    if(_isPlayingVictoryLoop)
    {
      StartCoroutine(PlayVictoryLoop());
    }
  }

  private void HandleAbilityProcessed (Ability ability, TickShared.Vector2i targetLocation)
  {
    AnimationType type = TypeFromAbilityIndex(ability.AbilityIndex);
    
    if (type != AnimationType.undefined)
    {
      // The unit faces the target tile's center at its own height, so the turn stays horizontal.
      Tile target = Map.Instance.TileAt (targetLocation);
      Vector3 targetWorldPos = target.TileCenterWorldPosition;
      targetWorldPos.y = _transform.position.y;
      
      // Don't rotate the minion when using an ability on it's own tile
      if (targetWorldPos != _transform.position)
      {
        // This is skipped when the target is the unit's own position, so forward is never set from
        // a zero vector.
        _transform.forward = (targetWorldPos - _transform.position);  
      }
      
      CrossFade (type);
    }    
  }
  
  private void HandleHealthChanged (Attributes unit, float delta, float newValue)
  {
    // We were damaged, physically react!
    if (delta < 0f)
    {
      // The hit reaction plays only when the unit survives the hit, but the flash below runs for
      // any damage.
      if (newValue > 0f)
      {
        if (!AnimationTarget.IsPlaying (AnimationController.AnimationType.atk.ToString()) ||
           !AnimationTarget.IsPlaying (AnimationController.AnimationType.util.ToString()) ||
           !AnimationTarget.IsPlaying (AnimationController.AnimationType.main.ToString()))
        {
          CrossFade (AnimationType.hitreact);
        }
      }
      
      // Each damage event starts its own flash coroutine.
      StartCoroutine (DamageFlash());      
    }   
  }
  
  private void Update()
  {
    // Death takes priority over movement and stun and is requested every frame while dead.
    if (_attributes.IsDead)
    {
      CrossFade (AnimationType.death);
    }
    // Movement
    else
    {
      Vector3 velocity = _attributes.VisualVelocity;

      // Vertical velocity is dropped, so purely vertical motion counts as standing still.
      Vector3 flattenedVelocityForRunSpeed = velocity;
      flattenedVelocityForRunSpeed.y = 0f;


      float velocitySpeed = flattenedVelocityForRunSpeed.magnitude;
      if (velocitySpeed > 0f)
      {
        AnimationType nextAnimation = AnimationType.run;
        // MovementAnimation refines the clip: Run maps to util_enter, RunReverse to util_exit,
        // Idle to idle, and any other value keeps run.
        switch (_attributes.MovementAnimation)
        {
          case TickShared.Animation.Run:
            nextAnimation = AnimationType.util_enter;
            break;
          case TickShared.Animation.RunReverse:
            nextAnimation = AnimationType.util_exit;
            break;
          case TickShared.Animation.Idle:
            nextAnimation = AnimationType.idle;
            break;
        }

        if (nextAnimation == AnimationType.util_exit)
        {
          //Util_exit needs to always occur.
          Play(nextAnimation);
        }
        else if (nextAnimation != AnimationType.idle)
        {
          // An idle result while moving starts nothing, leaving whatever is playing.
          CrossFade(nextAnimation);
        }

      }
      else if (_attributes.IsDisabled)
      {
        // Stun is shown only while stationary.
        CrossFade(AnimationType.stun);
      }
      else
      {
        // Idle

        string idleAnimName = GetStateName(AnimationType.idle);
        string idleAltAnimName = GetStateName(AnimationType.idle_alt);
        string idleAnimNamePet = GetStateNamePet(AnimationType.idle);
        string idleAltAnimNamePet = GetStateNamePet(AnimationType.idle_alt);

        AnimationState idleAnim = GetAnimationState(AnimationType.idle);
        AnimationState idleAltAnim = GetAnimationState(AnimationType.idle_alt);
        AnimationState idleAnimPet = GetAnimationStatePet(AnimationType.idle);
        AnimationState idleAltAnimPet = GetAnimationStatePet(AnimationType.idle_alt);

        // A new idle is chosen when neither idle clip plays or the playing one has run past its
        // length.
        bool isNotIdleOrIdleAlt = !AnimationTarget.IsPlaying(idleAnimName) && !AnimationTarget.IsPlaying(idleAltAnimName);
        bool idleAnimFinished = AnimationTarget.IsPlaying(idleAnimName) && idleAnim != null && idleAnim.time > idleAnim.length;
        bool idleAltAnimFinished = AnimationTarget.IsPlaying(idleAltAnimName) && idleAltAnim != null && idleAltAnim.time > idleAltAnim.length;

        // A run started through PlayAnimation less than 1.5 s ago holds off the idle switch.
        bool isRunAnimationValid = AnimationTarget.IsPlaying(GetStateName(AnimationType.run)) && _runAnimationStartTime >= 0f && TimeManager.ElapsedTime - _runAnimationStartTime < kRunAnimationDisplayTime;

        if ((isNotIdleOrIdleAlt || idleAnimFinished || idleAltAnimFinished) && !isRunAnimationValid)
        {
          // The current animation ended, randomize next idle animation
          float randomRoll = Random.Range(0.0f, 100.0f);
          // The roll falls in [0, 100), so values below 98 pick idle and idle_alt plays about 2%
          // of the time.
          CrossFade(randomRoll < 98 ? AnimationType.idle : AnimationType.idle_alt, BlendTime);
          _runAnimationStartTime = -1f;
        }
      }
    }
  }
  
  /// <summary>
  /// Loops while the flag stays set, crossfading to victory at a random speed between 0.8 and 1.
  /// </summary>
  private IEnumerator PlayVictoryLoop()
  {
    while(_isPlayingVictoryLoop)
    {
      string victoryName = GetStateName(AnimationType.victory);
      string victoryNamePet = GetStateNamePet(AnimationType.victory);

      AnimationState victory = AnimationTarget[victoryName];
      AnimationState victoryPet = AnimationTargetPet != null ? AnimationTargetPet[victoryNamePet] : null;

      if (victory != null)
      {
        AnimationTarget.CrossFade(victoryName);
        victory.speed = Random.Range(0.8f, 1f);

        if (victoryPet != null)
        {
          AnimationTargetPet.CrossFade(victoryNamePet);
          victoryPet.speed = Random.Range(0.8f, 1f);
        }

        // Waits one clip length plus 0.3 to 1 s before the next crossfade.
        yield return new WaitForSeconds(victory.length + Random.Range(0.3f, 1f));
      }
      else
      {
        // A missing victory clip ends the loop.
        _isPlayingVictoryLoop = false;
      }
    }
  }
  
  /// <summary>
  /// Only mesh and skinned mesh renderers whose shared material has a _DamageFlash property are
  /// tinted.
  /// </summary>
  private IEnumerator DamageFlash()
  {
    for (int i=0; i < renderers.Length; i++)
    {
      if( renderers[i] is MeshRenderer || renderers[i] is SkinnedMeshRenderer)
      {
        if(renderers[i].sharedMaterial != null && renderers[i].sharedMaterial.HasProperty("_DamageFlash"))
        {
          renderers[i].sharedMaterial.SetColor("_DamageColor", Color.red);
          renderers[i].sharedMaterial.SetFloat("_DamageFlash", 1f);
        }
      }
    }
    
    // The red tint lasts 0.1 s before the values are restored.
    yield return new WaitForSeconds (0.1f);
    
    for (int i=0; i < renderers.Length; i++)
    {
      if( renderers[i] is MeshRenderer || renderers[i] is SkinnedMeshRenderer)
      {
        if(renderers[i].sharedMaterial != null && renderers[i].sharedMaterial.HasProperty("_DamageFlash"))
        {
          renderers[i].sharedMaterial.SetFloat("_DamageFlash", 0f);
          renderers[i].sharedMaterial.SetColor("_DamageColor", Color.white);
        }
      }
    }
  }
  
  /// <summary>
  /// Sets the same restored values as the end of DamageFlash, without waiting.
  /// </summary>
  private void ResetDamageFlash()
  {
    for( int i=0; i < renderers.Length; i++)
    {
      if( renderers[i] is MeshRenderer || renderers[i] is SkinnedMeshRenderer)
      {
        if(renderers[i].sharedMaterial != null && renderers[i].sharedMaterial.HasProperty("_DamageFlash"))
        {
          renderers[i].sharedMaterial.SetFloat("_DamageFlash", 0f);
          renderers[i].sharedMaterial.SetColor("_DamageColor", Color.white);
        }
      }
    }
  }
}
