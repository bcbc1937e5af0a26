/*
 * Holds one store tab's parts. Setting Text writes the label in upper case, setting Selected shows
 * or hides the glow and the depressed background together, and Awake caches the collider.
 */
using UnityEngine;

public class StoreTabBar : MonoBehaviour {
	public UISprite DepressedBackground;
	public UIImageButton Button;
	public string Key;
	[HideInInspector] public BoxCollider Collider;

	[SerializeField] private UISprite _glow;
	[SerializeField] private UILabel _label;

	public string Text { set { _label.text = value.ToUpper(); } }
	public bool Selected { set { _glow.gameObject.SetActive(value); DepressedBackground.gameObject.SetActive(value); } }

	protected virtual void Awake() {
		Collider = GetComponent<BoxCollider>();
	}
}
