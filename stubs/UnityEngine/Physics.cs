// Stand-in for Unity's physics and camera (not Unity's code): ray/sphere queries against BoxCollider (oriented box) and MeshCollider (triangles), a CharacterController that moves and stands on colliders below, a perspective Camera for ScreenPointToRay; no rigidbodies, no layers, no triggers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal float m_Distance;
		internal Collider m_Collider;

		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider == null ? null : m_Collider.transform; } }
	}

	[Flags]
	public enum CollisionFlags
	{
		None = 0,
		Sides = 1,
		Above = 2,
		Below = 4
	}

	public class Collider : Component
	{
		[SerializeField] private bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		// World-space axis-aligned bounds.
		public Bounds bounds { get { return WorldBounds(); } }

		// Only this collider; an inactive or disabled collider is not hit (as Unity, it is not in the physics scene).
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			if (!InPhysicsScene) return false;
			float t;
			Vector3 n;
			if (!RaycastShape(ray, distance, out t, out n)) return false;
			hitInfo.m_Distance = t;
			hitInfo.m_Point = ray.GetPoint(t);
			hitInfo.m_Normal = n;
			hitInfo.m_Collider = this;
			return true;
		}

		internal bool InPhysicsScene
		{
			get { return !destroyed && gameObject != null && m_Enabled && gameObject.activeInHierarchy; }
		}

		internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
		internal virtual bool RaycastShape(Ray ray, float maxDistance, out float distance, out Vector3 normal) { distance = 0f; normal = Vector3.zero; return false; }
		internal virtual bool OverlapsSphere(Vector3 center, float radius) { return false; }

		internal static Bounds BoundsOfPoints(IList<Vector3> pts)
		{
			if (pts.Count == 0) return new Bounds();
			Bounds b = new Bounds(pts[0], Vector3.zero);
			for (int i = 1; i < pts.Count; i++) b.Encapsulate(pts[i]);
			return b;
		}
	}

	public class BoxCollider : Collider
	{
		[SerializeField] private Vector3 m_Center = Vector3.zero;
		[SerializeField] private Vector3 m_Size = Vector3.one;

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Size; } set { m_Size = value; } }

		Vector3[] WorldCorners()
		{
			Matrix4x4 m = transform.localToWorldMatrix;
			Vector3 h = m_Size * 0.5f;
			Vector3[] c = new Vector3[8];
			int k = 0;
			for (int i = -1; i <= 1; i += 2)
				for (int j = -1; j <= 1; j += 2)
					for (int l = -1; l <= 1; l += 2)
						c[k++] = m.MultiplyPoint3x4(m_Center + new Vector3(h.x * i, h.y * j, h.z * l));
			return c;
		}

		internal override Bounds WorldBounds() { return BoundsOfPoints(WorldCorners()); }

		// Slab test in the box's local space; the ray parameter is the same in both spaces, so it is the world distance.
		internal override bool RaycastShape(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Matrix4x4 w2l = transform.worldToLocalMatrix;
			Vector3 o = w2l.MultiplyPoint3x4(ray.origin);
			Vector3 d = w2l.MultiplyVector(ray.direction);
			Vector3 lo = m_Center - m_Size * 0.5f, hi = m_Center + m_Size * 0.5f;
			float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1E-12f)
				{
					if (o[i] < lo[i] || o[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				float s = -1f;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; s = 1f; }
				if (t1 > tMin) { tMin = t1; axis = i; sign = s; }
				if (t2 < tMax) tMax = t2;
				if (tMin > tMax) return false;
			}
			// a ray starting inside the box does not hit it (as Unity)
			if (axis < 0 || tMin < 0f || tMin > maxDistance) return false;
			Vector3 ln = Vector3.zero;
			ln[axis] = sign;
			normal = w2l.transpose.MultiplyVector(ln).normalized;
			distance = tMin;
			return true;
		}

		// Closest point of the oriented box (scaled axes) to the sphere's center.
		internal override bool OverlapsSphere(Vector3 c, float radius)
		{
			Matrix4x4 m = transform.localToWorldMatrix;
			Vector3 boxCenter = m.MultiplyPoint3x4(m_Center);
			Vector3 d = c - boxCenter;
			Vector3 closest = boxCenter;
			for (int i = 0; i < 3; i++)
			{
				Vector3 unit = Vector3.zero;
				unit[i] = 1f;
				Vector3 axis = m.MultiplyVector(unit);
				float len = axis.magnitude;
				if (len < 1E-12f) continue;
				axis /= len;
				float half = Math.Abs(m_Size[i]) * 0.5f * len;
				closest += axis * Mathf.Clamp(Vector3.Dot(d, axis), -half, half);
			}
			return (closest - c).sqrMagnitude <= radius * radius;
		}
	}

	public class MeshCollider : Collider
	{
		[SerializeField] private Mesh m_Mesh;
		[SerializeField] private bool m_MeshSet;

		// Unset, it takes the MeshFilter's mesh, as Unity does when the collider is added.
		public Mesh sharedMesh
		{
			get
			{
				if (!m_MeshSet && gameObject != null)
				{
					MeshFilter mf = gameObject.GetComponent<MeshFilter>();
					if (mf != null && mf.sharedMesh != null) { m_Mesh = mf.sharedMesh; m_MeshSet = true; }
				}
				return m_Mesh;
			}
			set { m_Mesh = value; m_MeshSet = true; }
		}

		Vector3[] WorldVertices()
		{
			Mesh mesh = sharedMesh;
			if (mesh == null) return new Vector3[0];
			Vector3[] v = mesh.vertices;
			Matrix4x4 m = transform.localToWorldMatrix;
			for (int i = 0; i < v.Length; i++) v[i] = m.MultiplyPoint3x4(v[i]);
			return v;
		}

		internal override Bounds WorldBounds()
		{
			Vector3[] v = WorldVertices();
			if (v.Length == 0) return new Bounds(transform.position, Vector3.zero);
			return BoundsOfPoints(v);
		}

		// Nearest triangle hit (both faces count).
		internal override bool RaycastShape(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Mesh mesh = sharedMesh;
			if (mesh == null) return false;
			Vector3[] v = WorldVertices();
			int[] tris = mesh.triangles;
			bool found = false;
			float best = maxDistance;
			for (int i = 0; i + 2 < tris.Length; i += 3)
			{
				Vector3 a = v[tris[i]], b = v[tris[i + 1]], c = v[tris[i + 2]];
				float t;
				if (RayTriangle(ray.origin, ray.direction, a, b, c, out t) && t <= best)
				{
					best = t;
					found = true;
					Vector3 n = Vector3.Cross(b - a, c - a).normalized;
					normal = Vector3.Dot(n, ray.direction) > 0f ? -n : n;
				}
			}
			distance = best;
			return found;
		}

		// Moeller-Trumbore.
		static bool RayTriangle(Vector3 o, Vector3 d, Vector3 a, Vector3 b, Vector3 c, out float t)
		{
			t = 0f;
			Vector3 e1 = b - a, e2 = c - a;
			Vector3 p = Vector3.Cross(d, e2);
			float det = Vector3.Dot(e1, p);
			if (Math.Abs(det) < 1E-12f) return false;
			float inv = 1f / det;
			Vector3 s = o - a;
			float u = Vector3.Dot(s, p) * inv;
			if (u < 0f || u > 1f) return false;
			Vector3 q = Vector3.Cross(s, e1);
			float w = Vector3.Dot(d, q) * inv;
			if (w < 0f || u + w > 1f) return false;
			t = Vector3.Dot(e2, q) * inv;
			return t >= 0f;
		}

		internal override bool OverlapsSphere(Vector3 center, float radius)
		{
			Mesh mesh = sharedMesh;
			if (mesh == null) return false;
			Vector3[] v = WorldVertices();
			int[] tris = mesh.triangles;
			float r2 = radius * radius;
			for (int i = 0; i + 2 < tris.Length; i += 3)
				if ((ClosestOnTriangle(center, v[tris[i]], v[tris[i + 1]], v[tris[i + 2]]) - center).sqrMagnitude <= r2) return true;
			return false;
		}

		// Closest point on triangle abc to p (Ericson, Real-Time Collision Detection 5.1.5).
		static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
		{
			Vector3 ab = b - a, ac = c - a, ap = p - a;
			float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
			if (d1 <= 0f && d2 <= 0f) return a;
			Vector3 bp = p - b;
			float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
			if (d3 >= 0f && d4 <= d3) return b;
			float vc = d1 * d4 - d3 * d2;
			if (vc <= 0f && d1 >= 0f && d3 <= 0f) return a + ab * (d1 / (d1 - d3));
			Vector3 cp = p - c;
			float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
			if (d6 >= 0f && d5 <= d6) return c;
			float vb = d5 * d2 - d1 * d6;
			if (vb <= 0f && d2 >= 0f && d6 <= 0f) return a + ac * (d2 / (d2 - d6));
			float va = d3 * d6 - d5 * d4;
			if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
			float denom = 1f / (va + vb + vc);
			return a + ab * (vb * denom) + ac * (vc * denom);
		}
	}

	// Moves its object as told; when moving down onto a collider below, it stops on it (isGrounded).
	// It is not hit by Physics queries (as a rig on the Ignore Raycast layer), and does not block sideways moves.
	public class CharacterController : Collider
	{
		[SerializeField] private float m_Height = 2f;
		[SerializeField] private float m_Radius = 0.5f;
		[SerializeField] private float m_StepOffset = 0.3f;
		[SerializeField] private float m_SlopeLimit = 45f;
		[SerializeField] private Vector3 m_Center = Vector3.zero;
		private bool m_Grounded;

		public float height { get { return m_Height; } set { m_Height = value; } }
		public float radius { get { return m_Radius; } set { m_Radius = value; } }
		public float stepOffset { get { return m_StepOffset; } set { m_StepOffset = value; } }
		public float slopeLimit { get { return m_SlopeLimit; } set { m_SlopeLimit = value; } }
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public bool isGrounded { get { return m_Grounded; } }

		public CollisionFlags Move(Vector3 motion)
		{
			// Move never reads stepOffset or slopeLimit, and reads radius only to set the length
			// of the downward probe. Unity uses these values to decide which steps and slopes the
			// capsule climbs and how wide it collides.
			CollisionFlags flags = CollisionFlags.None;
			m_Grounded = false;
			Transform t = transform;
			if (motion.y < 0f)
			{
				Vector3 mid = t.position + m_Center;
				float halfHeight = Math.Max(m_Height * 0.5f, m_Radius);
				RaycastHit hit;
				// probe down from the middle of the capsule; the foot may rise onto a step up to stepOffset
				if (Physics.RaycastExcept(new Ray(mid, Vector3.down), out hit, halfHeight - motion.y, gameObject))
				{
					float footY = mid.y - halfHeight;
					float newFootY = footY + motion.y;
					if (newFootY < hit.point.y)
					{
						motion.y = hit.point.y - footY;
						flags |= CollisionFlags.Below;
						m_Grounded = true;
					}
				}
			}
			t.position = t.position + motion;
			return flags;
		}

		internal override Bounds WorldBounds()
		{
			Vector3 c = transform.position + m_Center;
			return new Bounds(c, new Vector3(m_Radius * 2f, Math.Max(m_Height, m_Radius * 2f), m_Radius * 2f));
		}
	}

	public static class Physics
	{
		static List<Collider> SceneColliders(GameObject except)
		{
			var list = new List<Collider>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = o as Collider;
				if (c == null || c is CharacterController || !c.InPhysicsScene) continue;
				if (except != null && c.gameObject == except) continue;
				list.Add(c);
			}
			return list;
		}

		internal static bool RaycastExcept(Ray ray, out RaycastHit hitInfo, float distance, GameObject except)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			float best = distance;
			foreach (Collider c in SceneColliders(except))
			{
				RaycastHit h;
				if (c.Raycast(ray, out h, best) && (!found || h.distance < best))
				{
					best = h.distance;
					hitInfo = h;
					found = true;
				}
			}
			return found;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance)
		{
			return RaycastExcept(new Ray(origin, direction), out hitInfo, distance, null);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
		{
			return Raycast(origin, direction, out hitInfo, Mathf.Infinity);
		}

		public static bool CheckSphere(Vector3 position, float radius)
		{
			foreach (Collider c in SceneColliders(null))
				if (c.OverlapsSphere(position, radius)) return true;
			return false;
		}
	}

	// Perspective camera over the whole screen; looks along its transform's +Z.
	public class Camera : Behaviour
	{
		[SerializeField] private float m_FieldOfView = 60f;
		[SerializeField] private float m_NearClipPlane = 0.3f;
		[SerializeField] private float m_FarClipPlane = 1000f;
		[SerializeField] private float m_Aspect = -1f;
		[SerializeField] private RenderTexture m_TargetTexture;

		// Vertical field of view in degrees.
		public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
		public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
		public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
		public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

		// Screen width / height unless set.
		public float aspect
		{
			get { return m_Aspect > 0f ? m_Aspect : (Screen.height > 0 ? (float)Screen.width / Screen.height : 1f); }
			set { m_Aspect = value; }
		}

		// The first enabled camera whose object is tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Object o in Object.FindObjectsOfType(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.CompareTag("MainCamera")) return c;
				}
				return null;
			}
		}

		// Screen point in pixels, (0,0) at the bottom left; the ray starts on the near plane.
		public Ray ScreenPointToRay(Vector3 position)
		{
			// The ray always uses the Screen size, even when targetTexture is set. Unity uses the
			// target texture's pixel size in that case.
			float w = Screen.width > 0 ? Screen.width : 1, h = Screen.height > 0 ? Screen.height : 1;
			float nx = 2f * position.x / w - 1f;
			float ny = 2f * position.y / h - 1f;
			float tanHalf = (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
			Vector3 local = new Vector3(nx * tanHalf * aspect, ny * tanHalf, 1f);
			Quaternion rot = transform.rotation;
			Vector3 dir = rot * local;
			return new Ray(transform.position + dir * m_NearClipPlane, dir);
		}
	}
}
