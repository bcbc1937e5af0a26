/*
 * Static helpers that gate what the player can do during a tutorial step by setting flags on every
 * unit, tile or ability of a unit. Each Limit or Restrict call has a matching Unlimit or
 * Unrestrict call that sets every flag back to true. Because a Limit call rewrites the whole
 * collection, a later call replaces the earlier limit rather than adding to it. Exclamation points
 * run as coroutines on each unit and hide that unit's UI for two seconds while the icon is shown.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class TutorialUtility
{
    /// <summary>
    /// Only the given unit stays selectable; every other unit returned by Units() is switched off.
    /// </summary>
    public static void LimitSelectabilityToUnit(Attributes unit)
    {
        var units = GameModel.Instance.Units();
        foreach (var attributes in units)
        {
            attributes.IsSelectable = (attributes == unit);
        }
    }
    
    public static void UnlimitSelectability()
    {
        var units = GameModel.Instance.Units();
        foreach (var attributes in units)
        {
            attributes.IsSelectable = true;
        }
    }

    /// <summary>
    /// Only the given tile can be targeted for movement, so the player can move to that one tile.
    /// </summary>
    public static void LimitMovementToTile(Tile targetTile)
    {
        var tiles = Map.Instance.AllTiles;
        foreach (var tile in tiles)
        {
            tile.IsTargetable = (tile == targetTile);
        }
    }

    public static void UnlimitMovement()
    {
        var tiles = Map.Instance.AllTiles;
        foreach (var tile in tiles)
        {
            tile.IsTargetable = true;
        }
    }

    /// <summary>
    /// Abilities whose index is not in the list become unselectable. For example, indices {1} on a
    /// three-ability unit leave only index 1 usable, and an empty list disables them all.
    /// </summary>
    public static void RestrictAbilities(Attributes unit, List<int> indices)
    {
        var abilityController = unit.GetComponent<AbilityController>();
        for (var i = 0; i < abilityController.Abilities.Length; i++)
        {
            abilityController.Abilities[i].Selectable = indices.Contains(i);
        }
    }

    public static void UnrestrictAbilities(Attributes unit)
    {
        var abilityController = unit.GetComponent<AbilityController>();
        foreach (var ability in abilityController.Abilities)
        {
            ability.Selectable = true;
        }
    }

    public static void ShowExclamationPoints(List<Attributes> units)
    {
        foreach (var unit in units)
        {
            // The coroutine runs on the unit itself, so it stops if that unit is disabled or
            // destroyed before the two seconds pass.
            unit.StartCoroutine(ShowExclamationPoint(unit));
        }
    }

    public static void ShowTutorialArrowForAbility(int index)
    {
        // The arrow is placed at the centre of the ability's HUD icon in UI coordinates, with z
        // set to zero.
        var rect = Coords.UiRectForWidget(BarHudPanel.IconAtIndex(index));
        var position = new Vector3(rect.center.x,
                                   rect.center.y,
                                   0);
        TutorialArrow.ShowAt2dPosition(position, -90, true);
    }
    
    // Private Methods

    private static IEnumerator ShowExclamationPoint(Attributes attributes)
    {
        // Show the item icon
        var effect = UIEffect.Create("exclamation_mark", attributes.gameObject, 0.25f);
        effect.CameraOffset = new Vector3(0, 0.75f, 0);
        // PixelOffset raises the icon 35 pixels above the point set by CameraOffset and takes its
        // depth from the anchor offset.
        effect.PixelOffset = new Vector3(0, 35,
                                         Coords.AnchorDepthOffsetToLocalUi(-0.4f));
        effect.transform.localScale = new Vector3(0.3f, 0.3f, 1);

        // Hide the UI
        UnitUIManager.Instance.UnitUIForUnit(attributes).ChangeUIVisibility(false, false, false);

        // Wait
        yield return new WaitForSeconds(2);

        // Dismiss the icon
        effect.Dismiss();

        // Show the UI
        UnitUIManager.Instance.UnitUIForUnit(attributes).ChangeUIVisibility(true, true, false);
    }
}
