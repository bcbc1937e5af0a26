/*
 * Holds an ability's targeting rules as public fields and checks casters and targets against them,
 * returning the first failing TargetResult or Success. The rules convert to and from
 * AbilityTargetResolution. Caster checks live in CheckUnitRequirements. Target checks go through
 * CheckTargetRequirements, which runs InRange, then a path search via SharedMap.PathFinder for the
 * Pathing formation, then CanTargetTile. GetPathing maps a PathingDelegate to the neighbour test
 * used by that path search and by the teleport and passable checks.
 */
using System;
using System.Collections.Generic;

namespace TickShared
{
    public class Targetability
    {
        /// <summary>
        /// UnitOnly and TileOnly share the values of Unit and Tile, so either name compares equal.
        /// </summary>
        public enum TargetType
        {
            Unit,
            Tile,
            UnitOnly = Unit,
            TileOnly = Tile
        }

        /// <summary>
        /// Box measures range as the larger of the x and y distances; the other formations use
        /// Manhattan distance, and Pathing also needs a path (see CheckTargetRequirements).
        /// </summary>
        public enum TargetFormation
        {
            Diamond,
            Line, // straight line along x or y axis
            Box, // square shaped, not a diagonal square
            Pathing,
        }

        //-----------------------------------------------------------
        // Filters adjacency checks for path finding
        //-----------------------------------------------------------
        public enum PathingDelegate
        {
            None,
            Movement,// avoids walls, HardToTraverseTileEffects, and avoids units
            Scurry,// only avoids walls and units
            Teleport,// only avoids walls, doesn't avoid units
            Charge,
            Passable,// only unit types that can pass through walls
        };

        /// <summary>
        /// Leaves every rule at its field default: unit targeting of enemies only, unlimited range
        /// (Range -1), Diamond formation and no pathing filter.
        /// </summary>
        public Targetability()
        {
        }

        //-----------------------------------------------------------
        // Convert from AbilityTargetResolution
        //-----------------------------------------------------------
        public Targetability(AbilityTargetResolution targeting)
        {
            CanTargetEmptyTile = targeting.CanTargetEmptyTile;
            CanTargetEnemyUnit = targeting.CanTargetEnemyUnit;
            CanTargetSelf = targeting.CanTargetSelf;
            CanTargetPlayerUnit = targeting.CanTargetPlayerUnit;
            CanTargetAlliedUnit = targeting.CanTargetAlliedUnit;
            CanTargetMaxHealth = targeting.CanTargetMaxHealth;
            CanTargetMaxEnergy = targeting.CanTargetMaxEnergy;
            AppliesDamageEffect = targeting.AppliesDamageEffect;
            // ToArray copies the lists, so later changes to the resolution's lists do not reach
            // this object.
            MustTargetEffects = targeting.MustTargetEffects.ToArray();
            NonTargetableEffects = targeting.NonTargetableEffects.ToArray();
            CanBeMaxHealth = targeting.CanBeMaxHealth;

            // These enum casts convert by underlying number, so the AbilityTargetResolution enums
            // must list their members in the same order as the ones here.
            ThisTargetType = (TargetType)targeting.ThisTargetType;
            ThisTargetFormation = (TargetFormation)targeting.ThisTargetFormation;
            ThisPathingDelegate = (PathingDelegate)targeting.ThisPathingDelegate;

            Range = targeting.Range;
            UseElevationRangeEffect = targeting.UseElevationRangeEffect;
            UseLineUnitBlockEffect = targeting.UseLineUnitBlockEffect;
            MinTargetEnergy = targeting.MinTargetEnergy;
            MinTargetHealth = targeting.MinTargetHeatlh;
            MinRange = (int)targeting.MinRange;
            MustTargetDispellableEffect = targeting.MustTargetDispellableEffect;
        }

        /// <summary>
        /// Any value without a case, including None, yields a test that accepts every neighbour.
        /// </summary>
        public static MapPathFinder.IsAdjacentDelegate GetPathing(PathingDelegate pathing)
        {
            switch (pathing)
            {
                case PathingDelegate.Movement:
                    return IsMovementAllowed;

                case PathingDelegate.Scurry:
                    return IsScurryAllowed;

                case PathingDelegate.Teleport:
                    return IsTeleportAllowed;

                case PathingDelegate.Charge:
                    return IsChargeAllowed;

                case PathingDelegate.Passable:
                    return IsPassable;
            }
            // default
            return (ITileAdapter currentTile, ITileAdapter adjacentTile, bool ignoreOccupied) =>
            {
                return true;
            };
        }

