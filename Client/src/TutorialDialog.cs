/*
 * Shows a single dialog box that types its text out over time and reports clicks on it. Show runs
 * DoShow, which fades out the current label if the dialog is already active, then stores the new
 * text, resets the typing progress and fades the box in. Update advances the progress at 40
 * characters per second up to the text length, and it enables the arrow and button sounds only
 * while the dialog is active and fully typed. Hide deactivates the dialog, disables its collider
 * and fades it out. Every static member goes through _instance, which Awake sets.
 */
using System.Collections;
using UnityEngine;

public class TutorialDialog : MonoBehaviour
{
	private const float kFadeDuration = 0.25f;
	private const float kTextSpeed = 40.0f;

	// -----------------------------------

	private static TutorialDialog _instance;

	// -----------------------------------

	[SerializeField] private UILabel _label;
	[SerializeField] private UISprite _arrow;
	
	private bool _active;
	private string _text;
	/// <summary>
	/// A character count kept as a float so that fractional frame progress accumulates.
	/// </summary>
	private float _textProgress;

	UIButtonSound[] _buttonSounds;

	public delegate void ButtonClickedDelegate();
	private event ButtonClickedDelegate _buttonClicked;
	public static event ButtonClickedDelegate ButtonClicked
	{
		add { _instance._buttonClicked += value; }
		remove { _instance._buttonClicked -= value; }
	}

	/// <summary>
	/// Becomes true when Update's cap brings the progress up to the length, or at once after
	/// CompleteText.
	/// </summary>
	public static bool TextComplete { get { return (_instance._textProgress == _instance._text.Length); } }
	public static string FullText { get { return _instance._text; } }

	public static void Show(string text)
	{
		_instance.StartCoroutine(_instance.DoShow(text));
	}

	public static void Hide()
	{
		_instance._active = false;
		_instance.GetComponent<Collider>().enabled = false;

		Hashtable fadeHash = new Hashtable();
		fadeHash.Add("alpha", 0.0f);
		fadeHash.Add("time", kFadeDuration);
		iTween.FadeTo(_instance.gameObject, fadeHash);
	}

	public static void CompleteText()
	{
		// Skips the typing; the next Update shows the full text and enables the arrow.
		_instance._textProgress = _instance._text.Length;
	}

	protected virtual void Awake()
	{
		_instance = this;
		_active = false;
		_text = string.Empty;
		_textProgress = 0.0f;

		_buttonSounds = GetComponents<UIButtonSound>();
	}

	protected virtual void Start()
	{
		// Starts invisible and ignores clicks until Show enables the collider.
		UI.SetAlphaRecursively(gameObject, 0.0f);
		_instance.GetComponent<Collider>().enabled = false;

		_arrow.enabled = false;

		UIEventListener.Get(gameObject).onClick += HandleOnClick;
	}
	
	protected virtual void Update()
	{
		_textProgress += Time.deltaTime * kTextSpeed;
		_textProgress = Mathf.Min(_textProgress, _text.Length);

		// For example, "Hello" at progress 2.7 gives 2 visible characters and the label
		// "He[FFFFFF]llo"; the whole string stays in the label and only the tag moves.
		int visibleChars = (int)_textProgress;
		_label.text = _text.Substring(0, visibleChars) + "[FFFFFF]" + _text.Substring(visibleChars);

		_arrow.enabled = (_active && TextComplete);

		foreach(UIButtonSound sound in _buttonSounds)
		{
			sound.enabled = (_active && TextComplete);
		}
	}

	protected virtual void OnDestroy()
	{
		UIEventListener.Get(gameObject).onClick -= HandleOnClick;
	}

	// ------------------------------

	private System.Collections.IEnumerator DoShow(string text)
	{
		// The old label fades out only when a dialog is already showing; a first Show goes
		// straight to the fade-in.
		if(_active)
		{
			Hashtable textFadeHash = new Hashtable();
			textFadeHash.Add("alpha", 0.0f);
			textFadeHash.Add("time", kFadeDuration);
			iTween.FadeTo(_label.gameObject, textFadeHash);

			yield return new WaitForSeconds(kFadeDuration);
		}

		// The collider is enabled before the new text is set, so clicks register during the
		// fade-in.
		_instance.GetComponent<Collider>().enabled = true;

		_instance._text = text;
		_instance._textProgress = 0.0f;

		Hashtable fadeHash = new Hashtable();
		fadeHash.Add("alpha", 1.0f);
		fadeHash.Add("time", kFadeDuration);
		iTween.FadeTo(_instance.gameObject, fadeHash);

		// _active is set after the fade-in starts, so the arrow and sounds wait for both this and
		// full typing.
		_active = true;
	}

	// ------------------------------

	private void HandleOnClick(GameObject clickedObject)
	{
		// Skipped when nothing has subscribed through ButtonClicked.
		if(_buttonClicked != null)
		{
			_buttonClicked();
		}
	}
}
