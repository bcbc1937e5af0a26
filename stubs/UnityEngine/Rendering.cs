// Stand-in for Unity's cameras, renderers, materials, shaders, textures and drawing calls: they hold their values and draw nothing; camera projections are real maths.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2
	}

	public enum DepthTextureMode
	{
		None = 0
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1
	}

	public enum TextureWrapMode
	{
		Clamp = 1
	}

	public enum TextureFormat
	{
		ARGB32 = 5
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public float depth;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;
		public DepthTextureMode depthTextureMode;

		/// <summary>The first enabled, active camera tagged "MainCamera", else the first enabled, active camera.</summary>
		public static Camera main
		{
			get
			{
				var cameras = allCameras;
				foreach (var c in cameras) if (c.gameObject.tag == "MainCamera") return c;
				// Unity returns null when no enabled camera is tagged MainCamera; falling back to
				// the first camera found is this stub's own rule.
				return cameras.Length > 0 ? cameras[0] : null;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				var cameras = new List<Camera>();
				foreach (var go in Engine.LiveObjects()) if (go.activeInHierarchy) foreach (var c in go.GetComponents<Camera>()) if (c.enabled) cameras.Add(c);
				return cameras.ToArray();
			}
		}

		/// <summary>The camera rendering right now: none, as nothing renders.</summary>
		public static Camera current { get { return null; } }

		/// <summary>
		/// Unity measures pixelRect against targetTexture when one is set; this stub always scales
		/// the viewport rect by the screen size.
		/// </summary>
		public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
		public float aspect { get { var r = pixelRect; return r.height == 0f ? 1f : r.width / r.height; } }

		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView;
			orthographic = other.orthographic;
			orthographicSize = other.orthographicSize;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			depth = other.depth;
			cullingMask = other.cullingMask;
			clearFlags = other.clearFlags;
			backgroundColor = other.backgroundColor;
			rect = other.rect;
			targetTexture = other.targetTexture;
			depthTextureMode = other.depthTextureMode;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}

		public void RenderWithShader(Shader shader, string replacementTag) { }

		private Matrix4x4? _projection;

		/// <summary>Unity's projection (camera space looks down -z) unless the code set its own.</summary>
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (_projection.HasValue) return _projection.Value;
				float n = nearClipPlane, f = farClipPlane;
				var m = new Matrix4x4();
				if (orthographic)
				{
					m.m00 = 1f / (orthographicSize * aspect);
					m.m11 = 1f / orthographicSize;
					m.m22 = -2f / (f - n);
					m.m23 = -(f + n) / (f - n);
					m.m33 = 1f;
				}
				else
				{
					float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
					m.m00 = 1f / (t * aspect);
					m.m11 = 1f / t;
					m.m22 = -(f + n) / (f - n);
					m.m23 = -2f * f * n / (f - n);
					m.m32 = -1f;
				}
				return m;
			}
			set { _projection = value; }
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			// Solves the projection for the camera-space x, y that land on the viewport point at the given depth.
			var m = projectionMatrix;
			float nx = position.x * 2f - 1f, ny = position.y * 2f - 1f, z = -position.z;
			float a = m.m00 - nx * m.m30, b = m.m01 - nx * m.m31, e = nx * (m.m32 * z + m.m33) - (m.m02 * z + m.m03);
			float c = m.m10 - ny * m.m30, d = m.m11 - ny * m.m31, g = ny * (m.m32 * z + m.m33) - (m.m12 * z + m.m13);
			float det = a * d - b * c;
			var local = new Vector3((e * d - b * g) / det, (a * g - e * c) / det, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			var m = projectionMatrix;
			float z = -l.z;
			float x = m.m00 * l.x + m.m01 * l.y + m.m02 * z + m.m03;
			float y = m.m10 * l.x + m.m11 * l.y + m.m12 * z + m.m13;
			float w = m.m30 * l.x + m.m31 * l.y + m.m32 * z + m.m33;
			return new Vector3((x / w + 1f) * 0.5f, (y / w + 1f) * 0.5f, l.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			var r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			var r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
		public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }

		public Ray ViewportPointToRay(Vector3 position)
		{
			var near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(near, ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f)) - near);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
	}

	public class Shader : Object
	{
		private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

		/// <summary>Every shader the code names exists (nothing is drawn with it).</summary>
		public static Shader Find(string name)
		{
			lock (_shaders)
			{
				// Unity returns null for a name that no shader has; here a new Shader with that
				// name is made and cached, and a cached one that was destroyed is replaced.
				if (!_shaders.TryGetValue(name, out var shader) || shader._destroyed) _shaders[name] = shader = new Shader { _name = name };
				return shader;
			}
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<string, object> _properties;

		public Material(Shader shader)
		{
			this.shader = shader;
			_properties = new Dictionary<string, object>();
		}

		/// <summary>Unity 4 builds a material from shader source; the shader is named as the source names it.</summary>
		public Material(string contents) : this(Shader.Find(Regex.Match(contents ?? "", "Shader\\s*\"([^\"]*)\"").Groups[1].Value)) { }

		public Material(Material source)
		{
			shader = source.shader;
			_name = source.name;
			_properties = new Dictionary<string, object>(source._properties);
		}

		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		/// <summary>True for a property this material holds a value for.</summary>
		public bool HasProperty(string propertyName) { return _properties.ContainsKey(propertyName) || _properties.ContainsKey(propertyName + "#scale"); }

		public void SetFloat(string propertyName, float value) { _properties[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
		public void SetColor(string propertyName, Color color) { _properties[propertyName] = color; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetVector(string propertyName, Vector4 vector) { _properties[propertyName] = vector; }
		public void SetTexture(string propertyName, Texture texture) { _properties[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
		public void SetTextureScale(string propertyName, Vector2 scale) { _properties[propertyName + "#scale"] = scale; }
		public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "#scale", Vector2.one); }

		private T Get<T>(string propertyName, T fallback) { return _properties.TryGetValue(propertyName, out var v) && v is T t ? t : fallback; }
	}

	public class Texture : Object
	{
		protected int _width;
		protected int _height;

		public int width { get { return _width; } }
		public int height { get { return _height; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		private Color[] _pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			_width = width;
			_height = height;
			this.format = format;
			_pixels = new Color[width * height];
		}

		public TextureFormat format { get; }

		public void SetPixels(Color[] colors) { _pixels = (Color[])colors.Clone(); }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			_width = width;
			_height = height;
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; }
		public RenderTextureFormat format { get; }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			// Unity hands out temporaries from a pool and may return one released earlier; this
			// stub makes a new texture on every call.
			return new RenderTexture(width, height, depthBuffer, format);
		}
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public static class GUI
	{
		public static void Label(Rect position, string text) { }
	}

	public class Renderer : Component
	{
		private Material[] _materials = new Material[0];
		private bool _instanced;

		public bool enabled { get; set; } = true;
		/// <summary>
		/// Unity gives the world-space box around the rendered mesh; this stub always gives an
		/// empty box at the object's position.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set { sharedMaterials = new[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])_materials.Clone(); }
			set { _materials = (Material[])value.Clone(); _instanced = false; }
		}

		/// <summary>As in Unity, the first use gives this renderer its own copies of its materials.</summary>
		public Material[] materials
		{
			get
			{
				if (!_instanced)
				{
					if (_materials.Length == 0) _materials = new[] { new Material((Shader)null) };
					for (int i = 0; i < _materials.Length; i++) _materials[i] = _materials[i] == null ? null : new Material(_materials[i]) { name = _materials[i].name + " (Instance)" };
					_instanced = true;
				}
				return (Material[])_materials.Clone();
			}
			set { _materials = (Material[])value.Clone(); _instanced = true; }
		}

		public Material material
		{
			get { return materials[0]; }
			set { materials = new[] { value }; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public bool updateWhenOffscreen { get; set; }
	}

	public class LineRenderer : Renderer
	{
		private Vector3[] _positions = new Vector3[0];

		public void SetVertexCount(int count) { Array.Resize(ref _positions, count); }
		public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
	}

	public class ParticleSystem : Component
	{
		public float startRotation { get; set; }
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
	}

	public class Projector : Behaviour
	{
		public bool isOrthoGraphic { get; set; }
		public float orthographicSize { get; set; } = 10f;
		public Material material { get; set; }
		public int ignoreLayers { get; set; }
	}

	public struct Matrix4x4
	{
		public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;

		public float this[int row, int column]
		{
			get { return this[row + column * 4]; }
			set { this[row + column * 4] = value; }
		}

		public float this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
					case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
					case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
					case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set
			{
				switch (index)
				{
					case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
					case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
					case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
					case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
					default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public static Matrix4x4 identity { get { return new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f }; } }

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			var m = identity;
			Vector3 x = q * new Vector3(s.x, 0f, 0f), y = q * new Vector3(0f, s.y, 0f), z = q * new Vector3(0f, 0f, s.z);
			m.m00 = x.x; m.m10 = x.y; m.m20 = x.z;
			m.m01 = y.x; m.m11 = y.y; m.m21 = y.z;
			m.m02 = z.x; m.m12 = z.y; m.m22 = z.z;
			m.m03 = pos.x; m.m13 = pos.y; m.m23 = pos.z;
			return m;
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			var r = new Matrix4x4();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
			return r;
		}
	}
}
