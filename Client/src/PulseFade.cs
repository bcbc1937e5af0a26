/*
 * Fades the renderer's _Alpha up and down between 0 and originalRange, over a period picked at
 * Start between LowDuration and HighDuration seconds.
 */
using UnityEngine;

public class PulseFade : MonoBehaviour
{
	public Renderer theRenderer;
	public float HighDuration = 6;
	public float LowDuration = 4;
    private float Duration;
	public float originalRange = 1;
	
	void Start()
	{
		Duration = Random.Range(LowDuration,HighDuration);
	}
	
	void Update()
	{
		float t = Mathf.PingPong(Time.time, Duration);
		t /= Duration;
		theRenderer.material.SetFloat("_Alpha", originalRange * t);
	}
}
