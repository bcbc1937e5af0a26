using System;
using System.Collections.Generic;

using TickShared;

namespace TickLogic
{
	/// <summary>
	/// Movement ability that uses the engines path finder to
	/// move a unit from a point to a another point.
	/// </summary>
	public class MoveAbility : Ability
	{
		public override List<Pair<Tile, EffectStats>> DescendantEffectsToApply(Tile sourceTile, Tile targetTile)
		{
			List<Pair<Tile, EffectStats>> result = new List<Pair<Tile, EffectStats>>();

			EffectStats effect = GameDatabase.Instance.SerializedDataWithName<EffectStats>(_stats.MovementEffectName);
			if (effect != null)
			{
				effect.EffectStatsToApply(result, Game.Map, _unit, sourceTile, targetTile, true);
			}

			return result;
		}
		
	    protected override void ExecuteStarted()
	    {
		    List<Vector2i> path = Game.Map.PathFinder.FindShortestPathScored(_unit.TilePosition, new Vector2i(_currentCommand.TargetLocation), Stats.Targetability.Range, Targetability.GetPathing(_stats.Targetability.ThisPathingDelegate));
		    
		    // A null or empty path finishes the command at once, so the ability never hangs in
		    // Started.
		    if (path != null && path.Count >= 1)
		    {   // If the path is null that means the tile isn't found which means its an out of bounds command
			    _movementEffect = (MovementEffect)Effect.CreateInstance(Game, _unit, this, _stats.MovementEffectName);
			    _movementEffect.MovementPath = path;   // Send the path the client, because we need the path for animation
			    // FinishCommand runs when the movement effect reports it is done, not here.
			    _movementEffect.MoveFinished += FinishCommand;
			    _movementEffect.Apply(_unit.Tile);
		    }
		    else
		    {
			    FinishCommand();
		    }
	    }

		protected override void EvaluateStartedStatus()
		{
			// This override leaves out the jump to Finished, because a move lasts over several
			// frames until MoveFinished.
			if (_status == AbilityStatus.Started)
			{
				ExecuteStarted();
			}
		}

		protected override void SetSerializedData(SerializedData serializedObject)
		{
			base.SetSerializedData(serializedObject);
			_stats = (MoveAbilityStats) serializedObject;
		}

	    private MovementEffect _movementEffect;
		private MoveAbilityStats _stats;
	}
}
