/*
 * Keeps one static instance that stacks overlays with only the top one active, and tracks
 * MinZDepth, the smallest DepthOffset among all Overlay objects found in the scene, standalone
 * ones included. Every static member goes through _instance, which Awake sets, so none can be used
 * before an OverlayManager has awakened. Pushing deactivates the previous top; popping fades the
 * top out, destroys it after 0.25 seconds and then reactivates the one beneath.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OverlayManager : MonoBehaviour
{
	public delegate void OverlayPoppedDelegate(Overlay overlay);

	private static OverlayManager _instance;

	private Stack<Overlay> _overlayStack;

	private float _minZDepth;

	public static float MinZDepth
	{
		get
		{
			return _instance._minZDepth;
		}
	}

	/// <summary>
	/// Initialize adds the tint before the first page is pushed, and DepthOffset is set before
	/// PushPage because, with an empty page stack, the push and its SetAnchorDepthOffsets run
	/// within that call.
	/// </summary>
	public static Overlay PushOverlay(Overlay overlay, OverlayPage firstPage, float depthOffset = 0f, bool fade = true)
	{
		if (_instance._overlayStack.Count > 0)
		{
			_instance._overlayStack.Peek().IsActive = false;
		}
		_instance._overlayStack.Push(overlay);
		overlay.transform.parent = _instance.transform;
		overlay.transform.localPosition = Vector3.zero;
		overlay.transform.localRotation = Quaternion.identity;
		overlay.transform.localScale = Vector3.one;
		overlay.gameObject.layer = _instance.gameObject.layer;
		overlay.Initialize();
		overlay.DepthOffset = depthOffset;
		overlay.IsActive = true;
		overlay.IsStandalone = false;
		overlay.PushPage(firstPage);
		overlay.FadeIn(fade);
		UpdateMinZDepth();
		return overlay;
	}

	/// <summary>
	/// Parents the overlay to the UI camera instead of the manager and never puts it on the overlay
	/// stack, so the overlay closes itself through Overlay.DoClose.
	/// </summary>
	public static Overlay CreateStandalone(Overlay overlay, OverlayPage firstPage, float depthOffset = 0f)
	{
		overlay.transform.parent = UI.UICamera.transform;
		overlay.transform.localPosition = Vector3.zero;
		overlay.transform.localRotation = Quaternion.identity;
		overlay.transform.localScale = Vector3.one;
		overlay.gameObject.layer = UI.UICamera.gameObject.layer;
		overlay.Initialize();
		overlay.DepthOffset = depthOffset;
		overlay.IsActive = true;
		overlay.IsStandalone = true;
		overlay.PushPage(firstPage);
		overlay.FadeIn();
		UpdateMinZDepth();
		return overlay;
	}

	public static void PopOverlay()
	{
		_instance.StartCoroutine(_instance.DoPopOverlay());
	}

	public static void PopAllOverlays()
	{
		_instance.StartCoroutine(_instance.DoPopAllOverlays());
	}

	public static int OverlayCount()
	{
		return _instance._overlayStack.Count;
	}

	public static Overlay PeekOverlay()
	{
		if (_instance._overlayStack.Count == 0)
		{
			return null;
		}
		return _instance._overlayStack.Peek();
	}

	public static void UpdateMinZDepth(bool waitOneFrame = false)
	{
		// StartCoroutine needs the manager to be active in the hierarchy; while it is inactive the
		// update is skipped and MinZDepth keeps its old value.
		if (_instance.gameObject.activeInHierarchy)
		{
			_instance.StartCoroutine(_instance.DoUpdateMinZDepth(waitOneFrame));
		}
	}

	protected virtual void Awake()
	{
		_instance = this;
		_overlayStack = new Stack<Overlay>();
		_minZDepth = float.PositiveInfinity;
	}

	private IEnumerator DoPopOverlay()
	{
		if (_overlayStack.Count == 0)
		{
			Debug.LogError("Tried to pop Overlay off of empty Overlay stack");
			yield break;
		}
		Overlay overlay = _overlayStack.Pop();
		overlay.IsActive = false;
		overlay.FadeOut();
		yield return new WaitForSeconds(0.25f);
		Object.Destroy(overlay.gameObject);
		if (_overlayStack.Count > 0)
		{
			_overlayStack.Peek().IsActive = true;
		}
	}

	private IEnumerator DoPopAllOverlays()
	{
		if (_overlayStack.Count != 0)
		{
			// Only the top overlay needs deactivating, since the others were made inactive when
			// something was pushed over them.
			_overlayStack.Peek().IsActive = false;
			foreach (Overlay overlay in _overlayStack)
			{
				overlay.FadeOut();
			}
			yield return new WaitForSeconds(0.25f);
			while (_overlayStack.Count > 0)
			{
				Overlay poppedOverlay = _overlayStack.Pop();
				Object.Destroy(poppedOverlay.gameObject);
			}
		}
	}

	private IEnumerator DoUpdateMinZDepth(bool waitOneFrame)
	{
		if (waitOneFrame)
		{
			yield return null;
		}
		Overlay[] allOverlays = Object.FindObjectsOfType(typeof(Overlay)) as Overlay[];
		if (allOverlays.Length == 0)
		{
			_minZDepth = float.PositiveInfinity;
			yield break;
		}
		// For example, overlays with offsets 0 and -4.5 give a MinZDepth of -4.5; when none are
		// found, it resets to positive infinity.
		_minZDepth = allOverlays[0].DepthOffset;
		for (int i = 1; i < allOverlays.Length; i++)
		{
			if (allOverlays[i].DepthOffset < _minZDepth)
			{
				_minZDepth = allOverlays[i].DepthOffset;
			}
		}
	}
}
