// Stand-in for Unity's player loop: the frame loop the host and tests drive (Start, Update, coroutines, LateUpdate, destroys, time).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return (float)Engine._time; } }
		/// <summary>
		/// Unity measures deltaTime from the real gap between frames, but here it is always the
		/// fixed Engine.FrameTime times timeScale, so every frame has the same length.
		/// </summary>
		public static float deltaTime { get { return Engine.FrameTime * timeScale; } }
		/// <summary>
		/// In Unity this counts wall-clock seconds since startup. Here it grows by FrameTime only
		/// at the end of each Step and ignores timeScale, so it stands still between frames and
		/// while no frame runs.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)Engine._realtime; } }
		public static float timeScale { get; set; } = 1f;
	}

	public static class Engine
	{
		private static readonly List<GameObject> _objects = new List<GameObject>();
		private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
		private static readonly List<Object> _destroyQueue = new List<Object>();
		private static readonly List<KeyValuePair<Object, double>> _timedDestroys = new List<KeyValuePair<Object, double>>();
		private static readonly List<KeyValuePair<string, bool>> _levelQueue = new List<KeyValuePair<string, bool>>();
		private static bool _inFrame;
		internal static double _time;
		internal static double _realtime;
		internal static int _frame;

		/// <summary>Game seconds per frame (unscaled); Time.deltaTime is this times Time.timeScale.</summary>
		public static float FrameTime { get; set; } = 1f / 30f;

		/// <summary>Folder that Resources.Load reads text assets from.</summary>
		public static string ResourcesRoot { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static bool QuitRequested { get; internal set; }

		/// <summary>Raised at the end of the frame in which Application.LoadLevel* was called: (level name, additive).</summary>
		public static event Action<string, bool> LevelLoaded;

		public static void Reset()
		{
			// As when the app quits: every script gets OnApplicationQuit, then OnDisable and OnDestroy.
			Broadcast("OnApplicationQuit");
			foreach (var go in _objects.ToArray()) if (ReferenceEquals(go.transform._parent, null)) DestroyNow(go);
			_objects.Clear();
			foreach (var c in _coroutines) c._finished = true;
			_coroutines.Clear();
			_destroyQueue.Clear();
			_timedDestroys.Clear();
			_levelQueue.Clear();
			_time = _realtime = 0;
			_frame = 0;
			_inFrame = false;
			Time.timeScale = 1f;
			QuitRequested = false;
			LevelLoaded = null;
			Application.loadedLevelName = "";
			Debug.Callback = null;
			PlayerPrefs.ClearCache();
			Resources.ClearCache();
			LayerMask.ClearNames();
		}

		public static void Step()
		{
			_inFrame = true;
			try
			{
				for (int pass = 0; pass < 10 && RunStarts(); pass++) { }
				foreach (var mb in Behaviours()) if (mb._started && Runs(mb)) Messages.Send(mb, "Update");
				ResumeCoroutines(false);
				foreach (var mb in Behaviours()) if (mb._started && Runs(mb)) Messages.Send(mb, "LateUpdate");
				ResumeCoroutines(true);
				LoadLevels();
				for (int i = _timedDestroys.Count - 1; i >= 0; i--)
				{
					if (_timedDestroys[i].Value > _time) continue;
					_destroyQueue.Add(_timedDestroys[i].Key);
					_timedDestroys.RemoveAt(i);
				}
				while (_destroyQueue.Count > 0)
				{
					var batch = _destroyQueue.ToArray();
					_destroyQueue.Clear();
					foreach (var obj in batch) DestroyNow(obj);
				}
				_objects.RemoveAll(go => go._destroyed);
				_coroutines.RemoveAll(c => c._finished);
			}
			finally
			{
				_inFrame = false;
				_frame++;
				_time += FrameTime * Time.timeScale;
				_realtime += FrameTime;
			}
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) Step();
		}

		/// <summary>Steps until the condition holds (checked before each frame and at the end); false if maxFrames ran out first.</summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition()) return true;
				Step();
			}
			return condition();
		}

		/// <summary>Runs as many frames as cover the given seconds of unscaled time.</summary>
		public static void RunSeconds(float seconds) { RunFrames((int)Math.Ceiling(seconds / FrameTime - 1e-4)); }

		internal static void Broadcast(string message)
		{
			foreach (var mb in Behaviours()) if (!mb._destroyed && mb._gameObject.activeInHierarchy) Messages.Send(mb, message, null);
		}

		internal static int WaitFrame { get { return _inFrame ? _frame : _frame - 1; } }

		internal static void Register(GameObject go) { _objects.Add(go); }

		/// <summary>Makes a GameObject tree the prefab at a Resources path: it leaves the scene, and Resources.Load returns it to instantiate.</summary>
		public static void AddPrefab(string path, GameObject prefab)
		{
			_objects.RemoveAll(go => go.transform.IsChildOf(prefab.transform));
			Resources._prefabs[path] = prefab;
		}

		internal static IEnumerable<GameObject> LiveObjects()
		{
			for (int i = 0; i < _objects.Count; i++) if (!_objects[i]._destroyed) yield return _objects[i];
		}

		private static List<MonoBehaviour> Behaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (var go in _objects)
			{
				if (go._destroyed) continue;
				foreach (var c in go._components) if (c is MonoBehaviour mb && !mb._destroyed) list.Add(mb);
			}
			return list;
		}

		private static bool Runs(MonoBehaviour mb) { return !mb._destroyed && mb._enabled && mb._gameObject.activeInHierarchy; }

		private static bool RunStarts()
		{
			bool any = false;
			foreach (var mb in Behaviours())
			{
				if (mb._started || !mb._awoken || !Runs(mb)) continue;
				mb._started = true;
				any = true;
				Messages.Send(mb, "Start");
			}
			return any;
		}

		private static void LoadLevels()
		{
			while (_levelQueue.Count > 0)
			{
				var level = _levelQueue[0];
				_levelQueue.RemoveAt(0);
				if (!level.Value)
				{
					foreach (var go in new List<GameObject>(LiveObjects()))
					{
						if (ReferenceEquals(go.transform._parent, null) && !go._dontDestroyOnLoad) DestroyNow(go);
					}
					Application.loadedLevelName = level.Key;
				}
				LevelLoaded?.Invoke(level.Key, level.Value);
			}
		}

		internal static void QueueLevel(string name, bool additive) { _levelQueue.Add(new KeyValuePair<string, bool>(name, additive)); }

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (delay <= 0f) _destroyQueue.Add(obj);
			else _timedDestroys.Add(new KeyValuePair<Object, double>(obj, _time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj._destroyed) return;
			switch (obj)
			{
				case GameObject go:
					var all = new List<GameObject>();
					Subtree(go, all);
					if (go.activeInHierarchy)
					{
						foreach (var g in all) foreach (var mb in g.GetComponents<MonoBehaviour>()) mb.Deactivate(true);
					}
					foreach (var g in all) foreach (var mb in g.GetComponents<MonoBehaviour>()) if (mb._awoken) Messages.Send(mb, "OnDestroy");
					foreach (var g in all)
					{
						foreach (var c in g._components) c._destroyed = true;
						g._destroyed = true;
						StopAll(g);
					}
					go.transform._parent?._children.Remove(go.transform);
					break;
				case Transform t:
					Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
					break;
				case Component c:
					if (c is MonoBehaviour behaviour)
					{
						behaviour.Deactivate(true);
						if (behaviour._awoken) Messages.Send(behaviour, "OnDestroy");
						StopCoroutines(behaviour, null);
					}
					c._destroyed = true;
					c._gameObject._components.Remove(c);
					break;
				default:
					obj._destroyed = true;
					break;
			}
		}

		private static void Subtree(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (var child in go.transform._children) Subtree(child._gameObject, all);
		}

		private static void StopAll(GameObject go)
		{
			foreach (var c in _coroutines) if (ReferenceEquals(c._owner._gameObject, go)) c._finished = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (routine == null) return null;
			if (owner._destroyed || !owner._gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(owner, routine, name);
			_coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach (var c in _coroutines)
			{
				if (ReferenceEquals(c._owner, owner) && (name == null || c._name == name)) c._finished = true;
			}
		}

		private static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (var c in _coroutines.ToArray())
			{
				if (c._finished) continue;
				bool ready;
				switch (c._wait)
				{
					case Coroutine.Wait.EndOfFrame: ready = endOfFrame; break;
					case Coroutine.Wait.Frame: ready = !endOfFrame && _frame > c._waitFrame; break;
					case Coroutine.Wait.Seconds: ready = !endOfFrame && _frame > c._waitFrame && _time + 1e-6 >= c._until; break;
					case Coroutine.Wait.Poll: ready = !endOfFrame && _frame > c._waitFrame && c._poll(); break;
					default: ready = false; break;
				}
				if (ready) Advance(c);
			}
		}

		private static void Advance(Coroutine c)
		{
			while (!c._finished)
			{
				bool more;
				try { more = c._routine.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
				}
				if (c._finished) return;
				if (!more)
				{
					c._finished = true;
					foreach (var waiter in c._waiters) Advance(waiter);
					return;
				}
				c._waitFrame = WaitFrame;
				Coroutine child = null;
				switch (c._routine.Current)
				{
					case WaitForEndOfFrame _:
						c._wait = Coroutine.Wait.EndOfFrame;
						return;
					case WaitForSeconds w:
						c._wait = Coroutine.Wait.Seconds;
						c._until = _time + w._seconds;
						return;
					case AsyncOperation op:
						c._wait = Coroutine.Wait.Poll;
						c._poll = () => op.isDone;
						return;
					case WWW www:
						c._wait = Coroutine.Wait.Poll;
						c._poll = () => www.isDone;
						return;
					case Coroutine nested:
						child = nested;
						break;
					case IEnumerator routine:
						child = StartCoroutine(c._owner, routine, null);
						break;
					default:
						c._wait = Coroutine.Wait.Frame;
						return;
				}
				if (child == null || child._finished) continue;
				c._wait = Coroutine.Wait.Child;
				child._waiters.Add(c);
				return;
			}
		}
	}
}
