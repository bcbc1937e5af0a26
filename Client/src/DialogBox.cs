/*
 * Drives a dialog that has two scene instances, a regular one and a caption one. Awake registers
 * each in a static field according to _isCaption. Static Show stops both instances' coroutines and
 * runs DoShow on the instance that matches the position. DoShow sets the text, the button and the
 * placement, fades or snaps the dialog in, and deactivates the other instance. Hide fades or
 * deactivates the dialog. FadeText raises flags that Update turns into a text fade each frame,
 * alongside the button pulse. Both instances must have run Awake before any static member is used.
 */
using UnityEngine;
using System.Collections;

public class DialogBox : MonoBehaviour {
	public const float kTextFadeDuration = 0.1f;
	public const float kFadeDuration = 0.5f;
	public delegate void ButtonClickedDelegate();
	public enum Position {
		Center,
		BottomLeft,
		BottomRight,
		BottomCaption,
		BottomCaptionWithTween
	}
	
	private const float kButtonPulseDuration = 2f;
	private const float kButtonPulseIntensity = 0.75f;
	private const float kBottomTweenDuration = 0.5f;

	private static DialogBox _instance;
	private static DialogBox _captionInstance = null;
	
	private float _buttonPulseStartTime;
	private bool _textFadingOut;
	
	[SerializeField] private bool _isCaption;
	[SerializeField] private UILabel _label;
	[SerializeField] private GameObject _button;
	[SerializeField] private UISprite _buttonPulse;
	[SerializeField] private UILabel _buttonLabel;

	private static readonly Vector3[] kPositions = { 
		new Vector3(0f, 0f, 0f),
		new Vector3(-310f, -270f, 0f),
		new Vector3(310f, -270f, 0f),
		new Vector3(0f, 0f, 0f),
		new Vector3(0f, -350f, 0f)
	};

	private event ButtonClickedDelegate _buttonClicked;
	/// <summary>
	/// Subscribers are always stored on _instance, and the click handler raises them from there, so
	/// clicks on the caption's button reach the same listeners.
	/// </summary>
	public static event ButtonClickedDelegate ButtonClicked {
		add { _instance._buttonClicked += value; }
		remove { _instance._buttonClicked -= value; }
	}

	public static void Show(string text, Position position = Position.Center, string buttonText = "", bool fadeDialog = false, 
		                        bool fadeTextIn = false, bool fadeTextOut = false) {
		_instance.StopAllCoroutines();
		_captionInstance.StopAllCoroutines();
		if (position == Position.BottomCaption || position == Position.BottomCaptionWithTween) {
			// The object is activated before StartCoroutine because Unity cannot start a coroutine
			// on an inactive object. DoShow reaches both instances only through the static fields.
			_captionInstance.gameObject.SetActive(true);
			_captionInstance.StartCoroutine(_instance.DoShow(text, position, buttonText, fadeDialog, fadeTextIn, fadeTextOut));
		} else {
			_instance.gameObject.SetActive(true);
			_instance.StartCoroutine(_instance.DoShow(text, position, buttonText, fadeDialog, fadeTextIn, fadeTextOut));
		}
	}

	private System.Collections.IEnumerator DoShow(string text, Position position = Position.Center, string buttonText = "", bool fadeDialog = false, 
		                                          bool fadeTextIn = false, bool fadeTextOut = false) {
		// The old text fades out for kTextFadeDuration (0.1 s) before the new text replaces it.
		if (fadeTextOut) {
			FadeText();
			yield return new WaitForSeconds(kTextFadeDuration);
		}
		// Stops any running move or fade on both instances so that an earlier fade-out cannot
		// finish and deactivate the box that is being shown.
		iTween.Stop(_instance.gameObject);
		iTween.Stop(_captionInstance.gameObject);
		if (position == Position.BottomCaption || position == Position.BottomCaptionWithTween) {
			// Alpha 0 together with _textFadingOut false makes Update bring the new text back to 1
			// over 0.1 s.
			if (fadeTextIn) {
				_captionInstance._label.alpha = 0f;
			}
			_captionInstance._textFadingOut = false;
			// kPositions is indexed by the enum value, so its order must match Position.
			_captionInstance.transform.localPosition = kPositions[(int) position];
			if (position == Position.BottomCaptionWithTween) {
				// Starts at (0, -350) and slides toward (0, -1, 0) over 0.5 s. TweenTo moves both
				// instances.
				TweenTo(new Vector3(0, -1, 0), kBottomTweenDuration);
			}
			_captionInstance._label.text = text;
			_captionInstance._buttonLabel.text = buttonText;
			// An empty buttonText hides the button and, for the caption, its pulse.
			_captionInstance._button.SetActive(buttonText != string.Empty);
			_captionInstance._buttonPulse.enabled = buttonText != string.Empty;
			_captionInstance.gameObject.SetActive(true);
			_captionInstance._buttonPulseStartTime = Time.time;
			// fadeDialog tweens the alpha of the whole hierarchy from 0 to 1. Otherwise alpha is
			// set straight to 1, which clears any earlier fade.
			if (fadeDialog) {
				_captionInstance.TweenFade(true);
			} else {
				_captionInstance.HandleFadeUpdate(1f);
			}
			_instance.gameObject.SetActive(false);
		} else {
			if (fadeTextIn) {
				_instance._label.alpha = 0f;
			}
			_instance._textFadingOut = false;
			_instance.transform.localPosition = kPositions[(int) position];
			_instance._label.text = text;
			_instance._buttonLabel.text = buttonText;
			_instance._button.SetActive(buttonText != string.Empty);
			_instance.gameObject.SetActive(true);
			if (fadeDialog) {
				_instance.TweenFade(true);
			} else {
				_instance.HandleFadeUpdate(1f);
			}
			_captionInstance.gameObject.SetActive(false);
		}
	}

