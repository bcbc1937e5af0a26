/*
 * Fades a UI hierarchy in or out. Static Show and Hide flip a flag on the instance registered in
 * Awake, and Update moves alpha toward that flag.
 */
using UnityEngine;

public class HealthEnergyLabels : MonoBehaviour {
	private static HealthEnergyLabels _instance;
	private float _alpha;
	private bool _showing;
	
	private const float kFadeDuration = 0.5f;
	
	public static void Show() {
		_instance._showing = true;
	}
	
	public static void Hide() {
		_instance._showing = false;
	}
	
	protected virtual void Awake() {
		_instance = this;
		_alpha = 0f;
		_showing = false;
	}

	protected virtual void Update() {
		float fadeRate = 2f;
		if (_showing) {
			_alpha += fadeRate * Time.deltaTime;
		} else {
			_alpha -= fadeRate * Time.deltaTime;
		}
		// At 2 per second, a full fade takes 0.5 s.
		_alpha = Mathf.Clamp(_alpha, 0f, 1f);
		UI.SetAlphaRecursively(gameObject, _alpha);
	}
}
