// Stand-in for Unity's asset bundles and Resources (not Unity's code): bundles are the text format documented at the top of Data.cs, their assets blank placeholders; Resources reads files under Application.dataPath/Resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	/// <summary>Something a coroutine can wait for: done after a number of frames, or when the stand-in says so.</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal int startFrame;
		internal int doneFrame;
		internal int plannedFrames;

		/// <summary>An operation that is already done.</summary>
		public AsyncOperation() { startFrame = doneFrame = Time.frameCount; plannedFrames = 1; }

		/// <summary>Done <paramref name="frames"/> frames from now; frames &lt; 0: done when Finish() is called.</summary>
		internal AsyncOperation(int frames)
		{
			startFrame = Time.frameCount;
			plannedFrames = Math.Max(1, Math.Abs(frames));
			doneFrame = frames < 0 ? int.MaxValue : startFrame + frames;
		}

		internal void Finish() { doneFrame = Time.frameCount; }

		public bool isDone { get { return Time.frameCount >= doneFrame; } }

		public float progress
		{
			get
			{
				if (isDone) return 1f;
				float p = (Time.frameCount - startFrame) / (float)plannedFrames;
				return Math.Max(0f, Math.Min(0.9f, p));
			}
		}

		public int priority;

		/// <summary>For level loads: while false the level waits at progress 0.9.</summary>
		public bool allowSceneActivation = true;

		protected internal override bool KeepWaiting { get { return !isDone; } }
	}

	/// <summary>AssetBundle.LoadAsync's result: the asset is there at once, isDone the next frame.</summary>
	public class AssetBundleRequest : AsyncOperation
	{
		private readonly Object loaded;

		public AssetBundleRequest() { }

		internal AssetBundleRequest(Object asset) : base(1) { loaded = asset; }

		public Object asset { get { return loaded; } }
	}

	public class TextAsset : Object
	{
		private readonly byte[] data;

		public TextAsset() { data = new byte[0]; }

		internal TextAsset(string name, byte[] data) { this.name = name; this.data = data ?? new byte[0]; }

		public string text
		{
			get
			{
				string s = Encoding.UTF8.GetString(data);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		public byte[] bytes { get { return data; } }

		public override string ToString() { return text; }
	}

	/// <summary>A stand-in bundle (format at the top of Data.cs): assets are built at their first Load.</summary>
	public sealed class AssetBundle : Object
	{
		private sealed class Node
		{
			public string path;
			public Vector3 position;
			public bool hasPosition;
			public List<string> components = new List<string>();
		}

		private sealed class Entry
		{
			public string kind;
			public string name;
			public int width = 4, height = 4;
			public string text = "";
			public Node root;
			public List<Node> children = new List<Node>();
			public Object built;
		}

		private readonly List<Entry> entries = new List<Entry>();
		internal bool unloaded;

		private AssetBundle() { }

		/// <summary>Parses stand-in bundle data; null for data that is not one (holds a NUL byte).</summary>
		internal static AssetBundle Parse(byte[] data, string bundleName)
		{
			if (Array.IndexOf(data, (byte)0) >= 0) return null;
			AssetBundle b = new AssetBundle();
			b.name = bundleName;
			string text = Encoding.UTF8.GetString(data);
			if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
			Entry last = null;
			int lineNr = 0;
			foreach (string raw in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
			{
				lineNr++;
				string line = raw.TrimEnd();
				string trimmed = line.TrimStart();
				if (trimmed.Length == 0 || trimmed[0] == '#') continue;
				bool indented = line.Length > trimmed.Length;
				if (indented)
				{
					if (last == null || last.kind != "GameObject") { b.Bad(lineNr, raw); continue; }
					last.children.Add(ParseNode(trimmed));
					continue;
				}
				int sp = trimmed.IndexOfAny(new char[] { ' ', '\t' });
				string kind = sp < 0 ? trimmed : trimmed.Substring(0, sp);
				string rest = sp < 0 ? "" : trimmed.Substring(sp + 1).Trim();
				Entry e = new Entry { kind = kind };
				switch (kind)
				{
					case "Texture2D":
					{
						string[] p = rest.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
						if (p.Length == 0) { b.Bad(lineNr, raw); continue; }
						e.name = p[0];
						int w, h;
						if (p.Length >= 3 && int.TryParse(p[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out w)
							&& int.TryParse(p[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out h)) { e.width = w; e.height = h; }
						break;
					}
					case "Material":
						if (rest.Length == 0) { b.Bad(lineNr, raw); continue; }
						e.name = rest;
						break;
					case "TextAsset":
					{
						if (rest.Length == 0) { b.Bad(lineNr, raw); continue; }
						int s2 = rest.IndexOfAny(new char[] { ' ', '\t' });
						e.name = s2 < 0 ? rest : rest.Substring(0, s2);
						e.text = s2 < 0 ? "" : rest.Substring(s2 + 1);
						break;
					}
					case "GameObject":
						if (rest.Length == 0) { b.Bad(lineNr, raw); continue; }
						e.root = ParseNode(rest);
						e.name = e.root.path;
						break;
					default:
						b.Bad(lineNr, raw);
						continue;
				}
				b.entries.Add(e);
				last = e;
			}
			return b;
		}

		private void Bad(int lineNr, string line)
		{
			Debug.LogWarning("Stand-in bundle '" + name + "' line " + lineNr + " not understood: " + line.Trim());
		}

		// "<name or path> [@ x y z] [: Comp1, Comp2]"
		private static Node ParseNode(string s)
		{
			Node n = new Node();
			int colon = s.IndexOf(':');
			if (colon >= 0)
			{
				int depth = 0, start = colon + 1;
				for (int i = start; i <= s.Length; i++)
				{
					if (i < s.Length && s[i] == '(') depth++;
					if (i < s.Length && s[i] == ')') depth--;
					if (i < s.Length && (s[i] != ',' || depth > 0)) continue;
					string c = s.Substring(start, i - start).Trim();
					if (c.Length > 0) n.components.Add(c);
					start = i + 1;
				}
				s = s.Substring(0, colon);
			}
			int at = s.IndexOf('@');
			if (at >= 0)
			{
				string[] p = s.Substring(at + 1).Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				float x = 0, y = 0, z = 0;
				if (p.Length >= 3)
				{
					float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x);
					float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y);
					float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z);
				}
				n.position = new Vector3(x, y, z);
				n.hasPosition = true;
				s = s.Substring(0, at);
			}
			n.path = s.Trim();
			return n;
		}

		private Object Build(Entry e)
		{
			if (e.built != null) return e.built;
			switch (e.kind)
			{
				case "Texture2D":
				{
					Texture2D t = new Texture2D(e.width, e.height);
					t.name = e.name;
					e.built = t;
					break;
				}
				case "Material":
				{
					Material m = new Material();
					m.name = e.name;
					e.built = m;
					break;
				}
				case "TextAsset":
					e.built = new TextAsset(e.name, Encoding.UTF8.GetBytes(e.text));
					break;
				case "GameObject":
					e.built = Engine.BuildAsset(() => BuildGameObject(e));
					break;
			}
			return e.built;
		}

		private static GameObject BuildGameObject(Entry e)
		{
			GameObject root = new GameObject(e.root.path);
			ApplyNode(root, e.root);
			foreach (Node child in e.children)
			{
				Transform t = root.transform;
				foreach (string part in child.path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
				{
					Transform next = null;
					foreach (Transform c in t) if (c.name == part) { next = c; break; }
					if (next == null)
					{
						GameObject go = new GameObject(part);
						go.transform.parent = t;
						go.transform.localPosition = Vector3.zero;
						next = go.transform;
					}
					t = next;
				}
				ApplyNode(t.gameObject, child);
			}
			return root;
		}

		private static void ApplyNode(GameObject go, Node n)
		{
			if (n.hasPosition) go.transform.localPosition = n.position;
			foreach (string entry in n.components)
			{
				int paren = entry.IndexOf('(');
				string c = paren < 0 ? entry : entry.Substring(0, paren).Trim();
				Component comp = go.GetComponent(c) ?? go.AddComponent(c);
				if (comp is Renderer r && r.sharedMaterial == null) r.sharedMaterial = new Material { name = go.name };
				if (comp == null || paren < 0) continue;
				foreach (string pair in entry.Substring(paren + 1).TrimEnd(')').Split(';'))
				{
					int eq = pair.IndexOf('=');
					if (eq < 0) continue;
					System.Reflection.FieldInfo f = comp.GetType().GetField(pair.Substring(0, eq).Trim(),
						System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
					if (f == null) { Debug.LogWarning("Stand-in bundle: no field '" + pair + "' on " + c); continue; }
					f.SetValue(comp, Convert.ChangeType(pair.Substring(eq + 1).Trim(), f.FieldType, CultureInfo.InvariantCulture));
				}
			}
		}

		private bool Matches(Entry e, Type type)
		{
			if (type == null) return true;
			switch (e.kind)
			{
				case "Texture2D": return type.IsAssignableFrom(typeof(Texture2D));
				case "Material": return type.IsAssignableFrom(typeof(Material));
				case "TextAsset": return type.IsAssignableFrom(typeof(TextAsset));
				case "GameObject": return type.IsAssignableFrom(typeof(GameObject));
			}
			return false;
		}

		private bool Usable(string what)
		{
			if (!unloaded) return true;
			Debug.LogError("AssetBundle '" + name + "' was unloaded: " + what);
			return false;
		}

		/// <summary>The first asset of the bundle.</summary>
		public Object mainAsset { get { return Usable("mainAsset") && entries.Count > 0 ? Build(entries[0]) : null; } }

		public bool Contains(string name)
		{
			foreach (Entry e in entries) if (e.name == name) return true;
			return false;
		}

		public Object Load(string name) { return Load(name, typeof(Object)); }

		public Object Load(string name, Type type)
		{
			if (!Usable("Load " + name)) return null;
			foreach (Entry e in entries)
				if (e.name == name && Matches(e, type)) return Build(e);
			return null;
		}

		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			return new AssetBundleRequest(Load(name, type));
		}

		public Object[] LoadAll() { return LoadAll(typeof(Object)); }

		public Object[] LoadAll(Type type)
		{
			List<Object> list = new List<Object>();
			if (!Usable("LoadAll")) return list.ToArray();
			foreach (Entry e in entries)
				if (Matches(e, type)) list.Add(Build(e));
			return list.ToArray();
		}

		/// <summary>Frees the bundle (it then compares equal to null); true also destroys the assets loaded from it.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloaded) return;
			unloaded = true;
			if (unloadAllLoadedObjects)
				foreach (Entry e in entries)
					if (e.built != null) Object.DestroyImmediate(e.built, true);
			Object.DestroyImmediate(this);
		}
	}

	/// <summary>Reads Application.dataPath/Resources/&lt;path&gt;.&lt;ext&gt;: text files as TextAsset, .mat as Material, images as Texture2D.</summary>
	public static class Resources
	{
		private static readonly string[] textExtensions = { ".txt", ".xml", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml" };
		private static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg" };
		private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static void Forget() { loaded.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			Type type = systemTypeInstance ?? typeof(Object);
			string basePath = Path.Combine(Application.dataPath, "Resources", path.Replace('\\', '/'));
			string name = Path.GetFileName(path);
			string key = type.FullName + "|" + basePath;
			Object cached;
			if (loaded.TryGetValue(key, out cached) && cached != null) return cached;
			Object found = null;
			// Only the text extensions listed above, .mat files, and PNG or JPEG images are found;
			// other assets such as prefabs or sounds give null here, while Unity's Resources.Load
			// returns any asset kind placed in a Resources folder.
			if (type.IsAssignableFrom(typeof(TextAsset)))
				foreach (string ext in textExtensions)
					if (File.Exists(basePath + ext)) { found = new TextAsset(name, File.ReadAllBytes(basePath + ext)); break; }
			if (found == null && type.IsAssignableFrom(typeof(Material)) && File.Exists(basePath + ".mat"))
			{
				// The material is blank because the .mat file is only checked for existence and
				// never read, unlike Unity, which loads its shader and properties.
				Material m = new Material();
				m.name = name;
				found = m;
			}
			if (found == null && (type.IsAssignableFrom(typeof(Texture2D))))
				foreach (string ext in imageExtensions)
					if (File.Exists(basePath + ext)) { found = Engine.TextureFromData(File.ReadAllBytes(basePath + ext), name); break; }
			if (found != null) loaded[key] = found;
			return found;
		}
	}
}
