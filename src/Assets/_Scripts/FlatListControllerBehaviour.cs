/*
 * Draws the flat list with Unity's immediate-mode GUI inside a rectangle supplied by the caller.
 * The layout is a header row of sort buttons, one row per visible flat with an activity toggle,
 * and a footer of three toggle buttons. All positions are fractions of that rectangle, converted
 * by RectPC, so DrawFlatList stores the area before any RectPC call. A column is skipped when its
 * name in the controller's FlatData is the string "NULL", and the remaining widths are scaled once
 * so they fill the row. Data and actions go through the FlatsControllerBehaviour that
 * SetFlatListAvailable looks up, so that call must run with type "WD" before drawing.
 */
using UnityEngine;

public class FlatListControllerBehaviour : MonoBehaviour {
	
	public Font font;
	public Color textColor;
	public Color buttonFontColor;
	public Texture2D background;
	public Texture2D buttonBackground;
	public Texture2D rowBackground1;
	public Texture2D rowBackground2;
	public Texture2D toggleOn;
	public Texture2D toggleOff;
	public GUISkin scrollbarSkin;
	
	private GUIStyle backgroundStyle;
	private GUIStyle buttonStyle;
	private GUIStyle textStyle;
	private GUIStyle iconStyle;

	private bool isFlatListAvailable = false;
	private bool isFlatListActive = false;
	
	private FlatsControllerBehaviour scrFCB;
	
	private TouchArea tA;
	/// <summary>
	/// Zero until the first draw computes it, then fixed. A later change in which columns exist or
	/// in block sorting does not recompute the widths.
	/// </summary>
	float flatListWidthScale;		
	GUIContent gC;
	
	private enum Type {
		wd,
		external
	}
	
	Rect flatListArea;
	Vector2 flatListScroll = Vector2.zero;
	/// <summary>
	/// Footer state kept in step with calls to the controller. It is also passed to
	/// GetFlatListCount to size the scroll content.
	/// </summary>
	bool areSoldFlatsVisible = true;
	bool areAllFlatsActive = true;
	
	//Singleton:
	private static FlatListControllerBehaviour instance = null;
	/// <summary>
	/// Returns null until some instance's Awake has run. A later Awake replaces the stored
	/// instance.
	/// </summary>
	public static FlatListControllerBehaviour Instance() {
		 return instance;
	}
	
	
	private void Awake() {
		instance = this;	
	}
	
	
	// Use this for initialization
	void Start() {
		
		// Styles are built once here. DrawFlatList later swaps their row backgrounds and may
		// replace buttonStyle with a copy whose font size has been fitted.
		backgroundStyle = new GUIStyle();
		backgroundStyle.normal.background = background;
		
		buttonStyle = new GUIStyle();
		buttonStyle.normal.textColor = buttonFontColor;
		buttonStyle.normal.background = buttonBackground;	
		buttonStyle.font = font;
		buttonStyle.fontSize = 12;
		buttonStyle.alignment = TextAnchor.MiddleCenter;
		buttonStyle.imagePosition = ImagePosition.TextOnly;
		buttonStyle.padding = new RectOffset(2, 2, 2, 2);
		
		textStyle = new GUIStyle();
		textStyle.normal.textColor = textColor;	
		textStyle.font = font;
		textStyle.fontSize = 12;
		textStyle.alignment = TextAnchor.MiddleCenter;
		textStyle.imagePosition = ImagePosition.TextOnly;
		textStyle.padding = new RectOffset(2, 2, 2, 2);
		
		iconStyle = new GUIStyle();
		iconStyle.alignment = TextAnchor.MiddleCenter;
		iconStyle.imagePosition = ImagePosition.ImageOnly;
		iconStyle.padding = new RectOffset(2, 2, 2, 2);
				
		tA = new TouchArea(SliderOrientation.Vertical);
	}
	
	public void SetFlatListAvailable(bool available, string type = "WD", string url = "") {
		
		isFlatListAvailable = available;
		
		if(isFlatListAvailable) {
			
			// Only "WD" looks up the "flats_controller" object. Any other type leaves scrFCB as it
			// was.
			if(type == "WD") {
					
				GameObject controller = GameObject.Find("flats_controller");
				scrFCB = controller.GetComponent<FlatsControllerBehaviour>();
			}
			else if(type == "EXTERNAL") {
				
			}
			
		}
	}
	
	public bool IsFlatListAvailable() {
		return isFlatListAvailable;
	}
	
