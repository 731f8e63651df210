// Stand-in for Unity's level loading (not Unity's code): levels are builders the host registers by name and index; there are no scene files.
// As in Unity, a load asked for during a frame happens at the start of the next frame (Engine.RunFrame ->
// OnFrameStartData): LoadLevel first destroys every scene object not marked DontDestroyOnLoad and resets
// LightmapSettings/RenderSettings (the new scene brings its own), then runs the builder; the additive loads
// only run the builder. The Async forms finish 2 frames later (progress 0, 0.5, then 1 when built).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Application
	{
		private sealed class Level { public string name; public int index; public Action build; }

		private sealed class PendingLoad
		{
			public Level level;
			public bool additive;
			public int atFrame;
			public AsyncOperation op;
		}

		private static readonly List<Level> levels = new List<Level>();
		private static readonly List<PendingLoad> pending = new List<PendingLoad>();
		private static int loadedLevelIndex;

		/// <summary>Host hook: the builder of a level (the objects its scene holds). Registering a name or index again replaces it.</summary>
		public static void RegisterLevel(string name, int index, Action build)
		{
			levels.RemoveAll(l => l.name == name || l.index == index);
			levels.Add(new Level { name = name, index = index, build = build });
		}

		public static int loadedLevel { get { return loadedLevelIndex; } }

		public static string loadedLevelName
		{
			get { Level l = levels.Find(x => x.index == loadedLevelIndex); return l == null ? "" : l.name; }
		}

		public static bool isLoadingLevel { get { return pending.Count > 0; } }

		public static int levelCount { get { return levels.Count; } }

		public static void LoadLevel(int index) { Queue(Find(index), false, 1); }
		public static void LoadLevel(string name) { Queue(Find(name), false, 1); }
		public static void LoadLevelAdditive(int index) { Queue(Find(index), true, 1); }
		public static void LoadLevelAdditive(string name) { Queue(Find(name), true, 1); }
		/// <summary>
		/// In this stub an Async load always finishes after a fixed 2 frames, unlike Unity, where
		/// the time depends on the scene.
		/// </summary>
		public static AsyncOperation LoadLevelAsync(int index) { return Queue(Find(index), false, 2); }
		public static AsyncOperation LoadLevelAsync(string name) { return Queue(Find(name), false, 2); }
		public static AsyncOperation LoadLevelAdditiveAsync(int index) { return Queue(Find(index), true, 2); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Queue(Find(name), true, 2); }

		private static Level Find(int index)
		{
			Level l = levels.Find(x => x.index == index);
			if (l == null) Debug.LogError("Level '" + index + "' (-1) couldn't be loaded because it has not been added to the build settings.\nTo add a level to the build settings use the menu File->Build Settings...");
			return l;
		}

		private static Level Find(string name)
		{
			Level l = levels.Find(x => x.name == name);
			if (l == null) Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.\nTo add a level to the build settings use the menu File->Build Settings...");
			return l;
		}

		private static AsyncOperation Queue(Level level, bool additive, int frames)
		{
			if (level == null) return new AsyncOperation();
			AsyncOperation op = new AsyncOperation(-frames);
			pending.Add(new PendingLoad { level = level, additive = additive, atFrame = Time.frameCount + frames, op = op });
			return op;
		}

		internal static void ResetLevels()
		{
			pending.Clear();
			loadedLevelIndex = 0;
		}

		/// <summary>Called at the start of each frame: performs the loads that are due, in the order asked.</summary>
		internal static void RunPendingLevels()
		{
			while (pending.Count > 0)
			{
				PendingLoad p = pending[0];
				if (Time.frameCount < p.atFrame || !p.op.allowSceneActivation) return;
				pending.RemoveAt(0);
				if (!p.additive)
				{
					DestroySceneObjects();
					loadedLevelIndex = p.level.index;
				}
				try { p.level.build(); }
				catch (Exception e) { Engine.Report(e, null, "level " + p.level.name); }
				p.op.Finish();
			}
		}

		/// <summary>Destroys every scene object except those under a DontDestroyOnLoad root.</summary>
		private static void DestroySceneObjects()
		{
			foreach (GameObject go in Engine.sceneObjects.ToArray())
				if (!go.destroyed && go.transform.parentInternal == null && !go.dontDestroyOnLoad) go.DestroyNow();
			LightmapSettings.lightmaps = new LightmapData[0];
			RenderSettings.ResetState();
		}
	}
}
