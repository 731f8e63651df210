/*
 * Draws the app's whole immediate-mode interface from one MonoBehaviour: the investment picker
 * with its welcome and logo screens, the investment loading screen, the in-scene main menu and its
 * tabs, the flat info panel, the zoomable flat sketch, the animation path controls and small
 * loading spinners. Public Show/Hide methods and the menu button event only set private draw
 * flags. OnGUI reads those flags on every pass and picks what to draw through two independent
 * priority chains. Layout uses a shared cursor (xPos, yPos) and a scratch rect, sized through
 * RectSc against a 1280x800 design space with pixel caps. Several GUIStyles are shared, changed
 * for a moment while drawing, then set back.
 */
using UnityEngine;

public class GuiBehaviour : MonoBehaviour {

	/// <summary>
	/// Sizes in the sq, rc, toggle, menuHeader, subMenu and flatInfo groups are heights or sides in
	/// the 1280x800 design space, which RectSc scales to the screen. Each "Max" partner caps the
	/// result in real pixels. For example, sqButtonSize 52 would become 104 px on a 1600-high
	/// screen but is capped at sqButtonMaxSize 80. DrawMainMenu lowers sqButtonMaxSize, and
	/// possibly sqButtonSize, at run time when the tab row overflows.
	/// </summary>
	public float sqButtonSize = 52;
	public float sqButtonMaxSize = 80;
	public float toggleSize = 20;
	public float toggleMaxSize = 40;
	public float menuHeaderHeight = 100.0f;
	public float menuHeaderMaxHeight = 100.0f;
	public float rcButtonHeight = 120.0f;
	public float rcButtonMaxHeight = 240.0f;
	public float subMenuElementsHeight = 100.0f;
	public float subMenuElementsMaxHeight = 100.0f;
	public float flatInfoElementsHeight = 100.0f;
	public float flatInfoElementsMaxHeight = 150.0f;
	/// <summary>
	/// Unscaled pixel gap used between elements and at the screen edges throughout the layout code.
	/// </summary>
	public float padding = 20.0f;
	
	public MainControllerBehaviour mainController;
	public CameraControllerBehaviour mainCamera;
	/// <summary>
	/// Start subscribes ShowMainMenu to its ShowMenuEvent, so this reference must be assigned
	/// before Start runs.
	/// </summary>
	public ButtonBehaviour menuButton;
	
	public Font font;
	
	public Color textColor;
	public Color textColorHover;
	public Color textColorDisabled;
	public Color headerColor;
	public Color highlightColor;
	public Color loadingColor;
	public Color welcomeTextColor;
	
	public Texture2D loadingBackground;
	public Texture2D loadingBorder;
	public Texture2D investmentNameBackground;
	public Texture2D menuBackground;
	public Texture2D interspace;
	public Texture2D buttonBorder;
	public Texture2D sketchBackground;
	
	/// <summary>
	/// Index 0 is drawn for a disabled entry and index 1 for an enabled one (toggle value 1).
	/// </summary>
	public Texture2D[] investmentToggle;
	public Texture2D saveIcon;
	public Texture2D addDevIcon;
	public Texture2D viewsIcon;
	public Texture2D[] viewsSubIcons;
	public Texture2D daytimeIcon;
	public Texture2D[] daytimeSubIcons;
	public Texture2D flatListIcon;
	public Texture2D displayIcon;
	public Texture2D[] displaySubIcons;
	public Texture2D contactIcon;
	public Texture2D contactSmallIcon;
	public Texture2D infoIcon;
	public Texture2D settingsIcon;
	public Texture2D settingsSmallIcon;
	public Texture2D exitIcon;
	public Texture2D exitSmallIcon;
	public Texture2D backIcon;
	
	public Texture2D[] animationPathIcons;
	/// <summary>
	/// Start reads elements 0, 1 and 2 as track, thumb and hovered thumb, so the array needs at
	/// least three entries.
	/// </summary>
	public Texture2D[] animationPathSlider;
	
	public Texture2D flatStatusFree;
	public Texture2D flatStatusSold;
	public Texture2D flatStatusReserved;

	public Texture2D[] sketchIcons;
	
	/// <summary>
	/// Elements 0 and 1 are the left and right scroll arrows of the picker strips.
	/// </summary>
	public Texture2D[] investmentsScreenIcons;
	public GUISkin noScrollbarsSkin;
	
	/// <summary>
	/// Init shows the welcome screen first and then, like PickFromAll, lets the user switch
	/// investments on and off. PickFromSelected picks among enabled ones. PickFromOne shows a logo
	/// screen, then a two-row grid with no developer strip.
	/// </summary>
	public enum InvestmentMenuMode {
		Init,
		PickFromAll,
		PickFromSelected,
		PickFromOne
	}
	
	public enum Submenu {
		Views,
		Daytimes,
		FlatList,
		Display,
		Quality,
		Contact,
		Info,
		Settings,
		Exit
	}
	
	private Submenu submenu = Submenu.Views;
	
	/// <summary>
	/// Kept after the picker closes; the Settings tab reads it to hide the investment-selection
	/// button in PickFromOne mode.
	/// </summary>
	private InvestmentMenuMode investmentMenuMode = InvestmentMenuMode.Init;
	
	private bool drawMainMenu = false;
	
	private bool drawInvestmentMenu = false;
	
	private bool drawInvestmentLoadingScreen = false;
	
	/// <summary>
	/// Scratch rectangle reused by nearly every draw step. Each method overwrites it before use,
	/// and the main menu relies on it still holding the header rect when a tab case starts.
	/// </summary>
	private Rect rect;
	
	private GUIStyle loadingBackgroundStyle;
	
	private GUIStyle investmentNameStyle;
	
	private GUIStyle menuBackgroundStyle;
	
	private GUIStyle sqButtonStyle;
	
	private GUIStyle rcButtonStyle;
	
	private GUIStyle brButtonStyle;
	
	private GUIStyle hText;
	
	private GUIStyle nText;
	
	private GUIStyle lText;
	
	private GUIStyle simpleBorder;
	
	private GUIStyle animPathSlider;
	private GUIStyle animPathThumb;
	
	private GUIStyle flatStatusBackground;
	
	private GUIStyle sketchBackgroundStyle;
	
	/// <summary>
	/// Layout cursor shared by all draw methods; each one sets it at its start.
	/// </summary>
	private float xPos, yPos;
	
	private Texture icon;
	
	private float subMenusHeight;
	private float iconHeight;
	
	/// <summary>
	/// Index of the developer whose investments fill the second strip.
	/// </summary>
	private int subMenuNr1;
	/// <summary>
	/// Running x of the next item inside the developer and investment scroll views; reset to zero
	/// at the start of each layout pass.
	/// </summary>
	private float subMenuPos1;
	private float subMenuPos2;
	/// <summary>
	/// Content widths of the two scroll views. They are computed after each strip's loop, so a
	/// pass's BeginScrollView uses the width measured in the previous pass.
	/// </summary>
	private float scrollViewRW1;
	private float scrollViewRW2;
	
	private Vector2 scroll1 = Vector2.zero;
	private Vector2 scroll2 = Vector2.zero;
	
	private Rect toggleRect;
	/// <summary>
	/// 1 means enabled; any other value draws the disabled toggle.
	/// </summary>
	private int toggleValue;
	
	/// <summary>
	/// Set when an investment is unchecked in Init or PickFromAll. When the selection is saved from
	/// PickFromAll, the asset cache is cleaned only if this is true.
	/// </summary>
	private bool clearUncheckedInvestmentsData = false;
	
	private bool drawWelcomeScreen = false;
	
	private bool drawLogoScreen = false;
	/// <summary>
	/// Seconds the logo screen has been visible; Update advances it only while drawLogoScreen is
	/// true.
	/// </summary>
	private float logoCounter;
	private Texture logoIcon;
	
	private Texture loadingScreen;
	/// <summary>
	/// Whether the chosen investment's bundle version is already cached. It selects between the
	/// cache wording and the download wording on the loading screen.
	/// </summary>
	private bool isInvestCached;
	private string investSize = string.Empty;
	private bool drawSimpleLoadingScreen;
	/// <summary>
	/// Font sizes fitted once in ShowInvestmentLoadingScreen(int, int) and reapplied on each pass.
	/// DrawFlatInfo also writes infoFontSize, using it as a temporary minimum.
	/// </summary>
	private int infoFontSize = 15;
	/// <summary>
	/// Percent shown on the loading screen. Below 50 it is read from the scene download; from 50 on
	/// it comes from the daytimes controller.
	/// </summary>
	private int loadingProgress = 0;
	private int progressFontSize = 15;
	
	private bool drawFadeScreen = false;
	
	private bool drawFlatInfo = false;
	private bool useExternalSketch = false;
	private bool isSketchAvailable = false;
	private FlatInfoPosition flatInfoPosition = FlatInfoPosition.Right;
	/// <summary>
	/// FlatInfo component of the clicked collider; null while no panel is open.
	/// </summary>
	private FlatInfo flatInfo = null;
	/// <summary>
	/// Texts are prepared once in ShowFlatInfo so DrawFlatInfo only lays them out. flatInfoL holds
	/// the labels and flatInfoR the matching values, one per line.
	/// </summary>
	private string flatHeader = string.Empty,
	               flatDescription = string.Empty,
	               flatStatus = string.Empty,
	               flatInfoL = string.Empty,
	               flatInfoR = string.Empty;
	private string externalSketchUrl = string.Empty;
	/// <summary>
	/// Row height of the flat panel or of the sketch buttons, recomputed at the start of each draw
	/// through GetRectScHeight.
	/// </summary>
	private float elementsRealHeight;
	
	private bool drawSketch = false;
	private Texture2D flatSketch;
	/// <summary>
	/// sketchWidth and sketchHeight are the current zoomed size. The base pair is the size fitted
	/// to the screen in SetSketch, and sketchScale multiplies it.
	/// </summary>
	private float sketchWidth, sketchHeight;
	private float baseSketchWidth, baseSketchHeight;
	private float sketchScale;
	/// <summary>
	/// Pan offsets accumulated from drags and added to the centred sketch position.
	/// </summary>
	private float sketchOffsetX, sketchOffsetY;
	private TouchArea tA;
	private float offsetX, offsetY;
	private Vector2 offset;
	
	public Texture2D loadingIcon;
	/// <summary>
	/// Seconds into the spinner's two-second turn; advanced in Update and wrapped in
	/// DrawLoadingIcon.
	/// </summary>
	private float loadingIconCounter;
	private GUIStyle loadingIconStyle;
	
	private static GuiBehaviour instance = null;
	/// <summary>
	/// Returns the instance set in Awake. It is null before any Awake, and if more than one exists,
	/// the last to wake wins.
	/// </summary>
	public static GuiBehaviour Instance()
	{
		return instance;
	}
	private void Awake()
	{
		instance = this;
	}
	
