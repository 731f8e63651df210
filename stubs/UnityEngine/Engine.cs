// Stand-in for Unity's player loop (not Unity's code): the host API (Engine) that runs frames at a fixed delta time,
// calls the Unity messages by name, runs coroutines, copies objects for Instantiate and destroys objects at frame end.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Engine
	{
		internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
		internal static readonly List<Object> pendingDestroy = new List<Object>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static int assetMode;

		/// <summary>Every Debug, OpenURL and Quit line, also written to the console.</summary>
		public static readonly List<string> Log = new List<string>();
		/// <summary>Exceptions thrown by the scripts' messages and coroutines (Unity logs them and goes on).</summary>
		public static readonly List<Exception> Errors = new List<Exception>();
		public static readonly List<string> OpenedUrls = new List<string>();
		public static bool QuitRequested;
		public static bool EchoToConsole = true;

		static partial void OnResetGui();
		static partial void OnResetData();
		static partial void OnFrameStartGui();
		static partial void OnFrameStartData();
		static partial void OnGuiBegin();
		static partial void OnGuiEnd();

		internal static void Write(string line)
		{
			Log.Add(line);
			if (EchoToConsole) Console.WriteLine(line);
		}

		/// <summary>Destroys every object and clears the stand-in's state (a fresh play mode).</summary>
		public static void Reset()
		{
			foreach (GameObject go in sceneObjects.ToArray()) if (go.transform.parentInternal == null) go.DestroyNow();
			sceneObjects.Clear();
			pendingDestroy.Clear();
			coroutines.Clear();
			Log.Clear();
			Errors.Clear();
			OpenedUrls.Clear();
			QuitRequested = false;
			Time.time = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Random.ResetSeed();
			LightmapSettings.lightmaps = new LightmapData[0];
			RenderSettings.ResetState();
			Gizmos.color = Color.white;
			OnResetGui();
			OnResetData();
		}

		/// <summary>Builds prefab-like assets: objects made inside are kept out of the scene and get no messages.</summary>
		internal static T BuildAsset<T>(Func<T> build)
		{
			List<GameObject> saved = sceneBuild;
			sceneBuild = null;
			assetMode++;
			try { return build(); } finally { assetMode--; sceneBuild = saved; }
		}

		/// <summary>Loads a scene the host builds: its objects get their fields set first, then all wake together
		/// (Awake, OnEnable), as Unity does when it loads a scene; Start comes with the next frame.</summary>
		public static void BuildScene(Action build)
		{
			var made = new List<GameObject>();
			sceneBuild = made;
			assetMode++;
			try { build(); }
			finally { assetMode--; sceneBuild = null; }
			foreach (GameObject go in made) if (!go.destroyed) { go.inScene = true; sceneObjects.Add(go); }
			foreach (GameObject go in made) if (!go.destroyed && go.transform.parentInternal == null && go.activeInHierarchy) Lifecycle.Activate(go);
		}
		internal static List<GameObject> sceneBuild;

		public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) RunFrame(); }

		public static void RunFrame()
		{
			Time.frameCount++;
			Time.time += Time.deltaTime;
			OnFrameStartGui();
			OnFrameStartData();
			foreach (Behaviour b in LiveBehaviours()) if (!b.started) { b.started = true; Lifecycle.Send(b, "Start"); }
			foreach (Behaviour b in LiveBehaviours()) if (b.started) Lifecycle.Send(b, "Update");
			RunCoroutines();
			foreach (Behaviour b in LiveBehaviours()) if (b.started) Lifecycle.Send(b, "LateUpdate");
			OnGuiBegin();
			// OnGUI is sent once per frame here, with no event types, unlike Unity, which can call
			// it several times a frame (layout, repaint and input events).
			foreach (Behaviour b in LiveBehaviours()) Lifecycle.Send(b, "OnGUI");
			OnGuiEnd();
			// Both gizmo messages go to every live behaviour each play-mode frame, unlike Unity,
			// which calls them only in the Editor with gizmos shown, and OnDrawGizmosSelected only
			// for selected objects.
			foreach (Behaviour b in LiveBehaviours()) { Lifecycle.Send(b, "OnDrawGizmos"); Lifecycle.Send(b, "OnDrawGizmosSelected"); }
			foreach (Object o in pendingDestroy.ToArray()) o.DestroyNow();
			pendingDestroy.Clear();
		}

		/// <summary>Enabled behaviours of active scene objects, as a snapshot taken now.</summary>
		private static List<Behaviour> LiveBehaviours()
		{
			var list = new List<Behaviour>();
			foreach (GameObject go in sceneObjects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray())
					if (c is Behaviour b && b.enabled && b.awoken && !b.destroyed) list.Add(b);
			}
			return list;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner };
			if (routine == null) { co.done = true; return co; }
			co.stack.Push(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(Component owner)
		{
			foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner).ToArray()) { co.done = true; coroutines.Remove(co); }
		}

		private static void RunCoroutines()
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) { coroutines.Remove(co); continue; }
				if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) { co.done = true; coroutines.Remove(co); continue; }
				if (co.waitingOn is YieldInstruction y && y.KeepWaiting) continue;
				Step(co);
			}
		}

		/// <summary>Runs a coroutine until it yields something to wait for; nested IEnumerators run at once.</summary>
		private static void Step(Coroutine co)
		{
			co.waitingOn = null;
			while (co.stack.Count > 0)
			{
				IEnumerator top = co.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Report(e, co.owner, "coroutine"); co.stack.Clear(); break; }
				if (!more) { co.stack.Pop(); continue; }
				object current = top.Current;
				if (current is IEnumerator nested) { co.stack.Push(nested); continue; }
				if (current is YieldInstruction y && !y.KeepWaiting && !(current is Coroutine)) { co.waitingOn = null; return; }
				co.waitingOn = current;
				return;
			}
			co.done = true;
			coroutines.Remove(co);
		}

		internal static void Report(Exception e, Object context, string where)
		{
			if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
			Errors.Add(e);
			Write("Exception in " + (context == null ? "?" : context.GetType().Name) + " " + where + ": " + e);
		}
	}

	internal static class Lifecycle
	{
		private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name)
		{
			var key = (type, name);
			if (methods.TryGetValue(key, out MethodInfo m)) return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) break;
			}
			methods[key] = m;
			return m;
		}

		internal static void Send(Component c, string message)
		{
			if (c.destroyed || c.gameObject == null) return;
			MethodInfo m = FindMethod(c.GetType(), message);
			if (m == null) return;
			try
			{
				object r = m.Invoke(c, null);
				if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
			}
			catch (Exception e) { Engine.Report(e, c, message); }
		}

		/// <summary>Awake and OnEnable for a component of an active scene object.</summary>
		internal static void Wake(Component c)
		{
			if (!(c is Behaviour b)) return;
			if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
			if (b.enabled && !b.onEnableSent && !b.destroyed) { b.onEnableSent = true; Send(b, "OnEnable"); }
		}

		internal static void Activate(GameObject root)
		{
			if (!root.inScene) return;
			foreach (Transform t in root.transform.AllDescendants().ToArray())
			{
				if (!t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.components.ToArray()) Wake(c);
			}
		}

		internal static void Deactivate(GameObject root)
		{
			if (!root.inScene) return;
			foreach (Transform t in root.transform.AllDescendants().ToArray())
			{
				if (!t.gameObject.activeInHierarchy) continue;
				foreach (Component c in t.gameObject.components.ToArray())
				{
					if (c is Behaviour b && b.onEnableSent) { b.onEnableSent = false; Send(b, "OnDisable"); }
					Engine.StopCoroutines(c);
				}
			}
		}
	}

	/// <summary>Instantiate: copies a hierarchy; fields that point inside it are pointed at the copies.</summary>
	internal static class Cloner
	{
		internal static Component NewComponent(Type type)
		{
			return (Component)Activator.CreateInstance(type, true);
		}

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null) return CloneAsset(original);
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = Engine.BuildAsset(() => CopyTree(srcGo, null, map));
			copy.name = srcGo.name + "(Clone)";
			foreach (var pair in map.ToArray())
				if (pair.Key is Component sc) CopyFields(sc, (Component)pair.Value, map);
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			foreach (Transform t in copy.transform.AllDescendants()) { t.gameObject.inScene = true; Engine.sceneObjects.Add(t.gameObject); }
			if (copy.activeInHierarchy) Lifecycle.Activate(copy);
			return original is Component oc ? (Object)map[oc] : copy;
		}

		private static Object CloneAsset(Object original)
		{
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			// Every instance field of an asset is copied here, private and non-serialized ones
			// included, unlike Unity, whose Instantiate copies only the serialized fields of an
			// asset.
			foreach (FieldInfo f in AllFields(original.GetType())) f.SetValue(copy, CopyValue(f.GetValue(original), null));
			copy.name = original.name + "(Clone)";
			return copy;
		}

		private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			go.activeSelfState = src.activeSelfState;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component nc = go.AddComponentInternal(c.GetType(), false);
				map[c] = nc;
			}
			go.transform.CopyLocalFrom(src.transform);
			if (parent != null) go.transform.SetParentKeepLocal(parent);
			foreach (Transform child in src.transform.Children()) CopyTree(child.gameObject, go.transform, map);
			return go;
		}

		private static IEnumerable<FieldInfo> AllFields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					yield return f;
		}

		private static bool Serialized(FieldInfo f)
		{
			if (f.DeclaringType.Assembly == typeof(Object).Assembly) return f.DeclaringType != typeof(Component) && f.DeclaringType != typeof(Behaviour) || f.Name == "enabledState";
			if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
		}

		private static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			if (src is Transform) return;
			foreach (FieldInfo f in AllFields(src.GetType()))
				if (Serialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map));
		}

		private static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			if (value is Object o) return map != null && map.TryGetValue(o, out object m) ? m : o;
			if (value is Array arr && !(value is string))
			{
				Array copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list) copy.Add(CopyValue(item, map));
				return copy;
			}
			// Any other class instance is shared by reference between original and copy, unlike
			// Unity, which deep-copies serializable class fields and leaves non-serializable ones
			// (a Dictionary, for one) to the copy's own defaults.
			return value;
		}
	}
}
