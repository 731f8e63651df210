using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Extra content bundles and traffic, on Green Park's sample bundles, markers and tracks.</summary>
public class TrafficTests
{
	/// <summary>What one mover showed while it lived.</summary>
	class Seen { public string name, lastTarget; public GameObject target; public Vector3 last; public int frames; public float firstAlpha, lastAlpha; }

	static DynamicHumanBehaviour[] People() { return UnityEngine.Object.FindObjectsOfType<DynamicHumanBehaviour>(); }
	static DynamicCarBehaviour[] Cars() { return UnityEngine.Object.FindObjectsOfType<DynamicCarBehaviour>(); }
	static Transform Find(string path) { return GameObject.Find(path).transform; }
	/// <summary>
	/// A car's mesh sits one level deeper, under body/meshes; a person's sits directly under body.
	/// </summary>
	static Renderer Body(Component mover) { return mover.transform.Find(mover is DynamicCarBehaviour ? "body/meshes/body_mesh" : "body/body_mesh").renderer; }
	static string Tex(Transform t, string path) { return t.Find(path).renderer.material.mainTexture.name; }

	/// <summary>Runs frames until no mover is left (after at least one came), noting each mover every frame.</summary>
	static List<Seen> WatchUntilAllFinished(int maxFrames)
	{
		var seen = new Dictionary<int, Seen>();
		// The loop keeps going until at least one mover has been seen and then none is left, or
		// until maxFrames runs out.
		for (int f = 0; f < maxFrames && (seen.Count == 0 || People().Length + Cars().Length > 0); f++)
		{
			Engine.RunFrame();
			foreach (Component m in People().Cast<Component>().Concat(Cars()))
			{
				// Movers are keyed by instance id, so clones with the same name stay apart.
				if (!seen.TryGetValue(m.GetInstanceID(), out Seen s)) seen[m.GetInstanceID()] = s = new Seen { name = m.name };
				float a = Body(m).material.color.a;
				if (++s.frames == 2) s.firstAlpha = a; // its Start (fade from 0) runs the frame after it is made
				s.lastAlpha = a;
				s.last = m.transform.position;
				// The target is read every frame, so the last value is the waypoint the mover was
				// heading for when it vanished.
				s.target = m is DynamicCarBehaviour c ? c.targetWaypoint : ((DynamicHumanBehaviour)m).targetWaypoint;
				s.lastTarget = s.target.name;
			}
		}
		Assert.True(People().Length + Cars().Length == 0, "movers still walking");
		return seen.Values.ToList();
	}

