using UnityEngine;

/// <summary>
/// UI bar that pulses between adjacent sections.
/// Works exclusively with sliced bars from SectionedBars.
/// </summary>
[RequireComponent(typeof(UISprite))]
public class SectionedBarPulse : MonoBehaviour
{
	/// <summary>
	/// Length of one full pulse.
	/// </summary>
	private const float kDuration = 1.0f; // Seconds

	// Assumes same size for all bars
	[SerializeField] private Vector2 fullSpriteSize; // aka container
	[SerializeField] private Vector2 barSpriteSize;

	private float _progress; // [0,1]
	private float _percent;
	private UISprite _sprite;

	/// <summary>
	/// Pulse from start.
	/// </summary>
	public void Pulse()
	{
		// Restarting from 0 restarts the fade-in; progress of 1 or more hides the sprite.
		_progress = 0;
	}

	/// <summary>
	/// Set position and scale to take the size of the container, but bounded between the start and end percents with respect
	/// to the overall bar from the unsliced sprite.
	/// Assumes sprite of same size for all backing and pulse bars.
	/// </summary>
	public void PositionToBounds(Vector3 containerOrigin, Vector3 containerSize, FloatRange amountRange)
	{
		// amountRange is a fraction of the container, e.g. origin 0, width 200, range 0.25–0.5
		// gives 50 to 100, centre 75.
		float pulseStartX = containerOrigin.x + (containerSize.x * amountRange.Start);
		float pulseEndX = containerOrigin.x + (containerSize.x * amountRange.End);
		float pulseMiddleX = (pulseStartX + pulseEndX) / 2.0f;

		Vector3 newPosition = containerOrigin.ModifyX(pulseMiddleX);
		transform.localPosition = newPosition;

		Vector3 newScale = containerSize.ModifyX(pulseEndX - pulseStartX);
		// Scales up by full-to-bar size ratio so the slice lines up with the unsliced bar art;
		// zero bar sizes would divide by zero.
		newScale = newScale.ModifyX ( newScale.x * fullSpriteSize.x / barSpriteSize.x );
		newScale = newScale.ModifyY ( newScale.y * fullSpriteSize.y / barSpriteSize.y );
		transform.localScale = newScale;
	}

	protected virtual void Awake()
	{
		_sprite = GetComponent<UISprite>();
		// Starts finished so nothing pulses until Pulse is called.
		_progress = 1;
	}

	protected virtual void LateUpdate()
	{
		_sprite.enabled = _progress < 1;
		// Half a sine wave: alpha 0 at start, 1 at the midpoint, 0 at the end.
		_sprite.alpha = Mathf.Sin(_progress * Mathf.PI);
		_progress += Time.deltaTime / kDuration;
	}
}
