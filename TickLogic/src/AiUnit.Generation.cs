/*
 * Builds the candidate actions for one AI-controlled unit and keeps them in one list sorted from
 * most to least effective. Ability actions come from the non-move abilities. Each is routed by
 * target type to the unit- or tile-targeting evaluators, and both of those funnel into
 * ConsiderAbilityAtTile. Move actions score each tile in movement range against the tile the unit
 * already stands on. Every accepted action goes through InsertByActionEffectiveness, so the output
 * list must arrive sorted that way; an empty list is fine. Only actions with a positive value are
 * added.
 */
using System;
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public partial class AiUnit
    {
        void GenerateAbilityActions(List<AiAction> outputList, ActionFilterDelegate shouldInclude)
        {
            Unit unit = Unit;
            // skip the movement ability, that's computed separately
            for (int i = 1; i < unit.Abilities.Length; ++i)
            {
                Ability ability = unit.Abilities[i];
                // UnitOnly abilities are scored both against units and against tiles, and TileOnly
                // abilities only against tiles. Any other target type yields no actions.
                if (ability.Stats.Targetability.ThisTargetType == Targetability.TargetType.UnitOnly)
                {
                    ComputeUnitTargetingAbilityValue(ability, outputList, shouldInclude);
                    ComputeTileTargetingAbilityValue(ability, outputList, shouldInclude);
                }
                else if (ability.Stats.Targetability.ThisTargetType == Targetability.TargetType.TileOnly)
                {
                    ComputeTileTargetingAbilityValue(ability, outputList, shouldInclude);
                }
            }
        }
        void GenerateMoveActions(List<AiAction> outputList)
        {
            Unit unit = Unit;
            int moveCost = unit.Abilities[kMoveAbilityIndex].Stats.EnergyCost;
            // This flag is computed once so the origin and every candidate tile are scored under
            // the same vulnerability rule.
            bool ignoreVulnerabilitiesDueToRespawn = _commander.EnableIgnoreVulnerabilityOnRespawn && _commander.IsJustRespawnedUnit(unit);
            // This is the value the unit keeps by not moving; a candidate tile has to beat it,
            // after path costs, to be worth a move.
            float originTileValue = ComputeTileValue(unit.Tile, ignoreVulnerabilitiesDueToRespawn);

            // subtract extra value for staying standing in weeds
            var weedPrediction = new AiDamagePrediction();
            _commander.PredictDamageFromWeedsAtTile(weedPrediction, unit, unit.Tile);
            originTileValue -= weedPrediction.FriendlyDamage;

            List<Vector2i> fullMoveRangeTiles = ConsideredMoveTiles;
            foreach (Vector2i candidateTile in fullMoveRangeTiles)
            {
                // The path is limited to the move ability's range and to movement-allowed tiles.
                // It feeds both the turn count and the path damage prediction.
                List<Vector2i> pathToTile = _commander.Game.Map.PathFinder.FindShortestPathScored(unit.TilePosition, candidateTile, unit.Abilities[kMoveAbilityIndex].Stats.Targetability.Range, Targetability.IsMovementAllowed);
                float pathDamageWeight = AiDatabase.Instance.Config.PathingDamageWeight;
                float totalPathValue = ComputePathValue(pathToTile, pathDamageWeight);

                Tile targetTile = _commander.Game.Map.TileAt(candidateTile);
                float candidateTileValue = ComputeTileValue(targetTile, ignoreVulnerabilitiesDueToRespawn); 
                    
                // This is the net gain of moving. For example, a candidate of 5 with a path of -1
                // against an origin of 3 gives 1, which is kept; a result of 0 or below is
                // dropped.
                float aiValue = candidateTileValue + totalPathValue - originTileValue;
                if (aiValue > 0)
                {
                    var action = new UseAbility();
                    action.AbilityIndex = kMoveAbilityIndex;
                    action.PlayerId = unit.PlayerId;
                    action.UnitId = unit.UnitIndex;
                    action.TargetLocation = candidateTile;
                    var aiAction = new AiAction(aiValue, moveCost, action);

                    InsertByActionEffectiveness(outputList, aiAction);
                }
            }
        }

        /// <summary>
        /// Adds PathingTurnWeight once for each change of direction, using NegativeOne as the
        /// marker for "no previous tile or direction yet". For (0,0),(1,0),(1,1), the second tile
        /// sets direction (1,0), and the third is not (2,0), so one turn is counted. Paths of two
        /// tiles or fewer give 0.
        /// </summary>
        float ComputeTurnValueOnPath(List<Vector2i> path)
        {
            float turnPenalty = AiDatabase.Instance.Config.PathingTurnWeight;

            float totalValue = 0f;
            Vector2i old = Vector2i.NegativeOne;
            Vector2i oldDir = Vector2i.NegativeOne;
            foreach (Vector2i tile in path)
            {
                if (old != Vector2i.NegativeOne)
                {
                    // A straight step lands exactly on the previous tile plus the previous
                    // direction; anything else counts as a turn.
                    if (oldDir != Vector2i.NegativeOne && tile != (old + oldDir))
                    {
                        totalValue += turnPenalty;
                    }
                    oldDir = tile - old;
                }
                old = tile;
            }

            return totalValue;
        }
        
        /// <summary>
        /// Keeps actions ordered from most to least effective, because the comparer compares b to a
        /// and so reverses the natural float order. BinarySearch gives a valid position only if the
        /// list is already sorted this way.
        /// </summary>
        void InsertByActionEffectiveness(List<AiAction> actions, AiAction action)
        {
            int index = actions.BinarySearch(action, new ComparisonDelegator<AiAction>((AiAction a, AiAction b) => { return Comparer<float>.Default.Compare(b.Effectiveness, a.Effectiveness); }));
            if (index < 0)
            {
                // A negative result is the complement of the index of the first less effective
                // entry, which is the insertion point. A non-negative result points at an entry of
                // equal effectiveness, and the new action goes in before it.
                index = ~index;
            }
            actions.Insert(index, action);
        }

        /// <summary>
        /// Scores one use of an ability on one tile, and inserts it only if the filter accepts it
        /// and its value is positive.
        /// </summary>
        void ConsiderAbilityAtTile(Unit unit, Ability ability, Tile targetTile, List<AiAction> outputList, ActionFilterDelegate shouldInclude)
        {
            AiDamagePrediction prediction = _commander.PredictCurrentStateOffensiveDamage(ability, unit, targetTile);
            // When no prediction is produced for this use, no action is created.
            if (prediction == null)
            {
                return;
            }

            // The value is the damage-based value plus the unit's configured bonus for this
            // ability index.
            float aiValue = ComputeBaseValueFromDamagePrediction(prediction) + _stats.GetAbilityBonus(ability.AbilityIndex);
            
            // A null filter accepts everything; otherwise the filter sees the predicted damage per
            // unit and can veto the action.
            if (shouldInclude == null || shouldInclude(unit, ability, prediction.DamagePerUnit))
            {
                if (aiValue > 0)
                {
                    var action = new UseAbility();
                    action.AbilityIndex = ability.AbilityIndex;
                    action.PlayerId = unit.PlayerId;
                    action.UnitId = unit.UnitId;
                    action.TargetLocation = targetTile.Position;
					var aiAction = new AiAction(aiValue, ability.Stats.EnergyCost, action );
                    InsertByActionEffectiveness(outputList, aiAction);
                }
            }
        }
    }
}
