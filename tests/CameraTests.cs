/*
 * Checks the camera's orbit, free, walk, animation-path and flat views by opening Green Park and
 * feeding taps, drags and held buttons through Engine and TestWorld. It then measures the result:
 * the camera's compass bearing and ground-plane distance from an orbit point, its height, its
 * field of view and where it looks. Positions come from the controller's transform, while viewing
 * direction and field of view come from its main camera. The tolerances in Near absorb the
 * camera's frame-by-frame easing, and extra RunFrames after a gesture let that easing finish
 * before anything is measured.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The camera's view modes, driven through Green Park's on-screen buttons, touch pad and menu.</summary>
public class CameraTests
{
	static CameraControllerBehaviour Cam { get { return CameraControllerBehaviour.Instance(); } }
	/// <summary>
	/// The controller's transform, which carries the camera; LooksAt uses the main camera's own
	/// transform instead.
	/// </summary>
	static Vector3 Pos { get { return Cam.transform.position; } }
	static Vector3 OrbitPoint(int nr) { return GameObject.Find("orbit_block_" + nr).transform.position; }

	/// <summary>Compass bearing (degrees, 0 = +z, 90 = +x) of the camera seen from p, as the orbit angle counts it.</summary>
	static float Bearing(Vector3 p)
	{
		// Atan2(x, z) is 0 along +z and 90 along +x, within -180..180; adding 360 and taking the
		// remainder maps it to 0..360. For example, a camera 30 m along -x from the point gives
		// Atan2(-30, 0) = -90, so 270.
		Vector3 d = Pos - p;
		return (Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg + 360f) % 360f;
	}

	/// <summary>
	/// Distance in the ground plane only, ignoring height.
	/// </summary>
	static float Flat(Vector3 a, Vector3 b) { a.y = 0; b.y = 0; return (a - b).magnitude; }

	static void Near(float expected, float actual, float tolerance, string what)
	{
		// The tolerance is absolute and inclusive, and both values go into the failure message.
		Assert.True(Mathf.Abs(expected - actual) <= tolerance, what + ": expected " + expected + ", got " + actual);
	}

	static void LooksAt(Vector3 target)
	{
		// An angle under 1 degree between the camera's forward and the line to the target counts
		// as looking at it.
		Assert.True(Vector3.Angle(Cam.mainCamera.transform.forward, target - Cam.mainCamera.transform.position) < 1f, "camera does not look at " + target);
	}

	/// <summary>Menu button, a view in the Views menu, back.</summary>
	static void PickView(string view)
	{
		// Opens the menu, picks the view and closes the menu again, leaving the new view on
		// screen.
		TestWorld.Click("MenuButton");
		TestWorld.Click(view);
		TestWorld.Click("backIcon");
	}

	[Fact]
	public void OrbitViewTurnsWithTheTouchPadAndMovesToTheNextOrbitPoint()
	{
		TestWorld.OpenGreenPark();
		Assert.Equal(ViewMode.ORBITAL, Cam.GetViewMode());
		// Entering Green Park puts the camera at bearing 270 from the first orbit point.
		Near(270f, Bearing(OrbitPoint(1)), 0.5f, "enter angle");

		Engine.Drag(700, 400, 900, 400, 10); // 10 steps of 20 px: 10 * 20 * 10 deg/s / 30 = 66.7 deg
		// The drag queues 12 frames of touch; the remaining frames let the turn settle, so 270 +
		// 66.7 = 336.7 while the radius stays 30 m.
		Engine.RunFrames(70);
		Near(336.7f, Bearing(OrbitPoint(1)), 1f, "angle after the drag");
		Near(30f, Flat(Pos, OrbitPoint(1)), 0.2f, "radius");
		LooksAt(OrbitPoint(1));

		TestWorld.Click("NextOrbitButton");
		// Orbit ids count from 0, so the next point is 1; the camera then travels until it is
		// within 0.3 m of that point's enter point.
		Assert.Equal(1, Cam.GetCurrentOrbitPointID());
		Vector3 enter = GameObject.Find("orbit_block_2").GetComponent<CameraOrbitPoint>().GetEnterPoint();
		TestWorld.RunUntil(() => Flat(Pos, enter) < 0.3f);
		LooksAt(OrbitPoint(2));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ATouchPadKeepsItsFingerOutOfItsZoneUntilItLifts()
	{
		Engine.Reset();
		Engine.EchoToConsole = false;
		var pad = new GameObject("pad").AddComponent<TouchPadBehaviour>(); // right bottom: 970,580 310x220
		Engine.RunFrame();
		// This finger joins the input first and gets fingerId 0, so the drag's finger is fingerId
		// 1 and not the first touch.
		Engine.TouchBegin(100, 100); // another finger stays down
		Engine.Drag(1100, 700, 600, 700, 5);
		// The drag's steps run 1100, 1000, 900, 800, 700, 600, then Ended. After four frames the
		// finger is at x 800, left of the zone that begins at 970, yet it is still followed
		// because it began inside.
		Engine.RunFrames(4);
		Assert.True(pad.IsActive() && pad.GetAxis().x < 0); // out of the zone, still followed
		// Four frames later the Ended frame has passed and the finger is gone, so the pad releases
		// and its axis is zero; the finger at (100, 100) is never taken.
		Engine.RunFrames(4);
		Assert.False(pad.IsActive());
		Assert.Equal(Vector2.zero, pad.GetAxis());
	}

	[Fact]
	public void ZoomNarrowsTheViewAtTheBaseRadiusAndWidensTheRadiusOnlyAtTheFullView()
	{
		TestWorld.OpenGreenPark();
		TestWorld.Hold("ZoomInButton", 30); // at the base radius: FOV 60 - 30 * 15/30
		// 30 frames at 0.5 deg a frame take the view from 60 to 45 while the radius stays 30.
		Engine.RunFrames(30);
		Near(45f, Cam.mainCamera.fieldOfView, 1f, "FOV after zoom in");
		Near(30f, Flat(Pos, OrbitPoint(1)), 0.2f, "radius after zoom in");
		Near(270f, Bearing(OrbitPoint(1)), 0.5f, "a held button does not turn the camera");

		TestWorld.Hold("ZoomOutButton", 70); // FOV back to 60 first (30 frames), then radius + 0.4 a frame up to m_fMaxOrbit 40
		Engine.RunFrames(70);
		Near(60f, Cam.mainCamera.fieldOfView, 1f, "FOV after zoom out");
		// The 40 frames left would add 16 m, but the radius stops at 40 after 25 of them.
		Near(40f, Flat(Pos, OrbitPoint(1)), 0.2f, "radius after zoom out");

		TestWorld.Hold("ZoomInButton", 150); // radius back to 30 (25 frames), then FOV down to its floor 20
		Engine.RunFrames(70);
		Near(30f, Flat(Pos, OrbitPoint(1)), 0.2f, "radius after a long zoom in");
		// At 0.5 deg a frame the FOV needs 80 frames to go from 60 to 20, well within the 125
		// left, and it is held exactly at 20.
		Assert.Equal(20f, Cam.mainCamera.fieldOfView);
	}

	[Fact]
	public void OrbitTurnAndHeightStayWithinTheOrbitPointsLimits()
	{
		TestWorld.OpenGreenPark();
		CameraOrbitPoint op = GameObject.Find("orbit_block_1").GetComponent<CameraOrbitPoint>();
		// The limits are set on the live orbit point, so the drags below exercise the clamping.
		op.m_bAngleLimit = true; op.m_fAngleLimit1 = 240f; op.m_fAngleLimit2 = 300f;

		Engine.Drag(600, 300, 900, 500, 10); // +100 deg, +66 m: stops at 300 deg and m_fHeightMax 10
		Engine.RunFrames(70);
		// 270 + 100 = 370 is clamped to 300, and the height to the point's y plus m_fHeightMax.
		Near(300f, Bearing(OrbitPoint(1)), 1f, "angle at the upper limit");
		Near(OrbitPoint(1).y + op.m_fHeightMax, Pos.y, 0.2f, "height at its top");

		Engine.Drag(900, 400, 300, 400, 10); // -200 deg: stops at 240
		Engine.RunFrames(70);
		// 300 - 200 = 100 is clamped to the lower limit, 240.
		Near(240f, Bearing(OrbitPoint(1)), 1f, "angle at the lower limit");
		LooksAt(OrbitPoint(1));
	}

	[Fact]
	public void OrbitButtonsActOnReleaseOverThemAndOnlyBetweenTransitions()
	{
		TestWorld.OpenGreenPark();
		GuiItem next = TestWorld.Item("NextOrbitButton");
		// A held finger lets the press and the release happen in different places: it begins on
		// the button, moves off and is lifted on the sky, and the mouse follows it, down until its
		// Ended frame.
		Engine.TouchBegin(next.CenterX, next.CenterY); Engine.RunFrames(2);
		Engine.TouchMove(300, 100); Engine.RunFrames(2); // off the button, onto the sky
		Engine.TouchEnd(300, 100); Engine.RunFrames(2);
		Assert.Equal(0, Cam.GetCurrentOrbitPointID()); // released off the button: nothing

		TestWorld.Click("NextOrbitButton");
		// Tapped while the camera is still travelling to point 1, so the id stays 1.
		TestWorld.Click("PrevOrbitButton"); // still on the way: ignored
		Assert.Equal(1, Cam.GetCurrentOrbitPointID());
		Vector3 enter = GameObject.Find("orbit_block_2").GetComponent<CameraOrbitPoint>().GetEnterPoint();
		TestWorld.RunUntil(() => Flat(Pos, enter) < 0.3f);
		Engine.RunFrames(10);

		TestWorld.Click("PrevOrbitButton");
		Assert.Equal(0, Cam.GetCurrentOrbitPointID());
		Vector3 exit = GameObject.Find("orbit_block_1").GetComponent<CameraOrbitPoint>().GetExitPoint();
		// Going back, the camera arrives at the previous point's exit point, not its enter point;
		// the extra frames let the transition end so the next tap counts.
		TestWorld.RunUntil(() => Flat(Pos, exit) < 0.3f); // going back arrives at the exit point
		Engine.RunFrames(10);
		// With two orbit points, going back from point 0 wraps to point 1.
		TestWorld.Click("PrevOrbitButton"); // from the first point: round to the last
		Assert.Equal(1, Cam.GetCurrentOrbitPointID());
	}

	[Fact]
	public void FreeAndWalkViewsStartAtTheClosestSafePointElseAtTheirStartObjects()
	{
		TestWorld.OpenGreenPark();
		Vector3 south = GameObject.Find("safe_points/safe_point_south").transform.position;
		PickView("Free view");
		Assert.Equal(ViewMode.FREE, Cam.GetViewMode());
		// The free view starts exactly 8 m above the closest safe point.
		Assert.Equal(south + Vector3.up * 8f, Pos);
		Assert.True(TestWorld.Shows("UpButton") && TestWorld.Shows("DownButton") && !TestWorld.Shows("ZoomInButton"), Program.Screen());

		PickView("Walk view");
		Engine.RunFrames(10);
		Assert.Equal(ViewMode.FPS, Cam.GetViewMode());
		Near(0f, Flat(Pos, south), 0.01f, "walk start");
		// The walk view starts at the same ground-plane spot and then falls under gravity.
		Assert.True(Pos.y < south.y - 0.5f, "gravity: the walker falls from the point to the ground, y " + Pos.y);

		Object.Destroy(GameObject.Find("safe_points"));
		// A frame runs so the destroyed safe points are gone before the next view is picked;
		// without them, each view uses its start object.
		Engine.RunFrame();
		Transform freeStart = GameObject.Find("camera_start_position").transform;
		PickView("Free view");
		Assert.Equal(freeStart.position, Pos);
		// The free view also takes its start object's facing.
		Assert.True(Vector3.Angle(freeStart.forward, Cam.mainCamera.transform.forward) < 0.1f);

		Vector3 fpsStart = GameObject.Find("fps_start_position").transform.position;
		PickView("Walk view");
		Engine.RunFrames(10);
		Near(0f, Flat(Pos, fpsStart), 0.01f, "walk start without safe points");
		Assert.True(Pos.y < fpsStart.y - 0.5f, "the walker falls, y " + Pos.y);
	}

	[Fact]
	public void UpAndDownButtonsMoveTheFreeCameraOnlyWhileHeld()
	{
		TestWorld.OpenGreenPark();
		PickView("Free view");
		float y0 = Pos.y;
		TestWorld.Hold("UpButton", 15);
		float y1 = Pos.y;
		// Fifteen held frames raise the camera more than 4 m, and it stays still once the button
		// is released.
		Assert.True(y1 > y0 + 4f, "up: " + y0 + " -> " + y1);
		Engine.RunFrames(10);
		Assert.Equal(y1, Pos.y); // stopped on release
		TestWorld.Hold("DownButton", 10);
		Assert.True(Pos.y < y1 - 3f, "down: " + y1 + " -> " + Pos.y);
	}

	[Fact]
	public void AnimationPathPlaysPausesSeeksAndResumes()
	{
		TestWorld.OpenGreenPark();
		PathController path = GameObject.Find("AnimationPath").GetComponent<PathController>();
		PickView("Animation");
		Assert.Equal(ViewMode.PATH, Cam.GetViewMode());
		// The animation view starts at the path's first key point and hides the zoom and orbit
		// buttons.
		Assert.True(Flat(GameObject.Find("AnimationPath/key_0").transform.position, Pos) < 1f, "starts at the first key point");
		Assert.True(TestWorld.Shows("MenuButton") && !TestWorld.Shows("ZoomInButton") && !TestWorld.Shows("NextOrbitButton"), Program.Screen());

		// 60 frames are 2 s of travel; the distance must exceed 5 and the camera must stay within
		// 3 m of the path point at that distance.
		Engine.RunFrames(60);
		float d = Cam.GetAnimationPathDistance();
		Assert.True(d > 5f, "distance after 2 s: " + d);
		Assert.True((Pos - path.GetPositionAtDistance(d)).magnitude < 3f, "camera follows the path");

		// The first icon pauses and is replaced by the second, which resumes.
		TestWorld.Click("animationPathIcons_0"); // pause
		d = Cam.GetAnimationPathDistance();
		Engine.RunFrames(30);
		Assert.Equal(d, Cam.GetAnimationPathDistance());
		Assert.True(TestWorld.Shows("animationPathIcons_1"));

		GuiItem slider = Engine.GuiItems.Single(i => i.Kind == "Slider");
		float total = Cam.GetAnimationPathTotalDistance();
		Assert.True(total > 200f, "the path goes round its key points: " + total);
		// The drag starts 1 px inside the slider's left edge and ends at its centre over 7 frames;
		// the slider follows the finger and seeks to half the path's length.
		Engine.Drag(slider.Screen.x + 1, slider.CenterY, slider.CenterX, slider.CenterY, 5);
		Engine.RunFrames(10);
		Near(total / 2f, Cam.GetAnimationPathDistance(), 1f, "seek to the middle");
		Assert.True((Pos - path.GetPositionAtDistance(Cam.GetAnimationPathDistance())).magnitude < 0.01f, "camera jumps to the seek point");

		TestWorld.Click("animationPathIcons_1"); // resume
		d = Cam.GetAnimationPathDistance();
		Engine.RunFrames(30);
		Assert.True(Cam.GetAnimationPathDistance() > d + 2f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void ViewsMissingTheirSceneObjectsAreGreyedOut()
	{
		// a scene without border_air, fps_start_position, safe points and path, with one orbit point
		TestWorld.OpenGreenPark(() =>
		{
			GameObject border = GameObject.Find("border_air");
			// The callback is called repeatedly and acts only while border_air exists, so the
			// removal happens once, after the scene is in.
			if (border == null) return;
			foreach (string name in new[] { "border_air", "fps_start_position", "safe_points", "AnimationPath" })
				Object.DestroyImmediate(GameObject.Find(name));
			CameraOrbitPoint points = GameObject.Find("OrbitPoints").GetComponent<CameraOrbitPoint>();
			// Keeping only the first target leaves a single orbit point, which hides the next and
			// previous buttons.
			points.m_Targets = new[] { points.m_Targets[0] };
		});
		Assert.True(TestWorld.Shows("ZoomInButton") && !TestWorld.Shows("NextOrbitButton") && !TestWorld.Shows("PrevOrbitButton"), Program.Screen());

		TestWorld.Click("MenuButton");
		Assert.True(TestWorld.Shows("Views") && !TestWorld.Shows("ZoomInButton"), Program.Screen());
		Assert.NotEqual(Color.grey, TestWorld.Item("Orbit view").Color);
		foreach (string view in new[] { "Free view", "Walk view", "Animation" })
		{
			// A greyed view ignores taps, so the camera stays in the orbit view.
			Assert.Equal(Color.grey, TestWorld.Item(view).Color);
			TestWorld.Click(view);
			Assert.Equal(ViewMode.ORBITAL, Cam.GetViewMode());
		}
		TestWorld.Click("backIcon");
		Assert.True(TestWorld.Shows("ZoomInButton"), Program.Screen());
	}

	[Fact]
	public void FlatExitButtonLeavesTheFlatModel()
	{
		TestWorld.OpenGreenPark();
		Vector3 before = Pos;
		Engine.Click(640, 420); // a flat of block 1 in the middle of the view
		// The touch begins at this point in the next frame and ends in the frame after; the third
		// frame lets the flat's panel with its 3D model button be drawn.
		Engine.RunFrames(3);
		TestWorld.Click("3D model");
		TestWorld.RunUntil(() => Cam.GetViewMode() == ViewMode.FLAT_FPS && TestWorld.Shows("FlatExitButton"));
		Assert.False(TestWorld.Shows("MenuButton"));

		TestWorld.Click("FlatExitButton");
		Assert.Equal(ViewMode.ORBITAL, Cam.GetViewMode());
		// Leaving the flat puts the camera back exactly where it was.
		Assert.Equal(before, Pos);
		Assert.True(TestWorld.Shows("MenuButton") && !TestWorld.Shows("FlatExitButton"), Program.Screen());
		Assert.Empty(Engine.Errors);
	}
}
