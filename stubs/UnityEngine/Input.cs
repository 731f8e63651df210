// Stand-in for Unity's Screen, Input and Touch (not Unity's code): screen size and touches/mouse fed by the host (Engine.Click/Drag/TouchBegin...); no keyboard, axes or gyro.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Screen size in pixels. Set by the host with Engine.SetScreen (default 1280x800).</summary>
	public static class Screen
	{
		/// <summary>
		/// The screen size is fixed at 1280x800 until the host calls SetScreen, unlike Unity, which
		/// reports the actual display.
		/// </summary>
		public const int DefaultWidth = 1280;
		public const int DefaultHeight = 800;

		public static int width { get; internal set; } = DefaultWidth;
		public static int height { get; internal set; } = DefaultHeight;
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	/// <summary>One finger this frame. position and deltaPosition are in screen pixels, bottom-left origin (as in Unity).</summary>
	public struct Touch
	{
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public Vector2 deltaPosition { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	/// <summary>
	/// Touches and mouse of this frame, both from the host's input (see Engine.Click/Drag/TouchBegin/TouchMove/TouchEnd).
	/// The mouse follows the scripted gesture (click/drag) if one is running, else the held finger:
	/// button 0 is down while that finger is Began/Moved/Stationary; it is up on its Ended frame.
	/// </summary>
	public static class Input
	{
		public static int touchCount { get { return InputFeed.touches.Count; } }

		public static Touch GetTouch(int index)
		{
			return InputFeed.touches[index];
		}

		/// <summary>Mouse position in screen pixels, bottom-left origin.</summary>
		public static Vector3 mousePosition
		{
			get { return new Vector3(InputFeed.mouseGui.x, Screen.height - InputFeed.mouseGui.y, 0f); }
		}

		public static bool GetMouseButton(int button)
		{
			// Buttons 1 and 2 are never down in this stub, unlike Unity, which reports the right
			// and middle mouse buttons too.
			return button == 0 && InputFeed.mouseDown;
		}
	}

	/// <summary>The host's queued input, turned into this frame's touches and mouse state (positions kept in GUI coordinates: top-left origin).</summary>
	internal static class InputFeed
	{
		internal class Step
		{
			public TouchPhase phase;
			public Vector2 pos;
			public bool guiClick;
		}

		internal class Finger
		{
			public int id = -1;
			public Vector2 pos;
			public TouchPhase phase;
			public bool started;
			public bool ended;
			public readonly Queue<Step> steps = new Queue<Step>();
		}

		// this frame's state
		internal static readonly List<Touch> touches = new List<Touch>();
		internal static Vector2 mouseGui;
		internal static bool mouseDown;
		/// <summary>A click (GUI coordinates) to hand to the first Button holding it in this frame's OnGUI.</summary>
		internal static Vector2? guiClick;
		/// <summary>The scripted finger (click/drag) this frame, GUI coordinates, for sliders; null if none.</summary>
		internal static Finger gesture;

		// pending input
		static readonly Queue<Finger> gestureQueue = new Queue<Finger>();
		static Finger held;
		static readonly List<Finger> order = new List<Finger>();

		internal static void Reset()
		{
			touches.Clear();
			mouseGui = Vector2.zero;
			mouseDown = false;
			guiClick = null;
			gesture = null;
			gestureQueue.Clear();
			held = null;
			order.Clear();
		}

		internal static void QueueGesture(Finger f)
		{
			gestureQueue.Enqueue(f);
		}

		internal static void HeldBegin(Vector2 p)
		{
			if (held == null || held.ended) {
				held = new Finger();
				held.steps.Enqueue(new Step { phase = TouchPhase.Began, pos = p });
				order.Add(held);
			} else {
				held.steps.Enqueue(new Step { phase = TouchPhase.Moved, pos = p });
			}
		}

		internal static void HeldMove(Vector2 p)
		{
			if (held == null || held.ended) {
				HeldBegin(p);
				return;
			}
			held.steps.Enqueue(new Step { phase = TouchPhase.Moved, pos = p });
		}

		internal static void HeldEnd(Vector2 p, TouchPhase phase = TouchPhase.Ended)
		{
			if (held == null || held.ended) return;
			held.steps.Enqueue(new Step { phase = phase, pos = p });
			held.ended = true; // no more steps accepted; it ends when this step is played
		}

		/// <summary>Advance every finger by one frame (called at the start of each frame).</summary>
		internal static void Advance()
		{
			touches.Clear();
			guiClick = null;

			// fingers that ended or were canceled last frame are gone
			order.RemoveAll(f => f.started && f.phase >= TouchPhase.Ended);
			if (gesture != null && gesture.started && gesture.phase == TouchPhase.Ended) gesture = null;
			if (held != null && held.started && held.phase >= TouchPhase.Ended) held = null;

			// the next scripted gesture starts once the previous one is gone
			if (gesture == null && gestureQueue.Count > 0) {
				gesture = gestureQueue.Dequeue();
				order.Add(gesture);
			}

			foreach (var f in order) {
				Vector2 prev = f.pos;
				if (f.steps.Count > 0) {
					Step s = f.steps.Dequeue();
					f.phase = s.phase;
					f.pos = s.pos;
					if (!f.started) {
						f.started = true;
						f.phase = TouchPhase.Began;
						f.id = FreeId();
						prev = f.pos;
					}
					if (s.guiClick) guiClick = s.pos;
				} else {
					f.phase = TouchPhase.Stationary;
				}
				Vector2 d = f.pos - prev;
				touches.Add(new Touch {
					fingerId = f.id,
					position = new Vector2(f.pos.x, Screen.height - f.pos.y),
					deltaPosition = new Vector2(d.x, -d.y),
					phase = f.phase
				});
			}

			Finger m = gesture ?? held;
			if (m != null && m.started) {
				mouseGui = m.pos;
				mouseDown = m.phase != TouchPhase.Ended && m.phase != TouchPhase.Canceled;
			} else {
				mouseDown = false;
			}
		}

		static int FreeId()
		{
			int id = 0;
			while (order.Exists(f => f.started && f.id == id)) id++;
			return id;
		}

		internal static bool Idle
		{
			get { return order.Count == 0 && gestureQueue.Count == 0; }
		}
	}

	public static partial class Engine
	{
		/// <summary>Set the screen size in pixels (Screen.width/height).</summary>
		public static void SetScreen(int width, int height)
		{
			Screen.width = width;
			Screen.height = height;
		}

		/// <summary>
		/// Queue a click at (x, y) in GUI coordinates (top-left origin). In the next frame a touch (and mouse button 0)
		/// begins there and the first GUI.Button, in call order, whose on-screen rect holds the point returns true;
		/// in the frame after, the touch ends (a short tap). Clicks and drags queued together play one after another.
		/// </summary>
		public static void Click(float x, float y)
		{
			var f = new InputFeed.Finger();
			var p = new Vector2(x, y);
			f.steps.Enqueue(new InputFeed.Step { phase = TouchPhase.Began, pos = p, guiClick = true });
			f.steps.Enqueue(new InputFeed.Step { phase = TouchPhase.Ended, pos = p });
			InputFeed.QueueGesture(f);
		}

		/// <summary>
		/// Queue a drag in GUI coordinates: a touch begins at (x0, y0) in the next frame, moves in equal steps over
		/// `frames` frames to (x1, y1), then ends there in the frame after (frames + 2 frames in all). No button is clicked;
		/// a GUI.HorizontalSlider where it begins follows it.
		/// </summary>
		public static void Drag(float x0, float y0, float x1, float y1, int frames)
		{
			if (frames < 1) frames = 1;
			var f = new InputFeed.Finger();
			f.steps.Enqueue(new InputFeed.Step { phase = TouchPhase.Began, pos = new Vector2(x0, y0) });
			for (int k = 1; k <= frames; k++) {
				float t = (float)k / frames;
				f.steps.Enqueue(new InputFeed.Step { phase = TouchPhase.Moved, pos = new Vector2(x0 + (x1 - x0) * t, y0 + (y1 - y0) * t) });
			}
			f.steps.Enqueue(new InputFeed.Step { phase = TouchPhase.Ended, pos = new Vector2(x1, y1) });
			InputFeed.QueueGesture(f);
		}

		/// <summary>Put a held finger down at (x, y) (GUI coordinates): Began next frame, then Stationary until moved or ended.</summary>
		public static void TouchBegin(float x, float y) { InputFeed.HeldBegin(new Vector2(x, y)); }

		/// <summary>Move the held finger to (x, y): Moved in one frame (each call is one frame's step), then Stationary.</summary>
		public static void TouchMove(float x, float y) { InputFeed.HeldMove(new Vector2(x, y)); }

		/// <summary>Lift the held finger at (x, y): Ended in one frame, gone in the next.</summary>
		public static void TouchEnd(float x, float y) { InputFeed.HeldEnd(new Vector2(x, y)); }

		/// <summary>The system cancels the held finger (an interruption): Canceled in one frame, gone in the next.</summary>
		public static void TouchCancel(float x, float y) { InputFeed.HeldEnd(new Vector2(x, y), TouchPhase.Canceled); }

		/// <summary>True when no queued or running touch is left.</summary>
		public static bool InputIdle { get { return InputFeed.Idle; } }

		static partial void OnFrameStartGui()
		{
			InputFeed.Advance();
		}
	}
}