	// The sample's PLANTS, PEOPLE and CARS bundles stand at their markers (block containers without markers
	// before and after block_01); the Display menu hides and shows each.
	[Fact]
	public void ExtraContentStandsAtMarkersAndDisplayMenuHidesIt()
	{
		TestWorld.OpenGreenPark(() =>
		{
			PeopleControllerBehaviour people = PeopleControllerBehaviour.GetInstance();
			// The length check pads only once, on the first frame where the controller exists with
			// exactly one container.
			if (people != null && people.blockContainers.Length == 1)
				people.blockContainers = new[] { new GameObject("empty_block_a"), people.blockContainers[0], new GameObject("empty_block_b") };
		});
		// The test waits for the bundles: two people in block_01 and one car at its marker.
		TestWorld.RunUntil(() => Find("people_controller/static_people/block_01").childCount == 2 && Find("cars_controller/static_cars_locations").childCount == 1);
		Transform plants = Find("plants_controller/static_plants_locations");
		// Sorting makes marker order irrelevant. Vector3.ToString prints one decimal, e.g. "(-8.0,
		// 0.0, -8.0)".
		Assert.Equal(new[] { "(-8.0, 0.0, -8.0)", "(8.0, 0.0, -8.0)" }, plants.Cast<Transform>().Select(p => p.position.ToString()).OrderBy(s => s));
		// Each plant wears its prefab name plus "_a", e.g. "x(Clone)" becomes "x_a".
		foreach (Transform p in plants) Assert.Equal(p.name.Replace("(Clone)", "_a"), p.renderer.material.mainTexture.name);
		Transform man = Find("people_controller/static_people/block_01/man_01(Clone)"), woman = Find("people_controller/static_people/block_01/woman_01(Clone)");
		Assert.Equal(new Vector3(-4f, 0f, -6f), man.position);
		Assert.Equal(new Vector3(4f, 0f, -6f), woman.position);
		// Only the prefix is fixed for the man and the car; the woman's texture is exact.
		Assert.StartsWith("man_01_", Tex(man, "body/body_mesh"));
		Assert.Equal("woman_01_a", Tex(woman, "body/body_mesh"));
		// Static people carry no mover and no shadow projector; static cars carry no mover and no
		// driver.
		Assert.True(man.GetComponent<DynamicHumanBehaviour>() == null && man.Find("body/blob shadow projector") == null);
		Transform car = Find("cars_controller/static_cars_locations/car_01(Clone)");
		Assert.Equal(new Vector3(-15f, 0f, -8f), car.position);
		Assert.StartsWith("car_01_", Tex(car, "body/meshes/body_mesh"));
		Assert.True(car.GetComponent<DynamicCarBehaviour>() == null && car.Find("body/meshes/driver") == null);
		Assert.Contains("Warning: Items controller is not yet ready!", Engine.Log); // ITEMS: read and loaded, no consumer

		GameObject[] shown = { plants.gameObject, Find("people_controller/static_people/block_01").gameObject, Find("people_controller/dynamic_people_tracks/track_01/spawn_01").gameObject,
			Find("cars_controller/static_cars_locations").gameObject, Find("cars_controller/dynamic_cars_tracks/track_01/spawn_01").gameObject };
		TestWorld.Click("MenuButton");
		TestWorld.Click("displayIcon");
		// Each click toggles, so three clicks hide everything and the same three show it again.
		foreach (string what in new[] { "People", "Cars", "Plants" }) TestWorld.Click(what);
		Assert.All(shown, go => Assert.False(go.activeInHierarchy, go.name));
		foreach (string what in new[] { "People", "Cars", "Plants" }) TestWorld.Click(what);
		Assert.All(shown, go => Assert.True(go.activeInHierarchy, go.name));
		Assert.Empty(Engine.Errors);
	}

	// PEOPLE and CARS hidden at start by the settings XML; their bundles arrive while hidden, and turned on they show.
	[Fact]
	public void PeopleAndCarsHiddenAtStartShowWhenTurnedOn()
	{
		using (new AppFlowTests.SampleCopy(dir =>
		{
			string xml = Path.Combine(dir, "XMLs/GreenPark.xml");
			// In the sample copy, PEOPLE and CARS start with ACTIVE="FALSE".
			File.WriteAllText(xml, File.ReadAllText(xml).Replace("<PEOPLE AVAILABLE=\"TRUE\" ACTIVE=\"TRUE\"", "<PEOPLE AVAILABLE=\"TRUE\" ACTIVE=\"FALSE\"")
				.Replace("<CARS AVAILABLE=\"TRUE\" ACTIVE=\"TRUE\"", "<CARS AVAILABLE=\"TRUE\" ACTIVE=\"FALSE\""));
		}))
		{
			TestWorld.OpenGreenPark();
			Transform people = Find("people_controller"), cars = Find("cars_controller");
			// The bundles are placed while the controllers are hidden.
			TestWorld.RunUntil(() => people.Find("static_people/block_01/woman_01(Clone)") != null && cars.Find("static_cars_locations/car_01(Clone)") != null);
			TestWorld.Click("MenuButton");
			TestWorld.Click("displayIcon");
			TestWorld.Click("People");
			TestWorld.Click("Cars");
			Assert.True(people.Find("static_people/block_01/man_01(Clone)").gameObject.activeInHierarchy);
			Assert.True(cars.Find("static_cars_locations/car_01(Clone)").gameObject.activeInHierarchy);
			Assert.Empty(Engine.Errors);
		}
	}

