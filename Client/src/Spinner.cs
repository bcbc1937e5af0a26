/*
 * Rotates its object about Z at -360 degrees per second, independent of frame rate.
 */
using UnityEngine;

public class Spinner : MonoBehaviour {
	private const float kSpinnerSpeed = 360f;

	protected virtual void Update() {
		transform.Rotate(0f, 0f, -Time.deltaTime * kSpinnerSpeed);
	}
}
