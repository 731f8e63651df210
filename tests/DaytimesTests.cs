/*
 * Opens the Green Park investment through TestWorld, switches its daytime sets through the menu or
 * directly on the DaytimesControllerBehaviour singleton, and runs a few frames so each switch can
 * finish before checking the result. Applied is the shared check: it compares the directional
 * light, RenderSettings and LightmapSettings against one of three expected sets. The light, render
 * settings and lightmaps are global state, so every test opens Green Park first and reads them
 * only after the frames have run. StartWith skips the XML and feeds hour ranges straight into the
 * controller to check which set StartDaytime picks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Green Park's daytimes (GreenPark.xml DT_SETS, lightmap and skybox bundles) and their switching.</summary>
public class DaytimesTests
{
	/// <summary>
	/// Calls Instance() on every use instead of keeping a reference.
	/// </summary>
	static DaytimesControllerBehaviour Daytimes { get { return DaytimesControllerBehaviour.Instance(); } }

	/// <summary>What GreenPark.xml's sets give: menu name, light rotation/colour/intensity/shadow, ambient, fog, skybox, lightmap size.</summary>
	class Set
	{
		/// <summary>
		/// lmSize is the pixel width expected for every far lightmap of the set, and sky is the
		/// expected skybox material name.
		/// </summary>
		public string name, sky; public Vector3 rot; public Color light, ambient, fog; public float intensity, shadow; public int lmSize;
	}

	/// <summary>
	/// Morning and Day share the Sky_Day material, so their lightmap widths (4 and 8, against 16
	/// for Night) are what tell their lightmaps apart.
	/// </summary>
	static readonly Set Morning = new Set { name = "Morning", rot = new Vector3(20, 90, 0), light = new Color(1f, 0.9f, 0.8f), intensity = 0.4f, shadow = 0.6f,
		ambient = new Color(0.4f, 0.4f, 0.45f), fog = new Color(0.7f, 0.7f, 0.75f), sky = "Sky_Day", lmSize = 4 };
	static readonly Set Day = new Set { name = "Day", rot = new Vector3(60, 180, 0), light = new Color(1f, 1f, 1f), intensity = 0.6f, shadow = 0.8f,
		ambient = new Color(0.5f, 0.5f, 0.5f), fog = new Color(0.6f, 0.65f, 0.75f), sky = "Sky_Day", lmSize = 8 };
	static readonly Set Night = new Set { name = "Night", rot = new Vector3(40, 270, 0), light = new Color(0.5f, 0.6f, 0.9f), intensity = 0.2f, shadow = 0.3f,
		ambient = new Color(0.15f, 0.15f, 0.25f), fog = new Color(0.1f, 0.1f, 0.2f), sky = "Sky_Night", lmSize = 16 };

	/// <summary>
	/// Compares every value exactly except the rotation. The lightmap names are the same for every
	/// set, so only their widths show which set's bundle was loaded.
	/// </summary>
	static void Applied(Set s)
	{
		Light light = GameObject.Find("directional_light").GetComponent<Light>();
		// Compares forward directions instead of Euler angles, because different Euler triples can
		// describe one orientation; the message reports the angles actually found.
		Assert.True(Vector3.Angle(Quaternion.Euler(s.rot) * Vector3.forward, light.transform.forward) < 0.01f, s.name + " light rotation " + light.transform.eulerAngles);
		Assert.Equal(s.light, light.color);
		Assert.Equal(s.intensity, light.intensity);
		Assert.Equal(s.shadow, light.shadowStrength);
		Assert.Equal(s.ambient, RenderSettings.ambientLight);
		Assert.Equal(s.fog, RenderSettings.fogColor);
		Assert.Equal(s.sky, RenderSettings.skybox.name);
		Assert.Equal(new[] { "LightmapFar-0", "LightmapFar-1" }, LightmapSettings.lightmaps.Select(l => l.lightmapFar.name));
		Assert.All(LightmapSettings.lightmaps, l => Assert.Equal(s.lmSize, l.lightmapFar.width));
	}

	[Fact]
	public void GreenParkStartsAtTheClocksDaytimeAndSwitchesInTheMenu()
	{
		// Filled by the callback on each loading frame; frames with no "%" item add nothing.
		var progress = new List<int>();
		TestWorld.InPolish(() => TestWorld.OpenGreenPark(() => // the settings' dotted numbers read on a comma locale too
		{
			GuiItem p = Engine.GuiItems.FirstOrDefault(i => i.Text.EndsWith("%"));
			if (p != null) progress.Add(int.Parse(p.Text.TrimEnd('%')));
		}));
		int hour = DateTime.Now.Hour;
		// At 19:00 neither range holds the hour, so the expected set is Night; hours 0 to 4 also
		// fall to Night.
		Set start = hour >= 5 && hour <= 10 ? Morning : hour >= 11 && hour <= 18 ? Day : Night;
		Applied(start);
		Assert.True(RenderSettings.fog);
		Assert.Equal(300f, RenderSettings.fogStartDistance);
		Assert.Equal(600f, RenderSettings.fogEndDistance);
		Assert.Equal(600f, CameraControllerBehaviour.Instance().mainCamera.farClipPlane);
		// the loading screen's % goes on from 50 with the lightmap bundles, up to 100
		Assert.Equal(progress.OrderBy(p => p), progress);
		// A value strictly between 50 and 100 shows that the lightmap bundles report steps of
		// their own and do not jump straight to done.
		Assert.Contains(progress, p => p > 50 && p < 100);
		Assert.Equal(100, progress.Last());

		var events = new List<Vector3>();
		// Subscribing only after loading keeps any startup event out of the list, so Single counts
		// just the menu switch.
		Daytimes.DaytimeChangedEvent += v => events.Add(v);
		// Picks a set other than the starting one: Morning when the clock gave Night, Night
		// otherwise.
		Set other = start == Night ? Morning : Night;
		TestWorld.Click("MenuButton");
		TestWorld.Click("daytimeIcon");
		Assert.Equal(Color.grey, TestWorld.Item("Evening").Color); // no set with NAME_NR 3
		TestWorld.Click(other.name);
		// Gives the switch a few frames to apply before the menu is closed and the values are
		// read.
		Engine.RunFrames(5);
		TestWorld.Click("backIcon");
		Applied(other);
		Assert.Single(events);
		// The event carries the new light direction, checked against the light's forward vector.
		Assert.True(Vector3.Angle(GameObject.Find("directional_light").transform.forward, events[0]) < 0.01f);
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void DaytimesWithTheSameSkyboxNumberShareOneMaterial()
	{
		TestWorld.OpenGreenPark();
		// The argument is the set's name number, not its list position: Night is 3.
		Daytimes.ApplyDaytimeSetByName(0); // Morning, skybox 0
		Engine.RunFrames(5);
		Material morning = RenderSettings.skybox;
		Daytimes.ApplyDaytimeSetByName(1); // Day, skybox 0
		Engine.RunFrames(5);
		// Same, not Equal: the Day switch must reuse Morning's material instance rather than load
		// another copy.
		Assert.Same(morning, RenderSettings.skybox);
		Daytimes.ApplyDaytimeSetByName(3); // Night, skybox 1
		Engine.RunFrames(5);
		Assert.NotSame(morning, RenderSettings.skybox);
		Assert.Equal("Sky_Night", RenderSettings.skybox.name);
	}

	[Fact]
	public void SceneLightmapsBeyondTheDaytimeSetAreKeptWhenSwitching()
	{
		TestWorld.OpenGreenPark();
		// Appended as a third entry, past the two that a daytime set supplies.
		var extra = new LightmapData { lightmapFar = new Texture2D(2, 2) { name = "scene_lightmap_2" } };
		LightmapSettings.lightmaps = LightmapSettings.lightmaps.Concat(new[] { extra }).ToArray();
		// Switches to whichever of Morning (0) and Night (3) is not active, so a real change takes
		// place.
		Daytimes.ApplyDaytimeSetByName(Daytimes.GetActiveDaytimeNrByName() == 3 ? 0 : 3);
		Engine.RunFrames(5);
		Assert.Equal(new[] { "LightmapFar-0", "LightmapFar-1", "scene_lightmap_2" }, LightmapSettings.lightmaps.Select(l => l.lightmapFar.name));
		// The appended entry must remain the very same texture object, not a reloaded one.
		Assert.Same(extra.lightmapFar, LightmapSettings.lightmaps[2].lightmapFar);

		// a scene holding fewer lightmaps than the set: the set's all come in
		LightmapSettings.lightmaps = new[] { LightmapSettings.lightmaps[0] };
		// The list now holds one entry, fewer than the set's two.
		Daytimes.ApplyDaytimeSetByName(Daytimes.GetActiveDaytimeNrByName() == 3 ? 0 : 3);
		Engine.RunFrames(5);
		Assert.Equal(new[] { "LightmapFar-0", "LightmapFar-1" }, LightmapSettings.lightmaps.Select(l => l.lightmapFar.name));
		Assert.Empty(Engine.Errors);
	}

	[Fact]
	public void MissingLightmapBundlesAreReportedAndTheDaytimesStillApply()
	{
		// The callback deletes every GreenPark_LM_ file from the Bundles folder of the directory
		// it is given.
		using (new AppFlowTests.SampleCopy(dir =>
		{
			foreach (string f in Directory.GetFiles(Path.Combine(dir, "Bundles"), "GreenPark_LM_*")) File.Delete(f);
		}))
		{
			TestWorld.OpenGreenPark();
			// The missing bundles appear as "Error: " log lines, yet Engine.Errors is still
			// expected to be empty at the end.
			Assert.Contains(Engine.Log, l => l.StartsWith("Error: GreenPark_LM_"));
			Set other = Daytimes.GetActiveDaytimeNrByName() == 3 ? Morning : Night;
			Daytimes.ApplyDaytimeSetByName(other == Night ? 3 : 0);
			Engine.RunFrames(5);
			Assert.Equal(other.intensity, GameObject.Find("directional_light").GetComponent<Light>().intensity);
			// With no bundles loaded, the switch leaves the lightmap list empty while the light
			// values still change.
			Assert.Empty(LightmapSettings.lightmaps);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void StartDaytimeTakesTheFirstSetWhoseHoursHoldTheClockAcrossMidnight()
	{
		TestWorld.OpenGreenPark();
		int h = DateTime.Now.Hour;
		// each set: (start hour, end hour); the one expected is the set holding h
		Assert.Equal(1, StartWith((h + 1) % 24, (h + 1) % 24, (h + 2) % 24, h)); // wraps past midnight when h < 22: h <= end
		// At h = 5 the second set is (5, 3), which wraps and holds 5 through its start. The guard
		// keeps h - 2 from going negative.
		if (h >= 2) Assert.Equal(1, StartWith((h + 1) % 24, (h + 1) % 24, h, h - 2)); // wraps: h >= start
		// At h = 5 the sets are (6, 6) and (7, 7); neither holds 5.
		Assert.Equal(0, StartWith((h + 1) % 24, (h + 1) % 24, (h + 2) % 24, (h + 2) % 24)); // none holds it: the first
		Assert.True(Daytimes.AreDaytimesAvailable());
		// One (start, end) pair gives a single set.
		StartWith((h + 1) % 24, (h + 1) % 24);
		Assert.False(Daytimes.AreDaytimesAvailable()); // a single daytime: no daytimes menu
		Assert.Empty(Engine.Errors);
	}

	/// <summary>Loads daytime sets with these (start, end) hours as XmlDataManager does, no lightmaps, and runs StartDaytime.</summary>
	static int StartWith(params int[] hours)
	{
		// Clears the state left by the loaded scene before the hand-made sets go in; this needs an
		// opened scene for the controller to exist.
		Daytimes.ResetDaytime();
		Daytimes.InitDaytimesData(hours.Length / 2);
		Daytimes.InitLightmapSets(0);
		// Each pair becomes set i with name number i + 1 and a light rotation of 10 * i degrees in
		// x. An odd trailing hour is dropped by the integer division.
		for (int i = 0; i < hours.Length / 2; i++)
			Daytimes.AddDaytimeData(i, i + 1, hours[2 * i], hours[2 * i + 1], 0, new Vector3(10 * i, 0, 0), Color.white, 1f, 1f, Color.grey, 0f, 0f, Color.grey);
		Daytimes.StartCoroutine(Daytimes.StartDaytime());
		Engine.RunFrames(20);
		// Returns the chosen set's position in the list, which is why the checks above expect 0 or
		// 1 and not name numbers.
		return Daytimes.GetActiveDaytimeNr();
	}
}
