using System;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;



public class Gui{

	
	public Gui(){
	}

	//Convert percent values (0.0 - 1.0) to pixels:
	public static Rect RectPC(float leftPC, float topPC, float widthPC, float heightPC){
		float x = leftPC*Screen.width;
		float y = topPC*Screen.height;
		float width = widthPC*Screen.width;
		float height = heightPC*Screen.height;
		return new Rect(x,y,width,height);
	}

	//FONT COMPATIBLE FOR ANY SIZE SCREEN:
	//Use OnGUI() overlay for buttons, text fields and other GUI to ensure scaling.  Sizes are determined by font pixels.  Font pixels dont scale accordin to Screen Resolution.

	/**
	*  Instructions:
	*  1. Get GUIStyle from skin.
	*  2. Give GUIStyle fontSize > 0.
	*  3. Use this function before drawing in OnGUI()
	*/
	public static GUIStyle CalcFontSizeBasedOnHeight(string text, float textHeightPC, GUIStyle gS){
		Vector2 vector = Vector2.zero;
		GUIContent gCo = new GUIContent(text);
		//The given height is a percentage of screen height, we need to convert it to pixels for calcSize function.
		float maxheight = textHeightPC*Screen.height - gS.padding.vertical;
		// The search always starts at 15, whatever size the style held, and changes the passed
		// style in place.
		gS.fontSize = 15;
		vector = gS.CalcSize(gCo);
		//Check is it larger.
		if(vector.y > maxheight){
			// Steps down one size at a time but never below 1, so a tiny box can still overflow.
			do{
				gS.fontSize--;
				vector = gS.CalcSize(gCo);
			}while(vector.y > maxheight && gS.fontSize > 1);

		//Check to see if it is smaller...
		}else if(vector.y < maxheight){
			do{
				gS.fontSize++;
				vector = gS.CalcSize(gCo);
			}while(vector.y < maxheight);
			// Growth stops at the first size reaching maxheight; stepping back one keeps the size
			// before it.
			gS.fontSize--;
		}
		return gS;
	}

	/**
	*  Instructions:
	*  1. Give string text the content string.
	*  2. Give GUIStyle given gS of your current skin.
	* 
	*  Returns a float value of the width the string is compared to the screen width, a value from 0.0 to 1.0.
	*/
	public static float CalcTextWidthPC(string text, GUIStyle gS){
		GUIContent gCo = new GUIContent(text);
		return (gS.CalcSize(gCo).x/Screen.width);
	}

	/**
	*    Instructions:
	*		Gives you the percentage, from 0.0 to 1.0, depending on length of text with it's appropriate fontsize defined.
	*	1. Give GUIContent gC.
	*	2. Give GUIStyle gS of your current skin, assuming fontsize already set.
	*/
	public static float CalcContentWidthPC(GUIContent gC, GUIStyle gS){
		// Adds a 0.005 screen-width margin. Example: 120 px on a 1200 px screen gives 0.105.
		return gS.CalcSize(gC).x/Screen.width + 0.005f;
	}

	/**
	*   Instructions:
	*		Gives you the percentage, from 0.0 to 1.0, depending the height of the content given.
	*	1. Give GUIContent gC.
	*	2. Give float width, width of Rect in pc.
	*	3. Give GUIStyle gS of your current skin, assuming fontsize already set.
	*/
	public static float CalcContentHeightPC(GUIContent gC, float widthPC, GUIStyle gS){
		float height = gS.CalcHeight(gC, widthPC*Screen.width);
		// Adds a 0.006 screen-height margin to the measured height.
		return height/Screen.height + 0.006f;
	}

	/**
	* Instructions:
	*		Like CalcContentHeightPC, basically, but it gives you the pixel height.
	* 1. Give GUIContent gC.
	* 2. Give float width, width of Rect in pixels.
	* 3. Give GUIStyle gS of your current skin, assuming fontsize already set.
	*/
	public static float CalcContentHeight(GUIContent gC, float width, GUIStyle gS){
		return gS.CalcHeight(gC, width);
	}