	/// <summary>
	/// Builds every GUIStyle here because they reference the inspector-assigned textures, colours
	/// and font. It also hooks the menu button and creates the two touch sliders for the picker
	/// strips.
	/// </summary>
	private void Start()
	{
		menuButton.ShowMenuEvent += ShowMainMenu;
		
		#region DEFINE STYLES
		{
			loadingBackgroundStyle = new GUIStyle();
			loadingBackgroundStyle.normal.background = loadingBackground;
			loadingBackgroundStyle.alignment = TextAnchor.MiddleCenter;
			loadingBackgroundStyle.imagePosition = ImagePosition.ImageOnly;
			
			investmentNameStyle = new GUIStyle();
			investmentNameStyle.normal.textColor = highlightColor;
			investmentNameStyle.normal.background = investmentNameBackground;
			investmentNameStyle.font = font;
			investmentNameStyle.fontSize = 16;
			investmentNameStyle.alignment = TextAnchor.MiddleCenter;
			investmentNameStyle.imagePosition = ImagePosition.TextOnly;
			investmentNameStyle.padding = new RectOffset(5, 5, 5, 5);
			
			menuBackgroundStyle = new GUIStyle();
			menuBackgroundStyle.normal.background = menuBackground;
			menuBackgroundStyle.alignment = TextAnchor.MiddleCenter;
			menuBackgroundStyle.imagePosition = ImagePosition.ImageOnly;
			
			// Has no background by default; DrawSketch gives it one for a moment and puts null
			// back.
			sqButtonStyle = new GUIStyle();
			sqButtonStyle.alignment = TextAnchor.MiddleCenter;
			sqButtonStyle.imagePosition = ImagePosition.ImageOnly;
			
			rcButtonStyle = new GUIStyle();
			rcButtonStyle.normal.textColor = textColor;
			rcButtonStyle.font = font;
			// The 16-point sizes are only starting values; most draw calls refit fontSize through
			// the MyFuncs helpers on every pass.
			rcButtonStyle.fontSize = 16;
			rcButtonStyle.alignment = TextAnchor.MiddleLeft;
			rcButtonStyle.imagePosition = ImagePosition.ImageLeft;
			rcButtonStyle.padding = new RectOffset(5, 5, 5, 5);
			
			brButtonStyle = new GUIStyle();
			brButtonStyle.normal.background = buttonBorder;
			brButtonStyle.normal.textColor = textColor;
			brButtonStyle.font = font;
			brButtonStyle.fontSize = 16;
			brButtonStyle.alignment = TextAnchor.MiddleLeft;
			brButtonStyle.imagePosition = ImagePosition.TextOnly;
			brButtonStyle.padding = new RectOffset(5, 5, 5, 5);
			brButtonStyle.border = new RectOffset(2, 2, 2, 2);
			
			hText = new GUIStyle();
			hText.normal.textColor = headerColor;
			hText.font = font;
			hText.fontSize = 16;
			hText.fontStyle = FontStyle.Bold;
			hText.imagePosition = ImagePosition.TextOnly;
			hText.alignment = TextAnchor.MiddleLeft;
			hText.wordWrap = true;
			hText.padding = new RectOffset(5, 5, 5, 5);
			
			nText = new GUIStyle();
			nText.normal.textColor = textColor;
			nText.font = font;
			nText.fontSize = 12;
			nText.imagePosition = ImagePosition.TextOnly;
			nText.alignment = TextAnchor.UpperLeft;
			nText.padding = new RectOffset(5, 5, 5, 5);
			
			lText = new GUIStyle();
			lText.normal.textColor = loadingColor;
			lText.font = font;
			lText.fontSize = 16;
			lText.imagePosition = ImagePosition.TextOnly;
			lText.alignment = TextAnchor.MiddleLeft;
			lText.padding = new RectOffset(2, 2, 2, 2);
			
			// Shared by DrawSimpleBorder, DrawSimpleBackground and DrawInterspace; each replaces
			// its background before drawing.
			simpleBorder = new GUIStyle();
			
			submenu = Submenu.Views;
			
			animPathSlider = new GUIStyle();
			animPathSlider.normal.background = animationPathSlider[0];
			animPathSlider.hover.background = animationPathSlider[0];
			animPathSlider.border = new RectOffset(2, 2, 2, 2);
			animPathSlider.alignment = TextAnchor.MiddleCenter;
			animPathSlider.imagePosition = ImagePosition.ImageOnly;
			
			animPathThumb = new GUIStyle();
			animPathThumb.normal.background = animationPathSlider[1];
			animPathThumb.hover.background = animationPathSlider[2];
			animPathThumb.padding = new RectOffset(0, 40, 0, 0);
			animPathThumb.alignment = TextAnchor.MiddleCenter;
			animPathThumb.imagePosition = ImagePosition.ImageOnly;
			
			// ShowFlatInfo picks its background per flat status and sets it to null for "-".
			flatStatusBackground = new GUIStyle();
			
			sketchBackgroundStyle = new GUIStyle();
			sketchBackgroundStyle.normal.background = sketchBackground;
		}
		#endregion
		
		// These sliders add drag deltas to the x scroll of the developer and investment strips.
		tA1 = new TouchArea(SliderOrientation.Horizontal);
		tA2 = new TouchArea(SliderOrientation.Horizontal);
		
		InitLoadingIcon();
	}
	
	private void Update()
	{
		// The spinner clock runs only while the picker, the investment loading screen or a flat
		// model load is active, which covers every place DrawLoadingIcon is called.
		if(drawInvestmentMenu || drawInvestmentLoadingScreen || (FlatsControllerBehaviour.GetInstance() != null && FlatsControllerBehaviour.GetInstance().IsFlatLoadingNow())) {
			UpdateLoadingIconCounter();
		}
		if(drawLogoScreen) {
			logoCounter += Time.deltaTime;
		}
	}

	/// <summary>
	/// Two separate chains run on each pass, so one of each can be drawn together. Full-screen
	/// states (fade, picker, investment loading) form the first chain and in-scene overlays the
	/// second. Within a chain, earlier flags win: an open sketch hides the flat panel beneath it
	/// until the sketch is closed.
	/// </summary>
	private void OnGUI()
	{
		if(drawFadeScreen) {
			DrawFadeScreen();
		} else if(drawInvestmentMenu) {
			DrawInvestmentMenu();
		} else if(drawInvestmentLoadingScreen) {
			DrawInvestmentLoadingScreen();
		}
		
		if(drawMainMenu) {
			DrawMainMenu();
		} else if(drawSketch) {
			DrawSketch();
		} else if(drawFlatInfo) {
			DrawFlatInfo();
		} else {
			// Path controls and the model-loading bar appear only when no menu, sketch or flat
			// panel is open.
			if(mainCamera.GetViewMode()==ViewMode.PATH) {
				DrawAnimationPathControls();
			}
			if(FlatsControllerBehaviour.GetInstance() != null && FlatsControllerBehaviour.GetInstance().IsFlatLoadingNow()) {
				DrawLoadingFlatInfo();
			}
		}
	}
	
	/// <summary>
	/// Opens the picker in the given mode and resets its scroll state. Init also turns on the
	/// welcome screen and PickFromOne the logo screen; the other modes start with the clear-cache
	/// flag off. PickFromSelected downloads only the selected developers' icons and preselects the
	/// first enabled developer. Every other mode downloads all icons and starts at developer 0.
	/// </summary>
	public void ShowInvestmentMenu(InvestmentMenuMode mode = InvestmentMenuMode.PickFromSelected)
	{
		drawInvestmentMenu = true;
		investmentMenuMode = mode;

		if(mode==InvestmentMenuMode.Init) {
			drawWelcomeScreen = true;
		} else if(mode==InvestmentMenuMode.PickFromOne) {
			drawLogoScreen = true;
		} else {
			clearUncheckedInvestmentsData = false;
		}
		
		switch(investmentMenuMode) {
			case InvestmentMenuMode.PickFromSelected: {
				StartCoroutine(ImagesController.Instance().DownloadIcons());
				subMenuNr1 = XmlDataManager.GetFirstEnabledDeveloper();
				break;
			}
			default: {
				StartCoroutine(ImagesController.Instance().DownloadAllIcons());
				subMenuNr1 = 0;
				break;
			}
		}
		// Clearing positions and widths makes the strips start scrolled to the left, with zero
		// content width until the next pass measures them.
		subMenuPos1 = 0;
		subMenuPos2 = 0;
		scrollViewRW1 = 0;
		scrollViewRW2 = 0;
		scroll1 = Vector2.zero;
		scroll2 = Vector2.zero;
	}

