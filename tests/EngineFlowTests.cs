using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Through the scripts: nested coroutines, orbit angle limits, path directions, drags and the joystick.</summary>
public class EngineFlowTests
{
	/// <summary>
	/// Looked up on each use rather than cached, so no instance is held across the scenes the tests
	/// open.
	/// </summary>
	static CameraControllerBehaviour Cam { get { return CameraControllerBehaviour.Instance(); } }

	/// <summary>Compass bearing (0 = +z, 90 = +x) of the camera seen from p, as the orbit angle counts it.</summary>
	static float Bearing(Vector3 p)
	{
		Vector3 d = Cam.transform.position - p;
		// Atan2(x, z) counts from +z towards +x in -180..180; adding 360 and taking the remainder
		// maps it to 0..360, e.g. d = (-1, 0, 0) gives -90, then 270.
		return (Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg + 360f) % 360f;
	}

	// DownloadScene waits on ReadSettingsFromXML, which waits on the daytime chain (ApplyDaytimeSet three levels
	// down), the flat data and the extra content; only then the loading screen goes and input is on.
	[Fact]
	public void OpeningAnInvestmentWaitsForItsWholeChainOfNestedCoroutines()
	{
		// -1 means not seen yet; each check below keeps only the first frame its condition held.
		int scene = -1, sky = -1, flatData = -1, cars = -1;
		TestWorld.OpenGreenPark(() =>
		{
			int f = Time.frameCount;
			if (scene < 0 && GameObject.Find("flats_controller") != null) scene = f;
			if (sky < 0 && RenderSettings.skybox != null) sky = f;
			if (flatData < 0 && FlatListControllerBehaviour.Instance().IsFlatListActive()) flatData = f;
			if (cars < 0 && GameObject.Find("cars_controller/static_cars_locations/car_01(Clone)") != null) cars = f;
		});
		// Strict order: each stage must be seen on a later frame than the one before, and all of
		// them before opening returns. The message lists the frames when the order breaks.
		Assert.True(0 < scene && scene < sky && sky < flatData && flatData < cars && cars <= Time.frameCount,
			string.Join(", ", scene, sky, flatData, cars, Time.frameCount));
		Assert.Empty(Engine.Errors);
	}

	// On the way to the next orbit point the camera turns the long way round when the short way crosses
	// the orbit point's angle limits (CameraOrbitPoint.WillCrossAngleLimit).
	[Fact]
	public void OrbitTransitionTurnsTheOtherWayWhenTheShortWayCrossesAnAngleLimit()
	{
		TestWorld.OpenGreenPark();
		CameraOrbitPoint op = GameObject.Find("orbit_block_1").GetComponent<CameraOrbitPoint>();
		// Only the north sector between 340 and 20 is closed; the camera may turn through all
		// other bearings.
		op.m_bAngleLimit = true; op.m_fAngleLimit1 = 20f; op.m_fAngleLimit2 = 340f; // north (340..20) is out
		Assert.True(op.WillCrossAngleLimit(270f, 1f, 60f));   // 280 .. 350: past 340
		Assert.False(op.WillCrossAngleLimit(270f, -1f, 60f)); // 260 .. 70: reaches the stop first
		Assert.True(op.WillCrossAngleLimit(100f, -1f, 300f)); // 90 .. 10: past 20
		Assert.False(op.WillCrossAngleLimit(100f, 1f, 300f));

		op.m_fExitAngle = 60f;
		op.m_bShowEnterExitAngles = true; // its gizmo refreshes the exit point
		Engine.RunFrame();
		// The camera starts due west (270). The short way to 60 is 150 degrees up through north
		// and crosses 340; the long way is 210 degrees down through the south.
		Assert.Equal(270f, Bearing(op.transform.position), 1);
		TestWorld.Click("NextOrbitButton");
		Engine.RunFrames(12);
		float b = Bearing(op.transform.position);
		Assert.True(b > 180f && b < 265f, "turning down from 270 towards 60 by the south: " + b);
		// It keeps going down past the south instead of stopping or reversing.
		TestWorld.RunUntil(() => Bearing(op.transform.position) < 150f);
		Assert.Empty(Engine.Errors);
	}

	// A path rebuilt from its PathPointEditor children looks from each key point's direction to the next one's.
	[Fact]
	public void PathDirectionsTurnFromEachKeyPointsLookToTheNextOnes()
	{
		Engine.Reset();
		Engine.EchoToConsole = false;
		PathController path = new GameObject("AnimationPath").AddComponent<PathController>();
		GameObject k0 = new GameObject("key_0"), k1 = new GameObject("key_1");
		k0.transform.parent = path.transform;
		k1.transform.parent = path.transform;
		k1.transform.position = new Vector3(10f, 0f, 0f);
		k1.transform.rotation = Quaternion.Euler(0f, 90f, 0f); // looks along +x
		k0.AddComponent<PathPointEditor>();
		k1.AddComponent<PathPointEditor>();
		// Both rebuilds run, the editor one first.
		path.EditorRebuild();
		path.Rebuild();

		// key_0 keeps the identity rotation, so the path starts looking exactly along +z.
		Assert.Equal(Vector3.forward, path.GetDirectionAtDistance(0f));
		Vector3 halfStep = path.GetDirectionAtDistance(0.15f); // halfway between path points 1 and 2 (0.1 m apart)
		// Between samples the direction is interpolated linearly: the midpoint must equal the mean
		// of its neighbours.
		Assert.True((0.5f * (path.GetDirectionAtDistance(0.1f) + path.GetDirectionAtDistance(0.2f)) - halfStep).magnitude < 1e-4f);
		Assert.True(Vector3.Angle(Vector3.forward, halfStep) > 1f, "already turning: " + halfStep);
		Assert.True(Vector3.Angle(Vector3.right, path.GetDirectionAtDistance(3f)) < 5f, "turned to key_1's look");
		Assert.True(Vector3.Angle(Vector3.forward, path.GetDirectionAtDistance(17f)) < 5f, "back to key_0's look on the way back");
		Assert.Equal(Vector3.forward, path.GetDirectionAtDistance(path.GetTotalDistance())); // the end loops to the start
	}