	public void SetFlatListActive(bool active) {
		isFlatListActive = active;	
	}
	
	public bool IsFlatListActive() {
		return isFlatListActive;
	}
	
	public void DrawFlatList(Rect area) {		
						
		float LEFT = 0.0f;
		float TOP = 0.01f;
				
		// Needs scrFCB set by a prior SetFlatListAvailable(true, "WD").
		FlatsControllerBehaviour.FlatData fD = scrFCB.GetFlatData();		
		float xFlatNr = 0.0f;
		float xBlockNr = 0.0f;
		float xFloor = 0.0f;
		float xSurf = 0.0f;
		float xDesc = 0.0f;
		float xPrM2 = 0.0f;
		float xPrice = 0.0f;
		float xStatus = 0.0f;
		
		LEFT += 0.005f;
		
		SetFlatListArea(area);

		// An empty label with backgroundStyle paints the background texture over the whole area.
		GUI.Label(area, string.Empty, backgroundStyle);
		
		//List cell width setup:
		if(flatListWidthScale == 0.0f) {
			// The base 0.075 covers the toggle column and margin. The block column is left out
			// when rows are grouped under block headings. With every column present:
			// 0.075+0.06+0.09+0.06+0.1+0.29+0.11+0.13+0.11 = 1.025, giving a scale of about 0.976.
			// With only flat number and price: 0.265, giving a scale of about 3.77, so those
			// columns widen almost fourfold.
			float sumWidth = 0.075f;
			if(fD.flatNrName != "NULL") 	sumWidth += 0.06f;
			if(fD.blockNrName != "NULL" && !scrFCB.IsSortByBlockNames())	sumWidth += 0.09f;
			if(fD.floorNrName != "NULL") 	sumWidth += 0.06f;
			if(fD.surfaceName != "NULL") 	sumWidth += 0.1f;
			if(fD.descriptionName != "NULL") sumWidth += 0.29f;
			if(fD.priceM2Name != "NULL") 	sumWidth += 0.11f;
			if(fD.priceName != "NULL") 		sumWidth += 0.13f;
			if(fD.statusName != "NULL") 	sumWidth += 0.11f;
			
			flatListWidthScale = 1.0f / sumWidth;
			
			//Recalculating font size:
			Rect pC = RectPC(0.0f,0.0f,0.058f * flatListWidthScale,0.08f);
			// Fits the font size once to the "show-flat" text in one header cell. Text labels then
			// use the same size.
			buttonStyle = MyFuncs.CalcFontSize(Texts.Get("show-flat"), new Vector2(pC.width, pC.height), buttonStyle);
			textStyle.fontSize = buttonStyle.fontSize;
		}
		
		
		//ROW 1
		//----------------------------
		GUI.Label(RectPC(LEFT, TOP, 0.058f * flatListWidthScale, 0.08f), Texts.Get("show-flat"), buttonStyle);
		// Each column advances by its nominal width times the scale, while cells are drawn 0.002
		// narrower, which leaves a gap. The x values are kept so data rows line up under their
		// headers.
		LEFT += 0.06f * flatListWidthScale;
		
		if(fD.flatNrName != "NULL") {
			
			xFlatNr = LEFT;
			
			if(GUI.Button(RectPC(LEFT, TOP, 0.058f * flatListWidthScale, 0.08f), Texts.Get("flat-nr"), buttonStyle)) {
				
				scrFCB.SortListBy("flatNr");
			}
			LEFT += 0.06f * flatListWidthScale;
		}
		
		if(fD.blockNrName != "NULL" && !scrFCB.IsSortByBlockNames()) {
			
			xBlockNr = LEFT;
			
			if(GUI.Button(RectPC(LEFT, TOP, 0.088f * flatListWidthScale, 0.08f), Texts.Get("block-nr"), buttonStyle)) {
				
				scrFCB.SortListBy("blockNr");
			}
			LEFT += 0.09f * flatListWidthScale;
		}
		
		if(fD.floorNrName != "NULL") {
			
			xFloor = LEFT;
			
			if(GUI.Button(RectPC(LEFT, TOP, 0.058f * flatListWidthScale, 0.08f), Texts.Get("flat-floor"), buttonStyle)) {
				
				scrFCB.SortListBy("floor");
			}
			LEFT += 0.06f * flatListWidthScale;
		}
		
		if(fD.surfaceName != "NULL") {
			
			xSurf = LEFT;
			
			if(GUI.Button(RectPC(LEFT, TOP, 0.098f * flatListWidthScale, 0.08f), Texts.Get("flat-surf"), buttonStyle)) {
				
				scrFCB.SortListBy("surface");
			}
			LEFT += 0.1f * flatListWidthScale;
		}
		
		if(fD.descriptionName != "NULL") {
			
			xDesc = LEFT;
			
			if(GUI.Button(RectPC(LEFT, TOP, 0.288f * flatListWidthScale, 0.08f), Texts.Get("flat-desc"), buttonStyle)) {
				
				scrFCB.SortListBy("description");
			}
			LEFT += 0.29f * flatListWidthScale;
		}
		
		if(fD.priceM2Name != "NULL") {
			
			xPrM2 = LEFT;
			
			if(GUI.Button(RectPC(LEFT, TOP, 0.108f * flatListWidthScale, 0.08f), Texts.Get("flat-priceM2"), buttonStyle)) {
				
				scrFCB.SortListBy("priceM2");
			}
			LEFT += 0.11f * flatListWidthScale;
		}
		
		if(fD.priceName != "NULL") {
			
			xPrice = LEFT;
			
			if(GUI.Button(RectPC(LEFT, TOP, 0.128f * flatListWidthScale, 0.08f), Texts.Get("flat-price"), buttonStyle)) {
				
				scrFCB.SortListBy("price");
			}
			LEFT += 0.13f * flatListWidthScale;
		}
		
		if(fD.statusName != "NULL") {
			
			xStatus = LEFT;
			
			if(GUI.Button(RectPC(LEFT, TOP, 0.108f * flatListWidthScale, 0.08f), Texts.Get("flat-status"), buttonStyle)) {
				
				scrFCB.SortListBy("status");
			}
			LEFT += 0.11f * flatListWidthScale;
		}
		
		
		
		//scroll
		TOP += 0.09f;
		
		// The touch slider's value over the list region is subtracted from the vertical scroll
		// offset before the scroll view reads it.
		flatListScroll.y -= tA.Slider(RectPC(0.0f, TOP, 0.995f, 0.9f - TOP));
		
		// The custom skin applies only to the scroll view's scrollbars. Setting null afterwards
		// restores the default skin for the rows.
		GUI.skin = scrollbarSkin;
			
		//Scrolled area
		flatListScroll = GUI.BeginScrollView(RectPC(0.0f, TOP, 0.995f, 0.9f - TOP), flatListScroll, 
			RectPC(0.0f, 0.0f, 0.0f, 
				( scrFCB.GetFlatListCount(areSoldFlatsVisible) + scrFCB.GetBlockListCount() ) * 0.088f) );		
			
		GUI.skin = null;
					
		//ROW
		//----------------------------
		//draw flat list		
		
		bool bg = true;
		
		LEFT = 0.005f;
		TOP = 0.0f;
		
		if(scrFCB.IsSortByBlockNames()) {
			
			// Grouped mode: each block name gets a heading, then a full pass over the flat list
			// that keeps only flats of that block. j is the index in the full list, so it is what
			// SetFlatActivity receives. Flats whose blockNr matches no block name are not drawn.
			for(int i=0; i<scrFCB.GetBlockListCount(); i++) {	
				
				string name = scrFCB.GetBlockName(i);				
				GUI.Label(RectPC(LEFT, TOP, 0.8f, 0.078f), name, textStyle);
				// A heading advances 0.06, while a flat row advances 0.088.
				TOP += 0.06f;
				
				// Iterates the whole list. Rows hidden from the list are skipped through
				// isVisbleOnList rather than through the count.
				for(int j=0; j<scrFCB.GetFlatListCount(true); j++) {
					
					FlatsControllerBehaviour.FlatSet fS = scrFCB.GetFlatListSet(j);
					
					if(fS.blockNr != name) continue;
					
					if(fS.isVisbleOnList) {
						
						// bg flips only on drawn rows, so the two row textures still alternate
						// when rows are hidden. The shared styles are changed per row.
						if(bg == true) {
							textStyle.normal.background = rowBackground1;
							iconStyle.normal.background = rowBackground1;
						}
						else {
							textStyle.normal.background = rowBackground2;
							iconStyle.normal.background = rowBackground2;
						}				
						
						bg = !bg;
						
						
						//checkbox
						Rect rect = RectPC(LEFT, TOP, 0.058f * flatListWidthScale, 0.078f);
						if(fS.isActive) 
							gC = new GUIContent(toggleOn);
						else 
							gC = new GUIContent(toggleOff);
						// A click flips this flat's activity through the controller, addressed by
						// list index.
						if(GUI.Button(rect, gC, iconStyle))
							scrFCB.SetFlatActivity(j, !fS.isActive);
						
						
						
						if(fD.flatNrName != "NULL")
							GUI.Label(RectPC(xFlatNr, TOP, 0.058f * flatListWidthScale, 0.078f), fS.flatNr, textStyle);
						
						if(fD.floorNrName != "NULL") {
							
							// Two literal floor values, in either capitalization, are shown as
							// localized texts. Any other value is shown as it stands.
							if(fS.floor == "parter" || fS.floor == "Parter")
								gC = new GUIContent(Texts.Get("flat-ground_floor"));
							else if(fS.floor == "poddasze" || fS.floor == "Poddasze")
								gC = new GUIContent(Texts.Get("flat-attic"));
							else
								gC = new GUIContent(fS.floor);
							
							GUI.Label(RectPC(xFloor, TOP, 0.058f * flatListWidthScale, 0.078f), gC, textStyle);
						}
						
						if(fD.surfaceName != "NULL")
							GUI.Label(RectPC(xSurf, TOP, 0.098f * flatListWidthScale, 0.078f), fS.surface, textStyle);
								
						if(fD.descriptionName != "NULL")
							GUI.Label(RectPC(xDesc, TOP, 0.288f * flatListWidthScale, 0.078f), fS.description, textStyle);
												
						if(fD.priceM2Name != "NULL")
							GUI.Label(RectPC(xPrM2, TOP, 0.108f * flatListWidthScale, 0.078f), fS.priceM2, textStyle);
						
						if(fD.priceName != "NULL")
							GUI.Label(RectPC(xPrice, TOP, 0.128f * flatListWidthScale, 0.078f), fS.price, textStyle);
						
						if(fD.statusName != "NULL") {
							
							// Only two exact status values are recognized. Every other value,
							// including an empty one, shows as reserved.
							if(fS.status == "wolne")
								gC = new GUIContent(Texts.Get("flat-available"));
							else if(fS.status == "sprzedane")
								gC = new GUIContent(Texts.Get("flat-sold"));
							else
								gC = new GUIContent(Texts.Get("flat-reserved"));
							
							GUI.Label(RectPC(xStatus,	TOP, 0.108f * flatListWidthScale, 0.078f), gC, textStyle);
						}
						
						TOP += 0.088f;
					}
				}
			}
		}
		else {
		
			// Ungrouped mode: same row layout as above, plus the block number column.
			for(int i=0; i<scrFCB.GetFlatListCount(true); i++) {
				
				FlatsControllerBehaviour.FlatSet fS = scrFCB.GetFlatListSet(i);
				
				if(fS.isVisbleOnList) {
					
					if(bg == true) {
						textStyle.normal.background = rowBackground1;
						iconStyle.normal.background = rowBackground1;
					}
					else {
						textStyle.normal.background = rowBackground2;
						iconStyle.normal.background = rowBackground2;
					}				
					
					bg = !bg;
						
						
					//checkbox
					Rect rect = RectPC(LEFT, TOP, 0.058f * flatListWidthScale, 0.078f);
					if(fS.isActive) 
						gC = new GUIContent(toggleOn);
					else 
						gC = new GUIContent(toggleOff);
					if(GUI.Button(rect, gC, iconStyle))
						scrFCB.SetFlatActivity(i, !fS.isActive);
					
					
					if(fD.flatNrName != "NULL")
						GUI.Label(RectPC(xFlatNr, TOP, 0.058f * flatListWidthScale, 0.078f), fS.flatNr, textStyle);
						
					if(fD.blockNrName != "NULL")
						GUI.Label(RectPC(xBlockNr, TOP, 0.088f * flatListWidthScale, 0.078f), fS.blockNr, textStyle);
						
					if(fD.floorNrName != "NULL") {
						
						if(fS.floor == "parter" || fS.floor == "Parter")
							gC = new GUIContent(Texts.Get("flat-ground_floor"));
						else if(fS.floor == "poddasze" || fS.floor == "Poddasze")
							gC = new GUIContent(Texts.Get("flat-attic"));
						else
							gC = new GUIContent(fS.floor);
						
						GUI.Label(RectPC(xFloor, TOP, 0.058f * flatListWidthScale, 0.078f), gC, textStyle);
					}
					
					if(fD.surfaceName != "NULL")
						GUI.Label(RectPC(xSurf, TOP, 0.098f * flatListWidthScale, 0.078f), fS.surface, textStyle);
							
					if(fD.descriptionName != "NULL")
						GUI.Label(RectPC(xDesc, TOP, 0.288f * flatListWidthScale, 0.078f), fS.description, textStyle);
											
					if(fD.priceM2Name != "NULL")
						GUI.Label(RectPC(xPrM2, TOP, 0.108f * flatListWidthScale, 0.078f), fS.priceM2, textStyle);
					
					if(fD.priceName != "NULL")
						GUI.Label(RectPC(xPrice, TOP, 0.128f * flatListWidthScale, 0.078f), fS.price, textStyle);
					
					if(fD.statusName != "NULL") {
						
						if(fS.status == "wolne")
							gC = new GUIContent(Texts.Get("flat-available"));
						else if(fS.status == "sprzedane")
							gC = new GUIContent(Texts.Get("flat-sold"));
						else
							gC = new GUIContent(Texts.Get("flat-reserved"));
						
						GUI.Label(RectPC(xStatus,	TOP, 0.108f * flatListWidthScale, 0.078f), gC, textStyle);
					}
					
					TOP += 0.088f;
				}
			}
		}
															
		GUI.EndScrollView();
		
		
		LEFT = 0.005f;
		TOP = 0.91f;
		
		// The label follows the local areAllFlatsActive flag, not the flats' own state, so
		// toggling single rows does not change it.
		if(areAllFlatsActive) {
			
			if(GUI.Button(RectPC(LEFT, TOP, 0.248f, 0.08f), Texts.Get("flats-uncheck"), buttonStyle)) {
				
				areAllFlatsActive = false;
				scrFCB.SetAllFlatsInactive();
			}
		}
		else {
			if(GUI.Button(RectPC(LEFT, TOP, 0.248f, 0.08f), Texts.Get("flats-check"), buttonStyle)) {
				areAllFlatsActive = true;
				scrFCB.SetAllFlatsActive();
			}
		}
		
		LEFT += 0.25f;
		
		//hide all flat labels
		DisplayControllerBehaviour scrDCB = DisplayControllerBehaviour.Instance();
		
		// Both branches make the same SetDisplayActivity call. Only the label differs, chosen from
		// whether the FlatsStatus display is active.
		if(scrDCB.IsDisplayActive(DisplayType.FlatsStatus)) {			
			
			if(GUI.Button(RectPC(LEFT, TOP, 0.248f, 0.08f), Texts.Get("flats-hide_checked"), buttonStyle)) {				
				scrDCB.SetDisplayActivity(DisplayType.FlatsStatus);				
			}
		}
		else {
			if(GUI.Button(RectPC(LEFT, TOP, 0.248f, 0.08f), Texts.Get("flats-show_checked"), buttonStyle)) {				
				scrDCB.SetDisplayActivity(DisplayType.FlatsStatus);
			}		
		}
		
		
		
		LEFT += 0.25f;
		
		// Updates the controller's list and the local flag together. That flag also sets the
		// scroll content height on the next draw.
		if(areSoldFlatsVisible) {
			
			if(GUI.Button(RectPC(LEFT, TOP, 0.248f, 0.08f), Texts.Get("flats-hide_sold"), buttonStyle)) {
				
				scrFCB.HideSoldFlatsOnList();
				areSoldFlatsVisible = false;
			}
		}
		else {
			if(GUI.Button(RectPC(LEFT, TOP, 0.248f, 0.08f), Texts.Get("flats-show_sold"), buttonStyle)) {
				
				scrFCB.ShowSoldFlatsOnList();
				areSoldFlatsVisible = true;
			}
		}
		
	}
	
	private void SetFlatListArea(Rect rect) {
	
		flatListArea = rect;
	}
	
	/// <summary>
	/// Converts fractions of the stored area into pixels. With area (100, 50, 800, 600),
	/// RectPC(0.005, 0.01, 0.058, 0.08) gives left 104, top 56, width 46.4, height 48.
	/// </summary>
	private Rect RectPC(float leftPC, float topPC, float widthPC, float heightPC) {
	
		float left = flatListArea.x + leftPC * flatListArea.width;
		float top = flatListArea.y + topPC * flatListArea.height;
		float width = widthPC * flatListArea.width;
		float height = heightPC * flatListArea.height;
			
		return new Rect(left, top, width, height);		
	}
}
