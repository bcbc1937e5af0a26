// Stand-in for UnityEngine.Component, Behaviour and Transform: the component side of the hierarchy with real transform maths.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Components reach their GameObject's transform and components through it. Transform stores
	/// only local position, rotation and scale, and works out world values by walking up its
	/// parents on each read. SetParent silently refuses a parent that is the transform itself or
	/// one of its descendants. By default it keeps the world pose, and it tells the GameObject to
	/// propagate activation when activeInHierarchy changes.
	/// </summary>
	public class Component : Object
	{
		internal GameObject _gameObject;

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject?.transform; } }

		public override string name
		{
			get { return _gameObject != null ? _gameObject.name : _name; }
			set { if (_gameObject != null) _gameObject.name = value; else _name = value; }
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Light light { get { return GetComponent<Light>(); } }

		public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour mb && !_destroyed && mb._awoken && _gameObject.activeInHierarchy)
				{
					if (value) mb.Activate();
					else mb.Deactivate(false);
				}
			}
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> _children = new List<Transform>();
		internal Vector3 _localPosition;
		internal Quaternion _localRotation = Quaternion.identity;
		internal Vector3 _localScale = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }
		public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }
		public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }
		public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { _localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return ReferenceEquals(_parent, null) ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = ReferenceEquals(_parent, null) ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return ReferenceEquals(_parent, null) ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = ReferenceEquals(_parent, null) ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return ReferenceEquals(_parent, null) ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				var local = Matrix4x4.TRS(_localPosition, _localRotation, _localScale);
				return ReferenceEquals(_parent, null) ? local : _parent.localToWorldMatrix * local;
			}
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			var p = _localPosition + _localRotation * Vector3.Scale(_localScale, point);
			return ReferenceEquals(_parent, null) ? p : _parent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			if (!ReferenceEquals(_parent, null)) point = _parent.InverseTransformPoint(point);
			var p = Quaternion.Inverse(_localRotation) * (point - _localPosition);
			return new Vector3(Div(p.x, _localScale.x), Div(p.y, _localScale.y), Div(p.z, _localScale.z));
		}

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public Transform parent { get { return _parent; } set { SetParent(value, true); } }

		public void SetParent(Transform newParent, bool worldPositionStays = true)
		{
			if (ReferenceEquals(newParent, _parent)) return;
			for (var t = newParent; !ReferenceEquals(t, null); t = t._parent) if (ReferenceEquals(t, this)) return;
			bool was = _gameObject.activeInHierarchy;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			_parent?._children.Remove(this);
			_parent = newParent;
			newParent?._children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				var parentScale = ReferenceEquals(newParent, null) ? Vector3.one : newParent.lossyScale;
				_localScale = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
			}
			if (was != _gameObject.activeInHierarchy) _gameObject.PropagateActivation(!was);
		}

		public Transform root { get { var t = this; while (!ReferenceEquals(t._parent, null)) t = t._parent; return t; } }
		public int childCount { get { return _children.Count; } }
		public Transform GetChild(int index) { return _children[index]; }
		public IEnumerator GetEnumerator() { return _children.ToArray().GetEnumerator(); }

		public bool IsChildOf(Transform parent)
		{
			for (var t = this; !ReferenceEquals(t, null); t = t._parent) if (ReferenceEquals(t, parent)) return true;
			return false;
		}

		public Transform Find(string name)
		{
			var t = this;
			foreach (var part in name.Split('/'))
			{
				if (part.Length == 0) continue;
				t = t._children.Find(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		public void Translate(Vector3 translation) { position += TransformDirection(translation); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
		public void Rotate(Vector3 eulerAngles) { _localRotation = _localRotation * Quaternion.Euler(eulerAngles); }
		public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle)); }

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			var q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			var dir = worldPosition - position;
			if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
		}
	}
}
