/*
 * Status effect button that counts down the remaining seconds of a timed effect and sweeps a clock
 * hand through one full turn over its duration.
 */
using UnityEngine;

public class DurationStatusEffectButton : StatusEffectHudButton
{
	private const string kPrefabPath = "UI/StatusEffect/DurationStatusEffectButton";

	[SerializeField]
	private UISprite _clockHandSprite;

	[SerializeField]
	private UISprite _staticClockSprite;

	[SerializeField]
	private UILabel _countdownLabel;

	public static DurationStatusEffectButton CreateDuration(LogicEffect effect, GameObject parent)
	{
		GameObject prefab = Resources.Load(kPrefabPath) as GameObject;
		GameObject instance = NGUITools.AddChild(parent, prefab);
		DurationStatusEffectButton button = instance.GetComponent<DurationStatusEffectButton>();
		return button;
	}

	protected virtual void Update()
	{
		float elapsed = Mathf.Max(0f, TimeManager.ElapsedTime - Effect.AppliedTime);
		// Duration is in ticks, so it is converted to seconds. Remaining seconds round up, e.g. 10
		// s with 3.2 elapsed shows 7, and the hand's fraction is clamped to 0..1.
		float duration = Effect.ClientStats.Duration * TimeManager.SecondsPerTick;
		_countdownLabel.SetValue(Mathf.CeilToInt(duration - elapsed));
		float angle = -360f * Mathf.Clamp01(elapsed / duration);
		_clockHandSprite.transform.localEulerAngles = Vector3.forward * angle;
	}
}
