/*
 * Parses XML text into static tables of developers and their investments, and uses a second XML
 * document to configure scene controllers. ReadMainSettingsFromXML fills two parallel static lists
 * indexed by developer number (and investment number inside each developer), loading each entry's
 * enabled flag from PlayerPrefs; the static getters and setters then read or change those flags,
 * and SaveEnables writes them back under the same keys. ReadSettingsFromXML is a coroutine that
 * walks the GUI, flat and bundle sections in a fixed order, calls setup methods on controllers
 * reached through their Instance() accessors, and waits for several of their start coroutines.
 * ReadDataForSkybox and ReadAdditionalContentData parse small bundle description documents into a
 * returned struct or a struct passed by ref.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Globalization;

/// <summary>
/// Awake publishes this component through Instance(), while the parsed tables are static fields
/// that live apart from any one instance until ResetAllStatics clears them.
/// </summary>
public class XmlDataManager : MonoBehaviour 
{
    /// <summary>
    /// One developer entry parsed from a child element of the root; enabled is 0 when nothing is
    /// stored in PlayerPrefs under the name, 1 after SetDeveloperEnabled(true) and -1 after
    /// SetDeveloperEnabled(false).
    /// </summary>
    public struct DevelopersData
    {
        public string name;						//nazwa dewelpera wyswietlana w kafelku
        public string logo;						//nazwa logo wyswietlanego w kafelku
        public int enabled;						//czy deweloper uruchomiony
    }

    /// <summary>
    /// One investment parsed from a non-empty child element of a developer element; the loading
    /// screen names, file names, scene name and scene version are required elements, the rest fall
    /// back to defaults.
    /// </summary>
    public struct MainSettingsData
    {
        public string loadingscreenNameEN;		//nazwa inwestycji wyswietlana na ekranie ładowania - język angielski
        public string loadingscreenNameDE;		//nazwa inwestycji wyswietlana na ekranie ładowania - język niemiecki
        public string loadingscreenNamePL;		//nazwa inwestycji wyswietlana na ekranie ładowania - język polski
        public string iniName;					//nazwa pliku dataset_main.xml
        public string sceneBundleName;			//nazwa pliku z bundlem bazowym
        public int sceneBundleVersion;			//wersja przypisana do bundla bazowego (sprawdzana przed pobraniem)
        public string sceneName;				//nazwa loadowanej sceny
        /// <summary>
        /// Text of INVESTMENT_NAME, or the string "NULL" when it is absent; joined to the developer
        /// name it forms the PlayerPrefs key of this investment's enabled flag.
        /// </summary>
        public string investmentName;
        /// <summary>
        /// Text of INVESTMENT_SIZE kept as a string, "NULL" when the element is absent.
        /// </summary>
        public string investmentSize;
        /// <summary>
        /// APP_VERSION parsed as an int, 0 when the element is absent.
        /// </summary>
        public int appVersion;
        /// <summary>
        /// Same 0 / 1 / -1 convention as DevelopersData.enabled, read from PlayerPrefs under
        /// "developer investment".
        /// </summary>
        public int enabled;						//czy inwestycja uruchomiona
    }

    /// <summary>
    /// Returned by ReadDataForSkybox; name becomes "NULL" and version -1 when their elements are
    /// missing.
    /// </summary>
    public struct SkyboxData
    {
        public string name;						//nazwa dla unikalnego bundla ze skyboxem
        public int version;						//wersja przypisana do bundla ze skyboxem (sprawdzana przed pobraniem)
    }

	/// <summary>
	/// Indexed as mainData[devNr][invNr]: one ArrayList per developer in document order, each
	/// holding boxed MainSettingsData; the array length equals the root's child count.
	/// </summary>
	private static ArrayList[] mainData;		//dane odczytywane z dataset_main.xml
    /// <summary>
    /// Boxed DevelopersData in the same order as mainData, so developersData[devNr] and
    /// mainData[devNr] describe the same developer.
    /// </summary>
    private static ArrayList developersData;	//dane odczytywane z dataset_main.xml

    /// <summary>
    /// Scratch copies shared by the static methods; most accessors overwrite them, so their
    /// contents only reflect whatever call ran last.
    /// </summary>
    private static MainSettingsData data;
    private static DevelopersData dData;

	private static XmlDataManager instance = null;
	public static XmlDataManager Instance(){ return instance; }
	void Awake ()
	{
		instance = this;
	}

	/// <summary>
	/// After this call every static accessor throws a NullReferenceException until Start makes a
	/// new developer list and ReadMainSettingsFromXML rebuilds mainData.
	/// </summary>
	public void ResetAllStatics ()
	{
		mainData = null;
        developersData = null;
	}

	/// <summary>
	/// Only place the developer list is created; ReadMainSettingsFromXML appends to it without
	/// creating or clearing it, so parsing must happen after Start and on a fresh list to avoid
	/// duplicate developers.
	/// </summary>
	void Start ()
	{
		developersData = new ArrayList ();
	}

	/// <summary>
	/// Each root child becomes one developer with name, logo and stored flag, and each of its
	/// non-empty children becomes one investment in mainData[devNr]; a missing required element or
	/// attribute throws and stops the parse part way, leaving the lists partly filled.
	/// </summary>
	public void ReadMainSettingsFromXML (string xml)
	{
		XmlNode devNode, tmpNode;

		XmlDocument xmlText = new XmlDocument ();
		// LoadXml throws an XmlException on malformed text, before any table is touched.
		xmlText.LoadXml(xml);
		// The document's last child is taken as the root element; with an XML declaration or
		// leading comment it is still the element, since those come first.
		mainData = new ArrayList[xmlText.LastChild.ChildNodes.Count];

		for (int devNr = 0; devNr < xmlText.LastChild.ChildNodes.Count; devNr++) 
		{
			devNode = xmlText.LastChild.ChildNodes [devNr];

			dData = new DevelopersData ();
			dData.name = devNode.Attributes["NAME"].Value;
			dData.logo = devNode.Attributes["ICON_NAME"].Value;
			// PlayerPrefs returns 0 when the key was never saved; IsDeveloperEnabled treats that
			// as enabled and IsDeveloperActive as not active.
			dData.enabled = PlayerPrefs.GetInt(dData.name, 0);

			developersData.Add (dData);
			// A list is created even for a developer without investments, so GetMainSettingsCount
			// returns 0 for it instead of throwing.
			mainData [devNr] = new ArrayList ();

			for (int invnNr = 0; invnNr < devNode.ChildNodes.Count; invnNr++) 
			{
				if(devNode.ChildNodes[invnNr] != null)
				{
					// Children with no child nodes, such as an empty element, a text node or a
					// comment, are skipped, so invNr counts parsed investments only, not positions
					// in the XML.
					if(devNode.ChildNodes[invnNr].ChildNodes.Count != 0)
                    {
                        data = new MainSettingsData ();

                        // These lookups are required: SelectSingleNode returns null for a missing
                        // element and reading InnerText or Attributes on null throws.
                        data.loadingscreenNameEN = devNode.ChildNodes[invnNr].SelectSingleNode ("./LOADING_SCREEN_NAME_EN").InnerText;
                        data.loadingscreenNameDE = devNode.ChildNodes[invnNr].SelectSingleNode ("./LOADING_SCREEN_NAME_DE").InnerText;
                        // The field named PL is filled from LOADING_SCREEN_NAME, which has no
                        // language suffix; this is the name the loading screen getters below
                        // return.
                        data.loadingscreenNamePL = devNode.ChildNodes[invnNr].SelectSingleNode ("./LOADING_SCREEN_NAME").InnerText;
                        data.iniName = devNode.ChildNodes[invnNr].SelectSingleNode ("./XML_FILE_NAME").InnerText;
                        data.sceneBundleName = devNode.ChildNodes[invnNr].SelectSingleNode ("./SCENE_FILE_NAME").InnerText;
                        // The VERSION attribute must be present and numeric, otherwise a
                        // NullReferenceException or FormatException is thrown.
                        data.sceneBundleVersion = int.Parse (devNode.ChildNodes[invnNr].SelectSingleNode ("./SCENE_FILE_NAME").Attributes["VERSION"].Value);
                        data.sceneName = devNode.ChildNodes[invnNr].SelectSingleNode ("./SCENE_NAME").InnerText;

                        // The three following elements are optional and get "NULL", "NULL" and 0
                        // when absent.
                        tmpNode = devNode.ChildNodes[invnNr].SelectSingleNode ("./INVESTMENT_NAME");
                        if (tmpNode != null) {
                            data.investmentName = tmpNode.InnerText;
                        }
                        else {
                            data.investmentName = "NULL";
                        }

                        tmpNode = devNode.ChildNodes[invnNr].SelectSingleNode ("./INVESTMENT_SIZE");
                        if (tmpNode != null) {
                            data.investmentSize = tmpNode.InnerText;
                        }
                        else {
                            data.investmentSize = "NULL";
                        }

                        tmpNode = devNode.ChildNodes[invnNr].SelectSingleNode ("./APP_VERSION");
                        if (tmpNode != null) {
                            data.appVersion = int.Parse (tmpNode.InnerText);
                        }
                        else {
                            data.appVersion = 0;
                        }

                        // dData still holds the developer built above, so the key is e.g. "DevA
                        // InvB" for developer DevA and investment InvB, or "DevA NULL" when
                        // INVESTMENT_NAME is missing.
                        data.enabled = PlayerPrefs.GetInt (dData.name + " " + data.investmentName, 0);

                        mainData [devNr].Add (data);
                    }
				}
			}
		}
	}

	/// <summary>
	/// True once at least one developer has been parsed; a developer with zero investments still
	/// counts.
	/// </summary>
	public static bool AreMainSettingsReady ()
	{
		if (developersData.Count == 0)
			return false;

		else
			return true;
	}

    public static int GetDevelopersDataCount ()
    {
        return developersData.Count;
    }

	/// <summary>
	/// Number of parsed investments, i.e. valid invNr values are 0 to this count minus one; skipped
	/// empty elements are not counted.
	/// </summary>
	public static int GetMainSettingsCount (int devNr)
	{
		return mainData [devNr].Count;
	}

	/// <summary>
	/// Anything but -1 counts as enabled, so an entry never saved (0) and one set on (1) both
	/// return true.
	/// </summary>
	public static bool IsDeveloperEnabled(int devNr)
	{
		dData = (DevelopersData) developersData [devNr];
		if (dData.enabled == -1)
			return false;

		else
			return true;
	}

	/// <summary>
	/// Only an explicit 1 counts; a never-saved entry (0) returns false here although
	/// IsDeveloperEnabled returns true.
	/// </summary>
	public static bool IsDeveloperActive (int devNr)
	{
		dData = (DevelopersData) developersData [devNr];
		if (dData.enabled == 1)
			return true;

		else
			return false;
	}

	/// <summary>
	/// Raw value: 0 never saved, 1 set on, -1 set off.
	/// </summary>
	public static int GetDeveloperEnabledValue (int devNr)
	{
		dData = (DevelopersData) developersData [devNr];
		return dData.enabled;
	}

	/// <summary>
	/// Changes only the in-memory list; nothing reaches PlayerPrefs until SaveEnables.
	/// </summary>
	public static void SetDeveloperEnabled (int devNr, bool enable)
	{
		dData = (DevelopersData) developersData [devNr];
		if (enable)
			dData.enabled = 1;
		else
			dData.enabled = -1;

		// The cast above unboxed a copy, so without storing it back the list would keep the old
		// flag.
		developersData [devNr] = dData;
	}

	/// <summary>
	/// Returns the index of the first developer whose flag is exactly 1, or -1 when none is;
	/// never-saved developers (0) are passed over.
	/// </summary>
	public static int GetFirstEnabledDeveloper()
	{
		for (int lGroup = 0; lGroup < developersData.Count; lGroup++)
		{
			dData = (DevelopersData) developersData [lGroup];

			if (dData.enabled == 1) 
			{
				return lGroup;
			}
		}

		return -1;
	}

	/// <summary>
	/// Uses the same rule as GetFirstEnabledDeveloper: only a flag of 1 counts, so an all-zero list
	/// returns false.
	/// </summary>
	public static bool IsAtLeastOneDeveloperEnabled()
	{
		foreach (DevelopersData devEnData in developersData) 
		{
			if(devEnData.enabled == 1)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Same rule as IsDeveloperEnabled: 0 and 1 return true, only -1 returns false.
	/// </summary>
	public static bool IsInvestmentEnabled(int devNr, int invNr)
	{
		if (((MainSettingsData) mainData [devNr] [invNr]).enabled == -1)
			return false;

		else
			return true;
	}

	/// <summary>
	/// True only for an explicit 1.
	/// </summary>
	public static bool IsInvestmentActive (int devNr, int invNr)
	{
		if (((MainSettingsData) mainData [devNr] [invNr]).enabled == 1)
			return true;

		else
			return false;
	}

	public static int GetInvestmentEnabledValue (int devNr, int invNr)
	{
		return ((MainSettingsData) mainData [devNr] [invNr]).enabled;
	}

	/// <summary>
	/// Unboxes, edits and stores back the copy, as SetDeveloperEnabled does; persisted only by
	/// SaveEnables.
	/// </summary>
	public static void SetInvestmentEnabled (int devNr, int invNr, bool enable)
	{
		MainSettingsData invData = (MainSettingsData) mainData [devNr] [invNr];
		if (enable)
			invData.enabled = 1;
		else
			invData.enabled = -1;

		mainData [devNr] [invNr] = invData;
	}

	/// <summary>
	/// Investments are searched only under developers whose own flag is 1; e.g. a developer at -1
	/// with an investment at 1 still yields false.
	/// </summary>
	public static bool IsAtLeastOneInvestmentEnabled ()
	{
		for (int lGroup = 0; lGroup < developersData.Count; lGroup++) 
		{
			dData = (DevelopersData) developersData[lGroup];
			if(dData.enabled == 1)
			{
				foreach (MainSettingsData invEnData in mainData[lGroup]) 
				{
					if (invEnData.enabled == 1)
						return true;
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Checks one developer's investments regardless of that developer's own flag.
	/// </summary>
	public static bool IsAtLeastOneDevsInvestEnabled (int devNr)
	{
		foreach (MainSettingsData invEnData in mainData[devNr]) 
		{
			if (invEnData.enabled == 1)
				return true;
		}
		
		return false;
	}

	/// <summary>
	/// Writes every developer and investment flag under the keys ReadMainSettingsFromXML reads,
	/// including 0 for entries never changed, so the next parse sees the current values.
	/// </summary>
	public static void SaveEnables ()
	{
			MainSettingsData invData;
			for (int lGroup = 0; lGroup < developersData.Count; lGroup++) {
				dData = (DevelopersData)developersData [lGroup];
				PlayerPrefs.DeleteKey (dData.name);
				PlayerPrefs.SetInt (dData.name, dData.enabled);
				
				for (int lInvn = 0; lInvn < mainData[lGroup].Count; lInvn++) {
					invData = (MainSettingsData)mainData [lGroup] [lInvn];
					// Key is built as on parsing: developer name, a space, investment name.
					PlayerPrefs.DeleteKey (dData.name + " " + invData.investmentName);
					PlayerPrefs.SetInt (dData.name + " " + invData.investmentName, invData.enabled);
				}
			}
	}

    /// <summary>
    /// Names in developer index order, so names[i] belongs to devNr i.
    /// </summary>
    public static string[] GetAllDeveloperNames()
    {
        string[] names = new string[developersData.Count];
        for (int i = 0; i < developersData.Count; i++)
        {
            dData = (DevelopersData)developersData[i];
            names[i] = dData.name;
        }
        
        return names;
    }

    /// <summary>
    /// Logo names in developer index order, parallel to GetAllDeveloperNames.
    /// </summary>
    public static string[] GetAllDeveloperLogoNames ()
    {
        string[] logonames = new string[developersData.Count];

        for (int lGroup = 0; lGroup < developersData.Count; lGroup++) 
        {
            dData = (DevelopersData) developersData [lGroup];
            logonames [lGroup] = dData.logo;
        }

        return logonames;
    }

	/// <summary>
	/// Returns only the loadingscreenNamePL field for each investment, indexed by invNr.
	/// </summary>
	public static string[] GetAllLoadingScreenNames (int devNr)
	{
		string[] lscrnames = new string[mainData [devNr].Count];

		for (int lInvn = 0; lInvn < mainData[devNr].Count; lInvn++) 
		{
			data = (MainSettingsData) mainData [devNr] [lInvn];
			lscrnames [lInvn] = data.loadingscreenNamePL;
		}

		return lscrnames;
	}

	public static string GetLoadingScreenName (int devNr, int invNr)
	{
		data = (MainSettingsData) mainData [devNr] [invNr];
        return data.loadingscreenNamePL;
	}

	/// <summary>
	/// Returns an unboxed copy; changing it leaves the table as is, so flags must be changed
	/// through SetInvestmentEnabled.
	/// </summary>
	public static MainSettingsData GetInvestmentData (int devNr, int invNr)
	{
		return (MainSettingsData)mainData [devNr] [invNr];
	}

	public static string GetInvestmentName (int devNr, int invNr)
	{
        return ((MainSettingsData) mainData [devNr] [invNr]).investmentName;
	}

	/// <summary>
	/// Returns the size as stored text, "NULL" when the element was missing.
	/// </summary>
	public static string GetInvestmentSize (int devNr, int invNr)
	{
		return ((MainSettingsData)mainData [devNr] [invNr]).investmentSize;
	}
	
	public static int GetInvestmentAppVersion (int devNr, int invNr)
	{
        return ((MainSettingsData) mainData [devNr] [invNr]).appVersion;
	}

	/// <summary>
	/// Coroutine that must be driven by StartCoroutine: sections run in the order camera, daytime,
	/// display, flat list, flat data, flat models, asset bundles, and each yield waits for the
	/// named controller's start coroutine before later sections are read.
	/// </summary>
	public IEnumerator ReadSettingsFromXML (string xml)
	{
		XmlDocument xmlText = new XmlDocument ();
		xmlText.LoadXml(xml);

		// The leading // matches the element anywhere in the document; when it is missing or empty
		// only a warning is logged and orbit availability is never set.
		XmlNode tmpNode = xmlText.SelectSingleNode("//GUI/TOUR_MODE");
		if (tmpNode != null)
		{
			if(tmpNode.ChildNodes.Count != 0)
			{
				//--------------
				// ORBITAL MODE
				//--------------
				XmlNode camModesNode = tmpNode.SelectSingleNode("./CAMERA_MODES");
				if(camModesNode != null)
				{
					XmlNode availNode = camModesNode.SelectSingleNode("./FOR_DUMMIES");
					if(availNode != null)
					{
						// Comparison is exact and case-sensitive, so "true" or "YES" give false;
						// FOR_DUMMIES must carry an AVAILABLE attribute or this throws.
						if(availNode.Attributes["AVAILABLE"].Value == "TRUE")
						{
							CameraControllerBehaviour.Instance().SetOrbitCameraAvailable(true);
						}
						else
						{
							CameraControllerBehaviour.Instance().SetOrbitCameraAvailable(false);
						}
					}
					else
					{
						CameraControllerBehaviour.Instance().SetOrbitCameraAvailable(false);
					}

					XmlNode startingNode = camModesNode.SelectSingleNode("./STARTING_MODE");
					if(startingNode != null)
					{
						// Values 0, 1 and 2 map to FREE, FPS and ORBITAL; any other number,
						// including negatives, is cast to ViewMode unchanged.
						int tempInt = int.Parse(startingNode.InnerText);
						switch(tempInt)
						{
						case 0:
							CameraControllerBehaviour.Instance().SetStartingViewMode(ViewMode.FREE);
							break;
							
						case 1:
							CameraControllerBehaviour.Instance().SetStartingViewMode(ViewMode.FPS);
							break;
							
						case 2:
							CameraControllerBehaviour.Instance().SetStartingViewMode(ViewMode.ORBITAL);
							break;
							
						default:
							CameraControllerBehaviour.Instance().SetStartingViewMode((ViewMode)tempInt);
							break;
						}
					}
				
				}
				else
				{
					// Without CAMERA_MODES the orbit camera is turned off and no starting mode is
					// set.
					CameraControllerBehaviour.Instance().SetOrbitCameraAvailable(false);
				}


				//-------------------------
				// CONTROLLER PARAMETERS
				//-------------------------
				XmlNode paramsNode = tmpNode.SelectSingleNode("./CAMERA_CONTROLLER_SETS");
				if(paramsNode != null)
				{
					if(paramsNode.ChildNodes.Count != 0)
					{
						XmlNode setNode = null;
						XmlNode dataNode = null;
						XmlNode vecNode = null; 

						// Only SET_0 to SET_9 are looked up; numbering may have gaps, and sets
						// named from SET_10 up are ignored.
						for (int i = 0; i < 10; i++) 
						{
							// Each value starts at -1 (the position at -1 per axis), so any
							// element not given reaches AddCameraParams as -1.
							int 	_modeNr	= -1;
							float	_height = -1.0f;
							float	_radius	= -1.0f;
							float	_stpOff	= -1.0f;
							float	_slpLim	= -1.0f;
							float	_movFac	= -1.0f;
							float	_gravFc = -1.0f;
							Vector3 _locPos = -Vector3.one; 
							int 	_camFov	= -1;
							float 	_nearCP	= -1.0f;
							setNode = paramsNode.SelectSingleNode("./SET_" + i);
							if (setNode != null) 
							{
								//------------
								//View mode
								//------------
								dataNode = setNode.SelectSingleNode("./VIEW_MODE");
								if(dataNode != null)
									_modeNr = int.Parse(dataNode.InnerText);
									
								//---------
								//Height
								//---------
								dataNode = setNode.SelectSingleNode("./HEIGHT");
								// InvariantCulture makes "2.5" parse as 2.5 even on devices whose
								// locale uses a comma as decimal separator.
								if(dataNode != null)
									_height = float.Parse(dataNode.InnerText, CultureInfo.InvariantCulture);

								//--------
								//Radius
								//--------
								dataNode = setNode.SelectSingleNode("./RADIUS");
								if(dataNode != null)
									_radius = float.Parse(dataNode.InnerText, CultureInfo.InvariantCulture);

								//------------
								//Step offset
								//------------
								dataNode = setNode.SelectSingleNode("./STEP_OFFSET");
								if(dataNode != null)
									_stpOff = float.Parse(dataNode.InnerText, CultureInfo.InvariantCulture);

								//------------
								//Slope limit
								//------------
								dataNode = setNode.SelectSingleNode("./SLOPE_LIMIT");
								if(dataNode != null)
									_slpLim = float.Parse(dataNode.InnerText, CultureInfo.InvariantCulture);

								//---------------
								//Movement factor
								//---------------
								dataNode = setNode.SelectSingleNode("./MOVEMENT_FACTOR");
								if(dataNode != null)
									_movFac = float.Parse(dataNode.InnerText, CultureInfo.InvariantCulture);

								//--------------
								//Gravity value
								//--------------
								dataNode = setNode.SelectSingleNode("./GRAVITY_VALUE");
								if(dataNode != null)
									_gravFc = float.Parse(dataNode.InnerText, CultureInfo.InvariantCulture);

								//--------
								//Local Pos.
								//--------
								dataNode = setNode.SelectSingleNode("./LOCAL_POSITION");
								if(dataNode != null)
								{
									// Axes are read separately; e.g. only Y = 1.7 given yields
									// (-1, 1.7, -1).
									vecNode = dataNode.SelectSingleNode("./X");
									if(vecNode != null)
										_locPos.x = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);

									vecNode = dataNode.SelectSingleNode("./Y");
									if(vecNode != null)
										_locPos.y = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
									
									vecNode = dataNode.SelectSingleNode("./Z");
									if(vecNode != null)
										_locPos.z = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
								}

								//-----
								//FOV
								//-----
								dataNode = setNode.SelectSingleNode("./FOV");
								if(dataNode != null)
									_camFov = int.Parse(dataNode.InnerText);

								//-----
								//NCP
								//-----
								dataNode = setNode.SelectSingleNode("./NEAR_CLIP_PLANE");
								if(dataNode != null)
									_nearCP = float.Parse(dataNode.InnerText, CultureInfo.InvariantCulture);



								//----------------
								// ADD TO LOAD_LIST
								//----------------
								if(Mathf.Sign(_modeNr) > 0.0f)
									CameraControllerBehaviour.Instance().AddCameraParams(_modeNr, _height, _radius, _stpOff, _slpLim, 
									                                                     _movFac, _gravFc, _locPos, _camFov, _nearCP);
								else
									CameraControllerBehaviour.Instance().AddCameraParams(i + 1, _height, _radius, _stpOff, _slpLim, 
									                                                     _movFac, _gravFc, _locPos, _camFov, _nearCP);

							}
						}
					}
				}
			}
			else
			{
				Debug.LogWarning("Can't read data in VIEW part of the INI file!");
			}
		}
		else
		{
			Debug.LogWarning("Can't read data in VIEW part of the INI file!");
		}

		// Called on every path, after all camera sets found have been added, even when the camera
		// section was missing.
		CameraControllerBehaviour.Instance().StartCamera();


		//--------------------------------------------------
		// AMBIENT OCCLUSION, LIGHTMAPS AND DAYTIMES CONTENT
		//--------------------------------------------------
		tmpNode = xmlText.SelectSingleNode("//GUI/DAYTIME");
		if (tmpNode != null)
		{
			if(tmpNode.ChildNodes.Count != 0)
			{
				// Set in every branch that registers zero lightmap sets, so the ambient occlusion
				// node is examined only when no lightmaps are used.
				bool checkAO = false;

				//-----------------
				// LIGHTMAPS CONTENT
				//-----------------
				XmlNode lightmapNode = tmpNode.SelectSingleNode("./LIGHTMAPS");
				if(lightmapNode != null)
				{
					// LIGHTMAPS must carry an AVAILABLE attribute; only the exact value "TRUE"
					// reads its content.
					if(lightmapNode.Attributes["AVAILABLE"].Value == "TRUE")
					{
                        if (lightmapNode.ChildNodes.Count != 0)
                        {
                            //-----------------------------------
                            // READ NUMBER OF LIGHTMAPABLE OBJECTS
                            //-----------------------------------
                            int numberOfLmObj = 0;
                            XmlNode valueNode = lightmapNode.SelectSingleNode("./NUMBER_OF_LM_OBJ");
						    if(valueNode != null)
						    {
							    numberOfLmObj = int.Parse(valueNode.InnerText);
						    }
						
						    //-------------------------------
						    // READ BUNDLE NAMES BUNDLE FOLDER
						    //-------------------------------
						    valueNode = lightmapNode.SelectSingleNode("./LM_BUNDLES");
						    // Lightmaps need a non-zero object count and at least one bundle; e.g.
						    // NUMBER_OF_LM_OBJ 12 with two LM_BUNDLES children gives
						    // InitLightmapSets(2), then AddLightmapData(0, name, 12, v) and
						    // AddLightmapData(1, name, 12, v).
						    if(numberOfLmObj != 0 && valueNode != null && valueNode.ChildNodes.Count != 0)
						    {
							    DaytimesControllerBehaviour.Instance().InitLightmapSets(valueNode.ChildNodes.Count);
							
							    for(int i = 0; i < valueNode.ChildNodes.Count; i++)
							    {
								    string bundleName = valueNode.ChildNodes[i].InnerText;
								    int bundleVersion = 0;
								    // VERSION is optional per bundle and defaults to 0.
								    if(valueNode.ChildNodes[i].Attributes["VERSION"] != null)
								        bundleVersion = int.Parse(valueNode.ChildNodes[i].Attributes["VERSION"].Value);
								
								    DaytimesControllerBehaviour.Instance().AddLightmapData(i, bundleName, numberOfLmObj, bundleVersion);
							    }
						    }
						    else
						    {
							    DaytimesControllerBehaviour.Instance().InitLightmapSets(0);
							    checkAO = true;					
						    }
                        }
                        else
                        {
                            DaytimesControllerBehaviour.Instance().InitLightmapSets(0);
                            checkAO = true;					
                        }
					}
					else
					{
						DaytimesControllerBehaviour.Instance().InitLightmapSets(0);
						checkAO = true;					
					}
				}
				else
				{
					DaytimesControllerBehaviour.Instance().InitLightmapSets(0);
					checkAO = true;
				}

				//------------------
				// AMBIENT OCULUSION
				//------------------
				if(checkAO)
				{
					XmlNode aoNode = tmpNode.SelectSingleNode("./AMBIENT_OCCLUSION");
					if(aoNode != null)
					{
						if(aoNode.Attributes["AVAILABLE"].Value == "TRUE")
						{
                            if (aoNode.ChildNodes.Count != 0)
                            {
							    Debug.Log("ERROR: AO JEST DOSTEPNE A BRAKUJE FRAGMENTU KODU DO JEGO OBSŁUGI! ");
						    }
						}
					}
				}

				//-------
				// FOG
				//-------
				float fogStart = 350.0f;
				float fogEnd = 500.0f;
				XmlNode fogNode = tmpNode.SelectSingleNode("./FOG");
				if(fogNode != null)
				{
					if(fogNode.ChildNodes.Count != 0)
					{
						XmlNode valueNode = fogNode.SelectSingleNode("./START_DISTANCE");
						if(valueNode != null)
						{
							fogStart = float.Parse(valueNode.InnerText, CultureInfo.InvariantCulture);
						}
						valueNode = fogNode.SelectSingleNode("./END_DISTANCE");
						if(valueNode != null)
						{
							fogEnd = float.Parse(valueNode.InnerText, CultureInfo.InvariantCulture);
						}
					}
				}
				DaytimesControllerBehaviour.Instance().InitFogSettings(fogStart, fogEnd);

				//-------------
				// DAYTIME SETS
				//-------------
				XmlNode daytimeNode = tmpNode.SelectSingleNode("./DT_SETS");
				if(daytimeNode != null)
				{
					// DT_SETS must carry AVAILABLE; any other value, an empty node or a missing
					// node registers zero daytimes.
					if(daytimeNode.Attributes["AVAILABLE"].Value == "TRUE")
					{
                        if (daytimeNode.ChildNodes.Count != 0)
                        {
                            // Slots are sized by the child count and filled by looking up SET_1 to
                            // SET_n by name, so children must be numbered from 1.
                            DaytimesControllerBehaviour.Instance().InitDaytimesData(daytimeNode.ChildNodes.Count);
                            for (int i = 1; i <= daytimeNode.ChildNodes.Count; i++)
                            {
                                // Defaults for one daytime; each is replaced only by an element
                                // present in its set.
                                int _daytimeNr = i;
                                int _startH = 0;
                                int _endH = 23;
                                int _skyNr = 1;
                                Vector3 _lightRot = new Vector3(60.0f, 180.0f, 0.0f);
                                Color _lightCol = new Color(1.0f, 1.0f, 1.0f);
                                float _lightIntens = 0.5f;
                                float _shadStr = 0.8f;
                                Color _ambiCol = new Color(0.5f, 0.5f, 0.5f);
                                float _blI = 0.2f;
                                float _blT = 0.6f;
                                Color _fogCol = new Color(0.5f, 0.5f, 0.5f);

                                XmlNode valueNode = null;
                                XmlNode vecNode = null;
								// When SET_i is missing the slot is still added, with all defaults
								// and daytime number i.
								XmlNode daytimeSetNode = daytimeNode.SelectSingleNode("./SET_" + i);
								if(daytimeSetNode != null)
								{
									if(daytimeNode.ChildNodes.Count != 0)
									{
										//NAME / NR DAYTINE
										valueNode = daytimeSetNode.SelectSingleNode("./NAME_NR");
										if(valueNode != null)
											_daytimeNr = int.Parse(valueNode.InnerText);
										
										//START HOUR
										valueNode = daytimeSetNode.SelectSingleNode("./START_HOUR");
										if(valueNode != null)
											_startH = int.Parse(valueNode.InnerText);

										//END HOUR
										valueNode = daytimeSetNode.SelectSingleNode("./END_HOUR");
										if(valueNode != null)
											_endH = int.Parse(valueNode.InnerText);

										//SKYBOX NUMBER
										valueNode = daytimeSetNode.SelectSingleNode("./SKYBOX_NR");
										if(valueNode != null)
											_skyNr = int.Parse(valueNode.InnerText);

										//LIGHT ROTATION
										valueNode = daytimeSetNode.SelectSingleNode("./LIGHT_ROTATION");
										if(valueNode != null)
										{
											vecNode = valueNode.SelectSingleNode("./X");
											if(vecNode != null)
												_lightRot.x = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
																	
											vecNode = valueNode.SelectSingleNode("./Y");
											if(vecNode != null)
												_lightRot.y = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
																	
											vecNode = valueNode.SelectSingleNode("./Z");
											if(vecNode != null)
												_lightRot.z = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
										}

										//LIGHT COLOR
										valueNode = daytimeSetNode.SelectSingleNode("./LIGHT_COLOR");
										if(valueNode != null)
										{
											vecNode = valueNode.SelectSingleNode("./R");
											if(vecNode != null)
												_lightCol.r = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
											
											vecNode = valueNode.SelectSingleNode("./G");
											if(vecNode != null)
												_lightCol.g = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
											
											vecNode = valueNode.SelectSingleNode("./B");
											if(vecNode != null)
												_lightCol.b = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
										}

										//LIGHT INTENSITY
										valueNode = daytimeSetNode.SelectSingleNode("./LIGHT_INTENSITY");
										if(valueNode != null)
											_lightIntens = float.Parse(valueNode.InnerText, CultureInfo.InvariantCulture);

										//SHADOW STRENGTH
										valueNode = daytimeSetNode.SelectSingleNode("./SHADOW_STRENGTH");
										if(valueNode != null)
											_shadStr = float.Parse(valueNode.InnerText, CultureInfo.InvariantCulture);
					
										//AMBIENT COLOR
										valueNode = daytimeSetNode.SelectSingleNode("./AMBIENT_COLOR");
										if(valueNode != null)
										{
											vecNode = valueNode.SelectSingleNode("./R");
											if(vecNode != null)
												_ambiCol.r = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
											
											vecNode = valueNode.SelectSingleNode("./G");
											if(vecNode != null)
												_ambiCol.g = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
											
											vecNode = valueNode.SelectSingleNode("./B");
											if(vecNode != null)
												_ambiCol.b = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
										}

										//BLOOM INTENSITY
										valueNode = daytimeSetNode.SelectSingleNode("./BLOOM_INTENSITY");
										if(valueNode != null)
											_blI = float.Parse(valueNode.InnerText, CultureInfo.InvariantCulture);

										//BLOOM THRESHHOLD
										valueNode = daytimeSetNode.SelectSingleNode("./BLOOM_THRESHHOLD");
										if(valueNode != null)
											_blT = float.Parse(valueNode.InnerText, CultureInfo.InvariantCulture);

										//FOG COLOR
										valueNode = daytimeSetNode.SelectSingleNode("./FOG_COLOR");
										if(valueNode != null)
										{
											vecNode = valueNode.SelectSingleNode("./R");
											if(vecNode != null)
												_fogCol.r = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
											
											vecNode = valueNode.SelectSingleNode("./G");
											if(vecNode != null)
												_fogCol.g = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
											
											vecNode = valueNode.SelectSingleNode("./B");
											if(vecNode != null)
												_fogCol.b = float.Parse(vecNode.InnerText, CultureInfo.InvariantCulture);
										}
										else
										{
											// Without FOG_COLOR, skybox numbers 0, 1 and 2 get
											// fixed fog colours; any other skybox number keeps the
											// gray default.
											switch(_skyNr)
											{
											case 0:
												_fogCol = new Color(0.321f, 0.321f, 0.282f);
												break;
												
											case 1:
												_fogCol = new Color(0.451f, 0.502f, 0.608f);
												break;
												
											case 2:
												_fogCol = new Color(0.286f, 0.251f, 0.219f);
												break;
											}
										}
									}
								}
							
								// Slot index is i-1, so SET_1 fills slot 0 and SET_n fills slot
								// n-1.
								DaytimesControllerBehaviour.Instance().AddDaytimeData(i-1, _daytimeNr, _startH, _endH, _skyNr, _lightRot, _lightCol, _lightIntens, _shadStr, _ambiCol, _blI, _blT, _fogCol);
							}
						}
						else
						{
							DaytimesControllerBehaviour.Instance().InitDaytimesData(0);
						}
					}
					else
					{
						DaytimesControllerBehaviour.Instance().InitDaytimesData(0);
					}
				}
				else
				{
					DaytimesControllerBehaviour.Instance().InitDaytimesData(0);
				}
			}
			else
			{
				// NO DATA IN XML FILE
				DaytimesControllerBehaviour.Instance().InitDaytimesData(0);
				DaytimesControllerBehaviour.Instance().InitLightmapSets(0);
			}
		}
		else
		{
			// NO DATA IN XML FILE
			DaytimesControllerBehaviour.Instance().InitDaytimesData(0);
			DaytimesControllerBehaviour.Instance().InitLightmapSets(0);
		}
		// Waits for the daytime controller's start coroutine to finish before the display section
		// is read.
		yield return StartCoroutine(DaytimesControllerBehaviour.Instance().StartDaytime());

		//-------------------
		// DISPLAY CONTROLLER
		//-------------------
		DisplayControllerBehaviour scrDCB = DisplayControllerBehaviour.Instance();
		// When DISPLAY is missing or empty no display method is called at all, DisplayStart
		// included.
		tmpNode = xmlText.SelectSingleNode("//GUI/DISPLAY");
		if (tmpNode != null)
		{
			if(tmpNode.ChildNodes.Count != 0)
			{
				scrDCB.InitDisplayData ();
				XmlNode itemNode;
				// Eight slots, matched to DisplayType by casting each case value; a slot number
				// matching none of the listed values is added as unavailable.
				for(int i = 0; i < 8; i++)
				{
					switch(i)
					{
					case (int)DisplayType.FlatsStatus:
						itemNode = tmpNode.SelectSingleNode("./FLATS_STATUS");
						break;
						
					case (int)DisplayType.Surroundings:
						// HOUSES is preferred; SURROUNDING_BUILDINGS is read only when HOUSES is
						// missing.
						itemNode = tmpNode.SelectSingleNode("./HOUSES");
						if(itemNode == null)
						{
							itemNode = tmpNode.SelectSingleNode("./SURROUNDING_BUILDINGS");
						}
						break;
						
					case (int)DisplayType.Plants:
						itemNode = tmpNode.SelectSingleNode("./PLANTS");
						break;

					case (int)DisplayType.People:
						itemNode = tmpNode.SelectSingleNode("./PEOPLE");
						break;
						
					case (int)DisplayType.Cars:
						itemNode = tmpNode.SelectSingleNode("./CARS");
						break;

					case (int)DisplayType.UndergroundGarage:
						itemNode = tmpNode.SelectSingleNode("./UNDERGROUND_GARAGE");
						break;

					case (int)DisplayType.ParkingPlacesStatus:
						itemNode = tmpNode.SelectSingleNode("./PARKING_PLACES_STATUS");
						break;

					case (int)DisplayType.InfoPoints:
						itemNode = tmpNode.SelectSingleNode("./INFO_POINTS");
						break;
						
					default:
						itemNode = null;
						break;
					}
					
					if(itemNode != null)
					{
						// Each item element present must carry AVAILABLE; only "TRUE" marks it
						// available.
						if(itemNode.Attributes["AVAILABLE"].Value == "TRUE")
						{
							scrDCB.AddDisplayData(i, true);
							
							// ACTIVE is optional and read only for available items; when absent no
							// activity call is made for that slot.
							if(itemNode.Attributes["ACTIVE"] != null)
							{
								if(itemNode.Attributes["ACTIVE"].Value == "TRUE")
								{
									scrDCB.AddDisplayDataActivity(i, true);
								}
								else
								{
									scrDCB.AddDisplayDataActivity(i, false);
								}
							}
						}
						else
						{
							scrDCB.AddDisplayData(i, false);
						}
					}
					else
					{
						scrDCB.AddDisplayData(i, false);
					}
				}
				scrDCB.DisplayStart();
			}
		}

		//-------------------
		// FLAT LIST_CONTROLLER
		//-------------------
		FlatListControllerBehaviour scrFLCB = FlatListControllerBehaviour.Instance();
		tmpNode = xmlText.SelectSingleNode("//GUI/FLAT_LIST");
		// A missing node or any AVAILABLE value other than "TRUE" turns the flat list off; the
		// node must have AVAILABLE when present.
		if (tmpNode != null && tmpNode.Attributes["AVAILABLE"].Value == "TRUE")
		{
			scrFLCB.SetFlatListAvailable(true, "WD", string.Empty);
		}
		else
		{
			scrFLCB.SetFlatListAvailable(false, "WD", string.Empty);
		}

		//---------------
		// FLAT CONTROLLER
		//---------------
		tmpNode = xmlText.FirstChild.SelectSingleNode ("//FLAT_DATA");
		if (tmpNode != null && tmpNode.Attributes["AVAILABLE"].Value == "TRUE")
		{
			// Found by object name; when no such object exists only an error is logged and the
			// whole flat data setup is skipped.
			GameObject fController = GameObject.Find("flats_controller");
			if(fController != null)
			{		
				FlatsControllerBehaviour scrFCB = fController.GetComponent<FlatsControllerBehaviour>();
				// InitFlatData runs first, and all URL, node name and status setters are called
				// before FlatDatabaseStart is awaited below.
				scrFCB.InitFlatData();

				//GET DATABASE ADDRESS
				string[] _dbUrls;
				XmlNode dataNode = tmpNode.SelectSingleNode("./DATABASE_URLS");
				if(dataNode != null && dataNode.Attributes["AVAILABLE"].Value == "TRUE")
				{
					// One URL per child element in document order; a missing or unavailable node
					// gives an empty array rather than null.
					_dbUrls = new string[dataNode.ChildNodes.Count];
					for(int i = 0; i < dataNode.ChildNodes.Count; i++)
						_dbUrls[i] = dataNode.ChildNodes[i].InnerText;
				}
				else
				{
					_dbUrls = new string[0];
				}


                //GET DATABASE BACKUP ADDRESS
                string[] _dbBackupUrls;
                dataNode = tmpNode.SelectSingleNode ("./DATABASE_BACKUP_NAMES");
                if (dataNode != null && dataNode.Attributes ["AVAILABLE"].Value == "TRUE") {
					_dbBackupUrls = new string[dataNode.ChildNodes.Count];
                    for (int i = 0; i < dataNode.ChildNodes.Count; i++) {
						// On the web player platforms a random number from 0 to 9999999 is
						// appended, e.g. "backup.xml?fakeParam=42", so each run requests a
						// different URL; other platforms use the text as is.
						if(Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer)
							_dbBackupUrls [i] = dataNode.ChildNodes [i].InnerText + "?fakeParam=" + Random.Range(0, 10000000);
						else
							_dbBackupUrls [i] = dataNode.ChildNodes [i].InnerText;
					}
                } else {
					_dbBackupUrls = new string[0];
                }

                //SET ADDRESSES NOW
                scrFCB.AddDatabaseUrls(_dbUrls, _dbBackupUrls);


                //GET FLAT & GARAGE NAME
                string _idN = "NULL";
				string _bloN = "NULL";
				string _flaN = "NULL";
				string _desN = "NULL";
				string _staN = "NULL";
				string _floN = "NULL";
				string _surN = "NULL";
				string _pm2N = "NULL";
				string _priN = "NULL";
                string _skeN = "NULL";
                dataNode = tmpNode.SelectSingleNode("./NODE_STRUCTURE");
                if (dataNode != null && dataNode.ChildNodes.Count != 0) {
                    XmlNode valueNode = null;
					
					//_idNName
					valueNode = dataNode.SelectSingleNode("./ID_NODE_NAME");
					if(valueNode != null)
						_idN = valueNode.InnerText;

					//_bloNName
					valueNode = dataNode.SelectSingleNode("./BLOCK_NR_NAME");
					if(valueNode != null)
						_bloN = valueNode.InnerText;

					//_flaNName
					valueNode = dataNode.SelectSingleNode("./FLAT_NR_NAME");
					if(valueNode != null)
						_flaN = valueNode.InnerText;

					//_desNName
					valueNode = dataNode.SelectSingleNode("./DESCRIPTION_NAME");
					if(valueNode != null)
						_desN = valueNode.InnerText;
					
					//_staNName
					valueNode = dataNode.SelectSingleNode("./STATUS_NAME");
					if(valueNode != null)
						_staN = valueNode.InnerText;

					//_floNName
					valueNode = dataNode.SelectSingleNode("./FLOOR_NR_NAME");
					if(valueNode != null)
						_floN = valueNode.InnerText;

					//_surNName
					valueNode = dataNode.SelectSingleNode("./SURFACE_NAME");
					if(valueNode != null)
						_surN = valueNode.InnerText;

					//_pm2NName
					valueNode = dataNode.SelectSingleNode("./PRICE_M2_NAME");
					if(valueNode != null)
						_pm2N = valueNode.InnerText;

					//_priNName
					valueNode = dataNode.SelectSingleNode("./PRICE_NAME");
					if(valueNode != null)
						_priN = valueNode.InnerText;

                    //_skeNName
                    valueNode = dataNode.SelectSingleNode("./SKETCH_URL_NAME");
                    if(valueNode != null)
                        _skeN = valueNode.InnerText;

					//_garage
					valueNode = dataNode.SelectSingleNode("./GARAGE");
					// SetGarageName is called only when GARAGE is present; no default is passed
					// otherwise.
					if(valueNode != null)
						scrFCB.SetGarageName(valueNode.InnerText);
				}

				//SET FLAT NODE STRUCTURE NAMES
				scrFCB.AddNodeData(_idN, _bloN, _flaN, _desN, _staN, _floN, _surN, _pm2N, _priN, _skeN);


                //READ ADDITIONAL DATES
				string _stFrN = "wolne";
				string _stSoN = "sprzedane";
				string _stReN = "rezerwacja";
                string _skUrlB = string.Empty;
                dataNode = tmpNode.SelectSingleNode("./ADDITIONAL_DATA");
                if (dataNode != null && dataNode.ChildNodes.Count != 0) {
                    XmlNode valueNode = null;

					//_stFreName
					valueNode = dataNode.SelectSingleNode("./STATUS_FREE_NAME");
					if(valueNode != null)
						_stFrN = valueNode.InnerText;

					//_stSoldName
					valueNode = dataNode.SelectSingleNode("./STATUS_SOLD_NAME");
					if(valueNode != null)
						_stSoN = valueNode.InnerText;

					//_stReseName
					valueNode = dataNode.SelectSingleNode("./STATUS_RESERVED_NAME");
					if(valueNode != null)
						_stReN = valueNode.InnerText;

					//_skUrlB
					valueNode = dataNode.SelectSingleNode("./SKETCH_URL_BASE");
					if(valueNode != null)
						_skUrlB = valueNode.InnerText;
				}

				//SET ADDITIONAL DATES
				scrFCB.AddAdditionalData(_stFrN, _stSoN, _stReN, _skUrlB);


				//  databaseStart()
				yield return StartCoroutine(scrFCB.FlatDatabaseStart());

			}
			else
			{
				Debug.Log("ERROR: can't find flats_controller!");
			}
		}
		
		//---------------------------
		// FLAT MODELS (Building 3Ds)
		//---------------------------
		tmpNode = xmlText.FirstChild.SelectSingleNode ("//FLAT_MODELS");
		// Flat model flags go to the same flats_controller object, looked up again by name.
		if (tmpNode != null && tmpNode.Attributes["AVAILABLE"].Value == "TRUE")
		{
			GameObject fController = GameObject.Find("flats_controller");
			if(fController != null)
			{		
				FlatsControllerBehaviour scrFCB = fController.GetComponent<FlatsControllerBehaviour>();
				// FOLDER is required whenever FLAT_MODELS is available.
				scrFCB.SetFlatModelsAvailable(true, tmpNode.Attributes["FOLDER"].Value);

                // Each following attribute is optional: its setter runs only when it is present,
                // with true only for the exact value "TRUE".
                if (tmpNode.Attributes["ID_FROM"] != null)
                    scrFCB.SetFlatModelsIDSource(tmpNode.Attributes["ID_FROM"].Value);
				
				if(tmpNode.Attributes["BLOCK_MAN_LIST"] != null)
					scrFCB.SetBlockManList(tmpNode.Attributes["BLOCK_MAN_LIST"].Value == "TRUE");

				if(tmpNode.Attributes["BLOCK_FURNISHING"] != null)
					scrFCB.SetBlockFurnishing(tmpNode.Attributes["BLOCK_FURNISHING"].Value == "TRUE");

				if(tmpNode.Attributes["USER_PROJECTS"] != null)
					scrFCB.SetUserProjects(tmpNode.Attributes["USER_PROJECTS"].Value == "TRUE");

                if(tmpNode.Attributes["UNITY_BUNDLES"] != null)
					scrFCB.SetUnityBundles(tmpNode.Attributes["UNITY_BUNDLES"].Value == "TRUE");

				if(tmpNode.Attributes["BLOCK_FLAT_EDITOR"] != null)
					scrFCB.SetBlockFlatEditor(tmpNode.Attributes["BLOCK_FLAT_EDITOR"].Value == "TRUE");
			}
			else
			{
				Debug.Log("ERROR: can't find flats_controller!");
			}
		}


		//-------------------------
		// ADDITIONAL BUNDLES DATA
		//-------------------------
		tmpNode = xmlText.SelectSingleNode("//ASSET_BUNDLES");
		// ASSET_BUNDLES must carry AVAILABLE; only "TRUE" with children processes the four bundle
		// slots.
		if (tmpNode != null && tmpNode.Attributes["AVAILABLE"].Value == "TRUE")
		{
			if(tmpNode.ChildNodes.Count != 0)
			{
				string _dlcType = string.Empty;
				XmlNode bundleNode;
				// Four fixed slots in the order plants, items, people, cars; each is started and
				// awaited before the next is read.
				for (int i = 0; i < 4; i++)
				{
					switch(i)
					{
					case 0:
						bundleNode = tmpNode.SelectSingleNode("./PLANTS_BUNDLE");
						break;
						
					case 1:
						bundleNode = tmpNode.SelectSingleNode("./ITEMS_BUNDLE");
						break;

					case 2:
						bundleNode = tmpNode.SelectSingleNode("./PEOPLE_BUNDLE");
						break;

					case 3:
						bundleNode = tmpNode.SelectSingleNode("./CARS_BUNDLE");
						break;

					default:
						bundleNode = null;
						break;
					}
					
					if(bundleNode != null && bundleNode.Attributes["AVAILABLE"].Value == "TRUE")
					{
						if(bundleNode.ChildNodes.Count != 0)
						{
							// The TYPE attribute, not the element name, decides the content type
							// passed on and the branch taken below.
							_dlcType = bundleNode.Attributes["TYPE"].Value;
							AdditionalContentController.Instance().InitializeDlcData(_dlcType, bundleNode.ChildNodes.Count);

							for(int j = 0; j < bundleNode.ChildNodes.Count; j++)
							{
								// NAME and INI_NAME default to empty strings when missing; the
								// entry is still added at index j.
								string _bName = string.Empty;
								string _iName = string.Empty;
								
								XmlNode valueNode = null;
								XmlNode dataSet = bundleNode.ChildNodes[j];
								{
									//BUNDLE NAME
									valueNode = dataSet.SelectSingleNode("./NAME");
									if(valueNode != null)
										_bName = valueNode.InnerText;
									
									//INI NAME
									valueNode = dataSet.SelectSingleNode("./INI_NAME");
									if(valueNode != null)
										_iName = valueNode.InnerText;
								}
								
								AdditionalContentController.Instance().AddDlcData(_dlcType, j, _bName, _iName);
							}

							// Only PEOPLE and CARS types read STATIC and DYNAMIC, which must then
							// be present; every other type starts with both false.
							if(_dlcType != "PEOPLE" && _dlcType != "CARS")
							{
								yield return StartCoroutine(AdditionalContentController.Instance().DlcStart(_dlcType, false, false));
							}
							else
							{
								bool isStatic = false;
								bool isDynamic = false;
								if(bundleNode.Attributes["STATIC"].Value == "TRUE")
									isStatic = true;
								if(bundleNode.Attributes["DYNAMIC"].Value == "TRUE")
									isDynamic = true;

								yield return StartCoroutine(AdditionalContentController.Instance().DlcStart(_dlcType, isStatic, isDynamic));
							}
						}
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Returns a new SkyboxData: the name falls back to "NULL" and the version to -1 when their
	/// elements are missing; a non-numeric VERSION throws.
	/// </summary>
	public SkyboxData ReadDataForSkybox (string xml)
	{
		SkyboxData tmpSkyData = new SkyboxData();

		XmlNode tmpNode;

		XmlDocument xmlText = new XmlDocument ();
		xmlText.LoadXml(xml);
		
		//GET NAME
		tmpNode = xmlText.SelectSingleNode("//BUNDLE_CONTENT/SKYBOX_NAME");
		if (tmpNode != null) 
		{
			tmpSkyData.name = tmpNode.InnerText;
		}
		else 
		{
			tmpSkyData.name = "NULL";
		}

		//GET VERSION
		tmpNode = xmlText.SelectSingleNode ("//BUNDLE_CONTENT/VERSION");
		if (tmpNode != null) {
			tmpSkyData.version = int.Parse (tmpNode.InnerText);
		} else {
			tmpSkyData.version = -1;
		}


		return tmpSkyData;
	}

    /// <summary>
    /// Fills the caller's struct through ref; only the fields assigned here change, and a missing
    /// or empty BUNDLE_CONTENT only marks the data as not OK and logs.
    /// </summary>
    public void ReadAdditionalContentData(ref AdditionalContentController.DlcData data, string xml, AdditionalContentController.ContentType type)
    {
        XmlDocument xmlText = new XmlDocument();
        xmlText.LoadXml(xml);

        XmlNode tmpNode = xmlText.SelectSingleNode("//BUNDLE_CONTENT");
        if (tmpNode != null)
        {
            if (tmpNode.ChildNodes.Count != 0)
            {
                //GET VERSION
                data.bundleVersion = 0;
                // VERSION attribute is optional; without it the bundle version is 0.
                if (tmpNode.Attributes["VERSION"] != null)
                {
                    data.bundleVersion = int.Parse(tmpNode.Attributes["VERSION"].Value);
                }

                //GET DATA
                tmpNode = tmpNode.SelectSingleNode("./PREFABS");
                data.objNames = new string[tmpNode.ChildNodes.Count];
                data.texNames = new string[tmpNode.ChildNodes.Count][];

                // isStatic and isDynamic are allocated and filled only for Cars; other types leave
                // those fields as the caller passed them.
                if (type == AdditionalContentController.ContentType.Cars)
                {
                    data.isStatic = new bool[tmpNode.ChildNodes.Count];
                    data.isDynamic = new bool[tmpNode.ChildNodes.Count];
                }

                // The body walks down to prefab i and then to its second child, and the increment
                // climbs two parent steps back to PREFABS, so the condition always reads the
                // PREFABS child count; e.g. with two prefabs the walk is PREFABS, prefab 0, its
                // list, back to PREFABS, prefab 1, its list, back to PREFABS.
                for (int i = 0; i < tmpNode.ChildNodes.Count; tmpNode = tmpNode.ParentNode, tmpNode = tmpNode.ParentNode, i++)
                {
                    tmpNode = tmpNode.ChildNodes[i];


                    if (type == AdditionalContentController.ContentType.Cars)
                    {
                        // Defaults to true; only the exact value "FALSE" gives false, so "false"
                        // in lower case still means true, and the same holds for DYNAMIC below.
                        if (tmpNode.Attributes["STATIC"] != null)
                        {
                            if (tmpNode.Attributes["STATIC"].Value == "FALSE")
                            {
                                data.isStatic[i] = false;
                            }
                            else
                            {
                                data.isStatic[i] = true;
                            }
                        }
                        else
                        {
                            data.isStatic[i] = true;
                        }


                        if (tmpNode.Attributes["DYNAMIC"] != null)
                        {
                            if (tmpNode.Attributes["DYNAMIC"].Value == "FALSE")
                            {
                                data.isDynamic[i] = false;
                            }
                            else
                            {
                                data.isDynamic[i] = true;
                            }
                        }
                        else
                        {
                            data.isDynamic[i] = true;
                        }
                    }

                    //GET OBJECT NAMES
                    data.objNames[i] = tmpNode.ChildNodes[0].InnerText;


                    //GET TEXUTRE NAMES
                    tmpNode = tmpNode.ChildNodes[1];
                    // The texture list must carry AVAILABLE; an unavailable or empty list stores
                    // an empty array, never null.
                    if (tmpNode.Attributes["AVAILABLE"].Value == "TRUE" && tmpNode.ChildNodes.Count != 0)
                    {
                        data.texNames[i] = new string[tmpNode.ChildNodes.Count];
                        for (int j = 0; j < tmpNode.ChildNodes.Count; j++)
                            data.texNames[i][j] = tmpNode.ChildNodes[j].InnerText;
                    }
                    else
                    {
                        data.texNames[i] = new string[0];
                    }
                }

                // After the loop tmpNode is PREFABS again, so one step up reaches BUNDLE_CONTENT,
                // where EXTRA_CONTENT is looked up.
                tmpNode = tmpNode.ParentNode;

                //GET EXTRA TEXUTRE NAMES
                tmpNode = tmpNode.SelectSingleNode("./EXTRA_CONTENT");
                // EXTRA_CONTENT and its AVAILABLE attribute must exist; otherwise the extra
                // texture array is set empty.
                if (tmpNode.Attributes["AVAILABLE"].Value == "TRUE" && tmpNode.ChildNodes.Count != 0)
                {
                    data.extraTexNames = new string[tmpNode.ChildNodes.Count];
                    for (int i = 0; i < tmpNode.ChildNodes.Count; i++)
                        data.extraTexNames[i] = tmpNode.ChildNodes[i].InnerText;
                }
                else
                {
                    data.extraTexNames = new string[0];
                }
            }
            else
            {
                // isBundleIniOk is only ever set to false here; a successful parse leaves its
                // previous value unchanged.
                data.isBundleIniOk = false;
                Debug.Log("There's no 'BUNDLE_CONTENT' node in '" + data.bundleIniName + "' xml file!");
            }
        }
        else
        {
            data.isBundleIniOk = false;
            Debug.Log("There's no 'BUNDLE_CONTENT' node in '" + data.bundleIniName + "' xml file!");
        }
    }

}
