using UnityEngine;
using TickShared;

/// <summary>
/// The behavior of this projectile is to travel at a consant velocity toward the target.
/// </summary>
public class VelocityProjectile : Projectile {
	#region Editor Inputs

	/// <summary>
	/// Not read in this class; movement comes from the base class Lerp over _duration.
	/// </summary>
	public float Velocity = 1.0f;

	#endregion
}
