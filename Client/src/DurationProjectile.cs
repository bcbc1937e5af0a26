using UnityEngine;
using TickShared;

/// <summary>
/// The behavior of this projectile is to appear in the target location after a given amount of time.
/// </summary>
public class DurationProjectile : Projectile {
	#region Editor Inputs

	/// <summary>
	/// The time in seconds that this projectile will exist.
	/// </summary>
	public float Duration = 0f;

	#endregion
}
