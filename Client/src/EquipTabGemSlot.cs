/*
 * Base for a UI slot that holds at most one gem icon, tests whether a screen point falls inside
 * its box, and turns a highlight sprite on or off. Subclasses extend SetGem and ReleaseGem, which
 * here only store or clear the held icon.
 */
using UnityEngine;

public abstract class EquipTabGemSlot : MonoBehaviour
{
	public float GemScale;

	protected EquipTabGemIcon _gemIcon = null;
	[SerializeField] private Transform _gemLocation = null;
	[SerializeField] private UISprite _highlightSprite = null;
	[SerializeField] private Vector2 _collisionSize = Vector2.zero;
	[SerializeField] private Vector2 _collisionCenter = Vector2.zero;

	public EquipTabGemIcon GemIcon
	{
		get
		{
			return _gemIcon;
		}
	}

	public Transform GemLocation
	{
		get
		{
			return _gemLocation;
		}
	}

	public virtual void SetGem(EquipTabGemIcon gemIcon, bool equip)
	{
		_gemIcon = gemIcon;
	}

	public virtual void ReleaseGem(bool unequip)
	{
		_gemIcon = null;
	}

	public virtual bool CollisionCheck(Vector2 position)
	{
		// Convert self position and collision information from screen space to UI space.
		Vector2 selfPosition = Coords.UiToLocalUi(transform.position);
		selfPosition = selfPosition + _collisionCenter;

		// Convert mouse position from screen space to UI space.
		Vector2 mousePositionUiSpace = Coords.UiToLocalUi(position) - selfPosition;

		// The box is centred on the slot position plus its offset, and the bounds are strict. With
		// size (40,20), an offset of (15,-5) hits, while (20,0) lies on the edge and misses.
		if (Mathf.Abs(mousePositionUiSpace.x) < _collisionSize.x/2 && Mathf.Abs(mousePositionUiSpace.y) < _collisionSize.y/2)
		{
			return true;
		}

		return false;
	}

	public void Highlight()
	{
		_highlightSprite.gameObject.SetActive(true);
	}

	public void Unhighlight()
	{
		_highlightSprite.gameObject.SetActive(false);
	}

	protected virtual void Awake()
	{
		_gemIcon = null;
	}
}
