// Stand-in for NGUI's NGUITools and NGUIMath: child creation, destruction, depth, camera lookup and widget bounds.
using UnityEngine;

public static class NGUITools
{
	/// <summary>Instantiates the prefab (or makes an empty object when there is none) under parent, at its origin, unscaled, on its layer.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject();
		if (parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>Unparents a GameObject at once, so its old parent no longer lists it, and destroys it at frame end.</summary>
	public static void Destroy(Object obj)
	{
		if (obj == null)
			return;
		if (obj is GameObject)
			((GameObject)obj).transform.parent = null;
		Object.Destroy(obj);
	}

	public static int CalculateNextDepth(GameObject go)
	{
		int depth = -1;
		foreach (UIWidget widget in go.GetComponentsInChildren<UIWidget>())
			depth = Mathf.Max(depth, widget.depth);
		return depth + 1;
	}

	public static Camera FindCameraForLayer(int layer)
	{
		foreach (Camera camera in Camera.allCameras)
			if ((camera.cullingMask & (1 << layer)) != 0)
				return camera;
		return null;
	}
}

public static class NGUIMath
{
	/// <summary>Bounds, in root's space, of the boxes of the widgets under root (a widget's box is its unit square, scaled by its transform).</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform root)
	{
		Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
		bool first = true;
		foreach (UIWidget widget in root.GetComponentsInChildren<UIWidget>())
		{
			Vector2 offset = widget.pivotOffset;
			foreach (Vector3 corner in new[] { new Vector3(offset.x, offset.y - 1f), new Vector3(offset.x + 1f, offset.y - 1f), new Vector3(offset.x, offset.y), new Vector3(offset.x + 1f, offset.y) })
			{
				Vector3 point = root.InverseTransformPoint(widget.transform.TransformPoint(corner));
				if (first)
					bounds = new Bounds(point, Vector3.zero);
				else
					bounds.Encapsulate(point);
				first = false;
			}
		}
		return bounds;
	}

	/// <summary>Moves a panel by delta and shifts its clip back by the same amount, so the clip stays put while the contents scroll.</summary>
	internal static void MovePanel(Transform panel, Vector3 delta)
	{
		panel.localPosition += delta;
		UIPanel uiPanel = panel.GetComponent<UIPanel>();
		if (uiPanel != null)
			uiPanel.clipRange = new Vector4(uiPanel.clipRange.x - delta.x, uiPanel.clipRange.y - delta.y, uiPanel.clipRange.z, uiPanel.clipRange.w);
	}
}