	// People and cars spawn, fade in, walk their tracks and fade out and vanish at a "Finish" waypoint.
	[Fact]
	public void PeopleAndCarsWalkTheirTracksAndVanishAtFinish()
	{
		TestWorld.OpenGreenPark();
		List<Seen> seen = WatchUntilAllFinished(1200);
		// The counts cover every mover seen over the whole run: 3 people and 2 cars.
		Assert.Equal(3, seen.Count(s => !s.name.StartsWith("car")));
		Assert.Equal(2, seen.Count(s => s.name.StartsWith("car")));
		foreach (Seen s in seen)
		{
			// Each mover must end within 0.5 of a waypoint tagged Finish.
			Assert.True(s.target.CompareTag("Finish") && (s.last - s.target.transform.position).magnitude < 0.5f, s.name + " ended at " + s.last + " going to " + s.lastTarget);
			// Alpha below 0.5 on its second frame and on its last shows a fade in from 0 and a
			// fade out.
			Assert.True(s.firstAlpha < 0.5f && s.lastAlpha < 0.5f, s.name + " alpha " + s.firstAlpha + " .. " + s.lastAlpha);
		}
		// Once every mover is gone, both spawn counters are back at 0.
		Assert.Equal(0, DynamicCarSpawnPointBehaviour.ms_iTotalCount);
		Assert.Equal(0, DynamicHumanSpawnPointBehaviour.ms_iTotalCount);
		Assert.Empty(Engine.Errors);
	}

	// At most 10 dynamic cars and 20 dynamic people live at once, however many the spawn points may make.
	[Fact]
	public void EndlessSpawnPointsStopAtTenCarsAndTwentyPeople()
	{
		TestWorld.OpenGreenPark();
		var cars = Find("cars_controller/dynamic_cars_tracks/track_01/spawn_01").GetComponent<DynamicCarSpawnPointBehaviour>();
		var people = Find("people_controller/dynamic_people_tracks/track_01/spawn_01").GetComponent<DynamicHumanSpawnPointBehaviour>();
		// Endless spawning with short delays would pass the caps if nothing stopped it.
		cars.infinteNumberOfCars = true; cars.timeDelayBase = 0.1f;
		people.infinteNumberOfHumans = true; people.timeDelayBase = 0.05f;
		int maxCars = 0, maxPeople = 0;
		for (int f = 0; f < 600; f++)
		{
			Engine.RunFrame();
			maxCars = Math.Max(maxCars, Cars().Length);
			maxPeople = Math.Max(maxPeople, People().Length);
		}
		// The cap is reached exactly: 10 cars and 20 people.
		Assert.Equal(10, maxCars);
		Assert.Equal(20, maxPeople);
		Assert.Equal(Cars().Length, DynamicCarSpawnPointBehaviour.ms_iTotalCount); // the ones that finished made room
		Assert.Empty(Engine.Errors);
	}

	// At a waypoint with several neighbors the next is drawn by weight: a weight-0 neighbor is never taken.
	[Fact]
	public void MoversTakeOnlyWeightedNeighborsAndTurnIntoThem()
	{
		TestWorld.OpenGreenPark();
		// both wp_02 lead on to wp_03F (straight on) or wp_04F (a turn)
		Find("people_controller/dynamic_people_tracks/track_01/wp_03F").GetComponent<DynamicHumanWaypointBehaviour>().waypointWeight = 0f;
		Find("cars_controller/dynamic_cars_tracks/track_01/wp_03F").GetComponent<DynamicCarWaypointBehaviour>().weight = 3f;
		Find("cars_controller/dynamic_cars_tracks/track_01/wp_04F").GetComponent<DynamicCarWaypointBehaviour>().weight = 0f;
		List<Seen> seen = WatchUntilAllFinished(1200);
		// A person who turned ends at wp_04F with z within 0.3 of -6.
		Assert.All(seen.Where(s => !s.name.StartsWith("car")), s => Assert.True(s.lastTarget == "wp_04F" && Mathf.Abs(s.last.z + 6f) < 0.3f, s.name + " -> " + s.lastTarget + " " + s.last));
		Assert.All(seen.Where(s => s.name.StartsWith("car")), s => Assert.Equal("wp_03F", s.lastTarget));

		// and the other way round for the cars: they all turn right at wp_02, body and front wheels with them
		TestWorld.OpenGreenPark();
		Find("cars_controller/dynamic_cars_tracks/track_01/wp_03F").GetComponent<DynamicCarWaypointBehaviour>().weight = 0f;
		// A car counts as turned once it heads for wp_04F and is past z = -25.
		Func<DynamicCarBehaviour, bool> turned = c => c.targetWaypoint.name == "wp_04F" && c.transform.position.z < -25f;
		TestWorld.RunUntil(() => Cars().Any(turned), 600);
		DynamicCarBehaviour car = Cars().First(turned);
		// A dot product above 0.9 keeps the body within about 25.8 degrees of -z.
		Assert.True(Vector3.Dot(car.transform.Find("body").forward, Vector3.back) > 0.9f, "body faces " + car.transform.Find("body").forward);
		// After the turn the car must stay within 1 of x = 10.
		Assert.True(Mathf.Abs(car.transform.position.x - 10f) < 1f, "off the road: " + car.transform.position);
		Assert.Empty(Engine.Errors);
	}

