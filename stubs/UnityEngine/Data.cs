// Stand-in for Unity's data access (not Unity's code): WWW over file:// and mapped http(s):// addresses, PlayerPrefs and Caching kept in files; no network is ever used.
//
// ADDRESS SETTING (Engine.UrlMap). The http(s) addresses that the scripts name reach nothing here: a URL
// whose beginning matches a key of Engine.UrlMap (the longest key wins; query "?..." and "#..." dropped;
// the rest %-decoded) reads the file <folder>/<rest>. A relative folder is taken under Application.dataPath
// at the time of the request ("" = dataPath itself), an absolute one as it is. An address that no key
// matches fails with "Could not resolve host: <host>", as Unity's does without a network; a mapped address
// whose file is missing fails with "404 Not Found"; a file:// URL whose file is missing fails with
// "Couldn't open file <path>". The default map (set at first use and by Engine.Reset):
//   http://content.example/app/Android/           -> dataPath/     (XMLs/, Bundles/ of DaytimesControllerBehaviour)
//   http://www.imagestore.example/WD/Android/     -> dataPath/     (Logos/ of ImagesController)
//   http://www.imagestore.example/WD/             -> dataPath/     (Images/ of ImagesController)
//   http://www.obrinor.example/WD/Android/        -> dataPath/     (Bundles/ of MainControllerBehaviour, GuiBehaviour's cache check)
//   http://www.flatdata.example/XML%20Files/      -> dataPath/XMLs/ (FlatsControllerBehaviour's backup flat data)
//   http://www.flatdata.example/                  -> dataPath/     (other flat data: database XMLs, sketches: Images/...)
// So the server layout is the editor layout of src/Assets. No IP address is named by the scripts.
//
// WWW: the file is read when the WWW is made; it is done 3 frames later (progress 0, 1/3, 2/3, 1), so
// loading screens show their percentages. text/bytes/texture/assetBundle/error give "" / empty / null until done.
// texture: a Texture2D named after the file (no extension), width and height read from the PNG IHDR (or
// the JPEG frame header); other data gives Unity's 8x8 '?' image.
//
// DATA FOLDER (Engine.DataFolder): PlayerPrefs (prefs.txt, rewritten at each change) and the cache
// (Cache/index.txt + Cache/<n>.bin copies of what LoadFromCacheOrDownload fetched) live there, so choices
// and cached bundles survive quitting the program. Default: <LocalApplicationData>/UnityStandIn (or
// $HOME/.unitystandin). Changing it makes the next PlayerPrefs/Caching call read the new folder.
// Engine.Reset drops the in-memory copies (the next call reads the files again, as a restarted program
// does) and restores the default UrlMap; it keeps DataFolder and the registered levels.
//
// STAND-IN ASSET BUNDLE FORMAT (what WWW.assetBundle parses). A stand-in bundle is a UTF-8 text file.
// Lines starting with '#' and blank lines are ignored. Asset lines:
//   Texture2D <name> [<width> <height>]           blank texture of that size (default 4x4)
//   Material <name>                               material of that name
//   TextAsset <name> <text to end of line>
//   GameObject <name> [@ x y z] [: Comp1, Comp2]   a prefab-like template (not in the scene)
//       <child/path> [@ x y z] [: Comp1, Comp2]    indented lines belong to the GameObject above; the path
//                                                 is relative to it, missing middle nodes are made empty
// '@ x y z' is the node's localPosition (invariant-culture numbers). Component names are class names
// (UnityEngine ones like MeshRenderer, BoxCollider, or the scripts'), added with AddComponent(string);
// 'Comp(field=value; field2=value)' also sets the component's fields (numbers, bools, strings), as a
// prefab's inspector values. A renderer gets a blank material named after its object, as an imported model has.
// mainAsset = the first asset. Assets are built at their first Load and the same object is returned after.
// Data that holds a NUL byte is not a stand-in bundle: assetBundle is then null, as for a corrupt bundle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static partial class Engine
	{
		private static Dictionary<string, string> urlMap;
		private static string dataFolder;

		/// <summary>Address prefix -> local folder (relative = under Application.dataPath). See Data.cs.</summary>
		public static Dictionary<string, string> UrlMap
		{
			get { if (urlMap == null) urlMap = DefaultUrlMap(); return urlMap; }
			set { urlMap = value; }
		}

		/// <summary>The default address map (see the top of Data.cs).</summary>
		public static Dictionary<string, string> DefaultUrlMap()
		{
			Dictionary<string, string> map = new Dictionary<string, string>();
			map["http://content.example/app/Android/"] = "";
			map["http://www.imagestore.example/WD/Android/"] = "";
			map["http://www.imagestore.example/WD/"] = "";
			map["http://www.obrinor.example/WD/Android/"] = "";
			map["http://www.flatdata.example/XML%20Files/"] = "XMLs";
			map["http://www.flatdata.example/"] = "";
			return map;
		}

		/// <summary>Folder of PlayerPrefs and the cache. null/empty = the per-user default.</summary>
		public static string DataFolder
		{
			get
			{
				if (string.IsNullOrEmpty(dataFolder)) dataFolder = DefaultDataFolder();
				return dataFolder;
			}
			set { dataFolder = value; }
		}

		public static string DefaultDataFolder()
		{
			string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			if (!string.IsNullOrEmpty(local)) return Path.Combine(local, "UnityStandIn");
			string home = Environment.GetEnvironmentVariable("HOME");
			if (string.IsNullOrEmpty(home)) home = Path.GetTempPath();
			return Path.Combine(home, ".unitystandin");
		}

		static partial void OnResetData()
		{
			urlMap = DefaultUrlMap();
			PlayerPrefs.Forget();
			Caching.Forget();
			Resources.Forget();
			Application.ResetLevels();
		}

		static partial void OnFrameStartData()
		{
			Application.RunPendingLevels();
		}

		/// <summary>Turns a URL into a local file path, or gives the error Unity would report.</summary>
		internal static string ResolveUrl(string url, out string error)
		{
			error = null;
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				string path = url.Substring(7);
				// file:///C:/x on Windows
				if (path.Length > 3 && path[0] == '/' && path[2] == ':') path = path.Substring(1);
				if (path.IndexOf('%') >= 0) path = Uri.UnescapeDataString(path);
				if (!File.Exists(path)) { error = "Couldn't open file " + path; return null; }
				return path;
			}
			if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
			{
				string bare = url;
				int cut = bare.IndexOfAny(new char[] { '?', '#' });
				if (cut >= 0) bare = bare.Substring(0, cut);
				string bestKey = null;
				foreach (KeyValuePair<string, string> kv in UrlMap)
				{
					if (bare.StartsWith(kv.Key, StringComparison.OrdinalIgnoreCase) && (bestKey == null || kv.Key.Length > bestKey.Length))
						bestKey = kv.Key;
				}
				if (bestKey == null)
				{
					error = "Could not resolve host: " + HostOf(bare);
					return null;
				}
				string folder = UrlMap[bestKey] ?? "";
				if (!Path.IsPathRooted(folder)) folder = Path.Combine(Application.dataPath, folder);
				string rest = Uri.UnescapeDataString(bare.Substring(bestKey.Length)).TrimStart('/');
				string path = rest.Length == 0 ? folder : Path.Combine(folder, rest);
				if (!File.Exists(path)) { error = "404 Not Found"; return null; }
				return path;
			}
			error = "Protocol not supported: " + url;
			return null;
		}

		private static string HostOf(string url)
		{
			int start = url.IndexOf("://", StringComparison.Ordinal) + 3;
			int end = url.IndexOf('/', start);
			return end < 0 ? url.Substring(start) : url.Substring(start, end - start);
		}

		internal static Texture2D TextureFromData(byte[] data, string name)
		{
			int w, h;
			if (!ImageSize(data, out w, out h)) { w = 8; h = 8; }
			Texture2D tex = new Texture2D(w, h);
			tex.name = name;
			return tex;
		}

		/// <summary>Width and height from PNG (IHDR) or JPEG (SOFn) data.</summary>
		public static bool ImageSize(byte[] d, out int width, out int height)
		{
			width = 0; height = 0;
			if (d == null) return false;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G'
				&& d[12] == 'I' && d[13] == 'H' && d[14] == 'D' && d[15] == 'R')
			{
				width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return width > 0 && height > 0;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF) { i++; continue; }
					byte m = d[i + 1];
					if (m == 0xFF) { i++; continue; }
					if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
					int len = (d[i + 2] << 8) | d[i + 3];
					if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
					{
						height = (d[i + 5] << 8) | d[i + 6];
						width = (d[i + 7] << 8) | d[i + 8];
						return width > 0 && height > 0;
					}
					i += 2 + len;
				}
			}
			return false;
		}
	}

	/// <summary>A download: reads the file its URL names (see Engine.UrlMap), done 3 frames after it starts.</summary>
	public class WWW : YieldInstruction, IDisposable
	{
		internal const int FramesToLoad = 3;

		private readonly string url;
		private readonly int startFrame;
		private byte[] data;
		private string fail;
		private AssetBundle bundle;
		private bool bundleMade;

		public WWW(string url)
		{
			if (url == null) throw new ArgumentNullException("url");
			this.url = url;
			startFrame = Time.frameCount;
			string path = Engine.ResolveUrl(url, out fail);
			if (path != null)
			{
				try { data = File.ReadAllBytes(path); }
				catch (Exception e) { fail = "Couldn't open file " + path + ": " + e.Message; }
			}
		}

		private WWW(string url, byte[] cached, string error)
		{
			this.url = url;
			startFrame = Time.frameCount;
			data = cached;
			fail = error;
		}

		/// <summary>The cached copy when (url, version) is in the cache, else the download, then cached.</summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			if (url == null) throw new ArgumentNullException("url");
			byte[] cached = Caching.Read(url, version);
			if (cached != null) return new WWW(url, cached, null);
			WWW www = new WWW(url);
			if (www.fail == null) Caching.Store(url, version, www.data);
			return www;
		}

		protected internal override bool KeepWaiting { get { return !isDone; } }

		public bool isDone { get { return Time.frameCount - startFrame >= FramesToLoad; } }

		public float progress
		{
			get { return Math.Min(1f, Math.Max(0, Time.frameCount - startFrame) / (float)FramesToLoad); }
		}

		public string error { get { return isDone ? fail : null; } }

		/// <summary>Frees the downloaded data, as Unity's does; textures taken from it stay.</summary>
		public void Dispose() { data = null; }

		public byte[] bytes { get { return isDone && data != null ? data : new byte[0]; } }

		public string text
		{
			get
			{
				if (!isDone || data == null) return "";
				string s = Encoding.UTF8.GetString(data);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		/// <summary>A new Texture2D each call, as Unity's.</summary>
		public Texture2D texture
		{
			get { return Engine.TextureFromData(isDone ? data : null, FileName()); }
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (!isDone || data == null) return null;
				if (!bundleMade)
				{
					bundleMade = true;
					bundle = AssetBundle.Parse(data, FileName());
				}
				if (bundle != null && bundle.unloaded) return null;
				return bundle;
			}
		}

		private string FileName()
		{
			string bare = url;
			int cut = bare.IndexOfAny(new char[] { '?', '#' });
			if (cut >= 0) bare = bare.Substring(0, cut);
			int slash = bare.LastIndexOf('/');
			string file = slash >= 0 ? bare.Substring(slash + 1) : bare;
			if (file.IndexOf('%') >= 0) file = Uri.UnescapeDataString(file);
			int dot = file.LastIndexOf('.');
			return dot > 0 ? file.Substring(0, dot) : file;
		}
	}

	/// <summary>Key/value choices, kept in DataFolder/prefs.txt (written at each change).</summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, object> values;
		private static string loadedFrom;

		internal static void Forget() { values = null; loadedFrom = null; }

		private static string FilePath { get { return Path.Combine(Engine.DataFolder, "prefs.txt"); } }

		private static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || loadedFrom != path)
				{
					values = new Dictionary<string, object>();
					loadedFrom = path;
					if (File.Exists(path))
					{
						foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
						{
							string[] p = line.Split('\t');
							if (p.Length != 3) continue;
							string key = Unescape(p[1]);
							if (p[0] == "i") { int v; if (int.TryParse(p[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) values[key] = v; }
							else if (p[0] == "f") { float v; if (float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out v)) values[key] = v; }
							else if (p[0] == "s") values[key] = Unescape(p[2]);
						}
					}
				}
				return values;
			}
		}

		/// <summary>
		/// Every Set, DeleteKey and DeleteAll calls this, so the file is written at once. Unity
		/// writes PlayerPrefs to disk only on quit or on Save.
		/// </summary>
		private static void Write()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in Values)
			{
				if (kv.Value is int) sb.Append("i\t").Append(Escape(kv.Key)).Append('\t').Append(((int)kv.Value).ToString(CultureInfo.InvariantCulture));
				else if (kv.Value is float) sb.Append("f\t").Append(Escape(kv.Key)).Append('\t').Append(((float)kv.Value).ToString("R", CultureInfo.InvariantCulture));
				else sb.Append("s\t").Append(Escape(kv.Key)).Append('\t').Append(Escape((string)kv.Value));
				sb.Append('\n');
			}
			string path = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string tmp = path + ".tmp";
			File.WriteAllText(tmp, sb.ToString(), new UTF8Encoding(false));
			File.Move(tmp, path, true);
		}

		private static string Escape(string s)
		{
			return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == '\\' && i + 1 < s.Length)
				{
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				}
				else sb.Append(s[i]);
			}
			return sb.ToString();
		}

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}
		public static void SetInt(string key, int value) { Values[key] = value; Write(); }

		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}
		public static void SetFloat(string key, float value) { Values[key] = value; Write(); }

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}
		public static void SetString(string key, string value) { Values[key] = value ?? ""; Write(); }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Write(); }
		public static void DeleteAll() { Values.Clear(); Write(); }
		public static void Save() { Write(); }
	}

	/// <summary>What LoadFromCacheOrDownload stored: DataFolder/Cache/index.txt + one .bin copy per entry.</summary>
	public static class Caching
	{
		private class Entry { public string url; public int version; public long size; public string file; }

		private static List<Entry> entries;
		private static string loadedFrom;

		internal static void Forget() { entries = null; loadedFrom = null; }

		private static string Folder { get { return Path.Combine(Engine.DataFolder, "Cache"); } }

		private static List<Entry> Entries
		{
			get
			{
				string folder = Folder;
				if (entries == null || loadedFrom != folder)
				{
					entries = new List<Entry>();
					loadedFrom = folder;
					string index = Path.Combine(folder, "index.txt");
					if (File.Exists(index))
					{
						foreach (string line in File.ReadAllLines(index, Encoding.UTF8))
						{
							string[] p = line.Split(new char[] { '\t' }, 4);
							if (p.Length != 4) continue;
							Entry e = new Entry();
							if (!int.TryParse(p[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out e.version)) continue;
							if (!long.TryParse(p[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out e.size)) continue;
							e.file = p[2];
							e.url = p[3];
							entries.Add(e);
						}
					}
				}
				return entries;
			}
		}

		private static void WriteIndex()
		{
			Directory.CreateDirectory(Folder);
			StringBuilder sb = new StringBuilder();
			foreach (Entry e in Entries)
				sb.Append(e.version.ToString(CultureInfo.InvariantCulture)).Append('\t')
				  .Append(e.size.ToString(CultureInfo.InvariantCulture)).Append('\t')
				  .Append(e.file).Append('\t').Append(e.url.Replace("\t", "%09").Replace("\n", "%0A")).Append('\n');
			File.WriteAllText(Path.Combine(Folder, "index.txt"), sb.ToString(), new UTF8Encoding(false));
		}

		private static Entry Find(string url, int version)
		{
			foreach (Entry e in Entries)
				if (e.url == url && e.version == version) return e;
			return null;
		}

		internal static byte[] Read(string url, int version)
		{
			Entry e = Find(url, version);
			if (e == null) return null;
			string path = Path.Combine(Folder, e.file);
			return File.Exists(path) ? File.ReadAllBytes(path) : null;
		}

		/// <summary>
		/// Entries are never evicted here. Unity removes the least recently used entries once the
		/// cache passes its disk space limit.
		/// </summary>
		internal static void Store(string url, int version, byte[] data)
		{
			Entry e = Find(url, version);
			if (e == null)
			{
				e = new Entry();
				e.url = url;
				e.version = version;
				int n = 0;
				while (File.Exists(Path.Combine(Folder, n + ".bin")) || Entries.Exists(x => x.file == n + ".bin")) n++;
				e.file = n + ".bin";
				Entries.Add(e);
			}
			e.size = data.Length;
			Directory.CreateDirectory(Folder);
			File.WriteAllBytes(Path.Combine(Folder, e.file), data);
			WriteIndex();
		}

		public static bool IsVersionCached(string url, int version) { return Find(url, version) != null; }

		/// <summary>Bytes of what LoadFromCacheOrDownload stored.</summary>
		public static long spaceOccupied
		{
			get { long sum = 0; foreach (Entry e in Entries) sum += e.size; return sum; }
		}

		/// <summary>
		/// This always deletes every entry and returns true. Unity returns false and keeps the
		/// cache while cached bundles are in use.
		/// </summary>
		public static bool CleanCache()
		{
			foreach (Entry e in Entries)
			{
				string path = Path.Combine(Folder, e.file);
				if (File.Exists(path)) File.Delete(path);
			}
			Entries.Clear();
			WriteIndex();
			return true;
		}
	}
}
