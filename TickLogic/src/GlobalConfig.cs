/*
 * Plain tuning values with defaults; the presence manager reads the reconnect and load time limits
 * and the timer regeneration divisor from here.
 */
using UnityEngine;
using TickShared;

namespace TickLogic {
public class GlobalConfig
{
	public int MaxReconnectAttempts = 6;
	public float MaxReconnectSeconds = 30.0f;
	public float MaxLoadSeconds = 60.0f;
	public float TimerRegeneration = 20.0f;
	public float MaxTimeBonus = 400.0f;
	public float MaxUnitPoints = 1600.0f;
	public float MaxTimeThreshold = 240.0f;
	public float MinTimeThreshold = 600.0f;
	public Vector3 MaxDefense = new Vector3(100.0f, 100.0f, 100.0f);
}

}
