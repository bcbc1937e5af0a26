/*
 * Turns game updates about visual effects into scene objects, keyed by effect id in one
 * dictionary. Spawn handlers attach prefabs to unit slots or tiles, or launch projectiles from
 * units, tile turrets or tiles. All of them register the result through InitializeFxLifeTime.
 * Remove, move, damage and animate messages find their object by id in the same dictionary. Timed
 * removal runs as coroutines on a hidden GameObject made in the constructor. The last spawned
 * projectile's linger time is shared by every pending removal.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using TickShared;


public class VisualFxManager 
{
	/// <summary>
	/// An id stays in this map from InitializeFxLifeTime until a remove message or its timer takes
	/// it out. Spawn handlers ignore any id that is already present.
	/// </summary>
	private Dictionary<int, GameObject> _visualObjects;
	/// <summary>
	/// This class is not a MonoBehaviour, so it cannot start coroutines itself. The constructor
	/// makes a GameObject holding an empty runner component for that purpose.
	/// </summary>
	private MonoBehaviour _coroutineRunner;
	/// <summary>
	/// Set by each projectile spawn and read by every RemoveAfterDuration when its wait ends, so
	/// the value used is the one current at expiry.
	/// </summary>
	private float _projectileLiveAfterDuration;

	private class CoroutineRunner : MonoBehaviour
	{
	}

	public VisualFxManager()
	{
		_visualObjects = new Dictionary<int, GameObject>();
		_coroutineRunner = new GameObject("VisualFxManagerCoroutines").AddComponent<CoroutineRunner>();
	}

	public void ProcessVisualFxAppliedUnit(VisualFxAppliedUnit update)
	{
		// When the preference is off nothing is recorded, so later remove or move messages for
		// this id find no entry and do nothing.
		if (!Preferences.VisualFxEnabled)
		{
			return;
		}

		if (_visualObjects.ContainsKey(update.FxId))
		{
			//already in here -- can happen since we re-use Fx Ids when they go away
			return;
		}

		Attributes unit = GameModel.Instance.GetUnit(update.PlayerId, update.UnitId);
		if (unit == null)
		{
			return;
		}

		// Sounds play before the FxHandler, prefab and duration checks, so audio can play even
		// when no visual is spawned.
		if(update.AudioIds != null)
		{
			foreach (string audioId in update.AudioIds)
			{
				AudioClip sound = ResourceManager.ResourceWithGuid<AudioClip>(audioId);

				if (sound != null)
				{
					AudioManager.PlaySound(sound, unit.gameObject, false, true);
				}
			}
		}

		FxHandler fxHandler = unit.gameObject.GetComponent<FxHandler>();
		if (fxHandler == null)
		{
			return;
		}

		if (update.PrefabId == null)
		{
			return;
		}

		// A zero duration spawns no visual. A negative one passes here and lasts until an explicit
		// removal.
		if (update.Duration == 0)
		{
			return;
		}

		GameObject effectNode = fxHandler.SpawnNodeFromSlot(update.FxSlot);
		if (effectNode == null)
		{
			return;
		}

		GameObject gameObject;

		gameObject = ResourceManager.InstantiatePrefabWithGuid<GameObject>(update.PrefabId, effectNode.transform.position, effectNode.transform.rotation);
		// Parenting to the slot node makes the effect follow the unit as it moves.
		gameObject.transform.parent = effectNode.transform;
		
		InitializeFxLifeTime(update.FxId, gameObject, update.Duration);
	}

	public void ProcessVisualFxAppliedLocation(VisualFxAppliedLocation update)
	{
		if (!Preferences.VisualFxEnabled)
		{
			return;
		}

		if (_visualObjects.ContainsKey(update.FxId))
		{
			//already in here -- can happen since we re-use Fx Ids when they go away
			return;
		}

		if (update.PrefabId == null)
		{
			return;
		}
		
		Tile tile = Map.Instance.TileAt(update.Location.FromSerialVector2());
		if (tile == null)
		{
			return;
		}

		if(update.AudioIds != null)
		{
			foreach (string audioId in update.AudioIds)
			{
				AudioClip sound = ResourceManager.ResourceWithGuid<AudioClip>(audioId);

				if (sound != null)
				{
					AudioManager.PlaySound(sound, tile.gameObject, false, true);
				}
			}
		}

		Vector3 worldPosition;
		Quaternion worldRotation;
		// Position and facing are derived from the tile and the facing vector.
		this.GetVisualFxTransform(update.Location, update.FacingDirection, out worldPosition, out worldRotation);
		
        GameObject gameObject = ResourceManager.InstantiatePrefabWithGuid<GameObject>(update.PrefabId, worldPosition, worldRotation);
		
		// Unlike the unit variant, a zero duration is not filtered out here and goes on to the
		// timer like any non-negative value.
		InitializeFxLifeTime(update.FxId, gameObject, update.Duration);
	}

	public void ProcessProjectileSpawned(ProjectileSpawnedFromUnit update)
	{
		if (!Preferences.VisualFxEnabled)
		{
			return;
		}
		
		if (_visualObjects.ContainsKey(update.FxId))
		{
			//already in here -- can happen since we re-use Fx Ids when they go away
			return;
		}

		Attributes unit = GameModel.Instance.GetUnit(update.SourcePlayerId, update.SourceUnitId);
		if (unit == null)
		{
			return;
		}

		FxHandler fxHandler = unit.gameObject.GetComponent<FxHandler>();
		if (fxHandler == null)
		{
			return;
		}
		
		if (String.IsNullOrEmpty(update.PrefabId))
		{
			return;
		}

		if (update.TargetLocation == null)
		{
			return;
		}

		GameObject projectilePrefab = ResourceManager.ResourceWithGuid<GameObject>(update.PrefabId);
		
		if (projectilePrefab == null)
		{
			return;
		}

		Projectile projectilePrefabAsProjectile = projectilePrefab.GetComponent<Projectile>();
		
		GameObject effectNode = fxHandler.SpawnNodeFromSlot(update.ProjectileSlot);
		// Falls back to the unit's root transform when the slot has no spawn node.
		Transform parent = effectNode != null ? effectNode.transform : unit.transform;
		
		Vector2 targetTile = update.TargetLocation.FromSerialVector2();
		
		// Stays null when the target tile is missing or empty, so the projectile then gets only
		// the target's world position.
		FxHandler targetHandler = null;
		Tile tile = Map.Instance.TileAt(targetTile);
		if (tile != null)
		{
			Attributes targetAttributes = tile.OccupyingUnit;
			if(targetAttributes != null)
			{	
				targetHandler = targetAttributes.GetComponent<FxHandler>();
			}
		}

		Projectile instance = Projectile.Create(projectilePrefabAsProjectile, parent, targetHandler, 
		                                        Map.Instance.WorldPositionFromTile(targetTile), update.Duration);
		
		// The timer uses the projectile's own LifetimeDuration rather than update.Duration.
		InitializeFxLifeTime(update.FxId, instance.gameObject, instance.LifetimeDuration);
		_projectileLiveAfterDuration = instance.LiveAfterDuration;
	}
	
	public void ProcessProjectileSpawnedFromTile(ProjectileSpawnedFromTile update)
	{
		if (!Preferences.VisualFxEnabled)
		{
			return;
		}
		
		if (_visualObjects.ContainsKey(update.FxId))
		{
			//already in here -- can happen since we re-use Fx Ids when they go away
			return;
		}
		
		if (String.IsNullOrEmpty(update.PrefabId))
		{
			return;
		}
		
		GameObject projectilePrefab = ResourceManager.ResourceWithGuid<GameObject>(update.PrefabId);
		
		if (projectilePrefab == null)
		{
			return;
		}

		if (update.TargetLocation == null)
		{
			return;
		}

		Transform parent = null;

		GameObject effectSource = null;
		// EffectId names an effect spawned earlier. If that object carries a turret controller
		// with a fire point, the projectile starts from the fire point.
		if(_visualObjects.TryGetValue(update.EffectId, out effectSource))
		{
			TurretTileEffectController turretTileEffectController = effectSource.GetComponent<TurretTileEffectController>();

			if(turretTileEffectController != null && turretTileEffectController.FirePoint != null)
				parent = turretTileEffectController.FirePoint.transform;
		}

		// Without a turret fire point the source tile is used instead, and a missing source
		// location or tile drops the projectile.
		if(parent == null)
		{
            if(update.SourceLocation == null)
            {
                return;
            }

			Tile sourceTile = Map.Instance.TileAt(update.SourceLocation.FromSerialVector2());

			if(sourceTile == null)
			{
				return;
			}

			parent = sourceTile.transform;
		}

		Projectile projectilePrefabAsProjectile = projectilePrefab.GetComponent<Projectile>();		
		
		Vector2 targetTile = update.TargetLocation.FromSerialVector2();
		
		FxHandler targetHandler = null;
		Tile tile = Map.Instance.TileAt(targetTile);
		if (tile != null)
		{
			Attributes targetAttributes = tile.OccupyingUnit;
			if(targetAttributes != null)
			{	
				targetHandler = targetAttributes.GetComponent<FxHandler>();
			}
		}

		Vector3 targetWorldLocation = Map.Instance.WorldPositionFromTile(targetTile);

		// Runs only when the EffectId lookup found an object. The turret turns toward the target
		// before launch, along the vector from the chosen parent to the target's world position.
		if(effectSource)
		{
			TurretTileEffectController turretTileEffectController = effectSource.GetComponent<TurretTileEffectController>();
			
			if(turretTileEffectController != null && turretTileEffectController.RecieveEffectSpawn != null)
				turretTileEffectController.TurnTurret(targetWorldLocation - parent.position);
		}

		Projectile instance = Projectile.Create(projectilePrefabAsProjectile, parent, targetHandler, 
		                                        targetWorldLocation, update.Duration);

		InitializeFxLifeTime(update.FxId, instance.gameObject, instance.LifetimeDuration);
		_projectileLiveAfterDuration = instance.LiveAfterDuration;
	}	
	
	public void ProcessVisualFxRemoved(VisualFxRemoved update)
	{
		GameObject visualFxObject;
		if(_visualObjects.TryGetValue(update.FxId, out visualFxObject))
		{
			// An object with an Effect runs its own Remove, and any other object is destroyed at
			// once. The entry is cleared in both cases.
			var effect = visualFxObject.GetComponent<Effect>();

			if(effect)
			{
				effect.Remove();
			}
			else
			{
				GameObject.Destroy(visualFxObject);
			}

			_visualObjects.Remove(update.FxId);
		}
	}

	public void ProcessVisualFxMoved(VisualFxMoved update)
	{
		GameObject visualFxObject;
		if(_visualObjects.TryGetValue(update.FxId, out visualFxObject))
		{
			Vector3 worldPosition;
			Quaternion worldRotation;
			// Uses the same tile-to-world rule as location spawns, so a moved effect lines up the
			// same way as a newly spawned one.
			this.GetVisualFxTransform(update.TileLocation, update.FacingDirection, out worldPosition, out worldRotation);
			
			visualFxObject.transform.position = worldPosition;
			visualFxObject.transform.rotation = worldRotation;
		}

	}

	public void ProcessEffectAppliedTile(EffectAppliedTile effectApplied)
	{
		GameObject visualFxObject;
		if(_visualObjects.TryGetValue(effectApplied.StaticFxId, out visualFxObject))
		{
			var effect = visualFxObject.GetComponent<Effect>();

			// Only a negative HealthDelta, meaning damage, raises the event. Zero or positive
			// deltas are ignored.
			if(effect && effectApplied.HealthDelta < 0)
				effect.RaiseEffectWillTakeDamage();
		}
	}

	public void ProcessVisualFxAnimate(VisualFxAnimate animate)
	{
		GameObject visualFxObject;
		if(_visualObjects.TryGetValue(animate.StaticId, out visualFxObject))
		{
			var effect = visualFxObject.GetComponent<Effect>();

			if(effect)
				effect.RaiseEffectWillAnimate(animate.AnimateType);
		}
	}

	private void GetVisualFxTransform(SerialVector2 tilePosition,
	                                  SerialVector2 tileFacingDirection,
	                                  out Vector3 worldPosition, out Quaternion worldRotation)
	{
			//position and rotation are based on tile and facing vectors.
			Vector2 tilePositionVector = tilePosition.FromSerialVector2();
			Vector2 tileFacingVector = tileFacingDirection.FromSerialVector2();

			worldPosition = Map.Instance.WorldPositionFromTile(tilePositionVector);
			
			//calculate dir
			if(tileFacingVector != Vector2.zero)
			{
				// Aims at the tile one facing step away. Facing (1,0) from tile (3,4) looks toward
				// tile (4,4), and y is flattened so the rotation stays horizontal.
				var targetPosition = Map.Instance.WorldPositionFromTile(tilePositionVector + tileFacingVector);
				targetPosition.y = worldPosition.y;
				worldRotation = Quaternion.LookRotation(targetPosition - worldPosition);
			}
			else
			{
				//default
				worldRotation = Quaternion.identity;
			}
	}


	private void InitializeFxLifeTime(int fxId, GameObject gameObject, float duration)
	{
		// A failed instantiation is neither recorded nor timed.
		if (gameObject == null)
		{
			//something is wrong with the prefab path. skip this whole thing.
			return;
		}

		// Add throws on a duplicate key. Every spawn handler checks ContainsKey before it gets
		// here.
		_visualObjects.Add(fxId, gameObject);

		//negative values are requests to let the visual fx run until an explicit RemoveVisualFx
		//or until other events cause it to do something else (like a PersistentProjectile that
		//fades away when it hits something)
		if (duration >= 0)
		{
			_coroutineRunner.StartCoroutine(RemoveAfterDuration(fxId, gameObject, duration));
		}
	}
	
	private IEnumerator RemoveAfterDuration(int fxId, GameObject gameObject, float duration)
	{
		yield return new WaitForSeconds(duration);
		
		// A linger of zero destroys the object now. Any other value delays Destroy by that many
		// seconds.
		if (_projectileLiveAfterDuration == 0)
		{
			GameObject.Destroy(gameObject);
		}
		else
		{
			GameObject.Destroy(gameObject, _projectileLiveAfterDuration);
		}

		GameObject currentObject;
		// The id may have been removed and reused for a newer object before this timer fired. The
		// ReferenceEquals check leaves that newer entry in place.
		if (_visualObjects.TryGetValue(fxId, out currentObject) && object.ReferenceEquals(currentObject, gameObject))
		{
			_visualObjects.Remove(fxId);
		}
	}
}
