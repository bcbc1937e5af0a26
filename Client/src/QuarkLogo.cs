/*
 * Holds two textures, one for tablets and one for mobiles, set in the inspector.
 */
using UnityEngine;

public class QuarkLogo : MonoBehaviour {
	[SerializeField]
	private Texture2D tabletTexture;
	[SerializeField]
	private Texture2D mobileTexture;

	protected virtual void Awake() {
	}
}
