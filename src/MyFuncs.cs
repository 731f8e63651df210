using UnityEngine;

// Font fitting in pixels: the callers measure their rects in pixels, Gui fits fonts to fractions of the screen.
public class MyFuncs{

	public static GUIStyle CalcFontSizeBasedOnHeight(string text, float pixels, GUIStyle gS){
		return Gui.CalcFontSizeBasedOnHeight(text, pixels/Screen.height, gS);
	}

	public static GUIStyle CalcFontSize(string text, Vector2 pixels, GUIStyle gS){
		return Gui.SetGuiTextFontSize(text, pixels.x/Screen.width, pixels.y/Screen.height, gS);
	}

	public static GUIStyle CalcFontSize(GUIContent content, Vector2 pixels, GUIStyle gS){
		return CalcFontSize(content.text, pixels, gS);
	}
}