        /// <summary>
        /// Accepts a step only onto an orthogonal neighbour (Manhattan distance exactly 1) that is
        /// passable, empty unless ignoreOccupied is set, and at most one elevation level away: from
        /// elevation 3, elevation 4 passes and elevation 5 fails.
        /// </summary>
        public static bool IsMovementAllowed(ITileAdapter currentTile, ITileAdapter adjacentTile, bool ignoreOccupied = false)
        {
            bool passes = ignoreOccupied || adjacentTile.OccupyingSharedUnit == null;
            passes = passes && Math.Abs(adjacentTile.Elevation - currentTile.Elevation) < 2;
            passes = passes && Vector2i.ManhattanDistance(currentTile.Position, adjacentTile.Position) == 1;
            return passes && adjacentTile.IsPassable;
        }

        public static bool IsChargeAllowed(ITileAdapter currentTile, ITileAdapter adjacentTile, bool ignoreOccupied = false)
        {
            // ignoreOccupied also waives the plant check. Otherwise any plant effect on the
            // neighbour blocks the charge before the movement rules are applied.
            bool passes = ignoreOccupied || !adjacentTile.SharedEffects.Exists((obj) => obj.IsPlant);
            passes = passes && IsMovementAllowed(currentTile, adjacentTile, ignoreOccupied);
            return passes;
        }

        /// <summary>
        /// Unlike movement, there is no distance-of-one check, and an impassable neighbour is still
        /// accepted when it carries a plant effect.
        /// </summary>
        private static bool IsScurryAllowed(ITileAdapter currentTile, ITileAdapter adjacentTile, bool ignoreOccupied = false)
        {
            bool passes = ignoreOccupied || adjacentTile.OccupyingSharedUnit == null;
            passes = passes && Math.Abs(adjacentTile.Elevation - currentTile.Elevation) < 2;
            // check for passable or Plants only
            passes = passes && (adjacentTile.IsPassable || adjacentTile.SharedEffects.Exists((obj) => obj.IsPlant));
            return passes;
        }

        /// <summary>
        /// Elevation and distance are not checked. An empty passable tile succeeds at once. An
        /// empty impassable tile succeeds only if it holds a reserve-tile effect whose source
        /// player and unit match the unit standing on currentTile. An occupied tile fails unless
        /// ignoreOccupied is set.
        /// </summary>
        private static bool IsTeleportAllowed(ITileAdapter currentTile, ITileAdapter adjacentTile, bool ignoreOccupied = false)
        {
            bool passes = ignoreOccupied || adjacentTile.OccupyingSharedUnit == null;
            if (passes)
            {
                if (adjacentTile.IsPassable)
                {
                    return true;
                }
                // check for ReserveTile Effect
                List<IEffectAdapter> reservedEffects = adjacentTile.SharedEffects.FindAll((obj) => obj.IsReserveTileEffect);
                return reservedEffects.Exists((obj) => obj.SourcePlayerId == currentTile.OccupyingSharedUnit.PlayerId && obj.SourceUnitId == currentTile.OccupyingSharedUnit.UnitId);
            }
            return passes;
        }

        /// <summary>
        /// Ignores occupancy, elevation and distance; only the neighbour's own passability counts.
        /// </summary>
        private static bool IsPassable(ITileAdapter currentTile, ITileAdapter adjacentTile, bool ignoreOccupied = false)
        {
            return adjacentTile.IsPassable;
        }

