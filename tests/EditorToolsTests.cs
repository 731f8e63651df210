/*
 * Checks the editor-time switches on scene components by setting a public flag, running one frame
 * and checking its effect; it also drives PathController and PlaceDetails through their public
 * editing calls and exercises the GUI, text and touch helpers. Fresh resets the engine before each
 * scene-based check. Child builds the object hierarchies, and WithAssets points
 * Application.dataPath at a temporary folder holding just the files a check needs. Near and Mat
 * come from SceneComponentsTests through the static import. The TextParser check uses no engine
 * state and skips Fresh.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static SceneComponentsTests;

/// <summary>Editor-time switches (acting in OnDrawGizmos/OnDrawGizmosSelected, the next frame),
/// public editing calls, and the helpers (Gui/MyFuncs, Texts, TextParser, TouchArea).</summary>
public class EditorToolsTests
{
	/// <summary>
	/// Gives each check an empty engine with console echo off; scene checks call it first so that
	/// objects from earlier checks are gone.
	/// </summary>
	static void Fresh() { Engine.Reset(); Engine.EchoToConsole = false; }

	/// <summary>
	/// Parents the object first and then sets its world position, which defaults to the origin.
	/// </summary>
	static GameObject Child(GameObject parent, string name, Vector3 at = default(Vector3))
	{
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.position = at;
		return go;
	}

	/// <summary>Runs body with Application.dataPath pointing at a temp folder holding the given files.</summary>
	static void WithAssets(Action body, params (string path, string text)[] files)
	{
		// The GUID in "N" form gives each run its own folder name.
		string saved = Application.dataPath, dir = Path.Combine(Path.GetTempPath(), "editor-tools-" + Guid.NewGuid().ToString("N"));
		foreach (var f in files)
		{
			// Creates any subfolder in a relative path first, e.g. dir/Flats for
			// "Flats/!temp.txt".
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, f.path)));
			File.WriteAllText(Path.Combine(dir, f.path), f.text);
		}
		Application.dataPath = dir;
		// The finally block restores the saved dataPath and deletes the folder recursively even
		// when body throws.
		try { body(); }
		finally { Application.dataPath = saved; Directory.Delete(dir, true); }
	}

	[Fact]
	public void FlatInfoGroup_SwitchesActOnTheNextFrame_AndFlatInfoPreviewsItsMesh()
	{
		Fresh();
		var group = new GameObject("flats").AddComponent<FlatInfoGroup>();
		// Expected default offsets: the 2 x 4 x 2 box at y 10 has its bottom at 10 - 2 = 8, and
		// the mesh's lowest vertex at y -3 gives 10 - 3 = 7.
		GameObject boxFlat = Child(group.gameObject, "A_01", new Vector3(5, 10, 0)), meshFlat = Child(group.gameObject, "A_02", new Vector3(10, 10, 0));
		// Has no FlatInfo, so no flat must be made from it.
		Child(group.gameObject, "not a flat");
		boxFlat.AddComponent<BoxCollider>().size = new Vector3(2, 4, 2);
		var shape = new Mesh { vertices = new[] { new Vector3(0, -3, 0), Vector3.right, Vector3.forward } };
		meshFlat.AddComponent<MeshCollider>().sharedMesh = shape;
		FlatInfo[] flats = { boxFlat.AddComponent<FlatInfo>(), meshFlat.AddComponent<FlatInfo>() };
		foreach (FlatInfo f in flats) f.gameObject.AddComponent<MeshRenderer>();
		Engine.RunFrame();

		group.m_Material = Mat("preview");
		group.m_sToReplace = "A_";
		group.m_sReplacement = "B_";
		// All five flags go up together and are applied in a single frame.
		group.m_bShowAllFlatMeshes = group.m_bDestroyMR = group.m_bIDFromName = group.m_bDefaultModelPos = group.m_bReplaceInName = true;
		Engine.RunFrame();
		Assert.Equal(new[] { "B_01", "B_02" }, flats.Select(f => f.name));
		// The ids still read "A_": they are taken from the names as they were before the
		// replacement.
		Assert.Equal(new[] { "A_01", "A_02" }, flats.Select(f => f.id));
		Assert.All(flats, f => Assert.Null(f.GetComponent<MeshRenderer>()));
		Near(new Vector3(5, 8, 0), flats[0].m_vModelOffset); // default: its position at the bottom of its collider
		Near(new Vector3(10, 7, 0), flats[1].m_vModelOffset);

		group.m_bReadFromTempFile = true;
		// In the file, the line after '>' gives x y z, angle, scale and XZ scale for each flat
		// named up to '<'. Flats are named after the replacement, and the "//" line is skipped.
		WithAssets(Engine.RunFrame, ("Flats/!temp.txt", "// offsets\n> 1 2 3 90 1.5 0.5\nB_01\n<\n"));
		Near(new Vector3(1, 2, 3), flats[0].m_vModelOffset);
		Assert.Equal(new[] { 90f, 1.5f, 0.5f }, new[] { flats[0].m_fModelAngleY, flats[0].m_fModelScale, flats[0].m_fModelScaleXZ });
		Near(new Vector3(10, 7, 0), flats[1].m_vModelOffset); // not in the file

		// Preview objects are named "m_" plus the flat's name. A box flat gets a cube and a mesh
		// flat gets an object using its collider's mesh.
		GameObject cube = GameObject.Find("m_B_01"), copy = GameObject.Find("m_B_02");
		Near(new Vector3(5, 10, 0), cube.transform.position);
		Near(new Vector3(2, 4, 2), cube.transform.localScale); // the box collider's size
		Assert.Same(group.m_Material, cube.renderer.sharedMaterial);
		Assert.Same(shape, copy.GetComponent<MeshFilter>().sharedMesh); // the mesh collider's mesh

		// Removes both preview objects in the next frame.
		group.m_bClearAllFlatMeshes = true;
		Engine.RunFrame();
		Assert.True(GameObject.Find("m_B_01") == null && GameObject.Find("m_B_02") == null);
	}

	/// <summary>
	/// Uses dynamic because the car and human waypoint types are driven through the same member
	/// names here without a shared type.
	/// </summary>
	static void WaypointChain<T>() where T : MonoBehaviour
	{
		Fresh();
		var road = new GameObject("road");
		dynamic[] wp = new[] { "wp08", "wp09", "wp10", "wp11F" }.Select(n =>
		{
			dynamic w = Child(road, n).AddComponent<T>();
			// One neighbour slot, which auto-connect fills with the next waypoint in the chain.
			w.neighbors = new GameObject[1];
			return w;
		}).ToArray();
		// Only the first waypoint gets the flag, yet every link in the chain is checked.
		wp[0].m_bAutoConnect = true;
		Engine.RunFrame();
		for (int i = 0; i < 3; i++) Assert.Same(wp[i + 1].gameObject, wp[i].neighbors[0]);
		// The "F" suffix on the last name makes it the Finish.
		Assert.Equal("Finish", wp[3].gameObject.tag);

		wp[2].m_bClone = true; // the copy keeps the name and place, the original is renamed to the next number
		Engine.RunFrame();
		// The renamed original stays in its slot as wp11, and the copy named wp10 is added as the
		// last child.
		Assert.Equal(new[] { "wp08", "wp09", "wp11", "wp11F", "wp10" }, road.transform.Cast<Transform>().Select(t => t.name));
		dynamic copy = road.transform.Find("wp10").GetComponent<T>();
		// The copy keeps the original's neighbour, wp11F.
		Assert.Same(wp[3].gameObject, copy.neighbors[0]);
	}

	[Fact]
	public void Waypoints_AutoConnectAndClone_ForCarsAndPeople()
	{
		WaypointChain<DynamicCarWaypointBehaviour>();
		WaypointChain<DynamicHumanWaypointBehaviour>();
	}

	[Fact]
	public void CarsAndPeopleControllers_AutoFindSpawnPointsInTheirTracks()
	{
		Fresh();
		var cars = new GameObject("cars_controller");
		Child(cars, "static_cars_locations");
		GameObject carTracks = Child(cars, "dynamic_cars_tracks");
		GameObject[] carSpawns = { Child(Child(carTracks, "t1"), "s1"), Child(carTracks, "s2") };
		// The object directly under the controller gets a spawn point component too, but it is not
		// under a tracks child and must not be found.
		foreach (GameObject s in carSpawns.Append(Child(cars, "not on a track"))) s.AddComponent<DynamicCarSpawnPointBehaviour>();
		var carsController = cars.AddComponent<CarsControllerBehaviour>();
		var people = new GameObject("people_controller");
		GameObject[] peopleSpawns = { Child(Child(people, "dynamic_people_tracks"), "s1") };
		peopleSpawns[0].AddComponent<DynamicHumanSpawnPointBehaviour>();
		var peopleController = people.AddComponent<PeopleControllerBehaviour>();
		carsController.m_bAutoFindSpawnPoints = peopleController.m_bAutoFindSpawnPoints = true;
		Engine.RunFrame();

		// Spawn points are found at any depth under the tracks object (s1 sits under t1), in
		// hierarchy order.
		Assert.Equal(carSpawns, carsController.spawnPoints);
		Assert.Equal(peopleSpawns, peopleController.spawnPoints);
		Assert.False(carsController.m_bAutoFindSpawnPoints || peopleController.m_bAutoFindSpawnPoints);
	}

	[Fact]
	public void CameraOrbitPoint_EnterAndExitPoints_RefreshedByItsGizmo()
	{
		Fresh();
		var orbit = new GameObject("orbit").AddComponent<CameraOrbitPoint>();
		orbit.transform.position = new Vector3(10, 0, 0);
		orbit.m_fEnterAngle = 90;
		orbit.m_fExitAngle = 180;
		Engine.RunFrame();
		// The forward +z turned 90 degrees about y points along +x: 10 + 20 = 30.
		Near(new Vector3(30, 2, 0), orbit.GetEnterPoint()); // radius 20 from its forward turned by the angle, raised by its height
		// At 180 degrees the point faces -z: z = -20.
		Near(new Vector3(10, 2, -20), orbit.GetExitPoint());

		orbit.m_fEnterAngle = -90;
		// The enter point is refreshed by the gizmo once this flag is set; -90 degrees gives x =
		// 10 - 20 = -10.
		orbit.m_bShowEnterExitAngles = true;
		Engine.RunFrame();
		Near(new Vector3(-10, 2, 0), orbit.GetEnterPoint());
	}

	[Fact]
	public void PathController_RebuildNowReadsItsPathPointChildren()
	{
		Fresh();
		var path = new GameObject("AnimationPath").AddComponent<PathController>();
		Vector3[] at = { Vector3.zero, new Vector3(4, 0, 0), new Vector3(4, 0, 4) };
		foreach (Vector3 p in at) Child(path.gameObject, "point", p).AddComponent<PathPointEditor>().m_fSpeed = 0.5f;
		// Turning the middle point 90 degrees about y makes its key direction +x.
		path.transform.GetChild(1).rotation = Quaternion.Euler(0, 90, 0);
		path.m_bRebuildNow = true;
		Engine.RunFrame();

		Assert.Equal(3, path.GetKeyPointNum());
		Near(at[1], path.GetKeyPoint(1).m_vPos);
		Near(Vector3.right, path.GetKeyPoint(1).m_vDir);
		Assert.Equal(0.5f, path.GetKeyPoint(2).m_fSpeed);
		// Corners 4 m, 4 m and the diagonal 5.66 m add up to about 13.66, inside the accepted
		// range.
		Assert.InRange(path.GetTotalDistance(), 13f, 16f); // the closed loop 4 + 4 + 5.7 m, corners rounded
		Near(new Vector3(1, 0, 0), path.GetPositionAtDistance(1f));
	}

	[Fact]
	public void PathController_EditsKeyPointsAndSavesAndLoadsThemAsText()
	{
		Fresh();
		var path = new GameObject("path").AddComponent<PathController>();
		path.AddKeyPointAtEnd(Vector3.zero, Vector3.forward);
		path.AddKeyPointAtEnd(new Vector3(2, 0, 0), Vector3.forward);
		path.AddKeyPointAtEnd(new Vector3(2, 0, 2), Vector3.forward);
		// Halfway between (0,0,0) and (2,0,0) is (1,0,0), facing +x.
		path.InsertKeyPointAfter(0); // halfway, looking along the segment
		Near(new Vector3(1, 0, 0), path.GetKeyPoint(1).m_vPos);
		Near(Vector3.right, path.GetKeyPoint(1).m_vDir);
		path.InsertKeyPointAfter(3); // after the last one: halfway back to the first (the path is a loop)
		Near(new Vector3(1, 0, 1), path.GetKeyPoint(4).m_vPos);
		Near(new Vector3(-1, 0, -1).normalized, path.GetKeyPoint(4).m_vDir);
		// Removes the wrap-around point again, leaving (0,0,0), (1,0,0), (2,0,0) and (2,0,2).
		path.RemoveKeyPoint(4);
		var same = new GameObject("same").AddComponent<PathController>();
		for (int i = 0; i < 4; i++) same.AddKeyPointAtEnd(path.GetKeyPoint(i).m_vPos, path.GetKeyPoint(i).m_vDir);
		Assert.InRange(path.GetTotalDistance(), 6f, 8f); // the loop 2 + 2 + 2.8 m
		// Compares against a path built in one go from the same points, so both must have rebuilt
		// their distances.
		Assert.Equal(same.GetTotalDistance(), path.GetTotalDistance()); // rebuilt after each change
		path.Offset(new Vector3(10, 0, 0));
		// Rotating and then scaling about (10,0,0): key 3 at (12,0,2) goes to (12,0,-2), then to
		// (14,0,-4).
		path.Rotate(90); // about the offset
		path.Scale(2);
		Near(new Vector3(10, 0, 0), path.GetKeyPoint(0).m_vPos);
		Near(new Vector3(10, 0, -4), path.GetKeyPoint(2).m_vPos);
		Near(new Vector3(14, 0, -4), path.GetKeyPoint(3).m_vPos);
		Near(Vector3.right, path.GetKeyPoint(0).m_vDir);

		path.GetKeyPoint(2).m_fSpeedMul = 0.5f;
		TextWriter saved = new StringWriter();
		var tp = new TextParser();
		var loaded = new GameObject("loaded").AddComponent<PathController>();
		// Runs the save and the load under a comma-decimal culture, so the text must round-trip
		// with dots.
		TestWorld.InPolish(() =>
		{
			path.SaveToFile(ref saved);
			// A comment line is put in front; Next moves to the first real token before
			// LoadFromFile reads.
			tp.LoadFromBuffer("// camera path\n" + saved);
			tp.Next();
			loaded.LoadFromFile(ref tp);
		});
		Assert.Equal(4, loaded.GetKeyPointNum());
		for (int i = 0; i < 4; i++)
		{
			Near(path.GetKeyPoint(i).m_vPos, loaded.GetKeyPoint(i).m_vPos);
			Near(path.GetKeyPoint(i).m_vDir, loaded.GetKeyPoint(i).m_vDir);
			Assert.Equal(path.GetKeyPoint(i).m_fSpeed, loaded.GetKeyPoint(i).m_fSpeed);
			Assert.Equal(path.GetKeyPoint(i).m_fSpeedMul, loaded.GetKeyPoint(i).m_fSpeedMul);
		}
	}

	[Fact]
	public void PlaceDetails_PlacesSwitchesRotatesScalesAndResizesItsList()
	{
		Fresh();
		var prefabs = new GameObject("prefabs");
		prefabs.SetActive(false);
		GameObject bench = Child(prefabs, "bench"), lamp = Child(prefabs, "lamp");
		var parent = new GameObject("details");
		var placer = new GameObject("placer").AddComponent<PlaceDetails>();
		placer.details = new[] { bench, lamp };
		placer.detailsParent = parent;
		placer.randomScaleDetail = true;
		placer.scaleVector = Vector3.one;
		// With min and max both 2, the random scale is always exactly 2.
		placer.minScale = placer.maxScale = 2;

		placer.PlaceDetail(true);
		GameObject first = placer.activeDetail;
		Assert.Equal("bench(Clone)", first.name);
		Assert.Same(parent.transform, first.transform.parent);
		Near(Vector3.one * 2, first.transform.localScale);
		placer.SetActiveDetail(1);
		// Destroyed objects compare equal to null through the engine object's == operator, so
		// switching details removes the previous one.
		Assert.True(first == null);
		Assert.Equal("lamp(Clone)", placer.activeDetail.name);
		placer.RotateDetail(Vector3.up, 90);
		placer.ScaleDetail(Vector3.one, 0.5f);
		Near(new Vector3(0, 90, 0), placer.activeDetail.transform.eulerAngles);
		// ScaleDetail adds to the current scale: 2 + 0.5 = 2.5.
		Near(Vector3.one * 2.5f, placer.activeDetail.transform.localScale);
		GameObject second = placer.activeDetail;
		// false destroys the detail being moved and turns placing off.
		placer.PlaceDetail(false);
		Assert.True(second == null);
		Assert.False(placer.placeDetails);

		// Growing the list pads it with null, and shrinking it cuts from the end.
		placer.SetNewDetailsLength(3);
		Assert.Equal(new[] { bench, lamp, null }, placer.details);
		placer.SetNewDetailsLength(3); // the present length keeps the list
		Assert.Equal(new[] { bench, lamp, null }, placer.details);
		placer.SetNewDetailsLength(1);
		Assert.Equal(new[] { bench }, placer.details);
	}

	[Fact]
	public void GuiAndMyFuncs_FitFontsToPixelsAndScaleImages()
	{
		Fresh(); // 1280 x 800; the stand-in's metric: a character is 0.5 * size wide, a line 1.2 * size high
		// 61 / 1.2 = 50.8 gives size 50; two characters in 200 px would allow 200.
		Assert.Equal(50, MyFuncs.CalcFontSize("Hi", new Vector2(200, 61), new GUIStyle()).fontSize); // height bound
		// Width bound: 5 * 0.5 * s <= 101 gives s <= 40.4, hence 40.
		Assert.Equal(40, MyFuncs.CalcFontSize("Hello", new Vector2(101, 61), new GUIStyle { fontSize = 12 }).fontSize); // width bound
		Assert.Equal(50, MyFuncs.CalcFontSizeBasedOnHeight("Hello", 61, new GUIStyle()).fontSize); // grows from 15
		// 14 / 1.2 = 11.7 gives size 11.
		Assert.Equal(11, MyFuncs.CalcFontSizeBasedOnHeight("Hello", 14, new GUIStyle()).fontSize); // shrinks from 15
		// The 12 px of padding leaves no room inside 10 px, so the font falls to size 1.
		Assert.Equal(1, MyFuncs.CalcFontSizeBasedOnHeight("Hello", 10, new GUIStyle { padding = new RectOffset(0, 0, 6, 6) }).fontSize); // no room: the smallest

		var image = new Texture2D(400, 200);
		// 0.25 of the 1280 px width is 320 px, and 320 / 400 = 0.8.
		Assert.Equal(0.8f, Gui.GetImageFitScale(image, 0.25f, 0.5f), 4); // 320 px wide field
		// A 640 px field is wider than the 400 px image, and the scale stays 1, not 1.6.
		Assert.Equal(1f, Gui.GetImageFitScale(image, 0.5f, 0.5f));
		Assert.Equal(200 / 700f * 0.3f / (400 / 1200f), Gui.CalcImageHeight(image, 0.3f, new GUIStyle()), 4); // sized for 1200 x 700
	}

	[Fact]
	public void Texts_LoadFromResourcesAndAnswerByKeyOrNumber()
	{
		Fresh();
		WithAssets(() => Texts.InitTexts("EditorTools_Texts"),
			("Resources/EditorTools_Texts.xml", "<?xml version=\"1.0\"?>\n<TEXTS><TEXT KEY=\"exit\">Exit</TEXT><TEXT KEY=\"79\">EUR</TEXT></TEXTS>"));
		Assert.True(Texts.Ready());
		Assert.Equal("Exit", Texts.Get("exit"));
		Assert.Equal("EUR", Texts.Get(79));
		// Missing keys come back as "!BAD_KEY:" plus the key and "!", whether given as text or as
		// a number.
		Assert.Equal("!BAD_KEY:nope!", Texts.Get("nope"));
		Assert.Equal("!BAD_KEY:80!", Texts.Get(80));
	}

	[Fact]
	public void TextParser_SplitsTokensSkipsCommentsKeepsQuotesAndReadsNumbers()
	{
		var tp = new TextParser();
		// The header and the trailing "//" part are comments; the tab and the newlines separate
		// tokens like spaces do.
		tp.LoadFromBuffer("// header\nname \"two words\"\t1 2.5 -3 // tail\n255 0 51 102\n");
		Assert.True(tp.Next() && tp.IsToken("name"));
		tp.Next();
		Assert.Equal("two words", tp.GetToken());
		tp.Next();
		TestWorld.InPolish(() => Near(new Vector3(1, 2.5f, -3), tp.GetVector3())); // dots on a comma locale too
		tp.Next();
		// Each of the four numbers is divided by 255: 51 gives 0.2 and 102 gives 0.4.
		Assert.Equal(new Color(1, 0, 0.2f, 0.4f), tp.GetColorRGBA());
		// Next returns false once the tokens run out.
		Assert.False(tp.Next());
	}

	[Fact]
	public void TouchArea_SliderAndZoneFollowADragInsideTheirRect()
	{
		Fresh();
		TouchArea slider = new TouchArea(SliderOrientation.Horizontal), zone = new TouchArea(SliderOrientation.Both);
		TouchArea elsewhere = new TouchArea(SliderOrientation.Horizontal);
		float slid = 0, missed = 0;
		Vector2 zoned = Vector2.zero;
		// The drag goes 60 px right and 30 px down, from (100,100) inside the two 400 px rects and
		// never reaching the rect at x 600.
		Engine.Drag(100, 100, 160, 130, 3);
		// Six frames outlast the three-step drag, so the sums hold the whole movement.
		for (int i = 0; i < 6; i++)
		{
			Engine.RunFrame();
			slid += slider.Slider(new Rect(0, 0, 400, 400));
			zoned += zone.Zone(new Rect(0, 0, 400, 400));
			missed += elsewhere.Slider(new Rect(600, 0, 100, 100));
		}
		Assert.Equal(-60f, slid, 3); // against the finger
		Near(new Vector3(60, -30), zoned); // the touch's own delta (y up)
		Assert.Equal(0f, missed);
	}
}
