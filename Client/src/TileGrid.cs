/*
 * Tracks which army unit stands on each tile of the formation grid, using Units as a list parallel
 * to Tiles so one index names both a tile and its unit slot. Placing a unit spawns its model on
 * the tile, records it, subscribes to its update and delete events and saves the slot through
 * Preferences; removal undoes each of these. Selection changes from the inventory manager
 * highlight the matching tile and formation slot, and RaycastTileGrid turns a ray into a tile.
 */
using UnityEngine;
using System.Collections.Generic;

public class TileGrid : MonoBehaviour {
	[SerializeField] private GameObject[] upgradeIconQuads;
	[SerializeField] private GameObject[] _tierIconQuads;
	[SerializeField] private Texture[] _tierIconAssets;
	
	public LayerMask TileLayer;
	public LayerMask UnitLayer;
	
	public static TileGrid Instance;
	public List<Tile> Tiles;
	public List<Unit> Units;
	
	private void Awake() {
		Instance = this;
		Units = new List<Unit>();
		// Units starts with one null per tile so any tile index is valid in it.
		for(int i = 0; i < Tiles.Count; i++) {
			Units.Add(null);
		}
	}

	private void Start() {
		ArmyManagementInventoryManager.Instance.SelectedUnitChanged += HandleSelectedUnitChanged;
		HighlightTile(null);
	}

	private void Update() {
		UpdateIcons();
	}

	private void UpdateIcons() {
		for(int i = 0; i < 6; i++) {
			Unit unit = Instance.GetUnitAtTile(i);

			if(unit != null) {
				upgradeIconQuads[i].SetActive(PricingUpgradeConf.CanSpecialize(unit.ClientStats));

				// Tier 1 maps to the first texture; tier 0 or a tier past the asset count gets no
				// texture.
				int index = unit.ClientStats.Tier - 1;
				bool isTierIconActive = index >= 0 && index < _tierIconAssets.Length;
				_tierIconQuads[i].SetActive(isTierIconActive);

				if(isTierIconActive) _tierIconQuads[i].renderer.material.mainTexture = _tierIconAssets[index];
			} else {
				upgradeIconQuads[i].SetActive(false);
				_tierIconQuads[i].SetActive(false);
			}

			upgradeIconQuads[i].SetActive(false);
			_tierIconQuads[i].SetActive(false);
		}
	}

	private void HandleSelectedUnitChanged(Unit unit) {
		Tile tileToHighlight = null;

		if(unit != null) {
			int highlightedUnitIndex = -1;
			// Units are matched by Index, not by reference; if several slots match, the last one
			// is used.
			foreach(Unit u in Units) {
				if(u != null && u.Index == unit.Index) {
					highlightedUnitIndex = Units.IndexOf(u);
				}
			}

			if(highlightedUnitIndex >= 0) {
				tileToHighlight = Tiles[highlightedUnitIndex];
			}
		}

		HighlightTile(tileToHighlight);
	}

	public void HighlightTile(Tile highlightTile) {
		int highlightTileIndex = -1;
		
		// Every overlay is cleared first; the index stays -1 when highlightTile is null or not in
		// Tiles, and that -1 goes to the formation diagram.
		for(int i = 0; i < Tiles.Count; i++) {
			Tiles[i].Overlay.DisableOverlay();
			
			if(Tiles[i] == highlightTile) {
				highlightTileIndex = i;
			}
		}
		
		if(highlightTile != null) {
			highlightTile.Overlay.SetOverlay(Color.yellow, true);
		}
		
		FormationDiagram.HighlightPositionIndex(highlightTileIndex);
	}
	
	public void PlaceUnitAtTile(Unit unit, Tile tile) {
		Attributes attributes = Attributes.Create(unit.ClientStats.PrefabId, unit.ClientStats);
		attributes.transform.position = tile.TileCenterWorldPosition;
		attributes.transform.forward = (Vector3.forward * -1f);
		tile.UpdateOccupyingUnit(attributes);
		
		int tileUnitIndex = Tiles.IndexOf(tile);
		Units[tileUnitIndex] = unit;
		// RemoveUnitFromTile removes these handlers again, so a remove-then-place keeps one
		// subscription each.
		unit.UnitUpdated += HandleUnitUpdated;
		unit.UnitDeleted += HandleUnitDeleted;
		
		Preferences.SetActiveArmyIndex(tileUnitIndex, unit.Index);
	}

	private void HandleUnitDeleted(Unit unit) {
		int index = Units.IndexOf(unit);
		if(index >= 0) {
			var tileForRemoval = Tiles[index];
			RemoveUnitFromTile(tileForRemoval);
		} else {
			Debug.LogError("Received deleted event for unit that's not on tile");
		}
	}

	private void HandleUnitUpdated(Unit unit) {
		int index = Units.IndexOf(unit);
		if(index >= 0) {
			var tile = Tiles[index];
			// Only a change of TickObjectName rebuilds the model; other updates keep the spawned
			// one.
			if(tile.OccupyingUnit.ClientStats.TickObjectName != unit.ClientStats.TickObjectName) {
				RemoveUnitFromTile(tile);
				PlaceUnitAtTile(unit, tile);
			}
		} else {
			Debug.LogError("Received updated event for unit that's not on tile");
		}
	}
	
	public Unit GetUnitAtTile(int tileIndex) {
		return Units[tileIndex];
	}
	
	/// <summary>
	/// A tile not in Tiles gives index -1, and List indexing then throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public Unit GetUnitAtTile(Tile tile) {
		int unitIndex = Tiles.IndexOf(tile);
		return Units[unitIndex];
	}
	
	public void RemoveUnitFromTile(Tile tile) {
		if(tile.OccupyingUnit == null) {
			return;
		}
		
		Destroy(tile.OccupyingUnit.gameObject);		
		tile.UpdateOccupyingUnit(null);
		
		int tileUnitIndex = Tiles.IndexOf(tile);
		if(tileUnitIndex >= 0) {
			Unit unit = Units[tileUnitIndex];
			Units[tileUnitIndex] = null;
			unit.UnitUpdated -= HandleUnitUpdated;
			unit.UnitDeleted -= HandleUnitDeleted;
			
			// -1 stores the slot as empty.
			Preferences.SetActiveArmyIndex(tileUnitIndex, -1);
		}
	}
	
	public Tile TileWithAttributes(Attributes unit) {
		foreach(Tile tile in Tiles) {
			if(tile.OccupyingUnit == unit) {
				return tile;
			}
		}
		
		return null;
	}
	
	public bool RaycastTileGrid(Ray ray, out Tile tile, bool includeUnitLayer = false) {
		tile = null;
		RaycastHit hit;
		bool success = true;

		// The unit layer is tried first, so a ray hitting a unit model picks that unit's tile; the
		// result is still true, with a null tile, when that model stands on no tile.
		if(includeUnitLayer && Physics.Raycast(ray, out hit, float.PositiveInfinity, Instance.UnitLayer)) {
			Attributes attributes = hit.collider.gameObject.GetComponent<Attributes>();
			tile = Instance.TileWithAttributes(attributes);
		}
		else if(Physics.Raycast (ray, out hit, float.PositiveInfinity, Instance.TileLayer)) {
			tile = hit.collider.GetComponent<Tile>();
		} else {
			success = false;
		}
		return success;
	}
}
