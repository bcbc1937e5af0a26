/*
 * Hosts toast notifications and is reached through static methods that use the instance registered
 * in Awake. Awake sizes an array with one entry per Slot. ShowMessage replaces whatever toast
 * occupies a slot with a new prefab instance. Each frame, Update destroys toasts that report
 * ShouldRemove, then assigns TargetHeight values to the rest so they stack toastSpacing apart;
 * each ToastNotification animates toward its own height.
 */
using UnityEngine;

public class ToastManager : MonoBehaviour
{
	public enum Slot
	{
		Message,
		/// <summary>
		/// A count rather than a real slot; it sets the array length.
		/// </summary>
		NumSlots
	}

	const float toastSpacing = 90.0f;

	[SerializeField]
	bool invertStack = false;

	ToastNotification[] notifications;
	static ToastManager instance;

	// Call this from other scripts: ToastManager.ShowMessage
	public static void ShowMessage(string spriteName, string format, params object[] values)
	{
		var slot = Slot.Message;
		int slotIndex = (int)slot;

		if (instance == null)
		{
			// Without an instance the message is only logged.
			Debug.LogError("No ToastManager instance found while trying to display toast: " + string.Format(format, values));
			return;
		}

		// Each slot holds one toast, so a new message destroys the old one immediately.
		if (instance.notifications[slotIndex] != null)
		{
			instance.RemoveNotification(slot);
		}

		// PathByScreen appends "Mobile" to the prefab path on mobile.
		GameObject toast = Resources.Load(UI.PathByScreen("UI/ToastNotification")) as GameObject;
		GameObject toastInstance = NGUITools.AddChild(instance.gameObject, toast);
		ToastNotification notification = toastInstance.GetComponent<ToastNotification>();
		notification.FadeDelay = ToastNotification.kFadeDelay;
		notification.Label.SetFormat(format, values);

		// An empty sprite name hides the icon instead of looking up a sprite.
		if (spriteName == string.Empty)
		{
			notification.Sprite.enabled = false;
		}
		else
		{
			notification.Sprite.spriteName = spriteName;
			notification.Sprite.MakePixelPerfect();
		}

		instance.notifications[slotIndex] = notification;
	}

	/// <summary>
	/// Reads instance directly, so a ToastManager's Awake must have run first.
	/// </summary>
	public static bool ShowingToast(Slot slot)
	{
		int slotIndex = (int)slot;
		return instance.notifications[slotIndex] != null;
	}

	public static void SetPosition(Vector3 position)
	{
		instance.transform.localPosition = position;
	}

	void RemoveNotification(Slot slot)
	{
		int slotIndex = (int)slot;
		GameObject.Destroy(notifications[slotIndex].gameObject);
		notifications[slotIndex] = null;
	}

	void  Awake()
	{
		notifications = new ToastNotification[(int)Slot.NumSlots];
		instance = this;
	}
	
	void Update()
	{
		// Faded toasts are removed before layout so they no longer take a stack position.
		for (int i = 0; i < notifications.Length; ++i)
		{
			if (notifications[i] != null && notifications[i].ShouldRemove())
			{
				RemoveNotification((Slot)i);
			}
		}

		// currIndex counts only occupied slots, so positions close up with no gaps.
		int currIndex = 0;
		for (int i = 0; i < notifications.Length; ++i)
		{
			if (notifications[i] != null)
			{
				int dir = invertStack ? -1 : 1;
				notifications[i].TargetHeight = currIndex * toastSpacing * dir;
				++currIndex;
			}
		}
	}
}
