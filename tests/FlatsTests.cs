using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Flat status data, the flat list, the flat info panel and the display toggles, in Green Park.</summary>
public class FlatsTests
{
	/// <summary>
	/// Fetched on each use so a test sees the controller of the scene it opened.
	/// </summary>
	static FlatsControllerBehaviour Fcb { get { return FlatsControllerBehaviour.GetInstance(); } }
	static FlatInfo Flat(string id) { return Fcb.GetFlatInfoByID(id); }

	static FlatsControllerBehaviour.FlatSet Set(string id)
	{
		// Single fails if the id is missing or listed twice, so every lookup also checks for
		// exactly one set per flat.
		return Enumerable.Range(0, Fcb.GetFlatListCount()).Select(i => Fcb.GetFlatListSet(i)).Single(s => s.flatId == id);
	}

	/// <summary>
	/// The order matches the expected arrays in the tests: number, block, floor, surface, rooms,
	/// price/m2, price, status.
	/// </summary>
	static string[] Fields(FlatInfo f) { return new[] { f.flatNr, f.blockNr, f.floor, f.surface, f.description, f.priceM2, f.price, f.status }; }

	/// <summary>The visible cells of the flat list's column under the header showing this text, top to bottom.</summary>
	static string[] Column(string header)
	{
		GuiItem h = TestWorld.Item(header, "Button");
		// A cell belongs to a column when it sits within half a pixel of the header's x and below
		// it. Hidden rows and rows cut off by the view are left out because only visible labels
		// count.
		return Engine.GuiItems.Where(i => i.Visible && i.Kind == "Label" && Mathf.Abs(i.Screen.x - h.Screen.x) < 0.5f && i.Screen.y > h.Screen.y + 1f)
			.Select(i => i.Text).ToArray();
	}

	static void OpenMenu(string tab)
	{
		TestWorld.Click("MenuButton");
		TestWorld.Click(tab);
	}

	/// <summary>Opens Green Park with its flat data served from a folder of the test (http://www.flatdata.example/XMLs/ -> dir).</summary>
	static void OpenWithFlatData(string dir, Action watch = null)
	{
		// The mapping is set on every watcher call, so it is in place whenever the flat data is
		// fetched during opening.
		TestWorld.OpenGreenPark(() => { Engine.UrlMap["http://www.flatdata.example/XMLs/"] = dir; if (watch != null) watch(); });
	}

