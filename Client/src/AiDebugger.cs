/*
 * Draws a colored overlay on each tile that the selected AI unit considered moving to, and on its
 * current tile, showing one of four AI scores picked by the serialized mode. A selection change
 * clears the overlays and redraws them for the new unit. A map change redraws them for the unit
 * already on display. Colors run from blue through green to red across the range of the computed
 * scores, and a toast shows the mode with its min and max.
 */
using System.Collections.Generic;
using UnityEngine;
using static UI;

using TickLogic;
using TickShared;

public class AiDebugger : MonoBehaviour
{
    /// <summary>
    /// Picks which AiUnit scoring method ShowOverlaysForUnit calls for each tile; TileValue is the
    /// default.
    /// </summary>
    enum Mode
    {
        OffensiveValue,
        Vulnerability,
        TerrainValue,
        TileValue
    }

    [SerializeField]
    Mode _mode = Mode.TileValue;

    [SerializeField]
    AiUnitStats _currentAiUnitStats;

    List<TileOverlay> _overlays;
    /// <summary>
    /// The unit whose overlays are drawn; it is null when nothing is shown, and then
    /// HandleMapChanged does nothing.
    /// </summary>
    Attributes _displayedUnit;

    protected virtual void Awake()
    {
        _overlays = new List<TileOverlay>();
    }

    protected virtual void Start()
    {
        // Handlers added here are removed in OnDestroy, and both methods need the GameModel and
        // Map instances to exist.
        GameModel.Instance.UIController.SelectedUnitChanged += HandleSelectedUnitChanged;
        Map.Instance.MapChanged += HandleMapChanged;
        _config = AiDatabase.Instance.Config;
    }

    void HandleMapChanged()
    {
        if (_displayedUnit != null)
        {
            ClearOverlays();
            ShowOverlaysForUnit(_displayedUnit);
        }
    }

    protected virtual void OnDestroy()
    {
        GameModel.Instance.UIController.SelectedUnitChanged -= HandleSelectedUnitChanged;
        Map.Instance.MapChanged -= HandleMapChanged;
    }

    [SerializeField]
    AiConfig _config;

    void HandleSelectedUnitChanged (Attributes attributes, AbilityController abilities)
    {
        // Reset before drawing, so a deselection or a unit that ShowOverlaysForUnit rejects leaves
        // no stale unit or stats behind.
        _displayedUnit = null;
        _currentAiUnitStats = null;

        // clear last obstruction overlays
        ClearOverlays();

        if (attributes == null)
        {
            return;
        }

        ShowOverlaysForUnit(attributes);
   }

    void ClearOverlays()
    {
        _overlays.ForEach(obj => Destroy(obj.gameObject));
        _overlays.Clear();
    }

    private void ShowOverlaysForUnit(Attributes attributes)
    {
        if (GameModel.Instance.LocalGame == null)
        {
            return;
        }

        TickLogic.Player player = GameModel.Instance.LocalGame.GetPlayer(attributes.PlayerId);

        if (player.AiCommander == null)
        {
            return;
        }

        // Only units driven by this player's local AI commander are found; any other unit leaves
        // no overlays.
        var aiUnit = player.AiCommander.AiUnits.Find(candidate => candidate.Unit.UnitId == attributes.UnitId);

        if (aiUnit == null)
        {
            // Not on current device
            return;
        }

        _displayedUnit = attributes;
        _currentAiUnitStats = aiUnit.Stats;

        // Both bounds start at 0, so the color range always includes zero: scores 2 and 4 give min
        // 0 and max 4, and 2 then maps to green.
        float minValue = 0f;
        float maxValue = 0f;

        var unit = aiUnit.Unit;
        // For a just-respawned unit, the tile value is computed with vulnerability ignored.
        bool ignoreVulnerability = player.AiCommander.IsJustRespawnedUnit(unit);
        var tiles = aiUnit.ConsideredMoveTiles;
        tiles.Add(attributes.TilePosition);

        var valueWithPosition = tiles.ConvertAll(position =>
        {
            float value = 0f;
            switch (_mode)
            {
                case Mode.OffensiveValue:
                    value = aiUnit.ComputeOffenseAtTile(unit.Game.Map.TileAt(position));
                    break;
                case Mode.Vulnerability:
                    value = aiUnit.ComputeVulnerabilityAtTile(unit.Game.Map.TileAt(position));
                    break;
                case Mode.TerrainValue:
                    value = aiUnit.ComputeTerrainValue(unit.Game.Map.TileAt(position));
                    break;
                case Mode.TileValue:
                    value = aiUnit.ComputeTileValue(unit.Game.Map.TileAt(position), ignoreVulnerability );
                    break;
            }

            minValue = Mathf.Min(minValue, value);
            maxValue = Mathf.Max(maxValue, value);

            return new Pair<Vector2i, float>(position, value);
        });

        foreach (var pair in valueWithPosition)
        {
            var tile = Map.Instance.TileAt(pair.First);
            // The tile's own overlay is disabled so that the debug overlay, placed 0.02 above the
            // tile, is the one seen.
            tile.Overlay.DisableOverlay();

            var go = Instantiate(Resources.Load("UI/TileOverlay")) as GameObject;
            go.transform.parent = tile.transform;
            go.transform.localPosition = new Vector3(0f, 0.02f, 0f);
            var overlay = go.GetComponent<TileOverlay>();
            overlay.SetOverlay(InterpolateColor(pair.Second, minValue, maxValue), false);
            _overlays.Add(overlay);
        }

        ToastManager.ShowMessage(string.Empty, "{0} Min:{1} Max:{2}", _mode.ToString(), minValue, maxValue);
    }

    /// <summary>
    /// Maps the value to t from 0 to 1; t below 0.5 blends blue to green and t above blends green
    /// to red, so t 0.25 gives (0, 0.5, 0.5, 1). Equal bounds return plain blue and avoid a
    /// division by zero.
    /// </summary>
    private Vector4 InterpolateColor(float value, float minValue, float maxValue)
    {
        var blue = new Vector4(0f, 0f, 1f, 1f);
        var green = new Vector4(0f, 1f, 0f, 1f);
        var red = new Vector4(1f, 0f, 0f, 1f);

        if (maxValue == minValue)
        {
            return blue;
        }

        var t = Mathf.Clamp01((value - minValue) / (maxValue - minValue));
        return (t < 0.5f) ? Vector4.Lerp(blue, green, t * 2f) : Vector4.Lerp(green, red, (t - 0.5f) * 2f);
    }
}
