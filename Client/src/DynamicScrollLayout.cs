/*
 * Resizes and repositions the parts of a scrollable list so they match this object's local scale,
 * which acts as the list's width and height. LateUpdate runs only when the scale has changed since
 * the last frame, and it also runs in the editor. Each time it moves the offset object to this
 * position and sets the panel clip size. It sets the container size with an inset, places the grid
 * at the top edge and fits its columns to the width, sizes the box collider, and puts the
 * scrollbar at the right edge.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DynamicScrollLayout : MonoBehaviour
{
	[SerializeField]
	private UIPanel _panel;
	[SerializeField]
	private UIGrid _grid;
	[SerializeField]
	private GameObject _offset;
	[SerializeField]
	private GameObject _collider;
	[SerializeField]
	private GameObject _scrollbar;
	[SerializeField]
	private GameObject _scrollbarBackground;
	[SerializeField]
	private GameObject _scrollbarForeground;
	[SerializeField]
	private float _scrollbarXOffset;
	[SerializeField]
	private float _scrollbarVerticalInset = 5.0f;
	[SerializeField]
	private UIContainer _container;
	[SerializeField]
	private Vector2 _containerInset;

	/// <summary>
	/// Scale last applied; it starts as Vector3.zero, so the first LateUpdate with any non-zero
	/// scale lays everything out.
	/// </summary>
	private Vector3 _scale;

	protected virtual void LateUpdate()
	{
		if (_scale != transform.localScale) 
		{
			_scale = transform.localScale;

			if (_offset != null) 
			{
				_offset.transform.localPosition = Vector3Utility.ModifyX(_offset.transform.localPosition, transform.localPosition.x);
				_offset.transform.localPosition = Vector3Utility.ModifyY(_offset.transform.localPosition, transform.localPosition.y);
			}

			if (_panel != null) 
			{
				_panel.clipRange = new Vector4(_panel.clipRange.x, _panel.clipRange.y, transform.localScale.x, transform.localScale.y);
			}

			if (_container != null) 
			{
				// The inset is taken off both sides; for example, a width of 400 with an inset x
				// of 10 gives a container width of 380.
				_container.Size = new Vector2(transform.localScale.x - _containerInset.x * 2f, transform.localScale.y - _containerInset.y * 2f);
			}

			if (_grid != null) 
			{
				// Half the height puts the grid's origin at the top edge, because this layout
				// treats its own position as the centre.
				_grid.transform.localPosition = Vector3Utility.ModifyY(_grid.transform.localPosition, transform.localScale.y / 2);

				if (_grid.maxPerLine > 1) 
				{
					// For example, a width of 500 with cellWidth 120 gives floor(4.17) = 4
					// columns, and an x of -120*3/2 = -180 centres them. A width below cellWidth
					// gives 0, and from then on maxPerLine is no longer above 1, so later changes
					// take the single-column branch.
					int actualMaxPerLine = Mathf.FloorToInt(transform.localScale.x / _grid.cellWidth);
					_grid.maxPerLine = actualMaxPerLine;
					_grid.transform.localPosition = Vector3Utility.ModifyX(_grid.transform.localPosition, - _grid.cellWidth * (actualMaxPerLine - 1) / 2);
				} 
				else 
				{
					_grid.cellWidth = transform.localScale.x;
				}
			}

			if (_collider != null) 
			{
				BoxCollider collider = _collider.GetComponent<BoxCollider>();
				collider.size = Vector3Utility.ModifyX(collider.size, transform.localScale.x);
				collider.size = Vector3Utility.ModifyY(collider.size, transform.localScale.y);
			}

			if (_scrollbar != null) 
			{
				_scrollbar.transform.localPosition = Vector3Utility.ModifyX(_scrollbar.transform.localPosition, transform.localScale.x / 2 + _scrollbarXOffset);
				_scrollbar.transform.localPosition = Vector3Utility.ModifyY(_scrollbar.transform.localPosition, transform.localScale.y / 2 - _scrollbarVerticalInset);

				if (_scrollbarBackground != null) 
				{
					// Both bar heights lose the inset at the top and bottom; a height of 300 with
					// the default inset of 5 gives 290.
					_scrollbarBackground.transform.localScale = Vector3Utility.ModifyY(_scrollbarBackground.transform.localScale, transform.localScale.y - _scrollbarVerticalInset * 2);
				}
				if (_scrollbarForeground != null) 
				{
					_scrollbarForeground.transform.localScale = Vector3Utility.ModifyY(_scrollbarForeground.transform.localScale, transform.localScale.y - _scrollbarVerticalInset * 2);
				}
			}
		}
	}
}
