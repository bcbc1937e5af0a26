/*
 * Pulses the widget's alpha from 0 to 1 and back once per _pulseDuration seconds, restarting from
 * transparent each time it is enabled.
 */
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class UIWidgetPulser : MonoBehaviour
{
	[SerializeField] float _pulseDuration;

	private float _pulseStartTime;
	private UIWidget _widget;

	protected virtual void Awake()
	{
		_widget = GetComponent<UIWidget>();
	}

	protected virtual void OnEnable()
	{
		_pulseStartTime = Time.time;
	}

	protected virtual void Update()
	{
		var w = (Time.time - _pulseStartTime)*2*Mathf.PI/_pulseDuration;
		// -cos/2 + 0.5 gives alpha 0 at the start, 1 at half the duration, and 0 again at the full
		// duration.
		_widget.alpha = -Mathf.Cos(w)/2 + .5f;
	}
}
