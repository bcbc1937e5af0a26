// Stand-in for NGUI's roots, camera, panels and layout components (early 2.x): they hold their values, grids arrange their children, panels scroll and spring by moving and re-clipping.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public static List<UIRoot> list = new List<UIRoot>();

	/// <summary>Height of the screen in UI units.</summary>
	public int manualHeight = 768;

	void OnEnable() { list.Add(this); }

	void OnDisable() { list.Remove(this); }
}

/// <summary>Event state of the touch being handled; nothing is handled, as the engine stand-in reports no touches.</summary>
public class UICamera : MonoBehaviour
{
	public class MouseOrTouch { }

	public static bool allowMultiTouch = true;
	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;
	public static int currentTouchID;
	public static Vector2 lastTouchPosition;
	public static RaycastHit lastHit;
	public static GameObject fallThrough;
}

public class UIPanel : MonoBehaviour
{
	/// <summary>Clip centre (x, y) in the panel's space and size (z, w).</summary>
	public Vector4 clipRange;
}

public class UIGrid : MonoBehaviour
{
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public int maxPerLine;
	public bool repositionNow;

	void Start() { Reposition(); }

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>Places the active children in rows of maxPerLine (one row when 0), cellWidth apart, rows cellHeight apart downwards.</summary>
	public void Reposition()
	{
		int x = 0, y = 0;
		for (int i = 0; i < transform.childCount; ++i)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf)
				continue;
			child.localPosition = new Vector3(cellWidth * x, -cellHeight * y, child.localPosition.z);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}

public class UIAnchor : MonoBehaviour
{
	public float depthOffset;
	public UIWidget widgetContainer;
}

public class UIStretch : MonoBehaviour
{
	public enum Style { None, BasedOnHeight, BasedOnWidth }

	public Style style;
	public Vector2 relativeSize = Vector2.one;

	/// <summary>Scales the object to the screen's height or width in UI units (the root's height) times relativeSize.</summary>
	public void Update()
	{
		if (style == Style.None)
			return;
		float height = UIRoot.list.Count > 0 ? UIRoot.list[0].manualHeight : Screen.height;
		float size = style == Style.BasedOnHeight ? height : height * Screen.width / Screen.height;
		transform.localScale = new Vector3(size * relativeSize.x, size * relativeSize.y, transform.localScale.z);
	}
}

public class UIDraggablePanel : MonoBehaviour
{
	public delegate void OnDragFinished();
	public delegate void OnDragNotification();

	public OnDragFinished onDragFinished;
	public OnDragNotification onDrag;
	public float momentumAmount = 35f;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	public void Press(bool pressed)
	{
		if (!pressed && onDragFinished != null)
			onDragFinished();
	}

	public void Drag(Vector2 delta)
	{
		NGUIMath.MovePanel(transform, delta);
		if (onDrag != null)
			onDrag();
	}

	public void ScrollHorizontalAbsolute(float x) { NGUIMath.MovePanel(transform, new Vector3(panel.clipRange.x - x, 0f)); }

	public void ScrollVerticalAbsolute(float y) { NGUIMath.MovePanel(transform, new Vector3(0f, panel.clipRange.y - y)); }

	public void ResetPosition() { NGUIMath.MovePanel(transform, new Vector3(panel.clipRange.x, panel.clipRange.y)); }
}

public class UIDragPanelContents : MonoBehaviour { }

public class UISpriteAnimation : MonoBehaviour { }

/// <summary>Moves a panel towards a target position over the frames, keeping its clip in place.</summary>
public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;
	internal Action onFinished;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel spring = go.GetComponent<SpringPanel>();
		if (spring == null)
			spring = go.AddComponent<SpringPanel>();
		spring.target = pos;
		spring.strength = strength;
		spring.onFinished = null;
		spring.enabled = true;
		return spring;
	}

	void Update()
	{
		Vector3 now = transform.localPosition;
		Vector3 next = Vector3.Lerp(now, target, Mathf.Clamp01(strength * Time.deltaTime));
		bool done = (next - target).magnitude < 0.01f;
		NGUIMath.MovePanel(transform, (done ? target : next) - now);
		if (done)
		{
			enabled = false;
			if (onFinished != null)
				onFinished();
		}
	}
}

/// <summary>Springs the enclosing panel so that a child of this object sits at the clip centre.</summary>
public class UICenterOnChild : MonoBehaviour
{
	public float springStrength = 8f;
	public event Action onRecenterFinished;
	public event Action onRecenterFinishing;

	public void Recenter(int index)
	{
		Transform panel = transform;
		while (panel != null && panel.GetComponent<UIPanel>() == null)
			panel = panel.parent;
		if (panel == null || index < 0 || index >= transform.childCount)
			return;
		Vector4 clip = panel.GetComponent<UIPanel>().clipRange;
		Vector3 offset = panel.InverseTransformPoint(transform.GetChild(index).position) - new Vector3(clip.x, clip.y, 0f);
		offset.z = 0f;
		SpringPanel.Begin(panel.gameObject, panel.localPosition - offset, springStrength).onFinished = () =>
		{
			if (onRecenterFinishing != null)
				onRecenterFinishing();
			if (onRecenterFinished != null)
				onRecenterFinished();
		};
	}
}
