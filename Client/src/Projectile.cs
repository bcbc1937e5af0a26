using UnityEngine;
using TickShared;

/// <summary>
/// Base class for projectile objects.
/// </summary>
public class Projectile : MonoBehaviour {
	#region Editor Inputs
	
	public Vector3 Offset   = Vector3.zero;
	public Vector3 Rotation = Vector3.zero;
	public AudioClip ProjectileEffectAudio;
	
	/// <summary>
	/// Whether or not the projectile will move towards the root of an FxHandler vs. the designated
	/// ReceiveEffectSpawn location.
	/// </summary>
	public bool TargetRoot = false;

	#endregion
	
	#region Protected Members
	
	protected float        _duration;           // The duration we want the projectile to take.
	protected Vector3      _origin;             // The origin location.

	protected Transform    _thisTransform;
	private   FxHandler    _targetUnit;			// The unit this projectile is targeting.
	private   Vector3      _defaultTargetPosition; // If a target isn't attached, use this position instead.

	#endregion
	
	#region Private Members

	[SerializeField] private bool returnable = false;
	[SerializeField] private bool reverse    = false;
	
	private float _startTime          = 0f;
	private Transform _originTransform;										//Where the projectile is being shot from.

	#region AdditionalStickyProjectileData
	public float  LiveAfterDuration = 0.0f;
	public bool StickAfterDuration  = false;	
	private bool  StickAfterCheck   = true;
	#endregion
	
	#endregion
	
	#region Accessors
	
	public bool Returnable {
		get {
			return returnable;
		}
	}

	// Duration a projectile takes to finish it's animation.
	public float LifetimeDuration {
		get {
			// A returnable projectile flies out and back, so its lifetime is twice the one-way
			// duration.
			return Returnable ? 2.0f * _duration : _duration;
		}
	}
	
	public Transform OriginTransform {
		get {
			return _originTransform;
		}
	}
	
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Create an instance of this projectile that moves from origin to target.
	/// </summary>
	/// <param name="originTransform">The point in world of the projectile.</param>
	/// <param name="targetUnit">The effect handler of the target.</param>
	/// <param name="duration">The duration that it will take to travel to target.</param>
	public static Projectile Create(Projectile prefab, Transform originTransform, FxHandler targetUnit,
	                                Vector3 defaultTargetPosition, float duration) {
		// Initialize runs inside Create, after the fields below are set, not in Awake. Projectiles
		// built any other way are never initialized.
		Projectile projectile = GameObject.Instantiate(prefab, originTransform.position, Quaternion.identity) 
		                      as Projectile;
		projectile._origin = originTransform.position;
		projectile._originTransform = originTransform;
		projectile._targetUnit = targetUnit;
		projectile._defaultTargetPosition = defaultTargetPosition;
		projectile._duration = duration;

		// Do common initialization.
		projectile.Initialize();
		
		return projectile;
	}
	
	/// <summary>
	/// Find the destination of the projectile.
	/// </summary>
	/// <returns>The Vector3 target world position.</returns>
	public Vector3 TargetWorldPosition {
		get {
			Vector3 targetPosition = _defaultTargetPosition;

			// With TargetRoot set, or with no target unit, the fixed fallback position is used.
			// Otherwise the target is read live on every call, so the projectile follows a moving
			// unit.
			if (!TargetRoot && _targetUnit != null) {
				targetPosition = _targetUnit.ReceiveEffectSpawn != null ? 
					_targetUnit.ReceiveEffectSpawn.transform.position : 
						_targetUnit.transform.position;
			}

			return targetPosition;
		}
	}
	
	/// <summary>
	/// A convenience method for any common setup
	/// </summary>
	protected virtual void Initialize() {
		_startTime = TimeManager.ElapsedTime;
		// Points the projectile at its target once; subclasses can reorient it per frame.
		transform.forward = TargetWorldPosition - transform.position;

		if(ProjectileEffectAudio != null) {
			AudioManager.PlaySound(ProjectileEffectAudio, gameObject, false, false);
		}
	}

	protected virtual void Awake() {
		_thisTransform = transform;
	}
	
	/// <summary>
	/// Find the target projectile location.
	/// </summary>
	/// <param name="elapsedTime">The delta time to use as a consideration.</param>
	/// <returns>The Vector3 target world position.</returns>
	protected virtual Vector3 CalculateProjectileLocation(float elapsedTime) {
		Vector3 target;

		if (reverse) {
			// reverse swaps the end points, so the projectile travels from the target back to the
			// origin.
			target = Vector3.Lerp(TargetWorldPosition, _origin, elapsedTime / _duration);
		} else {
			target = Vector3.Lerp(_origin, TargetWorldPosition, elapsedTime / _duration);
		}

		return target;
	}

	/// <summary>
	/// Move the projectile along its path until its lifetime is over.
	/// </summary>
	private void Update() {
		float ellapsedTime = TimeManager.ElapsedTime - _startTime;
		float normalizedTime = ellapsedTime / _duration;

		// Once the lifetime is over, either stick to the target once,
		// or stop updating.
		bool destroy = (normalizedTime >= 2.0f) || (!returnable && normalizedTime >= 1.0f);

		if (destroy) {
			// Sticking happens only once. StickAfterCheck is cleared, so later frames return
			// early, and the last position update below runs this one frame.
			if (_targetUnit != null && StickAfterDuration && LiveAfterDuration > 0f && StickAfterCheck) {
				// Uses the target's ReceiveEffectSpawn, or the unit itself when it is not set.
				this.transform.parent = _targetUnit.ReceiveEffectSpawn != null ?
					_targetUnit.ReceiveEffectSpawn.transform : _targetUnit.transform;
				StickAfterCheck = false;
			} else {
				return;
			}
		}
		
		if (returnable && normalizedTime > 1.0f) {
			// Time mirrored around the turnaround point, so the return retraces the outbound path
			// backward.
			transform.position = CalculateProjectileLocation(2.0f * _duration - ellapsedTime) + Offset;
		} else {
			transform.position = CalculateProjectileLocation(ellapsedTime) + Offset;
		}

		// Rotation is a per-second spin rate, scaled by the frame delta.
		transform.Rotate(Rotation * TimeManager.DeltaTime);
	}

	#endregion
}
