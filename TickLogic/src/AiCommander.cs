/*
 * Runs the computer opponent for one player. Create wraps each of the controlled player's units in
 * an AiUnit, using per-name stats from AiDatabase. It also subscribes to respawns so that
 * respawned units are flagged until they are next chosen to act. Each ThinkCycle pass calls
 * SelectAction, which rebuilds one weighted-random candidate action per available unit. It then
 * sorts the slots by effectiveness and returns the first command whose ability still passes its
 * unit requirements. That command is wrapped as a UseAbility input and written to the game's
 * update queue. The public Predict* helpers turn ability and effect stats into health-fraction
 * estimates collected in an AiDamagePrediction.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JsonFx.Json;
using TickShared;


namespace TickLogic
{
    public class AiCommander
    {
        /// <summary>
        /// Stats name looked up when the database has no entry for a unit's own name.
        /// </summary>
        public const string kDefaultUnitStatsName = "DefaultAiUnitStats";

        /// <summary>
        /// Pairs one AiUnit with the action chosen for it in the current pass; a null BestAction
        /// means that slot offers nothing to perform.
        /// </summary>
        private class AiActionSlot
        {
            public AiUnit AiUnit;
            public AiAction BestAction;

            public AiActionSlot(AiUnit aiUnit)
            {
                AiUnit = aiUnit;
                BestAction = null;
            }
        }


        // references
        public Game Game;

        // instance vars
        private AiSetting _intelligence;
        private Player _controlledPlayer;
        private Team _enemyTeam;
        private Vector2i _mapCenter;
        /// <summary>
        /// Holds the same AiUnit instances as _aiUnits, but is re-sorted by action effectiveness on
        /// every ComputeBestActionsPerUnit call, while _aiUnits keeps creation order.
        /// </summary>
        private List<AiActionSlot> _aiActionSlots;
        private List<AiUnit> _aiUnits;
        public bool EnableIgnoreVulnerabilityOnRespawn;
        /// <summary>
        /// Controlled-player units that respawned and have not had an action selected since;
        /// HandleUnitRespawned keeps it free of duplicates.
        /// </summary>
        private List<Unit> _justRespawnedUnits;

        public List<Unit> SelfUnits { get { return _controlledPlayer.Units; } }
        public List<Unit> EnemyUnits { get { return _enemyTeam.Units; } }
        /// <summary>
        /// Each read wraps a fresh ThinkCycle with zero start delay, so reading it twice yields two
        /// independent loops.
        /// </summary>
        [System.Obsolete("Do not directly access ThinkCycle. Should call StartThinkCycle instead.")]
        public Game.RoutineData ThinkCycleRoutine { get { return new Game.RoutineData(ThinkCycle(0f)); } }
        public List<AiUnit> AiUnits { get { return _aiUnits; } }
        public Vector2i MapCenter { get { return _mapCenter; } }
        public Player ControlledPlayer { get { return _controlledPlayer; } }



        /// <summary>
        /// Leaves every field unset; Create is what makes an instance usable.
        /// </summary>
        public AiCommander()
        {
        }


        /// <summary>
        /// Order matters here: _controlledPlayer must be assigned before SelfUnits is read, and the
        /// slots are built from the finished _aiUnits list, so both lists share the same AiUnit
        /// objects.
        /// </summary>
        public static AiCommander Create(Game game, Player controlledPlayer, Team enemyTeam, AiSetting intelligence)
        {
            var commander = new AiCommander();
            commander.Game = game;

            commander._controlledPlayer = controlledPlayer;
            commander._enemyTeam = enemyTeam;

            commander._aiUnits = commander.SelfUnits.ConvertAll<AiUnit>(
                (Unit unit) => {
                     AiUnitStats stats = AiDatabase.Instance.AiStatsForUnit(unit.Name);
                    // If the default entry is also missing, AiUnit.Create receives null stats.
                    if(stats == null) {
                        stats = AiDatabase.Instance.AiStatsForUnit(kDefaultUnitStatsName);
                    }
                    return AiUnit.Create(unit.UnitIndex, commander, stats);
                });
            commander._intelligence = intelligence;

            // Integer halves of the map size; for example, a 15 by 10 map gives a center of (7,
            // 5).
            commander._mapCenter = new Vector2i(game.Map.Size.X / 2, game.Map.Size.Y / 2);

            commander._aiActionSlots = commander._aiUnits.ConvertAll(aiUnit => new AiActionSlot(aiUnit));
            commander._justRespawnedUnits = new List<Unit>();

            // The matching unsubscribe is in the finalizer.
            game.UnitRespawned += commander.HandleUnitRespawned;

            return commander;
        }

        /// <summary>
        /// SelectAction calls this when it picks a unit's action, which ends that unit's
        /// just-respawned status.
        /// </summary>
        public void UnitHasActed(Unit actedUnit)
        {
            if(IsJustRespawnedUnit(actedUnit)) {
                _justRespawnedUnits.Remove(actedUnit);
            }
        }

        public bool IsJustRespawnedUnit(Unit checkUnit)
        {
            return _justRespawnedUnits.IndexOf(checkUnit) >= 0;
        }

        /// <summary>
        /// Flags only units owned by the controlled player, and only once per unit until it acts.
        /// </summary>
        private void HandleUnitRespawned(Unit respawnedUnit)
        {
            if(respawnedUnit.PlayerId == _controlledPlayer.PlayerId && !IsJustRespawnedUnit(respawnedUnit)) {
                _justRespawnedUnits.Add(respawnedUnit);
            }
        }

        /// <summary>
        /// Sums only damage effects that land on targetTile itself, divides by the target's current
        /// health and caps the result at 1. For example, effects of 30 and 20 against 40 health
        /// give 50 / 40 = 1.25, which is reported as 1.0.
        /// </summary>
        public float PredictMainDamagePercentage(Ability sourceAbility, Unit sourceUnit, Unit targetUnit, Tile sourceTile, Tile targetTile)
        {
            float damageFraction = 0.0f;
            List<Pair<Tile, EffectStats>> effects = sourceAbility.DescendantEffectsToApply(sourceTile, targetTile);
            foreach(var pair in effects) {
                if(pair.First != targetTile || (pair.Second as DamageEffectStats) == null) {
                    continue;
                }
                damageFraction += Damage.Calculate(sourceUnit, (DamageEffectStats)pair.Second, targetUnit, new AttackingUnitDamageStats(sourceUnit));
            }
            return Mathf.Min(1.0f, damageFraction / (float)targetUnit.Health);
        }

        // Predicts the offensive damage based on the current game state. Will return null if the action will not use its effects.
        public AiDamagePrediction PredictCurrentStateOffensiveDamage(Ability sourceAbility, Unit sourceUnit, Tile targetTile)
        {
            // Returned with all totals at zero when the ability's target requirements do not pass.
            AiDamagePrediction prediction = new AiDamagePrediction();

            bool abilityActivates = sourceAbility.CheckTargetRequirements(targetTile.Position) == Targetability.TargetResult.Pass;
            if(abilityActivates) {
                List<Pair<Tile, EffectStats>> tileEffectPairs = sourceAbility.DescendantEffectsToApply(sourceUnit.Tile, targetTile);

                //sum damage estimate for this ability
                SumDamageFromEffectsList(prediction, sourceUnit, tileEffectPairs, null, null);

                // Adds landmine and weed damage that pushed units would take along their push
                // paths, then any landmine damage a detonate ability would trigger on the target.
                PredictDamageAlongPushPath(prediction, tileEffectPairs, sourceUnit, targetTile);

                PredictSpecializedAbilityDamage(prediction, sourceAbility, targetTile);

                // test for replacement
                if(WillReplaceEffect(tileEffectPairs)) {
                    return null;
                }

                // take into account the ability target adjacent tiles we first multiple by 0.3f so that we still prefer
                // straight directions and we avoid corners
                if(sourceAbility.Stats.TickObjectName == "weedability" || sourceAbility.Stats.TickObjectName == "creeperability") {
                    // Adds 0.3 for each unit of another player on a tile adjacent to the target;
                    // for example, two such units add 0.6.
                    int numEnemiesAdjacent = 0;
                    ITileAdapter centerTileAdapter = Game.Map.SharedTileAt(targetTile.Position);
                    var tilesToAffect = Game.Map.Shared.GetAdjacentTiles(centerTileAdapter);

                    int playerId = sourceUnit.PlayerId;
                    foreach(var t in tilesToAffect) {
                        Tile tileAtT = Game.Map.TileAt(t.Position);
                        Unit unit = tileAtT.OccupyingUnit;
                        if(unit != null && unit.PlayerId != playerId) {
                            numEnemiesAdjacent++;
                        }
                    }
                    prediction.EnemyDamage += 0.3f * numEnemiesAdjacent;
                }


                // Scores every pairing of a plant on the target tile with an effect the ability
                // applies. A destroy adds 0.001 and a toughness reduction adds 0.0001, so hitting
                // a plant scores above a prediction of all zeros.
                List<Effect> effects = targetTile.Effects.FindAll(
                    effect => effect is PlantEffect);
                foreach(var effect in effects) {
                    foreach(var pair in tileEffectPairs) {
                        var result = ((PlantEffect)effect).GetEffectOnToughTileEffect(pair.Second);
                        if(result == ToughTileEffect.EffectResultOnToughTileEffect.Destroy) {
                            prediction.EnemyDamage += 0.001f;
                        } else if(result == ToughTileEffect.EffectResultOnToughTileEffect.ReduceToughness) {
                            prediction.EnemyDamage += 0.0001f;
                        }
                    }
                }
            }

            return prediction;
        }

        /// <summary>
        /// Turns each (tile, effect) pair into a fraction of the affected unit's current health and
        /// accumulates it into output.
        /// </summary>
        private void SumDamageFromEffectsList(AiDamagePrediction output, Unit sourceUnit, List<Pair<Tile, EffectStats>> tileEffectPairs, List<Vector2i> futureOccupiedTiles, Unit futureOccupyingUnit)
        {
            foreach(var effectPair in tileEffectPairs) {
                Unit affectedUnit = effectPair.First.OccupyingUnit;
                // Lets a unit that will be on an empty tile later, such as one walking a path, be
                // hit by effects aimed at that tile.
                if(affectedUnit == null && futureOccupiedTiles != null && futureOccupiedTiles.Contains(effectPair.First.Position)) {
                    affectedUnit = futureOccupyingUnit;
                }
                if(affectedUnit == null) {
                    continue;
                }

                float currentHealthLost = 0f;
                if(effectPair.Second as DamageEffectStats != null) {
                    // Damage is capped at current health, so one effect contributes at most 1.0;
                    // for example, 25 damage against 20 health gives 20 / 20 = 1.0.
                    currentHealthLost = (Mathf.Min((float)Damage.Calculate(sourceUnit, (DamageEffectStats)effectPair.Second, affectedUnit, new AttackingUnitDamageStats(sourceUnit)), affectedUnit.Health)) / (float)affectedUnit.Health;

                    if(affectedUnit.PlayerId == _controlledPlayer.PlayerId) {
                        output.FriendlyDamage += currentHealthLost;
                    } else {
                        output.EnemyDamage += currentHealthLost;
                    }
                } else if(effectPair.Second as HealEffectStats != null) {
                    HealEffectStats heal = (HealEffectStats)effectPair.Second;
                    float currentHealthGained = (float)(affectedUnit.MaxHealth - affectedUnit.Health);
                    // Heals become a negative value: healing of 10 on a unit at 30 of 50 health is
                    // limited to the 20 missing, giving -10 / 30 = -0.33, and FriendlyHeals then
                    // gains +0.33.
                    currentHealthLost = -(Mathf.Min((float)heal.CalculateHealAmount(0), currentHealthGained) / (float)affectedUnit.Health);

                    if(affectedUnit.PlayerId == _controlledPlayer.PlayerId) {
                        output.FriendlyHeals -= currentHealthLost;
                    }
                }

                // Every affected unit gets an entry, including 0 for effects that neither damage
                // nor heal; heals on enemy units show up only here.
                if(output.DamagePerUnit.ContainsKey(affectedUnit)) {
                    output.DamagePerUnit[affectedUnit] += currentHealthLost;
                } else {
                    output.DamagePerUnit[affectedUnit] = currentHealthLost;
                }
            }
        }
        /// <summary>
        /// True as soon as any effect would stack onto an existing one with the same id. Effects
        /// with MaxInstances of 1 or more are checked on the occupying unit; the rest are checked
        /// on the tile.
        /// </summary>
        private bool WillReplaceEffect(List<Pair<Tile, EffectStats>> effects)
        {
            foreach(var pair in effects) {
                if(pair.Second.MaxInstances >= 1) {
                    if(pair.First.OccupyingUnit != null && pair.First.OccupyingUnit.HasEffectWithId(pair.Second.TickObjectName)) {
                        return true;
                    }
                } else {
                    if(pair.First.HasEffectWithId(pair.Second.TickObjectName)) {
                        return true;
                    }
                }
            }
            return false;
        }

        // Predicts any AoE damage from weeds at this position (weeds at the positions would be replaced)
        public void PredictDamageFromWeedsAtTile(AiDamagePrediction output, Unit movingUnit, Tile weedTile)
        {
            // The break adds the kill penalty once per tile, even if several weed or creeper
            // plants are present.
            List<Effect> effects = weedTile.Effects.FindAll(
                effect => effect is PlantEffect);
            foreach(var effect in effects) {
                if(effect.SourceAbility.Stats.TickObjectName == "weedability" || effect.SourceAbility.Stats.TickObjectName == "creeperability") {
                    output.FriendlyDamage += 9876.5f; // Kill the unit
                    break;
                }
            }
        }

        // Predicts the damage the path will take (ie. how many landmines will get hit, or weeds will get stepped over). Does not take into account replaced effects.
        public void PredictDamageOnPath(AiDamagePrediction output, Unit movingUnit, List<Vector2i> path)
        {
            // Stops at the first path position with no tile. Landmines are checked on every tile,
            // including the first, but weeds are skipped on index 0.
            for(int i = 0; i < path.Count; ++i) {
                Tile pathTile = Game.Map.TileAt(path[i]);
                if(pathTile == null) {
                    break;
                }

                List<Effect> landmineEffects = pathTile.Effects.FindAll(
                    effect => effect is LandmineEffect);
                foreach(var effect in landmineEffects) {
                    List<Pair<Tile, EffectStats>> tileEffectPairs = new List<Pair<Tile, EffectStats>>();
                    // Expands the mine's effects with the mine's source unit as attacker and the
                    // path tile as target. Passing the whole path as future positions lets the
                    // splash hit the moving unit anywhere along the path.
                    effect.Stats.EffectStatsToApply(tileEffectPairs, Game.Map, effect.Source, null, pathTile, true);
                    SumDamageFromEffectsList(output, effect.Source, tileEffectPairs, path, movingUnit);
                }

                // test for replacement
                if(i > 0) {
                    PredictDamageFromWeedsAtTile(output, movingUnit, pathTile);
                }
            }
        }

        /// <summary>
        /// Only detonate abilities add anything: each landmine on the target tile is scored as if
        /// it went off, credited to the mine's own source unit.
        /// </summary>
        public void PredictSpecializedAbilityDamage(AiDamagePrediction output, Ability sourceAbility, Tile targetTile)
        {
            if(sourceAbility as DetonateAbility != null) {
                var landmineEffects = targetTile.Effects.FindAll(effect => effect is LandmineEffect);
                foreach(var effect in landmineEffects) {
                    List<Pair<Tile, EffectStats>> tileEffectPairs = new List<Pair<Tile, EffectStats>>();
                    effect.Stats.EffectStatsToApply(tileEffectPairs, Game.Map, effect.Source, null, targetTile, true);
                    SumDamageFromEffectsList(output, effect.Source, tileEffectPairs, null, null);
                }
            }
        }

        public Unit GetUnit(int unitId)
        {
            return _controlledPlayer.GetUnit(unitId);
        }

        /// <summary>
        /// Starts the loop with the configured StartDelay, unlike the obsolete property.
        /// </summary>
        public void StartThinkCycle()
        {
            Game.StartCoroutine(ThinkCycle(AiDatabase.Instance.Config.StartDelay));
        }

        //picks a move with preference to the earlier moves
        public int WeightedPick(int count)
        {
            // Returns -1 when there is nothing to pick and 0 when there is one choice, without
            // using the weights or the random generator.
            if(count <= 0) {
                return -1;
            } else if(count == 1) {
                return 0;
            }
            // Chooses bucket i in proportion to ActionWeights; with weights [5, 3, 2], a pick of 6
            // passes 5, stops at the running sum 8 and gives i = 1.
            int sum = 0;
            _intelligence.ActionWeights.ForEach(weight => sum += (int)weight);
            int pick = Game.RandomRange(0, sum);
            int runningSum = 0;
            int i = 0;
            for(; i < _intelligence.ActionWeights.Count; ++i) {
                runningSum += (int)_intelligence.ActionWeights[i];
                if(pick < runningSum) {
                    break;
                }
            }

            //narrow search area based on i
            int start = 1;
            // Range holds four bounds, so buckets 0 to 2 map to slices: index 0, then [1, middle),
            // then [middle, count). For count 8, range is {0, 1, 3, 8}.
            int middle = Mathf.Min(start + Mathf.Max(1, count / 4), count);
            int max = Mathf.Min(middle + Mathf.Max(1, count), count);
            int[] range = new int[] { 0, start, middle, max };
            // Steps down past empty slices. For count 2, range is {0, 1, 2, 2}, so bucket 2 falls
            // back to bucket 1 and returns index 1.
            while(range[i] == range[i + 1] && i > 0) {
                --i;
            }
            return Game.RandomRange(range[i], range[i + 1]);
        }

        // returns null if there are no action left
        public UseAbility SelectAction()
        {
            // Slots are visited in the descending-effectiveness order that
            // ComputeBestActionsPerUnit leaves, so the strongest usable action wins; the result is
            // null if none qualifies.
            UseAbility selectedAction = null;
            ComputeBestActionsPerUnit();
            foreach(AiActionSlot aiActionSlot in _aiActionSlots) {
                AiAction bestAction = aiActionSlot.BestAction;
                AiUnit currentUnit = aiActionSlot.AiUnit;
                if(bestAction != null) {
                    if(currentUnit.IsAvailable &&
                       currentUnit.Unit.Abilities[bestAction.Command.AbilityIndex].CheckUnitRequirements() == Targetability.TargetResult.Pass) {
                        selectedAction = bestAction.Command;
                        aiActionSlot.BestAction = null; // this is to avoid selecting same action in next iteration
                        UnitHasActed(currentUnit.Unit);
                        break;
                    }
                }
            }
            return selectedAction;
        }

        /// <summary>
        /// Gives every available unit one randomly weighted candidate from its generated actions
        /// and clears the candidates of unavailable units.
        /// </summary>
        public void ComputeBestActionsPerUnit()
        {
            foreach(AiActionSlot aiActionSlot in _aiActionSlots) {
                if(aiActionSlot.AiUnit.IsAvailable == false) {
                    aiActionSlot.BestAction = null;
                    continue;
                }

                List<AiAction> actions = new List<AiAction>();
                aiActionSlot.AiUnit.GenerateActions(actions, null);

                int actionIndex = WeightedPick(actions.Count);
                if(actionIndex >= 0) {
                    aiActionSlot.BestAction = actions[actionIndex];
                }
            }
            // Sorts highest Effectiveness first, with a missing action counting as 0; List.Sort is
            // unstable, so the order among equal scores is not fixed.
            _aiActionSlots.Sort(
                (a,
                 b) => Comparer<float>.Default.Compare((b.BestAction != null ? b.BestAction.Effectiveness : 0f), (a.BestAction != null ? a.BestAction.Effectiveness : 0f)));
        }

        // take into account the push path
        public void PredictDamageAlongPushPath(AiDamagePrediction output, List<Pair<Tile, EffectStats>> effects, Unit sourceUnit, Tile targetTile)
        {
            // Does nothing when the target tile is empty, since there is no one to push.
            if(targetTile.OccupyingUnit == null) {
                return;
            }
            var movementEffects = effects.FindAll(
                pair =>
                    pair.Second is MovementEffectStats);
            foreach(var pair in movementEffects) {
                var movementEffect = (MovementEffectStats)pair.Second;
                var pushPath = movementEffect.GetPushPath(Game.Map, sourceUnit.Tile, targetTile, Vector2i.NegativeOne);
                // Movement that moves the caster charges the path to the source unit; otherwise it
                // is charged to the unit on the target tile.
                if(movementEffect.MoveSelf) {
                    PredictDamageOnPath(output, sourceUnit, pushPath);
                } else {
                    PredictDamageOnPath(output, targetTile.OccupyingUnit, pushPath);
                }
            }
        }

        private System.Collections.IEnumerator ThinkCycle(float startDelay)
        {
            // Wait a second before first turn
            yield return new WaitForSeconds(startDelay);

            // Counts only cycles that actually wrote an action, so idle cycles do not use up the
            // slower starting phase.
            int actionsDone = 0;
            while(Game.GameState != GameStateChange.State.Ended) {
                var action = SelectAction();
                // output
                if(action != null) {
                    IncomingGameUpdate newUpdate = new IncomingGameUpdate();
                    newUpdate.UseAbility = action;
                    newUpdate.type = IncomingGameUpdate.Type.UseAbility;

                    WrappedIncomingGameUpdate wrap = new WrappedIncomingGameUpdate();
                    wrap.MatchId = Game.MatchId;
                    wrap.PlayerId = _controlledPlayer.PlayerId;
                    wrap.Updates = new List<IncomingGameUpdate> { newUpdate };

                    // Each action is sent as a one-update batch tagged with this match and the
                    // controlled player's id.
                    Game.UpdateQueue.WriteInput(wrap);
                    actionsDone++;
                }
                // The delays are in milliseconds; for example, a roll of 300 becomes 0.3 s, and
                // during the first StartingMoves actions it is raised to at least 0.75 s with the
                // default config.
                float waitTime = Game.RandomRange((int)_intelligence.MinDelay, (int)_intelligence.MaxDelay) / 1000.0f;
                if(actionsDone < AiDatabase.Instance.Config.StartingMoves) {
                    waitTime = Mathf.Max(waitTime, AiDatabase.Instance.Config.StartingMinDelay / 1000.0f);
                }
                yield return new WaitForSeconds(waitTime);
            }
        }

        /// <summary>
        /// Removes the respawn handler added in Create.
        /// </summary>
        ~AiCommander()
        {
            Game.UnitRespawned -= HandleUnitRespawned;
        }
    }

    /// <summary>
    /// Totals are health fractions summed over units, so they can exceed 1. EnemyDamage also
    /// carries the small adjacency and plant bonuses, and FriendlyHeals is positive while heal
    /// entries in DamagePerUnit are negative.
    /// </summary>
    public class AiDamagePrediction
    {
        public float EnemyDamage;
        public float FriendlyDamage;
        public float FriendlyHeals;
        public Dictionary<Unit, float> DamagePerUnit;

        public AiDamagePrediction()
        {
            DamagePerUnit = new Dictionary<Unit, float>();
        }
    }

    /// <summary>
    /// Tuning values with their defaults; StartDelay is in seconds, while StartingMinDelay is in
    /// milliseconds.
    /// </summary>
    [System.Serializable]
    public class AiConfig
    {
        public float DistanceFromCenterWeight = -5f;
        public float PathingDamageWeight = 3f;
        public float StartDelay = 1.0f;
        public float TileValueWeight = 1f;
        public float PathingTurnWeight = -0.01f;
        public int StartingMinDelay = 750; // in milliseconds
        public int StartingMoves = 6;
    }
}