	// Movers hide beyond 60 m (people) / 85 m (cars) from the camera, or when not in front of it.
	[Fact]
	public void MoversHideWhenFarFromOrBehindTheCamera()
	{
		TestWorld.OpenGreenPark();
		// The test waits past frame 200 with at least one person and one car alive.
		TestWorld.RunUntil(() => People().Length > 0 && Cars().Length > 0 && Time.frameCount > 200);
		CameraControllerBehaviour.Instance().enabled = false; // the test holds the camera
		Transform cam = CameraControllerBehaviour.Instance().transform.GetComponentInChildren<Camera>().transform;
		DynamicHumanBehaviour person = People()[0];
		DynamicCarBehaviour car = Cars()[0];
		Func<Component, bool> shown = m => Body(m).enabled && m.transform.Find("body/blob shadow projector").GetComponent<Projector>().enabled;
		Action<float, bool> lookFrom = (distance, facing) =>
		{
			// The camera stands distance to the -x side of the midpoint between the two movers.
			Vector3 target = (person.transform.position + car.transform.position) * 0.5f;
			cam.position = target + new Vector3(-distance, 0f, 0f);
			// When not facing, the camera looks a further 2*distance toward -x, away from both
			// movers.
			cam.LookAt(facing ? target : target + new Vector3(-2f * distance, 0f, 0f));
			Engine.RunFrame();
		};
		lookFrom(20f, true);
		Assert.True(shown(person) && shown(car));
		Assert.True(person.transform.Find("body").GetComponent<Animation>().enabled);
		lookFrom(20f, false);
		Assert.False(shown(person) || shown(car));
		// 70 lies past the 60 people limit but within the 85 car limit. The person's animation
		// stops as well.
		lookFrom(70f, true);
		Assert.False(shown(person));
		Assert.False(person.transform.Find("body").GetComponent<Animation>().enabled);
		Assert.True(shown(car));
		// 100 lies past the 85 car limit.
		lookFrom(100f, true);
		Assert.False(shown(car));
		Assert.Empty(Engine.Errors);
	}

