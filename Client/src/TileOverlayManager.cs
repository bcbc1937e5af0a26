/*
 * Repaints every tile's overlay and outline when the selected unit or ability changes, or when a
 * caller passes a tile to highlight. UpdateTileOverlays first clears all tiles. An allied
 * selection with an ability, or any selection with an ability when AlwaysShowOverlays is set,
 * colors the valid target tiles and outlines the ability's range. Otherwise only the selected
 * unit's own tile is marked yellow.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TickShared;

public class TileOverlayManager : MonoBehaviour
{
    public bool AlwaysShowOverlays;

    protected virtual void Awake()
    {
        // This runs in Awake, so any value set in the inspector is overwritten.
        AlwaysShowOverlays = false;
    }

    protected virtual void Start()
    {
        GameModel.Instance.UIController.SelectedAbilityChanged += AbilityChanged;
        GameModel.Instance.UIController.SelectedUnitChanged += UnitChanged;
    }

    protected virtual void OnDestroy()
    {
        GameModel.Instance.UIController.SelectedAbilityChanged -= AbilityChanged;
        GameModel.Instance.UIController.SelectedUnitChanged -= UnitChanged;
    }
        
    private void AbilityChanged(Ability ability)
    {
        // A selection change passes null, which clears any highlighted tile.
        UpdateTileOverlays(null);
    }

    private void UnitChanged(Attributes attributes, AbilityController abilities)
    {
        UpdateTileOverlays(null);
    }

    public void UpdateTileOverlays(Tile highlightedTile)
    {
        if (Map.Instance == null)
        {
            return;
        }

        Attributes selectedAttributes = GameModel.Instance.UIController.SelectedAttributes;
        Ability selectedAbility = null;
        ICollection<Vector2i> abilityRangeTiles = null;
        if (selectedAttributes != null)
        {
            if (selectedAttributes.IsAllied() || this.AlwaysShowOverlays)
            {
                selectedAbility = GameModel.Instance.UIController.SelectedAbility;
                if (selectedAbility != null)
                {
                    // The tiles are copied into a set so the caster's tile can be added and
                    // UpdateOutline's many Contains checks are hash lookups.
                    abilityRangeTiles = new HashSet<Vector2i>(selectedAbility.PotentialTargetTiles);
                    // A MinRange below 1 puts the caster's own tile in range; for example,
                    // MinRange 0 adds TilePosition.
                    if (selectedAbility.MinRange < 1)
                    {
                        abilityRangeTiles.Add(selectedAttributes.TilePosition);
                    }
                }
            }
        }
        foreach (Tile tile in Map.Instance.AllTiles)
        {
            bool selected = tile == highlightedTile;
            Attributes unit = tile.OccupyingUnit;
            // Each tile is reset first so no highlight from the previous selection survives.
            tile.Overlay.DisableOverlay();
            tile.Outline.DisableOutline();

            if (selectedAbility != null)
            {
                if (selectedAbility.ValidTargetTiles.Contains(tile.Position))
                {
                    // Empty targets are red, or cyan for Fissure abilities. Allied occupants are
                    // green unless CanTargetToughTileEffect holds for the tile, and all other
                    // occupants are red.
                    if (unit == null)
                    {
                        if (selectedAbility.ClientStats.TargetResolution.ThisTargetFormation == AbilityTargetResolution.TargetFormation.Fissure)
                        {
                            tile.Overlay.SetOverlay(Color.cyan, selected);
                        }
                        else
                        {
                            tile.Overlay.SetOverlay(Color.red, selected);
                        }
                    } 
                    else if (unit.IsAllied() && !selectedAbility.CanTargetToughTileEffect(tile))
                    {
                        tile.Overlay.SetOverlay(Color.green, selected);
                    }
                    else
                    {
                        tile.Overlay.SetOverlay(Color.red, selected);
                    }
                }
                // Outlines are computed for every tile, not only valid targets, because they use
                // the range set rather than ValidTargetTiles.
                tile.Outline.UpdateOutline(tile.Position, abilityRangeTiles);
            }
            else if (selectedAttributes != null && selectedAttributes == unit)
            {
                tile.Overlay.SetOverlay(Color.yellow, selected);
            }
        }

    }
}