        //-----------------------------------------------------------
        // Ability generic requirements check
        //-----------------------------------------------------------
        public TargetResult CheckUnitRequirements(IUnitAdapter unit, float energyCost, int abilityIndex)
        {
            // Checks run in a fixed order and the first failure wins: disabled, then the
            // per-ability flag, then energy, and last the caster's own full health when
            // CanBeMaxHealth is false.
            if (unit.IsDisabled)
            {
                return TargetResult.Disabled;
            }

            // An index outside AbilitiesEnabled skips this check. A disabled ability reports
            // Immobilized for index 0, Silenced for 2 or 3, and Disabled for any other index, such
            // as 1.
            if (abilityIndex >= 0 && abilityIndex < unit.AbilitiesEnabled.Length && !unit.AbilitiesEnabled[abilityIndex])
            {
                switch (abilityIndex)
                {
                    case 0:
                        return TargetResult.Immobilized;

                    case 2:
                    case 3:
                        return TargetResult.Silenced;
                }
                return TargetResult.Disabled;
            }

            // The comparison is strict, so energy exactly equal to the cost passes.
            if (unit.Energy < energyCost)
            {
                return TargetResult.NotEnoughEnergy;
            }
            if(!CanBeMaxHealth && unit.Health == unit.MaxHealth)
            {
                return TargetResult.CannotBeMaxHealth;
            }
            return TargetResult.Success;
        }

        //-----------------------------------------------------------
        // CheckTargetRequirements
        //-----------------------------------------------------------
        public TargetResult CheckTargetRequirements(ITileAdapter sourceTile, ITileAdapter targetTile, IUnitAdapter sourceUnit, IUnitAdapter targetUnit, SharedMap map)
        {
            // This public form refuses targets that are mid-move. The display form below passes
            // false and skips only that check.
            return CheckTargetRequirements(sourceTile, targetTile, sourceUnit, targetUnit, map, true);
        }
        public TargetResult CheckTargetRequirementsForDisplay(ITileAdapter sourceTile, ITileAdapter targetTile, IUnitAdapter sourceUnit, IUnitAdapter targetUnit, SharedMap map)
        {
            return CheckTargetRequirements(sourceTile, targetTile, sourceUnit, targetUnit, map, false);
        }


        /// <summary>
        /// A negative Range means unlimited and 0 means the caster's own tile only. Other ranges
        /// measure distance by formation, then apply separate rules for ranges above 1 and for
        /// range 1.
        /// </summary>
        public TargetResult InRange(Vector2i sourceLocation, int sourceElevation, Vector2i targetLocation, int targetElevation, SharedMap map)
        {
            int targetingRange = Range;
            if (targetingRange < 0)
            {
                return TargetResult.Success;
            }
            if(targetingRange == 0)
            {
                return sourceLocation == targetLocation ? TargetResult.Success : TargetResult.MustTargetSelf;
            }
            int distance;
            if (ThisTargetFormation == TargetFormation.Box)
            {
                // Chebyshev distance: an offset of (2, 1) gives 2 here, where Manhattan distance
                // gives 3.
                distance = Math.Max(Math.Abs(targetLocation.X - sourceLocation.X), Math.Abs(targetLocation.Y - sourceLocation.Y));
            }
            else
            {
                distance = Vector2i.ManhattanDistance(sourceLocation, targetLocation);
            }
            // Signed as source minus target; only its absolute value is used, in the range-1
            // branch.
            int elevationDiff = sourceElevation - targetElevation;
            // Only ranges above 1 get the elevation bonus, the MinRange check and the line rules,
            // so MinRange is never enforced for range 1.
            if (targetingRange > 1)
            {
                if (UseElevationRangeEffect)
                {
                    // Higher ground extends range and lower ground shrinks it. Range 3 from
                    // elevation 2 onto elevation 0 becomes 5, while the reverse becomes 1.
                    targetingRange += sourceElevation - targetElevation;
                }

                if (distance > targetingRange)
                {
                    return TargetResult.NotInRange;
                }

                // test for targetingMinRange
                if (distance < MinRange)
                {
                    return TargetResult.NotInRange;
                }
             
                // Line targets must share an x or a y with the source; a diagonal target fails as
                // NotInRange even when within distance.
                if (ThisTargetFormation == TargetFormation.Line)
                {
                    if(targetLocation == sourceLocation)
                    {
                        return TargetResult.Success;
                    }
                    Vector2i direction;
                    if (Vector2i.InLine(targetLocation, sourceLocation))
                    {
                        direction = (targetLocation - sourceLocation).Unitize;
                    }
                    else
                    {
                        // not inline
                        return TargetResult.NotInRange;
                    }

                    if (UseLineUnitBlockEffect)
                    {
                        Vector2i checkTile = sourceLocation + direction;
                        // Walks from the tile after the source up to, but not including, the
                        // target, so only units strictly between them block and the target's own
                        // unit never does.
                        while (checkTile != targetLocation)
                        {
                            if(map.Adapter.SharedUnitAt(checkTile) != null)
                            {
                                return TargetResult.UnitBlocking;
                            }
                            checkTile += direction;
                        }
                    }
                }

            }
            else // range is 1 or less ( 0 would have already exited)
            {
                // With Box formation a diagonal neighbour has distance 1 and passes here.
                if (distance > targetingRange)
                {
                    return TargetResult.NotInRange;
                }
                // range is 1, check elevation difference. Max elevation step is 1 for range 1 abilities.
                if (Math.Abs(elevationDiff) > 1)
                {
                    return TargetResult.NotInRange;
                }
            }
            return TargetResult.Success;
        }