	// A touch held on the joystick moves the free-view camera along its view, and stops on release.
	[Fact]
	public void TouchOnTheJoystickMovesTheCameraInFreeView()
	{
		TestWorld.OpenGreenPark();
		TestWorld.Click("MenuButton");
		TestWorld.Click("Free view");
		TestWorld.Click("backIcon");
		// The back icon closes the menu after the mode is picked; the joystick is only tested in
		// free view.
		Assert.Equal(ViewMode.FREE, Cam.GetViewMode());
		Rect stick = Object.FindObjectOfType<JoystickBehaviour>().GetTouchRect();
		// The view direction is taken before the touch, so the first leg is measured against where
		// the camera looked at the start.
		Vector3 p0 = Cam.transform.position, forward = Cam.mainCamera.transform.forward;

		Engine.TouchBegin(stick.center.x, stick.center.y);
		Engine.TouchMove(stick.center.x, stick.center.y - 50f); // pushed up: forward
		Engine.RunFrames(20);
		Vector3 moved = Cam.transform.position - p0;
		Assert.True(moved.magnitude > 5f && Vector3.Angle(moved, forward) < 5f, "moved " + moved + " looking " + forward);

		Engine.TouchMove(stick.center.x + 50f, stick.center.y); // pushed right
		Engine.RunFrames(20);
		// The first leg is subtracted so that only the sideways movement is left.
		Vector3 side = Cam.transform.position - p0 - moved;
		Assert.True(side.magnitude > 5f && Vector3.Angle(side, Cam.mainCamera.transform.right) < 5f, "moved " + side);

		Engine.TouchEnd(stick.center.x + 50f, stick.center.y);
		// A few frames are allowed for the stop; after that, exact equality means no drift at all.
		Engine.RunFrames(3);
		Vector3 stopped = Cam.transform.position;
		Engine.RunFrames(10);
		Assert.Equal(stopped, Cam.transform.position);

		Engine.TouchBegin(stick.center.x, stick.center.y);
		Engine.TouchMove(stick.center.x, stick.center.y - 50f);
		Engine.RunFrames(5);
		Engine.TouchCancel(stick.center.x, stick.center.y - 50f); // the system takes the finger: it stops as on a lift
		Engine.RunFrames(3);
		stopped = Cam.transform.position;
		Engine.RunFrames(10);
		Assert.Equal(stopped, Cam.transform.position);
		Assert.Empty(Engine.Errors);
	}

	// On a screen too narrow for the investments row, a drag over it scrolls it.
	[Fact]
	public void DragScrollsTheInvestmentMenu()
	{
		TestWorld.Start();
		Engine.SetScreen(480, 800);
		TestWorld.RunUntil(() => TestWorld.Shows("Continue"));
		TestWorld.Click("Continue");
		TestWorld.RunUntil(() => Engine.GuiItems.Any(i => i.Text == "scroll 0,0 view 540x222")); // both icons: 540 px
		GuiItem row = Engine.GuiItems.Last(i => i.Kind == "ScrollView");
		// A 280 px view over 540 px of icons can scroll at most 260 px.
		Assert.Equal(280f, row.Screen.width);
		Assert.False(TestWorld.Shows("RiverView_Loading_Small")); // beyond the view's right edge
		float x0 = TestWorld.Item("GreenPark_Loading_Small").Screen.x;

		// A 200 px drag to the left in 10 steps; the extra frames after it let the scroll settle
		// at 200.
		Engine.Drag(370, row.CenterY, 170, row.CenterY, 10);
		Engine.RunFrames(13);
		Assert.Equal("scroll 200,0 view 540x222", Engine.GuiItems.Last(i => i.Kind == "ScrollView").Text);
		// Icons move by exactly the scroll amount.
		Assert.Equal(x0 - 200f, TestWorld.Item("GreenPark_Loading_Small").Screen.x);
		Assert.True(TestWorld.Shows("RiverView_Loading_Small"));
		// This 220 px drag goes past the 200 px scrolled, so the scroll stops at 0 instead of
		// going negative.
		Engine.Drag(150, row.CenterY, 370, row.CenterY, 10);
		Engine.RunFrames(13);
		Assert.Equal("scroll 0,0 view 540x222", Engine.GuiItems.Last(i => i.Kind == "ScrollView").Text);
		Assert.Empty(Engine.Errors);
	}
}
