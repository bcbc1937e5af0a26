using UnityEngine;
using TickShared;

/// <summary>
/// The behavior of this projectile is to fly through the air.
/// </summary>
public class ParabolicProjectile : Projectile {
	#region Editor Inputs
	
	public float ParabolicHeight = 1.0f;

	/// <summary>
	/// Speed in tiles per second.
	/// </summary>
	public float Speed = 5.0f;

	#endregion
	
	#region Editor Inputs
	
	/// <summary>
	/// Whether the projectile is oriented in the direction it is currently moving.
	/// </summary>
	public bool OrientationFollowsArc = false;

	#endregion

	#region Private Members

	private float          _gravity;
	private float          _velocityInitialY;
	private float          _velocityX;

	private Vector3        _direction;

	#endregion

	protected override void Initialize() {
		base.Initialize();

		// Calculate flight path.
		Vector3 target = TargetWorldPosition;
		// Calculate distance.
		float distance  = Vector3.Distance(_origin, target);

		// Perform raycast to check if the projectile may hit any object.
		Ray ray = new Ray(_origin, (target - _origin).normalized);
		RaycastHit[] hits = Physics.RaycastAll(ray, distance, 
		                                       1 << LayerMask.NameToLayer("Tiles"));

		// Determine max height.
		float maxHeight = Mathf.Max(_origin.y, target.y);

		// If there were collisions, use the max height of the collisions
		// if it is higher than the max height so far.
		foreach (RaycastHit collidingObject in hits) {
			// Uses the tile's transform height, not the hit point, so the whole tile is cleared.
			float collidingY = collidingObject.collider.transform.position.y;

			if (collidingY > maxHeight) {
				maxHeight = collidingY;
			}
		}

		// Minimum height for parabola is the greater of maxHeight + ParabolicHeight, 
		// and the target height + 1 tile.
		maxHeight = Mathf.Max(maxHeight + ParabolicHeight, target.y + 1.0f);

		// Perform calculations for trajectory so it hits the target.
		float time = _duration;

		float y0   = _origin.y;
		float max  = maxHeight;
		float yEnd = target.y;

		// Coefficients of the quadratic in launch velocity, from the peak height v^2 / (-2g) plus
		// the endpoint y(time) = yEnd.
		float a = 0.25f / (max - y0);
		float b = -1.0f / time;
		float c = (yEnd - y0) / (time * time);

		// Positive root of a*v^2 + b*v + c = 0, the launch speed whose peak lands exactly at max.
		// Since max is at least 1 above yEnd and above y0, the discriminant is positive.
		// A zero _duration divides by zero here.
		_velocityInitialY = (-b + Mathf.Sqrt(b * b - 4.0f * a * c)) / (2.0f * a);
		// Gravity that brings the arc back down to yEnd at t = time. E.g. y0 = 0, max = 2, yEnd =
		// 0, time = 1 gives v = 8 and g = -16, and the peak v*v / (2*-g) = 2.
		_gravity          = 2.0f * (yEnd - y0 - _velocityInitialY * time) / (time * time);

		// Horizontal speed uses the full 3D distance while _direction below is flattened, so the
		// horizontal path can fall short of the target when heights differ.
		_velocityX = distance / _duration;

		// The direction we are heading in.
		_direction = (target - _origin).normalized;
		// Height is driven only by the parabola, so the step direction is horizontal.
		_direction.y = 0.0f;
	}

	/// <summary>
	/// Find the target projectile location.
	/// </summary>
	/// <returns>The Vector3 target world position.</returns>
	protected override Vector3 CalculateProjectileLocation(float elapsedTime) {
		// Only _direction is renormalized, not its flattened length, so horizontal speed is
		// _velocityX times the horizontal share of the direction.
		Vector3 target = _origin + _velocityX * elapsedTime * _direction;
		target.y = _origin.y + _velocityInitialY * elapsedTime 
		         + 0.5f * _gravity * Mathf.Pow(elapsedTime, 2.0f);

		if (OrientationFollowsArc) {
			// Faces along the step from the last frame's position, before the Offset is added back
			// in Update.
			Vector3 direction = (target - _thisTransform.position);

			// Guards the zero vector, which cannot be normalized into a forward direction.
			if (direction != Vector3.zero) {
				_thisTransform.forward = direction.normalized;
			}
		}

		return target;
	}
}
