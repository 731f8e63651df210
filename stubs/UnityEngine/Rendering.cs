// Stand-in for Unity's rendering types (not Unity's code): they keep the state the scripts set and read, and draw
// nothing. Mesh keeps real vertices/triangles (colliders and mesh combining use them); Renderer.bounds comes from them.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class Shader : Object
	{
		/// <summary>
		/// This always returns a new Shader with the given name. Unity returns null when no shader
		/// of that name exists.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		internal Texture2D() { }
	}

	public class RenderTexture : Texture
	{
		public int depth;
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
		internal RenderTexture() { }
	}

	public class Material : Object
	{
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			properties = new Dictionary<string, object>(source.properties);
		}
		internal Material() { }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		/// <summary>
		/// This is always true here. Unity answers whether the material's shader declares the
		/// property.
		/// </summary>
		public bool HasProperty(string propertyName) { return true; }
		public void SetColor(string propertyName, Color color) { properties[propertyName] = color; }
		public Color GetColor(string propertyName) { return properties.TryGetValue(propertyName, out object v) ? (Color)v : Color.white; }
		public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
		public float GetFloat(string propertyName) { return properties.TryGetValue(propertyName, out object v) ? (float)v : 0f; }
		public void SetTexture(string propertyName, Texture texture) { properties[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return properties.TryGetValue(propertyName, out object v) ? (Texture)v : null; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { properties[propertyName + "_ST"] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { return properties.TryGetValue(propertyName + "_ST", out object v) ? (Vector2)v : Vector2.zero; }
		public void SetTextureScale(string propertyName, Vector2 scale) { properties[propertyName + "_Scale"] = scale; }
		public Vector2 GetTextureScale(string propertyName) { return properties.TryGetValue(propertyName + "_Scale", out object v) ? (Vector2)v : Vector2.one; }
	}

	public class Mesh : Object
	{
		private Vector3[] verts = new Vector3[0];
		private readonly List<int[]> subMeshes = new List<int[]> { new int[0] };
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Bounds bounds;

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); RecalculateBounds(); } }
		public int vertexCount { get { return verts.Length; } }
		public int[] triangles
		{
			get { return subMeshes.SelectMany(s => s).ToArray(); }
			set { subMeshes.Clear(); subMeshes.Add((int[])value.Clone()); }
		}
		public int subMeshCount
		{
			get { return subMeshes.Count; }
			set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); while (subMeshes.Count > value && value > 0) subMeshes.RemoveAt(subMeshes.Count - 1); }
		}
		public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }
		public void SetTriangles(int[] triangles, int submesh) { subMeshCount = System.Math.Max(subMeshCount, submesh + 1); subMeshes[submesh] = (int[])triangles.Clone(); }
		public void Clear() { verts = new Vector3[0]; subMeshes.Clear(); subMeshes.Add(new int[0]); normals = new Vector3[0]; uv = new Vector2[0]; bounds = new Bounds(); }
		public void RecalculateBounds()
		{
			if (verts.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(verts[0], Vector3.zero);
			foreach (Vector3 v in verts) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>
		/// Every normal is set to up here. Unity computes the normals from the triangles.
		/// </summary>
		public void RecalculateNormals() { normals = verts.Select(v => Vector3.up).ToArray(); }
		/// <summary>
		/// This does nothing here. Unity reorders the mesh's vertex and index data for rendering
		/// without changing its shape.
		/// </summary>
		public void Optimize() { }

		/// <summary>A unit cube centred at the origin (CreatePrimitive).</summary>
		internal static Mesh Cube()
		{
			var m = new Mesh { name = "Cube" };
			var v = new List<Vector3>();
			for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f));
			m.vertices = v.ToArray();
			m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
			return m;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
		/// <summary>Unity gives the filter its own copy of a shared mesh on first access.</summary>
		public Mesh mesh
		{
			get
			{
				if (sharedMesh != null && !ownsMesh) { sharedMesh = (Mesh)Instantiate(sharedMesh); ownsMesh = true; }
				return sharedMesh;
			}
			set { sharedMesh = value; ownsMesh = true; }
		}
		private bool ownsMesh;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		public int lightmapIndex = -1;
		public Material[] sharedMaterials = new Material[0];
		private bool ownsMaterials;

		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
		}
		/// <summary>Unity instantiates the renderer's materials on first access of material(s).</summary>
		public Material[] materials
		{
			get
			{
				if (!ownsMaterials) { sharedMaterials = sharedMaterials.Select(m => m == null ? null : new Material(m)).ToArray(); ownsMaterials = true; }
				return (Material[])sharedMaterials.Clone();
			}
			set { sharedMaterials = (Material[])value.Clone(); ownsMaterials = true; }
		}
		public Material material
		{
			get { if (sharedMaterials.Length == 0) return null; return materials[0]; }
			set { sharedMaterial = value; }
		}
		/// <summary>
		/// Unity's isVisible is true only while some camera renders the object. Here it only means
		/// the renderer is enabled and its object is active in the hierarchy.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }

		public Bounds bounds
		{
			get
			{
				// Only a MeshFilter's mesh counts here. A SkinnedMeshRenderer keeps its mesh in
				// its own sharedMesh, so it gets zero-size bounds at its position, where Unity
				// gives the skinned mesh's bounds.
				MeshFilter mf = GetComponent<MeshFilter>();
				if (mf == null || mf.sharedMesh == null || mf.sharedMesh.vertexCount == 0) return new Bounds(transform.position, Vector3.zero);
				Matrix4x4 m = transform.localToWorldMatrix;
				Vector3[] v = mf.sharedMesh.vertices;
				var b = new Bounds(m.MultiplyPoint3x4(v[0]), Vector3.zero);
				foreach (Vector3 p in v) b.Encapsulate(m.MultiplyPoint3x4(p));
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }

	public class Light : Behaviour
	{
		public LightType type = LightType.Directional;
		public Color color = Color.white;
		public float intensity = 0.5f;
		public LightShadows shadows;
		public float shadowStrength = 1f;
		public float range = 10f;
	}

	public class Projector : Behaviour
	{
		public Material material;
		public float nearClipPlane = 0.1f, farClipPlane = 100f, fieldOfView = 60f;
	}

	public class AnimationClip : Object { }

	public class Animation : Behaviour
	{
		private readonly Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		public bool isPlaying { get; private set; }
		public string playing { get; private set; }

		public void AddClip(AnimationClip clip, string newName) { clips[newName] = clip; }
		public AnimationClip GetClip(string name)
		{
			// An unknown name gets a new empty clip, which is stored under that name. Unity
			// returns null for a clip it does not have.
			if (!clips.TryGetValue(name, out AnimationClip c)) { c = new AnimationClip { name = name }; clips[name] = c; }
			return c;
		}
		public void RemoveClip(string clipName) { clips.Remove(clipName); }
		public bool Play() { isPlaying = clip != null; playing = clip == null ? null : clip.name; return isPlaying; }
		/// <summary>
		/// This always succeeds and sets isPlaying, even for a name with no clip. Unity returns
		/// false in that case.
		/// </summary>
		public bool Play(string animation) { isPlaying = true; playing = animation; return true; }
		public void Stop() { isPlaying = false; playing = null; }
	}

	public class ParticleEmitter : Component
	{
		public bool emit = true;
		public bool enabled = true;
	}

	public sealed class LightmapData
	{
		public Texture2D lightmapFar;
		public Texture2D lightmapNear;
	}

	public static class LightmapSettings
	{
		public static LightmapData[] lightmaps = new LightmapData[0];
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static FogMode fogMode = FogMode.ExponentialSquared;
		public static Color fogColor = Color.grey;
		public static float fogDensity = 0.01f;
		public static float fogStartDistance, fogEndDistance = 300f;
		public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f);
		public static Material skybox;

		internal static void ResetState()
		{
			fog = false; fogMode = FogMode.ExponentialSquared; fogColor = Color.grey; fogDensity = 0.01f;
			fogStartDistance = 0f; fogEndDistance = 300f; ambientLight = new Color(0.2f, 0.2f, 0.2f); skybox = null;
		}
	}

	public static class StaticBatchingUtility
	{
		/// <summary>Marks the objects below the root as batched; nothing is drawn, so nothing else changes.</summary>
		public static void Combine(GameObject staticBatchRoot) { Batched.Add(staticBatchRoot); }
		internal static readonly List<GameObject> Batched = new List<GameObject>();
	}

	public static class Gizmos
	{
		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		/// <summary>How many gizmo shapes were drawn since the stand-in started (the editor's scene view draws them).</summary>
		public static int DrawCount { get; private set; }
		public static void DrawLine(Vector3 from, Vector3 to) { DrawCount++; }
		public static void DrawWireSphere(Vector3 center, float radius) { DrawCount++; }
		public static void DrawSphere(Vector3 center, float radius) { DrawCount++; }
		public static void DrawCube(Vector3 center, Vector3 size) { DrawCount++; }
		public static void DrawWireCube(Vector3 center, Vector3 size) { DrawCount++; }
		public static void DrawRay(Vector3 from, Vector3 direction) { DrawCount++; }
	}
}