	/**
	*  Instructions:
	* 1. Give string text the content string.
	* 2. Give float textWidthPC and textHeightPC the value as a percentage of the whole screen.
	* 3. Give GUIStyle given gS of your current skin
	*/	
	public static GUIStyle SetGuiTextFontSize(string text, float textWidthPC, float textHeightPC, GUIStyle gS){
		int floor = 0;
		int ceiling = 0;
		float calcPixelResult = 0f;
		bool widthOkay = false;
		Vector2 vector = Vector2.zero;
		GUIContent gCo = new GUIContent(text);
		//Floor screen percentages to pixels for calc size function.
		float textWidth = Mathf.Floor(textWidthPC*Screen.width) - gS.padding.horizontal;
		float textHeight = Mathf.Floor(textHeightPC*Screen.height) - gS.padding.vertical;
		//Check fontSize, 0 will make infinite loop.
		if(gS.fontSize == 0){
			// From 0 the proportional estimate stays 0 on every pass, so the search starts at 1.
			gS.fontSize += 1;
		}
		//Get result of default.
		vector = gS.CalcSize(gCo);
		//Infinite loop possible.
		int loopCount = 0;
		//Step one: First Do height.
		while(!widthOkay){
			//Calc font sizing, float and int.
			calcPixelResult = gS.fontSize*textHeight/vector.y;
			// Rendered height grows roughly in step with fontSize, so size times target over
			// measured height estimates the fit. Example: size 12 measuring 20 px against a 50 px
			// target gives 30.0. Floor and ceiling are both tried because the estimate is
			// fractional.
			floor = Mathf.FloorToInt(calcPixelResult);
			ceiling = Mathf.CeilToInt(calcPixelResult);
			//First do a final check.
			gS.fontSize = floor;
			vector = gS.CalcSize(gCo);
			if(vector.y == textHeight){
				widthOkay = true;
			}else if(vector.y < textHeight){	//Check for ceiling	
				gS.fontSize = ceiling;
				vector = gS.CalcSize(gCo);
				if(vector.y == textHeight){
					widthOkay = true;
				}else if(vector.y > textHeight){
					// The ceiling overshoots, so the floor is kept. If both undershoot, or the
					// floor overshoots, the loop repeats from the latest measurement.
					gS.fontSize = floor;
					widthOkay = true;
				}
			}
			loopCount++;
			// An exact pixel match may never come, so this stops after 101 passes and keeps the
			// last size set.
			if(loopCount > 100){
				break;
			}
		}
		//Check Size
		//Result
		vector = gS.CalcSize(gCo);
		//If width NOT OKAY: This time check width, 
		if(vector.x > textWidth){
			//Check while loop
			widthOkay = false;
			//Reset loopCount;
			loopCount = 0;
			// The width pass only runs when the height-fitted text is too wide, so the result fits
			// both the width and the height box.
			while(!widthOkay){
				//Calc
				calcPixelResult = gS.fontSize*textWidth/vector.x;
				ceiling = Mathf.CeilToInt(calcPixelResult);
				floor = Mathf.FloorToInt(calcPixelResult);
				//Apply floor
				gS.fontSize = floor;
				vector = gS.CalcSize(gCo);
				if(vector.x == textWidth){
					widthOkay = true;
				}else if(vector.x < textWidth){
					//Apply ceiling & check again
					gS.fontSize = ceiling;
					vector = gS.CalcSize(gCo);
					if(vector.x == textWidth){
						widthOkay = true;
					}else if(vector.x > textWidth){
						gS.fontSize = floor;
						widthOkay = true;
					}
				}
				loopCount++;
				if(loopCount > 100){

					break;
				}
			}
		}
		return gS;
	}

	/** IMAGE AND TEXTURE SCALING
	 *  GetImageSize(Texture image):
	 *  All images for 1200 x 700 screens.
	 *  This can be used for GUI.Buttons or GUI.Labels or GUI.Textures
	 *    etc when I need to scale images or other GUI object.
	 *  Save the Vector2 and set the (x,y) values to
	 */
	public static Vector2 GetImageSizePC(Texture image, GUIStyle gS){
		Vector2 vector = Vector2.zero;
		//1200x700
		float xOld = 1200;
		float yOld = 700;
		// Fractions are relative to a 1200x700 reference screen. Example: 240 px plus 10 px
		// padding each side gives 260/1200, about 0.217.
		vector.x = (image.width + gS.padding.left + gS.padding.right) / xOld ;
		vector.y = (image.height + gS.padding.top + gS.padding.bottom) / yOld;
		return vector;
	}

	/** IMAGE AND TEXTURE SCALING
	 *  GetImageSize(Texture image):
	 *  This can be used for GUI.Buttons or GUI.Labels or GUI.Textures
	 *    etc when I need to scale images or other GUI object.
	 *  Save the Vector2 and set the (x,y) values to
	 */
	public static Vector2 GetImageSize(Texture image, GUIStyle gS){
		Vector2 vector = Vector2.zero;
		vector.x = image.width + gS.padding.left + gS.padding.right;
		vector.y = image.height + gS.padding.top + gS.padding.bottom;
		return vector;
	}

	/** IMAGE AND TEXTURE SCALING
	 *  GetImageFitScale(Texture image, float fieldWidthPC, float fieldHeightPC):
	 *  This checks if the image width and height are larger
	 *    than the inputed value, returning a lower scaled value.
	 * Uses scaled values for screen size.
	 * Must input width and hieght of a Rect field as a PC value (0.0 - 1.0).
	 */

	public static float GetImageFitScale(Texture image, float fieldWidthPC, float fieldHeightPC){
		float widthScaleValue = 0f;
		float heightScaleValue = 0f;
		//Get pixel values
		float fieldWidth = Screen.width * fieldWidthPC;
		float fieldHeight = Screen.height * fieldHeightPC;
		//= 1, if we need to scale down then less than 1.
		if(image.width > fieldWidth){
			widthScaleValue = fieldWidth/image.width;
		}else{
			widthScaleValue = 1.0f;
		}
		//Height
		if(image.height > fieldHeight){
			heightScaleValue = fieldHeight/image.height;
		}else{
			heightScaleValue = 1.0f;
		}
		//You got to find the lower of the two values
		if(widthScaleValue < heightScaleValue){
			return widthScaleValue;
		}else{
			return heightScaleValue;
		}
	}

	/** IMAGE AND TEXT HEIGHT SCALING
	 * CalcImageHeight(Texture image, float widthPC, GUIStyle gS)
	 * Used to calculate the height of GUIObjects with images in it.
	 * Give it the (1) image, (2) width, (3) GUIStyle with the padding.
	 */
	public static float CalcImageHeight(Texture image, float widthPC, GUIStyle gS){
		Vector2 result = GetImageSizePC(image, gS);
		// Keeps the padded image's proportions. Example: sizes (0.2, 0.4) with widthPC 0.3 give
		// 0.6.
		return result.y*widthPC/result.x;
	}

}
