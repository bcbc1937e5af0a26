/*
 * Shows up to four ability icons for a unit and reacts when the player clicks one. ChangeToUnit
 * fills the icon slots from the unit's ability list, or hides all icons and highlights when the
 * unit is null. Start routes every icon's click to a handler that finds the clicked slot's index.
 * A click lights that slot's highlight, stamps highlightStartTime, passes the ability to
 * ArmyManagement and, when playsAnimations is set, plays an animation on the selected unit's tile.
 * Update then fades the highlight out. The sprites and highlights arrays are read by the same
 * index.
 */
using UnityEngine;

public class AbilityGrid : MonoBehaviour {

	[SerializeField] private bool playsAnimations;
	
	private const float highlightFadeDelay = 1.0f;
	private const float highlightFadeDuration = 1.0f;
	
	private Unit currentUnit;
	private float highlightStartTime;
	
	[SerializeField] private UISprite[] sprites = new UISprite[4];
	[SerializeField] private UISprite[] highlights = new UISprite[4];
	
	public void ChangeToUnit(Unit unit) {
		currentUnit = unit;
		if (unit == null) {
			DisableSprites();
		} else {
			UpdateSprites(unit);
		}
	}
	
	void Update() {
		foreach (UISprite h in highlights) {
			if (h.enabled) {
				// All highlights share one start time. After a 1 s delay, alpha falls linearly
				// over 1 s: at 1.5 s elapsed it is 0.5, and at 2 s it reaches 0 and the highlight
				// is disabled.
				float elapsedTime = Time.time - highlightStartTime;
				if (elapsedTime > highlightFadeDelay) {
					float alphaVal = 1.0f - (elapsedTime - highlightFadeDelay)/highlightFadeDuration;
					h.alpha = alphaVal;
					if (h.alpha <= 0) {
						h.enabled = false;
					}
				}
			}
		}
	}
	
	private void UpdateSprites(Unit unit) {
		int i;
		// Fills only as many slots as there are both abilities and sprites. With 2 abilities and 4
		// slots, slots 0 and 1 get icons and the next loop hides slots 2 and 3.
		for (i = 0; i < Mathf.Min(unit.ClientStats.Abilities.Count, sprites.Length); ++i) {
			TickShared.ClientAbilityStats ability = unit.ClientStats.Abilities[i];
			sprites[i].spriteName = ability.IconName;
			sprites[i].gameObject.SetActive(true);
		}
		for (; i < sprites.Length; ++i) {
			sprites[i].gameObject.SetActive(false);
		}
	}
	
	private void DisableSprites() {
		foreach (UISprite sprite in sprites) {
			sprite.gameObject.SetActive(false);
		}
		foreach (UISprite sprite in highlights) {
			sprite.enabled = false;
		}	
	}
	
	void Start() {
		foreach (UISprite sprite in sprites) {
			UIEventListener.Get(sprite.gameObject).onClick += HandleSpriteClicked;
		}
	}
	
	private void HandleSpriteClicked(GameObject clickedObject) {
		for (int i = 0; i < sprites.Length; ++i) {
			if (sprites[i].gameObject == clickedObject) {
				// Calls the int overload with the matched slot index.
				HandleSpriteClicked(i);
			}
		}
	}
	
	private void HandleSpriteClicked(int index) {
		// Switches every highlight off first so that only the clicked one shows, reset to full
		// alpha.
		foreach (UISprite sprite in highlights) {
			sprite.enabled = false;
		}
		highlights[index].alpha = 1.0f;
		highlights[index].enabled = true;
		highlightStartTime = Time.time;
		
		// Reads the ability at the same index that UpdateSprites used to fill this icon, so
		// currentUnit must be set.
		TickShared.ClientAbilityStats ability = currentUnit.ClientStats.Abilities[index];
		ArmyManagement.Instance.RaiseAbilityClicked(ability);
		
		
		if (!playsAnimations) { return; }
		Unit unit = ArmyManagementInventoryManager.Instance.SelectedUnit;
		// The unit's position in TileGrid.Units is used as an index into Tiles, so the two lists
		// are read as parallel. -1 means the unit is not on the grid, and no animation plays.
		int unitIndex = TileGrid.Instance.Units.IndexOf(unit);
		if (unitIndex != -1) {
			Attributes occupyingUnit = TileGrid.Instance.Tiles[unitIndex].OccupyingUnit;
			AnimationController animController = occupyingUnit.GetComponent<AnimationController>();
			// Slot index picks the animation: 0 run, 1 atk, 2 util, 3 main.
			switch (index) {
			case 0:
				animController.PlayAnimation(AnimationController.AnimationType.run);
				break;
			case 1:
				animController.PlayAnimation(AnimationController.AnimationType.atk);
				break;
			case 2:
				animController.PlayAnimation(AnimationController.AnimationType.util);
				break;
			case 3:
				animController.PlayAnimation(AnimationController.AnimationType.main);
				break;
			default:
				Debug.LogError("Invalid sprite index");
				break;
			}
		}
	}
}