	public static void Hide(bool fade = false) {
		// Only the active instance fades, and the regular one is checked first.
		// HandleFadeEnd(false) deactivates it after kFadeDuration.
		if (fade) {
			if (_instance.gameObject.activeSelf) {
				_instance.TweenFade(false);
			} else if (_captionInstance.gameObject.activeSelf) {
				_captionInstance.TweenFade(false);
			}
		} else {
			_instance.gameObject.SetActive(false);
			_captionInstance.gameObject.SetActive(false);
		}
	}

	public static void FadeText() {
		_captionInstance._textFadingOut = true;
		_instance._textFadingOut = true;
	}
	
	public static void TweenTo(Vector3 position, float duration) {
		Hashtable args = new Hashtable();
		args.Add("name", "DialogMove");
		args.Add("position", position);
		args.Add("time", duration);
		args.Add("easetype", iTween.EaseType.easeOutQuad);
		args.Add("ignoretimescale", true);
		iTween.MoveTo(_instance.gameObject, args);
		iTween.MoveTo(_captionInstance.gameObject, args);
	}

	/// <summary>
	/// A later instance of the same kind replaces the earlier one in the static field.
	/// </summary>
	protected virtual void Awake() {
		_textFadingOut = false;
		if (_isCaption) {
			_captionInstance = this;
		} else {
			_instance = this;
		}
	}

	protected virtual void Start() {
		UIEventListener.Get(_button).onClick += HandleButtonClicked;
		// The dialog stays hidden until Show activates it.
		gameObject.SetActive(false);
	}

	protected virtual void Update() {
		if (_buttonPulse != null) {
			// Alpha is 0.75·|sin(t·π/2)|, a 2 s cycle: 1 s after show it is 0.75, and at 2 s it is
			// 0.
			_buttonPulse.alpha = kButtonPulseIntensity * Mathf.Abs(Mathf.Sin((Time.time - _buttonPulseStartTime) * Mathf.PI / 2f));
		}
		if (_textFadingOut) {
			// Alpha moves by deltaTime/0.1 each frame, clamped to [0, 1], so a full fade takes 0.1
			// s.
			_label.alpha = Mathf.Max(_label.alpha - Time.deltaTime / kTextFadeDuration, 0f);
		} else {
			_label.alpha = Mathf.Min(_label.alpha + Time.deltaTime / kTextFadeDuration, 1f);
		}
	}

	protected virtual void OnDestroy() {
		UIEventListener.Get(_button).onClick -= HandleButtonClicked;
	}
	
	/// <summary>
	/// iTween calls HandleFadeUpdate by name on every step and HandleFadeEnd(fadein) at the end, so
	/// those string names must match the methods.
	/// </summary>
	private void TweenFade(bool fadein) {	
		Hashtable args = new Hashtable();
		args.Add("name", "DialogFadeOut");
		args.Add("from", fadein ? 0f : 1f);
		args.Add("to", fadein ? 1f : 0f);
		args.Add("time", kFadeDuration);
		args.Add("easetype", iTween.EaseType.linear);
		args.Add("onupdate", "HandleFadeUpdate");
		args.Add("ignoretimescale", true);
		args.Add("oncomplete", "HandleFadeEnd");
		args.Add("oncompleteparams", fadein);
		iTween.ValueTo(gameObject, args);
	}
	
	private void HandleFadeUpdate(float alpha) {
		UI.SetAlphaRecursively(gameObject, alpha);
	}

	private void HandleFadeEnd(bool active) {
		// Alpha goes back to 1 so the next show starts opaque. A fade-in leaves the object active,
		// and a fade-out deactivates it.
		UI.SetAlphaRecursively(gameObject, 1f);
		gameObject.SetActive(active);
	}

	private void HandleButtonClicked(GameObject clickedObject) {
		// Clicks are ignored while an iTween component sits on this object, that is, during a move
		// or a fade.
		if (GetComponent<iTween>() != null) {
			return;
		}
		
		if (clickedObject == _button && _instance._buttonClicked != null) {
			_instance._buttonClicked();
		}
	}
}
