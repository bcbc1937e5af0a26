/*
 * Spreads a set of effects from one tile onto tiles at configured offsets around it. Each offset
 * goes through Vector2i.CompassRotated with (0, 1) as the reference direction, and the result is
 * added to this tile's position. Every named effect is then looked up in GameDatabase, created and
 * applied on that tile. Deactivate recomputes the same positions and removes effects with those
 * names.
 */
using System;
using TickShared;

namespace TickLogic
{
	public class AuraEffect : TileEffect
	{
		AuraEffectStats _stats;

		public AuraEffect()
		{}

		protected override void SetSerializedData (SerializedData serializedObject)
		{
	     	base.SetSerializedData(serializedObject);

            _stats = (AuraEffectStats)Stats;
		}

		protected override void Activate(Tile target)
		{
			base.Activate(target);

            foreach (Vector2i offset in _stats.TileOffsets)
            {
                Vector2i facing = Vector2i.CompassRotated(new Vector2i(0, 1), offset);
                Vector2i targetPos = target.Position + facing;

                Tile sourceTile = Game.Map.TileAt(targetPos);
                // Offsets that land off the map give no tile and are skipped.
                if (sourceTile != null)
                {
                    foreach (String effectType in _stats.effectNames)
                    {
                        EffectStats effectInfo = GameDatabase.Instance.SerializedDataWithName<EffectStats>(effectType);
                        Effect newEffect = Effect.CreateInstance(Game, Source, SourceAbility, effectInfo);
                        newEffect.Apply(sourceTile);
                    }
                }
            }
		}

		protected override void Deactivate(Tile tile)
		{
            foreach (Vector2i offset in _stats.TileOffsets)
            {
                Vector2i facing = Vector2i.CompassRotated(new Vector2i(0, 1), offset);
                Vector2i targetPos = tile.Position + facing;

                Tile sourceTile = Game.Map.TileAt(targetPos);
                if (sourceTile != null)
                {
                    foreach (String effectType in _stats.effectNames)
                    {
                        sourceTile.RemovePersistentEffect(effectType);
                    }
                }
            }

            // base.Deactivate runs after the spread effects are removed, the reverse of Activate's
            // order.
            base.Deactivate(tile);
		}
	}
}
