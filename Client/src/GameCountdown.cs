/*
 * Shows the pre-match countdown messages while GameModel counts down. Each positive second keeps a
 * dark spotlight faded in. Set seconds start a timed label (prepare, begins, 3, 2, 1, then the
 * kill target) after cancelling the previous label coroutine, and zero fades the spotlight out.
 */
using System.Collections;
using UnityEngine;

public class GameCountdown : MonoBehaviour
{
	private const float kTweenDuration = 0.25f;

	private const float kStartScale = 2f;

	private const float kEndScale = 0.5f;

	[SerializeField]
	private UILabel _label;

	/// <summary>
	/// Label scale in UI units: 80 on mobile, 64 otherwise.
	/// </summary>
	private static float _textSize => UI.IsForMobile ? 80f : 64f;

	protected virtual void Start()
	{
		GameModel.Instance.GameCountingDown += HandleGameCountingDown;
		_label.enabled = false;
	}

	protected virtual void OnDestroy()
	{
		GameModel.Instance.GameCountingDown -= HandleGameCountingDown;
	}

	private void HandleGameCountingDown(int secondsRemaining)
	{
		if (secondsRemaining > 0)
		{
			ScreenSpotlight.FadeIn(0.3f, new Vector2(0f, -2000f), 0f, 0f, new Color(0f, 0f, 0f, 0.6f), -0.45f);
		}
		// Seconds with no case, such as 9 or 2, leave the current label running.
		switch (secondsRemaining)
		{
		case 10:
			StopAllCoroutines();
			StartCoroutine(ShowCountdownLabel(new LanguageFormat("mgv_countdown_prepare"), 3f));
			break;
		case 7:
			StopAllCoroutines();
			StartCoroutine(ShowCountdownLabel(new LanguageFormat("mgv_countdown_begins"), 1f));
			break;
		case 6:
			StopAllCoroutines();
			StartCoroutine(ShowCountdownLabel(new LanguageFormat("{0}", 3), 1f));
			break;
		case 5:
			StopAllCoroutines();
			StartCoroutine(ShowCountdownLabel(new LanguageFormat("{0}", 2), 1f));
			break;
		case 4:
			StopAllCoroutines();
			StartCoroutine(ShowCountdownLabel(new LanguageFormat("{0}", 1), 1f));
			break;
		case 3:
		{
			// The kill target shown is the maximum score looked up with the local player's id.
			int maxScore = GameModel.Instance.MaxScoreForTeam(SceneManager.MainGameInfo.PlayerId);
			StopAllCoroutines();
			StartCoroutine(ShowCountdownLabel(new LanguageFormat("mgv_countdown_kills", maxScore), 3f));
			break;
		}
		case 0:
			ScreenSpotlight.FadeOut(0.3f);
			break;
		}
	}

	/// <summary>
	/// Lasts duration seconds in total: a 0.25 s fade-in while shrinking from twice the text size,
	/// a hold, then a 0.25 s fade-out while shrinking to half. On mobile the scale goes 160, 80,
	/// 40.
	/// </summary>
	private IEnumerator ShowCountdownLabel(LanguageFormat format, float duration)
	{
		_label.enabled = true;
		_label.SetFormat(format);
		_label.MakePixelPerfect();
		_label.alpha = 0f;
		Hashtable fadeInHash = new Hashtable();
		fadeInHash.Add("alpha", 1f);
		fadeInHash.Add("time", kTweenDuration);
		fadeInHash.Add("easetype", iTween.EaseType.linear);
		iTween.FadeTo(_label.gameObject, fadeInHash);
		_label.transform.localScale = new Vector3(_textSize, _textSize, 1f);
		Hashtable scaleInHash = new Hashtable();
		// The target is captured before the scale is doubled, so the label tweens from 2x back
		// down to the text size.
		scaleInHash.Add("scale", _label.transform.localScale);
		scaleInHash.Add("time", kTweenDuration);
		scaleInHash.Add("easetype", iTween.EaseType.linear);
		_label.transform.localScale *= kStartScale;
		iTween.ScaleTo(_label.gameObject, scaleInHash);
		yield return new WaitForSeconds(duration - kTweenDuration);
		Hashtable fadeOutHash = new Hashtable();
		fadeOutHash.Add("alpha", 0f);
		fadeOutHash.Add("time", kTweenDuration);
		fadeOutHash.Add("easetype", iTween.EaseType.linear);
		iTween.FadeTo(_label.gameObject, fadeOutHash);
		Hashtable scaleOutHash = new Hashtable();
		scaleOutHash.Add("scale", _label.transform.localScale * kEndScale);
		scaleOutHash.Add("time", kTweenDuration);
		scaleOutHash.Add("easetype", iTween.EaseType.linear);
		iTween.ScaleTo(_label.gameObject, scaleOutHash);
		yield return new WaitForSeconds(kTweenDuration);
		_label.enabled = false;
	}
}
