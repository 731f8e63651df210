using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The stand-in is one engine per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the app as the example does, on a fresh prefs/cache folder, and reads or clicks its screen.</summary>
public static class TestWorld
{
	public static string Start(string dataFolder = null)
	{
		// Reset comes first so the settings below apply to the new run.
		Engine.Reset();
		Engine.EchoToConsole = false;
		// With no folder given, each start gets a new unique folder, so prefs and cache begin
		// empty.
		dataFolder = dataFolder ?? Path.Combine(Path.GetTempPath(), "unity-standin-tests", Guid.NewGuid().ToString("N"));
		Engine.DataFolder = dataFolder;
		DynamicCarSpawnPointBehaviour.ms_iTotalCount = 0; // a fresh program: the traffic counters start at 0
		DynamicHumanSpawnPointBehaviour.ms_iTotalCount = 0;
		Scenes.Start();
		return dataFolder;
	}

	/// <summary>Runs body with this thread's culture Polish (a comma for decimals), then restores it.</summary>
	public static void InPolish(Action body)
	{
		CultureInfo before = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("pl-PL");
		try { body(); }
		finally { CultureInfo.CurrentCulture = before; }
	}

	/// <summary>Runs frames until the condition holds (at most max frames).</summary>
	public static void RunUntil(Func<bool> condition, int max = 300)
	{
		// The condition is checked before each frame, so no frame runs if it already holds.
		for (int i = 0; i < max && !condition(); i++) Engine.RunFrame();
		// It is checked once more after the loop, so a condition reached on the last frame still
		// passes. The last 20 log lines go into the failure message.
		Assert.True(condition(), "condition not reached; log:\n" + string.Join("\n", Engine.Log.TakeLast(20)));
	}

	public static GuiItem Item(string text, string kind = null)
	{
		// Only visible items match, by text or by texture name, and the first in list order wins.
		return Engine.GuiItems.FirstOrDefault(i => i.Visible && (kind == null || i.Kind == kind) && (i.Text == text || i.Texture == text));
	}

	public static bool Shows(string text) { return Item(text) != null; }

	/// <summary>Clicks the centre of the item showing text (or a texture of that name), then runs 3 frames.</summary>
	public static void Click(string text)
	{
		// The last visible Button with that text or texture is preferred, and any visible item is
		// the fallback.
		GuiItem item = Engine.GuiItems.LastOrDefault(i => i.Visible && i.Kind == "Button" && (i.Text == text || i.Texture == text)) ?? Item(text);
		Assert.True(item != null, "nothing on screen shows '" + text + "':\n" + Program.Screen());
		Engine.Click(item.CenterX, item.CenterY);
		Engine.RunFrames(3);
	}

	/// <summary>Holds a finger on the item showing text for a number of frames, then lifts it.</summary>
	public static void Hold(string text, int frames)
	{
		GuiItem b = Item(text);
		Engine.TouchBegin(b.CenterX, b.CenterY);
		Engine.RunFrames(frames);
		Engine.TouchEnd(b.CenterX, b.CenterY);
		Engine.RunFrames(2);
	}

	/// <summary>First start, ticks and saves Green Park, opens it; returns when its 3D view takes input (menu button on).
	/// watch, if given, sees every frame of the loading.</summary>
	public static void OpenGreenPark(Action watch = null)
	{
		Start();
		RunUntil(() => Shows("Continue"));
		Click("Continue");
		Engine.RunFrames(5);
		// These clicks use fixed screen positions, not text, so they depend on the layout.
		Engine.Click(220, 594); Engine.RunFrames(3);
		Engine.Click(1100, 74); Engine.RunFrames(10);
		Engine.Click(220, 574);
		// watch runs before every check, so it also sees the frames before the menu button turns
		// on.
		RunUntil(() => { watch?.Invoke(); return CameraControllerBehaviour.Instance().otherButtons[0].enabled; });
	}
}
