// The sample investment's scene "GreenPark" (both openable investments of src/Assets/XMLs/dataset_main.xml load it):
// blocks of flats with FlatInfo colliders, buildings, light, camera points and borders, the animation path,
// garage objects, and the people, cars and plants controllers with their markers, spawn points and waypoints.
using UnityEngine;

public static partial class Scenes
{
	public const string InvestmentSceneName = "GreenPark";

	static void BuildInvestment()
	{
		Box("ground", null, new Vector3(0f, -0.5f, 0f), new Vector3(400f, 1f, 400f));

		// the estate: blocks of flats (flat colliders are the blocks' direct children), their visible models
		GameObject flats = Make("flats_controller", null, Vector3.zero, typeof(FlatsControllerBehaviour));
		FlatsControllerBehaviour fcb = flats.GetComponent<FlatsControllerBehaviour>();
		GameObject block1 = Block("block_1", flats.transform, new Vector3(0f, 0f, 0f), 3);
		GameObject block2 = Block("block_2", flats.transform, new Vector3(20f, 0f, 0f), 1);
		Flat(block1, "A1", 0); Flat(block1, "A2", 1); Flat(block1, "A3", 2);
		Flat(block2, "B$1", 0);
		fcb.flatsParents = new[] { block1, block2 };
		GameObject estate = Make("estate_models", null, Vector3.zero);
		Visual("block_1_model", estate.transform, new Vector3(0f, 4.5f, 0f), new Vector3(10f, 9f, 8f)).tag = "GarageToHide";
		Visual("block_2_model", estate.transform, new Vector3(20f, 1.5f, 0f), new Vector3(10f, 3f, 8f));
		Visual("obj_A1", estate.transform, new Vector3(0f, 1.5f, 0f), new Vector3(10f, 3f, 8f));
		Visual("garage_B$1", estate.transform, new Vector3(20f, -1.5f, 0f), new Vector3(4f, 2f, 6f));
		Visual("underground_garage", estate.transform, new Vector3(10f, -1.5f, 0f), new Vector3(30f, 2f, 10f)).tag = "GarageToShow";
		fcb.m_BuildingModels = new[] { estate };
		Fill(fcb);

		GameObject buildings = Make("buildings", null, Vector3.zero);
		Visual("neighbour_house", buildings.transform, new Vector3(-25f, 5f, 10f), new Vector3(10f, 10f, 10f));

		GameObject sun = Make("directional_light", null, new Vector3(0f, 50f, 0f), typeof(Light));
		sun.transform.rotation = Quaternion.Euler(50f, 30f, 0f);

		// camera: orbit points, free and FPS start points with their borders, the animation path
		CameraOrbitPoint orbits = Make<CameraOrbitPoint>("OrbitPoints", null, Vector3.zero);
		CameraOrbitPoint op1 = Make<CameraOrbitPoint>("orbit_block_1", orbits.transform, new Vector3(0f, 4f, 0f));
		CameraOrbitPoint op2 = Make<CameraOrbitPoint>("orbit_block_2", orbits.transform, new Vector3(20f, 2f, 0f));
		op1.m_fRadius = 30f; op1.m_fMaxOrbit = 40f; op1.m_fHeight = 6f; op1.m_fEnterAngle = 270f;
		op2.m_fRadius = 20f; op2.m_fMaxOrbit = 30f; op2.m_fHeight = 4f; op2.m_fEnterAngle = 270f;
		orbits.m_Targets = new[] { op1.gameObject, op2.gameObject };
		op1.m_Targets = op2.m_Targets = new GameObject[0];
		Make("camera_start_position", null, new Vector3(0f, 25f, -45f));
		Make("fps_start_position", null, new Vector3(0f, 2f, -20f));
		Make("border_air", null, Vector3.zero, typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(300f, 1f, 300f);
		Make("border_ground", null, Vector3.zero, typeof(BoxCollider)).GetComponent<BoxCollider>().size = new Vector3(300f, 1f, 300f);
		GameObject path = Make("AnimationPath", null, Vector3.zero, typeof(PathController));
		path.GetComponent<PathController>().m_fStepSize = 1f; // keys tens of metres apart: 0.1 stops each leg after 100 steps (10 m)
		Vector3[] keys = { new Vector3(-30f, 10f, -30f), new Vector3(30f, 12f, -30f), new Vector3(40f, 10f, 20f), new Vector3(-20f, 8f, 30f) };
		for (int i = 0; i < keys.Length; i++) Make("key_" + i, path.transform, keys[i], typeof(PathPointEditor)).transform.LookAt(new Vector3(10f, 0f, 0f));
		// safe start points of the free and FPS views (free starts 8 m above the one closest to the camera)
		GameObject safePoints = Make("safe_points", null, Vector3.zero, typeof(SafePointManager));
		Make("safe_point_east", safePoints.transform, new Vector3(35f, 2f, 0f));
		Make("safe_point_south", safePoints.transform, new Vector3(0f, 2f, -25f));

		// extra content: plants, people and cars controllers with their markers and tracks
		GameObject plants = Make("plants_controller", null, Vector3.zero, typeof(PlantsControllerBehaviour));
		GameObject plantSpots = Make("static_plants_locations", plants.transform, Vector3.zero);
		Make("plant_marker_01", plantSpots.transform, new Vector3(-8f, 0f, -8f));
		Make("plant_marker_02", plantSpots.transform, new Vector3(8f, 0f, -8f));

		PeopleControllerBehaviour people = Make<PeopleControllerBehaviour>("people_controller", null, Vector3.zero);
		GameObject staticPeople = Make("static_people", people.transform, Vector3.zero);
		GameObject peopleBlock = Make("block_01", staticPeople.transform, Vector3.zero);
		Make("man_marker_01", peopleBlock.transform, new Vector3(-4f, 0f, -6f)).tag = "Man";
		Make("woman_marker_01", peopleBlock.transform, new Vector3(4f, 0f, -6f)).tag = "Woman";
		people.blockContainers = new[] { peopleBlock };
		GameObject peopleTrack = Make("track_01", Make("dynamic_people_tracks", people.transform, Vector3.zero).transform, Vector3.zero);
		GameObject[] walk = Track<DynamicHumanWaypointBehaviour>(peopleTrack, new Vector3(-6f, 0f, -12f), new Vector3(0f, 0f, -12f), new Vector3(6f, 0f, -12f));
		foreach (GameObject w in walk) { var wp = w.GetComponent<DynamicHumanWaypointBehaviour>(); wp.turnRange = 1f; wp.waypointWeight = 1f; }
		Branch<DynamicHumanWaypointBehaviour>(walk[1], "wp_04F", new Vector3(0f, 0f, -6f)).waypointWeight = 1f; // at wp_02: on (1) or turn left (1)
		DynamicHumanSpawnPointBehaviour humanSpawn = Make<DynamicHumanSpawnPointBehaviour>("spawn_01", peopleTrack.transform, new Vector3(-10f, 0f, -12f));
		humanSpawn.nextWaypoint = walk[0]; humanSpawn.numberOfPeople = 3; humanSpawn.timeDelayBase = 2f;
		people.spawnPoints = new[] { humanSpawn.gameObject };

		CarsControllerBehaviour cars = Make<CarsControllerBehaviour>("cars_controller", null, Vector3.zero);
		GameObject carSpots = Make("static_cars_locations", cars.transform, Vector3.zero);
		Make("car_marker_01", carSpots.transform, new Vector3(-15f, 0f, -8f));
		GameObject carTrack = Make("track_01", Make("dynamic_cars_tracks", cars.transform, Vector3.zero).transform, Vector3.zero);
		GameObject[] drive = Track<DynamicCarWaypointBehaviour>(carTrack, new Vector3(-10f, 0f, -20f), new Vector3(10f, 0f, -20f), new Vector3(25f, 0f, -20f));
		foreach (GameObject w in drive) w.GetComponent<DynamicCarWaypointBehaviour>().turnRange = 3f;
		Branch<DynamicCarWaypointBehaviour>(drive[1], "wp_04F", new Vector3(10f, 0f, -35f)).weight = 2f; // at wp_02: on (1) or turn right (2)
		DynamicCarSpawnPointBehaviour carSpawn = Make<DynamicCarSpawnPointBehaviour>("spawn_01", carTrack.transform, new Vector3(-25f, 0f, -20f));
		carSpawn.nextNeighbor = drive[0]; carSpawn.numberOfCars = 2; carSpawn.timeDelayBase = 3f;
		cars.spawnPoints = new[] { carSpawn.gameObject };
	}

	/// <summary>A block: tagged "Block", its collider around its floors of flats.</summary>
	static GameObject Block(string name, Transform parent, Vector3 position, int floors)
	{
		GameObject block = Make(name, parent, position, typeof(BoxCollider));
		block.tag = "Block";
		BoxCollider box = block.GetComponent<BoxCollider>();
		box.size = new Vector3(10f, 3f * floors, 8f);
		box.center = new Vector3(0f, 1.5f * floors, 0f);
		return block;
	}

	/// <summary>A flat: an invisible box collider on its floor of the block, with its FlatInfo id.</summary>
	static void Flat(GameObject block, string id, int floor)
	{
		GameObject flat = Make("flat_" + id, block.transform, new Vector3(0f, 1.5f + 3f * floor, 0f), typeof(BoxCollider), typeof(FlatInfo));
		flat.GetComponent<BoxCollider>().size = new Vector3(10f, 3f, 8f);
		flat.GetComponent<FlatInfo>().id = id;
	}

	/// <summary>Blank visible art without a collider.</summary>
	static GameObject Visual(string name, Transform parent, Vector3 position, Vector3 size)
	{
		GameObject go = Box(name, parent, position, size);
		Object.DestroyImmediate(go.GetComponent<BoxCollider>());
		return go;
	}

	/// <summary>A second way out of a waypoint: a "Finish" waypoint added to its neighbors.</summary>
	static T Branch<T>(GameObject from, string name, Vector3 position) where T : Component
	{
		GameObject end = Make(name, from.transform.parent, position, typeof(T));
		end.tag = "Finish";
		if (from.GetComponent<T>() is DynamicHumanWaypointBehaviour h) { h.neighbors = new[] { h.neighbors[0], end }; end.GetComponent<DynamicHumanWaypointBehaviour>().neighbors = new GameObject[0]; }
		if (from.GetComponent<T>() is DynamicCarWaypointBehaviour c) { c.neighbors = new[] { c.neighbors[0], end }; end.GetComponent<DynamicCarWaypointBehaviour>().neighbors = new GameObject[0]; }
		return end.GetComponent<T>();
	}

	/// <summary>Waypoints in a row, each leading to the next; the last is tagged "Finish".</summary>
	static GameObject[] Track<T>(GameObject track, params Vector3[] points) where T : Component
	{
		var wps = new GameObject[points.Length];
		for (int i = 0; i < points.Length; i++) wps[i] = Make("wp_0" + (i + 1) + (i == points.Length - 1 ? "F" : ""), track.transform, points[i], typeof(T));
		wps[wps.Length - 1].tag = "Finish";
		for (int i = 0; i < wps.Length; i++)
		{
			GameObject[] next = i + 1 < wps.Length ? new[] { wps[i + 1] } : new GameObject[0];
			if (wps[i].GetComponent<T>() is DynamicHumanWaypointBehaviour h) h.neighbors = next;
			if (wps[i].GetComponent<T>() is DynamicCarWaypointBehaviour c) c.neighbors = next;
		}
		return wps;
	}
}
