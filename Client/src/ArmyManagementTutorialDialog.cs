/*
 * A single tutorial speech bubble that fades in and out, with an optional button whose clicks are
 * raised through the static ButtonClicked event. Show translates a key and runs DoShow, which
 * fades out any bubble already up, then widens the label until the text fits, and lays out the
 * button, text and bubble for the flipped or mirrored side. Update eases _alpha toward 1 or 0 each
 * frame, applies it to every child, and pulses the button glow while showing.
 */
using UnityEngine;
using System;
using System.Collections;

public class ArmyManagementTutorialDialog : MonoBehaviour {
	private const float kFadeDuration = 0.5f;
	
	private const float kButtonPulseIntensity = 0.75f;
	private const float kButtonPulseDuration = 2f;
	private const float kButtonWidthExtension = 75f;
	
	public delegate void ButtonClickedDelegate();

	/// <summary>
	/// Set in Awake; Show, Hide and ButtonClicked all go through it, so Show and Hide need an
	/// instance that has woken, and handlers added before then are dropped.
	/// </summary>
	private static ArmyManagementTutorialDialog _instance;
	
	[SerializeField] private UIImageButton _button;
	[SerializeField] private UISprite _buttonPulse;
	[SerializeField] private UILabel _prompt;
	[SerializeField] private GameObject _textPositioner;
	[SerializeField] private UISprite _bubble;
	[SerializeField] private GameObject _debugButton;
	
	private float _buttonPulseStartTime;
	private float _alpha;
	private bool _showing;

	private event ButtonClickedDelegate _buttonClicked;
	public static event ButtonClickedDelegate ButtonClicked {
		add {
			if(_instance != null) {
				_instance._buttonClicked += value;
			}
		}
		remove {
			if(_instance != null) {
				_instance._buttonClicked -= value;
			}
		}
	}
	

	
	public static void Show(string key, Vector2 position,
		float bubbleWidth, bool flipped, bool enableButton) {
		string translatedText = LanguageManager.Translate(key);
		_instance.StartCoroutine(_instance.DoShow(translatedText, position,
			bubbleWidth, flipped, enableButton));
	}
	
	/// <summary>
	/// With fade false, alpha drops to 0 at once and Update applies it next frame; otherwise Update
	/// fades it out over kFadeDuration.
	/// </summary>
	public static void Hide(bool fade = true) {
		if(!fade) {
			_instance._alpha = 0f;
		}
		_instance._showing = false;
	}

	protected virtual void Awake() {
		_instance = this;
		
		// start hidden
		_showing = false;
	}
	
	protected virtual void Start() {
		_buttonPulseStartTime = Time.time;
		UIEventListener.Get(_button.gameObject).onClick += HandleButtonClicked;
		UIEventListener.Get(_debugButton).onClick += HandleButtonClicked;
		_debugButton.SetActive(false);
	}
	
	protected virtual void OnDestroy() {
		UIEventListener.Get(_button.gameObject).onClick -= HandleButtonClicked;
		UIEventListener.Get(_debugButton).onClick -= HandleButtonClicked;
	}
	
	protected virtual void Update() {
		// At 60 fps each frame moves alpha by about 0.033, so a full fade takes 0.5 seconds.
		float changePerSecond = Time.deltaTime / kFadeDuration;
		changePerSecond *= _showing ? 1f : -1f;
		_alpha = Mathf.Clamp01(_alpha + changePerSecond);
		
		UI.SetAlphaRecursively (gameObject, _alpha);
		
		_button.collider.enabled = _alpha > 0f;
		
		if(_showing) {
			// |sin(t·π/2)| repeats every 2 seconds, so the glow peaks at 0.75 of the dialog alpha
			// at 1, 3, 5 seconds after Start.
			_buttonPulse.alpha = _alpha * kButtonPulseIntensity *
				Mathf.Abs(Mathf.Sin((Time.time - _buttonPulseStartTime) * Mathf.PI / kButtonPulseDuration));
		}
	}
	
	private void HandleButtonClicked(GameObject clickedObject) {
		// don't allow tutorial button to be clicked during a tween
		if(GetComponent<iTween>() != null) {
			return;
		}
		
		// The debug button shares this handler, but only a click on the real button raises the
		// event.
		if(clickedObject == _button.gameObject && _instance._buttonClicked != null) {
			_instance._buttonClicked();
		}
	}

	private System.Collections.IEnumerator DoShow(string text, Vector2 position,
		float bubbleWidth, bool flipped, bool enableButton) {
		if(_showing) {
			Hide();
			yield return new WaitForSeconds(kFadeDuration);
		}
		
		_prompt.text = text;
		int lineWidth = UI.IsForMobile ? 345 : 370;
		_prompt.lineWidth = lineWidth;
		int numberOfLines = 0;
		int lineWidthOffset = 0;
		int allowableLines = UI.IsForMobile ? 5 : 4;
		
		// Adds 20 to the label width per pass and re-reads the wrapped text until it fits
		// allowableLines; the offset stops at 100, so desktop width 370 grows at most to 470 even
		// if the text still wraps past 4 lines.
		while(lineWidthOffset < 100) {
			// get number of lines
			numberOfLines = _prompt.processedText.Split('\n').Length;
			
			// if the number of lines is over allowableLines
			if(numberOfLines > allowableLines) {
				lineWidthOffset += 20;
				_prompt.lineWidth = lineWidth + lineWidthOffset;
			}
			else {
				break;
			} 
		}

		transform.localPosition = position;
		
		// button
		_button.gameObject.SetActive(enableButton);
		_button.transform.localScale = new Vector3(flipped ? 1 : -1, 1, 1);
		
		Vector3 buttonPosition = _button.transform.localPosition;
		buttonPosition.x = UI.IsForMobile ? 165f : 190f;
		// Unflipped, the button moves left by the bubble width; on mobile with bubbleWidth 525 and
		// offset 20: 165 - 525 + 125 - 20 = -255.
		if(!flipped) {
			buttonPosition.x -= bubbleWidth;
			buttonPosition.x += UI.IsForMobile ? 125f : kButtonWidthExtension;
			buttonPosition.x -= lineWidthOffset;
		}
		_button.transform.localPosition = buttonPosition;
		
		// text
		transform.localScale = new Vector3(flipped ? 1 : -1, 1, 1);
		
		Vector3 textPosition = _textPositioner.transform.localPosition;
		textPosition.x = UI.IsForMobile ?
			(flipped ? -170 : 200)
			: (flipped ? -150 : 220);
		if(flipped) {
			textPosition.x -= lineWidthOffset;
			if(enableButton) {
				textPosition.x -= kButtonWidthExtension;
			}
		}
		_textPositioner.transform.localPosition = textPosition;
		_textPositioner.transform.localScale = new Vector3(flipped ? 1 : -1, 1, 1);
		
		// bubble
		Vector3 bubbleScale = _bubble.transform.localScale;
		// The bubble's x scale is its width: the given width, plus 75 when the button is shown,
		// plus the fitting offset.
		bubbleScale.x = enableButton ? bubbleWidth + kButtonWidthExtension : bubbleWidth;
		bubbleScale.x += lineWidthOffset;
		_bubble.transform.localScale = bubbleScale;
		
		_showing = true;
	}
}
