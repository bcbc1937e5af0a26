// Stand-in for Unity's colliders, rays, planes, layers and physics queries: plain maths; no physics scene, so raycasts hit nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		/// <summary>
		/// Unity reports the world-space box that the collider's shape covers; this base collider
		/// gives an empty box at the object's position.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				var scale = transform.lossyScale;
				var s = Vector3.Scale(size, new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
				return new Bounds(transform.TransformPoint(center), s);
			}
		}
	}

	public struct Ray
	{
		private Vector3 _direction;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			_direction = direction.normalized;
		}

		public Vector3 origin { get; set; }
		public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
		public Vector3 GetPoint(float distance) { return origin + _direction * distance; }
		public override string ToString() { return "Origin: " + origin + ", Dir: " + _direction; }
	}

	public struct Plane
	{
		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			normal = inNormal.normalized;
			distance = -Vector3.Dot(normal, inPoint);
		}

		public Vector3 normal { get; set; }
		public float distance { get; set; }

		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, normal);
			float toPlane = -Vector3.Dot(ray.origin, normal) - distance;
			if (Mathf.Approximately(along, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = toPlane / along;
			return enter > 0f;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; set; }
		public Vector3 point { get; set; }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = -5)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance = Mathf.Infinity, int layerMask = -5) { return new RaycastHit[0]; }
	}

	public struct LayerMask
	{
		private static readonly List<string> _names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water" };

		public int value { get; set; }

		public static implicit operator int(LayerMask mask) { return mask.value; }

		/// <summary>Unity's built-in layers keep their numbers; a layer the project defined gets the next user layer (from 8) when first named.</summary>
		public static int NameToLayer(string layerName)
		{
			lock (_names)
			{
				int index = _names.IndexOf(layerName);
				if (index >= 0) return index;
				while (_names.Count < 8) _names.Add(null);
				if (_names.Count >= 32) return -1;
				_names.Add(layerName);
				return _names.Count - 1;
			}
		}

		internal static void ClearNames() { lock (_names) _names.RemoveRange(5, _names.Count - 5); }
	}
}
