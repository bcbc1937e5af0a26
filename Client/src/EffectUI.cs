/*
 * Keeps a sectioned health bar over a target's tile, sized to the target's maximum health and fed
 * its current health fraction. Each frame, after movement, it repositions the bar, hides it when
 * off screen, and rescales it to a fixed world footprint.
 */
using UnityEngine;

public class EffectUI : MonoBehaviour
{

	public SectionedBar HealthBar;

	public LogicEffect Target;

	public Tile TargetTile;

	private static readonly Vector3 kHealthBarCameraOffset = new Vector3(0f, 0.5f, 0f);

	private static readonly Vector3 kHealthBarPixelOffset = new Vector3(0f, 1.5f, 0f);

	private static readonly Vector3 kBarWorldSize = new Vector3(1f, 0.2f, 0f);

	protected virtual void Start()
	{
		// One section per health point, e.g. MaxHealth 4 gives sections of 0.25.
		HealthBar.SetSectionAmount(1f / Target.MaxHealth);
		HealthBar.TrackedProperty = (SectionedBar.PercentDelegate)(() => (float)Target.Health / (float)Target.MaxHealth);
	}

	private void LateUpdate()
	{
		if (!(Target == null))
		{
			UpdateBars();
		}
	}

	private void UpdateBars()
	{
		Vector3 barPosition = Coords.ApplyCameraOffset(TargetTile.transform.position, kHealthBarCameraOffset);
		HealthBar.transform.position = Coords.WorldToUiWithZ(barPosition);
		HealthBar.transform.localPosition += kHealthBarPixelOffset;
		if (!Coords.IsWidgetOnScreen(HealthBar.Texture))
		{
			HealthBar.gameObject.SetActive(false);
			return;
		}
		HealthBar.gameObject.SetActive(true);
		// Projects the corners of a 1 by 0.2 world box into local UI space and scales this object
		// so the bar covers that span at the current zoom.
		Vector3 topRight = Coords.UiToLocalUi(Coords.WorldToUiWithZ(Coords.ApplyCameraOffset(barPosition, kBarWorldSize / 2f)));
		Vector3 bottomLeft = Coords.UiToLocalUi(Coords.WorldToUiWithZ(Coords.ApplyCameraOffset(barPosition, -kBarWorldSize / 2f)));
		Vector3 scaledSize = topRight - bottomLeft;
		Vector3 barSize = HealthBar.Size;
		base.transform.localScale = new Vector3(scaledSize.x / barSize.x, scaledSize.y / barSize.y, 1f);
	}
}
