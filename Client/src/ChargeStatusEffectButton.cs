/*
 * Status-effect button that shows one bar segment per charge of Effect. LayoutSprites adds or
 * removes child sprites so their count matches Effect.Charges. Each segment is stretched to the
 * container width divided by MaxCharges and placed side by side. When the button is at full target
 * alpha and every charge is filled, the charged panel turns on, a glint sweeps across and an
 * overlay fades in after it. Effect and _targetAlpha come from StatusEffectHudButton.
 */
using System.Collections;
using UnityEngine;
using TickShared;

public class ChargeStatusEffectButton : StatusEffectHudButton {

	public static ChargeStatusEffectButton CreateCharge(LogicEffect effect, GameObject parent) {
		GameObject prefab = Resources.Load(kPrefabPath) as GameObject;
		GameObject effectGo = NGUITools.AddChild(parent, prefab);
		ChargeStatusEffectButton buttonEffect = effectGo.GetComponent<ChargeStatusEffectButton>();
		return buttonEffect;
	}

	private const string kPrefabPath = "UI/StatusEffect/ChargeStatusEffectButton";
	private const string kChargeBarSpritePrefabPath = "UI/StatusEffect/ChargeBarSprite";

	private const string kNormalChargeSprite = "img_charge";
	private const string kLitChargeSprite = "img_charge_lit";

	private const float kGlintSeconds = 0.4f;
	private const float kOverlayFadeSeconds = 0.4f;

	[SerializeField] private GameObject _spriteParent;
	[SerializeField] private UISprite _chargedOverlay;
	[SerializeField] private UISprite _chargedGlint;
	[SerializeField] private UIPanel _chargedPanel;
	private UIContainer _container;
	private GameObject _spritePrefab;

	#region Unity Callbacks

	/// <summary>
	/// The charged panel starts off and is turned on only by FullChargeEffect.
	/// </summary>
	protected override void Awake() {
   		base.Awake();
		_container = _spriteParent.GetComponent<UIContainer>();
		_spritePrefab = Resources.Load(kChargeBarSpritePrefabPath) as GameObject;
		_chargedPanel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Segments are laid out before the base Start runs.
	/// </summary>
	protected override void Start() {
		LayoutSprites();
		base.Start();
	}

	protected virtual void Update() {
		LayoutSprites();
		FullChargeEffect();
	}

	#endregion

	private void FullChargeEffect() {
		// No change while the button is below full target alpha.
		if (_targetAlpha < 1.0f) {
			return;
		}
		// Comparing with the panel's active state makes the glint play only on the change to fully
		// charged.
		bool fullyCharged = Effect.Charges == Effect.MaxCharges;
		if (_chargedPanel.gameObject.activeSelf != fullyCharged) {
			if (fullyCharged) {
				Vector4 clipRange = _chargedPanel.clipRange;
				// clipRange z and w are the panel's width and height, so the glint crosses
				// diagonally; e.g. 100 by 40 runs from (-70, 28) to (70, -28).
				Vector2 offset = new Vector2(-0.7f * clipRange.z, 0.7f * clipRange.w);
				Vector3 startPos = offset;
				Vector3 endPos = -1.0f * offset;
				_chargedGlint.transform.localPosition = startPos;
				Hashtable tweenConfig = iTween.Hash("position", endPos, "islocal", true, "time", kGlintSeconds);
				iTween.MoveTo(_chargedGlint.gameObject, tweenConfig);
				// The overlay fade waits for the glint through the delay, so the two play one
				// after the other.
				Hashtable overlayConfig = iTween.Hash("alpha", 1.0f, "time", kOverlayFadeSeconds, "delay", kGlintSeconds, "oncomplete", "HandleGlintComplete");
				iTween.FadeTo(_chargedOverlay.gameObject, overlayConfig);
			}
			_chargedPanel.gameObject.SetActive(fullyCharged);
		}
	}

	private void HandleGlintComplete () {
		UnityEngine.Object.Destroy(_chargedGlint);
	}

	private void LayoutSprites () {
		// Don't update if we don't need to
		if (_spriteParent.transform.childCount == Effect.Charges) {
			return;
		}

		Transform parent = _spriteParent.transform;
		Vector2 size = _container.Size;
		// Segment width, e.g. container width 120 with 4 max charges gives 30.
		float scaleX = size.x / Effect.MaxCharges;

		// add more
		for (int i = parent.childCount; i < Effect.Charges; i++) {
			GameObject childIcon = NGUITools.AddChild(parent.gameObject, _spritePrefab);
			// Only x is stretched; the other axes keep the prefab's scale.
			childIcon.transform.localScale = _spritePrefab.transform.localScale.ModifyX(scaleX);
		}

		// remove children
		for (int i = parent.childCount; i > Effect.Charges; i--) {
			UnityEngine.Object.Destroy(parent.GetChild(parent.childCount - 1).gameObject);
		}

		// update sprites
		string sprite = Effect.Charges < Effect.MaxCharges ? kNormalChargeSprite : kLitChargeSprite;

		int j = 0;
		foreach (Transform trans in _spriteParent.transform) {
			// Segment j sits at j * width, e.g. 0, 30 and 60 for three charges.
			trans.localPosition = trans.localPosition.ModifyX(j * scaleX);
			trans.GetComponent<UISprite>().spriteName = sprite;
			j++;
		}
	}

}
