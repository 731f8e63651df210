// Stand-in for Unity's object model (not Unity's code): Object, GameObject, Component, Behaviour, MonoBehaviour,
// coroutines, Time, Debug, attributes and Application's basics. Scene objects live in Engine's list; prefab assets
// (from bundles) are kept out of it. Instantiate copies the hierarchy with each component's serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }
	public enum Space { World = 0, Self = 1 }
	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4 }
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

	public class Object
	{
		private string objectName = "";
		internal bool destroyed;
		public HideFlags hideFlags;

		public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }

		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		/// <summary>
		/// The ID is the runtime's identity hash, which is not guaranteed to be unique, so two
		/// objects can share an ID here; Unity's instance IDs are unique among loaded objects.
		/// </summary>
		public int GetInstanceID() { return GetHashCode(); }

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, position, rotation); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		/// <summary>
		/// The delay t is ignored and the object only joins Engine's pending list, while Unity
		/// destroys it t seconds later.
		/// </summary>
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.pendingDestroy.Add(obj); }
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored and the object is destroyed at once either way; Unity
		/// refuses to destroy an asset unless this is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) obj.DestroyNow(); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		internal virtual void DestroyNow() { destroyed = true; }

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static Object[] FindObjectsOfType(Type type)
		{
			var list = new List<Object>();
			foreach (GameObject go in Engine.sceneObjects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				if (type.IsAssignableFrom(typeof(GameObject))) list.Add(go);
				foreach (Component c in go.components) if (!c.destroyed && type.IsInstanceOfType(c)) list.Add(c);
			}
			return list.ToArray();
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfState = true;
		internal bool inScene;
		internal bool dontDestroyOnLoad;
		private string tagName = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			inScene = Engine.assetMode == 0;
			AddComponentInternal(typeof(Transform), false);
			if (inScene) Engine.sceneObjects.Add(this);
			else if (Engine.sceneBuild != null) Engine.sceneBuild.Add(this);
			foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag, and CompareTag only compares strings, while Unity
		/// raises an error for tags that are not defined in the project's tag list.
		/// </summary>
		public string tag { get { return tagName; } set { tagName = value ?? "Untagged"; } }
		public bool CompareTag(string tag) { return tagName == tag; }
		public bool activeSelf { get { return activeSelfState; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parentInternal) if (!t.gameObject.activeSelfState) return false;
				return true;
			}
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (value == activeSelfState) return;
			if (!value)
			{
				bool wasActive = activeInHierarchy;
				if (wasActive) Lifecycle.Deactivate(this);
				activeSelfState = false;
			}
			else
			{
				activeSelfState = true;
				if (activeInHierarchy) Lifecycle.Activate(this);
			}
		}
		public void SetActiveRecursively(bool state)
		{
			foreach (Transform t in transform.AllDescendants()) t.gameObject.activeSelfState = state;
			if (state) { activeSelfState = false; SetActive(true); } else { activeSelfState = true; SetActive(false); }
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		public Component AddComponent(Type type) { return AddComponentInternal(type, true); }
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className)
		{
			Type t = FindComponentType(className);
			if (t == null) { Debug.LogError("AddComponent: class '" + className + "' not found"); return null; }
			return AddComponent(t);
		}

		private static readonly Dictionary<string, Type> typeCache = new Dictionary<string, Type>();
		internal static Type FindComponentType(string className)
		{
			lock (typeCache)
			{
				if (typeCache.TryGetValue(className, out Type cached)) return cached;
				try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
				Type found = null;
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
					found = types.FirstOrDefault(x => x.Name == className && typeof(Component).IsAssignableFrom(x) && !x.IsAbstract);
					if (found != null) break;
				}
				if (found != null) typeCache[className] = found;
				return found;
			}
		}

		internal Component AddComponentInternal(Type type, bool wake)
		{
			Component c = Cloner.NewComponent(type);
			c.owner = this;
			components.Add(c);
			if (wake && inScene && activeInHierarchy) Lifecycle.Wake(c);
			return c;
		}

		public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type); }
		public Component[] GetComponents(Type type) { return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() { return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray(); }
		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>(false).FirstOrDefault(); }
		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			var list = new List<Component>();
			foreach (Transform t in transform.AllDescendants())
			{
				if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
				list.AddRange(t.gameObject.GetComponents(type));
			}
			return list.ToArray();
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			bool rooted = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Engine.sceneObjects)
			{
				if (go.destroyed || go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
				Transform t = go.transform;
				bool ok = true;
				for (int i = parts.Length - 2; i >= 0 && ok; i--)
				{
					t = t.parentInternal;
					ok = t != null && t.name == parts[i];
				}
				if (ok && rooted && t.parentInternal != null) ok = false;
				if (ok) return go;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
		public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.sceneObjects.Where(go => !go.destroyed && go.tagName == tag && go.activeInHierarchy).ToArray();
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			// Every primitive type gets the cube mesh and a BoxCollider here; Unity builds the
			// matching mesh and collider for each type, such as a sphere mesh with a
			// SphereCollider.
			go.AddComponent<MeshFilter>().sharedMesh = Mesh.Cube();
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Diffuse"));
			go.AddComponent<BoxCollider>();
			return go;
		}

		internal override void DestroyNow()
		{
			if (destroyed) return;
			if (inScene && activeInHierarchy) Lifecycle.Deactivate(this);
			foreach (Transform child in transform.Children().ToArray()) child.gameObject.DestroyNow();
			foreach (Component c in components.ToArray()) { if (inScene) Lifecycle.Send(c, "OnDestroy"); c.destroyed = true; Engine.StopCoroutines(c); }
			Transform p = transform.parentInternal;
			if (p != null) p.children.Remove(transform);
			destroyed = true;
			Engine.sceneObjects.Remove(this);
		}
	}

	public class Component : Object
	{
		internal GameObject owner;
		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner == null ? null : owner.transform; } }
		public override string name { get { return owner == null ? base.name : owner.name; } set { if (owner != null) owner.name = value; else base.name = value; } }
		public string tag { get { return owner.tag; } set { owner.tag = value; } }
		public bool CompareTag(string tag) { return owner.CompareTag(tag); }

		public Renderer renderer { get { return owner.renderer; } }
		public Collider collider { get { return owner.collider; } }
		public Camera camera { get { return owner.camera; } }
		public Light light { get { return owner.light; } }
		public Animation animation { get { return owner.animation; } }
		public ParticleEmitter particleEmitter { get { return owner.particleEmitter; } }

		public Component GetComponent(Type type) { return owner.GetComponent(type); }
		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public Component GetComponent(string type) { return owner.GetComponent(type); }
		public Component[] GetComponents(Type type) { return owner.GetComponents(type); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
		public Component GetComponentInChildren(Type type) { return owner.GetComponentInChildren(type); }
		public Component[] GetComponentsInChildren(Type type) { return owner.GetComponentsInChildren(type); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return owner.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }

		internal override void DestroyNow()
		{
			if (destroyed) return;
			if (this is Transform) { owner.DestroyNow(); return; }
			if (owner.inScene) { if (this is Behaviour b && b.enabled && owner.activeInHierarchy) Lifecycle.Send(this, "OnDisable"); Lifecycle.Send(this, "OnDestroy"); }
			destroyed = true;
			owner.components.Remove(this);
			Engine.StopCoroutines(this);
		}
	}

	public class Behaviour : Component
	{
		[SerializeField] private bool enabledState = true;
		internal bool awoken, started, onEnableSent;
		public bool enabled
		{
			get { return enabledState; }
			set
			{
				if (enabledState == value) return;
				enabledState = value;
				if (owner == null || !owner.inScene || !owner.activeInHierarchy || !awoken) return;
				if (value) { onEnableSent = true; Lifecycle.Send(this, "OnEnable"); }
				else { onEnableSent = false; Lifecycle.Send(this, "OnDisable"); }
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = Lifecycle.FindMethod(GetType(), methodName);
			return StartCoroutine((IEnumerator)m.Invoke(this, null));
		}
		public void StopAllCoroutines() { Engine.StopCoroutines(this); }
		public static void print(object message) { Debug.Log(message); }
		public bool useGUILayout = true;
	}

	/// <summary>Anything a coroutine can yield that waits while KeepWaiting is true.</summary>
	public class YieldInstruction
	{
		protected internal virtual bool KeepWaiting { get { return false; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner;
		internal object waitingOn;
		internal bool done;
		protected internal override bool KeepWaiting { get { return !done; } }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		private readonly float until;
		/// <summary>
		/// The end time is fixed when the object is made, whereas Unity starts the wait when the
		/// coroutine yields it, so an instance kept and yielded again later is usually already past
		/// its end here.
		/// </summary>
		public WaitForSeconds(float seconds) { until = Time.time + seconds; }
		protected internal override bool KeepWaiting { get { return Time.time < until; } }
	}

	public static class Time
	{
		public const float FixedDelta = 1f / 30f;
		/// <summary>
		/// Each frame counts as 1/30 of a second times timeScale (at timeScale 0.5, 1/60), and
		/// smoothDeltaTime is the same value, unlike Unity, which measures each real frame and
		/// smooths it.
		/// </summary>
		public static float deltaTime { get { return FixedDelta * timeScale; } }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float fixedDeltaTime = 0.02f;
		public static float timeScale = 1f;
		public static float time { get; internal set; }
		public static float realtimeSinceStartup { get { return time; } }
		public static int frameCount { get; internal set; }
	}

	public static class Debug
	{
		public static void Log(object message) { Engine.Write(Convert.ToString(message)); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Engine.Write("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Engine.Write("Error: " + message); }
		public static void LogError(object message, Object context) { LogError(message); }
		/// <summary>
		/// The draw calls have empty bodies here; Unity draws these lines in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawRay(Vector3 start, Vector3 dir) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	public static partial class Application
	{
		private static string dataPathValue;
		/// <summary>
		/// Always true here, whereas Unity gives true only inside the Editor.
		/// </summary>
		public static bool isEditor { get { return true; } }
		/// <summary>
		/// Only the two editor values come out: any host that is not Windows NT, Linux included,
		/// reports OSXEditor, while Unity reports the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsEditor : RuntimePlatform.OSXEditor; } }
		/// <summary>The project's Assets folder: set by the host; default src/Assets found above the current folder.</summary>
		public static string dataPath
		{
			get
			{
				if (dataPathValue == null)
				{
					for (var d = new System.IO.DirectoryInfo(Environment.CurrentDirectory); d != null; d = d.Parent)
					{
						string p = System.IO.Path.Combine(d.FullName, "src", "Assets");
						if (System.IO.Directory.Exists(p)) { dataPathValue = p; break; }
					}
					if (dataPathValue == null) dataPathValue = System.IO.Path.Combine(Environment.CurrentDirectory, "Assets");
				}
				return dataPathValue;
			}
			set { dataPathValue = value; }
		}
		/// <summary>
		/// Nothing is opened: the URL is logged and recorded in Engine.OpenedUrls, while Unity
		/// hands it to the system's browser or URL handler.
		/// </summary>
		public static void OpenURL(string url) { Engine.Write("OpenURL: " + url); Engine.OpenedUrls.Add(url); }
		/// <summary>
		/// This only logs and sets Engine.QuitRequested; Unity ends the running player and ignores
		/// Quit in the Editor.
		/// </summary>
		public static void Quit() { Engine.Write("Quit"); Engine.QuitRequested = true; }
	}
}
