/*
 * When activated on a unit, creates each effect named in its stats on that unit's current tile and
 * keeps them. Deactivating clears every one of them.
 */
namespace TickLogic
{
	public class ScurryEffect : UnitEffect
	{
		public ScurryEffectStats ScurryStats;
		System.Collections.Generic.List<Effect> effects;

		protected override void Activate(Unit target)
		{
			base.Activate(target);
			if(target != null)
			{
				// The created effects stay on the tile where the unit stood when activated; they
				// do not follow the unit.
				effects = new System.Collections.Generic.List<Effect>();
				foreach(var effect in ScurryStats.ScurryEffects)
				{
					var scurryEffect = Effect.CreateInstance(Game, Source, SourceAbility, effect);
					scurryEffect.Apply(target.Tile);
					effects.Add(scurryEffect);
				}
			}
		}

		protected override void Deactivate(Unit target)
		{
			base.Deactivate(target);
			foreach(var effect in effects)
			{
				effect.Clear();
			}
		}

		protected override void SetSerializedData(SerializedData serializedObject)
		{
			base.SetSerializedData(serializedObject);
			ScurryStats = (ScurryEffectStats)Stats;
		}
	}
}
