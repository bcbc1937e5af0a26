// Stand-in for UnityEngine.Object: names, "fake null" after Destroy, Instantiate (clones with Unity's field rules), Destroy and lookups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public enum HideFlags
	{
		HideAndDontSave = 13
	}

	public class Object
	{
		private static int _nextId;
		private readonly int _id = Interlocked.Increment(ref _nextId);
		internal string _name = "";
		internal bool _destroyed;

		public virtual string name { get { return _name; } set { _name = value; } }
		public HideFlags hideFlags { get; set; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a._destroyed, bNull = ReferenceEquals(b, null) || b._destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }

		public override bool Equals(object other) { return (other == null || other is Object) && this == (Object)other; }
		public override int GetHashCode() { return _id; }
		public override string ToString() { return _destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, position, rotation); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!ReferenceEquals(obj, null)) Engine.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (!ReferenceEquals(obj, null)) Engine.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject._dontDestroyOnLoad = true;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (var go in Engine.LiveObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (var c in go._components) if (!c._destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			var result = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			found.CopyTo(result);
			return result;
		}

		internal Object ShallowCopy() { return (Object)MemberwiseClone(); }
	}

	// Instantiate: clones a GameObject tree with its components; serialized fields (public or [SerializeField]) are
	// copied and references into the cloned tree are pointed at the clones, as Unity does. Awake/OnEnable run afterwards.
	internal static class Cloner
	{
		private static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
			if (sourceGo == null)
			{
				// Unity gives an independent copy of an asset such as a material, but
				// MemberwiseClone here shares every reference field with the original, so a cloned
				// material edits the same property table, and the copy keeps the original's id and
				// hash code.
				var copy = original.ShallowCopy();
				copy._name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var root = CloneTree(sourceGo, null, map);
			root._name = sourceGo.name + "(Clone)";
			foreach (var pair in map)
			{
				if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, src.GetType(), map, 0);
			}
			root.transform.localPosition = position ?? sourceGo.transform.position;
			root.transform.localRotation = rotation ?? sourceGo.transform.rotation;
			root.transform.localScale = sourceGo.transform.localScale;
			root._activeSelf = sourceGo._activeSelf;
			if (root._activeSelf) root.PropagateActivation(true);
			return map[original];
		}

		private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.name);
			go._activeSelf = false;
			go.layer = src.layer;
			go.tag = src.tag;
			go.isStatic = src.isStatic;
			map[src] = go;
			map[src.transform] = go.transform;
			if (parent != null)
			{
				go.transform._parent = parent;
				parent._children.Add(go.transform);
				go.transform._localPosition = src.transform._localPosition;
				go.transform._localRotation = src.transform._localRotation;
				go.transform._localScale = src.transform._localScale;
			}
			foreach (var c in src._components.ToArray())
			{
				if (c is Transform || c._destroyed) continue;
				var copy = (Component)Activator.CreateInstance(c.GetType(), true);
				if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
				go.Attach(copy);
				map[c] = copy;
			}
			foreach (var child in src.transform._children.ToArray())
			{
				if (!child._destroyed) CloneTree(child.gameObject, go.transform, map);
			}
			if (parent != null) go._activeSelf = src._activeSelf;
			return go;
		}

		private static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
		{
			for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool builtIn = t.Namespace == "UnityEngine" && t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (!builtIn && (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !IsSerializable(f.FieldType))) continue;
					f.SetValue(dst, Remap(f.GetValue(src), map, depth));
				}
			}
		}

		// As Unity's serializer leaves them, serialized array and list fields of a new script are empty, never null.
		internal static void InitCollections(Component c)
		{
			for (var t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			{
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((f.FieldType.IsArray || f.FieldType.IsGenericType) && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
						&& IsSerializable(f.FieldType) && f.GetValue(c) == null)
						f.SetValue(c, f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
				}
			}
		}

		private static bool IsSerializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
			// Any struct passes here, while Unity serializes a script's own struct only when it
			// carries [Serializable], so on Instantiate this stub copies a field of an unmarked
			// struct that Unity would leave at its default.
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)
				|| (IsMarkedSerializable(t) && !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract);
		}

		private static bool IsMarkedSerializable(Type t) { return t.IsDefined(typeof(SerializableAttribute), false); }

		private static object Remap(object value, Dictionary<Object, Object> map, int depth)
		{
			switch (value)
			{
				case null:
				case string _:
					return value;
				case Object o:
					return map.TryGetValue(o, out var mapped) ? mapped : o;
				case Array a:
					var array = (Array)a.Clone();
					for (int i = 0; i < array.Length; i++) array.SetValue(Remap(array.GetValue(i), map, depth), i);
					return array;
				case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var newList = (IList)Activator.CreateInstance(value.GetType());
					foreach (var item in list) newList.Add(Remap(item, map, depth));
					return newList;
			}
			var type = value.GetType();
			if (type.IsValueType || depth >= 7 || !IsMarkedSerializable(type) || (type.Namespace ?? "").StartsWith("System")) return value;
			var clone = MemberwiseCloneMethod.Invoke(value, null);
			CopyFields(value, clone, type, map, depth + 1);
			return clone;
		}
	}
}
