/*
 * Arms a mine on a tile and detonates it when the tile gains an occupant, holds another landmine
 * or becomes impassable. Activate checks the trigger at once. If the mine does not fire, Activate
 * subscribes to the tile's occupant updates, registers the mine against the source's mine cap and
 * spawns its visual. Explode applies the named child effects to the tile without recursion and
 * then clears any other landmines there. Deactivate explodes the mine only while CanExplode is
 * still set, so callers that clear the flag first remove it without a detonation.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TickLogic
{
	public class LandmineEffect : TileEffect
	{
		Tile _targetTile;
		int _visualFxId;

		LandmineEffectStats _stats;

		public bool CanExplode = false;

		public void Explode(Tile tile = null)
		{
			if (tile == null)
				tile = _targetTile;
			// The flag is cleared before anything else so that a later Deactivate on this mine
			// does not explode it a second time.
			CanExplode = false;
			ChangeIsActive(false);
			// Apply all the effects in this landmine to the target location
			List<Pair<Tile, EffectStats>> effectStatsList = new List<Pair<Tile, EffectStats>>();
			// The source tile is null, and recursive is false, so each named effect is applied as
			// listed rather than expanded.
			_stats.EffectStatsToApply(effectStatsList, Game.Map, Source, null, tile, false);
			foreach (Pair<Tile, EffectStats> pair in effectStatsList)
			{
				Effect effect = Effect.CreateInstance(Game, Source, SourceAbility, pair.Second);
				effect.Apply(pair.First);
			}
			// Clear all the landmines on this tile
			List<Effect> landmines = tile.Effects.FindAll(obj => obj is LandmineEffect && obj != this);
			foreach (LandmineEffect landmine in landmines)
			{
				// Clearing the flag before Clear stops each removed mine from exploding in its own
				// Deactivate.
				landmine.CanExplode = false;
				landmine.Clear();
			}
		}

		protected override TickShared.OutgoingGameUpdate CreateVisualFxUpdate()
		{
			// Returns null when no static object is configured.
			return _stats.StaticObjectId == null ? null : Game.VisualFxManager.CreateVisualFxAppliedLocationUpdate(_visualFxId, _stats.StaticObjectId, _targetTile.TileCenterPosition, Vector2.zero, -1);
		}

		protected override void SetSerializedData(SerializedData serializedObject)
		{
			base.SetSerializedData(serializedObject);
			_stats = (LandmineEffectStats)Stats;
		}

		protected override void Activate(Tile target)
		{
			_targetTile = target;
			CanExplode = true;
			if (!CheckTrigger())
			{
				_targetTile.OccupyingUnitUpdated += HandleOccupyingUnitUpdated;
				if (Source != null)
					Source.AddLimitedCastEffect(this, _stats.MaxMines);
				_visualFxId = Game.VisualFxManager.SpawnVisualFxLocation(_stats.StaticObjectId, _targetTile.TileCenterPosition, Vector2.zero, -1);
			}
		}

		protected override void Deactivate(Tile target)
		{
			if (CanExplode)
				Explode();
			_targetTile.OccupyingUnitUpdated -= HandleOccupyingUnitUpdated;
			if (Source != null)
				Source.RemoveLimitedCastEffect(this);
			Game.VisualFxManager.RemoveVisualFx(_visualFxId);
		}

		void HandleOccupyingUnitUpdated(Tile target)
		{
			CheckTrigger();
		}

		bool CheckTrigger()
		{
			var triggered = IsTileOccupied(_targetTile);
			if (triggered)
				Explode();
			return triggered;
		}

		bool IsTileOccupied(Tile tile)
		{
			// A second landmine on the tile counts as occupied, so placing a mine on a mined tile
			// detonates it at once.
			return tile.OccupyingUnit != null || tile.Effects.Exists(effect => effect != this && effect is LandmineEffect) || !tile.IsPassable;
		}
	}
}
