/*
 * Holds the parts of one tab button. Setting Selected turns its glow and depressed background on
 * or off together, and Format writes its label text.
 */
using UnityEngine;

public class TabBar : MonoBehaviour
{
	public UISprite DepressedBackground;
	public UIImageButton Button;
	public string Key;
	[HideInInspector]
	public BoxCollider Collider;
	
	[SerializeField]
	private UISprite _glow;
	
	[SerializeField]
	private UILabel _label;
	
	public string Format
	{
		set 
		{
			_label.SetFormat(value);
		}
	}
	
	public bool Selected
	{
		set
		{
			_glow.gameObject.SetActive(value);
			DepressedBackground.gameObject.SetActive(value);
		}
	}
	
	protected virtual void Awake()
	{
		// Cached for callers; nothing in this class reads it.
		Collider = GetComponent<BoxCollider>();
	}
}
