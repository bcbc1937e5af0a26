// Stand-in for NGUI's widgets (early 2.x with the project's label extensions): they hold their values and draw nothing; labels localise through hooks the client sets.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	/// <summary>Tint the client fades through (UI.SetAlphaRecursively); held like color.</summary>
	public Color fade = Color.white;
	public int depth;
	/// <summary>Offset of the widget's box from its pivot in units of its size; centre pivot.</summary>
	public Vector2 pivotOffset = new Vector2(-0.5f, 0.5f);

	public float alpha { get { return color.a; } set { color.a = value; } }

	public void CheckParent() { }

	public virtual void MakePixelPerfect() { }
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;

	public UIAtlas.Sprite sprite { get { return atlas != null ? atlas.spriteList.Find(s => s.name == spriteName) : null; } }
}

public class UISlicedSprite : UISprite { }

public class UITiledSprite : UISprite { }

public class UIFilledSprite : UISprite
{
	[SerializeField] private float _fillAmount = 1f;

	public float fillAmount { get { return _fillAmount; } set { _fillAmount = Mathf.Clamp01(value); } }
}

public class UITexture : UIWidget
{
	public Material material;
	public Texture mainTexture;
	public Shader shader;
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public class UIAtlas : MonoBehaviour
{
	public class Sprite
	{
		public string name;
		public Rect inner;
	}

	public List<Sprite> spriteList = new List<Sprite>();
	public float pixelSize = 1f;
}

public class UIFont : MonoBehaviour { }

public class UILabel : UIWidget
{
	/// <summary>Indexes the client's font sets (LanguageManager.ActiveFont).</summary>
	public enum FontStyle { }

	/// <summary>Makes the format object SetFormat(key, args) shows; the client sets it to build its LanguageFormat. Default: the key, string.Format-ed when there are args.</summary>
	public static Func<string, object[], object> NewFormat = (key, args) => args.Length > 0 ? string.Format(key, args) : key;
	/// <summary>Turns a format object into the text (uppercased when asked); the client sets it to LanguageFormat.FormattedString.</summary>
	public static Func<object, bool, string> Formatter = (format, uppercase) => uppercase ? format?.ToString().ToUpper() : format?.ToString();
	/// <summary>Font for a style in the active language; the client sets it to LanguageManager.ActiveFont.</summary>
	public static Func<FontStyle, UIFont> FontFor;

	[SerializeField] private string _text = string.Empty;
	private object _format;
	public UIFont font;
	public FontStyle fontStyle;
	public int lineWidth;
	public Color effectColor = Color.black;
	public bool uppercase;
	public bool password;

	/// <summary>Plain text; setting it drops the format a language change would redo.</summary>
	public string text { get { return _text; } set { _format = null; _text = value; } }
	/// <summary>The shown text: no font, so no wrapping; masked when a password.</summary>
	public string processedText { get { return password && _text != null ? new string('*', _text.Length) : _text; } }
	/// <summary>Printed width; there are no glyph metrics without a font renderer.</summary>
	public float CalculatedWidth { get { return 0f; } }

	public void SetFormat(string keyOrFormat, params object[] args) { SetFormat(NewFormat(keyOrFormat, args)); }

	public void SetFormat(object format)
	{
		_format = format;
		_text = Formatter(format, uppercase);
	}

	/// <summary>Shows one value through the format "{0}", as SetFormat would.</summary>
	public void SetValue(object value) { SetFormat("{0}", value); }

	public void UpdateDisplay()
	{
		if (_format != null)
			_text = Formatter(_format, uppercase);
	}

	public void UpdateFont()
	{
		UIFont activeFont = FontFor != null ? FontFor(fontStyle) : null;
		if (activeFont != null)
			font = activeFont;
	}
}
