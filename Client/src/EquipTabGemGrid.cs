/*
 * Builds one page of gem slots laid out to fit a container whose localScale gives its width and
 * height. Create sizes the slot array from that container, places each slot centred horizontally
 * and stacked downward from the top, and Populate fills it row by row from a shared gem list. Slot
 * size depends on whether the UI is for mobile.
 */
using System.Collections.Generic;
using UnityEngine;

public class EquipTabGemGrid : MonoBehaviour
{
	public static float SlotSize = UI.IsForMobile ? 140f : 70f;
	private const string kPrefabPath = "UI/Overlays/UnitDetail/EquipTabGemGrid";
	private const float kGridPadding = 10f;
	/// <summary>
	/// Indexed [column, row].
	/// </summary>
	private EquipTabGemGridSlot[,] _slots;

	#pragma warning disable 109
	[SerializeField] private UIWidget _sizer;
	#pragma warning restore 109

	public EquipTabGemGridSlot[,] Slots {
		get {
			return _slots;
		}
	}

	private static float _gridSpacing {
		get {
			return SlotSize + kGridPadding;
		}
	}

	public static EquipTabGemGrid Create(UIWidget widgetContainer, GameObject parent)
	{
		GameObject prefab = Resources.Load(kPrefabPath) as GameObject;
		EquipTabGemGrid grid = NGUITools.AddChild(parent, prefab).GetComponent<EquipTabGemGrid>();
		
		int columns = Columns(widgetContainer);
		int rows = Rows(widgetContainer);
		// Columns and rows come from the same formulas Capacity uses, so the page count in
		// EquipTab matches what each page can hold.
		grid._slots = new EquipTabGemGridSlot[columns, rows];
	
		for (int column = 0; column < columns; column++) {
			for (int row = 0; row < rows; row++) {
				grid._slots[column, row] = EquipTabGemGridSlot.Create(grid.gameObject);
				grid._slots[column, row].transform.localPosition = grid.PositionForSlot(column, row);
			}
		}

		grid._sizer.transform.localScale = widgetContainer.transform.localScale;
		return grid;
	}

	public static int Capacity(UIWidget widgetContainer)
	{
		return Rows(widgetContainer) * Columns(widgetContainer);
	}

	/// <summary>
	/// Fills left to right, then top to bottom, removing each placed gem from the front of the list
	/// and stopping when the list is empty, so remaining gems carry over to the next page.
	/// </summary>
	public void Populate(LinkedList<TickApi.Gem> gems)
	{
		for (int row = 0; row < _slots.GetLength(1); row++) {
			for (int col = 0; col < _slots.GetLength(0); ++col) {
				EquipTabGemGridSlot slot = _slots[col, row];
				if (gems.Count == 0) {
					return;
				}
				EquipTabGemIcon gemIcon = EquipTabGemIcon.Create(gems.First.Value, EquipTab.GridPanel.gameObject);
				gemIcon.PlaceInSlot(slot, true, true);
				gems.RemoveFirst();
			}
		}
	}

	public EquipTabGemGridSlot SlotAtPosition(Vector2 position)
	{
		EquipTabGemGridSlot slot;
		EquipTabGemGridSlot[,] slots = Slots;
		for (int i = 0, iEnd = slots.GetLength(0); i < iEnd; i++) {
			for (int j = 0, jEnd = slots.GetLength(1); j < jEnd; ++j) {
				slot = slots[i, j];
				if (slot.CollisionCheck(position)) {
					return slot;
				}
			}
		}
		return null;
	}

	public void UnhighlightAll()
	{
		EquipTabGemGridSlot slot;
		EquipTabGemGridSlot[,] slots = Slots;
		for (int i = 0, iEnd = slots.GetLength(0); i < iEnd; i++) {
			for (int j = 0, jEnd = slots.GetLength(1); j < jEnd; ++j) {
				slot = slots[i, j];
				slot.Unhighlight();
			}
		}
	}

	private Vector2 PositionForSlot(int column, int row)
	{
		int columns = _slots.GetLength(0);
		// Centres the columns on x = 0; e.g. 7 columns with spacing 80 put column 0 at -240 and
		// column 6 at 240. Rows start half a slot below the top and step down by the spacing.
		float baseX = (columns - 1) / 2f;
		float x = (column - baseX) * _gridSpacing;
	
		float y = -SlotSize / 2;
		y -= row * _gridSpacing;

		return new Vector2(x, y);
	}

	private static int Columns(UIWidget widgetContainer)
	{
		float width = widgetContainer.transform.localScale.x;
		// Fits one slot, then one more per full spacing; e.g. width 600, slot 70 and spacing 80
		// give floor(530 / 80 + 1) = 7.
		return Mathf.FloorToInt((width - SlotSize) / _gridSpacing + 1);
	}

	private static int Rows(UIWidget widgetContainer)
	{
		float height = widgetContainer.transform.localScale.y;
		return Mathf.FloorToInt((height - SlotSize) / _gridSpacing + 1);
	}
}
