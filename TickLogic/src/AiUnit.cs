/*
 * Holds the per-unit AI state and the scoring functions used by the action generators. Create
 * binds an instance to a commander, its stats and the map's bonus tiles. The live Unit is never
 * stored; it is looked up again by id on every access. GenerateActions fills a shared list with
 * ability actions and then move actions. Tile scoring combines terrain, offence from the tile and
 * vulnerability at it, and ComputeBaseValueFromDamagePrediction turns damage predictions into a
 * single value.
 */
using System;
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
	public partial class AiUnit
	{
        /// <summary>
        /// This is an optional veto for ability actions. It receives the acting unit, the ability
        /// and the predicted damage per affected unit, and returning false drops the action.
        /// </summary>
        public delegate bool ActionFilterDelegate(Unit unit, Ability Ability, Dictionary<Unit, float> resultingDamagePercent);
		/// <summary>
		/// The move ability sits at index 0, so the ability loops start at 1 and move scoring reads
		/// this slot directly.
		/// </summary>
		const int kMoveAbilityIndex = 0;

		AiCommander _commander = null;
		AiUnitStats _stats = null;
	    /// <summary>
	    /// Pairs of map positions and value bonuses, already mirrored for spawn index 0 by Create.
	    /// This is never null after Create.
	    /// </summary>
	    Pair<Vector2i, float>[] _mapBonusTiles = null;

        int _unitId;


        public AiUnitStats Stats
		{
			get { return _stats; }
		}
	    public bool IsAvailable
	    {
	        get 
	        {
                // Unit can be null because it is looked up by id, so the null check must come
                // before the other tests.
                return Unit != null && !Unit.IsDead && Unit.HasMinimumEnergyForAnAbility && !Unit.IsUsingAbility && !Unit.IsDisabled;
	        }
	    }

        public Unit Unit
	    {
            // Resolved through the commander on every call, so methods copy it into a local once
            // instead of repeating the lookup.
            get { return _commander.GetUnit(_unitId); }
	    }
        public List<Vector2i> ConsideredMoveTiles
        {
            get
            {
                // Returns every tile the move ability can reach under the movement rules,
                // recomputed on each access.
                return _commander.Game.Map.PathFinder.FindTilesInRange(Unit.TilePosition, Unit.Abilities[kMoveAbilityIndex].Stats.Targetability.Range, Targetability.IsMovementAllowed);
            }
        }

		public AiUnit()
		{
		}

        public static AiUnit Create(int unitId, AiCommander commander, AiUnitStats stats)
		{
			AiUnit aiUnit = new AiUnit();
			aiUnit._stats = stats;
            aiUnit._unitId = unitId;
			aiUnit._commander = commander;
	        // A missing entry for this map becomes an empty array, so the lookup in
	        // ComputeTerrainValue never sees null.
	        aiUnit._mapBonusTiles = stats.BonusTilesForMap(commander.Game.Map.Name);
	        if (aiUnit._mapBonusTiles == null)
	        {
	            aiUnit._mapBonusTiles = new Pair<Vector2i,float>[0];
	        }

            // For spawn index 0, each bonus position is mirrored through the map centre. For
            // example, (3,5) on a 20x20 map becomes (16,14).
            if (commander.ControlledPlayer.PlayerSpawnIndex == 0) 
            {
                aiUnit._mapBonusTiles = Array.ConvertAll(aiUnit._mapBonusTiles, pair=> new Pair<Vector2i, float>(commander.Game.Map.Size - Vector2i.One - pair.First, pair.Second));
            }
            return aiUnit;
		}

        /// <summary>
        /// Ability actions are generated before move actions, but both are inserted by
        /// effectiveness, so the final order depends only on that.
        /// </summary>
        public void GenerateActions(List<AiAction> outputList, ActionFilterDelegate shouldInclude)
		{
            GenerateAbilityActions(outputList, shouldInclude);
            GenerateMoveActions(outputList);
		}

		/// <summary>
		/// Terrain value plus offence from the tile, minus vulnerability unless it is ignored, with
		/// the total scaled by TileValueWeight.
		/// </summary>
		public float ComputeTileValue(Tile tile, bool ignoreVulnerability)
		{
			float tileValue = ComputeTerrainValue(tile);
            tileValue += ComputeOffenseAtTile(tile);
            if(!ignoreVulnerability)
            {
                tileValue -= ComputeVulnerabilityAtTile(tile);
            }
            return AiDatabase.Instance.Config.TileValueWeight * tileValue;
		}

		public float ComputePathValue(List<Vector2i> path, float pathDamageWeight)
        {
            // The turn count always contributes. Damage along the path is predicted only when its
            // weight is nonzero, which skips the prediction work otherwise.
            float totalPathValue = ComputeTurnValueOnPath(path);
            if (pathDamageWeight != 0f)
            {
                AiDamagePrediction prediction = new AiDamagePrediction();
                _commander.PredictDamageOnPath(prediction, Unit, path);
                totalPathValue += pathDamageWeight * ComputeBaseValueFromDamagePrediction(prediction);
            }
            
            return totalPathValue;
		}

        /// <summary>
        /// Sums the predicted main damage percentage over each live enemy's non-move abilities that
        /// could reach this unit on the given tile from the enemy's current tile. The sum is scaled
        /// by VulnerabilityWeight.
        /// </summary>
        public float ComputeVulnerabilityAtTile(Tile tile)
        {
            Unit unit = Unit;

            float totalValue = 0f;
            foreach (Unit enemyUnit in _commander.EnemyUnits)
            {
                if (enemyUnit.IsDead) continue;

                for (int j = 1; j < enemyUnit.Abilities.Length; ++j)
                {
                    Ability ability = enemyUnit.Abilities[j];
                    if (ability != null)
                    {
                        if (ability.Stats.Targetability.CheckTargetRequirements(enemyUnit.Tile, tile, enemyUnit, unit, _commander.Game.Map.Shared) == Targetability.TargetResult.Allowed)
                        {
                            totalValue += _commander.PredictMainDamagePercentage(ability, enemyUnit, unit, enemyUnit.Tile, tile);
                        }
                    }
                }
            }

            return _stats.VulnerabilityWeight * totalValue;
        }

        /// <summary>
        /// Works as the mirror of ComputeVulnerabilityAtTile: it uses this unit's non-move
        /// abilities, fired from the given tile, against each live enemy at its current tile.
        /// </summary>
        public float ComputeOffenseAtTile(Tile tile)
        {
            Unit unit = Unit;

            float totalValue = 0f;
            foreach (Unit enemyUnit in _commander.EnemyUnits)
            {
                if (enemyUnit.IsDead) continue;

                for (int j = 1; j < unit.Abilities.Length; ++j)
                {
                    Ability ability = unit.Abilities[j];
                    if (ability != null)
                    {
                        if (ability.Stats.Targetability.CheckTargetRequirements(tile, enemyUnit.Tile, unit, enemyUnit, _commander.Game.Map.Shared) == Targetability.TargetResult.Allowed)
                        {
                            totalValue += _commander.PredictMainDamagePercentage(ability, unit, enemyUnit, tile, enemyUnit.Tile);
                        }
                    }
                }
            }

            return totalValue * _stats.OffensiveValueWeight;                        
        }

        public float ComputeTerrainValue(Tile tile)
		{
            // The energy bonus applies only if the tile's effect names include exactly this
            // string.
            bool tileContainsEnergyBonus = (Array.IndexOf(tile.Stats.TileEffectNames, "spiriteffect") >= 0);
            float energyBonus = tileContainsEnergyBonus ? _stats.EnergyTileBonus : 0f;
			float elevationBonus = tile.Elevation * _stats.ElevationBonus;
            // This term is added as it is, so the sign of the configured weight decides whether
            // distance from the map centre raises or lowers the value.
            float centerDistancePenalty = AiDatabase.Instance.Config.DistanceFromCenterWeight * Vector2i.ManhattanDistance(_commander.MapCenter, tile.Position);

		    // The search is linear. If a position appears more than once, the first entry wins,
		    // and no match gives 0.
		    int mapPairIndex = Array.FindIndex(_mapBonusTiles, pair => pair.First == tile.Position);

            float mapTileBonus = mapPairIndex >= 0 ? _mapBonusTiles[mapPairIndex].Second : 0f;

			return mapTileBonus + energyBonus + elevationBonus + centerDistancePenalty;
		}

		/// <summary>
		/// Tries the ability against live enemies, other live allies and the unit itself, as its
		/// flags allow, and evaluates each allowed target at that unit's tile.
		/// </summary>
		public void ComputeUnitTargetingAbilityValue(Ability ability, List<AiAction> outputList, ActionFilterDelegate shouldInclude)
		{
            Unit unit = Unit;
			if (ability.Stats.Targetability.CanTargetEnemyUnit)
			{
				// consider candidate targets for ability effectiveness
				foreach (Unit enemyUnit in _commander.EnemyUnits)
				{
                    if (enemyUnit.IsDead) continue;
					if (ability.Stats.Targetability.CheckTargetRequirements(unit.Tile, enemyUnit.Tile, unit, enemyUnit, _commander.Game.Map.Shared) == Targetability.TargetResult.Allowed)
					{
                        ConsiderAbilityAtTile(unit, ability, enemyUnit.Tile, outputList, shouldInclude);
					}
				}
			}
			if (ability.Stats.Targetability.CanTargetAlliedUnit)
			{
				// consider candidate targets for ability effectiveness
				foreach (Unit friendlyUnit in _commander.SelfUnits)
				{
                    // The caster is skipped here because self-targeting is handled separately
                    // below.
                    if (friendlyUnit.IsDead || friendlyUnit == unit) continue;
					if (ability.Stats.Targetability.CheckTargetRequirements(unit.Tile, friendlyUnit.Tile, unit, friendlyUnit, _commander.Game.Map.Shared) == Targetability.TargetResult.Allowed)
					{
                        ConsiderAbilityAtTile(unit, ability, friendlyUnit.Tile, outputList, shouldInclude);
					}
				}
			}
			if (ability.Stats.Targetability.CanTargetSelf && (ability.Stats.Targetability.CheckTargetRequirements(unit.Tile, unit.Tile, unit, unit, _commander.Game.Map.Shared) == Targetability.TargetResult.Allowed))
			{
                ConsiderAbilityAtTile(unit, ability, unit.Tile, outputList, shouldInclude);
			}
		}

	    public void ComputeTileTargetingAbilityValue(Ability ability, List<AiAction> outputList, ActionFilterDelegate shouldInclude)
        {
            Unit unit = Unit;
            // Candidate tiles come from the path finder. Each one is still checked against the
            // full requirements, with the tile's occupying unit as the target.
            List<Vector2i> fullRangeTiles = _commander.Game.Map.PathFinder.FindPotentialTiles(unit.Tile, ability.Stats.Targetability);

            foreach (Vector2i fullRangeTile in fullRangeTiles)
            {
                Tile targetTile = _commander.Game.Map.TileAt(fullRangeTile);
                if (ability.Stats.Targetability.CheckTargetRequirements(unit.Tile, targetTile, unit, targetTile.OccupyingUnit, _commander.Game.Map.Shared) == Targetability.TargetResult.Allowed)
                {
                    ConsiderAbilityAtTile(unit, ability, targetTile, outputList, shouldInclude);
				}
			}
		}

        /// <summary>
        /// Enemy damage plus friendly heals, minus friendly damage unless the ignore-on-respawn
        /// option is on and this unit just respawned. For example, 0.5 enemy damage, 0.2 heals and
        /// 0.3 friendly damage give 0.4, or 0.7 when the friendly damage is ignored.
        /// </summary>
        public float ComputeBaseValueFromDamagePrediction(AiDamagePrediction prediction)
	    {
            float aiValue = prediction.EnemyDamage + prediction.FriendlyHeals;
	        if (!_commander.EnableIgnoreVulnerabilityOnRespawn || !_commander.IsJustRespawnedUnit(Unit))
	        {
                aiValue -= prediction.FriendlyDamage;
	        }
	        return aiValue;
	    }
	}
}
