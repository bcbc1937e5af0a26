/*
 * Shows a short text label under the effects panel that rises 50 UI units and fades out over two
 * seconds, then destroys itself.
 */
using UnityEngine;

public class FloatingText : MonoBehaviour
{

	private const float duration = 2f;

	public UILabel Label;

	private float startTime;

	private Vector3 targetPosition;

	private bool isUIPosition;

	private readonly Vector3 distance = new Vector2(0f, 50f);

	public static FloatingText Create(string text, Vector3 position, Color color, bool isUIPosition = false)
	{
		GameObject prefab = Resources.Load("UIEffects/FloatingText") as GameObject;
		GameObject instance = NGUITools.AddChild(GUIEffectsPanel.Instance.gameObject, prefab);
		FloatingText floatingText = instance.GetComponent<FloatingText>();
		floatingText.isUIPosition = isUIPosition;
		floatingText.Label.SetFormat(text);
		floatingText.Label.color = color;
		floatingText.targetPosition = position;
		floatingText.startTime = Time.time;
		// Runs one update at once so the label is placed before it is first drawn.
		floatingText.Update();
		return floatingText;
	}

	private void Update()
	{
		float progress = (Time.time - startTime) / 2f;
		if (progress > 1f)
		{
			Object.Destroy(base.gameObject);
			return;
		}
		if (isUIPosition)
		{
			// UI positions are used directly, pulled one unit forward in z; world positions are
			// projected to UI every frame.
			base.transform.position = Vector3Utility.ModifyZ(targetPosition, targetPosition.z - 1f);
		}
		else
		{
			base.transform.position = Coords.WorldToUiWithZ(targetPosition);
		}
		Vector3 localPosition = base.transform.localPosition;
		// The offset grows with progress, e.g. at one second the label is 25 units up with alpha
		// 0.5.
		localPosition += distance * progress;
		base.transform.localPosition = localPosition;
		Label.alpha = 1f - progress;
		Color effectColor = Label.effectColor;
		effectColor.a = 1f - progress;
		Label.effectColor = effectColor;
	}
}