        //-----------------------------------------------------------
        // Special Case
        //-----------------------------------------------------------
        public bool CanTargetToughTileEffect(ITileAdapter targetTile)
        {
            // CanTargetTile treats this as an early success that skips every later unit and effect
            // check, except for Teleport and Passable pathing.
            return AppliesDamageEffect && targetTile.SharedEffects.Exists((obj) => obj.IsToughTile);
        }

        //-----------------------------------------------------------
        // CanTargetTile
        // performs checks all between the SharedUnits, svoUnits and the tile
        //-----------------------------------------------------------
        public TargetResult CanTargetTile(IUnitAdapter sourceUnit, IUnitAdapter targetUnit, ITileAdapter targetTile, bool checkMoving = true)
        {
            // Checks run in a fixed order and most return at the first failure. The result
            // variable holds a fallback reason that later permission checks may overwrite; it is
            // returned only when nothing returned earlier.
            List<string> targetTileEffects = targetTile.EffectNames;
            List<string> targetUnitEffects = targetUnit != null ? targetUnit.EffectNames : null;

            // default result
            TargetResult result = TargetResult.CannotTarget;

            // A respawning tile is refused before anything else, including the tough-tile success
            // below.
            if (targetTileEffects.Contains(SharedMap.kRespawnEffectName))
            {
                return TargetResult.CannotTargetRespawn;
            }

            // Teleport and Passable abilities test the target tile directly against the caster's
            // tile with that delegate, without a path search, and never take the tough-tile
            // shortcut.
            if (ThisPathingDelegate == PathingDelegate.Teleport || ThisPathingDelegate == PathingDelegate.Passable)
            {
                MapPathFinder.IsAdjacentDelegate checkAdjacent = GetPathing(ThisPathingDelegate);
                if (!checkAdjacent(sourceUnit.SharedTileAdapter, targetTile, false))
                {
                    return TargetResult.NoPath;
                }
            }
            else if (CanTargetToughTileEffect(targetTile))
            {
                return TargetResult.Success;
            }

            bool tileTargeting = ThisTargetType == TargetType.Tile;
            // test for tile-targeting and empty tiles
            if (tileTargeting)
            {
                // check requirement that the tile has an effect that can be dispelled e.g Tank Mode
                if (MustTargetDispellableEffect && targetTile != null)
                {
                    if (!targetTile.SharedEffects.Exists((obj) => obj.Dispellable))
                    {
                        return TargetResult.MissingMustTargetEffect;
                    }
                }

                // test for targeting empty tiles
                if (CanTargetEmptyTile)
                {
                    // test for must effects (i.e Must Target Tank Mode)
                    if (MustTargetEffects != null && MustTargetEffects.Length > 0)
                    {
                        // Tile effects match by substring: a required name matches any tile effect
                        // name that contains it. The unit checks below need exact names.
                        if (targetTileEffects == null || !Array.Exists(MustTargetEffects, (string obj) => targetTileEffects.Exists((string str) => str.Contains(obj))))
                        {
                            return TargetResult.MissingMustTargetEffect;
                        }
                    }

                    // test for effects that CANNOT be targeted
                    if (NonTargetableEffects != null && NonTargetableEffects.Length > 0 && targetTileEffects != null && Array.Exists(NonTargetableEffects, (obj) => targetTileEffects.Exists((str) => str.Contains(obj))))
                    {
                        return TargetResult.HasNonTargetableEffect;
                    }
                    // empty tile has a unit on it
                    if (targetUnit == null)
                    {
                        return TargetResult.Success;
                    }
                    // A tile ability that may hit empty tiles but finds a unit keeps going, so
                    // later checks can still succeed. MustTargetEmpty is only the fallback, and
                    // the player and enemy checks can replace it.
                    result = TargetResult.MustTargetEmpty;
                }
            }

            if (!tileTargeting)
            {
                // check requirement that the tile has an effect that can be dispelled e.g Tank Mode, Sharpshooter Cling
                if (MustTargetDispellableEffect && targetUnit != null)
                {
                    if (!targetUnit.SharedEffects.Exists((obj) => obj.Dispellable))
                    {
                        return TargetResult.MissingMustTargetEffect;
                    }
                }

                // can't target Moving units in the middle of moving
                if (targetUnit != null)
                {
                    if (checkMoving && targetUnit.IsMoving)
                    {
                        return TargetResult.CannotTargetMoving;
                    }
                }

                // test for must effects (i.e Must Target Tank Mode)
                if (MustTargetEffects != null && MustTargetEffects.Length > 0)
                {
                    if (targetUnitEffects == null || !Array.Exists(MustTargetEffects, (string obj) => targetUnitEffects.Contains(obj)))
                    {
                        return TargetResult.MissingMustTargetEffect;
                    }
                }

                // test for effects that CANNOT be targeted
                if (NonTargetableEffects != null && NonTargetableEffects.Length > 0 && targetUnitEffects != null && Array.Exists(NonTargetableEffects, (obj) => targetUnitEffects.Contains(obj)))
                {
                    return TargetResult.HasNonTargetableEffect;
                }
            }
            // These health and energy checks apply to tile and unit targeting alike whenever a
            // unit stands on the target, and are skipped with no unit. Equality is exact, so a
            // target one point below maximum passes.
            if (!CanTargetMaxHealth && targetUnit != null && targetUnit.MaxHealth == targetUnit.Health)
            {
                return TargetResult.CannotTargetMaxHealth;
            }
            if (!CanTargetMaxEnergy && targetUnit != null && targetUnit.MaxEnergy == targetUnit.Energy)
            {
                return TargetResult.CannotTargetMaxEnergy;
            }
            // A minimum of 0 disables the check. Otherwise a target below the minimum fails and
            // one exactly at it passes.
            if (MinTargetHealth > 0f && targetUnit != null)
            {
                if (targetUnit.Health < MinTargetHealth)
                {
                    return TargetResult.TargetNotEnoughHealth;
                }
            }
            if (MinTargetEnergy > 0f && targetUnit != null)
            {
                if (targetUnit.Energy < MinTargetEnergy)
                {
                    return TargetResult.TargetNotEnoughEnergy;
                }
            }
            // the rest are about whether a unit is targeted and other targeting permissions
            if ((sourceUnit != null) && sourceUnit == targetUnit)
            {
                if (CanTargetSelf)
                {
                    return TargetResult.Success;
                }
                return TargetResult.CannotTargetSelf;
            }
            // With self as the only permitted unit target, any other unit, or an empty tile that
            // got this far, fails here.
            if (CanTargetSelf && !CanTargetPlayerUnit && !CanTargetEnemyUnit)
            {
                return TargetResult.MustTargetSelf;
            }
            // When both player and enemy flags are set and the tile is empty, the result ends as
            // NoEnemyHere, because the enemy branch runs last and overwrites NoAllyHere.
            if (CanTargetPlayerUnit)
            {
                if (targetUnit != null)
                {
                    if(targetUnit.PlayerId == sourceUnit.PlayerId)
                    {
                        return TargetResult.Success;
                    }
                    result = TargetResult.CannotTargetEnemy;
                }
                else
                {
                    result = TargetResult.NoAllyHere;
                }
            }
            if (CanTargetEnemyUnit)
            {
                if (targetUnit != null)
                {
                    // Invulnerability only blocks enemy targeting; allied targets reach Success
                    // above without this test.
                    if (targetUnit.PlayerId != sourceUnit.PlayerId)
                    {
                        // test for invulenrable
                        bool invulnerable = targetUnit.SharedEffects.Exists((obj) => obj.Invulnerable);
                        if (invulnerable)
                        {
                            return TargetResult.CannotTargetInvulnerable;
                        }
                        return TargetResult.Success;
                    }
                    result = TargetResult.CannotTargetAllied;
                }
                else
                {
                    result = TargetResult.NoEnemyHere;
                }
            }
            return result;
        }

