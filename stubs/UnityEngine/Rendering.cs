// Stand-in for the Unity engine's rendering types (engine not rebuilt): renderers, materials, textures,
// sprites, meshes, text meshes, lights and cameras keep the values set on them and draw nothing.
// Camera maps screen pixels to world units as a plain orthographic view from its position.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Keep what is set on them and draw nothing; a Material holds its properties in one dictionary
	/// by name, and a Renderer copies its shared materials on the first read of materials.
	/// </summary>
	public class Material : Object
	{
		readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
		public Material() { }
		public Material(Material source) { name = source.name; foreach (var p in source.m_props) m_props[p.Key] = p.Value; }

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

		T Get<T>(string n, T fallback) => m_props.TryGetValue(n, out var v) && v is T t ? t : fallback;
		public void SetColor(string n, Color value) => m_props[n] = value;
		public Color GetColor(string n) => Get(n, Color.white);
		public void SetTexture(string n, Texture value) => m_props[n] = value;
		public Texture GetTexture(string n) => Get<Texture>(n, null);
		public void SetTextureOffset(string n, Vector2 offset) => m_props[n + "_Offset"] = offset;
	}

	public class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		[System.NonSerialized] bool m_instanced;
		public bool enabled { get; set; } = true;
		public Material[] sharedMaterials { get => (Material[])m_materials.Clone(); set { m_materials = value ?? new Material[0]; m_instanced = false; } }
		// The first read makes this renderer's own copies of its shared materials, as the engine does
		// (a renderer without any gets one blank material).
		public Material[] materials
		{
			get
			{
				if (!m_instanced)
				{
					m_materials = m_materials.Length == 0 ? new[] { new Material() } : m_materials.Select(m => m != null ? new Material(m) : null).ToArray();
					m_instanced = true;
				}
				return (Material[])m_materials.Clone();
			}
			set { m_materials = value ?? new Material[0]; m_instanced = true; }
		}
		public Material material { get => materials[0]; set => materials = new[] { value }; }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer
	{
		/// <summary>
		/// Leaves the given mesh untouched, while Unity fills it with the renderer's current pose.
		/// </summary>
		public void BakeMesh(Mesh mesh) { }
	}
	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
	public class LineRenderer : Renderer
	{
		readonly List<Vector3> m_positions = new List<Vector3>();
		public void SetPosition(int index, Vector3 position)
		{
			while (m_positions.Count <= index) m_positions.Add(Vector3.zero);
			m_positions[index] = position;
		}
	}

	public class Mesh : Object { }

	public class Texture : Object { }

	public class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D(int width, int height) { }
	}

	public class Sprite : Object { }

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public bool richText { get; set; } = true;
	}

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
	}

	public class Camera : Behaviour
	{
		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;

		float UnitsPerPixel => 2f * orthographicSize / Screen.height;
		/// <summary>
		/// Ignores the camera's rotation and fieldOfView, unlike Unity, which maps the point
		/// through the camera's orientation and projection.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, c.z + p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z - c.z);
		}
	}
}
