/*
 * Applies configured effects to a unit's tile whenever a unit on an adjacent tile starts an
 * ability that costs energy. Activate subscribes to each tile next to the target and to the
 * current occupant of each of those tiles. It also follows the target's moves by dropping every
 * subscription and rebuilding them around the new tile. _listeningTiles and _listeningUnits record
 * what is subscribed, so RemoveTileListeners can undo it.
 */
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
    public class AdjacentUnitAbilityListenerEffect : UnitEffect
    {
        private List<Tile> _listeningTiles;
        /// <summary>
        /// Current occupant of each watched tile, keyed by tile; each value holds one
        /// UnitAbilityExecutionStarted subscription.
        /// </summary>
        private Dictionary<Tile, Unit> _listeningUnits;

        private AdjacentUnitAbilityListenerEffectStats _stats;

        /// <summary>
        /// Unit whose tile receives the triggered effects, kept so the handler can read its current
        /// tile.
        /// </summary>
        Unit _target;

        #region Constructor

        public AdjacentUnitAbilityListenerEffect()
        { }
        #endregion Constructor

        #region Overrides

        protected override void Activate (Unit target)
		{
			base.Activate (target);

            // Both collections are created even for a null target, so Deactivate can still run
            // RemoveTileListeners over empty collections.
            _listeningTiles = new List<Tile>();
            _listeningUnits = new Dictionary<Tile, Unit>();

            _target = target;
            if (target != null)
            {
                AddTileListeners(target.Tile);

                target.OccupyingTileChanged += HandleOccupyingTileChanged;
            }
		}

		protected override void Deactivate (Unit target)
        {
            RemoveTileListeners();

            if (target != null)
            {
                target.OccupyingTileChanged -= HandleOccupyingTileChanged;
            }
        }

		protected override void SetSerializedData (SerializedData serializedObject)
		{
			base.SetSerializedData(serializedObject);

            _stats = (AdjacentUnitAbilityListenerEffectStats)Stats;
		}
		#endregion Overrides

        #region Event Handlers

        private void HandleOccupyingTileChanged(Unit unit, Tile tile)
        {
            RemoveTileListeners();
            AddTileListeners(tile);
        }
        #endregion Event Handlers

        #region Helper methods

        private void RemoveTileListeners()
        {
            foreach(Tile tile in _listeningTiles)
            {
                tile.OccupyingUnitUpdated -= HandleOccupyingUnitUpdated;
            }

            foreach (Unit unit in _listeningUnits.Values)
            {
                unit.UnitAbilityExecutionStarted -= HandleAbilityExecutionStarted;
            }

            _listeningTiles.Clear();
            _listeningUnits.Clear();
        }

        private void AddTileListeners(Tile tile)
        {
            if (tile != null)
            {
                foreach (Tile adjTile in Game.Map.GetAdjacentTiles(tile))
                {
                    _listeningTiles.Add(adjTile);
                    AddListeningUnit(adjTile);
                    adjTile.OccupyingUnitUpdated += HandleOccupyingUnitUpdated;
                }
            }
        }

        private void HandleOccupyingUnitUpdated(Tile tile)
        {
            // the order is important here; removing first handles add/remove pairs
            Unit removedUnit;
            // Dictionary.Add throws on an existing key, so the tile's old entry must be dropped
            // before AddListeningUnit records the new occupant; a tile that has just emptied ends
            // with no entry.
            if (_listeningUnits.TryGetValue(tile, out removedUnit))
            {
                removedUnit.UnitAbilityExecutionStarted -= HandleAbilityExecutionStarted;
                _listeningUnits.Remove(tile);
            }

            AddListeningUnit(tile);
        }

        private void AddListeningUnit(Tile tile)
        {
            if (tile != null)
            {
                Unit newUnit = tile.OccupyingUnit;
                if (newUnit != null)
                {
                    newUnit.UnitAbilityExecutionStarted += HandleAbilityExecutionStarted;
                    _listeningUnits.Add(tile, newUnit);
                }
            }
        }

        private void HandleAbilityExecutionStarted(Unit unit, Ability ability)
        {
            // The reporting unit is not checked, so any neighbour, ally or enemy, can trigger;
            // zero-cost abilities do not, and neither does a target with no tile.
            if (_target != null && _target.Tile != null && ability.Stats.EnergyCost > 0)
            {
                // Effects land on the target's current tile, under this effect's own Source and
                // SourceAbility.
                Effect.ApplyEffectsToTile(Game, Source, SourceAbility, _stats.EffectsOnTrigger, _target.Tile);
            }
        }
        #endregion Helper methods
    }
}
