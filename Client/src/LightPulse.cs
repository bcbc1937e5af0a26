/*
 * Intensity swings between half and full originalRange over duration seconds; with duration 3, at
 * time 1.5 it is 0.75 × originalRange.
 */
using UnityEngine;

public class LightPulse : MonoBehaviour {

	public float duration = 3.0F;
	public float originalRange = 1;
	void Update() {
		float phi = Mathf.PingPong(Time.time, duration);	
		phi = (phi / duration) * 0.5F + 0.5F;
		light.intensity = originalRange * phi;
	}
}