        /// <summary>
        /// Null tiles fail at once. Range is checked first. For the Pathing formation, a different
        /// target tile must also be among the positions the path finder reaches from the source
        /// within Range using this ability's pathing filter. Only then are the tile and unit rules
        /// checked.
        /// </summary>
        private TargetResult CheckTargetRequirements(ITileAdapter sourceTile, ITileAdapter targetTile, IUnitAdapter sourceUnit, IUnitAdapter targetUnit, SharedMap map, bool checkMoving)
        {
            if (sourceTile == null || targetTile == null)
            {
                return TargetResult.CannotTarget;
            }

            TargetResult result = InRange(sourceTile.Position, sourceTile.Elevation, targetTile.Position, targetTile.Elevation, map);
            if (result == TargetResult.Success)
            {
                // test for pathing range
                if (ThisTargetFormation == TargetFormation.Pathing)
                {
                    if (sourceTile != targetTile)
                    {
                        List<Vector2i> pathTiles = map.PathFinder.FindTilesInRange(sourceTile.Position, Range, GetPathing(ThisPathingDelegate));
                        if (!pathTiles.Contains(targetTile.Position))
                        {
                            return TargetResult.NoPath;
                        }
                    }
                }

                // test tileTargeting
                result = CanTargetTile(sourceUnit, targetUnit, targetTile, checkMoving);
            }
            return result;
        }

