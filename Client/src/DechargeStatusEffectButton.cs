/*
 * Status-effect button that shows one dot per charge of Effect. Like the charge button,
 * LayoutSprites matches the child count to Effect.Charges. It then spaces the dots evenly across
 * the container, leaving room for MaxCharges dots. Dots keep the prefab's size, and the gaps
 * absorb the spare width.
 */
using UnityEngine;
using TickShared;

public class DechargeStatusEffectButton : StatusEffectHudButton {

	public static DechargeStatusEffectButton CreateDecharge(LogicEffect effect, GameObject parent) {
		GameObject prefab = Resources.Load(kPrefabPath) as GameObject;
		GameObject effectGo = NGUITools.AddChild(parent, prefab);
		DechargeStatusEffectButton buttonEffect = effectGo.GetComponent<DechargeStatusEffectButton>();
		return buttonEffect;
	}

	private const string kPrefabPath = "UI/StatusEffect/DechargeStatusEffectButton";
	private const string kDotSpritePrefabPath = "UI/StatusEffect/DotSprite";

	[SerializeField] private GameObject _spriteParent;

	private UIContainer _container;
	private GameObject _spritePrefab;

	#region Unity Callbacks

	/// <summary>
	/// Resolves the container and loads the dot prefab before Start lays out the sprites.
	/// </summary>
	protected override void Awake() {
   		base.Awake();
		_container = _spriteParent.GetComponent<UIContainer>();
		_spritePrefab = Resources.Load(kDotSpritePrefabPath) as GameObject;
	}

	protected override void Start() {
		LayoutSprites();
		base.Start();
	}

	protected virtual void Update() {
		LayoutSprites();
	}

	#endregion

	private void LayoutSprites () {
		// Don't update if we don't need to
		if (_spriteParent.transform.childCount == Effect.Charges) {
			return;
		}

		Transform parent = _spriteParent.transform;

		// add more
		for (int i = parent.childCount; i < Effect.Charges; i++) {
			GameObject childIcon = NGUITools.AddChild(parent.gameObject, _spritePrefab);
			// Dots keep the prefab's full scale, unlike the stretched charge segments.
			childIcon.transform.localScale = _spritePrefab.transform.localScale;
		}

		// remove children
		for (int i = parent.childCount; i > Effect.Charges; i--) {
			UnityEngine.Object.Destroy(parent.GetChild(parent.childCount - 1).gameObject);
		}

		Vector2 size = _container.Size;
		float spriteWidth = _spritePrefab.transform.localScale.x, gapWidth;
		// MaxCharges + 1 equal gaps share the spare width; e.g. width 100, dot 20 and 3 max
		// charges give a gap of 10.
		gapWidth = (size.x - Effect.MaxCharges * spriteWidth) / (Effect.MaxCharges + 1);
		int j = 0;
		foreach (Transform trans in _spriteParent.transform) {
			// Dot j is placed after j + 1 gaps; with the numbers above the positions are 10, 40
			// and 70.
			trans.localPosition = trans.localPosition.ModifyX(j * (gapWidth + spriteWidth) + gapWidth);
			j++;
		}
	}

}
