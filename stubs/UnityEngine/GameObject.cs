// Stand-in for UnityEngine.GameObject: components, activation (Awake/OnEnable/OnDisable), lookups and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _dontDestroyOnLoad;
		private readonly Transform _transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			_name = name;
			_transform = new Transform();
			Attach(_transform);
			Engine.Register(this);
		}

		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (var type in components) AddComponent(type);
		}

		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Unity rejects a layer outside 0 to 31 and logs an error, but this stub stores any
		/// integer.
		/// </summary>
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		public bool isStatic { get; set; }
		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (var t = _transform; !ReferenceEquals(t, null); t = t._parent) if (!t._gameObject._activeSelf) return false;
				return true;
			}
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		public void SetActive(bool value)
		{
			if (_activeSelf == value) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy) PropagateActivation(!was);
		}

		internal void PropagateActivation(bool active)
		{
			foreach (var c in _components.ToArray())
			{
				if (_destroyed || activeInHierarchy != active) return;
				if (c is MonoBehaviour mb && !mb._destroyed)
				{
					if (active) mb.Activate();
					else mb.Deactivate(true);
				}
			}
			foreach (var child in _transform._children.ToArray())
			{
				if (!child._destroyed && child._gameObject._activeSelf) child._gameObject.PropagateActivation(active);
			}
		}

		internal void Attach(Component c)
		{
			c._gameObject = this;
			_components.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (var t in required.Types) if (t != null && GetComponent(t) == null) AddComponent(t);
			}
			var c = (Component)Activator.CreateInstance(componentType, true);
			Cloner.InitCollections(c);
			Attach(c);
			if (c is MonoBehaviour mb && activeInHierarchy) mb.Activate();
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (var c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component[] GetComponents(Type type) { return Collect<Component>(type, false, true); }
		public T[] GetComponents<T>() { return Collect<T>(typeof(T), false, true); }

		public Component GetComponentInChildren(Type type)
		{
			var found = Collect<Component>(type, true, false, true);
			return found.Length > 0 ? found[0] : null;
		}

		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return Collect<Component>(type, true, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(typeof(T), true, includeInactive); }

		private T[] Collect<T>(Type type, bool children, bool includeInactive, bool firstOnly = false)
		{
			var result = new List<T>();
			Collect(type, children, includeInactive, firstOnly, result);
			return result.ToArray();
		}

		private void Collect<T>(Type type, bool children, bool includeInactive, bool firstOnly, List<T> result)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (var c in _components)
			{
				if (c._destroyed || !type.IsInstanceOfType(c)) continue;
				result.Add((T)(object)c);
				if (firstOnly) return;
			}
			if (!children) return;
			foreach (var child in _transform._children)
			{
				if (firstOnly && result.Count > 0) return;
				if (!child._destroyed) child._gameObject.Collect(type, true, includeInactive, firstOnly, result);
			}
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool received = false;
			if (activeInHierarchy)
			{
				foreach (var c in _components.ToArray())
				{
					if (c is MonoBehaviour mb && !mb._destroyed && Messages.Send(mb, methodName, value)) received = true;
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			var path = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			if (path.Length == 0) return null;
			string rest = string.Join("/", path, 1, path.Length - 1);
			foreach (var go in Engine.LiveObjects())
			{
				if (go.name != path[0] || !go.activeInHierarchy || (path.Length > 1 && !ReferenceEquals(go._transform._parent, null))) continue;
				if (path.Length == 1) return go;
				var t = go._transform.Find(rest);
				if (t != null && t._gameObject.activeInHierarchy) return t._gameObject;
			}
			return null;
		}
	}
}
