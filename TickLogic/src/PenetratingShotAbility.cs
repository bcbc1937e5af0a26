using System;

using TickShared;

namespace TickLogic
{
    /// <summary>
    /// PenetratingShotAbility extends and reuses the ProjectileAbility.  When determining the
    /// projectile direction, it checks for empty tiles and moves the distance away from the
    /// caster.  When it nolonger finds an empty tile, it looks for a unit and uses that as
    /// the projectile direction
    /// Ranges: must be 2 or more to function properly
    /// </summary>
	public class PenetratingShotAbility : ProjectileAbility
	{
	    protected override void GetTarget(out Unit targetUnit, out Tile targetTile)
	    {
            targetTile = null;
            if (_unit != null && _unit.Tile != null && _currentCommand != null)
            {
                Vector2i targetLocation = new Vector2i(_currentCommand.TargetLocation);
			    Vector2i unitVector = (targetLocation - _unit.TilePosition).Unitize;
			    
			    // Find a valid target tile at a distance.  The final distance should me the same as the unit and the 
			    // while loop is meant to catch the instance where the farthest is out of bounds and targets closer
			    // will be valid
			    for (int newDist = Stats.Targetability.Range; newDist > 0; newDist--)
			    {
				    targetTile = Game.Map.TileAt(_unit.TilePosition + (unitVector * newDist));
				    if (targetTile != null)
				    {
					    break;
				    }
			    }
            }
            
            // When no tile at any distance is valid or targetable, it falls back to the clicked
            // location.
            if (targetTile != null && _unit.CanTargetTile(targetTile, Stats.Targetability) == Targetability.TargetResult.Success)
            {
                targetUnit = targetTile.OccupyingUnit;
            }
		    else
		    {
                base.GetTarget(out targetUnit, out targetTile);
            }
	    }
	}
}
