/*
 * Turns a turret's effect-spawn object to face a firing direction and stops its animation, then
 * holds back the base per-frame update until a serialized delay has passed since that turn.
 */
using UnityEngine;
using JsonFx.Json;

using TickShared;

public class TurretTileEffectController : ToughTileEffectController
{
    public GameObject FirePoint;

    [SerializeField]
    private float _turnToFireTime;
    private float _turnTime;
    private bool _turningToFire;

    public void TurnTurret(Vector3 direction)
    {
        if(RecieveEffectSpawn != null)
        {
            RecieveEffectSpawn.transform.forward = direction;
            _turnTime = Time.time;
            _turningToFire = true;
			
			AnimationTarget.Stop();
        }
    }

	protected override void Update()
	{
        // With a delay of 0.5 and a turn at time 5.0, the flag clears once time passes 5.5 and
        // base.Update runs again.
        if(Time.time > _turnTime + _turnToFireTime)
        {
            _turningToFire = false;
        }
        if(!_turningToFire)
            base.Update();
	}
}
