// Stand-in for iTween (its Hashtable API): each tween is an iTween component that moves its values over "time" on the frame loop, applies them and sends its update and complete messages.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType { linear, easeOutQuad, easeOutCubic, easeInOutCubic, easeOutBack, easeOutSine, easeInSine, easeOutExpo }

	private Hashtable _args;
	private string _kind;
	private string _name;
	private bool _reverse;
	private bool _local;
	private bool _realTime;
	private EaseType _ease;
	private float _time;
	private float _delay;
	private float _elapsed;
	private float _lastRealTime;
	private bool _started;
	private object _from;
	private object _to;
	private UIWidget[] _widgets;

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", false); }
	public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, "move", true); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", false); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", false); }
	/// <summary>Fades the alpha of the NGUI widgets on the object and its children to "alpha".</summary>
	public static void FadeTo(GameObject target, Hashtable args) { Launch(target, args, "fade", false); }
	/// <summary>Sets the widgets' alpha to "alpha" at once and fades them back to the alpha each had.</summary>
	public static void FadeFrom(GameObject target, Hashtable args) { Launch(target, args, "fade", true); }
	/// <summary>Interpolates "from" to "to" (float, Vector2, Vector3 or Color), sending each value to "onupdate".</summary>
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", false); }

	public static Hashtable Hash(params object[] args)
	{
		Hashtable hash = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2)
			hash[args[i]] = args[i + 1];
		return hash;
	}

	/// <summary>One frame's step from current toward target at speed per second.</summary>
	public static Vector3 Vector3Update(Vector3 currentValue, Vector3 targetValue, float speed)
	{
		return Vector3.Lerp(currentValue, targetValue, speed * Time.deltaTime);
	}

	public static void Stop()
	{
		foreach (iTween tween in FindObjectsOfType(typeof(iTween)))
			tween.Halt();
	}

	public static void Stop(GameObject target) { Stop(target, t => true); }

	/// <summary>Stops the object's tweens of a kind (move, scale, rotate, fade, value) or of a name.</summary>
	public static void Stop(GameObject target, string type) { Stop(target, t => t._kind == type || t._name == type); }

	public static void StopByName(GameObject target, string name) { Stop(target, t => t._name == name); }

	public static void StopByName(string name)
	{
		foreach (iTween tween in FindObjectsOfType(typeof(iTween)))
			if (tween._name == name)
				tween.Halt();
	}

	private static void Stop(GameObject target, Func<iTween, bool> match)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
			if (match(tween))
				tween.Halt();
	}

	private static void Launch(GameObject target, Hashtable args, string kind, bool reverse)
	{
		args = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
		// A new move, scale, rotate or fade replaces the one of its kind running on the object.
		if (kind != "value")
			Stop(target, t => t._kind == kind);
		iTween tween = target.AddComponent<iTween>();
		tween._args = args;
		tween._kind = kind;
		tween._reverse = reverse;
		tween._name = args["name"] as string;
		tween._local = args["islocal"] is bool && (bool)args["islocal"];
		tween._realTime = args["ignoretimescale"] is bool && (bool)args["ignoretimescale"];
		tween._ease = args.Contains("easetype") ? (EaseType)args["easetype"] : EaseType.easeOutExpo;
		tween._time = Number(args, "time", 1f);
		tween._delay = Number(args, "delay", 0f);
		tween._lastRealTime = Time.realtimeSinceStartup;
		if (reverse)
			tween.Begin();
	}

	private static float Number(Hashtable args, string key, float fallback)
	{
		return args.Contains(key) ? Convert.ToSingle(args[key]) : fallback;
	}

	private void Begin()
	{
		_started = true;
		switch (_kind)
		{
			case "move":
				_from = _local ? transform.localPosition : transform.position;
				_to = Target((Vector3)_from, "position");
				break;
			case "scale":
				_from = transform.localScale;
				_to = Target((Vector3)_from, "scale");
				break;
			case "rotate":
				Vector3 a = _local ? transform.localEulerAngles : transform.eulerAngles, b = Target(a, "rotation");
				_from = a;
				_to = new Vector3(a.x + Turn(a.x, b.x), a.y + Turn(a.y, b.y), a.z + Turn(a.z, b.z));
				break;
			case "fade":
				_widgets = GetComponentsInChildren<UIWidget>();
				float[] now = Array.ConvertAll(_widgets, w => w.alpha), given = Array.ConvertAll(_widgets, w => Number(_args, "alpha", 0f));
				_from = now;
				_to = given;
				break;
			default:
				_from = _args["from"];
				_to = _args["to"];
				break;
		}
		if (_reverse)
		{
			object given = _to;
			_to = _from;
			_from = given;
			Apply(0f);
		}
	}

	/// <summary>Shortest turn from angle a to angle b, in degrees.</summary>
	private static float Turn(float a, float b) { return ((b - a) % 360f + 540f) % 360f - 180f; }

	private Vector3 Target(Vector3 current, string key)
	{
		Vector3 v = _args[key] is Vector3 ? (Vector3)_args[key] : current;
		return new Vector3(Number(_args, "x", v.x), Number(_args, "y", v.y), Number(_args, "z", v.z));
	}

	private void Update()
	{
		float now = Time.realtimeSinceStartup;
		_elapsed += _realTime ? now - _lastRealTime : Time.deltaTime;
		_lastRealTime = now;
		if (_elapsed < _delay)
			return;
		if (!_started)
			Begin();
		float t = _time > 0f ? Mathf.Clamp01((_elapsed - _delay) / _time) : 1f;
		Apply(Ease(_ease, t));
		if (t >= 1f)
		{
			Halt();
			Send("oncomplete", _args["oncompleteparams"]);
		}
	}

	private void Apply(float e)
	{
		switch (_kind)
		{
			case "move":
				if (_local)
					transform.localPosition = (Vector3)Lerp(_from, _to, e);
				else
					transform.position = (Vector3)Lerp(_from, _to, e);
				break;
			case "scale":
				transform.localScale = (Vector3)Lerp(_from, _to, e);
				break;
			case "rotate":
				if (_local)
					transform.localRotation = Quaternion.Euler((Vector3)Lerp(_from, _to, e));
				else
					transform.rotation = Quaternion.Euler((Vector3)Lerp(_from, _to, e));
				break;
			case "fade":
				for (int i = 0; i < _widgets.Length; ++i)
					if (_widgets[i] != null)
						_widgets[i].alpha = (float)Lerp(((float[])_from)[i], ((float[])_to)[i], e);
				break;
			default:
				Send("onupdate", Lerp(_from, _to, e));
				break;
		}
	}

	private static object Lerp(object from, object to, float e)
	{
		if (from is Vector3)
			return (Vector3)from + ((Vector3)to - (Vector3)from) * e;
		if (from is Vector2)
			return (Vector2)from + ((Vector2)to - (Vector2)from) * e;
		if (from is Color)
			return (Color)from + ((Color)to - (Color)from) * e;
		float a = Convert.ToSingle(from);
		return a + (Convert.ToSingle(to) - a) * e;
	}

	private static float Ease(EaseType type, float t)
	{
		switch (type)
		{
			case EaseType.easeOutQuad: return 1f - (1f - t) * (1f - t);
			case EaseType.easeOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
			case EaseType.easeInOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(2f - 2f * t, 3f) / 2f;
			case EaseType.easeOutBack: return 1f + 2.70158f * (t - 1f) * (t - 1f) * (t - 1f) + 1.70158f * (t - 1f) * (t - 1f);
			case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
			case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
			case EaseType.easeOutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			default: return t;
		}
	}

	/// <summary>Sends the message named by key to key + "target" (default this object), with value when there is one.</summary>
	private void Send(string key, object value)
	{
		string method = _args[key] as string;
		if (method == null)
			return;
		GameObject target = _args[key + "target"] as GameObject;
		if (target == null)
			target = gameObject;
		if (value != null)
			target.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
		else
			target.SendMessage(method, SendMessageOptions.DontRequireReceiver);
	}

	private void Halt()
	{
		_kind = _name = null;
		enabled = false;
		Destroy(this);
	}
}
