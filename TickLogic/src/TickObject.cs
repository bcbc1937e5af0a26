/*
 * Base class for objects that the game drives. InitializeObject must run before use: it sets the
 * name, game and serialized data, marks the object active, calls Awake, registers the object with
 * the game and only then takes an instance id. Coroutine and instantiation helpers forward to the
 * game and the database.
 */
using TickShared;
using System.Collections;
using JsonFx.Json;

namespace TickLogic {
public abstract class TickObject
{    
	public string Name;
	public Game Game;
	public bool Active;
	protected SerializedData _serializedData;

	private int _instanceId;
	public int InstanceId { get { return _instanceId; } }
	
	protected TickObject() {}
	
	public void InitializeObject(Game game, string name, SerializedData serializedData)
	{
		Name = name;
		this.Game = game;
		SetSerializedData(serializedData);
		Active = true;

		this.Awake();
		this.Game.StartTickObject(this);
		// The id is assigned last, so Awake and StartTickObject still see the default id of 0.
		_instanceId = this.Game.NextTickObjectInstanceId();
	}
	
	public virtual void Update() {}
	
	public void GameDestroy()
	{
		OnDestroy();
	}
	
	protected T Instantiate<T>(string objectId) where T : TickObject
	{
		return GameDatabase.Instance.Instantiate<T>(this.Game, objectId);
	}
	
	protected void StartCoroutine(IEnumerator routine)
	{
		this.Game.StartCoroutine(routine);
	}
	
	protected void StartCoroutine(IEnumerator routine, string name)
	{
		this.Game.StartCoroutine(routine, name);
	}
	
	protected void StopCoroutine(string name)
	{
		this.Game.StopCoroutine(name);
	}
	
	protected virtual void Awake() {}
	protected virtual void SetSerializedData(SerializedData serializedData) { _serializedData = serializedData; }
	protected virtual void OnDestroy() {}
}
	
}
