/*
 * Fills a circle as the game model's countdown runs down over 8 seconds, then fades it out over
 * half a second once the countdown reaches zero.
 */
using UnityEngine;

public class CountdownCircle : MonoBehaviour {

	private const float kFillDuration = 8.0f;
	private const float kFadeOutDuration = 0.5f;
	private UIFilledSprite _circleSprite;

	protected virtual void Awake() {
		_circleSprite = GetComponent<UIFilledSprite>();
		_circleSprite.alpha = 0;
	}

	protected virtual void Update() {
		float countDown = GameModel.Instance != null ? GameModel.Instance.CountDownSecondsRemaining : 0;
        // E.g. 6 s remaining gives a fill of 0.25; anything over 8 s gives 0.
        _circleSprite.fillAmount = Mathf.Clamp01(1 - countDown / kFillDuration);
		if (countDown == 0) {
			_circleSprite.alpha = Mathf.Clamp01(_circleSprite.alpha - (Time.deltaTime / kFadeOutDuration));
		} else {
			_circleSprite.alpha = 1;
		}
	}
}