	/// <summary>
	/// Draws the full-screen picker: a header row that depends on the mode, then a developer strip
	/// (skipped in PickFromOne) and an investment strip for the selected developer. Nothing beyond
	/// the background appears until Texts are ready, and the strips wait for the main settings. The
	/// welcome and logo screens replace the picker while their flags are set.
	/// </summary>
	private void DrawInvestmentMenu()
	{
		xPos = 0;
		yPos = 0;
		
		// This skin hides the scroll views' bars; the strips scroll through the arrow zones and
		// touch sliders instead.
		GUI.skin = noScrollbarsSkin;
		rect = new Rect(xPos, yPos, Screen.width, Screen.height);
		GUI.Label(rect, string.Empty, loadingBackgroundStyle);
		
		if(Texts.Ready()) {
			
			if(drawWelcomeScreen) {
				DrawWelcomeScreen();
				return;
			} else if(drawLogoScreen) {
				DrawLogoScreen();
				return;
			}
			
			xPos = padding;
			yPos = padding;
			DrawInterspace(new Rect(xPos, yPos, Screen.width-2*padding, 4), interspace);
			yPos += 4;
			
			switch(investmentMenuMode) {
				case InvestmentMenuMode.PickFromSelected:
				case InvestmentMenuMode.PickFromOne: {
					// The select modes show only the title across the full width; Init and
					// PickFromAll split the row into a title and a save button.
					rect = RectSc(xPos, yPos, 1280-2*padding, menuHeaderHeight, menuHeaderMaxHeight);
					lText = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("pick_invest"), rect.height, lText);
					GUI.Label(rect, Texts.Get("pick_invest"), lText);
					yPos += rect.height;
					break;
				}
				case InvestmentMenuMode.Init:
				case InvestmentMenuMode.PickFromAll: {
					rect = RectSc(xPos, yPos, 960-2*padding, menuHeaderHeight, menuHeaderMaxHeight);
					lText = MyFuncs.CalcFontSize(Texts.Get("pick_invest"), new Vector2(rect.width, rect.height), lText);
					GUI.Label(rect, Texts.Get("pick_invest"), lText);
					xPos += rect.width+padding;
					
					DrawInterspace(new Rect(xPos, yPos, 4, rect.height), interspace);
					xPos += 4+padding;
					
					// The first rect is narrower by the save icon's width and is used only to fit
					// the text size, so the label leaves room for the icon. The second, full-width
					// rect is the button itself.
					rect = RectSc(xPos, yPos, 316-2*padding-saveIcon.width, menuHeaderHeight, menuHeaderMaxHeight);
					GUIContent button = new GUIContent(Texts.Get("save_pick"), saveIcon);
					rcButtonStyle = MyFuncs.CalcFontSize(Texts.Get("save_pick"), new Vector2(rect.width, rect.height), rcButtonStyle);
					rect = RectSc(xPos, yPos, 316-2*padding, menuHeaderHeight, menuHeaderMaxHeight);
					// Saving needs at least one enabled investment; otherwise the button is drawn
					// grey and its click is ignored.
					if(XmlDataManager.IsAtLeastOneInvestmentEnabled()) {
						rcButtonStyle.normal.textColor = highlightColor;
						if(GUI.Button(rect, button, rcButtonStyle)) {
							XmlDataManager.SaveEnables();
							// From Init, saving goes straight on to PickFromSelected. From
							// PickFromAll it closes the picker, frees the icons, cleans the cache
							// if anything was unchecked and gives input back to the camera.
							if(investmentMenuMode==InvestmentMenuMode.Init) {
								ShowInvestmentMenu(InvestmentMenuMode.PickFromSelected);
							} else {
								drawInvestmentMenu = false;
								ImagesController.Instance().ClearAllIcons();
								if(clearUncheckedInvestmentsData)
									Caching.CleanCache ();
								mainCamera.DisableInput(false);
							}
						}
					} else {
						rcButtonStyle.normal.textColor = Color.grey;
						GUI.Button(rect, button, rcButtonStyle);
					}
					// Restores the shared style's colour for the buttons drawn later in this pass.
					rcButtonStyle.normal.textColor = textColor;
					xPos = padding;
					yPos += rect.height;
					break;
				}
			}
			
			DrawInterspace(new Rect(xPos, yPos, Screen.width-2*padding, 4), interspace);
			
			yPos += 4+2*padding;
			// PickFromOne has one strip taking all the remaining height; the other modes split it
			// between two strips. Example with an 800-high screen and padding 20: yPos reaches
			// 20+4+100+4+40 = 168. Two strips then get ceil((800-168-8-140)/2) = 242 each, while
			// PickFromOne gets ceil(800-168-4-60) = 568.
			if(investmentMenuMode==InvestmentMenuMode.PickFromOne) {
				subMenusHeight = Mathf.Ceil( (Screen.height-yPos-1*4-3*padding) );
			} else {
				subMenusHeight = Mathf.Ceil( (Screen.height-yPos-2*4-7*padding)/2 );
			}
			
			if(XmlDataManager.AreMainSettingsReady()) {
				
				// DeveloperScrollView Nr1
				subMenuPos1 = 0;
				subMenuPos2 = 0;
				// Arrow zones at each edge nudge the scroll by one unit per pass while held, and
				// the slider between them adds its drag delta.
				if(investmentMenuMode!=InvestmentMenuMode.PickFromOne) {
					rect = new Rect(xPos, yPos, 40, subMenusHeight);
					GUI.Label(rect, investmentsScreenIcons[0], sqButtonStyle);
					if(RepeatTouchZone(rect)) {
						scroll1.x--;
					}
					rect = new Rect(Screen.width-padding-40, yPos, 40, subMenusHeight);
					GUI.Label(rect, investmentsScreenIcons[1], sqButtonStyle);
					if(RepeatTouchZone(rect)) {
						scroll1.x++;
					}
					rect = new Rect(xPos+2*padding+40, yPos, Screen.width-40*2-6*padding, subMenusHeight);
					scroll1.x += tA1.Slider(rect);
					scroll1 = GUI.BeginScrollView(rect, scroll1, new Rect(0, 0, scrollViewRW1, rect.height-padding));
					for(var i=0; i<XmlDataManager.GetDevelopersDataCount(); i++) {
						// PickFromSelected lists only active developers; the other modes list
						// every developer.
						if(investmentMenuMode!=InvestmentMenuMode.PickFromSelected || (investmentMenuMode==InvestmentMenuMode.PickFromSelected && XmlDataManager.IsDeveloperActive(i))) {
							icon = ImagesController.Instance().GetDeveloperLogo(i);
							// A logo still missing takes a square slot with a spinner, so the
							// later items keep their positions once it arrives.
							if(icon == null) {
								rect = new Rect(subMenuPos1, 0, subMenusHeight, subMenusHeight);
								DrawLoadingIcon(rect);
								subMenuPos1 += subMenusHeight+padding;
							} else {
								if(investmentMenuMode==InvestmentMenuMode.PickFromSelected) {
									iconHeight = subMenusHeight;
									// Logos more than twice as wide as they are tall are scaled by
									// width, capped at 1.5 strip heights; the others are scaled by
									// height. Example at width 1280 with a 242 strip: a 400x100
									// logo gives width 400 > 363, so it becomes 363x90.75. It is
									// then moved down by floor((242-90.75)/2) = 75 to centre it.
									if(icon.width > icon.height && (float)icon.width/(float)icon.height>2.0f) {
										rect = RectSc(subMenuPos1, 0, icon.width, icon.height, subMenusHeight*1.5f, ScaleDimensions.OnlyX);
									} else {
										rect = RectSc(subMenuPos1, 0, icon.width, icon.height, iconHeight, ScaleDimensions.OnlyY);
									}
								} else {
									iconHeight = subMenusHeight-padding;
									if(icon.width > icon.height && (float)icon.width/(float)icon.height>2.0f) {
										rect = RectSc(subMenuPos1, padding, icon.width, icon.height, subMenusHeight*1.5f, ScaleDimensions.OnlyX);
									} else {
										rect = RectSc(subMenuPos1, padding, icon.width, icon.height, iconHeight, ScaleDimensions.OnlyY);
									}
								}
								// Logos shorter than the icon height are centred vertically within
								// it.
								if(rect.height<iconHeight) {
									rect.y += Mathf.Floor((iconHeight-rect.height)/2);
								}
								var buttonIcon = new GUIContent(icon);
								// Tapping a logo selects that developer for the second strip; the
								// selected one gets a border.
								if(GUI.Button(rect, buttonIcon, sqButtonStyle)) {
									subMenuNr1 = i;
								}
								if(subMenuNr1==i) {
									DrawSimpleBorder(rect, loadingBorder, 4);
								}
								// An invisible full-height button over the column lets a tap
								// anywhere in it select the developer.
								if(investmentMenuMode==InvestmentMenuMode.PickFromSelected) {
									rect.y = 0;
									rect.height = subMenusHeight;
									buttonIcon = new GUIContent();
									if(GUI.Button(rect, buttonIcon, rcButtonStyle)) {
										subMenuNr1 = i;
									}
									subMenuPos1 += rect.width+padding;
								} else {
									// In the other modes a toggle just outside the logo's
									// upper-right corner shows the developer's enabled state but
									// does not edit it. That state changes only through the
									// investment toggles below.
									toggleValue = XmlDataManager.GetDeveloperEnabledValue(i);
									toggleRect = rect;
									toggleRect = RectSc(toggleRect.x+toggleRect.width+padding, toggleRect.y-padding, toggleSize, toggleSize, toggleMaxSize, ScaleDimensions.OnlyY);
									toggleRect.x -= toggleRect.width;
									if(toggleValue==1) {
										GUI.Label(toggleRect, investmentToggle[1], sqButtonStyle);
									} else {
										GUI.Label(toggleRect, investmentToggle[0], sqButtonStyle);
									}
									subMenuPos1 += rect.width+2*padding;
								}
							}
						}
					}
					// The extra tile after the logos switches to Init mode with the welcome screen
					// suppressed, so more developers and investments can be enabled.
					if(investmentMenuMode==InvestmentMenuMode.PickFromSelected) {
						rect = new Rect(subMenuPos1, 0, subMenusHeight, subMenusHeight);
						if(GUI.Button(rect, string.Empty, sqButtonStyle)) {
							StartCoroutine(ImagesController.Instance().DownloadRemainingIcons());
							ShowInvestmentMenu(InvestmentMenuMode.Init);
							drawWelcomeScreen = false;
						}
						DrawSimpleBorder(rect, loadingBorder, 4);
						GUI.Label(new Rect(rect.x+subMenusHeight/3, subMenusHeight/3, subMenusHeight/3, subMenusHeight/3), addDevIcon, sqButtonStyle);
						subMenuPos1 += rect.width;
						// In PickFromSelected the add tile ends the row. Otherwise the gap after
						// the last logo is trimmed by one padding.
						scrollViewRW1 = subMenuPos1;
					} else {
						scrollViewRW1 = subMenuPos1-padding;
					}
					GUI.EndScrollView();
					
					yPos += subMenusHeight+2*padding;
					DrawInterspace(new Rect(xPos, yPos, Screen.width-2*padding, 4), interspace);
					yPos += 4+2*padding;
				}
				
				// InvestmentsScrollView Nr1
				rect = new Rect(xPos, yPos, 40, subMenusHeight);
				GUI.Label(rect, investmentsScreenIcons[0], sqButtonStyle);
				if(RepeatTouchZone(rect)) {
					scroll2.x--;
				}
				rect = new Rect(Screen.width-padding-40, yPos, 40, subMenusHeight);
				GUI.Label(rect, investmentsScreenIcons[1], sqButtonStyle);
				if(RepeatTouchZone(rect)) {
					scroll2.x++;
				}
				rect = new Rect(xPos+2*padding+40, yPos, Screen.width-40*2-6*padding, subMenusHeight);
				scroll2.x += tA2.Slider(rect);
				scroll2 = GUI.BeginScrollView(rect, scroll2, new Rect(0, 0, scrollViewRW2, rect.height-padding));
				// Investment strip for the selected developer, filtered to active investments in
				// PickFromSelected.
				for(var ii=0; ii<XmlDataManager.GetMainSettingsCount(subMenuNr1); ii++) {
					if(investmentMenuMode!=InvestmentMenuMode.PickFromSelected || (investmentMenuMode==InvestmentMenuMode.PickFromSelected && XmlDataManager.IsInvestmentActive(subMenuNr1, ii))) {
						icon = ImagesController.Instance().GetInvestIcon(subMenuNr1, ii);
						// Placeholders for missing icons appear only in PickFromSelected. In the
						// other modes an unloaded investment takes no space until its icon
						// arrives.
						if(icon==null) {
							if(investmentMenuMode==InvestmentMenuMode.PickFromSelected) {
								rect = new Rect(subMenuPos2, 0, subMenusHeight, subMenusHeight);
								DrawLoadingIcon(rect);
								subMenuPos2 += subMenusHeight+padding;
							}
						} else {
							if(investmentMenuMode==InvestmentMenuMode.PickFromSelected) {
								rect = RectSc(subMenuPos2, 0, icon.width, icon.height, subMenusHeight, ScaleDimensions.OnlyY);
							} else if(investmentMenuMode==InvestmentMenuMode.PickFromOne) {
								// PickFromOne lays icons out in two half-height rows. Even indices
								// go on the top row, odd indices one row height plus padding
								// lower, and x advances only after odd indices. For example, items
								// 0 and 1 share column 0 and item 2 starts column 1.
								rect = RectSc(subMenuPos2, 0, icon.width, icon.height, (subMenusHeight-padding)/2, ScaleDimensions.OnlyY);
								rect.y += (rect.height+padding)*(ii%2);
							} else {
								rect = RectSc(subMenuPos2, padding, icon.width, icon.height, subMenusHeight-padding, ScaleDimensions.OnlyY);
							}
							var buttonIcon = new GUIContent(icon);
							GUI.Label(rect, buttonIcon, sqButtonStyle);
							if(investmentMenuMode==InvestmentMenuMode.PickFromSelected || investmentMenuMode==InvestmentMenuMode.PickFromOne) {
								// An investment needing a newer app version shows an update notice
								// and no button, so it cannot be selected.
								if(XmlDataManager.GetInvestmentAppVersion(subMenuNr1, ii) <= mainController.GetAppVersion()) {
									buttonIcon = new GUIContent(XmlDataManager.GetInvestmentName(subMenuNr1, ii));
									if(investmentMenuMode==InvestmentMenuMode.PickFromOne) {
										investmentNameStyle = MyFuncs.CalcFontSize(buttonIcon, new Vector2(rect.width, rect.height*0.26f), investmentNameStyle);
										GUI.Label(new Rect(rect.x, rect.y+rect.height*0.7f, rect.width, rect.height*0.3f), buttonIcon, investmentNameStyle);
									} else {
										investmentNameStyle = MyFuncs.CalcFontSize(buttonIcon, new Vector2(rect.width, rect.height*0.33f), investmentNameStyle);
										GUI.Label(new Rect(rect.x, rect.y+rect.height*0.65f, rect.width, rect.height*0.35f), buttonIcon, investmentNameStyle);
									}
									buttonIcon = new GUIContent();
									// Selecting an investment replaces the picker with its loading
									// screen, drops the icons and starts the downloads of the
									// loading image and the scene.
									if(GUI.Button(rect, buttonIcon, rcButtonStyle)) {
										drawInvestmentMenu = false;
										ShowInvestmentLoadingScreen(subMenuNr1, ii);
										ImagesController.Instance().ClearAllIcons();
										StartCoroutine(ImagesController.Instance().DownloadLoadingScreen(subMenuNr1, ii));
										StartCoroutine(mainController.DownloadScene(subMenuNr1, ii));
									}
								} else {
									// Word wrap is switched on only for this label and reset
									// afterwards, so the name labels stay on one line.
									investmentNameStyle = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("do_update"), rect.height/4, investmentNameStyle);
									investmentNameStyle.wordWrap = true;
									GUI.Label(rect, Texts.Get("do_update"), investmentNameStyle);
									investmentNameStyle.wordWrap = false;
								}
								if(investmentMenuMode!=InvestmentMenuMode.PickFromOne || ii%2!=0) {
									subMenuPos2 += rect.width+padding;
								}
							} else {
								// In Init and PickFromAll, tapping an investment flips its enabled
								// flag.
								buttonIcon = new GUIContent(XmlDataManager.GetInvestmentName(subMenuNr1, ii));
								investmentNameStyle = MyFuncs.CalcFontSize(buttonIcon, new Vector2(rect.width, rect.height/3), investmentNameStyle);
								GUI.Label(new Rect(rect.x, rect.y+rect.height*0.65f, rect.width, rect.height*0.35f), buttonIcon, investmentNameStyle);
								
								toggleValue = XmlDataManager.GetInvestmentEnabledValue(subMenuNr1, ii);
								if(GUI.Button(rect, string.Empty, rcButtonStyle)) {
									// Unchecking marks the cache for cleaning, and also disables
									// the developer when none of its investments remains enabled.
									// Checking always enables the developer.
									if(toggleValue==1) {
										XmlDataManager.SetInvestmentEnabled(subMenuNr1, ii, false);
										clearUncheckedInvestmentsData = true;
										if(!XmlDataManager.IsAtLeastOneDevsInvestEnabled(subMenuNr1)) {
											XmlDataManager.SetDeveloperEnabled(subMenuNr1, false);
										}
									} else {
										XmlDataManager.SetInvestmentEnabled(subMenuNr1, ii, true);
										XmlDataManager.SetDeveloperEnabled(subMenuNr1, true);
									}
								}
								toggleRect = rect;
								toggleRect = RectSc(toggleRect.x+toggleRect.width+padding, toggleRect.y-padding, toggleSize, toggleSize, toggleMaxSize, ScaleDimensions.OnlyY);
								toggleRect.x -= toggleRect.width;
								if(toggleValue==1) {
									GUI.Label(toggleRect, investmentToggle[1], sqButtonStyle);
								} else {
									GUI.Label(toggleRect, investmentToggle[0], sqButtonStyle);
								}
								subMenuPos2 += rect.width+2*padding;
							}
						}
					}
				}
				// With an odd count in PickFromOne, the last item sits alone on the top row and
				// never advances x, so one column is added here. The check uses the full count,
				// not the number of items drawn.
				if(investmentMenuMode==InvestmentMenuMode.PickFromOne && XmlDataManager.GetMainSettingsCount(subMenuNr1)%2==1) {
					subMenuPos2 += rect.width+padding;
				}
				// Stored for the next pass's BeginScrollView, with the trailing padding removed.
				scrollViewRW2 = subMenuPos2-padding;
				GUI.EndScrollView();
				
				yPos += subMenusHeight+2*padding;
				DrawInterspace(new Rect(xPos, yPos, Screen.width-2*padding, 4), interspace);
				yPos +=  4+padding;
			}
		}
	}

	/// <summary>
	/// Welcome screen drawn over the picker in Init mode until its button is pressed; the normal
	/// Init picker appears after that.
	/// </summary>
	private void DrawWelcomeScreen()
	{
		xPos = padding;
		yPos = padding;
		DrawInterspace(new Rect(xPos, yPos, Screen.width-2*padding, 4), interspace);
		yPos += 4;
		
		rect = RectSc(xPos, yPos, 1280-2*padding, menuHeaderHeight, menuHeaderMaxHeight);
		lText = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("welcome-header"), rect.height, lText);
		GUI.Label(rect, Texts.Get("welcome-header"), lText);
		yPos += rect.height;
		DrawInterspace(new Rect(xPos, yPos, Screen.width-2*padding, 4), interspace);
		yPos += 4+padding;
		
		rect = RectSc(xPos, yPos, 1280-2*padding, subMenuElementsHeight, subMenuElementsMaxHeight);
		// The body font size is fitted to the button text at one row height and then reused for
		// the longer info text.
		nText = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("welcome-button"), rect.height, nText);
		
		// The four-argument RectSc caps the scaled height at the given height, so on screens
		// taller than 800 the info area keeps its design size and unscaled width.
		rect = RectSc(xPos, yPos, 1280-2*padding, 800-yPos-2*padding-menuHeaderMaxHeight);
		nText.wordWrap = true;
		nText.normal.textColor = welcomeTextColor;
		GUI.Label(rect, Texts.Get("welcome-info"), nText);
		nText.wordWrap = false;
		nText.normal.textColor = textColor;
		
		// The button is anchored to the bottom edge: its top is placed at the bottom padding, then
		// it is moved up by its own height.
		rect = RectSc(xPos, Screen.height-padding, 400, menuHeaderHeight, menuHeaderMaxHeight);
		rect.y -= rect.height;
		GUIContent button = new GUIContent(Texts.Get("welcome-button"), saveIcon);
		rcButtonStyle = MyFuncs.CalcFontSize(Texts.Get("welcome-button"), new Vector2(rect.width, rect.height), rcButtonStyle);
		rcButtonStyle.normal.textColor = highlightColor;
		if(GUI.Button(rect, button, rcButtonStyle)) {
			drawWelcomeScreen = false;
		}
		rcButtonStyle.normal.textColor = textColor;
	}
	
	/// <summary>
	/// Shows the first developer's logo for just over two seconds in PickFromOne mode before the
	/// picker appears. While the logo is not yet available, only the background shows and the fetch
	/// is retried each pass with the timer held at zero. Once fetched, the logo is kept for later
	/// logo screens.
	/// </summary>
	private void DrawLogoScreen()
	{
		if(logoIcon==null) {
			logoCounter = 0;
			logoIcon = ImagesController.Instance().GetDeveloperLogo(0);
		} else {
			GUI.Label(new Rect(20, 20, Screen.width-40, Screen.height-40), logoIcon, sqButtonStyle);
			if(logoCounter>2.0f) {
				logoCounter = 0;
				drawLogoScreen = false;
			}
		}
	}

	/// <summary>
	/// Shows a loading screen with a caller-supplied image, a loading caption and a spinner, with
	/// no size or progress information.
	/// </summary>
	public void ShowInvestmentLoadingScreen(Texture icon)
	{
		loadingScreen = icon;
		drawSimpleLoadingScreen = true;
		
		// display condition for gui elements
		drawInvestmentLoadingScreen = true;
	}
	/// <summary>
	/// Prepares the detailed loading screen for an investment chosen in the picker. It reads the
	/// investment's size and checks whether its bundle version is cached. It fits the two font
	/// sizes once with sample texts, "99" for the size and "100%" for progress, so they stay steady
	/// as the numbers change. The image is cleared so DrawInvestmentLoadingScreen fetches it.
	/// </summary>
	private void ShowInvestmentLoadingScreen(int devNr, int invNr)
	{
		loadingScreen = null;
		
		var invData = XmlDataManager.GetInvestmentData(devNr, invNr);
		investSize = invData.investmentSize;
		isInvestCached = Caching.IsVersionCached("http://www.obrinor.example/WD/Android/Bundles/"+invData.sceneBundleName, invData.sceneBundleVersion);
		
		rect = new Rect(0, 0, Screen.width-2*padding, 0.24f*Screen.height-padding);
		lText = MyFuncs.CalcFontSize(new GUIContent(Texts.Get("loading-www1")+"99"+Texts.Get("loading-www2")), new Vector2(rect.width, rect.height), lText);
		infoFontSize = lText.fontSize;
		rect = new Rect(0, 0, padding+0.18f*Screen.height, 0.175f*Screen.height);
		lText = MyFuncs.CalcFontSize(new GUIContent("100%"), new Vector2(rect.width, rect.height), lText);
		progressFontSize = lText.fontSize;
		loadingProgress = 0;
		
		drawSimpleLoadingScreen = false;
		
		// display condition for gui elements
		drawInvestmentLoadingScreen = true;
	}
	/// <summary>
	/// Clears only the flag; the image and progress values stay until the next Show call.
	/// </summary>
	public void HideInvestmentLoadingScreen()
	{
		// display condition for gui elements
		drawInvestmentLoadingScreen = false;
	}
	/// <summary>
	/// Draws the investment loading screen over a full background, in either the simple layout or
	/// the detailed one with size text and progress.
	/// </summary>
	private void DrawInvestmentLoadingScreen()
	{
		xPos = yPos = padding;
		
		rect = new Rect(0, 0, Screen.width, Screen.height);
		GUI.Label(rect, string.Empty, loadingBackgroundStyle);
		
		// Until ImagesController has the image, it is requested again on each pass and a large
		// spinner is shown instead.
		if(loadingScreen==null) {
			loadingScreen = ImagesController.Instance().GetLoadingScreen();
			rect = new Rect(xPos, yPos, Screen.width-2*padding, 0.8f*Screen.height);
			DrawLoadingIcon(rect);
		} else {
			// Fills the screen while keeping the aspect ratio and cropping the overflow. The
			// integer product and division choose full width when the resulting height covers the
			// screen. Example on 1280x800: a 1024x768 image gives 1280*768/1024 = 960 ≥ 800, so
			// 1280x960. A 2000x800 image gives 512 < 800, so it is drawn 2000x800.
			if(Screen.width*loadingScreen.height/loadingScreen.width>=Screen.height) {
				rect = new Rect(0, 0, Screen.width, Mathf.Floor( Screen.width*loadingScreen.height/loadingScreen.width ));
			} else {
				rect = new Rect(0, 0, Mathf.Floor( Screen.height*loadingScreen.width/loadingScreen.height ), Screen.height);
			}
			// The shared background style is borrowed for the image and restored straight after,
			// so the other full-screen backgrounds keep the normal texture.
			loadingBackgroundStyle.normal.background = (Texture2D)loadingScreen;
			GUI.Label(rect, string.Empty, loadingBackgroundStyle);
			loadingBackgroundStyle.normal.background = loadingBackground;
		}
		if(drawSimpleLoadingScreen) {
			yPos += 0.75f*Screen.height+padding;
			rect = new Rect(xPos, yPos, Screen.width-(2*padding+0.175f*Screen.height), 0.175f*Screen.height);
			lText = MyFuncs.CalcFontSize(new GUIContent(Texts.Get("loading")), new Vector2(rect.width, rect.height/2), lText);
			GUI.Label(rect, Texts.Get("loading"), lText);
			xPos += Screen.width-(padding+0.175f*Screen.height);
			rect = new Rect(xPos, yPos, Screen.width-xPos-padding, 0.175f*Screen.height);
			DrawLoadingIcon(rect);
		} else {
			// Detailed layout: an info bar across the bottom with the size text, and at the top
			// right a spinner box above a percentage box, all sized as fractions of the screen
			// height.
			yPos = padding+0.76f*Screen.height;
			rect = new Rect(0, yPos, Screen.width, 0.31f*Screen.height-padding);
			GUI.Label(rect, string.Empty, investmentNameStyle);
			rect = new Rect(xPos, yPos, Screen.width-2*padding, 0.24f*Screen.height-padding);
			lText.fontSize = infoFontSize;
			if(isInvestCached) {
				GUI.Label(rect, Texts.Get("loading-cache1")+investSize+Texts.Get("loading-cache2"), lText);
			} else {
				GUI.Label(rect, Texts.Get("loading-www1")+investSize+Texts.Get("loading-www2"), lText);
			}
			xPos = Screen.width-(padding+0.185f*Screen.height);
			yPos = 2*padding;
			rect = new Rect(xPos, yPos, Screen.width-xPos, 0.185f*Screen.height);
			GUI.Label(rect, string.Empty, investmentNameStyle);
			xPos = Screen.width-(padding+0.18f*Screen.height);
			yPos += 0.005f*Screen.height;
			rect = new Rect(xPos, yPos, Screen.width-xPos, 0.175f*Screen.height);
			DrawLoadingIcon(rect);
			yPos += 0.005f*Screen.height+rect.height+padding;
			xPos = Screen.width-(padding+0.185f*Screen.height);
			rect = new Rect(xPos, yPos, Screen.width-xPos, 0.185f*Screen.height);
			GUI.Label(rect, string.Empty, investmentNameStyle);
			lText.fontSize = progressFontSize;
			lText.alignment = TextAnchor.MiddleCenter;
			// Progress comes from the scene download until it reaches 50, then from the daytimes
			// controller. Once 50 is reached, the source does not switch back until
			// ShowInvestmentLoadingScreen resets the value to 0.
			if(loadingProgress<50) {
				loadingProgress = mainController.GetSceneDownloadProgress();
			} else {
				loadingProgress = DaytimesControllerBehaviour.Instance().GetLmsDownloadProgress();
			}
			GUI.Label(rect, loadingProgress+"%", lText);
			lText.alignment = TextAnchor.MiddleLeft;
		}
	}
	
	/// <summary>
	/// Opens the main menu and blocks camera input; Start subscribes it to the menu button's event.
	/// </summary>
	public void ShowMainMenu()
	{
		drawMainMenu = true;
		mainCamera.DisableInput(true);
	}
	private void HideMainMenu()
	{
		drawMainMenu = false;
		mainCamera.DisableInput(false);
	}
	/// <summary>
	/// Main menu: a row of tab buttons, some shown only when their controller reports availability,
	/// then a header line and the selected tab's content below.
	/// </summary>
	private void DrawMainMenu()
	{
		xPos = 0;
		yPos = 0;
		
		rect = new Rect(xPos, yPos, Screen.width, Screen.height);
		GUI.Label(rect, string.Empty, menuBackgroundStyle);
		
		xPos = padding;
		yPos = padding;
		// The selected tab is tinted by setting GUI.color to highlightColor before its button and
		// back to white after it, because GUI.color tints every later control.
		if(submenu==Submenu.Views) {
			GUI.color = highlightColor;
		}
		rect = RectSc(xPos, yPos, sqButtonSize, sqButtonSize, sqButtonMaxSize, ScaleDimensions.OnlyY);
		if(GUI.Button(rect, viewsIcon, sqButtonStyle)) {
			submenu = Submenu.Views;
		}
		if(submenu==Submenu.Views) {
			GUI.color = Color.white;
		}
		
		xPos += padding + rect.width;
		DrawInterspace(new Rect(xPos, yPos, 4, rect.height), interspace);
		xPos += padding + 4;
		
		if(DaytimesControllerBehaviour.Instance().AreDaytimesAvailable()) {
			if(submenu==Submenu.Daytimes) {
				GUI.color = highlightColor;
			}
			rect = RectSc(xPos, yPos, sqButtonSize, sqButtonSize, sqButtonMaxSize, ScaleDimensions.OnlyY);
			if(GUI.Button(rect, daytimeIcon, sqButtonStyle)) {
				submenu = Submenu.Daytimes;
			}
			if(submenu==Submenu.Daytimes) {
				GUI.color = Color.white;
			}
			
			xPos += padding + rect.width;
			DrawInterspace(new Rect(xPos, yPos, 4, rect.height), interspace);
			xPos += padding + 4;
		}
		
		if(FlatListControllerBehaviour.Instance().IsFlatListAvailable()) {
			rect = RectSc(xPos, yPos, sqButtonSize, sqButtonSize, sqButtonMaxSize, ScaleDimensions.OnlyY);
			// The flat list tab is shown when available, but it stays grey and inert until the
			// list is active.
			if(FlatListControllerBehaviour.Instance().IsFlatListActive()) {
				if(submenu==Submenu.FlatList) {
					GUI.color = highlightColor;
				}
				if(GUI.Button(rect, flatListIcon, sqButtonStyle)) {
					submenu = Submenu.FlatList;
				}
				if(submenu==Submenu.FlatList) {
					GUI.color = Color.white;
				}
			} else {
				GUI.color = Color.grey;
				GUI.Button(rect, flatListIcon, sqButtonStyle);
				GUI.color = Color.white;
			}
			
			xPos += padding + rect.width;
			DrawInterspace(new Rect(xPos, yPos, 4, rect.height), interspace);
			xPos += padding + 4;
		}
		
		if(DisplayControllerBehaviour.Instance().IsAnyDisplayAvailable()) {
			if(submenu==Submenu.Display) {
				GUI.color = highlightColor;
			}
			rect = RectSc(xPos, yPos, sqButtonSize, sqButtonSize, sqButtonMaxSize, ScaleDimensions.OnlyY);
			if(GUI.Button(rect, displayIcon, sqButtonStyle)) {
				submenu = Submenu.Display;
			}
			if(submenu==Submenu.Display) {
				GUI.color = Color.white;
			}
			
			xPos += padding + rect.width;
			DrawInterspace(new Rect(xPos, yPos, 4, rect.height), interspace);
			xPos += padding + 4;
		}
		
		if(submenu==Submenu.Contact) {
			GUI.color = highlightColor;
		}
		rect = RectSc(xPos, yPos, sqButtonSize, sqButtonSize, sqButtonMaxSize, ScaleDimensions.OnlyY);
		if(GUI.Button(rect, contactIcon, sqButtonStyle)) {
			submenu = Submenu.Contact;
		}
		if(submenu==Submenu.Contact) {
			GUI.color = Color.white;
		}
			
		xPos += padding + rect.width;
		DrawInterspace(new Rect(xPos, yPos, 4, rect.height), interspace);
		xPos += padding + 4;
		
		if(submenu==Submenu.Info) {
			GUI.color = highlightColor;
		}
		rect = RectSc(xPos, yPos, sqButtonSize, sqButtonSize, sqButtonMaxSize, ScaleDimensions.OnlyY);
		if(GUI.Button(rect, infoIcon, sqButtonStyle)) {
			submenu = Submenu.Info;
		}
		if(submenu==Submenu.Info) {
			GUI.color = Color.white;
		}
		
		xPos += padding + rect.width;
		DrawInterspace(new Rect(xPos, yPos, 4, rect.height), interspace);
		xPos += padding + 4;
		
		if(submenu==Submenu.Settings) {
			GUI.color = highlightColor;
		}
		rect = RectSc(xPos, yPos, sqButtonSize, sqButtonSize, sqButtonMaxSize, ScaleDimensions.OnlyY);
		if(GUI.Button(rect, settingsIcon, sqButtonStyle)) {
			submenu = Submenu.Settings;
		}
		if(submenu==Submenu.Settings) {
			GUI.color = Color.white;
		}
		
		xPos += padding + rect.width;
		DrawInterspace(new Rect(xPos, yPos, 4, rect.height), interspace);
		xPos += padding + 4;
		
		if(submenu==Submenu.Exit) {
			GUI.color = highlightColor;
		}
		rect = RectSc(xPos, yPos, sqButtonSize, sqButtonSize, sqButtonMaxSize, ScaleDimensions.OnlyY);
		if(GUI.Button(rect, exitIcon, sqButtonStyle)) {
			submenu = Submenu.Exit;
		}
		if(submenu==Submenu.Exit) {
			GUI.color = Color.white;
		}
		
		xPos += padding + rect.width;
		DrawInterspace(new Rect(xPos, yPos, 4, rect.height), interspace);
		xPos += padding + 4;
		
		rect = RectSc(xPos, yPos, sqButtonSize, sqButtonSize, sqButtonMaxSize, ScaleDimensions.OnlyY);
		if(GUI.Button(rect, backIcon, sqButtonStyle)) {
			HideMainMenu();
		}
		
		// If the row ran past the screen edge, the button cap shrinks by a ninth of the overflow,
		// rounded up, and the row is laid out smaller on the next pass. This repeats until the row
		// fits, and the change is kept. Example: a row ending at 1300 on a 1280-wide screen gives
		// ceil(20/9) = 3, so sqButtonMaxSize 80 becomes 77.
		xPos += padding + rect.width;
		if(xPos>Screen.width) {
			var diff = (xPos-Screen.width)/9;
			sqButtonMaxSize -= Mathf.Ceil(diff);
			if(sqButtonMaxSize<sqButtonSize) {
				sqButtonSize = sqButtonMaxSize;
			}
		}
		xPos = padding;
		yPos += padding + rect.height;
		DrawInterspace(new Rect(xPos, yPos, Screen.width-2*padding, 4), interspace);
		
		yPos += padding + 4;
		// The header rect is computed before the switch and stays in rect, so each case can draw
		// its title into it first.
		rect = RectSc(xPos, yPos, 1280f-2*padding, menuHeaderHeight, menuHeaderMaxHeight);
		yPos += padding + rect.height;
		DrawInterspace(new Rect(xPos, yPos, Screen.width-2*padding, 4), interspace);
		yPos += padding + 4;
		
		switch(submenu) {
			case Submenu.Views: {
				// Font sizes are refitted on every pass to the current row heights.
				hText = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("views"), rect.height, hText);
				GUI.Label(rect, Texts.Get("views"), hText);
				
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				// The button font is fitted once to one label's text and shared by all four
				// buttons.
				rcButtonStyle = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("view-free"), rect.height, rcButtonStyle);
				// The Views tab is a 2x2 grid of camera modes. Modes the camera controller reports
				// as unavailable are grey and their clicks are ignored.
				if(mainCamera.GetViewMode()==ViewMode.ORBITAL) {
					GUI.color = highlightColor;
				}
				if(GUI.Button(rect, new GUIContent(Texts.Get("view-default"), viewsSubIcons[0]), rcButtonStyle)) {
					mainCamera.SetViewMode(ViewMode.ORBITAL);
				}
				if(mainCamera.GetViewMode()==ViewMode.ORBITAL) {
					GUI.color = Color.white;
				}
				xPos += rect.width;
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				if(CameraControllerBehaviour.Instance().IsFreeViewModeAvailable()) {
					if(mainCamera.GetViewMode()==ViewMode.FREE) {
						GUI.color = highlightColor;
					}
					if(GUI.Button(rect, new GUIContent(Texts.Get("view-free"), viewsSubIcons[1]), rcButtonStyle)) {
						mainCamera.SetViewMode(ViewMode.FREE);
					}
					if(mainCamera.GetViewMode()==ViewMode.FREE) {
						GUI.color = Color.white;
					}
				} else {
					GUI.color = Color.grey;
					GUI.Button(rect, new GUIContent(Texts.Get("view-free"), viewsSubIcons[1]), rcButtonStyle);
					GUI.color = Color.white;
				}
				
				xPos = padding;
				yPos += padding + rect.height;
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				if(CameraControllerBehaviour.Instance().IsFpsViewModeAvailable()) {
					if(mainCamera.GetViewMode()==ViewMode.FPS) {
						GUI.color = highlightColor;
					}
					if(GUI.Button(rect, new GUIContent(Texts.Get("view-fps"), viewsSubIcons[2]), rcButtonStyle)) {
						mainCamera.SetViewMode(ViewMode.FPS);
					}
					if(mainCamera.GetViewMode()==ViewMode.FPS) {
						GUI.color = Color.white;
					}
				} else {
					GUI.color = Color.grey;
					GUI.Button(rect, new GUIContent(Texts.Get("view-fps"), viewsSubIcons[2]), rcButtonStyle);
					GUI.color = Color.white;
				}
				xPos += rect.width;
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				if(CameraControllerBehaviour.Instance().IsAnimationPathAvailable()) {
					if(mainCamera.GetViewMode()==ViewMode.PATH) {
						GUI.color = highlightColor;
					}
					if(GUI.Button(rect, new GUIContent(Texts.Get("view-animation"), viewsSubIcons[3]), rcButtonStyle)) {
						mainCamera.SetViewMode(ViewMode.PATH);
					}
					if(mainCamera.GetViewMode()==ViewMode.PATH) {
						GUI.color = Color.white;
					}
				} else {
					GUI.color = Color.grey;
					GUI.Button(rect, new GUIContent(Texts.Get("view-animation"), viewsSubIcons[3]), rcButtonStyle);
					GUI.color = Color.white;
				}
				break;
			}
			case Submenu.Daytimes: {
				hText = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("daytimes"), rect.height, hText);
				GUI.Label(rect, Texts.Get("daytimes"), hText);
				
				// The Daytimes tab has four fixed slots, 0 to 3. The active one is highlighted and
				// cannot be applied again, and unavailable ones are grey.
				var activeDaytime = DaytimesControllerBehaviour.Instance().GetActiveDaytimeNrByName();
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				rcButtonStyle = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("daytime-3"), rect.height, rcButtonStyle);
				if(DaytimesControllerBehaviour.Instance().IsDaytimeAvailableByName(0)) {
					if(activeDaytime==0) {
						GUI.color = highlightColor;
						GUI.Button(rect, new GUIContent(Texts.Get("daytime-1"), daytimeSubIcons[0]), rcButtonStyle);
						GUI.color = Color.white;
					} else {
						if(GUI.Button(rect, new GUIContent(Texts.Get("daytime-1"), daytimeSubIcons[0]), rcButtonStyle)) {
							DaytimesControllerBehaviour.Instance().ApplyDaytimeSetByName(0);
						}
					}
				} else {
					GUI.color = Color.grey;
					GUI.Button(rect, new GUIContent(Texts.Get("daytime-1"), daytimeSubIcons[0]), rcButtonStyle);
					GUI.color = Color.white;
				}
				xPos += rect.width;
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				if(DaytimesControllerBehaviour.Instance().IsDaytimeAvailableByName(1)) {
					if(activeDaytime==1) {
						GUI.color = highlightColor;
						GUI.Button(rect, new GUIContent(Texts.Get("daytime-2"), daytimeSubIcons[1]), rcButtonStyle);
						GUI.color = Color.white;
					} else {
						if(GUI.Button(rect, new GUIContent(Texts.Get("daytime-2"), daytimeSubIcons[1]), rcButtonStyle)) {
							DaytimesControllerBehaviour.Instance().ApplyDaytimeSetByName(1);
						}
					}
				} else {
					GUI.color = Color.grey;
					GUI.Button(rect, new GUIContent(Texts.Get("daytime-2"), daytimeSubIcons[1]), rcButtonStyle);
					GUI.color = Color.white;
				}
				
				xPos = padding;
				yPos += padding + rect.height;
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				if(DaytimesControllerBehaviour.Instance().IsDaytimeAvailableByName(2)) {
					if(activeDaytime==2) {
						GUI.color = highlightColor;
						GUI.Button(rect, new GUIContent(Texts.Get("daytime-3"), daytimeSubIcons[2]), rcButtonStyle);
						GUI.color = Color.white;
					} else {
						if(GUI.Button(rect, new GUIContent(Texts.Get("daytime-3"), daytimeSubIcons[2]), rcButtonStyle)) {
							DaytimesControllerBehaviour.Instance().ApplyDaytimeSetByName(2);
						}
					}
				} else {
					GUI.color = Color.grey;
					GUI.Button(rect, new GUIContent(Texts.Get("daytime-3"), daytimeSubIcons[2]), rcButtonStyle);
					GUI.color = Color.white;
				}
				xPos += rect.width;
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				if(DaytimesControllerBehaviour.Instance().IsDaytimeAvailableByName(3)) {
					if(activeDaytime==3) {
						GUI.color = highlightColor;
						GUI.Button(rect, new GUIContent(Texts.Get("daytime-4"), daytimeSubIcons[3]), rcButtonStyle);
						GUI.color = Color.white;
					} else {
						if(GUI.Button(rect, new GUIContent(Texts.Get("daytime-4"), daytimeSubIcons[3]), rcButtonStyle)) {
							DaytimesControllerBehaviour.Instance().ApplyDaytimeSetByName(3);
						}
					}
				} else {
					GUI.color = Color.grey;
					GUI.Button(rect, new GUIContent(Texts.Get("daytime-4"), daytimeSubIcons[3]), rcButtonStyle);
					GUI.color = Color.white;
				}
				break;
			}
			case Submenu.FlatList: {
				hText = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("flat-list"), rect.height, hText);
				GUI.Label(rect, Texts.Get("flat-list"), hText);
				
				// The flat list draws itself in the area below the header.
				FlatListControllerBehaviour.Instance().DrawFlatList(new Rect(xPos, yPos, Screen.width-2*padding, Screen.height-yPos-padding));
				break;
			}
			case Submenu.Display: {
				var scrDCB = DisplayControllerBehaviour.Instance();
				hText = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("display"), rect.height, hText);
				GUI.Label(rect, Texts.Get("display"), hText);
				
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				// The text is fitted to the button width minus the icon, so the label and icon fit
				// side by side.
				rcButtonStyle = MyFuncs.CalcFontSize(Texts.Get("display-flats"), new Vector2(rect.width-displaySubIcons[0].width, rect.height), rcButtonStyle);
				if(scrDCB.IsDisplayAvailable(DisplayType.Surroundings)) {
					GUIContent buttonIcon;
					// Icon 1 marks an active layer and icon 0 an inactive one; a click calls
					// SetDisplayActivity for that layer.
					if(scrDCB.IsDisplayActive(DisplayType.Surroundings)) {
						buttonIcon = new GUIContent(Texts.Get("display-buildings"), displaySubIcons[1]);
					} else {
						buttonIcon = new GUIContent(Texts.Get("display-buildings"), displaySubIcons[0]);
					}
					if(GUI.Button(rect, buttonIcon, rcButtonStyle)) {
						scrDCB.SetDisplayActivity(DisplayType.Surroundings);
					}
				} else {
					GUI.color = Color.grey;
					GUI.Button(rect, new GUIContent(Texts.Get("display-buildings"), displaySubIcons[0]), rcButtonStyle);
					GUI.color = Color.white;
				}
				
				xPos += rect.width;
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				// Flat status, people and cars are greyed out while the underground garage layer
				// is active.
				if(scrDCB.IsDisplayAvailable(DisplayType.FlatsStatus) && !scrDCB.IsDisplayActive(DisplayType.UndergroundGarage)) {
					GUIContent buttonIcon;
					if(scrDCB.IsDisplayActive(DisplayType.FlatsStatus)) {
						buttonIcon = new GUIContent(Texts.Get("display-flats"), displaySubIcons[1]);
					} else {
						buttonIcon = new GUIContent(Texts.Get("display-flats"), displaySubIcons[0]);
					}
					if(GUI.Button(rect, buttonIcon, rcButtonStyle)) {
						scrDCB.SetDisplayActivity(DisplayType.FlatsStatus);
					}
				} else {
					GUI.color = Color.grey;
					GUI.Button(rect, new GUIContent(Texts.Get("display-flats"), displaySubIcons[0]), rcButtonStyle);
					GUI.color = Color.white;
				}
				
				xPos = padding;
				yPos += padding + rect.height;
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				if(scrDCB.IsDisplayAvailable(DisplayType.People) && !scrDCB.IsDisplayActive(DisplayType.UndergroundGarage)) {
					GUIContent buttonIcon;
					if(scrDCB.IsDisplayActive(DisplayType.People)) {
						buttonIcon = new GUIContent(Texts.Get("display-people"), displaySubIcons[1]);
					} else {
						buttonIcon = new GUIContent(Texts.Get("display-people"), displaySubIcons[0]);
					}
					if(GUI.Button(rect, buttonIcon, rcButtonStyle)) {
						scrDCB.SetDisplayActivity(DisplayType.People);
					}
				} else {
					GUI.color = Color.grey;
					GUI.Button(rect, new GUIContent(Texts.Get("display-people"), displaySubIcons[0]), rcButtonStyle);
					GUI.color = Color.white;
				}
				xPos += rect.width;
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				if(scrDCB.IsDisplayAvailable(DisplayType.Cars) && !scrDCB.IsDisplayActive(DisplayType.UndergroundGarage)) {
					GUIContent buttonIcon;
					if(scrDCB.IsDisplayActive(DisplayType.Cars)) {
						buttonIcon = new GUIContent(Texts.Get("display-vehicles"), displaySubIcons[1]);
					} else {
						buttonIcon = new GUIContent(Texts.Get("display-vehicles"), displaySubIcons[0]);
					}
					if(GUI.Button(rect, buttonIcon, rcButtonStyle)) {
						scrDCB.SetDisplayActivity(DisplayType.Cars);
					}
				} else {
					GUI.color = Color.grey;
					GUI.Button(rect, new GUIContent(Texts.Get("display-vehicles"), displaySubIcons[0]), rcButtonStyle);
					GUI.color = Color.white;
				}
				
				xPos = padding;
				yPos += padding + rect.height;
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				if(scrDCB.IsDisplayAvailable(DisplayType.Plants)) {
					GUIContent buttonIcon;
					if(scrDCB.IsDisplayActive(DisplayType.Plants)) {
						buttonIcon = new GUIContent(Texts.Get("display-vegetation"), displaySubIcons[1]);
					} else {
						buttonIcon = new GUIContent(Texts.Get("display-vegetation"), displaySubIcons[0]);
					}
					if(GUI.Button(rect, buttonIcon, rcButtonStyle)) {
						scrDCB.SetDisplayActivity(DisplayType.Plants);
					}
				} else {
					GUI.color = Color.grey;
					GUI.Button(rect, new GUIContent(Texts.Get("display-vegetation"), displaySubIcons[0]), rcButtonStyle);
					GUI.color = Color.white;
				}
				xPos += rect.width;
				rect = RectSc(xPos, yPos, 640f-padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				if(scrDCB.IsDisplayAvailable(DisplayType.UndergroundGarage)) {
					GUIContent buttonIcon;
					if(scrDCB.IsDisplayActive(DisplayType.UndergroundGarage)) {
						buttonIcon = new GUIContent(Texts.Get("display-garage"), displaySubIcons[1]);
					} else {
						buttonIcon = new GUIContent(Texts.Get("display-garage"), displaySubIcons[0]);
					}
					if(GUI.Button(rect, buttonIcon, rcButtonStyle)) {
						scrDCB.SetDisplayActivity(DisplayType.UndergroundGarage);
					}
				} else {
					GUI.color = Color.grey;
					GUI.Button(rect, new GUIContent(Texts.Get("display-garage"), displaySubIcons[0]), rcButtonStyle);
					GUI.color = Color.white;
				}
				
				break;
			}
			case Submenu.Contact: {
				hText = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("contact"), rect.height, hText);
				GUI.Label(rect, Texts.Get("contact"), hText);
				
				rect = RectSc(xPos, yPos, 1280f-2*padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				nText = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("contact"), rect.height, nText);
				nText.wordWrap = true;
				// The label height is measured from the wrapped text, so the button below follows
				// directly however many lines it takes.
				rect.height = Gui.CalcContentHeight(new GUIContent(Texts.Get("contact-info")), rect.width, nText);
				GUI.Label(rect, Texts.Get("contact-info"), nText);
				nText.wordWrap = false;
				yPos += padding + rect.height;
				
				rect = RectSc(xPos, yPos, 1280f-2*padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				rcButtonStyle = MyFuncs.CalcFontSize(Texts.Get("contact-button"), new Vector2(rect.width, rect.height), rcButtonStyle);
				// Opens a mail link through the platform.
				if(GUI.Button(rect, new GUIContent(Texts.Get("contact-button"), contactSmallIcon), rcButtonStyle)) {
					Application.OpenURL("mailto:info@obrinor.example?subject=Aplikacja mobilna ObriNor");
				}
				yPos += padding + rect.height;
				break;
			}
			case Submenu.Info: {
				hText = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("help"), rect.height, hText);
				GUI.Label(rect, Texts.Get("help"), hText);
				
				rect = RectSc(xPos, yPos, 1280f-2*padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				nText = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("help"), rect.height, nText);
				
				rect = new Rect(xPos, yPos, Screen.width-2*padding, Screen.height-yPos-padding);
				nText.wordWrap = true;
				GUI.Label(rect, Texts.Get("help-text"), nText);
				nText.wordWrap = false;
				break;
			}
			case Submenu.Settings: {
				hText = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("settings"), rect.height, hText);
				GUI.Label(rect, Texts.Get("settings"), hText);
				
				// Re-opening the investment choice is not offered in PickFromOne mode.
				if(investmentMenuMode!=InvestmentMenuMode.PickFromOne) {
					rect = RectSc(xPos, yPos, 1280f-2*padding, subMenuElementsHeight, subMenuElementsMaxHeight);
					rcButtonStyle = MyFuncs.CalcFontSize(Texts.Get("settings-my_investments"), new Vector2(rect.width, rect.height), rcButtonStyle);
					if(GUI.Button(rect, new GUIContent(Texts.Get("settings-my_investments"), settingsSmallIcon), rcButtonStyle)) {
						ShowInvestmentMenu(InvestmentMenuMode.PickFromAll);
						drawMainMenu = false;
					}
					yPos += padding + rect.height;
				}
				
				rect = RectSc(xPos, yPos, 1280f-2*padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				rcButtonStyle = MyFuncs.CalcFontSize(Texts.Get("settings-cache"), new Vector2(rect.width, rect.height), rcButtonStyle);
				if(GUI.Button(rect, new GUIContent(Texts.Get("settings-cache"), settingsSmallIcon), rcButtonStyle)) {
					Caching.CleanCache();
				}
				yPos +=  rect.height;
				
				rect = RectSc(xPos, yPos, 1280f-2*padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				// The font is fitted to a five-digit sample, so the label does not change size as
				// the cache grows.
				nText = MyFuncs.CalcFontSize(Texts.Get("settings-cache_size")+("99999")+" MB", new Vector2(rect.width, rect.height), nText);
				GUI.Label(rect, Texts.Get("settings-cache_size")+GetCacheSize()+" MB", nText);
				yPos += padding+ rect.height;
				
				nText.wordWrap = true;
				// The warning text is 10 points smaller than the last fitted button font and
				// anchored to the bottom of the remaining space.
				nText.fontSize = rcButtonStyle.fontSize-10;
				nText.alignment = TextAnchor.LowerLeft;
				rect = new Rect(xPos, yPos, Screen.width-2*padding, Screen.height-padding-yPos);
				GUI.Label(rect, Texts.Get("settings-cache_warning"), nText);
				nText.wordWrap = false;
				nText.alignment = TextAnchor.UpperLeft;
				
				break;
			}
			case Submenu.Exit: {
				hText = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("exit"), rect.height, hText);
				GUI.Label(rect, Texts.Get("exit"), hText);
				
				rect = RectSc(xPos, yPos, 1280f-2*padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				rcButtonStyle = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("change_invest"), rect.height, rcButtonStyle);
				if(GUI.Button(rect, new GUIContent(Texts.Get("change_invest"), exitSmallIcon), rcButtonStyle)) {
					// Restarting puts the fade screen over everything. The return skips the rest
					// of this pass, since the menu is already closed.
					drawFadeScreen = true;
					mainController.RestartApplication();
					HideMainMenu();
					return;
				}
				yPos +=  padding+rect.height;
				
				rect = RectSc(xPos, yPos, 1280f-2*padding, subMenuElementsHeight, subMenuElementsMaxHeight);
				if(GUI.Button(rect, new GUIContent(Texts.Get("exit_app"), exitSmallIcon), rcButtonStyle)) {
					Application.Quit();
				}
				yPos +=  padding+rect.height;
				break;
			}
		}
	}
	
	/// <summary>
	/// Divides the bytes by one million and rounds; for example, 123,456,789 bytes shows as 123.
	/// </summary>
	private string GetCacheSize()
	{
		return Mathf.Round(Caching.spaceOccupied/1000000f).ToString();
	}
	
	/// <summary>
	/// Covers the whole screen with the loading background.
	/// </summary>
	private void DrawFadeScreen()
	{
		GUI.Label(new Rect(0, 0, Screen.width, Screen.height), string.Empty, loadingBackgroundStyle);
	}
	
	/// <summary>
	/// Bottom bar for animation path playback, scaled by width/1280 but never enlarged beyond
	/// design size. For example, a 640-wide screen gives sc 0.5 and a 50-pixel bar.
	/// </summary>
	private void DrawAnimationPathControls()
	{
		float sc = (float)Screen.width/1280f;
		if(sc>1) {
			sc = 1;
		}
		
		Rect rect0 = new Rect(0, Screen.height-(100)*sc, Screen.width, (100)*sc);
		GUI.Label(rect0, string.Empty, menuBackgroundStyle);
		
		rect0 = new Rect(10*sc, Screen.height-(90)*sc, 80*sc, 80*sc);
		if(!mainCamera.IsAnimationPathPaused()) {
			if(GUI.Button(rect0, animationPathIcons[0], sqButtonStyle)) {
				mainCamera.PauseAnimationPath();
			}
		} else {
			if(GUI.Button(rect0, animationPathIcons[1], sqButtonStyle)) {
				mainCamera.ResumeAnimationPath();
			}
		}
		
		rect0 = new Rect(100*sc, Screen.height-(70)*sc, Screen.width-(110)*sc, (40)*sc);
		// The slider reads and writes the camera's distance along the path, between 0 and the
		// total length; any change in this pass triggers a path refresh.
		mainCamera.SetAnimationPathDistance(GUI.HorizontalSlider(rect0, mainCamera.GetAnimationPathDistance(), 0, mainCamera.GetAnimationPathTotalDistance(), animPathSlider, animPathThumb));
		if(GUI.changed) {
			mainCamera.RefreshAnimationPath();
		}
	}
	
	public enum FlatInfoPosition {
		Right,
		Left
	}
	/// <summary>
	/// Opens the side panel for the clicked collider's flat; a collider without FlatInfo is
	/// ignored. All display texts and the status background are built here once, and camera input
	/// is blocked while the panel is open.
	/// </summary>
	public void ShowFlatInfo(FlatInfoPosition infoPosition, Collider flatCollider)
	{
		flatInfo = flatCollider.GetComponent<FlatInfo>();
		if(flatInfo!=null) {
			drawFlatInfo = true;
			flatInfoPosition = infoPosition;
			mainCamera.DisableInput(true);
			
			if(flatInfo.type==FlatInfo.FlatType.Flat) {
				flatHeader = Texts.Get("flat_info-flat");
			} else if(flatInfo.type==FlatInfo.FlatType.CommercialSpace) {
				flatHeader = Texts.Get("flat_info-commercial_space");
			} else if(flatInfo.type==FlatInfo.FlatType.Garage) {
				flatHeader = Texts.Get("flat_info-garage");
			}
			flatHeader += " "+flatInfo.flatNr;
			// "-" is the placeholder for a missing field. The description becomes empty, price
			// lines are left out, and a "-" sketch URL means there is no sketch.
			if(flatInfo.description != "-") {
				flatDescription = flatInfo.description;
			} else {
				flatDescription = string.Empty;
			}
			// Status strings map to localised text and coloured backgrounds; any value not listed
			// is treated like sold.
			if(flatInfo.status == "wolne") {
				flatStatus = Texts.Get("flat_info-available");
				flatStatusBackground.normal.background = flatStatusFree;
			} else if(flatInfo.status == "sprzedane") {
				flatStatus = Texts.Get("flat_info-sold");
				flatStatusBackground.normal.background = flatStatusSold;
			} else if(flatInfo.status == "rezerwacja") {
				flatStatus = Texts.Get("flat_info-reserved");
				flatStatusBackground.normal.background = flatStatusReserved;
			} else if(flatInfo.status == "-") {
				flatStatus = string.Empty;
				flatStatusBackground.normal.background = null;
			} else { // suposed to be 'sprzedane'
				flatStatus = Texts.Get("flat_info-sold");
				flatStatusBackground.normal.background = flatStatusSold;
			}
			// Labels and values are built line for line in parallel so the two columns line up.
			// Each optional price row is added to both columns or skipped in both.
			flatInfoL = Texts.Get("flat_info-floor")+" :\n";
			flatInfoL += Texts.Get("flat_info-surf")+" :\n";
			if(flatInfo.priceM2 != "-") {
				flatInfoL += Texts.Get("flat_info-price_m2")+" :\n";
			}
			if(flatInfo.price != "-") {
				flatInfoL += Texts.Get("flat_info-price")+" :\n";
			}
			// Two spellings of each special floor name are replaced by localised text; other
			// values are shown as given.
			if(flatInfo.floor == "parter" || flatInfo.floor == "Parter") {
				flatInfoR = Texts.Get("flat_info-ground_flor")+"\n";
			} else if(flatInfo.floor == "poddasze" || flatInfo.floor == "Poddasze") {
				flatInfoR = Texts.Get("flat_info-attic")+"\n";
			} else {
				flatInfoR = flatInfo.floor+"\n";
			}
			flatInfoR += flatInfo.surface+"\n";
			if(flatInfo.priceM2 != "-") {
				flatInfoR += flatInfo.priceM2+"\n";
			}
			if(flatInfo.price != "-") {
				flatInfoR += flatInfo.price;
			}
			
			// An internal sketch is downloaded now if not yet present, so the sketch button can
			// become active once it arrives. An external sketch is only a link, opened on demand.
			if(!flatInfo.useExternalSketch) {
				useExternalSketch = false;
				if(flatInfo.sketchURL == "-") {
					isSketchAvailable = false;
				} else {
					isSketchAvailable = true;
					if(flatInfo.sketch==null) {
						StartCoroutine(mainController.DownloadSketchFromServer(flatInfo));
					}
				}
			} else {
				useExternalSketch = true;
				isSketchAvailable = true;
				externalSketchUrl = flatInfo.externalSketchURL;
			}
		}
	}
	/// <summary>
	/// Closes the panel, gives input back to the camera, drops the flat reference and removes the
	/// highlight.
	/// </summary>
	public void HideFlatInfo()
	{
		drawFlatInfo = false;
		mainCamera.DisableInput(false);
		flatInfo = null;
		
		DisplayControllerBehaviour.Instance().HideFlatHighlight();
	}
	
	public bool IsFlatInfoDrawn()
	{
		return drawFlatInfo;
	}

	/// <summary>
	/// Fixed 600-pixel panel at the left or right edge. Rows are elementsRealHeight tall: 100 on an
	/// 800-high screen, and capped at 150 on taller ones (1600 high would give 200, so 150).
	/// </summary>
	private void DrawFlatInfo()
	{
		xPos = 0;
		yPos = 0;
		
		elementsRealHeight = GetRectScHeight(flatInfoElementsHeight, flatInfoElementsMaxHeight);
		if(flatInfoPosition==FlatInfoPosition.Right) {
			xPos = Screen.width-600;
		}
		rect = new Rect(xPos, yPos, 600, Screen.height);
		GUI.Label(rect, string.Empty, menuBackgroundStyle);
		
		xPos += padding;
		yPos += padding;
		rect = new Rect(xPos, yPos, 600-2*padding, elementsRealHeight);
		nText = MyFuncs.CalcFontSize(flatHeader, new Vector2(rect.width, rect.height), nText);
		GUI.Label(rect, flatHeader, nText);
		yPos += rect.height+padding;
		DrawInterspace(new Rect(xPos, yPos, 600-2*padding, 4), interspace);
		yPos += 4+padding;
		
		rect = new Rect(xPos, yPos, 600-2*padding, elementsRealHeight);
		nText = MyFuncs.CalcFontSize(flatDescription, new Vector2(rect.width, rect.height), nText);
		GUI.Label(rect, flatDescription, nText);
		yPos += rect.height+padding;
		
		rect = new Rect(xPos, yPos, 600-2*padding, elementsRealHeight);
		nText = MyFuncs.CalcFontSizeBasedOnHeight(flatStatus, rect.height, nText);
		GUI.Label(rect, string.Empty, flatStatusBackground);
		GUI.Label(rect, flatStatus, nText);
		yPos += rect.height+padding;
		
		// The info block is four rows high, with the labels in the left 60% and the values in the
		// right 40%.
		rect = new Rect(xPos, yPos, 600-2*padding, 4*elementsRealHeight);
		// Both columns share one font size: the smallest of the status size, the labels' fit and
		// the values' fit. That keeps either column from overflowing and keeps the lines level.
		infoFontSize = nText.fontSize;
		nText = MyFuncs.CalcFontSize(flatInfoL, new Vector2(rect.width*0.6f, rect.height), nText);
		if(nText.fontSize<infoFontSize) {
			infoFontSize = nText.fontSize;
		}
		nText = MyFuncs.CalcFontSize(flatInfoR, new Vector2(rect.width*0.4f, rect.height), nText);
		if(nText.fontSize>infoFontSize) {
			nText.fontSize = infoFontSize;
		}
		nText.alignment = TextAnchor.UpperLeft;
		GUI.Label(rect, flatInfoL, nText);
		nText.alignment = TextAnchor.UpperRight;
		GUI.Label(rect, flatInfoR, nText);
		// Leaves nText aligned middle-left for its next user.
		nText.alignment = TextAnchor.MiddleLeft;
		yPos += rect.height+padding;
		
		// The bottom buttons stack up from the screen bottom: close at the very bottom, the model
		// button above it when models exist, and the sketch button above those.
		if(isSketchAvailable) {
			if(FlatsControllerBehaviour.GetInstance().AreFlatModelsAvailable()) {
				yPos = Screen.height-3*(elementsRealHeight+padding);
			} else {
				yPos = Screen.height-2*(elementsRealHeight+padding);
			}
			rect = new Rect(xPos, yPos, 600-2*padding, elementsRealHeight);
			brButtonStyle = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("flat_info-sketch"), rect.height, brButtonStyle);
			// The sketch button is active once the internal sketch is downloaded, or when the
			// sketch is external; otherwise it is grey.
			if(flatInfo.sketch!=null || useExternalSketch) {
				if(GUI.Button(rect, Texts.Get("flat_info-sketch"), brButtonStyle)) {
					if(useExternalSketch) {
						Application.OpenURL(externalSketchUrl);
					} else {
						// SetSketch must run before the sketch is shown so the fitted size and
						// touch area are ready. DrawSketch then takes priority over the panel in
						// OnGUI until it is closed.
						SetSketch(flatInfo);
						ShowOrHideSketch();
					}
				}
			} else {
				GUI.color = Color.grey;
				GUI.Button(rect, Texts.Get("flat_info-sketch"), brButtonStyle);
				GUI.color = Color.white;
			}
		}
		
		if(FlatsControllerBehaviour.GetInstance().AreFlatModelsAvailable()) {
			yPos = Screen.height-2*(elementsRealHeight+padding);
			rect = new Rect(xPos, yPos, 600-2*padding, elementsRealHeight);
			brButtonStyle = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("flat_info-model"), rect.height, brButtonStyle);
			if(GUI.Button(rect, Texts.Get("flat_info-model"), brButtonStyle)) {
				// The panel is hidden after asking the flat controller to load and enter the
				// model.
				FlatsControllerBehaviour.GetInstance().LoadFlatAndEnter(flatInfo);
				HideFlatInfo();
			}
		}
		
		yPos = Screen.height-(elementsRealHeight)-padding;
		rect = new Rect(xPos, yPos, 600-2*padding, elementsRealHeight);
		brButtonStyle = MyFuncs.CalcFontSizeBasedOnHeight(Texts.Get("flat_list-close"), rect.height, brButtonStyle);
		if(GUI.Button(rect, Texts.Get("flat_list-close"), brButtonStyle)) {
			HideFlatInfo();
		}
	}
	
	/// <summary>
	/// Centred bar at the top, with a spinner square at its left and the loading message beside it.
	/// </summary>
	private void DrawLoadingFlatInfo()
	{
		rect = RectSc(0, 0, 600, flatInfoElementsHeight, flatInfoElementsMaxHeight);
		rect.x = (Screen.width-rect.width)/2;
		GUI.Label(rect, string.Empty, menuBackgroundStyle);
		DrawLoadingIcon(new Rect(rect.x+2, rect.y+2, rect.height-4, rect.height-4));
		rect.x += rect.height+padding/2;
		rect.width -= rect.height+padding;
		nText = MyFuncs.CalcFontSize(new GUIContent(Texts.Get("flat_info-model_loading")), new Vector2(rect.width, rect.height), nText);
		GUI.Label(rect, Texts.Get("flat_info-model_loading"), nText);
	}
	
	/// <summary>
	/// Fits the sketch inside the screen, keeping its aspect ratio and never enlarging it, then
	/// resets zoom and pan. Example on 1280x800: a 2000x1000 sketch first scales by 0.8 for height.
	/// Its width of 1600 still exceeds 1280, so the scale becomes 0.64 and the base size 1280x640.
	/// </summary>
	private void SetSketch(FlatInfo sketchData)
	{
		var sketchScaleLoc = 1f;
		flatSketch = sketchData.sketch;
		
		sketchData.SetDownloadingSketch(false);
		
		if(flatSketch.height>Screen.height) {
			sketchScaleLoc = (float)Screen.height/(float)flatSketch.height;
			if(flatSketch.width*sketchScaleLoc>Screen.width) {
				sketchScaleLoc = (float)Screen.width/(float)flatSketch.width;
			}
		} else if(flatSketch.width>Screen.width) {
			sketchScaleLoc = (float)Screen.width/(float)flatSketch.width;
		}
		
		sketchWidth = flatSketch.width*sketchScaleLoc;
		sketchHeight = flatSketch.height*sketchScaleLoc;
		
		baseSketchWidth = sketchWidth;
		baseSketchHeight = sketchHeight;
		
		sketchScale = 1f;
		sketchOffsetX = 0f;
		sketchOffsetY = 0f;
		
		tA = new TouchArea(SliderOrientation.Both);
	}
	private void ShowOrHideSketch()
	{
		drawSketch = !drawSketch;
	}
	public bool IsSketchDrawn()
	{
		return drawSketch;
	}
	/// <summary>
	/// Full-screen sketch viewer: the image is centred in the area left of a button column (close,
	/// zoom in, zoom out) and panned by drags.
	/// </summary>
	private void DrawSketch()
	{
		xPos = 0;
		yPos = 0;
		
		elementsRealHeight = GetRectScHeight(sqButtonSize, sqButtonMaxSize);
		rect = new Rect(xPos, yPos, Screen.width, Screen.height);
		GUI.Label(rect, string.Empty, sketchBackgroundStyle);
		
		// Centre of the space left of the button column, plus the pan offset.
		offsetX = (Screen.width-2f*padding-elementsRealHeight)/2f-sketchWidth/2f+sketchOffsetX;
		offsetY = Screen.height/2-sketchHeight/2f+sketchOffsetY;
		rect = new Rect(offsetX, offsetY, sketchWidth, sketchHeight);
		GUI.DrawTexture(rect, flatSketch);
		
		xPos += Screen.width-padding-elementsRealHeight;
		yPos += padding;
		// The buttons borrow the shared square style with a background, which is set back to none
		// afterwards so the other square buttons stay plain.
		sqButtonStyle.normal.background = menuBackground;
		
		rect = new Rect(xPos, yPos, elementsRealHeight, elementsRealHeight);
		if(GUI.Button(rect, exitIcon, sqButtonStyle)) {
			ShowOrHideSketch();
		}
		yPos += padding+elementsRealHeight;
		
		rect = new Rect(xPos, yPos, elementsRealHeight, elementsRealHeight);
		GUI.Label(rect, sketchIcons[0], sqButtonStyle);
		// Zoom buttons act on every pass while held, not on release.
		if(RepeatTouchZone(rect)) {
			ScaleSketch(true);
		}
		yPos += padding+elementsRealHeight;
		
		rect = new Rect(xPos, yPos, elementsRealHeight, elementsRealHeight);
		GUI.Label(rect, sketchIcons[1], sqButtonStyle);
		if(RepeatTouchZone(rect)) {
			ScaleSketch(false);
		}
		
		sqButtonStyle.normal.background = null;
		
		// Drags anywhere left of the column pan the sketch at 0.4 of the reported movement, with y
		// inverted.
		rect = new Rect(padding, padding, Screen.width-padding-elementsRealHeight, Screen.height-padding);
		offset = tA.Zone(rect);
		sketchOffsetX += offset.x*0.4f;
		sketchOffsetY -= offset.y*0.4f;
	}
	/// <summary>
	/// Zoom steps by 0.01 of the fitted size per call, allowed while the scale is under 4 when
	/// enlarging or above 0.5 when shrinking. For example, 100 zoom-in calls take the scale from
	/// 1.0 to 2.0.
	/// </summary>
	private void ScaleSketch(bool enlargeSketch = false)
	{
		if(enlargeSketch) {
			if(sketchScale<4) {
				sketchScale += 0.01f;
				sketchWidth = baseSketchWidth*sketchScale;
				sketchHeight = baseSketchHeight*sketchScale;
			}
		} else {
			if(sketchScale>0.5f) {
				sketchScale -= 0.01f;
				sketchWidth = baseSketchWidth*sketchScale;
				sketchHeight = baseSketchHeight*sketchScale;
			}
		}
	}
	
	/// <summary>
	/// Chooses which screen axis drives the scaling in RectSc.
	/// </summary>
	public enum ScaleDimensions {
		Both,
		OnlyX,
		OnlyY
	}
	
	public static Rect RectSc(float x, float y, float width, float height)
	{
		return RectSc(x, y, width, height, height, ScaleDimensions.Both);
	}
	/// <summary>
	/// Scales a rect from the 1280x800 design space to the screen; the position is never scaled. By
	/// default, width follows the screen width and height the screen height, but a height over
	/// maxDim is clamped and the width scaled by the same factor to keep the shape. OnlyX and OnlyY
	/// scale both sides by one axis's factor, with maxDim capping that axis. Example with OnlyY,
	/// 52x52 and max 80: an 800-high screen gives 52x52, while 1600 high would give 104, so 80x80.
	/// </summary>
	public static Rect RectSc(float x, float y, float width, float height, float maxDim, ScaleDimensions dims = ScaleDimensions.Both)
	{
		switch(dims) {
			default: {
				var scX = Screen.width/1280f;
				var scY = Screen.height/800f;
				var rectHeight = scY*height;
				if(rectHeight>maxDim) {
					var scMod = maxDim/height;
					return new Rect(x, y, scMod*width, maxDim);
				}
				return new Rect(x, y, scX*width, rectHeight);
			}
			case ScaleDimensions.OnlyX: {
				var scX = Screen.width/1280f;
				var rectWidth = scX*width;
				if(rectWidth>maxDim) {
					var scMod = maxDim/width;
					return new Rect(x, y, maxDim, scMod*height);
				}
				return new Rect(x, y, rectWidth, scX*height);
			}
			case ScaleDimensions.OnlyY: {
				var scY = Screen.height/800f;
				var rectHeight = scY*height;
				if(rectHeight>maxDim) {
					var scMod = maxDim/height;
					return new Rect(x, y, scMod*width, maxDim);
				}
				return new Rect(x, y, scY*width, rectHeight);
			}
		}
	}
	/// <summary>
	/// The height part of RectSc's default case, for callers that need only a row height.
	/// </summary>
	public static float GetRectScHeight(float height, float maxHeight)
	{
		var scY = Screen.height/800f;
		var rectHeight = scY*height;
		if(rectHeight>maxHeight) {
			return maxHeight;
		}
		return rectHeight;
	}
	
	/// <summary>
	/// Input reports positions from the bottom-left, while GUI coordinates start at the top-left,
	/// so y is mirrored.
	/// </summary>
	public static Vector2 CalcToGuiCords(Vector2 inputPosition) {
		return new Vector2 (inputPosition.x, Screen.height - inputPosition.y);
	}
	public static float CalcToGuiCordsY(float inputPositionY) {
		return Screen.height - inputPositionY;
	}
	
	/// <summary>
	/// Draws four strips of the given width inside the rect's edges: top and bottom span the full
	/// width, left and right the full height.
	/// </summary>
	private void DrawSimpleBorder(Rect rectPx, Texture borderTexture, float borderWidthPx)
	{
		Vector2 upperLeft = Vector2.zero;
		Vector2 upperRight = Vector2.zero;
		Vector2 downLeft = Vector2.zero;
		upperLeft.x = rectPx.x;
		upperLeft.y = rectPx.y;
		upperRight.x = rectPx.x+rectPx.width-borderWidthPx;
		upperRight.y = rectPx.y;
		downLeft.x = rectPx.x;
		downLeft.y = rectPx.y+rectPx.height-borderWidthPx;
		simpleBorder.normal.background = (Texture2D)borderTexture;
		GUI.Label(new Rect(upperLeft.x, upperLeft.y, rectPx.width, borderWidthPx), string.Empty, simpleBorder);
		GUI.Label(new Rect(upperLeft.x, upperLeft.y, borderWidthPx, rectPx.height), string.Empty, simpleBorder);
		GUI.Label(new Rect(upperRight.x, upperRight.y, borderWidthPx, rectPx.height), string.Empty, simpleBorder);
		GUI.Label(new Rect(downLeft.x, downLeft.y, rectPx.width, borderWidthPx), string.Empty, simpleBorder);
	}
	/// <summary>
	/// One stretched texture covering the rect grown by the border width on every side.
	/// </summary>
	private void DrawSimpleBackground(Rect rectPx, Texture borderTexture, float borderWidthPx)
	{
		Vector2 upperLeft = Vector2.zero;
		Vector2 dimensions = Vector2.zero;
		upperLeft.x = rectPx.x-borderWidthPx;
		upperLeft.y = rectPx.y-borderWidthPx;
		dimensions.x = rectPx.width+2*borderWidthPx;
		dimensions.y = rectPx.height+2*borderWidthPx;
		simpleBorder.normal.background = (Texture2D)borderTexture;
		GUI.Label(new Rect(upperLeft.x, upperLeft.y, dimensions.x, dimensions.y), string.Empty, simpleBorder);
	}
	private void DrawInterspace(Rect rect, Texture texture)
	{
		simpleBorder.normal.background = (Texture2D)texture;
		GUI.Label(rect, string.Empty, simpleBorder);
	}
	
	private void InitLoadingIcon()
	{
		loadingIconStyle = new GUIStyle();
		loadingIconStyle.imagePosition = ImagePosition.ImageOnly;
		loadingIconStyle.alignment = TextAnchor.MiddleCenter;
		loadingIconStyle.padding = new RectOffset(2, 2, 2, 2);
	}
	private void UpdateLoadingIconCounter()
	{
		loadingIconCounter += Time.deltaTime;
	}
	/// <summary>
	/// Rotates the icon about the rect's centre, one full turn every two seconds; at 0.5 s the
	/// angle is 90 degrees. Afterwards GUI.matrix is reset to identity, which also drops any other
	/// transform a caller had set.
	/// </summary>
	private void DrawLoadingIcon(Rect rect)
	{
		Vector2 pivot = new Vector2(rect.x+rect.width/2, rect.y+rect.height/2);
		float angle = 0;
		// Wrapping by subtraction keeps the fraction in [0, 1) at normal frame times.
		if(loadingIconCounter>=2.0f) {
			loadingIconCounter = loadingIconCounter-2.0f;
		}
		angle = Mathf.Lerp(0, 360, loadingIconCounter/2.0f);
		GUIUtility.RotateAroundPivot(angle, pivot);
		GUI.Label(rect, loadingIcon, loadingIconStyle);
		GUI.matrix = Matrix4x4.identity;
	}
	
	/// <summary>
	/// Returns true on every pass while any touch is inside rect, or, in the editor, while the left
	/// mouse button is. That gives continuous repeat for the arrows and zoom buttons. Touch
	/// positions are flipped into GUI space; the mouse position from Event.current already is in
	/// it. When touches are present, the mouse is not checked.
	/// </summary>
	private bool RepeatTouchZone(Rect rect)
	{
		if(Input.touchCount!=0) {
			for(var i=0; i<Input.touchCount; i++) {
				if(rect.Contains(CalcToGuiCords(Input.GetTouch(i).position))) {
					return true;
				}
			}
		} else {
		    if(Application.isEditor && Input.GetMouseButton(0)) {
				if(rect.Contains(Event.current.mousePosition)) {
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Touch sliders for the developer and investment strips, created in Start.
	/// </summary>
	private TouchArea tA1;
	private TouchArea tA2;
}
