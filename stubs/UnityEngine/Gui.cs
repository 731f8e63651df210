// Stand-in for Unity's immediate-mode GUI (not Unity's code): records each frame's GUI calls for the host, hands host clicks to buttons, measures text with a fixed metric; draws nothing, no layout, no keyboard.
//
// TEXT METRIC (GUIStyle.CalcSize / CalcHeight), fixed so that font fitting is reproducible:
//   size        = style.fontSize; 0 means the default size 13. A negative size is measured linearly too
//                 (negative extents), so a fitting loop that steps the size down past 0 still ends.
//   char width  = 0.5 * size   (every character, any font, any FontStyle)
//   line height = 1.2 * size
//   CalcSize(c)          : text = (longest '\n'-line in chars * char width, lines * line height); no word wrapping.
//                          ImageOnly (or no text): the image's width/height. ImageLeft: image width + text width,
//                          max(image height, text height). ImageAbove: max widths, image height + text height.
//                          TextOnly: text only. Then + padding (horizontal, vertical).
//   CalcHeight(c, width) : like CalcSize's height, but when wordWrap the text is wrapped greedily at spaces to
//                          (width - padding.horizontal [- image width for ImageLeft]); a word longer than a line
//                          is cut into line-long pieces. Both grow monotonically with fontSize.
// Font, fontStyle, border and margins do not change the measure.
//
// RECORDING: every GUI.Label/Button/DrawTexture/HorizontalSlider/BeginScrollView call adds a GuiItem to this
// frame's list (Engine.GuiItems holds the last completed frame's list). Its Screen rect is the rect on screen:
// scroll-view offsets applied, then GUI.matrix (bounding box of the transformed corners).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft, UpperCenter, UpperRight,
		MiddleLeft, MiddleCenter, MiddleRight,
		LowerLeft, LowerCenter, LowerRight
	}

	public enum FontStyle
	{
		Normal, Bold, Italic, BoldAndItalic
	}

	public enum ImagePosition
	{
		ImageLeft, ImageAbove, ImageOnly, TextOnly
	}

	public sealed class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
	}

	public sealed class GUISkin : Object
	{
	}

	public class GUIContent
	{
		public string text;
		public Texture image;

		public GUIContent() { text = string.Empty; }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { text = string.Empty; this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }

		public override string ToString() { return text; }
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor;

		internal GUIStyleState Copy()
		{
			return new GUIStyleState { background = background, textColor = textColor };
		}
	}

	public class GUIStyle
	{
		internal const int DefaultFontSize = 13;
		internal const float CharWidth = 0.5f;   // per unit of font size
		internal const float LineHeight = 1.2f;  // per unit of font size

		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState hover = new GUIStyleState();
		public RectOffset padding = new RectOffset();
		public RectOffset border = new RectOffset();
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public bool wordWrap;
		public ImagePosition imagePosition;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			normal = other.normal.Copy();
			hover = other.hover.Copy();
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
			font = other.font;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			imagePosition = other.imagePosition;
		}

		float Size { get { return fontSize == 0 ? DefaultFontSize : fontSize; } }

		bool ShowsText(GUIContent c) { return imagePosition != ImagePosition.ImageOnly && !string.IsNullOrEmpty(c.text); }
		bool ShowsImage(GUIContent c) { return imagePosition != ImagePosition.TextOnly && c.image != null; }

		static string[] Lines(string text) { return (text ?? string.Empty).Replace("\r", "").Split('\n'); }

		Vector2 TextSize(string text)
		{
			int longest = 0;
			string[] lines = Lines(text);
			foreach (var l in lines) if (l.Length > longest) longest = l.Length;
			return new Vector2(longest * CharWidth * Size, lines.Length * LineHeight * Size);
		}

		int WrappedLines(string text, float width)
		{
			float cw = CharWidth * Size;
			int max = cw <= 0 ? int.MaxValue : Mathf.FloorToInt(width / cw);
			if (max < 1) max = 1;
			int count = 0;
			foreach (var para in Lines(text)) {
				int len = 0;
				int lines = 1;
				foreach (var w in para.Split(' ')) {
					int wl = w.Length;
					if (len > 0 && len + 1 + wl <= max) { len += 1 + wl; continue; }
					if (len > 0) { lines++; len = 0; }
					while (wl > max) { wl -= max; lines++; }
					len = wl;
				}
				count += lines;
			}
			return count;
		}

		public Vector2 CalcSize(GUIContent content)
		{
			bool t = ShowsText(content), i = ShowsImage(content);
			Vector2 ts = t || !i ? TextSize(t ? content.text : string.Empty) : Vector2.zero;
			if (!t && !i) ts.x = 0f;
			Vector2 s = ts;
			if (i) {
				float iw = content.image.width, ih = content.image.height;
				if (!t) s = new Vector2(iw, ih);
				else if (imagePosition == ImagePosition.ImageAbove) s = new Vector2(Mathf.Max(iw, ts.x), ih + ts.y);
				else s = new Vector2(iw + ts.x, Mathf.Max(ih, ts.y));
			}
			return new Vector2(s.x + padding.horizontal, s.y + padding.vertical);
		}

		public float CalcHeight(GUIContent content, float width)
		{
			bool t = ShowsText(content), i = ShowsImage(content);
			float avail = width - padding.horizontal;
			if (i && t && imagePosition == ImagePosition.ImageLeft) avail -= content.image.width;
			float th;
			if (!t) th = i ? 0f : LineHeight * Size;
			else if (wordWrap) th = WrappedLines(content.text, avail) * LineHeight * Size;
			else th = TextSize(content.text).y;
			float h = th;
			if (i) {
				float ih = content.image.height;
				if (!t) h = ih;
				else if (imagePosition == ImagePosition.ImageAbove) h = ih + th;
				else h = Mathf.Max(ih, th);
			}
			return h + padding.vertical;
		}
	}

	/// <summary>One recorded GUI call of a frame (see Engine.GuiItems).</summary>
	public class GuiItem
	{
		/// <summary>"Label", "Button", "Texture", "Slider" or "ScrollView".</summary>
		public string Kind;
		/// <summary>The rect on screen (GUI coordinates, top-left origin): scroll offsets and GUI.matrix applied.</summary>
		public Rect Screen;
		/// <summary>Content text ("" if none). Slider: its value; ScrollView: "scroll x,y view w x h".</summary>
		public string Text = string.Empty;
		/// <summary>Content image or drawn texture name (null if none; "" if the texture has no name).</summary>
		public string Texture;
		/// <summary>False when the item lies wholly outside its scroll view's (or the screen's) visible area.</summary>
		public bool Visible = true;
		/// <summary>GUI.color at the call.</summary>
		public Color Color;
		/// <summary>style.normal.textColor (default black when there is no style).</summary>
		public Color TextColor;
		public int FontSize;
		public TextAnchor Alignment;
		/// <summary>HorizontalSlider: the returned value.</summary>
		public float Value;
		/// <summary>Position in the frame's call order.</summary>
		public int Index;

		public float CenterX { get { return Screen.x + Screen.width / 2f; } }
		public float CenterY { get { return Screen.y + Screen.height / 2f; } }

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(Kind).Append(' ');
			sb.Append('(').Append(F(Screen.x)).Append(',').Append(F(Screen.y)).Append(' ')
				.Append(F(Screen.width)).Append('x').Append(F(Screen.height)).Append(')');
			if (!string.IsNullOrEmpty(Text)) sb.Append(" \"").Append(Text.Replace("\n", "\\n")).Append('"');
			if (Texture != null) sb.Append(" [").Append(Texture).Append(']');
			if (!Visible) sb.Append(" (hidden)");
			return sb.ToString();
		}

		static string F(float v) { return v.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture); }
	}

	/// <summary>The current event; only mousePosition: the host's pointer in GUI coordinates of the current scroll view / GUI.matrix.</summary>
	public class Event
	{
		static readonly Event instance = new Event();
		public static Event current { get { return instance; } }

		public Vector2 mousePosition
		{
			get { return GuiRecorder.ToLocal(InputFeed.mouseGui); }
		}
	}

	public static class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			Vector2 p = GuiRecorder.Unclip(pivotPoint);
			Vector3 v = new Vector3(p.x, p.y, 0f);
			Matrix4x4 rot = Matrix4x4.TRS(v, Quaternion.Euler(0f, 0f, angle), Vector3.one)
				* Matrix4x4.TRS(-v, Quaternion.identity, Vector3.one);
			GUI.matrix = rot * GUI.matrix;
		}
	}

	public static class GUI
	{
		static GUISkin skinValue;
		static GUISkin defaultSkin;

		public static Color color = Color.white;
		public static Matrix4x4 matrix = Matrix4x4.identity;
		public static bool changed;

		/// <summary>Setting null gives back the default skin (as in Unity).</summary>
		public static GUISkin skin
		{
			get {
				if (skinValue == null) {
					if (defaultSkin == null) defaultSkin = new GUISkin { name = "DefaultSkin" };
					skinValue = defaultSkin;
				}
				return skinValue;
			}
			set { skinValue = value; }
		}

		internal static void ResetState()
		{
			color = Color.white;
			matrix = Matrix4x4.identity;
			changed = false;
			skinValue = null;
		}

		public static void Label(Rect position, string text, GUIStyle style) { GuiRecorder.Record("Label", position, new GUIContent(text), style); }
		public static void Label(Rect position, Texture image, GUIStyle style) { GuiRecorder.Record("Label", position, new GUIContent(image), style); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { GuiRecorder.Record("Label", position, content, style); }

		public static bool Button(Rect position, string text) { return GuiRecorder.DoButton(position, new GUIContent(text), null); }
		public static bool Button(Rect position, string text, GUIStyle style) { return GuiRecorder.DoButton(position, new GUIContent(text), style); }
		public static bool Button(Rect position, Texture image, GUIStyle style) { return GuiRecorder.DoButton(position, new GUIContent(image), style); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return GuiRecorder.DoButton(position, content, style); }

		public static void DrawTexture(Rect position, Texture image)
		{
			GuiRecorder.Record("Texture", position, new GUIContent(image), null);
		}

		/// <summary>value follows a click or drag that began inside the slider: left + (x - rect.x) / rect.width * (right - left), clamped.</summary>
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
		{
			return GuiRecorder.DoSlider(position, value, leftValue, rightValue, slider);
		}

		/// <summary>
		/// Clamps scrollPosition to the content (0 .. viewRect size - position size) and offsets the calls up to
		/// EndScrollView by position.xy - scrollPosition - viewRect.xy. A drag does not scroll it by itself: as in
		/// Unity with hidden scrollbars, the scripts scroll it from the touches (TouchArea).
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
		{
			return GuiRecorder.BeginScroll(position, scrollPosition, viewRect);
		}

		public static void EndScrollView()
		{
			GuiRecorder.EndScroll();
		}
	}

	/// <summary>This frame's recorded GUI calls, scroll-view clip stack and click/slider handling.</summary>
	internal static class GuiRecorder
	{
		struct Clip
		{
			public Vector2 offset; // local -> unclipped (before GUI.matrix)
			public Rect area;      // visible area, unclipped coordinates
		}

		static List<GuiItem> items = new List<GuiItem>();
		internal static List<GuiItem> published = new List<GuiItem>();
		static readonly Stack<Clip> clips = new Stack<Clip>();
		static bool clickUsed;
		static int sliderCalls;
		static int hotSlider = -1;
		static InputFeed.Finger hotFinger;

		static Clip Top
		{
			get {
				if (clips.Count > 0) return clips.Peek();
				return new Clip { offset = Vector2.zero, area = new Rect(0, 0, Screen.width, Screen.height) };
			}
		}

		internal static void Reset()
		{
			items = new List<GuiItem>();
			published = new List<GuiItem>();
			clips.Clear();
			clickUsed = false;
			sliderCalls = 0;
			hotSlider = -1;
			hotFinger = null;
		}

		internal static void Begin()
		{
			items = new List<GuiItem>();
			clips.Clear();
			clickUsed = false;
			sliderCalls = 0;
			if (hotFinger != null && hotFinger != InputFeed.gesture) { hotFinger = null; hotSlider = -1; }
			GUI.ResetState();
		}

		internal static void End()
		{
			clips.Clear();
			published = items;
		}

		internal static Vector2 Unclip(Vector2 local)
		{
			Vector2 o = Top.offset;
			return new Vector2(local.x + o.x, local.y + o.y);
		}

		/// <summary>GUI screen point -> coordinates of the current scroll view, GUI.matrix undone.</summary>
		internal static Vector2 ToLocal(Vector2 screen)
		{
			Vector2 u = Unmatrix(screen);
			Vector2 o = Top.offset;
			return new Vector2(u.x - o.x, u.y - o.y);
		}

		static Vector2 Unmatrix(Vector2 screen)
		{
			Vector3 u = GUI.matrix.inverse.MultiplyPoint3x4(new Vector3(screen.x, screen.y, 0f));
			return new Vector2(u.x, u.y);
		}

		static bool Holds(float x, float y, float w, float h, Vector2 p)
		{
			return p.x >= x && p.x < x + w && p.y >= y && p.y < y + h;
		}

		/// <summary>Does the GUI screen point fall on this local rect, inside the visible area?</summary>
		static bool Hit(Rect local, Vector2 screen)
		{
			Vector2 u = Unmatrix(screen);
			Clip c = Top;
			return Holds(c.area.x, c.area.y, c.area.width, c.area.height, u)
				&& Holds(local.x + c.offset.x, local.y + c.offset.y, local.width, local.height, u);
		}

		static Rect ToScreen(Rect local, out bool visible)
		{
			Clip c = Top;
			float x = local.x + c.offset.x, y = local.y + c.offset.y;
			visible = x < c.area.x + c.area.width && x + local.width > c.area.x
				&& y < c.area.y + c.area.height && y + local.height > c.area.y;
			float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
			for (int k = 0; k < 4; k++) {
				Vector3 p = GUI.matrix.MultiplyPoint3x4(new Vector3(x + ((k & 1) != 0 ? local.width : 0f), y + ((k & 2) != 0 ? local.height : 0f), 0f));
				if (p.x < minX) minX = p.x;
				if (p.y < minY) minY = p.y;
				if (p.x > maxX) maxX = p.x;
				if (p.y > maxY) maxY = p.y;
			}
			return new Rect(minX, minY, maxX - minX, maxY - minY);
		}

		internal static GuiItem Record(string kind, Rect position, GUIContent content, GUIStyle style)
		{
			bool visible;
			var item = new GuiItem {
				Kind = kind,
				Screen = ToScreen(position, out visible),
				Visible = visible,
				Text = content != null && content.text != null ? content.text : string.Empty,
				Texture = content != null && content.image != null ? (content.image.name ?? string.Empty) : null,
				Color = GUI.color,
				TextColor = style != null ? style.normal.textColor : new Color(0f, 0f, 0f, 1f),
				FontSize = style != null ? style.fontSize : 0,
				Alignment = style != null ? style.alignment : TextAnchor.UpperLeft,
				Index = items.Count
			};
			items.Add(item);
			return item;
		}

		internal static bool DoButton(Rect position, GUIContent content, GUIStyle style)
		{
			Record("Button", position, content, style);
			if (clickUsed || InputFeed.guiClick == null) return false;
			if (!Hit(position, InputFeed.guiClick.Value)) return false;
			clickUsed = true;
			GUI.changed = true;
			return true;
		}

		internal static float DoSlider(Rect position, float value, float left, float right, GUIStyle style)
		{
			int index = sliderCalls++;
			InputFeed.Finger f = InputFeed.gesture;
			if (f != null && f.started) {
				if (hotSlider < 0 && f.phase == TouchPhase.Began && Hit(position, f.pos)) {
					hotSlider = index;
					hotFinger = f;
				}
				if (hotSlider == index && hotFinger == f) {
					Vector2 p = ToLocal(f.pos);
					float t = position.width > 0f ? Mathf.Clamp01((p.x - position.x) / position.width) : 0f;
					float v = left + t * (right - left);
					if (v != value) {
						value = v;
						GUI.changed = true;
					}
				}
			}
			var item = Record("Slider", position, null, style);
			item.Value = value;
			item.Text = value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
			return value;
		}

		internal static Vector2 BeginScroll(Rect position, Vector2 scroll, Rect view)
		{
			scroll.x = Mathf.Clamp(scroll.x, 0f, Mathf.Max(view.width - position.width, 0f));
			scroll.y = Mathf.Clamp(scroll.y, 0f, Mathf.Max(view.height - position.height, 0f));
			var item = Record("ScrollView", position, null, null);
			item.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "scroll {0:0.#},{1:0.#} view {2:0.#}x{3:0.#}",
				scroll.x, scroll.y, view.width, view.height);

			Clip parent = Top;
			float ax = position.x + parent.offset.x, ay = position.y + parent.offset.y;
			// visible area = position (unclipped) intersected with the parent's
			float x0 = Mathf.Max(ax, parent.area.x), y0 = Mathf.Max(ay, parent.area.y);
			float x1 = Mathf.Min(ax + position.width, parent.area.x + parent.area.width);
			float y1 = Mathf.Min(ay + position.height, parent.area.y + parent.area.height);
			clips.Push(new Clip {
				offset = new Vector2(ax - scroll.x - view.x, ay - scroll.y - view.y),
				area = new Rect(x0, y0, Mathf.Max(0f, x1 - x0), Mathf.Max(0f, y1 - y0))
			});
			return scroll;
		}

		internal static void EndScroll()
		{
			if (clips.Count > 0) clips.Pop();
		}
	}

	public static partial class Engine
	{
		/// <summary>The GUI calls of the last completed frame, in call order.</summary>
		public static List<GuiItem> GuiItems { get { return GuiRecorder.published; } }

		static partial void OnResetGui()
		{
			GuiRecorder.Reset();
			InputFeed.Reset();
			GUI.ResetState();
			Screen.width = Screen.DefaultWidth;
			Screen.height = Screen.DefaultHeight;
		}

		static partial void OnGuiBegin()
		{
			GuiRecorder.Begin();
		}

		static partial void OnGuiEnd()
		{
			GuiRecorder.End();
		}
	}
}
