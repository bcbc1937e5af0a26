/*
 * Each frame starts a new coroutine that reads the material's _Pulse, waits two seconds, then
 * writes back that value plus SpeedUpPulseOverTime, so each write uses a value read two seconds
 * earlier.
 */
using UnityEngine;
using System.Collections;

public class GlowPulseIncrease : MonoBehaviour {

	public Renderer RendererWithDiffuseGlowShader;
	public float SpeedUpPulseOverTime = 0.05f;
	// Update is called once per frame
	void Update () {			
		StartCoroutine(PauseBeforeUpdate());
	}

	IEnumerator PauseBeforeUpdate()
	{
		float PulseFreqStart = RendererWithDiffuseGlowShader.material.GetFloat("_Pulse");
		float PulseFreqAdd = PulseFreqStart + SpeedUpPulseOverTime;
		
		yield return new WaitForSeconds(2);

		RendererWithDiffuseGlowShader.material.SetFloat("_Pulse", PulseFreqAdd);

	}

}