        //-----------------------------------------------------------
        // Convert to AbilityTargetResolution
        //-----------------------------------------------------------
        public AbilityTargetResolution TargetResolution
        {
            get
            {
                // Builds a new resolution each time it is read. The effect arrays are copied into
                // new lists, and a null array becomes an empty list.
                return new AbilityTargetResolution
                {
                    CanTargetEmptyTile = CanTargetEmptyTile,
                    CanTargetEnemyUnit = CanTargetEnemyUnit,
                    CanTargetSelf = CanTargetSelf,
                    CanTargetPlayerUnit = CanTargetPlayerUnit,
                    CanTargetAlliedUnit = CanTargetAlliedUnit,
                    CanTargetMaxHealth = CanTargetMaxHealth,
                    CanTargetMaxEnergy = CanTargetMaxEnergy,
                    AppliesDamageEffect = AppliesDamageEffect,
                    MustTargetEffects = MustTargetEffects != null ? new List<string>(MustTargetEffects) : new List<string>(),
                    NonTargetableEffects = NonTargetableEffects != null ? new List<string>(NonTargetableEffects) : new List<string>(),
                    CanBeMaxHealth = CanBeMaxHealth,

                    ThisTargetType = (AbilityTargetResolution.TargetType)ThisTargetType,
                    ThisTargetFormation = (AbilityTargetResolution.TargetFormation)ThisTargetFormation,
                    ThisPathingDelegate = (AbilityTargetResolution.PathingDelegate)ThisPathingDelegate,

                    Range = Range,
                    UseElevationRangeEffect = UseElevationRangeEffect,
                    UseLineUnitBlockEffect = UseLineUnitBlockEffect,
                    MinTargetEnergy = MinTargetEnergy,
                    MinTargetHeatlh = MinTargetHealth,
                    MinRange = (uint)MinRange,
                    MustTargetDispellableEffect = MustTargetDispellableEffect,
                };
            }
        }

