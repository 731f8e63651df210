// The host's scenes: what the Unity editor's scene files hold, built in code with blank placeholder art.
// Level 0 is the main scene; the investment scenes are registered under the SCENE_NAMEs of the sample data.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	/// <summary>Registers the levels and loads level 0, as pressing Play does.</summary>
	public static void Start()
	{
		// Level 0 is built by BuildMain and level 1, registered under InvestmentSceneName, by
		// BuildInvestment. Level 0 is loaded, and then one frame is run.
		Application.RegisterLevel("main", 0, () => Engine.BuildScene(BuildMain));
		Application.RegisterLevel(InvestmentSceneName, 1, () => Engine.BuildScene(BuildInvestment));
		Application.LoadLevel(0);
		Engine.RunFrame();
	}

	/// <summary>
	/// The parent is set before localPosition, so the position is relative to the parent; with a
	/// null parent it is a world position. Components are added in the order given.
	/// </summary>
	static GameObject Make(string name, Transform parent, Vector3 position, params Type[] components)
	{
		var go = new GameObject(name);
		if (parent != null) go.transform.parent = parent;
		go.transform.localPosition = position;
		foreach (Type t in components) go.AddComponent(t);
		return go;
	}

	/// <summary>
	/// Adds only T and returns that component.
	/// </summary>
	static T Make<T>(string name, Transform parent, Vector3 position) where T : Component
	{
		return Make(name, parent, position, typeof(T)).GetComponent<T>();
	}

	/// <summary>The inspector's blank art: every empty texture, texture array, skin, font, mesh and material field.</summary>
	static void Fill(params Component[] components)
	{
		foreach (Component c in components) Fill(c);
	}

	static void Fill(Component c)
	{
		// Only public instance fields are considered, and a field that already holds a value is
		// skipped. Unity's overloaded == makes a destroyed UnityEngine.Object equal null, so such
		// a field counts as empty and is refilled.
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
		{
			if (f.GetValue(c) != null && !(f.GetValue(c) is UnityEngine.Object o && o == null)) continue;
			Type t = f.FieldType;
			// A field named "texture" gets a blank named after the component's object; for
			// example, a ButtonBehaviour on "MenuButton" gets a texture named "MenuButton". Any
			// other texture field gets a blank named after the field.
			if (t == typeof(Texture2D) || t == typeof(Texture)) f.SetValue(c, Blank(f.Name == "texture" ? c.name : f.Name));
			else if (t == typeof(Texture2D[]))
			{
				// Texture arrays get four blanks named after the field plus _0 to _3. Fields of
				// types not listed here are left unchanged.
				var a = new Texture2D[4];
				for (int i = 0; i < a.Length; i++) a[i] = Blank(f.Name + "_" + i);
				f.SetValue(c, a);
			}
			else if (t == typeof(GUISkin)) f.SetValue(c, new GUISkin { name = f.Name });
			else if (t == typeof(Font)) f.SetValue(c, new Font("Arial"));
			else if (t == typeof(Mesh)) f.SetValue(c, CubeMesh());
			else if (t == typeof(Material)) f.SetValue(c, new Material(Shader.Find("Diffuse")) { name = f.Name });
		}
	}

	static Texture2D Blank(string name) { return new Texture2D(64, 64) { name = name }; }

	static Mesh CubeMesh()
	{
		// A primitive cube is created only to take its shared mesh; the object is then destroyed
		// and the mesh is kept.
		GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
		Mesh m = cube.GetComponent<MeshFilter>().sharedMesh;
		UnityEngine.Object.DestroyImmediate(cube);
		return m;
	}

	/// <summary>A box with a renderer and a collider: blank stand-in art for buildings, flats and ground.</summary>
	static GameObject Box(string name, Transform parent, Vector3 position, Vector3 size)
	{
		// The primitive keeps its renderer and collider. Position and scale are set after the
		// parent, so both are relative to it.
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Cube);
		go.name = name;
		go.transform.parent = parent;
		go.transform.localPosition = position;
		go.transform.localScale = size;
		return go;
	}

	static void BuildMain()
	{
		// camera rig: the CharacterController moves it, the camera is its child
		GameObject rig = Make("camera_controller", null, new Vector3(0f, 20f, -60f), typeof(CharacterController));
		Camera cam = Make<Camera>("Main Camera", rig.transform, Vector3.zero);
		cam.tag = "MainCamera";
		CameraControllerBehaviour camera = rig.AddComponent<CameraControllerBehaviour>();
		camera.mainCamera = cam;

		JoystickBehaviour joystick = Make<JoystickBehaviour>("Joystick", null, Vector3.zero);
		TouchPadBehaviour touchPad = Make<TouchPadBehaviour>("TouchPad", null, Vector3.zero);
		camera.joystick = joystick;
		camera.touchPad = touchPad;

		// on-screen buttons: kind, corner, padding
		Transform buttons = new GameObject("Buttons").transform;
		// Every button gets size 90 and max size 120; the paddings are offsets from the button's
		// placement corner.
		ButtonBehaviour Button(string name, ControllerType type, Placement placement, float px, float py)
		{
			ButtonBehaviour b = Make<ButtonBehaviour>(name, buttons, Vector3.zero);
			b.type = type; b.placement = placement; b.paddingX = px; b.paddingY = py; b.size = 90; b.maxSize = 120;
			return b;
		}
		ButtonBehaviour menu = Button("MenuButton", ControllerType.MenuButton, Placement.LeftTop, 20, 20);
		ButtonBehaviour flatExit = Button("FlatExitButton", ControllerType.FlatExitButton, Placement.RightTop, 20, 20);
		// The up/down buttons and the zoom in/out buttons use the same corner and the same
		// paddings (40,340 and 40,240), so each pair occupies the same rect.
		camera.upButton = Button("UpButton", ControllerType.UpButton, Placement.RightBottom, 40, 340);
		camera.downButton = Button("DownButton", ControllerType.DownButton, Placement.RightBottom, 40, 240);
		camera.zoomInButton = Button("ZoomInButton", ControllerType.ZoomInOrbitButton, Placement.RightBottom, 40, 340);
		camera.zoomOutButton = Button("ZoomOutButton", ControllerType.ZoomOutOrbitButton, Placement.RightBottom, 40, 240);
		camera.prevButton = Button("PrevOrbitButton", ControllerType.PrevOrbitButton, Placement.LeftBottom, 40, 40);
		camera.nextButton = Button("NextOrbitButton", ControllerType.NextOrbitButton, Placement.LeftBottom, 150, 40);
		camera.otherButtons = new[] { menu, flatExit };
		touchPad.placement = TouchPadBehaviour.Placement.FullScreen; // turns the view anywhere; a tap picks a flat
		touchPad.notifyOfSimpleTouch = true;
		touchPad.joysticks = new[] { joystick };
		// The touch pad gets every button in this list, including the menu and flat exit buttons
		// held in otherButtons.
		touchPad.buttons = new[] { menu, flatExit, camera.upButton, camera.downButton, camera.zoomInButton, camera.zoomOutButton, camera.prevButton, camera.nextButton };

		// the app's controllers
		GameObject controllers = Make("Controllers", null, Vector3.zero, typeof(XmlDataManager), typeof(ImagesController),
			typeof(MainControllerBehaviour), typeof(DaytimesControllerBehaviour), typeof(AdditionalContentController));
		DisplayControllerBehaviour display = Make<DisplayControllerBehaviour>("DisplayController", null, Vector3.zero);
		display.touchPad = touchPad;
		// The highlight box is created inactive and stays hidden until it is activated.
		display.flatHighlight = Box("flat_highlight", null, Vector3.zero, Vector3.one);
		display.flatHighlight.SetActive(false);
		FlatListControllerBehaviour flatList = Make<FlatListControllerBehaviour>("FlatListController", null, Vector3.zero);

		GuiBehaviour gui = Make<GuiBehaviour>("GUI", null, Vector3.zero);
		gui.mainController = controllers.GetComponent<MainControllerBehaviour>();
		gui.mainCamera = camera;
		gui.menuButton = menu;
		gui.textColor = Color.white;
		gui.textColorHover = Color.yellow;
		gui.textColorDisabled = Color.grey;
		gui.headerColor = Color.white;
		gui.highlightColor = Color.cyan;
		gui.loadingColor = Color.white;
		gui.welcomeTextColor = Color.white;
		// Fill runs after all references are assigned, so it fills only art fields still left
		// empty. The buttons are filled through the touch pad's list, which holds each of them.
		Fill(gui, joystick, touchPad, display, flatList);
		Fill(touchPad.buttons);
	}
}