	// DlcStart skips a bundle whose INI is missing and a prefab the bundle lacks, and hands cars on by their
	// PREFAB STATIC/DYNAMIC flags: static-only ones to the markers, dynamic-only ones to the spawn points with the drivers.
	[Fact]
	public void ExtraCarsSkipMissingFilesAndSplitByPrefabFlags()
	{
		TestWorld.OpenGreenPark();
		// Both sample cars must be driving before the extra bundle is added.
		TestWorld.RunUntil(() => Cars().Length == 2, 400);
		string folder = Path.Combine(Path.GetTempPath(), "unity-standin-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Path.Combine(folder, "XMLs"));
		Directory.CreateDirectory(Path.Combine(folder, "Bundles"));
		// The sample bundle is read as text. Its car_01 block, up to the first Texture2D, is
		// copied twice under new names. This requires car_01 to come before the textures.
		string sample = File.ReadAllText(Path.Combine(Application.dataPath, "Bundles", "GreenPark_Cars.unity3d"));
		string car = sample.Substring(sample.IndexOf("GameObject car_01"), sample.IndexOf("Texture2D") - sample.IndexOf("GameObject car_01"));
		File.WriteAllText(Path.Combine(folder, "Bundles", "Cars2.unity3d"), car.Replace("car_01", "car_static") + car.Replace("car_01", "car_moving")
			+ "Texture2D static_red 4 4\nTexture2D moving_blue 4 4\nTexture2D driver_02 4 4\n");
		// DYNAMIC="FALSE" makes car_static marker-only, STATIC="FALSE" makes car_moving
		// spawn-only, and car_absent is missing from the bundle.
		File.WriteAllText(Path.Combine(folder, "XMLs", "Cars2_INI.xml"), "<BUNDLE_CONTENT VERSION=\"3\"><PREFABS>"
			+ "<PREFAB DYNAMIC=\"FALSE\"><NAME>car_static</NAME><TEXTURES AVAILABLE=\"TRUE\"><TEXTURE>static_red</TEXTURE></TEXTURES></PREFAB>"
			+ "<PREFAB STATIC=\"FALSE\"><NAME>car_moving</NAME><TEXTURES AVAILABLE=\"TRUE\"><TEXTURE>moving_blue</TEXTURE></TEXTURES></PREFAB>"
			+ "<PREFAB><NAME>car_absent</NAME><TEXTURES AVAILABLE=\"FALSE\"/></PREFAB>"
			+ "</PREFABS><EXTRA_CONTENT AVAILABLE=\"TRUE\"><TEXTURE>driver_02</TEXTURE></EXTRA_CONTENT></BUNDLE_CONTENT>");

		// a fresh marker for the static car (the markers are used up), one more car for the spawn point
		Transform spots = Find("cars_controller/static_cars_locations");
		// DestroyImmediate removes the used marker at once, so GetChild(0) below is the new
		// marker.
		UnityEngine.Object.DestroyImmediate(spots.GetChild(0).gameObject);
		new GameObject("car_marker_02").transform.parent = spots;
		spots.GetChild(0).position = new Vector3(-20f, 0f, -8f);
		// Raising the count to 3 leaves the spawn point room for one more car.
		Find("cars_controller/dynamic_cars_tracks/track_01/spawn_01").GetComponent<DynamicCarSpawnPointBehaviour>().numberOfCars = 3;

		string assets = Application.dataPath;
		try
		{
			// DlcStart reads from the temp folder. The finally block restores dataPath and deletes
			// the folder even if the wait fails.
			Application.dataPath = folder;
			AdditionalContentController acc = AdditionalContentController.Instance();
			// Slot 0 names files that do not exist; slot 1 names the files written above.
			acc.InitializeDlcData("CARS", 2);
			acc.AddDlcData("CARS", 0, "Missing.unity3d", "Missing_INI.xml");
			acc.AddDlcData("CARS", 1, "Cars2.unity3d", "Cars2_INI.xml");
			acc.StartCoroutine(acc.DlcStart("CARS", true, true));
			// The wait lasts until the moving car exists and the static car has replaced the
			// marker.
			TestWorld.RunUntil(() => Cars().Any(c => c.name == "car_moving(Clone)") && spots.childCount == 1 && spots.GetChild(0).name != "car_marker_02");
		}
		finally { Application.dataPath = assets; Directory.Delete(folder, true); }

		Assert.Equal("car_static(Clone)", spots.GetChild(0).name);
		// The static car takes the marker's position.
		Assert.Equal(new Vector3(-20f, 0f, -8f), spots.GetChild(0).position);
		Assert.Equal("static_red", Tex(spots.GetChild(0), "body/meshes/body_mesh"));
		DynamicCarBehaviour moving = Cars().Single(c => c.name == "car_moving(Clone)");
		Assert.Equal("moving_blue", Tex(moving.transform, "body/meshes/body_mesh"));
		Assert.Equal("driver_02", Tex(moving.transform, "body/meshes/driver"));
		// The missing INI shows as an "Error:" log line, yet Engine.Errors must stay empty.
		Assert.Contains(Engine.Log, l => l.StartsWith("Error: Missing_INI.xml"));
		Assert.Contains("Warning: There's no 'car_absent' in 'Cars2.unity3d'!", Engine.Log);
		Assert.Empty(Engine.Errors);
	}
}