        //-----------------------------------------------------------
        // Member Data
        //-----------------------------------------------------------
        public bool CanTargetEmptyTile = false;
        public bool CanTargetEnemyUnit = true;
        public bool CanTargetSelf = false;
        public bool CanTargetPlayerUnit = false;
        public bool CanTargetAlliedUnit = false;
        public bool CanTargetMaxHealth = true;
        public bool CanTargetMaxEnergy = true;
        /// <summary>
        /// Applies to the caster in CheckUnitRequirements, whereas CanTargetMaxHealth and
        /// CanTargetMaxEnergy apply to the target unit in CanTargetTile.
        /// </summary>
        public bool CanBeMaxHealth = true;
        public bool AppliesDamageEffect = false;
        /// <summary>
        /// Null or empty means no requirement; otherwise at least one listed name must match one of
        /// the target's effects.
        /// </summary>
        public string[] MustTargetEffects;
        /// <summary>
        /// Null or empty disables the check; otherwise any match with the target's effects fails
        /// it.
        /// </summary>
        public string[] NonTargetableEffects;
        public float MinTargetHealth = 0f;
        public float MinTargetEnergy = 0f;
        /// <summary>
        /// Requires a dispellable effect on the target tile for tile abilities, or on the target
        /// unit for unit abilities; with no unit, the unit form is skipped.
        /// </summary>
        public bool MustTargetDispellableEffect = false;
        //------------------------------

        // targeting range - must target at least targettingMinRange, or up to targetingRange away
        public int Range = -1;
        /// <summary>
        /// Enforced in InRange only for ranges above 1; a distance equal to MinRange passes.
        /// </summary>
        public int MinRange = 0;
        
        //------------------------------
        // The ways that the Ability can be targeted.
        public TargetType ThisTargetType = TargetType.Unit;
        public TargetFormation ThisTargetFormation = TargetFormation.Diamond;
        public PathingDelegate ThisPathingDelegate = PathingDelegate.None;

        // do elevation differences influence Ability range
        public bool UseElevationRangeEffect = true;
        /// <summary>
        /// Consulted only for the Line formation with a Range above 1.
        /// </summary>
        public bool UseLineUnitBlockEffect = true;

        
        /// <summary>
        /// Every name after NumTargetResults is an alias sharing a value with an earlier member.
        /// NumTargetResults (28) therefore still counts the distinct results, and converting a
        /// value to text may give any of its names.
        /// </summary>
        public enum TargetResult
        {
            Success, // Can target tile
            Disabled,
            Immobilized,
            Silenced,
            NotEnoughEnergy,
            MissingMustTargetEffect,
            HasNonTargetableEffect,
            MustTargetEmpty,
            MustTargetSelf,
            CannotTargetEnemy,
            CannotTargetAllied,
            CannotTargetSelf,
            NoEnemyHere,
            NoAllyHere,
            CannotTarget,
            NotInRange,
            BlockingElevation,
            UnitBlocking,
            NoPath,
            UnitNotTargetable,
            CannotTargetRespawn,
            CannotTargetInvulnerable,
            CannotTargetMoving,
            CannotTargetMaxHealth,
            CannotTargetMaxEnergy,
            TargetNotEnoughHealth,
            TargetNotEnoughEnergy,
            CannotBeMaxHealth,
            NumTargetResults,
            Allowed = Success, Pass = Success, Valid = Success, InvalidTarget = CannotTarget, TargetAbilityLocationInvalid = CannotTarget,
            // The client's names for the same results.
            VALID = Success, Ok = Success, None = Success, NOT_ENOUGH_ENERGY = NotEnoughEnergy, InsufficientResources = NotEnoughEnergy,
            INVALID_STATE = Disabled, Unconscious = Disabled, ABILITY_COOLDOWN_NOT_READY = Silenced,
            TOO_SMALL = CannotTarget, OUTSIDE_OF_MAP = CannotTarget, INVALID_TILE_TARGET = CannotTarget, InvalidLocation = CannotTarget,
            CannotTargetOpponent = CannotTargetEnemy, CannotTargetFriendly = CannotTargetAllied, CannotBeMaxEnergy = CannotTargetMaxEnergy,
            NoOpponent = NoEnemyHere, NoFriendly = NoAllyHere, OutOfRange = NotInRange, NonTargetable = UnitNotTargetable,
            Moving = CannotTargetMoving, Invulnerable = CannotTargetInvulnerable, CannotTargetRespawning = CannotTargetRespawn,
            DeadTarget = CannotTargetRespawn, IllegalElevation = BlockingElevation, NotTraversable = UnitBlocking,
            InsufficientHealth = TargetNotEnoughHealth, InsufficientEnergy = TargetNotEnoughEnergy, CasterCannotBeMaxHealth = CannotBeMaxHealth,
            SelfRequired = MustTargetSelf
        };
    }

}
