/*
 * Turns touches on the 3D tile grid into army management actions. A press raycasts for a tile,
 * plays a sound and selects the unit on it. Moving past dragStartThreshold pixels hands the drag
 * to the inventory manager, and release ends it. The three handlers share touchedTile, which Began
 * sets and Ended clears.
 */
using UnityEngine;

[RequireComponent(typeof(GestureManager))]
public class ArmyManagementControl : MonoBehaviour {
	private Camera thisCamera;
	private GestureManager gestureManager;
	private DragGesture dragGesture;
	private TwoFingerGesture twoFingerGesture;
	private InventoryItem draggedItem;
	private Tile touchedTile;

	[SerializeField] private float dragStartThreshold = 10f;

	private void Start() {
		thisCamera = Camera.main;
		gestureManager = GetComponent<GestureManager>();
		dragGesture = new DragGesture();
		dragGesture.Began += HandleDragBegan;
		dragGesture.Moved += HandleDragMoved;
		dragGesture.Ended += HandleDragEnded;
		// Zero wait and move thresholds make Began fire at the first touch. The real drag distance
		// is checked against dragStartThreshold in HandleDragMoved.
		dragGesture.WaitTime = 0f;
		dragGesture.MoveThreshold = 0f;
		gestureManager.AddGesture(dragGesture);
	}

	private void HandleDragEnded(TouchInstance touch) {
		if (touchedTile != null) {
			AudioManager.PlaySound("Audio/UI/sfx_ui_button_rel");
		}
		// This is called on every release, even when the press hit no tile.
		ArmyManagementInventoryManager.Instance.EndDragInteraction();
		touchedTile = null;
	}

	private void HandleDragMoved(TouchInstance touch) {
		// This runs on every Moved event while a tile is held and the finger is over 10 pixels
		// from the start, not just the first one.
		if ((touchedTile != null) && touch.Finger.DistanceFromStart > dragStartThreshold) {
			ArmyManagementInventoryManager.Instance.StartDragInteractionFrom3D(touchedTile);
		}
	}

	private void HandleDragBegan(TouchInstance touch) {
		touchedTile = null;
		Vector2 touchPos = touch.Finger.Position;
		Ray ray = thisCamera.ScreenPointToRay(touchPos);
		Tile tile;
		if (TileGrid.Instance.RaycastTileGrid(ray, out tile) && tile != null) {
			AudioManager.PlaySound("Audio/UI/sfx_ui_button_press");
			Unit unit = TileGrid.Instance.GetUnitAtTile(tile);
			touchedTile = tile;
			if (unit != null) {
				ArmyManagementInventoryManager.Instance.SelectedUnit = unit;
			}
		}
	}
}
