/*
 * Builds small scenes by hand and checks single components after their first frames: a static
 * container merging child meshes by material and splitting large merges into parts, grass patches
 * laid on a slope around a point ahead of the camera, a mirror aiming a reflection camera, a
 * scrolling and fading arrow, and test buttons that place people. Each test first resets the
 * engine so nothing carries over from the last one, then reads its result from meshes, materials,
 * transforms or the log.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Scene components that work by themselves once in a scene.</summary>
public class SceneComponentsTests
{
	/// <summary>
	/// Compares by the length of the difference, so the tolerance is a distance in scene units; the
	/// failure message prints both vectors to four decimals.
	/// </summary>
	internal static void Near(Vector3 expected, Vector3 actual, float tolerance = 1e-3f)
	{
		Assert.True((expected - actual).magnitude <= tolerance, "expected " + expected.ToString("F4") + ", got " + actual.ToString("F4"));
	}

	internal static Material Mat(string name) { return new Material(Shader.Find("Diffuse")) { name = name }; }

	/// <summary>
	/// Vertex i sits at (i, 0, 0) and only the first three form a triangle, so a child with n
	/// vertices adds exactly n vertices to any merge, and its local position is its only offset.
	/// </summary>
	static GameObject MeshChild(string name, Transform parent, Vector3 at, int vertices, Material material)
	{
		var go = new GameObject(name);
		go.transform.parent = parent;
		go.transform.localPosition = at;
		var mesh = new Mesh { vertices = Enumerable.Range(0, vertices).Select(i => new Vector3(i, 0, 0)).ToArray() };
		mesh.triangles = new[] { 0, 1, 2 };
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
		go.AddComponent<MeshRenderer>().sharedMaterial = material;
		return go;
	}

	/// <summary>
	/// Resets the engine, builds a container at (10, 0, 0) with shadows off and children c0, c1 and
	/// so on, then runs one frame so the container's startup work has happened before the caller
	/// looks.
	/// </summary>
	static GameObject StaticContainer(params (Vector3 at, int vertices, Material material)[] children)
	{
		Engine.Reset();
		Engine.EchoToConsole = false;
		GameObject root = null;
		Engine.BuildScene(() =>
		{
			root = new GameObject("static");
			root.transform.position = new Vector3(10, 0, 0);
			root.AddComponent<StaticObjectsContainerBehaviour>().castShadow = false;
			for (int i = 0; i < children.Length; i++) MeshChild("c" + i, root.transform, children[i].at, children[i].vertices, children[i].material);
		});
		Engine.RunFrame();
		return root;
	}

	[Fact]
	public void StaticObjectsContainer_CombinesChildMeshesPerMaterialOnAwake()
	{
		Material a = Mat("a"), b = Mat("b");
		GameObject root = StaticContainer((new Vector3(0, 0, 5), 3, a), (new Vector3(0, 2, 0), 3, a), (Vector3.zero, 4, b), (Vector3.zero, 3, null)); // an empty material slot is skipped

		Assert.Equal(new[] { "combined_mesh", "combined_mesh" }, root.transform.Cast<Transform>().Select(t => t.name));
		MeshFilter ofA = root.GetComponentsInChildren<MeshFilter>().Single(f => f.renderer.sharedMaterial == a);
		Mesh combined = ofA.sharedMesh;
		Assert.Equal(6, combined.vertexCount);
		// Traced: vertex 2 of the first child is (2, 0, 0), plus its offset (0, 0, 5), gives (2,
		// 0, 5). The second child's vertices follow at indices 3 to 5, so index 4 is its (1, 0, 0)
		// plus (0, 2, 0). The container's own (10, 0, 0) does not appear.
		Near(new Vector3(2, 0, 5), combined.vertices[2]); // moved into the container's space
		Near(new Vector3(1, 2, 0), combined.vertices[4]);
		// The second child's triangle is shifted by the three vertices of the first.
		Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, combined.triangles);
		Assert.False(ofA.renderer.castShadows);
		Assert.Equal(4, root.GetComponentsInChildren<MeshFilter>().Single(f => f.renderer.sharedMaterial == b).sharedMesh.vertexCount);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void StaticObjectsContainer_SplitsIntoPartsAbove60000Vertices()
	{
		Material a = Mat("a");
		// 25000 + 25000 = 50000 stays under 60000, but adding the third child would give 75000, so
		// the third starts a second part.
		GameObject root = StaticContainer((Vector3.zero, 25000, a), (Vector3.up, 25000, a), (Vector3.forward, 25000, a));

		Assert.Contains("static - total vertices number: 75000", Engine.Log);
		Transform[] parts = root.transform.Cast<Transform>().ToArray();
		Assert.Equal(new[] { "part_01", "part_02" }, parts.Select(t => t.name));
		Assert.Equal(new[] { 50000, 25000 }, parts.Select(p => p.GetComponent<MeshFilter>().sharedMesh.vertexCount));
		Assert.All(parts, p => Assert.Equal(0, p.childCount));
		Assert.All(parts, p => Assert.True(p.renderer.sharedMaterial == a && !p.renderer.castShadows));
	}

	[Fact]
	public void DynamicGrass_PlacesCameraFacingPatchesOnTheTerrainAroundTheCamera()
	{
		Engine.Reset();
		Engine.EchoToConsole = false;
		var cam = new GameObject("cam").AddComponent<Camera>();
		cam.transform.position = new Vector3(20, 60, 50);
		cam.transform.rotation = Quaternion.Euler(0, 90, 0); // looks along +x, its right is -z
		var terrain = new GameObject("terrain"); // a 100 x 100 slope, y = x / 2
		var mesh = new Mesh { vertices = new[] { Vector3.zero, new Vector3(100, 50, 0), new Vector3(0, 0, 100), new Vector3(100, 50, 100) } };
		mesh.triangles = new[] { 0, 2, 1, 1, 2, 3 };
		terrain.AddComponent<MeshFilter>().sharedMesh = mesh;
		terrain.AddComponent<MeshRenderer>();
		terrain.AddComponent<MeshCollider>();
		var grass = terrain.AddComponent<DynamicGrass>();
		grass.m_Camera = cam;
		grass.m_Material = Mat("grass");
		grass.m_cColor = Color.green;
		Engine.RunFrame();

		Transform patches = terrain.transform.Find("GrassMesh");
		Assert.Equal(Color.green, patches.renderer.sharedMaterial.GetColor("_Color"));
		Vector3[] v = patches.GetComponent<MeshFilter>().sharedMesh.vertices;
		int placed = 0;
		// Vertices come in groups of four per patch; a patch whose first two corners are both zero
		// is unused and skipped.
		for (int q = 0; q < v.Length; q += 4)
		{
			if (v[q] == Vector3.zero && v[q + 1] == Vector3.zero) continue;
			placed++;
			Vector3 foot = (v[q] + v[q + 1]) * 0.5f;
			Assert.InRange(foot.y - foot.x * 0.5f, -1e-3f, 1e-3f); // on the terrain
			Near(new Vector3(0, 0, -1.2f), v[q + 1] - v[q]);   // as wide as 2 * m_fWidth along the camera's right
			Near(new Vector3(0, 0.6f, 0), v[q + 2] - v[q]);
			// The point 32 m ahead of the camera at x = 20 is x = 52, z = 50; 40 steps of 0.8 m
			// cover 32 m, so feet lie around x = 52 ± 32 and z = 50 ± 32.
			Assert.InRange(foot.x, 18.5f, 84.5f); // 40 steps of 0.8 each way around the point 32 m ahead of the camera
			Assert.InRange(foot.z, 17f, 81.5f);
		}
		// 40 steps each way give 80 positions per axis, and all 80 × 80 grid points must land on
		// the slope.
		Assert.Equal(80 * 80, placed);
	}

	[Fact]
	public void DynamicMirror_AimsItsReflectionCameraIntoARenderTextureAndStopsBeyondRange()
	{
		Engine.Reset();
		Engine.EchoToConsole = false;
		var eye = new GameObject("Main Camera");
		eye.AddComponent<Camera>();
		eye.transform.position = new Vector3(2, 1, -4);
		var mirror = new GameObject("mirror"); // its surface is the z = 0 plane
		mirror.AddComponent<MeshRenderer>().sharedMaterial = Mat("mirror");
		var reflection = new GameObject("ReflectionCamera").AddComponent<Camera>();
		reflection.transform.parent = mirror.transform;
		// Naming the camera makes this mirror find it by name; the tag is set only afterwards, for
		// the copy.
		mirror.AddComponent<DynamicMirror>().mainCameraName = "Main Camera";
		eye.tag = "MainCamera"; // a copy with no camera name follows the main camera
		// Instantiate copies the mirror together with its ReflectionCamera child, which is why the
		// copy's own child is found by name below.
		var plain = ((GameObject)Object.Instantiate(mirror)).GetComponent<DynamicMirror>();
		plain.mainCameraName = string.Empty;
		Engine.RunFrame();

		Assert.True(reflection.enabled);
		Assert.Equal(256, reflection.targetTexture.width);
		Material m = mirror.renderer.sharedMaterial;
		Assert.Same(reflection.targetTexture, m.GetTexture("_MainTex"));
		Assert.Equal(new Vector2(-1, 1), m.GetTextureScale("_MainTex")); // mirrored image
		Near(new Vector3(-2, -1, -4).normalized, reflection.transform.forward); // the eye's ray (-2,-1,4) reflected off z = 0
		Near(reflection.transform.forward, plain.transform.Find("ReflectionCamera").forward);

		// At (0, 0, -20) the eye is 20 units from the mirror, beyond its range, so one frame later
		// the reflection camera is off.
		eye.transform.position = new Vector3(0, 0, -20);
		Engine.RunFrame();
		Assert.False(reflection.enabled);
	}

	[Fact]
	public void TranslateUV_ScrollsFadesInAndWhenDeadFadesOutAndDestroysItself()
	{
		Engine.Reset();
		Engine.EchoToConsole = false;
		var arrow = new GameObject("arrow");
		Material start = Mat("arrow");
		start.mainTextureOffset = new Vector2(0, 0.5f);
		arrow.AddComponent<MeshRenderer>().sharedMaterial = start;
		var uv = arrow.AddComponent<TranslateUV>();
		var emitter = arrow.AddComponent<ParticleEmitter>();
		uv.m_fSpeed = 2;
		Engine.RunFrames(15);
		Material m = arrow.renderer.sharedMaterial;
		// The expected values take each frame as 1/30 s. At speed 2, 15 frames move the offset by
		// 1, from 0.5 to -0.5, and bring the tint halfway, so the fade-in lasts 30 frames.
		Assert.Equal(0.5f - 15 * 2 / 30f, m.GetTextureOffset("_MainTex").y, 3);
		Assert.Equal(0.5f, m.GetColor("_TintColor").a, 3);
		Engine.RunFrames(20);
		Assert.Equal(1f, m.GetColor("_TintColor").a);

		uv.SetDead(false);
		Assert.True(emitter.emit);
		uv.SetDead(true);
		Assert.False(emitter.emit); // dying stops the emission
		// Dying reverses the fade: 15 frames take alpha from 1 back to 0.5. After 31 frames in all
		// the object has been destroyed, which Unity's overloaded equality reports as null.
		Engine.RunFrames(15);
		Assert.Equal(0.5f, m.GetColor("_TintColor").a, 3);
		Engine.RunFrames(16);
		Assert.True(arrow == null);
	}

	[Fact]
	public void PeopleTest_ButtonsPlaceStandingPeople()
	{
		Engine.Reset();
		Engine.EchoToConsole = false;
		var prefabs = new GameObject("prefabs"); // inactive, as prefabs are out of the scene
		prefabs.SetActive(false);
		GameObject[] people = Enumerable.Range(1, 3).Select(i => new GameObject("human" + i, typeof(DynamicHumanBehaviour))).ToArray();
		foreach (GameObject p in people) p.transform.parent = prefabs.transform;
		var tester = new GameObject("tester").AddComponent<PeopleTest>();
		tester.people = people;
		Engine.RunFrame();

		// H1 is clicked twice, so the second copy must land on a new spot rather than replace the
		// first.
		foreach (string button in new[] { "H1", "H1", "H2", "H3" }) TestWorld.Click(button);
		Transform[] placed = tester.transform.Cast<Transform>().ToArray();
		Assert.Equal(new[] { "human1(Clone)", "human1(Clone)", "human2(Clone)", "human3(Clone)" }, placed.Select(t => t.name));
		// Expected spots in click order: the two H1 copies at x 1 and 2, H2 at x -1 and H3 one
		// unit along z, all at height 17.
		Vector3[] at = { new Vector3(1, 17, 0), new Vector3(2, 17, 0), new Vector3(-1, 17, 0), new Vector3(0, 17, 1) };
		for (int i = 0; i < at.Length; i++) Near(at[i], placed[i].position);
		// The placed copies stand still: none keeps the DynamicHumanBehaviour that its prefab
		// carries.
		Assert.All(placed, t => Assert.Null(t.GetComponent<DynamicHumanBehaviour>()));
	}
}
