// Stand-in for NGUI's input components (early 2.x): plain components whose callbacks run when the engine stand-in sends them OnClick/OnPress/OnDrag or code sets their values.
using System.Collections.Generic;
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	public VoidDelegate onClick;
	public BoolDelegate onPress;
	public VectorDelegate onDrag;

	void OnClick() { if (onClick != null) onClick(gameObject); }

	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }

	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}
}

/// <summary>
/// Only holds the colours: unlike NGUI, where this component tints its target on hover and press,
/// nothing changes colour here.
/// </summary>
public class UIButtonColor : MonoBehaviour
{
	public Color defaultColor = Color.white;
	public Color hover = Color.white;
	public Color pressed = Color.white;
}

public class UIButton : UIButtonColor { }

/// <summary>
/// Stores sprite names only; NGUI's version swaps the target's sprite on hover and press.
/// </summary>
public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;
}

/// <summary>
/// Empty here, unlike NGUI, whose version plays an audio clip on click.
/// </summary>
public class UIButtonSound : MonoBehaviour { }

public class UIInput : MonoBehaviour
{
	[SerializeField] private string _text = string.Empty;
	public UILabel label;

	public string text
	{
		get { return _text; }
		set
		{
			_text = value;
			if (label != null)
				label.text = value;
		}
	}

	/// <summary>Whether the field has the keyboard focus; nothing takes it, as there is no input.</summary>
	public bool selected { get; set; }
}

public class UICheckbox : MonoBehaviour
{
	public delegate void OnStateChange(bool state);

	private bool _checked;
	public bool startsChecked;
	public OnStateChange onStateChange;

	public bool isChecked
	{
		get { return _checked; }
		set
		{
			if (_checked == value)
				return;
			_checked = value;
			if (onStateChange != null)
				onStateChange(value);
		}
	}

	void Start() { _checked = startsChecked; }

	void OnClick() { isChecked = !isChecked; }
}

public class UISlider : MonoBehaviour
{
	public delegate void OnValueChange(float val);

	[SerializeField] private float _value = 1f;
	public int numberOfSteps;
	public OnValueChange onValueChange;

	public float sliderValue
	{
		get { return _value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (numberOfSteps > 1)
				v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
			if (v == _value)
				return;
			_value = v;
			if (onValueChange != null)
				onValueChange(v);
		}
	}
}

public class UIPopupList : MonoBehaviour
{
	public delegate void OnSelectionChange(string item);

	[SerializeField] private string _selection;
	public List<string> items = new List<string>();
	public OnSelectionChange onSelectionChange;

	public string selection
	{
		get { return _selection; }
		set
		{
			if (_selection == value)
				return;
			_selection = value;
			if (onSelectionChange != null)
				onSelectionChange(value);
		}
	}
}
