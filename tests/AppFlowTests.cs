/*
 * Drives the whole app frame by frame through TestWorld and Engine: picking a developer and
 * investment, loading screens, sketches, flat models and the main menu. It asserts on which GUI
 * items are drawn, the camera's view mode, scene objects, and the URLs or quit request the app
 * produced. Tests that need altered sample data wrap themselves in SampleCopy, which points
 * Application.dataPath at an edited temporary copy and puts the old path back on dispose. The edit
 * therefore has to be in place before TestWorld.Start or OpenGreenPark reads the data. Most tests
 * end by asserting that Engine.Errors is empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Pick from one and do_update, opening an investment, the sketch, the flat model and the main menu with its
/// cache check, through the app as the example runs it.</summary>
public class AppFlowTests
{
	/// <summary>
	/// Looked up on every use, so it follows the controller of whatever scene is loaded at that
	/// moment.
	/// </summary>
	static CameraControllerBehaviour Cam { get { return CameraControllerBehaviour.Instance(); } }

	/// <summary>The flat's info panel, as a tap on it opens it (the tap itself is tested in FlatsTests).</summary>
	static void ShowFlat(string id)
	{
		FlatInfo flat = FlatsControllerBehaviour.GetInstance().GetFlatInfoByID(id);
		// Opens the panel by calling GuiBehaviour directly with the flat's collider, skipping the
		// tap; the one frame run afterwards lets the panel be drawn before callers look for its
		// items.
		GuiBehaviour.Instance().ShowFlatInfo(GuiBehaviour.FlatInfoPosition.Right, flat.GetComponent<Collider>());
		Engine.RunFrames(1);
	}

	/// <summary>
	/// The sketch image of flat A1 as drawn this frame; it is null once the sketch viewer is
	/// closed, which the exit check relies on.
	/// </summary>
	static GuiItem Sketch { get { return TestWorld.Item("A1_sketch", "Texture"); } }

	/// <summary>Makes a copy of the sample data folders, edited by edit, the data path until disposed.</summary>
	internal sealed class SampleCopy : IDisposable
	{
		/// <summary>
		/// Field initialisers run before the constructor body, so this holds the data path in use
		/// before the swap, which Dispose puts back.
		/// </summary>
		readonly string before = Application.dataPath;

		public SampleCopy(Action<string> edit)
		{
			// A fresh directory per copy, named by a GUID in its 32-digit form without dashes, so
			// copies never collide and File.Copy below never meets an existing file.
			string to = Path.Combine(Path.GetTempPath(), "unity-standin-tests", Guid.NewGuid().ToString("N"), "Assets");
			// Each of these five folders must exist under the current data path or
			// Directory.GetFiles throws; nothing else is copied.
			foreach (string dir in new[] { "Resources", "XMLs", "Logos", "Images", "Bundles" }) Copy(Path.Combine(before, dir), Path.Combine(to, dir));
			// The edit works on the copy before the app is pointed at it, so the app only ever
			// reads the edited data.
			edit(to);
			Application.dataPath = to;
		}

		/// <summary>
		/// Copies the files, then recurses into subfolders, rebuilding the same tree under the
		/// target.
		/// </summary>
		static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
			foreach (string d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
		}

		/// <summary>
		/// Only the path is restored; callers use a using block, so this happens even when an
		/// assertion fails.
		/// </summary>
		public void Dispose() { Application.dataPath = before; }
	}

	[Fact]
	public void ASingleDeveloperShowsItsLogoThenItsInvestmentsAndOneNeedingANewerAppAsksForAnUpdate()
	{
		using (new SampleCopy(dir =>
		{
			// Cuts the dataset just before the second developer's element and closes the root,
			// leaving one developer; if that element is missing, IndexOf gives -1 and Substring
			// throws.
			string xml = File.ReadAllText(Path.Combine(dir, "XMLs/dataset_main.xml"));
			int beta = xml.IndexOf("\t<DEVELOPER NAME=\"Beta Build\"");
			File.WriteAllText(Path.Combine(dir, "XMLs/dataset_main.xml"), xml.Substring(0, beta) + "</DATASET>");
		}))
		{
			TestWorld.Start();
			// With one developer the app shows its logo instead of a developer list, and only then
			// the investment picker.
			TestWorld.RunUntil(() => TestWorld.Shows("alpha_logo"));
			Assert.False(TestWorld.Shows("Pick an investment"));
			Assert.False(TestWorld.Shows("Welcome"));
			TestWorld.RunUntil(() => TestWorld.Shows("Green Park") && TestWorld.Shows("RiverView_Loading_Small"));
			Assert.False(TestWorld.Shows("alpha_logo"));
			// River View is listed with its thumbnail but marked as needing a newer app, and
			// tapping it keeps the picker open instead of loading it.
			Assert.True(TestWorld.Shows("Update the app to see this investment"));
			Assert.False(TestWorld.Shows("River View"));
			TestWorld.Click("RiverView_Loading_Small");
			Assert.True(TestWorld.Shows("Pick an investment"), "River View (APP_VERSION 2) must not open");
			TestWorld.Click("GreenPark_Loading_Small");
			Assert.True(TestWorld.Shows("Downloading the investment (3 MB)..."));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void OpeningGreenParkShowsItsLoadingScreenThenTheSceneWithItsFlatData()
	{
		// The callback samples on each call: the percentage text, whether the download size
		// message showed, and the name of any loading screen image.
		var progress = new List<int>();
		var loadingScreens = new HashSet<string>();
		bool sizeShown = false;
		TestWorld.OpenGreenPark(() =>
		{
			GuiItem p = Engine.GuiItems.FirstOrDefault(i => i.Text.EndsWith("%"));
			if (p != null) progress.Add(int.Parse(p.Text.TrimEnd('%')));
			sizeShown |= TestWorld.Shows("Downloading the investment (3 MB)...");
			Texture image = ImagesController.Instance().GetLoadingScreen();
			if (image != null) loadingScreens.Add(image.name);
		});
		Assert.True(sizeShown);
		Assert.Equal(new[] { "GreenPark_Loading" }, loadingScreens);
		Assert.Contains(progress, p => p > 0 && p < 50); // the scene bundle's half
		// Being equal to its own sorted copy means the percentage never went down between samples.
		Assert.Equal(progress.OrderBy(p => p), progress);

		// the loading screen is gone, the scene is in, its settings read and its flat data filled
		Assert.False(TestWorld.Shows("Downloading the investment (3 MB)..."));
		Assert.Null(ImagesController.Instance().GetLoadingScreen());
		Assert.Equal(ViewMode.ORBITAL, Cam.GetViewMode());
		Assert.True(FlatsControllerBehaviour.GetInstance().AreFlatModelsAvailable());
		// The status comes from the investment's flat data, so this shows that data reached the
		// flat objects.
		Assert.Equal("wolne", FlatsControllerBehaviour.GetInstance().GetFlatInfoByID("A1").status);

		// opened again after "change investment": its scene bundle is in the cache now
		TestWorld.Click("MenuButton"); TestWorld.Click("exitIcon"); TestWorld.Click("Change investment");
		TestWorld.RunUntil(() => TestWorld.Shows("GreenPark_Loading_Small"));
		TestWorld.Click("GreenPark_Loading_Small");
		Assert.True(TestWorld.Shows("Loading the investment from the cache (3 MB)..."), Program.Screen());
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void AFlatsSketchDownloadsOpensZoomsPansAndCloses()
	{
		TestWorld.OpenGreenPark();
		ShowFlat("A1");
		TestWorld.RunUntil(() => TestWorld.Item("Sketch").Color != Color.grey); // grey until downloaded
		TestWorld.Click("Sketch");
		Assert.Equal(new Rect(394, 250, 400, 300), Sketch.Screen); // 400x300 PNG, centred left of the buttons

		// Each sketch icon is held for the given number of frames: the first zooms in past 500 px
		// wide, the second zooms out and stops at half size, 200 px, so holding it longer leaves
		// the rect unchanged.
		TestWorld.Hold("sketchIcons_0", 30);
		Assert.True(Sketch.Screen.width > 500, "zoomed in: " + Sketch.Screen);
		TestWorld.Hold("sketchIcons_1", 100);
		Rect before = Sketch.Screen;
		Assert.Equal(200f, before.width, 5f); // zoomed out to half (0.01 steps), no further
		TestWorld.Hold("sketchIcons_1", 10);
		Assert.Equal(before, Sketch.Screen);
		// The drag starts in the next frame and lasts 12 frames (Began, ten Moved, Ended), so 13
		// frames cover it. The finger moves +200, -100 in GUI pixels and the image moves 0.4 of
		// that: +80, -40.
		Engine.Drag(400, 400, 600, 300, 10);
		Engine.RunFrames(13);
		Assert.Equal(before.x + 80, Sketch.Screen.x, 1);
		Assert.Equal(before.y - 40, Sketch.Screen.y, 1);

		TestWorld.Click("exitIcon");
		Assert.Null(Sketch);
		Assert.True(TestWorld.Shows("Flat 1"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void APdfSketchOpensItsUrlAndAFlatWithoutOneHasNoSketchButton()
	{
		TestWorld.OpenGreenPark();
		ShowFlat("A2");
		Assert.NotEqual(Color.grey, TestWorld.Item("Sketch").Color);
		TestWorld.Click("Sketch");
		// A PDF sketch is not shown in the app; tapping the button opens its URL, which
		// Engine.OpenedUrls records.
		Assert.Equal(new[] { "http://www.flatdata.example/Images/A2_sketch.pdf" }, Engine.OpenedUrls);
		TestWorld.Click("Close");
		ShowFlat("A3");
		Assert.True(TestWorld.Shows("Flat 3"));
		Assert.False(TestWorld.Shows("Sketch"));
	}

	[Fact]
	public void AtMostTenSketchesAreKept()
	{
		TestWorld.OpenGreenPark();
		string url = FlatsControllerBehaviour.GetInstance().GetFlatInfoByID("A1").sketchURL;
		// Eleven extra flats all download the same sketch; one frame passes between creating them
		// and starting the downloads.
		FlatInfo[] flats = Enumerable.Range(0, 11).Select(i => new GameObject("flat_" + i).AddComponent<FlatInfo>()).ToArray();
		Engine.RunFrame();
		foreach (FlatInfo f in flats)
		{
			f.sketchURL = url;
			MainControllerBehaviour.Instance().StartCoroutine(MainControllerBehaviour.Instance().DownloadSketchFromServer(f));
		}
		// When the eleventh sketch is in, the first one has been dropped and the other ten are
		// kept.
		TestWorld.RunUntil(() => flats[10].sketch != null);
		Assert.Null(flats[0].sketch);
		Assert.All(flats.Skip(1), f => Assert.NotNull(f.sketch));
	}

	[Fact]
	public void AFlatModelOpensAtItsStartPointAndTheExitButtonRestoresTheEstate()
	{
		TestWorld.OpenGreenPark();
		GameObject estate = GameObject.Find("estate_models");
		GameObject block = GameObject.Find("block_1");
		// Camera position and lightmap count are taken before entering, to check later that
		// entering appended one lightmap and that leaving restores the position.
		Vector3 outside = Cam.transform.position;
		int lightmaps = LightmapSettings.lightmaps.Length;
		ShowFlat("A1");
		TestWorld.Click("3D model");
		TestWorld.RunUntil(() => Cam.GetViewMode() == ViewMode.FLAT_FPS);

		// The model is instantiated under the flats controller, and the estate and block stay
		// hidden while the camera is inside.
		GameObject flat = GameObject.Find("flat_A1(Clone)");
		Assert.Equal("flats_controller", flat.transform.parent.name);
		Assert.True((Cam.transform.position - FlatsControllerBehaviour.GetInstance().GetStartPosition()).magnitude < 0.01f);
		Assert.Equal(1.4f, Cam.transform.position.y, 2); // 0.9 above the floor's top (0.5) under "!StartPoint"
		Assert.Equal(lightmaps + 1, LightmapSettings.lightmaps.Length); // A1_lm's LightmapFar-0 (4x4) appended
		Assert.Equal(4, LightmapSettings.lightmaps.Last().lightmapFar.width);
		Assert.False(estate.activeSelf);
		Assert.False(block.activeSelf);
		Assert.True(TestWorld.Shows("FlatExitButton"));

		// Leaving restores the orbit view, the camera's former position and the hidden objects,
		// and destroys the instantiated model.
		TestWorld.Click("FlatExitButton");
		Assert.Equal(ViewMode.ORBITAL, Cam.GetViewMode());
		Assert.True((Cam.transform.position - outside).magnitude < 0.01f);
		Assert.True(estate.activeSelf);
		Assert.True(block.activeSelf);
		Assert.Null(GameObject.Find("flat_A1(Clone)"));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void TheMainMenuMailsShowsAndClearsTheCacheAndChangesToAnotherInvestment()
	{
		// a 2.5 MB scene bundle and the others: the cache size rounds up to 3 MB
		using (new SampleCopy(dir => File.AppendAllText(Path.Combine(dir, "Bundles/GreenPark_Scene.unity3d"), "#" + new string('x', 2500000) + "\n")))
		{
			TestWorld.OpenGreenPark();
			TestWorld.Click("MenuButton");
			// Each icon name serves as the assertion message, so a failure names the missing icon.
			foreach (string icon in new[] { "viewsIcon", "daytimeIcon", "flatListIcon", "displayIcon", "contactIcon", "infoIcon", "settingsIcon", "exitIcon", "backIcon" })
				Assert.True(TestWorld.Shows(icon), icon);

			TestWorld.Click("contactIcon");
			TestWorld.Click("Send an e-mail");
			Assert.Equal(new[] { "mailto:info@obrinor.example?subject=Aplikacja mobilna ObriNor" }, Engine.OpenedUrls);

			TestWorld.Click("settingsIcon");
			// The cache size is shown in whole MB, rounded up: 3 MB before clearing, 0 MB after.
			Assert.True(TestWorld.Shows("Cache size: 3 MB"), Program.Screen());
			TestWorld.Click("Clear the cache");
			Assert.True(TestWorld.Shows("Cache size: 0 MB"), Program.Screen());

			// my investments: pick Hill Top too, save, back in Green Park
			TestWorld.Click("My investments");
			// My investments opens the developer list; Hill Top is added to the saved picks, and
			// Save returns to Green Park.
			TestWorld.RunUntil(() => TestWorld.Shows("beta_logo"));
			TestWorld.Click("beta_logo");
			TestWorld.RunUntil(() => TestWorld.Shows("HillTop_Loading_Small"));
			TestWorld.Click("HillTop_Loading_Small");
			TestWorld.Click("Save");
			Assert.False(TestWorld.Shows("Pick an investment"));

			// change investment: the menu of the saved picks, Green Park's scene gone; Hill Top opens with its own settings
			TestWorld.Click("MenuButton");
			TestWorld.Click("exitIcon");
			TestWorld.Click("Change investment");
			TestWorld.RunUntil(() => TestWorld.Shows("beta_logo") && TestWorld.Shows("GreenPark_Loading_Small"));
			// Changing investment unloads Green Park's scene, so its flats controller no longer
			// exists.
			Assert.Null(GameObject.Find("flats_controller"));
			TestWorld.Click("beta_logo");
			TestWorld.RunUntil(() => TestWorld.Shows("HillTop_Loading_Small") && TestWorld.Shows("Hill Top"));
			TestWorld.Click("HillTop_Loading_Small");
			// The cache was cleared above, so Hill Top is downloaded, 1 MB.
			Assert.True(TestWorld.Shows("Downloading the investment (1 MB)..."));
			// Serves as the sign that Hill Top has finished loading, since the menu is tapped
			// right after.
			TestWorld.RunUntil(() => Cam.otherButtons[0].enabled);
			TestWorld.Click("MenuButton");
			Assert.True(TestWorld.Shows("displayIcon"));
			Assert.False(TestWorld.Shows("daytimeIcon")); // HillTop.xml has no daytimes and no flat list
			Assert.False(TestWorld.Shows("flatListIcon"));

			TestWorld.Click("exitIcon");
			TestWorld.Click("Exit the app");
			// Here, Exit the app only sets Engine.QuitRequested, so the test can still check for
			// errors afterwards.
			Assert.True(Engine.QuitRequested);
			Assert.Empty(Engine.Errors);
		}
	}
}
