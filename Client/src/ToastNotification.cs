/*
 * One toast that stays opaque for FadeDelay seconds, then fades over fadeDuration while dropping
 * toward the TargetHeight set by ToastManager. The close button skips any remaining delay.
 * ShouldRemove tells the manager when the background has fully faded so it can destroy the toast.
 */
using UnityEngine;

public class ToastNotification : MonoBehaviour
{
	public const float kFadeDelay = 3.0f;

	const float fadeDuration = 0.5f;
	const float fallSpeed = 15.0f;

	public UIImageButton CloseButton;
	public UILabel Label;
	public UISprite Sprite;
	public UISprite Background;
	public float TargetHeight;
	public float FadeDelay;

	private float _startTime;

	void Awake()
	{
		_startTime = Time.time;
		FadeDelay = kFadeDelay;
	}

	void Start()
	{
		UIEventListener.Get(CloseButton.gameObject).onClick += HandleCloseButtonClicked;
	}

	void HandleCloseButtonClicked(GameObject clickedObject)
	{
		float elapsed = Time.time - _startTime;
		if (elapsed < FadeDelay) {
			// Moves the start time back so that elapsed equals FadeDelay and the fade starts now;
			// clicks during the fade change nothing.
			_startTime = Time.time - FadeDelay;
		}
	}

	void Update()
	{
		float elapsed = Time.time - _startTime;
		if (elapsed > FadeDelay)
		{
			// With a 3 s delay, 3.25 s elapsed gives alpha 0.5, and alpha reaches 0 at 3.5 s.
			float alpha = 1.0f - (elapsed - FadeDelay) / fadeDuration;
			UI.SetAlphaRecursively(gameObject, alpha);
		}

		Vector3 pos = transform.localPosition;
		if (pos.y > TargetHeight)
		{
			// Drops at most 15 units per frame and never passes the target.
			pos.y = Mathf.Max(TargetHeight, pos.y - fallSpeed);
		}
		else
		{
			// A toast at or below its target is placed exactly on it at once.
			pos.y = TargetHeight;
		}

		transform.localPosition = pos;
	}

	public bool ShouldRemove()
	{
		return Background.alpha <= 0.0f;
	}
}
