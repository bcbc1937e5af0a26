/*
 * One grid cell: its position, elevation, spawn data, the effects lying on it and the unit
 * standing on it. Map initializes tiles and changes occupancy through UpdateOccupyingUnit. That
 * method strips tile-owned effects from the leaving unit, applies the tile stats' effects to the
 * arriving one and raises OccupyingUnitUpdated. The clear and dispel helpers walk the effect list
 * backwards or over a copy, so entries can leave the list during the loop. HasCondition maps
 * condition strings used by game logic onto these queries.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TickShared;

namespace TickLogic
{
	public class Tile : TickObject, EffectReceiver, ITileAdapter
	{
		// Tile Update Delegate
		public delegate void UpdateDelegate(Tile tile);
		public delegate void EffectAppliedDelegate(Effect effect);

		private UpdateDelegate _occupyingUnitUpdatedInvoker;	//backing delegate
		public event UpdateDelegate OccupyingUnitUpdated
		{
			// delegates for adding / removing from our backing delegate
			add { _occupyingUnitUpdatedInvoker += value; }
			remove { _occupyingUnitUpdatedInvoker -= value; }
		}

		private EffectAppliedDelegate _effectAppliedToTile; //backing delegate
		public event EffectAppliedDelegate EffectAppliedToTile
		{
			// delegates for adding / removing from our backing delegate
			add { _effectAppliedToTile += value; }
			remove { _effectAppliedToTile -= value; }
		}

		List<Effect> _effects;
		TickShared.Vector2i _position;
		int _elevation;
		Unit _occupyingUnit;
		TileStats _stats;

		public TileStats Stats { get { return _stats; } }
		int _spawnLocationPlayerIndex = -1;
		public int SpawnLocationPlayerIndex { get { return _spawnLocationPlayerIndex; } }
		int _spawnPriority = -1;
		public int SpawnPriority { get { return _spawnPriority; } }
		int _respawnPriority = -1;
		public int RespawnPriority { get { return _respawnPriority; } }

		public TickShared.Vector2i Position { get { return _position; } }
		/// <summary>
		/// Adds half a tile, so position (2,3) maps to (2.5, 3.5).
		/// </summary>
		public Vector2 TileCenterPosition { get { return (Vector2)Position + new Vector2(0.5f, 0.5f); } }
		public int Elevation { get { return _elevation; } }

		public Unit OccupyingUnit { get { return _occupyingUnit; } }
		public IUnitAdapter OccupyingSharedUnit { get { return _occupyingUnit; } }

		public List<Effect> Effects { get { return _effects; } }

		/// <summary>
		/// Sums EffectBias over every effect on the tile; a tile with no effects gives 0.
		/// </summary>
		public float TotalEffectBias
		{
			get
			{
				float totalBias = 0.0f;
				foreach (Effect effect in _effects)
					totalBias += effect.Stats.EffectBias;
				return totalBias;
			}
		}

		public bool IsPassable
		{
			get
			{
				return !Effects.Exists(obj => obj.Impassable);
			}
		}

		List<ITileAdapter> _neighbors;
		public List<ITileAdapter> AdjacentTiles { get { return _neighbors; } set { _neighbors = value; } }

		public List<string> EffectNames
		{
			get
			{
				return Effects.ConvertAll(obj => obj.Name);
			}
		}

		public List<IEffectAdapter> SharedEffects
		{
			get
			{
				return Effects.ConvertAll(obj => (IEffectAdapter)obj);
			}
		}

		/// <summary>
		/// Persistent effects are created by name with no source or ability, and each one is queued
		/// as an output update.
		/// </summary>
		public void Initialize(List<string> effects, TickShared.Vector2i position, int elevation, int spawnLocationIndex, int spawnPriority, int respawnPriority)
		{
			_position = position;
			_elevation = elevation;
			_spawnLocationPlayerIndex = spawnLocationIndex;
			_spawnPriority = spawnPriority;
			_respawnPriority = respawnPriority;
			AddPersistentEffects(effects);
		}

		/// <summary>
		/// Effects change only when the occupant changes, but the callback fires on every call,
		/// even when the same unit is passed again.
		/// </summary>
		public void UpdateOccupyingUnit(Unit newUnit)
		{
			if (_occupyingUnit != newUnit)
			{
				if (_occupyingUnit != null)
				{
					_occupyingUnit.RemovePersistentEffectsOwnedByObject(this);
				}

				_occupyingUnit = newUnit;

				if (newUnit != null)
				{
					foreach (var effectName in _stats.TileEffectNames)
					{
						Effect effect = Effect.CreateInstance(Game, null, null, effectName);
						// Setting the owner lets RemovePersistentEffectsOwnedByObject strip these
						// effects when the unit leaves.
						effect.Owner = this;
						effect.Apply(newUnit);
					}
				}
			}

			// Update Callback
			if (_occupyingUnitUpdatedInvoker != null)
				_occupyingUnitUpdatedInvoker(this);
		}

		/// <summary>
		/// Yields once before raising EffectAppliedToTile, so listeners run one step after the
		/// effect was applied.
		/// </summary>
		public IEnumerator EffectApplied(Effect effect)
		{
			yield return null;
			if (_effectAppliedToTile != null)
				_effectAppliedToTile(effect);
		}

		public override string ToString()
		{
			return string.Format("[Tile: Position={0}, Elevation={1}]", Position, Elevation);
		}

		public List<Effect> GetEffects(System.Type effectType)
		{
			List<Effect> effects = new List<Effect>();
			foreach (Effect effect in Effects)
				if (effectType.IsInstanceOfType(effect))
					effects.Add(effect);
			return effects;
		}

		protected override void Awake()
		{
			_effects = new List<Effect>();
		}

		public void AddPersistentEffect(Effect effect)
		{
			Effects.Add(effect);
			QueuePersistentEffect(effect);
		}

		public void QueuePersistentEffect(Effect effect)
		{
			var eff = effect.CreateEffectAppliedUpdateForTile(this);
			Game.QueueOutput(Game.WrapOutputUpdate(OutgoingGameUpdate.Type.EffectApplied_Tile, eff));
		}

		public void AddPersistentEffects(List<string> effects)
		{
			foreach (string effect in effects)
				AddPersistentEffect(Effect.CreateInstance(Game, null, null, effect));
		}

		/// <summary>
		/// Removes the effect from the list and from the game by instance id, without calling Clear
		/// on it.
		/// </summary>
		public void RemovePersistentEffect(Effect effect)
		{
			Effects.Remove(effect);
			Game.RemoveEffect(effect.InstanceId);
		}

		/// <summary>
		/// Clears only the first effect in the list with the given name.
		/// </summary>
		public void RemovePersistentEffect(string objectName)
		{
			for (int i = 0; i < Effects.Count; ++i)
			{
				if (Effects[i].Name.Equals(objectName))
				{
					Effects[i].Clear();
					break;
				}
			}
		}

		public void ClearEffectsOfType(System.Type type)
		{
			for (int i = Effects.Count - 1; i >= 0; --i)
			{
				if (type.IsInstanceOfType(Effects[i]))
				{
					Effects[i].Clear();
				}
			}
		}

		public void ClearEffectsWithId(string objectName)
		{
			for (int i = Effects.Count - 1; i >= 0; --i)
			{
				if (Effects[i].Name == objectName)
				{
					Effects[i].Clear();
				}
			}
		}

		/// <summary>
		/// A leading '*' clears every matching dispellable effect, not just one. An empty name
		/// matches any effect, so "*" clears all dispellable effects. The copy is walked from the
		/// end, so the last match in the list goes first. Grenades and landmines get CanExplode
		/// cleared first, so dispelling them does not detonate them.
		/// </summary>
		public void DispelEffectWithId(string effectName)
		{
			bool dispelAll = false;
			if (effectName != null && effectName.StartsWith("*"))
			{
				effectName = effectName.TrimStart('*');
				dispelAll = true;
			}
			List<Effect> copyList = new List<Effect>(Effects);

			for (int i = copyList.Count - 1; i >= 0; --i)
			{
				if (copyList[i].Stats.Dispellable)
				{
					if (effectName == copyList[i].Name || effectName == string.Empty)
					{
						if (copyList[i] is GrenadeEffect)
							(copyList[i] as GrenadeEffect).CanExplode = false;
						else if (copyList[i] is LandmineEffect)
							(copyList[i] as LandmineEffect).CanExplode = false;
						copyList[i].Clear();
						if (!dispelAll)
							break;
					}
				}
			}
		}

		/// <summary>
		/// Non-dispellable effects are left in place.
		/// </summary>
		public void DispelAllEffects()
		{
			for (int i = Effects.Count - 1; i >= 0; --i)
			{
				if (Effects[i].Stats.Dispellable)
				{
					Effects[i].Clear();
				}
			}
		}

		public bool HasEffectOfType(System.Type type)
		{
			return Effects.Exists(obj => type.IsInstanceOfType(obj));
		}

		/// <summary>
		/// Strings with the "t:" prefix are built-in checks; any other string is treated as an
		/// effect name.
		/// </summary>
		public bool HasCondition(string condition)
		{
			switch (condition)
			{
				case "t:IsOccupied":
					return OccupyingUnit != null;
				case "t:HasMine":
					return _effects.Exists(obj => obj is LandmineEffect);
				case "t:IsSpiritTile":
					// Reads the tile's stats rather than its applied effects, so the answer
					// reflects the tile type.
					return System.Array.IndexOf(Stats.TileEffectNames, "spiriteffect") >= 0;
				default:
					return HasEffectWithId(condition); // effect name
			}
		}

		public bool HasEffectWithId(string objectName)
		{
			return Effects.Exists(obj => obj.Name == objectName);
		}

		protected override void SetSerializedData(SerializedData serializedData)
		{
			base.SetSerializedData(serializedData);
			_stats = (TileStats)serializedData;
		}
	}
}
