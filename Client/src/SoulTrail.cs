/*
 * Spawns a trail effect under the effects panel and returns null when visual effects are turned
 * off. Start builds a four-point spline from the spawn position to the destination, with its
 * middle points pushed sideways by a rotated offset so the path bows. Update then moves the object
 * along that spline over the duration and destroys it after a further delay.
 */
using UnityEngine;

public class SoulTrail : MonoBehaviour
{
	private const string kSoulTrailPrefabPath = "UIEffects/SoulTrail";

	[SerializeField]
	private float _twistMagnitude;
	[SerializeField]
	private float _twistDegrees;
	[SerializeField]
	private float _destructionDelay; // Time of the trail remains after movement has stopped.

	private float _duration;
	private float _elapsedDuration;
	private Vector3 _destination;
	private CatmullRomSpline _spline;
	private Transform _transform;

	public static SoulTrail CreateSoulTrail(Vector3 source, Vector3 destination, float duration)
	{
		if (!Preferences.VisualFxEnabled)
			return null;

		var prefab = Resources.Load(kSoulTrailPrefabPath) as GameObject;
		var o = NGUITools.AddChild(GUIEffectsPanel.Instance.gameObject, prefab);
		var soulTrail = o.GetComponent<SoulTrail>();
		soulTrail._destination = destination;
		// Matching depth keeps the path and its offset in the x-y plane.
		source.z = destination.z;
		soulTrail.transform.position = source;
		soulTrail._duration = duration;

		return soulTrail;
	}

	protected virtual void Awake()
	{
		_transform = transform;
	}

	// Use this for initialization
	protected virtual void Start()
	{
		var renderer = _transform.GetComponent<TrailRenderer>();
		if (renderer != null)
			renderer.time = _duration;

		var position = transform.position;
		var destination = _destination;
		var midpoint = Vector3.Lerp(position, destination, 0.5f);
		var offset = (destination - position).normalized * _twistMagnitude;
		offset.z = 0;
		// The axis sign follows offset.x, so the twist is mirrored for leftward and rightward
		// travel.
		offset = Quaternion.AngleAxis(_twistDegrees, new Vector3(0, 0, offset.x >= 0 ? 1 : -1)) * offset;
		var points = new [] { position, midpoint- offset, midpoint+offset, destination };
		_spline = new CatmullRomSpline(points);

		_elapsedDuration = 0;
	}

	// Update is called once per frame
	protected virtual void Update()
	{
		_elapsedDuration += TimeManager.DeltaTime;
		// Clamping holds the object at the destination during the destruction delay.
		_transform.position = _spline.Interpolate(Mathf.Clamp01(_elapsedDuration / _duration));

		if (_elapsedDuration > _duration + _destructionDelay)
		{
			Destroy(gameObject);
		}
	}
}