	static string NewFolder()
	{
		// Each call gets a new, empty folder, so no test sees another test's files.
		string dir = Path.Combine(Path.GetTempPath(), "unity-standin-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	// GreenPark_flats.xml fills each FlatInfo by its id and the names of NODE_STRUCTURE; one coloured copy per flat;
	// its dotted numbers read on a comma locale too.
	[Fact]
	public void FlatDataFillsEachFlatAndColoursOneHighlightCopyPerFlat()
	{
		// The Polish culture uses a comma decimal separator, so 48.5 is only read correctly if
		// parsing does not depend on the culture.
		TestWorld.InPolish(() => TestWorld.OpenGreenPark());
		Assert.Equal(48.5f, Set("A1").fSurface);
		Assert.Equal(new[] { "1", "1", "parter", "48.5 m2", "2 rooms", "6000 EUR", "291000 EUR", "wolne" }, Fields(Flat("A1")));
		Assert.Equal(new[] { "2", "1", "1", "62 m2", "3 rooms", "5800 EUR", "359600 EUR", "rezerwacja" }, Fields(Flat("A2")));
		Assert.Equal(new[] { "3", "1", "2", "75.3 m2", "4 rooms", "5500 EUR", "414150 EUR", "sprzedane" }, Fields(Flat("A3")));
		// An unknown status is logged as a warning and is then shown and coloured as reserved.
		Assert.Equal(new[] { "4", "2", "1", "18 m2", "1 room", "4000 EUR", "72000 EUR", "rezerwacja" }, Fields(Flat("B$1"))); // XML "B/1", status "on hold"
		Assert.Contains("WARNING: nieznany status mieszkania flat_B$1!", Engine.Log);
		Assert.Equal("http://www.flatdata.example/Images/A1_sketch.png", Flat("A1").sketchURL);
		Assert.False(Flat("A1").useExternalSketch);
		Assert.True(Flat("A2").useExternalSketch && Flat("A2").showSketchInPDF);
		Assert.Equal("http://www.flatdata.example/Images/A2_sketch.pdf", Flat("A2").externalSketchURL);
		// A flat with no sketch gets "-".
		Assert.Equal("-", Flat("A3").sketchURL);
		Assert.True(Flat("B$1").garage && !Flat("A1").garage);

		// Green is free, yellow is reserved, red is sold, in the same order as ids.
		Color[] colours = { Color.green, Color.yellow, Color.red, Color.yellow };
		string[] ids = { "A1", "A2", "A3", "B$1" };
		Assert.Equal(4, Fcb.GetFlatListCount());
		for (int i = 0; i < ids.Length; i++)
		{
			GameObject copy = Set(ids[i]).flatHighlight;
			Assert.Equal("flat_" + ids[i] + "(Clone)", copy.name);
			Assert.Equal("availability_highlights_controller", copy.transform.parent.name);
			Assert.Equal(Flat(ids[i]).transform.position, copy.transform.position);
			Assert.Equal(new Vector3(10f, 3f, 8f), copy.transform.localScale); // the flat's box collider size, on the cube mesh
			Assert.Equal(colours[i], copy.renderer.material.color);
			// The copy has no collider, so it cannot be picked, and no FlatInfo, so it is not
			// counted as a flat.
			Assert.True(copy.collider == null && copy.GetComponent<FlatInfo>() == null);
		}
		Assert.Empty(Engine.Errors);
	}

	// A failed or empty answer from DATABASE_URLS falls back to DATABASE_BACKUP_NAMES.
	[Theory]
	[InlineData(false, "ERROR: can't connect to database: http://www.flatdata.example/XMLs/GreenPark_flats.xml\nLoading XML Data from backup!")]
	[InlineData(true, "Warning: Loaded XML Data is empty! Loading data from backup!")]
	public void FlatDataFallsBackToTheBackupNames(bool emptyAnswer, string logged)
	{
		string dir = NewFolder();
		// With no file the request fails; with an empty file it succeeds but is empty. Both paths
		// must end on the backup data checked below.
		if (emptyAnswer) File.WriteAllText(Path.Combine(dir, "GreenPark_flats.xml"), "");
		OpenWithFlatData(dir);
		Assert.Contains(logged, Engine.Log);
		Assert.Equal("wolne", Flat("A1").status);
		Assert.Equal("1 room", Flat("B$1").description);
	}

	// A flat absent from the data is sold with "-" fields; lower-case id attribute; sketch spaces and ".PDF";
	// a floor of two digits; prices with no currency.
	[Fact]
	public void FlatDataRulesForMissingFlatsIdAttributesAndSketchNames()
	{
		string dir = NewFolder();
		// Both ID and id spellings are used, as well as a "B/1" id that becomes B$1.
		File.WriteAllText(Path.Combine(dir, "GreenPark_flats.xml"),
			"<flats><flat ID=\"A1\"><number>1</number><status>free</status><sketch>A1 plan v2.png</sketch><floor>12</floor><price_m2>6000</price_m2></flat>" +
			"<flat id=\"A2\"><number>2</number><status>sold</status><sketch>A2.PDF</sketch></flat>" +
			"<flat ID=\"B/1\"><number>4</number><status>reserved</status></flat></flats>");
		// The controller may not exist yet on early watcher calls, hence the ?. operator; "NULL"
		// drops the currency suffix.
		OpenWithFlatData(dir, () => Fcb?.SetCurrencyName("NULL"));
		// Spaces in the sketch name are percent-encoded in the URL.
		Assert.Equal("http://www.flatdata.example/Images/A1%20plan%20v2.png", Flat("A1").sketchURL);
		Assert.False(Flat("A1").useExternalSketch);
		Assert.Equal(new[] { "2", "sprzedane" }, new[] { Flat("A2").flatNr, Flat("A2").status });
		// The ".PDF" extension is matched without regard to case.
		Assert.True(Flat("A2").useExternalSketch);
		Assert.Equal("rezerwacja", Flat("B$1").status);
		// A3 exists in the scene but not in this data, so it falls back to all "-" fields, counts
		// as sold and is coloured red.
		Assert.Equal(new[] { "-", "-", "-", "-", "-", "-", "-", "sprzedane" }, Fields(Flat("A3")));
		Assert.Equal("-", Flat("A3").sketchURL);
		Assert.Equal(Color.red, Set("A3").flatHighlight.renderer.material.color);
		Assert.Equal(new[] { "12", "6000" }, new[] { Flat("A1").floor, Flat("A1").priceM2 });
		Assert.Equal(12, Set("A1").iFloor);
		Assert.Empty(Engine.Errors);
	}

	// A click on a column header sorts the list by it, numbers as numbers; a second click reverses it.
	[Fact]
	public void ClickOnAFlatListHeaderSortsTheListAndASecondClickReversesIt()
	{
		TestWorld.OpenGreenPark();
		OpenMenu("flatListIcon");
		// The list starts in flat-number order.
		Assert.Equal(new[] { "1", "2", "3", "4" }, Column("No."));
		TestWorld.Click("Price");
		// A text sort would put "72000 EUR" last; a numeric sort puts it first.
		Assert.Equal(new[] { "72000 EUR", "291000 EUR", "359600 EUR", "414150 EUR" }, Column("Price"));
		Assert.Equal(new[] { "4", "1", "2", "3" }, Column("No."));
		TestWorld.Click("Price");
		Assert.Equal(new[] { "3", "2", "1", "4" }, Column("No."));
		TestWorld.Click("Surface");
		Assert.Equal(new[] { "18 m2", "48.5 m2", "62 m2", "75.3 m2" }, Column("Surface"));
		TestWorld.Click("Status");
		Assert.Equal(new[] { "Reserved", "Reserved", "Sold", "Available" }, Column("Status"));
	}

	// Tick one or all flats (their highlights follow), hide and show sold flats, show and hide the status highlights.
	[Fact]
	public void FlatListTicksFlatsHidesSoldOnesAndShowsTheStatusHighlights()
	{
		TestWorld.OpenGreenPark();
		OpenMenu("flatListIcon");
		Assert.Equal(new[] { "No.", "Block", "Floor", "Surface", "Rooms", "Price/m2", "Price", "Status" },
			Engine.GuiItems.Where(i => i.Kind == "Button" && i.Screen.y == TestWorld.Item("No.").Screen.y).Select(i => i.Text));
		TestWorld.Click("toggleOn"); // the last row's box: B$1
		Assert.False(Set("B$1").isActive || Set("B$1").flatHighlight.renderer.enabled);
		// The other three boxes stay ticked.
		Assert.Equal(3, Engine.GuiItems.Count(i => i.Texture == "toggleOn"));

		TestWorld.Click("Uncheck all");
		Assert.True(new[] { "A1", "A2", "A3", "B$1" }.All(id => !Set(id).flatHighlight.renderer.enabled));
		Assert.Equal(4, Engine.GuiItems.Count(i => i.Texture == "toggleOff"));
		TestWorld.Click("Check all");
		Assert.True(new[] { "A1", "A2", "A3", "B$1" }.All(id => Set(id).isActive && Set(id).flatHighlight.renderer.enabled));

		TestWorld.Click("Hide sold");
		Assert.Equal(new[] { "1", "2", "4" }, Column("No."));
		Assert.False(Set("A3").flatHighlight.renderer.enabled);
		TestWorld.Click("Show sold");
		Assert.Equal(new[] { "1", "2", "3", "4" }, Column("No."));
		Assert.True(Set("A3").flatHighlight.renderer.enabled);

		Assert.False(Set("A1").flatHighlight.activeInHierarchy); // status highlights start hidden
		TestWorld.Click("Show status");
		Assert.True(Set("A1").flatHighlight.activeInHierarchy);
		TestWorld.Click("Hide status");
		Assert.False(Set("A1").flatHighlight.activeInHierarchy);
		Assert.Empty(Engine.Errors);
	}

	// A field NODE_STRUCTURE does not name ("NULL") has no column; the others widen to fill the list.
	[Fact]
	public void FlatListShowsColumnsOnlyForTheFieldsTheDataNames()
	{
		TestWorld.OpenGreenPark();
		FlatsControllerBehaviour.FlatData d = Fcb.GetFlatData();
		Fcb.AddNodeData(d.idNodeName, "NULL", d.flatNrName, "NULL", d.statusName, d.floorNrName, d.surfaceName, "NULL", d.priceName, d.sketchUrlName);
		OpenMenu("flatListIcon");
		GuiItem[] headers = Engine.GuiItems.Where(i => i.Kind == "Button" && i.Screen.y == TestWorld.Item("No.").Screen.y).ToArray();
		Assert.Equal(new[] { "No.", "Floor", "Surface", "Price", "Status" }, headers.Select(i => i.Text));
		Assert.False(TestWorld.Shows("2 rooms") || TestWorld.Shows("6000 EUR"));
		Assert.Equal(134.4f, headers[1].Screen.width, 1); // "Floor": 70 px wide with all eight columns
		Assert.True(headers.Last().Screen.xMax > 1200f, "last column ends at " + headers.Last().Screen.xMax);
	}

	// A drag over a list longer than its view scrolls it (6 flats added to the scene: absent from the data).
	[Fact]
	public void DragScrollsALongFlatList()
	{
		bool added = false;
		TestWorld.OpenGreenPark(() =>
		{
			GameObject block = GameObject.Find("flats_controller/block_1");
			// The watcher runs repeatedly, so the flats are added only once, and only after the
			// block exists.
			if (added || block == null) return;
			for (int i = 0; i < 6; i++)
			{
				GameObject flat = new GameObject("flat_C" + i);
				flat.transform.parent = block.transform;
				// The extra flats are stacked 3 m apart under the block and use the same collider
				// size as the data flats.
				flat.transform.localPosition = new Vector3(0f, -20f - 3f * i, 0f);
				flat.AddComponent<BoxCollider>().size = new Vector3(10f, 3f, 8f);
				flat.AddComponent<FlatInfo>().id = "C" + i;
			}
			added = true;
		});
		OpenMenu("flatListIcon");
		// 4 flats from the data plus the 6 added here.
		Assert.Equal(10, Fcb.GetFlatListCount());
		Assert.Equal(new[] { "1", "2", "3", "-", "-", "-", "-", "-", "-", "4" }, Column("No.")); // B$1's row cut by the view's bottom
		// A 200 px drag up asks for more than the list can scroll (549.1 - 416 = 133.1 px), so the
		// scroll stops at 133.1.
		Engine.Drag(640, 650, 640, 450, 10);
		Engine.RunFrames(13);
		GuiItem view = Engine.GuiItems.Single(i => i.Kind == "ScrollView");
		Assert.Equal("scroll 0,133.1 view 0x549.1", view.Text); // dragged 200 px up: stops at the list end (12 rows incl. 2 block rows, view 416 px)
		Assert.Equal(new[] { "-", "-", "-", "-", "-", "-", "4" }, Column("No."));
		Engine.Drag(640, 450, 640, 500, 5);
		Engine.RunFrames(8);
		Assert.StartsWith("scroll 0,83.1 ", Engine.GuiItems.Single(i => i.Kind == "ScrollView").Text); // 50 px back down
		Assert.Empty(Engine.Errors);
	}

	// A tap picks the nearest flat on its ray, highlights it and opens its info on the other half of the screen.
	[Fact]
	public void TapPicksTheNearestFlatHighlightsItAndOpensItsInfoBesideTheTap()
	{
		TestWorld.OpenGreenPark();
		DisplayControllerBehaviour.Instance().SetDisplayActivity(DisplayType.FlatsStatus); // status highlights on
		Ray ray = CameraControllerBehaviour.Instance().mainCamera.ScreenPointToRay(new Vector3(640f, 400f, 0f));
		RaycastHit hit;
		Assert.True(Flat("B$1").collider.Raycast(ray, out hit, 1000f)); // B$1 lies behind A2 on this ray
		// Both colliders lie on the ray; the pick must return the nearer one, whatever the
		// collider order.
		Assert.Same(Flat("A2").collider, Fcb.PickFlat(ray));

		Engine.Click(640, 400);
		Engine.RunFrames(3);
		GuiItem header = TestWorld.Item("Flat 2");
		Assert.True(header != null, Program.Screen());
		Assert.Equal(20f, header.Screen.x); // a tap on the right half: panel on the left
		Assert.True(TestWorld.Shows("3 rooms") && TestWorld.Shows("Reserved") && TestWorld.Shows("1\n62 m2\n5800 EUR\n359600 EUR"));
		GameObject highlight = DisplayControllerBehaviour.Instance().flatHighlight;
		Assert.True(highlight.activeSelf);
		Assert.Equal(Flat("A2").transform.position, highlight.transform.position);
		Assert.Equal(new Vector3(10f, 3f, 8f), highlight.transform.localScale);
		Assert.False(Set("A2").flatHighlight.activeInHierarchy); // its status copy steps aside while it is picked
		Assert.True(Set("A1").flatHighlight.activeInHierarchy);

		TestWorld.Click("Close");
		Assert.False(TestWorld.Shows("Flat 2") || highlight.activeSelf);
		Assert.True(Set("A2").flatHighlight.activeInHierarchy);

		Engine.Click(600, 520); // left half, lower: A1
		Engine.RunFrames(3);
		// A tap on the left half puts the panel on the right, at x 700.
		Assert.Equal(700f, TestWorld.Item("Flat 1").Screen.x);
		// The data floor "parter" is shown as "Ground floor".
		Assert.True(TestWorld.Shows("Available") && TestWorld.Shows("Ground floor\n48.5 m2\n6000 EUR\n291000 EUR"));

		// statuses hidden: A1 goes back, A2 steps aside hidden; shown again, A1 shows with the others
		DisplayControllerBehaviour.Instance().SetDisplayActivity(DisplayType.FlatsStatus);
		TestWorld.Click("Close");
		Engine.Click(640, 400);
		Engine.RunFrames(3);
		Assert.False(Set("A2").flatHighlight.activeInHierarchy);
		DisplayControllerBehaviour.Instance().SetDisplayActivity(DisplayType.FlatsStatus);
		Assert.True(Set("A1").flatHighlight.activeInHierarchy);

		// hovering block 1, block 2, then block 1 again: block 1's flats can be picked again
		GameObject block1 = GameObject.Find("block_1"), block2 = GameObject.Find("block_2");
		Fcb.SetBlockCollidersActive(block1);
		Fcb.SetBlockCollidersActive(block2);
		Fcb.SetBlockCollidersActive(block1);
		Assert.Same(Flat("A2").collider, Fcb.PickFlat(ray));
		Assert.Empty(Engine.Errors);
	}

	// Flats status marked available in a scene without the flats controller (and no flat list) is not offered.
	[Fact]
	public void FlatsStatusIsNotOfferedWithoutAFlatsControllerInTheScene()
	{
		using (new AppFlowTests.SampleCopy(dir =>
		{
			string xml = Path.Combine(dir, "XMLs/GreenPark.xml");
			// Only the flat list is turned off; flats status stays marked available, which is the
			// case that should produce the warning.
			File.WriteAllText(xml, File.ReadAllText(xml).Replace("<FLAT_LIST AVAILABLE=\"TRUE\"/>", "<FLAT_LIST AVAILABLE=\"FALSE\"/>"));
		}))
		{
			// After the rename, Find returns null on later calls, hence the check.
			TestWorld.OpenGreenPark(() => { GameObject flats = GameObject.Find("flats_controller"); if (flats != null) flats.name = "flats"; });
			Assert.Contains("Warning: There's no Flats Controller in the scene but flats status is available!", Engine.Log);
			Assert.False(DisplayControllerBehaviour.Instance().IsDisplayAvailable(DisplayType.FlatsStatus));
			Assert.Empty(Engine.Errors);
		}
	}

	// Surroundings and flats status toggle; the underground garage swaps the tagged objects, turns the flat
	// colliders off and hides the other displays, and turning it off restores them as they were.
	[Fact]
	public void DisplayMenuTogglesSurroundingsStatusAndTheUndergroundGarage()
	{
		TestWorld.OpenGreenPark();
		GameObject buildings = GameObject.Find("buildings"), toHide = GameObject.Find("block_1_model");
		// GameObject.Find skips inactive objects, and the garage starts inactive, so it is found
		// through its parent's transform.
		GameObject toShow = GameObject.Find("estate_models").transform.Find("underground_garage").gameObject;
		GameObject[] blocks = { GameObject.Find("block_1"), GameObject.Find("block_2") };
		GameObject plants = GameObject.Find("plants_controller/static_plants_locations"), people = GameObject.Find("people_controller/static_people/block_01");
		GameObject cars = GameObject.Find("cars_controller/static_cars_locations");
		Assert.False(toShow.activeSelf);
		OpenMenu("displayIcon");

		TestWorld.Click("Surroundings");
		Assert.False(buildings.activeSelf);
		TestWorld.Click("Surroundings");
		Assert.True(buildings.activeSelf);
		TestWorld.Click("Flats status");
		Assert.True(Set("A1").flatHighlight.activeInHierarchy);
		TestWorld.Click("Plants");
		Assert.False(plants.activeInHierarchy);

		TestWorld.Click("Underground garage");
		Assert.True(toShow.activeSelf && !toHide.activeSelf);
		Assert.True(blocks.All(b => !b.activeSelf));
		// With the block colliders off, nothing can be picked at the point that hit A2 before.
		Assert.Null(Fcb.PickFlat(CameraControllerBehaviour.Instance().mainCamera.ScreenPointToRay(new Vector3(640f, 400f, 0f))));
		Assert.False(Set("A1").flatHighlight.activeInHierarchy || people.activeInHierarchy || cars.activeInHierarchy);
		Assert.False(DisplayControllerBehaviour.Instance().IsDisplayActive(DisplayType.People));
		TestWorld.Click("People"); // greyed out while the garage is shown
		Assert.False(people.activeInHierarchy);

		TestWorld.Click("Underground garage");
		Assert.True(!toShow.activeSelf && toHide.activeSelf && blocks.All(b => b.activeSelf));
		Assert.True(Set("A1").flatHighlight.activeInHierarchy && people.activeInHierarchy && cars.activeInHierarchy);
		Assert.False(plants.activeInHierarchy); // was off before: stays off
		Assert.Empty(Engine.Errors);
	}
}
