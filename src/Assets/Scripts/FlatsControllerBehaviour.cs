/*
 * Loads flat sale data from one or more XML feeds and matches each record to a FlatInfo under
 * flatsParents by id. It fills display strings on the FlatInfo and a parallel, sortable ArrayList
 * of FlatSet entries. From each flat collider it clones a coloured availability highlight and
 * links it to its list entry, so list filtering and activity toggle those renderers. It also
 * enters a flat: GetFlat starts a model bundle download, OnFlatLoaded starts the lightmap
 * download, and OnLightmapsLoaded instantiates, lightmaps and measures the model before switching
 * the camera to first-person; OnFlatExit undoes all of it. Configuration must be set with
 * InitFlatData first, then the Add/Set methods, before FlatDatabaseStart runs; the highlight
 * parent created in Start must exist before the XML is read.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class FlatsControllerBehaviour : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; if several instances exist, the last one to wake wins, and GetInstance returns
	/// null before any Awake has run.
	/// </summary>
	private static FlatsControllerBehaviour ms_Instance = null;
	public static FlatsControllerBehaviour GetInstance() { return ms_Instance; }

	/// <summary>
	/// Each element is one block's parent. Its direct children are the flat colliders carrying
	/// FlatInfo; they are matched to XML, cloned into highlights, raycast by PickFlat and
	/// deactivated while a flat is entered.
	/// </summary>
	public GameObject[] flatsParents;
	/// <summary>
	/// Mesh given to highlights of flats that use a BoxCollider; the copy's local scale is set to
	/// the box size, so a unit cube comes out at the collider's size.
	/// </summary>
	public Mesh cubeMesh;
	/// <summary>
	/// Shared highlight material; each highlight renderer takes its own instance through
	/// renderer.material, and the instance is then tinted by status.
	/// </summary>
	public Material flatHighlightMaterial;
	public Texture redHighland;
	public Texture greenHighland;
	public Texture yellowHighland;

	/// <summary>
	/// Feed configuration: XML element names for each field, where the literal "NULL" switches a
	/// field off in SetFlatData, plus the raw status values and URL lists.
	/// </summary>
	FlatsControllerBehaviour.FlatData flatData;

	// if flats status is visible
	bool isFlatsStatusVisible;

	// collider of active block
	GameObject activeBlock;

	// parent of highlights
	GameObject availabilityHighlightsParent;
	// you cannot enter a flat if it has an active highlight
	GameObject disabledAvailabilityHighlight;

	// database urls
	string[] dmnUrls;

	// flat exit button
	ButtonBehaviour flatExitButton;

	// flat list
	ArrayList flatList;
	/// <summary>
	/// Counts added entries whose status is not "sprzedane"; GetFlatListCount returns it when sold
	/// flats are hidden.
	/// </summary>
	int forSaleFlatNb;

	// active sketches
	ArrayList activeSketches;
	// how many sketches can be an once
	private int maxActiveSketches = 10;

	// List sorting
	private string listIsSortBy = "none";
	/// <summary>
	/// These flags start true and are cleared by AddFlatSet the first time any entry fails to parse
	/// as a number. Each bubble sort then picks a numeric comparison or a text comparison for the
	/// whole list.
	/// </summary>
	private bool isDigitFlatNrAvailable = true;
	private bool isDigitBlockNrAvailable = true;
	private bool isDigitFloorAvailable = true;
	private bool isDigitSurfaceAvailable = true;
	private bool isDigitPriceM2Available = true;
	private bool isDigitPriceAvailable = true;

	/// <summary>
	/// Feature switches set by the public setters below and read back by the Is/Are getters. Apart
	/// from m_bFlatModels' folder and the id source, this class does not act on them itself.
	/// </summary>
	private bool m_bFlatModels = false;
	private string m_sFlatModelFolder = string.Empty;
	/// <summary>
	/// Selects which FlatInfo value names the model bundle in GetFlat: "ID", "FLAT_NO",
	/// "FROM_FLAT_INFO" or "NAME".
	/// </summary>
	private string m_sFlatModelIDSource = "ID";
	private bool m_bBlockManList = false;
	private bool m_bBlockFurnishing = false;
	private bool m_bBlockFlatEditor = false;
	private bool m_bUserProjects = false;
	private bool m_bUnityBundles = false;
	/// <summary>
	/// Flat being entered; LoadFlatAndEnter sets it, the load callbacks and OnFlatLoadingCompleted
	/// read it, and OnFlatExit clears it.
	/// </summary>
	private FlatInfo m_CurrentFlatInfo;
	/// <summary>
	/// Highlight visibility before entering a flat, restored by OnFlatExit.
	/// </summary>
	private bool m_bStoredFlatsVisibility;

	/// <summary>
	/// Building meshes hidden while inside a flat and shown again on exit.
	/// </summary>
	public GameObject[] m_BuildingModels;
	/// <summary>
	/// Prefab from the downloaded bundle, its lightmap textures and the live instance; OnFlatExit
	/// destroys all three.
	/// </summary>
	private GameObject m_FlatPrefab;
	private Texture2D[] m_FlatLightmaps;
	private GameObject m_FlatFromBundle;
	private bool m_bLoadingNow;
	private bool m_bFlatLoaded;
	/// <summary>
	/// Bundle base name computed by GetFlat and reused by OnFlatLoaded for the matching "_lm"
	/// lightmap bundle, so GetFlat must run before that callback.
	/// </summary>
	private string sName;

	/// <summary>
	/// Number of lightmaps appended to the scene's lightmap array for the current flat.
	/// ApplyLightmapNow offsets renderer indices by it, and OnFlatExit removes that many entries
	/// from the end.
	/// </summary>
	private int m_iFlatLightmapCount = 1;
	/// <summary>
	/// Start pose, bounding-box centre and view radius of the loaded flat, computed in
	/// OnLightmapsLoaded and exposed through the getters.
	/// </summary>
	private GameObject m_StartPoint;
	private Vector3 m_vCenter;
	private float m_fRadius;

	/// <summary>
	/// Tint applied to the loaded flat's renderers whose object names mark them as external walls.
	/// </summary>
	public Color externallWallsColor = Color.gray;
	
	void Awake()
	{
		// Assigned in Awake rather than Start, so other objects can already reach the instance
		// from their own Start.
		ms_Instance = this;
	}

	// Use this for initialization
	void Start ()
	{				
		// flat exit
		GameObject go = GameObject.Find("/Buttons/FlatExitButton");
		flatExitButton = go.GetComponent<ButtonBehaviour>();

		// Subscribes OnFlatExit so pressing the exit button restores the building view, the camera
		// and the lightmaps.
		flatExitButton.FlatExitEvent += new FlatExitButtonHandler(OnFlatExit);
		
		// flat is inactive 
		isFlatsStatusVisible = true;
		// no active block collider
		activeBlock = null;
		// create parent for highlights
		availabilityHighlightsParent = new GameObject("availability_highlights_controller");
		// no disabled highlights
		disabledAvailabilityHighlight = null;
		// no sketches loaded
		activeSketches = new ArrayList();
	}

	/// <summary>
	/// Every string except the URL arrays and the status/base values is an XML element name; the id
	/// name is searched with an ID or id attribute, the others as direct children of the matched
	/// flat element.
	/// </summary>
	public struct FlatData
	{
		/// <summary>
		/// Primary and backup feeds are paired by index: backup i is fetched only when primary i
		/// fails or does not exist.
		/// </summary>
		public string[] databaseUrls;
		public string[] databaseBackupUrls;
		public string idNodeName;
		public string blockNrName;
		public string flatNrName;
		public string descriptionName;
		public string statusName;
		public string floorNrName;
		public string surfaceName;
		public string priceM2Name;
		public string priceName;
		public string sketchUrlName;
		public string garageName;
		public string currencyName;
		/// <summary>
		/// Raw status texts from the feed that SetFlatData maps to the internal words "wolne",
		/// "sprzedane" and "rezerwacja".
		/// </summary>
		public string statusFreeName;
		public string statusSoldName;
		public string statusReservedName;
		/// <summary>
		/// Prefix prepended to each flat's sketch text to form its sketch URL.
		/// </summary>
		public string sketchUrlBase;
	}

	/// <summary>
	/// Replaces the whole struct, so it must come before the other configuration calls or it wipes
	/// them. Garages start disabled ("NULL") and the currency starts at its default Texts key.
	/// </summary>
	public void InitFlatData()
	{
		// A fresh struct leaves both URL arrays null; FlatDatabaseStart reads their Length, so
		// AddDatabaseUrls must run before it.
		flatData = new FlatsControllerBehaviour.FlatData();

		// Not garages
		flatData.garageName = "NULL";

		// Default currency
		flatData.currencyName = "79";
	}
	
	/// <summary>
	/// Both arrays must be non-null, but either may be empty; index i of the backup array is the
	/// fallback for index i of the primary array.
	/// </summary>
	public void AddDatabaseUrls(string[] db, string[] dbBackup)
	{
		flatData.databaseUrls = db;
		flatData.databaseBackupUrls = dbBackup;
	}

	/// <summary>
	/// Pass "NULL" for any field the feed lacks; SetFlatData then stores "-" for it.
	/// </summary>
	public void AddNodeData(string idN, string bloN, string flaN, string desN, string staN, string floN, string surN, string pm2N, string priN, string skeN)
	{
		flatData.idNodeName = idN;
		flatData.blockNrName = bloN;
		flatData.flatNrName = flaN;
		flatData.descriptionName = desN;
		flatData.statusName = staN;
		flatData.floorNrName = floN;
		flatData.surfaceName = surN;
		flatData.priceM2Name = pm2N;
		flatData.priceName = priN;
		flatData.sketchUrlName = skeN;
	}

	/// <summary>
	/// The three status values are compared exactly (case-sensitive) with the element text.
	/// </summary>
	public void AddAdditionalData(string stFrN, string stSoN, string stReN, string skUrlB)
	{
		flatData.statusFreeName = stFrN;
		flatData.statusSoldName = stSoN;
		flatData.statusReservedName = stReN;
		flatData.sketchUrlBase = skUrlB;
	}

	/// <summary>
	/// Any value other than "NULL" enables garage parsing and makes IsGarages return true.
	/// </summary>
	public void SetGarageName(string sG)
	{
		flatData.garageName = sG;
	}

	public void SetCurrencyName(string sC)
	{
		flatData.currencyName = sC;
	}

	/// <summary>
	/// Coroutine that fetches one XML text per index, primary first and backup second, and passes
	/// the successful ones, in index order, to ReadFlatDataFromXML. Example: two primary URLs and
	/// three backups give three slots; slot 2 has no primary and is fetched straight from the
	/// backup. If every slot fails, nothing is read and the flat list is not built.
	/// </summary>
	public IEnumerator FlatDatabaseStart()
	{	
		
		bool isXmlOk = true;

		WWW steam = null;
		int databaseNb = 0;

		// With both arrays empty, nothing is downloaded and only the warning in the else branch is
		// logged.
		if(flatData.databaseUrls.Length != 0 || flatData.databaseBackupUrls.Length != 0)
		{
			Debug.Log("WD INFO: loading XML Data.");

			// for compare backup database has to be the same length as the current one
			if(flatData.databaseUrls.Length > flatData.databaseBackupUrls.Length)
			{
				// The slot count is the longer array's length, so every index that has either a
				// primary or a backup is visited.
				databaseNb = flatData.databaseUrls.Length;
			}
			else
			{
				databaseNb = flatData.databaseBackupUrls.Length;
			}

			// list of xml
			string[] xmlData = new string[databaseNb];
	
			// Each slot receives the primary text, the backup text, or stays null when both fail.
			for(int i = 0; i < databaseNb; i++)
			{

				// isXmlOk is reset for each index so one slot's failure does not force later slots
				// onto their backup.
				if(flatData.databaseUrls.Length > i)
				{

					// checking that url is safe
					isXmlOk = true;
					// Any exception from creating the request counts as a failed primary, and the
					// backup for this index is then tried.
					try
					{
						steam = new WWW(flatData.databaseUrls[i]);
					}
					catch
					{
						isXmlOk = false;
					}
					if(isXmlOk)
					{
						// Suspends the coroutine until the download finishes; error and text are
						// only valid after that.
						yield return steam;
				
						//checking the error message
						if (steam.error != null)
						{
							Debug.Log(steam.error);
							Debug.Log( "ERROR: can't connect to database: " + flatData.databaseUrls[i] + "\nLoading XML Data from backup!");
							isXmlOk = false;
						}
						else
						{
							if(steam.text != string.Empty && steam.text != string.Empty)
							{
								// The primary and backup results share slot i, so a later
								// compaction keeps feed order.
								xmlData[i] = steam.text;
							}
							else
							{
								isXmlOk = false;
								Debug.LogWarning("Loaded XML Data is empty! Loading data from backup!");
							}
						}
					}
				}
				else
				{
					// No primary exists at this index, so the backup is the only source.
					isXmlOk = false;
				}

				// The backup is fetched only after a primary failure; if it also errors, the slot
				// stays null and is dropped below.
				if(!isXmlOk && flatData.databaseBackupUrls.Length > i)
				{
					// Backup entries are file names appended to a fixed base address, not full
					// URLs.
					steam = new WWW("http://www.flatdata.example/XML%20Files/" + flatData.databaseBackupUrls[i]);
					yield return steam;
						
					//checking the error message
					if (steam.error != null)
					{
						Debug.Log(steam.error);
					}
					else
					{
						xmlData[i] = steam.text;
					}	
				}
			}

			// calculatee how many xml are loaded
			int dbNb = 0;
			// Counts the non-null slots to size the compacted array.
			for(int i = 0; i < xmlData.Length; i++)
			{
				if(xmlData[i] != null)
				{
					dbNb++;
				}
			}

			// if at least one xml is loaded
			if(dbNb > 0)
			{
				// delete null data
				string[] xmlDataFixed = new string[dbNb];
				// Copies the non-null texts forward in order, e.g. slots [a, null, c] become [a,
				// c].
				dbNb = 0;
				for(int i = 0; i < xmlData.Length; i++)
				{
					if(xmlData[i] != null)
					{
						xmlDataFixed[dbNb] = xmlData[i];
						dbNb++;
					}
				}

				// load xml
				ReadFlatDataFromXML(xmlDataFixed);

				Debug.Log("WD INFO: loading XML data is done!");
			}
			else
			{
				Debug.Log("WD WARNING: failed to load flat xml data!");
			}
		}
		else
		{
			Debug.Log("WD WARNING: no flat xml data to load!");
		}

		// Ends the coroutine; every path reaches this point after logging its outcome.
		yield break;
	}

	/// <summary>
	/// Parses every text, rebuilds the flat list, then walks each block's FlatInfo components and
	/// looks each id up across the documents in order. A matched element is removed from its
	/// document, so whatever remains afterwards is the set of records with no flat in the scene,
	/// which is logged at the end. Highlights for a block are built right after its flats, so they
	/// copy the data that has just been set.
	/// </summary>
	void ReadFlatDataFromXML(string[] data)
	{
		// One DOM per compacted text, searched in order, so earlier feeds win when an id appears
		// in several.
		XmlDocument[] domDocument = new XmlDocument[data.Length];
		for(int i = 0; i < domDocument.Length; i++)
		{
			domDocument[i] = new XmlDocument();
			// With no resolver, external resources referenced by the XML (such as DTDs) are not
			// fetched while parsing.
			domDocument[i].XmlResolver = null;
			// Malformed text throws here and is not caught, which stops the whole read.
			domDocument[i].LoadXml(data[i]);
		}

		// init flat list
		InitFlatList();		
	
		// Holds the last lookup result; after the document loop it is either the match or null
		// from the final document, and SetFlatData treats null as missing data.
		XmlNode flatNode = null;

		// for each flats folder
		for(int k = 0; k < flatsParents.Length; k++)
		{
			// activate flats folder
			flatsParents[k].SetActive(true);
			// get flats components
			Transform[] t = flatsParents[k].GetComponentsInChildren<Transform>();

			foreach(Transform tr in t)
			{
				// GetComponentsInChildren includes the parent's own transform and every
				// descendant, so the parent is skipped and only objects carrying FlatInfo are
				// processed.
				if(tr != flatsParents[k].transform)
				{
					FlatInfo scrFI = tr.gameObject.GetComponent<FlatInfo>();
					if(scrFI != null)
					{
						// get node (change $ to / in case of spammer sign instead of slash sign)						
						for(int d = 0; d < domDocument.Length; d++)
						{
							// Scene ids use "$" where the feed uses "/", e.g. "A$12" is looked up
							// as "A/12"; GetFlat does the reverse to build bundle names.
							string searchFlatID = scrFI.id;
							searchFlatID = searchFlatID.Replace("$", "/");
							// "//" searches the whole document for an element with the configured
							// name and a matching ID attribute; a lowercase id attribute is tried
							// next.
							flatNode = domDocument[d].LastChild.SelectSingleNode("//" + flatData.idNodeName + " [@ID = '" + searchFlatID + "']");
							if(flatNode == null)
							{
								// Second attempt for feeds that spell the attribute in lowercase.
								flatNode = domDocument[d].LastChild.SelectSingleNode("//" + flatData.idNodeName + " [@id = '" + searchFlatID + "']");
							}

							// get flat node
							if(flatNode != null)
							{
								// remove flat from database for carage checking
								domDocument[d].LastChild.RemoveChild(flatNode);

								// RemoveChild only succeeds when the matched element is a direct
								// child of the document's last child, so flat elements must sit
								// directly under that node.
								break; // one flat can have only one xml data
							}
						}

						// set flat data
						SetFlatData(flatNode, scrFI, tr.gameObject.name);
					}
				}
			}
			// create highlights
			SetAvailabilityHighlights(k);
		}

		// The list UI is enabled only after every block has been filled and highlighted.
		FlatListControllerBehaviour.Instance().SetFlatListActive(true);

		// log what is left in the database
		for(int d = 0; d < domDocument.Length; d++)
		{
			// Logs the leftover XML; since matched flats were removed, this shows records that no
			// scene flat claimed.
			Debug.Log(domDocument[d].OuterXml);
		}

		Debug.Log("WD INFO: flat data is set!");
	}

	// set flat data
	void SetFlatData(XmlNode flatNode, FlatInfo scrFI, string flatName)
	{
		// if xml data was loaded correctly
		if(flatNode != null && (flatNode.ChildNodes.Count != 0))
		{			
			// Each field below follows the same rule: when the configured name is "NULL" or the
			// child element is absent, "-" is stored; otherwise the element's text is stored with
			// light formatting.
			XmlNode node;
			
			// === flat number
			if(flatData.flatNrName != "NULL")
			{
				// "./name" selects a direct child element of the flat's record only.
				node = flatNode.SelectSingleNode("./" + flatData.flatNrName);
				if(node != null)
				{
					// The block number is read only inside this branch, so a flat with no number
					// element also gets no block number from the feed.
					scrFI.flatNr = node.InnerText;

					// === block number
					if(flatData.blockNrName != "NULL")
					{
						node = flatNode.SelectSingleNode("./" + flatData.blockNrName);
						if(node != null)
						{
							scrFI.blockNr = node.InnerText;
							// Collects each distinct block name once, in the order first seen, for
							// GetBlockListCount and GetBlockName.
							if(!IsOnBlockList(scrFI.blockNr))
								AddToBlockList(scrFI.blockNr);
						}
					}
				}
				else
				{
					scrFI.flatNr = "-";
				}
			}
			else
			{			
				scrFI.flatNr = "-";
			}

			// === floor number
			if(flatData.floorNrName != "NULL")
			{
				node = flatNode.SelectSingleNode("./" + flatData.floorNrName);
				if(node != null)
				{
					scrFI.floor = node.InnerText;
					// Any value starting with "0", such as "0" or "01", is shown as the
					// ground-floor word "parter".
					if(scrFI.floor.Substring(0, 1) == "0")
					{
						scrFI.floor = "parter";
					}
					else
					{
						if(scrFI.floor != "parter" && scrFI.floor != "Parter" && scrFI.floor != "poddasze" && scrFI.floor != "Poddasze")	
						{
							// the floor's number: its first sign and the digits after it
							int floorLength = 1;
							while(floorLength < scrFI.floor.Length && char.IsDigit(scrFI.floor[floorLength])) floorLength++;
							// Example: "12a" keeps "12" and "-1" keeps "-1"; the named floors in
							// the check above are left untouched.
							scrFI.floor = scrFI.floor.Substring(0, floorLength);
						}
					}
				}
				else
				{
					scrFI.floor = "-";
				}
			}
			else
			{			
				scrFI.floor = "-";
			}
			
			// === flat surface
			if(flatData.surfaceName != "NULL")
			{
				node = flatNode.SelectSingleNode("./" + flatData.surfaceName);
				if(node != null)
				{
					scrFI.surface = node.InnerText;
					// Values with no "m" or "M" get the unit text from Texts key 77 after a space,
					// e.g. "54.3" becomes "54.3 " plus that text.
					if(!scrFI.surface.Contains("m") && !scrFI.surface.Contains("M"))
					{
						scrFI.surface = scrFI.surface + " " + Texts.Get(77);
					}
				}
				else
				{
					scrFI.surface = "-";
				}
			}
			else
			{
				scrFI.surface = "-";
			}

			// === flat description = number of rooms
			if(flatData.descriptionName != "NULL")
			{
				node = flatNode.SelectSingleNode("./" + flatData.descriptionName);
				if(node != null)
				{
					scrFI.description = node.InnerText;

					// A value of two or more characters starting with "1 " has everything after
					// those two characters replaced by Texts key 78. Other multi-character values
					// are kept as they are.
					if(scrFI.description.Length > 0)
					{
						if(scrFI.description.Length > 1)
						{
							if(scrFI.description.Substring(0, 2) == "1 ")
							{
								scrFI.description = scrFI.description.Remove(2);
								scrFI.description = scrFI.description.Insert(2, Texts.Get(78)); 
							}
						}
						else
						{
							// A single character must be a digit or int.Parse throws. 1 appends
							// key 78, 2 to 9 append key 80, and 0 becomes "-"; the 5 to 20 branch
							// can only be reached by 5 to 9 here.
							int i = int.Parse(scrFI.description);

							if(i == 1)
							{
								scrFI.description = scrFI.description + " " + Texts.Get(78);
							}
							else if(i > 1 && i < 5)
							{
								scrFI.description = scrFI.description + " " + Texts.Get(80);
							}
							else if(i > 4 && i < 21)
							{
								scrFI.description = scrFI.description + " " + Texts.Get(80);
							}
							else
							{
								scrFI.description = "-";
							}
						}
					}
				}
				else
				{
					scrFI.description = "-";
				}
			}
			else
			{			
				scrFI.description = "-";
			}
			
			// === flat price per m2
			if(flatData.priceM2Name != "NULL")
			{
				node = flatNode.SelectSingleNode("./" + flatData.priceM2Name);
				if(node != null)
				{
					scrFI.priceM2 = node.InnerText;
					// The currency text, looked up by the configured key, is appended after a
					// space unless the currency is "NULL"; AddFlatSet later parses the number back
					// out of this string.
					scrFI.priceM2 += (flatData.currencyName != "NULL") ? " " + Texts.Get(flatData.currencyName) : string.Empty; 
				}
				else
				{
					scrFI.priceM2 = "-";
				}
			}
			else
			{
				scrFI.priceM2 = "-";
			}

			// === flat price
			if(flatData.priceName != "NULL")
			{
				node = flatNode.SelectSingleNode("./" + flatData.priceName);
				if(node != null)
				{
					scrFI.price = node.InnerText;
					scrFI.price += (flatData.currencyName != "NULL") ? " " + Texts.Get(flatData.currencyName) : string.Empty; 
				}
				else
				{
					scrFI.price = "-";
				}
			}
			else
			{
				scrFI.price = "-";
			}

			// === flat status
			if(flatData.statusName != "NULL")
			{
				node = flatNode.SelectSingleNode("./" + flatData.statusName);
				if(node != null)
				{
					// The raw text is replaced by one of three internal words, which the highlight
					// colouring and the sold filtering compare against; unknown values are logged
					// and shown as reserved.
					scrFI.status = node.InnerText;

					if(scrFI.status == flatData.statusFreeName)
					{
						scrFI.status = "wolne"; // free
					}
					else
					{		
						if(scrFI.status == flatData.statusSoldName)
						{
							scrFI.status = "sprzedane"; // sold
						}
						else
						{
							if(scrFI.status == flatData.statusReservedName)
							{
								scrFI.status = "rezerwacja"; // reserved
							}
							else
							{
								Debug.Log("WARNING: nieznany status mieszkania " + flatName + "!");
								scrFI.status = "rezerwacja"; // unknown
							}
						}
					}
				}
				else
				{
					scrFI.status = "-";
				}
			}
			else
			{
				scrFI.status = "-";
			}
			
			// === flat sketch
			if(flatData.sketchUrlName != "NULL")
			{
				node = flatNode.SelectSingleNode("./" + flatData.sketchUrlName);
				if(node != null)
				{
					// The URL is the configured base followed by the element text.
					scrFI.sketchURL = flatData.sketchUrlBase;

					scrFI.sketchURL += node.InnerText;
					// Each pass replaces the first space found with "%20", e.g. "plan a b.png"
					// becomes "plan%20a%20b.png".
					int space = 0;
					do
					{
						// change spaces to %20 signs
						space = scrFI.sketchURL.IndexOf(" ");
						if(space > 0)
						{
							scrFI.sketchURL = scrFI.sketchURL.Remove(space, 1);
							scrFI.sketchURL = scrFI.sketchURL.Insert(space, "%20");
						}
					}while(space > 0);

					// if UDM is not set, check is url points to pdf file
					if(!scrFI.useExternalSketch && scrFI.sketchURL.Length > 4)
					{
						// A URL ending in exactly "pdf" or "PDF" is switched to an external PDF
						// sketch, unless an external sketch was already set.
						if(scrFI.sketchURL.Substring(scrFI.sketchURL.Length - 3, 3) == "pdf" ||
							scrFI.sketchURL.Substring(scrFI.sketchURL.Length - 3, 3) == "PDF")
						{
							// it is a pdf file, so we open it in new window
							scrFI.useExternalSketch = true;
							scrFI.showSketchInPDF = true;
							scrFI.externalSketchURL = scrFI.sketchURL;
						}
					}
				}
				else
				{
					scrFI.sketchURL = "-";
				}
			}
			else
			{
				scrFI.sketchURL = "-";
			}
								
			// === it is a garage?
			if(flatData.garageName != "NULL")
			{
				node = flatNode.SelectSingleNode("./" + flatData.garageName);
				if(node != null)
				{
					// The flat is a garage only when the element text is exactly "1"; if the
					// element is absent, SetGarage is not called.
					scrFI.SetGarage(node.InnerText == "1");
				}
			}
		}
		// if xml was not loaded
		else 
		{
			// Reached when no record matched the id or the record has no children. Every field
			// defaults to "-" and the status to sold, so the flat is drawn red and is not counted
			// as for sale.
			Debug.Log("XML ERROR : nie zgadza sie ilosc nodow lub nie odnaleziono elementu o zadanym id.\n"+
			          "Flat name : " + flatName);

			// set up default values
			scrFI.flatNr = "-";
			scrFI.blockNr = "-";
			scrFI.floor = "-";
			scrFI.surface = "-";
			scrFI.description = "-";
			scrFI.priceM2 = "-";
			scrFI.price = "-";
			scrFI.status = "sprzedane"; // sold
			scrFI.sketchURL = "-";
		}

		// add set of flat data to flat list
		AddFlatSet(scrFI);
	}

	// flat list
	public struct FlatSet
	{
		/// <summary>
		/// String fields hold display text; the i/f twins hold parsed numbers used by the numeric
		/// sorts and stay 0 when parsing fails.
		/// </summary>
		public string	flatId;
		public string	flatNr;
		public int 		iFlatNr;
		public string	blockNr;
		public int 		iBlockNr;
		public string	floor;
		public int 		iFloor;
		public string	surface;
		public float 	fSurface;
		public string	description;
		public string	priceM2;
		public float	fPriceM2;
		public string	price;
		public float	fPrice;
		public string	status;
		public string	sketchURL;
		/// <summary>
		/// isActive mirrors whether the highlight renderer is on; isVisbleOnList is false while
		/// sold flats are hidden, and the bulk toggles skip hidden entries.
		/// </summary>
		public bool		isActive;
		public bool		isVisbleOnList;
		/// <summary>
		/// Null until AddFlatHighlight links the clone built for this id. The activity and
		/// visibility methods dereference it.
		/// </summary>
		public GameObject	flatHighlight;
	}

	// create empty list
	void InitFlatList()
	{
		// A new list per read; entries are appended by AddFlatSet in block and child order.
		flatList = new ArrayList();
	}
	
	// add a new set of flat data
	void AddFlatSet(FlatInfo scrFI)
	{
		// Shared scratch values for the TryParse calls below.
		int parsedNumber = 0;
		float parsedFloat = 0;
		FlatSet setToAdd = new FlatSet();

		// === set ID
		setToAdd.flatId = scrFI.id;

		// === set flat number 
		setToAdd.flatNr = scrFI.flatNr;		
		// One unparsable entry, such as "-", switches the flat-number sort to text comparison for
		// the whole list.
		if(int.TryParse(setToAdd.flatNr, out parsedNumber))
		{
			setToAdd.iFlatNr = parsedNumber;
		}
		else
		{
			isDigitFlatNrAvailable = false;
		}		

		// === set block number
		setToAdd.blockNr = scrFI.blockNr;
		if(int.TryParse(setToAdd.blockNr, out parsedNumber))
		{
			setToAdd.iBlockNr = parsedNumber;
		}
		else
		{	
			isDigitBlockNrAvailable = false;
		}

		// === set floor numer
		setToAdd.floor = scrFI.floor;
		// The named floors and "-" get iFloor 0 without clearing the digit flag, so a numeric sort
		// places them with floor 0.
		setToAdd.iFloor = 0;
		if(setToAdd.floor != "parter" && setToAdd.floor != "Parter" &&
		   setToAdd.floor != "poddasze" && setToAdd.floor != "Poddasze" &&
		   	setToAdd.floor != "-")
		{
			// Any other non-numeric floor switches the floor sort to text comparison.
			if(int.TryParse(setToAdd.floor, out parsedNumber))
			{
				setToAdd.iFloor = parsedNumber;
			}
			else
			{			
				isDigitFloorAvailable = false;
			}
		}

		// === set flat surface
		setToAdd.surface = scrFI.surface;
		// Parses the text up to and including the first space with invariant culture, e.g. "54.3
		// m2" gives 54.3. A value with no space, such as "-", yields an empty string, which fails
		// to parse and switches the surface sort to text.
		if(float.TryParse(setToAdd.surface.Substring(0, setToAdd.surface.IndexOf(" ")+1), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedFloat))
		{
			setToAdd.fSurface = parsedFloat;
		}
		else
		{
			isDigitSurfaceAvailable = false;
		}

		// === set price per m2
		setToAdd.priceM2 = scrFI.priceM2;
		// Skipped when the currency is disabled or the value is "-", leaving 0 for numeric
		// sorting.
		if(this.GetCurrencyName() != "NULL" && setToAdd.priceM2.Substring(0, 1) != "-")
		{
			// All spaces are stripped first, then the text before Texts key 81 is parsed; e.g. "5
			// 400" followed by that text becomes "5400" followed by it, and 5400 is parsed.
			string newPriceM2 = setToAdd.priceM2; // temporary variable for spliting currency and number
			do
			{	
				newPriceM2 = newPriceM2.Remove(newPriceM2.IndexOf(" "), 1);
			}while(newPriceM2.IndexOf(" ") >= 0);
			
			// AllowThousands with invariant culture also accepts commas as group separators, e.g.
			// "5,400".
			if(float.TryParse(newPriceM2.Substring(0, newPriceM2.IndexOf(Texts.Get(81))), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedFloat))
			{
				setToAdd.fPriceM2 = parsedFloat;
			}
			else
			{	
				isDigitPriceM2Available = false;
			}
		}
		else
		{
			setToAdd.fPriceM2 = 0;
		}

		// === set flat price
		setToAdd.price = scrFI.price;
		// Same extraction as the price per m2; when the currency is "NULL", fPrice keeps its
		// default 0.
		if(this.GetCurrencyName() != "NULL")
		{	
			if(setToAdd.price.Substring(0, 1) != "-")
			{
				string newPrice = setToAdd.price; // temporary variable for spliting currency and number
				do
				{	
					newPrice = newPrice.Remove(newPrice.IndexOf(" "), 1);
				}while(newPrice.IndexOf(" ") >= 0);
				
				if(float.TryParse(newPrice.Substring(0, newPrice.IndexOf(Texts.Get(81))), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out parsedFloat))
				{
					setToAdd.fPrice = parsedFloat;
				}
				else
				{
					isDigitPriceAvailable = false;
				}
			}
			else
			{
				setToAdd.fPrice = 0;
			}
		}

		// === set flat description
		setToAdd.description = scrFI.description;

		// === set flat status
		setToAdd.status = scrFI.status;
		// Counts every entry not marked sold, including those defaulted to "-" fields whose status
		// is reserved or free.
		if(setToAdd.status != "sprzedane")
		{
			forSaleFlatNb++;
		}

		// === set flat sketch
		setToAdd.sketchURL = scrFI.sketchURL;

		// === flat is visible and active (spinning)
		setToAdd.isVisbleOnList = true;
		// New entries start shown on the list with their highlight active.
		setToAdd.isActive = true;
		

		// === add set to list 
		flatList.Add(setToAdd);
	}

	// add highlight to existing set of flat data
	void AddFlatHighlight(string flatID, GameObject flatHighlight)
	{
		// Links the first entry with this id that has no highlight yet, so duplicate ids receive
		// highlights in list order; an id with no entry only logs a warning.
		for(int i = 0; i < flatList.Count; i++)
		{
			FlatSet setToChange = (FlatSet)flatList[i];
			// FlatSet is a struct, so the cast yields a copy; the write-back on the next lines is
			// what stores the change.
			if(setToChange.flatHighlight == null && setToChange.flatId == flatID)
			{
				setToChange.flatHighlight = flatHighlight;
				flatList[i] = setToChange;
				return;
			}
		}
		#region debug mode
		Debug.Log("WARNING: nie udało się znalezc na liście mieszkania o id: " + flatID + "!");
		#endregion
	}
	
	// return how many flats in the list
	public int GetFlatListCount(bool areSoldFlatsVisible = true)
	{
		// With sold flats hidden, the count of non-sold entries is returned instead of the full
		// list length.
		if(areSoldFlatsVisible)
		{
			return flatList.Count;
		}
		else
		{
			return forSaleFlatNb;
		}
	}

	// get flat from the set
	public FlatSet GetFlatListSet(int flatSetNr)
	{
		// Indexes the current order, which changes after every SortListBy call.
		return (FlatSet)flatList[flatSetNr];
	}
	
	// set flat active
	public void SetFlatActivity(int flatSetNr, bool isActive = false)
	{
		// Does nothing when the state already matches; otherwise the flag and the highlight
		// renderer are changed together.
		FlatSet setToChange = (FlatSet)flatList[flatSetNr];
		if(setToChange.isActive != isActive)
		{
			setToChange.isActive = isActive;
			setToChange.flatHighlight.renderer.enabled = isActive;
			// Writes the modified struct copy back into the list; without this the flag change is
			// lost.
			flatList[flatSetNr] = setToChange;
		}
	}

	// set all flats active
	public void SetAllFlatsActive()
	{
		// Only entries shown on the list are switched on, so hidden sold flats stay dark.
		for(int i = 0; i < flatList.Count; i++)
		{
			FlatSet setToChange = (FlatSet)flatList[i];
			// Only entries shown on the list are touched, matching SetAllFlatsActive.
			if(setToChange.isVisbleOnList == true)
			{
				setToChange.isActive = true;
				setToChange.flatHighlight.renderer.enabled = true;
				flatList[i] = setToChange;
			}
		}
	}

	// set all flats inactive
	public void SetAllFlatsInactive()
	{	
		for(int i = 0; i < flatList.Count; i++)
		{
			FlatSet setToChange = (FlatSet)flatList[i];
			if(setToChange.isVisbleOnList == true)
			{
				setToChange.isActive = false;
				setToChange.flatHighlight.renderer.enabled = false;
				flatList[i] = setToChange;
			}
		}
	}

	// make all sold flats invisible
	public void HideSoldFlatsOnList()
	{
		// Hides sold entries and their highlights but leaves isActive as it is, so
		// ShowSoldFlatsOnList can restore the previous state.
		for(int i = 0; i < flatList.Count; i++)
		{
			FlatSet setToChange = (FlatSet)flatList[i];
			// Compares with the internal sold word that SetFlatData writes.
			if(setToChange.status == "sprzedane")
			{
				setToChange.isVisbleOnList = false;
				setToChange.flatHighlight.renderer.enabled = false;
				flatList[i] = setToChange;
			}
		}
	}

	// make all sold flats visible
	public void ShowSoldFlatsOnList()
	{
		for(int i = 0; i < flatList.Count; i++)
		{
			FlatSet setToChange = (FlatSet)flatList[i];
			if(setToChange.status == "sprzedane")
			{
				setToChange.isVisbleOnList = true;
				// A sold flat's highlight comes back only if the flat was active before it was
				// hidden.
				if(setToChange.isActive)
				{
					setToChange.flatHighlight.renderer.enabled = true;
				}
				flatList[i] = setToChange;
			}
		}
	}

	// sort flat list by given field
	public void SortListBy(string fieldName)
	{
		// when we clicking on the same button second time, list will just be reversed
		if(listIsSortBy == fieldName)
		{
			// Asking for the current sort field again reverses the list instead of sorting it
			// again, toggling between ascending and descending.
			flatList.Reverse();
		}
		else
		{
			// else we need to sort new list
			switch(fieldName)
			{

				// Every case sorts ascending and records the field, so the next click on the same
				// field reverses it.
				case "flatNr":
					BubbleSortByFlatNr();
					listIsSortBy = "flatNr";
					break;

				case "blockNr":
					BubbleSortByBlockNr();
					listIsSortBy = "blockNr";
					break;

				case "floor":
					BubbleSortByFloor();
					listIsSortBy = "floor";
					break;

				case "surface":
					BubbleSortBySurface();
					listIsSortBy = "surface";
					break;

				case "description":
					BubbleSortByDescription();
					listIsSortBy = "description";
					break;

				case "priceM2":
					BubbleSortByPriceM2();
					listIsSortBy = "priceM2";
					break;	
					
				case "price":
					BubbleSortByPrice();
					listIsSortBy = "price";
					break;			

				case "status":
					BubbleSortByStatus();
					listIsSortBy = "status";
					break;

				// An unknown field name leaves both the list and listIsSortBy unchanged.
				default:
					Debug.Log("WARNING: nie znana nazwa pola do sortowania!");
					break;
			}
		}
	}

	// sort by flat number
	void BubbleSortByFlatNr()
	{
		// Bubble sort in place: each pass swaps out-of-order neighbours with Reverse(i, 2) and
		// pushes the largest remaining entry to the end. Only strictly greater pairs are swapped,
		// so equal keys keep their order. With 0 or 1 entries, the inner loop never runs and the
		// do-while stops after one pass.
		int n = flatList.Count;

		// if flat numbers are digit
		if(isDigitFlatNrAvailable)
		{
			do
			{
				for(int i = 0; i < n - 1; i++)
				{
					FlatSet firstSet = (FlatSet)flatList[i];
					FlatSet secondSet = (FlatSet)flatList[i + 1];

					if(firstSet.iFlatNr > secondSet.iFlatNr)
					{
						// Reversing a two-element range swaps the pair in place.
						flatList.Reverse(i, 2);
					}
				}
				// The tail is sorted after each pass, so the next pass stops one entry earlier.
				n--;
			}while(n > 1);
		}
		else
		{
			int decision = 0;
			do
			{
				for(int i = 0; i < n - 1; i++)
				{
					FlatSet firstSet = (FlatSet)flatList[i];
					FlatSet secondSet = (FlatSet)flatList[i + 1];

					// Text comparison is culture-sensitive and character by character, so "10"
					// sorts before "9".
					decision = String.Compare(firstSet.flatNr, secondSet.flatNr);
					if(decision > 0)
					{
						flatList.Reverse(i, 2);
					}
				}
				n--;
			}while(n > 1);
		}
	}

	// sort by block number
	void BubbleSortByBlockNr()
	{
		// Same bubble passes as BubbleSortByFlatNr, keyed on iBlockNr or, after any parse failure,
		// on the blockNr text.
		int n = flatList.Count;
		
		// if block numbers are digit
		if(isDigitBlockNrAvailable)
		{
			do
			{
				for(int i = 0; i < n - 1; i++)
				{
					FlatSet firstSet = (FlatSet)flatList[i];
					FlatSet secondSet = (FlatSet)flatList[i + 1];

					if(firstSet.iBlockNr > secondSet.iBlockNr)
					{
						flatList.Reverse(i, 2);
					}
				}
				n--;
			}while(n > 1);
		}
		else
		{
			int decision = 0;
			do
			{
				for(int i = 0; i < n - 1; i++)
				{
					FlatSet firstSet = (FlatSet)flatList[i];
					FlatSet secondSet = (FlatSet)flatList[i + 1];

					decision = String.Compare(firstSet.blockNr, secondSet.blockNr);
					if(decision > 0)
					{
						flatList.Reverse(i, 2);
					}
				}
				n--;
			}while(n > 1);
		}
	}

	// sort by floor number
	void BubbleSortByFloor()
	{
		// Same bubble passes, keyed on iFloor (where named floors and "-" count as 0) or on the
		// floor text.
		int n = flatList.Count;
		// if floor numbers are digit
		if(isDigitFloorAvailable)
		{
			do
			{
				for(int i = 0; i < n - 1; i++)
				{
					FlatSet firstSet = (FlatSet)flatList[i];
					FlatSet secondSet = (FlatSet)flatList[i + 1];

					if(firstSet.iFloor > secondSet.iFloor)
					{
						flatList.Reverse(i, 2);
					}
				}
				n--;
			}while(n > 1);
		}
		else
		{
			int decision = 0;
			do
			{
				for(int i = 0; i < n - 1; i++)
				{
					FlatSet firstSet = (FlatSet)flatList[i];
					FlatSet secondSet = (FlatSet)flatList[i + 1];

					decision = String.Compare(firstSet.floor, secondSet.floor);
					if(decision > 0)
					{
						flatList.Reverse(i, 2);
					}
				}
				n--;
			}while(n > 1);
		}
	}

	// sort by flat surface
	void BubbleSortBySurface()
	{
		// Same bubble passes, keyed on fSurface or on the surface text including its unit.
		int n = flatList.Count;
		// if surface numbers are digit
		if(isDigitSurfaceAvailable)
		{
			do
			{
				for(int i = 0; i < n - 1; i++)
				{
					FlatSet firstSet = (FlatSet)flatList[i];
					FlatSet secondSet = (FlatSet)flatList[i + 1];

					if(firstSet.fSurface > secondSet.fSurface)
					{
						flatList.Reverse(i, 2);
					}
				}
				n--;
			}while(n > 1);
		}
		else
		{
			int decision = 0;
			do
			{
				for(int i = 0; i < n - 1; i++)
				{
					FlatSet firstSet = (FlatSet)flatList[i];
					FlatSet secondSet = (FlatSet)flatList[i + 1];

					decision = String.Compare(firstSet.surface, secondSet.surface);
					if(decision > 0)
					{
						flatList.Reverse(i, 2);
					}
				}
				n--;
			}while(n > 1);
		}
	}

	// sort by flat description
	void BubbleSortByDescription()
	{
		// Descriptions are always compared as text; there is no numeric field for them.
		int n = flatList.Count;
		int decision = 0;
		do
		{
			for(int i = 0; i < n - 1; i++)
			{
				FlatSet firstSet = (FlatSet)flatList[i];
				FlatSet secondSet = (FlatSet)flatList[i + 1];
				
				decision = String.Compare(firstSet.description, secondSet.description);
				if(decision > 0)
				{
					flatList.Reverse(i, 2);
				}
			}
			n--;
		}while(n > 1);
	}

	// sort by price per m2
	void BubbleSortByPriceM2()
	{
		// Same bubble passes, keyed on fPriceM2 (0 for "-" or with the currency disabled) or on
		// the priceM2 text.
		int n = flatList.Count;

		// if price is digit
		if(isDigitPriceM2Available)
		{
			do
			{
				for(int i = 0; i < n - 1; i++)
				{
					FlatSet firstSet = (FlatSet)flatList[i];
					FlatSet secondSet = (FlatSet)flatList[i + 1];
					
					if(firstSet.fPriceM2 > secondSet.fPriceM2)
					{
						flatList.Reverse(i, 2);
					}
				}
				n--;
			}while(n > 1);
		}
		else
		{
			int decision = 0;
			do
			{
				for(int i = 0; i < n - 1; i++)
				{
					FlatSet firstSet = (FlatSet)flatList[i];
					FlatSet secondSet = (FlatSet)flatList[i + 1];

					decision = String.Compare(firstSet.priceM2, secondSet.priceM2);
					if(decision > 0)
					{
						flatList.Reverse(i, 2);
					}
				}
				n--;
			}while(n > 1);
		}
	}

	// sort by price
	void BubbleSortByPrice()
	{
		// Same bubble passes, keyed on fPrice or on the price text.
		int n = flatList.Count;
		// if price is digit
		if(isDigitPriceAvailable)
		{
			do
			{
				for(int i = 0; i < n - 1; i++)
				{
					FlatSet firstSet = (FlatSet)flatList[i];
					FlatSet secondSet = (FlatSet)flatList[i + 1];
					
					if(firstSet.fPrice > secondSet.fPrice)
					{
						flatList.Reverse(i, 2);
					}
				}
				n--;
			}while(n > 1);
		}
		else
		{
			int decision = 0;
			do
			{
				for(int i = 0; i < n - 1; i++)
				{
					FlatSet firstSet = (FlatSet)flatList[i];
					FlatSet secondSet = (FlatSet)flatList[i + 1];

					decision = String.Compare(firstSet.price, secondSet.price);
					if(decision > 0)
					{
						flatList.Reverse(i, 2);
					}
				}
				n--;
			}while(n > 1);
		}
	}

	// sort by flat status
	void BubbleSortByStatus()
	{
		// Status is compared as text on the internal words, so ascending order puts reserved
		// ("rezerwacja") before sold ("sprzedane") before free ("wolne").
		int n = flatList.Count;
		int decision = 0;
		do
		{
			for(int i = 0; i < n - 1; i++)
			{
				FlatSet firstSet = (FlatSet)flatList[i];
				FlatSet secondSet = (FlatSet)flatList[i + 1];
				
				decision = String.Compare(firstSet.status, secondSet.status);
				if(decision > 0)
				{
					flatList.Reverse(i, 2);
				}
			}
			n--;
		}while(n > 1);
	}
	
	// add a new sketch to active sketches
	public void AddSketchToList(FlatInfo sketchData)
	{
		// Keeps at most maxActiveSketches entries in insertion order; adding the eleventh removes
		// the oldest and destroys its sketch. Adding the same FlatInfo twice takes two places.
		activeSketches.Add(sketchData);
		if(activeSketches.Count > maxActiveSketches)
		{
			FlatInfo toDestroy = (FlatInfo)activeSketches[0];
			activeSketches.RemoveAt(0);
			toDestroy.DestroySketch();
		}
	}

	// set sketch params
	public void SetSketchParams(float scale, Vector2 offset)
	{
		// Searches the FlatInfo components under this controller's own object, including nested
		// children.
		FlatInfo[] flatInfos = base.gameObject.GetComponentsInChildren<FlatInfo>();
		foreach(FlatInfo fi in flatInfos)
		{
			fi.sketchScale = scale;
			fi.sketchOffset = offset;
		}
	}

	
	// set active collliders
	public void SetBlockCollidersActive(GameObject hitBlock)
	{
		// check if new hit is in new block
		if(hitBlock != activeBlock)
		{
			// deactivate old
			if(activeBlock != null)
			{
				// Deactivates the direct children of the previous block so only the hit block's
				// flat colliders take hits.
				foreach(Transform flat in activeBlock.transform)
				{
					flat.gameObject.SetActive(false);
				}
			}

			// activate new
			activeBlock = hitBlock;
			// Calling again with the same block does nothing, since the outer check sees no
			// change.
			activeBlock.SetActive(true);
			foreach(Transform flat in activeBlock.transform)
			{
				flat.gameObject.SetActive(true);
			}
		}
	}

	// disable all colliders
	public void DisableAllColliders()
	{
		// Clearing activeBlock makes the next SetBlockCollidersActive treat any block as new and
		// reactivate its children.
		for(int i = 0; i < flatsParents.Length; i++)
		{
			flatsParents[i].SetActive(false);
		}
		activeBlock = null;
	}
	
	// enable all colliders
	public void EnableAllColliders()
	{
		// Reactivates the parents only; children switched off by SetBlockCollidersActive stay as
		// they were.
		for(int i = 0; i < flatsParents.Length; i++)
		{
			flatsParents[i].SetActive(true);
		}
	}

	// create fresh meshes for highlighting from existing data
	void SetAvailabilityHighlights(int blockIndex)
	{
		// Clones each direct child of the block, keeping its world pose, under the highlight
		// parent. The clone's name carries Unity's "(Clone)" suffix, which is how the per-flat
		// highlight is found later by name.
		GameObject flat;

		// Runs after the block's FlatInfo data has been set, so each clone copies the status used
		// for its colour.
		foreach(Transform tr in flatsParents[blockIndex].transform)
		{
			// create fresh meshes from flats
			flat = Instantiate(tr.gameObject, tr.position, tr.rotation) as GameObject;

			// make meshes children of highlights
			flat.transform.parent = availabilityHighlightsParent.transform;

			// create highlights		
			SetAvailabilityHighlightRenderer(flat);
		}
	}

	// set up renderer of availability highlight
	void SetAvailabilityHighlightRenderer(GameObject flatCopy)
	{
		// add mesh filter
		flatCopy.AddComponent("MeshFilter");

		// apply mesh or scale from collider
		if(flatCopy.collider.GetType() == typeof(MeshCollider))
		{
			// A mesh collider's shared mesh becomes the visible mesh, so the highlight matches the
			// flat's exact shape.
			MeshCollider flatCollider = flatCopy.collider as MeshCollider;
			flatCopy.GetComponent<MeshFilter>().mesh = flatCollider.sharedMesh;
		}
		else
		{
			// A box collider is drawn as the cube mesh scaled to the box size; this replaces the
			// clone's copied local scale.
			BoxCollider flatCollider = flatCopy.collider as BoxCollider;
			flatCopy.transform.localScale = flatCollider.size;
			flatCopy.GetComponent<MeshFilter>().mesh = cubeMesh;
		}
		// destroy collider
		Destroy(flatCopy.collider);
		
		// add mesh renderer
		flatCopy.AddComponent("MeshRenderer");
		// The collider was scheduled for destruction above, so the clone no longer takes part in
		// physics raycasts. Shadows are switched off so the overlay does not darken the building.
		MeshRenderer flatRenderer = flatCopy.GetComponent<MeshRenderer>();
		// set up the renderer
		flatRenderer.castShadows	= false;
		flatRenderer.receiveShadows	= false;
		// Reading renderer.material after this gives each highlight its own material instance, so
		// the tints below do not affect other highlights.
		flatRenderer.material 		= flatHighlightMaterial;

		// The cloned FlatInfo supplies the status and id here; it is destroyed at the end of this
		// method so the highlight carries no flat behaviour.
		FlatInfo fInfo = flatCopy.GetComponent<FlatInfo>();
		
		if(fInfo != null)
		{
			// set up the color
			if(fInfo.status == "sprzedane") // sold
			{
				// Sold is drawn red, free green and reserved yellow.
				flatRenderer.material.mainTexture = redHighland;
				flatRenderer.material.color = Color.red;
			}
			else if(fInfo.status == "wolne") // free
			{
				flatRenderer.material.mainTexture = greenHighland;
				flatRenderer.material.color = Color.green;
			}
			else if(fInfo.status == "rezerwacja") // reserved
			{
				flatRenderer.material.mainTexture = yellowHighland;
				flatRenderer.material.color = Color.yellow;
			}
			else // unknown
			{
				// Any other status, e.g. "-" from a disabled status field, is drawn red like sold.
				flatRenderer.material.mainTexture = redHighland;
				flatRenderer.material.color = Color.red;
			}
		}

		// add to flat list
		if(fInfo != null)
			AddFlatHighlight(fInfo.id, flatCopy);

		// destroy old script components
		Destroy(fInfo);
	}


	//  show or hide availability highlights
	public void ShowAvailabilityHighlights(bool visibility = false)
	{
		// Acts only on a change. isFlatsStatusVisible starts true to match the highlight parent,
		// which is active when created.
		if(visibility != isFlatsStatusVisible)
		{
			availabilityHighlightsParent.SetActive(visibility);
			isFlatsStatusVisible = visibility;
		}
	}

	// show or hide highlight of chosen flat
	public void ShowOrHideFlatAvailabilityHighlight(GameObject flat = null)
	{
		// if flat is not empty
		if(flat != null)
		{
			// if it is not the first
			if(disabledAvailabilityHighlight != null)
			{
				// move to old parent
				disabledAvailabilityHighlight.transform.parent = availabilityHighlightsParent.transform;
				// enable highlight
				disabledAvailabilityHighlight.SetActive(true);
			}

			// set new disabled highlight
			disabledAvailabilityHighlight = availabilityHighlightsParent.transform.Find(flat.name + "(Clone)").gameObject;

			// move to null parent
			disabledAvailabilityHighlight.transform.parent = null;

			// disable highlight
			disabledAvailabilityHighlight.SetActive(false);
		}
		// if flat is not set
		else
		{
			// check if anything was disabled
			if(disabledAvailabilityHighlight != null)
			{
				// move to old parent
				disabledAvailabilityHighlight.transform.parent = availabilityHighlightsParent.transform;
				// enable highlight
				disabledAvailabilityHighlight.SetActive(true);
				// mark that nothing is disabled
				disabledAvailabilityHighlight = null;
			}
		}
	}

	// pick flats from the building using control mouse
	public Collider PickFlat(Ray ray)
	{
		// Returns the nearest flat collider the ray hits, or null when none is hit.
		Collider pickedCollider = null;
		RaycastHit hit;
		// Starts far beyond the 1000-unit ray length, so the first hit always replaces it.
		float maxHitDistance = 10000000000.0f;
		
		// A block without its own collider has its flats tested directly; a block with one is
		// tested first as a coarse check.
		for(int j = 0; j < flatsParents.Length; j++)
		{
			// check if hitting block collider
			if(flatsParents[j].collider == null || flatsParents[j].collider.Raycast(ray, out hit, 1000.0f))
			{			
				// Only direct children with colliders are tested; the closest hit across all
				// blocks is kept.
				for(int i = 0; i < flatsParents[j].transform.childCount; i++)
				{
					if(flatsParents[j].transform.GetChild(i).collider != null)
					{
						// test for hit
						if(flatsParents[j].transform.GetChild(i).collider.Raycast(ray, out hit, 1000.0f))
						{
							if(maxHitDistance > hit.distance)
							{
								maxHitDistance = hit.distance;
								pickedCollider = flatsParents[j].transform.GetChild(i).collider;
							}
						}
					}
				}
			}
		}
		return pickedCollider;
	}
	
	/// <summary>
	/// Enables entering flats and sets the folder that GetFlat prefixes to bundle names.
	/// </summary>
	public void SetFlatModelsAvailable(bool bSet, string sFolder)
	{
		m_bFlatModels = bSet;
		m_sFlatModelFolder = sFolder;
	}
	/// <summary>
	/// Unrecognised values match none of the branches in GetFlat.
	/// </summary>
	public void SetFlatModelsIDSource(string source)
	{
		m_sFlatModelIDSource = source;
	}
	public void SetBlockManList(bool s)
	{
		m_bBlockManList = s;
	}

	public void SetBlockFurnishing(bool s)
	{
		m_bBlockFurnishing = s;
	}

	public void SetBlockFlatEditor(bool s)
	{
		m_bBlockFlatEditor = s;
	}
	public void SetUserProjects(bool s)
	{
		m_bUserProjects = s;
	}
	public void SetUnityBundles(bool s)
	{
		m_bUnityBundles = s;
	}
	
	/// <summary>
	/// Stores the current highlight visibility for OnFlatExit, hides the highlights, then starts
	/// the model download. The loading flag stays set until OnLightmapsLoaded finishes.
	/// </summary>
	public void LoadFlatAndEnter(FlatInfo fi)
	{
		m_bStoredFlatsVisibility = isFlatsStatusVisible;
		ShowAvailabilityHighlights(false);
		m_CurrentFlatInfo = fi;
		GetFlat();
	}

	public bool IsFlatLoadingNow()
	{
		return m_bLoadingNow;
	}

	/// <summary>
	/// m_StartPoint is only created when the loaded flat has a "!StartPoint" child.
	/// </summary>
	public Vector3 GetStartPosition()
	{
		return m_StartPoint.transform.position;
	}
	public Vector3 GetStartEulerAngles()
	{
		return m_StartPoint.transform.eulerAngles;
	}
	public Vector3 GetCenter()
	{
		return m_vCenter;
	}
	public float GetRadius()
	{
		return m_fRadius;
	}

	public bool IsFlatLoaded()
	{
		return m_bFlatLoaded;
	}

	/// <summary>
	/// Builds the bundle name from the selected FlatInfo value and starts the model download. Any
	/// other id source leaves sName as it was from the previous call.
	/// </summary>
	private void GetFlat()
	{
		if(m_sFlatModelIDSource == "ID")
		{
			sName = m_CurrentFlatInfo.id;
		} else if (m_sFlatModelIDSource == "FLAT_NO")
		{
			sName = m_CurrentFlatInfo.flatNr;
		} else if (m_sFlatModelIDSource == "FROM_FLAT_INFO")
		{
			sName = m_CurrentFlatInfo.m_sFlatModelName;
		} else if (m_sFlatModelIDSource == "NAME")
		{
			sName = m_CurrentFlatInfo.name;
		}
		// "/" becomes "$" for the file name, e.g. folder "flats" and id "A/12" request
		// "flats/A$12.unity3d".
		sName = sName.Replace("/", "$");
		m_bLoadingNow = true;
		StartCoroutine (MainControllerBehaviour.Instance().DownloadFlat(m_sFlatModelFolder + "/" + sName + ".unity3d", sName));
	}

	/// <summary>
	/// Keeps the downloaded prefab and requests the lightmap bundle under the same name with an
	/// "_lm" suffix.
	/// </summary>
	public void OnFlatLoaded(GameObject flat)
	{
		m_FlatPrefab = flat;
		StartCoroutine (MainControllerBehaviour.Instance().DownloadLightmapsForFlat(m_sFlatModelFolder + "/" + sName + "_lm.unity3d", sName));
	}

	/// <summary>
	/// Instantiates the model, applies its lightmaps, places it under this controller, finds the
	/// start pose, computes the bounding centre and radius, tints external walls, then hands over
	/// to OnFlatLoadingCompleted.
	/// </summary>
	public void OnLightmapsLoaded(Texture2D[] lightmaps)
	{
		// The count taken here is what ApplyLightmapNow and OnFlatExit rely on to add and later
		// remove exactly these textures.
		m_iFlatLightmapCount = lightmaps.Length;
		m_FlatLightmaps = lightmaps;

		m_FlatFromBundle = (GameObject)Instantiate (m_FlatPrefab);
		// Lightmaps are applied before reparenting; this only needs the instance's renderers.
		ApplyLightmapNow ();
		m_FlatFromBundle.transform.parent = this.transform;
		// With any offset or Y angle set, the instance is zeroed locally and keeps the prefab's
		// rotation, so the placement comes only from the controller transform below.
		if(m_CurrentFlatInfo.m_vModelOffset.magnitude > 0.0f || m_CurrentFlatInfo.m_fModelAngleY > 0.0f)
		{
			m_FlatFromBundle.transform.localPosition = Vector3.zero;
			m_FlatFromBundle.transform.localEulerAngles = m_FlatPrefab.transform.localEulerAngles;
		} 
			// These three lines sit outside the if and run for every flat: the controller itself
			// takes the flat's offset, Y rotation and scale, and the child model follows.
			transform.position = m_CurrentFlatInfo.m_vModelOffset;
			transform.eulerAngles = new Vector3 (0, m_CurrentFlatInfo.m_fModelAngleY, 0);
			transform.localScale = new Vector3 (m_CurrentFlatInfo.m_fModelScaleXZ, m_CurrentFlatInfo.m_fModelScale, m_CurrentFlatInfo.m_fModelScaleXZ);

		// Transform.Find with a plain name only searches direct children of the instance.
		Transform tr = m_FlatFromBundle.transform.Find ("!StartPoint");
		if (tr != null)
		{
			m_StartPoint = new GameObject();
			m_StartPoint.transform.position = tr.position;
			m_StartPoint.transform.eulerAngles = tr.eulerAngles;
			RaycastHit hit;
			// Casts up to 10 units down from the marker to find the floor.
			if(Physics.Raycast(tr.transform.position, Vector3.down, out hit, 10))
			{
				// Places the start 0.9 above the floor hit, e.g. a floor at y = 3 gives a start at
				// y = 3.9.
				m_StartPoint.transform.position = new Vector3(tr.position.x, hit.point.y + 0.9f, tr.position.z);
			} else {
				Debug.LogError("There's is no collider under the camera in flat " + m_FlatFromBundle.name + "!");
			}
		}
		else
			Debug.LogError ("NO starting point in flat " + m_FlatFromBundle.name + "!");
		
		// Seeds the box so that any renderer's bounds tighten it. If no renderer qualifies, the
		// seeds stay, giving centre 0 and radius 0.7 × 34641 ≈ 24249.
		Vector3 min = 10000 * Vector3.one;
		Vector3 max = -10000 * Vector3.one;
		GetExtentsOf (m_FlatFromBundle, ref min, ref max);

		Vector3 diagonal = max - min;
		m_vCenter = 0.5f * (max + min);
		// Example: a 10 × 3 × 8 box has a diagonal of √173 ≈ 13.15 and a radius of about 9.21.
		m_fRadius = diagonal.magnitude * 0.7f;
		
		// Includes inactive renderers, so hidden wall parts are tinted as well.
		Renderer[] ren = m_FlatFromBundle.GetComponentsInChildren<Renderer>(true);
		for(int i = 0; i < ren.Length; i++)
		{
			// Name matching is case-sensitive, so only these two spellings are recoloured;
			// renderer.material gives each a separate instance.
			if(ren[i].gameObject.name.Contains("sciana_zew") || ren[i].gameObject.name.Contains("Sciana_zew"))
			{
				ren[i].material.color = externallWallsColor;
			}
		}
		// OnFlatLoadingCompleted clears m_bFlatLoaded, so the flags are set only after it returns.
		OnFlatLoadingCompleted ();
		m_bLoadingNow = false;
		m_bFlatLoaded = true;
	}
	
	/// <summary>
	/// Appends the flat's textures after the scene's lightmaps and shifts the flat renderers'
	/// indices by the scene count. Example: 3 scene lightmaps and 2 flat ones give 5 entries, and a
	/// flat renderer's index 1 becomes 4.
	/// </summary>
	private void ApplyLightmapNow()
	{
		// A new array is assigned because the lightmap array is replaced as a whole, not grown in
		// place.
		LightmapData[] lightmaps = new LightmapData[LightmapSettings.lightmaps.Length + m_iFlatLightmapCount];
		for(int i = 0; i < LightmapSettings.lightmaps.Length; i++)
		{
			lightmaps[i] = LightmapSettings.lightmaps[i];
		}
		for(int i = 0; i < m_iFlatLightmapCount; i++)
		{
			// Flat lightmaps occupy the last m_iFlatLightmapCount slots, as far maps only;
			// OnFlatExit removes the same tail.
			lightmaps[lightmaps.Length - m_iFlatLightmapCount + i] = new LightmapData();
			lightmaps[lightmaps.Length - m_iFlatLightmapCount + i].lightmapFar = m_FlatLightmaps[i];
			lightmaps[lightmaps.Length - m_iFlatLightmapCount + i].lightmapNear = null;
		}
		LightmapSettings.lightmaps = lightmaps;
		
		Renderer[] rends = m_FlatFromBundle.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in rends)
		{
			// Renderers with index 254 or above are skipped and keep their index.
			if(r.lightmapIndex >= 254)
				continue;
			// Adds the scene lightmap count, the offset at which the flat's textures start.
			r.lightmapIndex = r.lightmapIndex + (lightmaps.Length - m_iFlatLightmapCount);
		}
	}

	/// <summary>
	/// Expands vMin/vMax by the world-space bounds of every renderer that has a MeshFilter with a
	/// mesh and non-zero-size bounds; the caller supplies the seeds.
	/// </summary>
	private void GetExtentsOf(GameObject go, ref Vector3 vMin, ref Vector3 vMax)
	{
		// Only active renderers are counted, unlike the wall tinting pass.
		Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
		for(int i = 0, im = renderers.Length; i < im; ++i)
		{
			MeshFilter mf = renderers[i].gameObject.GetComponent<MeshFilter>();
			
			if(mf == null)
			{
				continue;
			}
			
			if(mf.mesh == null)
			{
				continue;
			}
			
			Bounds bounds = renderers[i].bounds;
			Vector3 vTempMin = bounds.min;
			Vector3 vTempMax = bounds.max;
			// Renderers with zero-size bounds are skipped so they cannot stretch the box.
			if(bounds.max == bounds.min)
			{
				continue;
			}
	
			if(vTempMin.x < vMin.x) 
				vMin.x = vTempMin.x;
			if(vTempMin.y < vMin.y) 
				vMin.y = vTempMin.y;
			if(vTempMin.z < vMin.z) 
				vMin.z = vTempMin.z;
			
			if(vTempMax.x > vMax.x) 
				vMax.x = vTempMax.x;
			if(vTempMax.y > vMax.y) 
				vMax.y = vTempMax.y;
			if(vTempMax.z > vMax.z) 
				vMax.z = vTempMax.z;
		}
	}

	/// <summary>
	/// Camera mode and pose captured when a flat is entered and restored by OnFlatExit.
	/// </summary>
	private ViewMode m_iPreEnterMode;
	private Vector3 m_vPreEnterPosition = Vector3.zero;
	private Quaternion m_qPreEnterRotation = Quaternion.identity;
	/// <summary>
	/// Building part hidden while inside the flat, remembered so OnFlatExit can show it again.
	/// </summary>
	private GameObject m_MeshToHide;

	/// <summary>
	/// Saves the camera state, switches to first-person flat mode, hides the building models, the
	/// flat colliders, the flat's hide parent and any object named "obj_" plus the flat id.
	/// </summary>
	private void OnFlatLoadingCompleted()
	{
		// Must run before SetViewMode below, otherwise the flat mode itself would be stored as the
		// mode to return to.
		m_iPreEnterMode = CameraControllerBehaviour.Instance().GetViewMode();
		m_vPreEnterPosition = CameraControllerBehaviour.Instance().transform.position;
		m_qPreEnterRotation = CameraControllerBehaviour.Instance().mainCamera.transform.rotation;

		// Also clears activeBlock, so collider activation starts fresh after exit.
		DisableAllColliders();
		CameraControllerBehaviour.Instance().SetViewMode(ViewMode.FLAT_FPS);

		for(int i = 0; i < m_BuildingModels.Length; i++)
		{
			m_BuildingModels[i].SetActive(false);
		}
		for(int i = 0; i < flatsParents.Length; i++)
			flatsParents[i].SetActive(false);

		if(m_CurrentFlatInfo.m_HideParent != null)
		{
			m_CurrentFlatInfo.m_HideParent.SetActive(false);
		}
		// The object is found by exact name; if none exists, nothing is hidden and nothing is
		// restored.
		m_MeshToHide = GameObject.Find("obj_" + m_CurrentFlatInfo.id);
		if(m_MeshToHide != null)
			m_MeshToHide.SetActive(false);
		// OnLightmapsLoaded sets this back to true right after this method returns.
		m_bFlatLoaded = false;
	}

	public FlatData GetFlatData()
	{
		return flatData;
	}

	public FlatInfo GetCurrentFlatInfo()
	{
		return m_CurrentFlatInfo;
	}
	/// <summary>
	/// Returns the first FlatInfo whose raw id (with "$", not "/") equals sID, or null.
	/// </summary>
	public FlatInfo GetFlatInfoByID(string sID)
	{
		for(int i = 0; i < flatsParents.Length; i++)
		{
			// Includes inactive objects because the flat parents are switched off while a flat is
			// entered.
			FlatInfo[] fis = flatsParents[i].GetComponentsInChildren<FlatInfo>(true);
			for(int j = 0; j < fis.Length; j++)
			{
				if(fis[j].id == sID)
				{
					return fis[j];
				}
			}
		}
		return null;
	}

	public bool AreFlatModelsAvailable()
	{
		return m_bFlatModels;
	}
	public bool IsManListBlocked()
	{
		return m_bBlockManList;
	}
	public bool IsFurnishingBlocked()
	{
		return m_bBlockFurnishing;
	}

	public bool IsFlatEditorBlocked()
	{
		return m_bBlockFlatEditor;
	}
	public bool IsUserProjects()
	{
		return m_bUserProjects;
	}
	public bool IsUnityBundles()
	{
		return m_bUnityBundles;
	}
	/// <summary>
	/// True whenever a garage element name other than "NULL" has been configured.
	/// </summary>
	public bool IsGarages()
	{
		return (flatData.garageName != "NULL");
	}

	/// <summary>
	/// Reverses entry: restores the camera, colliders, highlights and hidden objects, destroys the
	/// flat and its lightmaps, and shows the building again.
	/// </summary>
	private void OnFlatExit()
	{
		CameraControllerBehaviour.Instance().SetViewMode(m_iPreEnterMode);
		// A top-view mode keeps its own camera placement, so position and rotation are restored
		// only for other modes.
		if(m_iPreEnterMode != ViewMode.FLAT_TOP)
		{
			CameraControllerBehaviour.Instance().transform.position = m_vPreEnterPosition;
			CameraControllerBehaviour.Instance().mainCamera.transform.rotation = m_qPreEnterRotation;
		}
		EnableAllColliders();

		ShowAvailabilityHighlights(m_bStoredFlatsVisibility);


		if(m_CurrentFlatInfo.m_HideParent != null)
		{
			m_CurrentFlatInfo.m_HideParent.SetActive(true);
		}
		if(m_MeshToHide != null)
			m_MeshToHide.SetActive(true);
		m_MeshToHide = null;
		
		m_CurrentFlatInfo = null;
		
		// allowDestroyingAssets is passed because the prefab comes from a loaded bundle rather
		// than the scene.
		DestroyImmediate(m_FlatPrefab, true);
		DestroyImmediate(m_FlatFromBundle, true);
		// The flat's textures are the last m_iFlatLightmapCount entries, as ApplyLightmapNow
		// placed them, so this holds only if nothing else was appended meanwhile.
		for(int i = 0; i < m_iFlatLightmapCount; i++)
		{
			DestroyImmediate(LightmapSettings.lightmaps[LightmapSettings.lightmaps.Length - m_iFlatLightmapCount + i].lightmapFar, true);
		}
		// and take the flat's entries off the scene's lightmaps
		LightmapData[] sceneLightmaps = LightmapSettings.lightmaps;
		// The textures are destroyed first because the tail indices are computed from the length
		// before shrinking.
		System.Array.Resize(ref sceneLightmaps, sceneLightmaps.Length - m_iFlatLightmapCount);
		LightmapSettings.lightmaps = sceneLightmaps;

		for(int i = 0; i < m_BuildingModels.Length; i++)
		{
			m_BuildingModels[i].SetActive(true);
		}
		for(int i = 0; i < flatsParents.Length; i++)
			flatsParents[i].SetActive(true);
	}

	/// <summary>
	/// Flag set by SetSortByBlockNames and read by other code; this class does not use it for
	/// sorting.
	/// </summary>
	public bool IsSortByBlockNames()
	{
		return m_bSortByBlockNames;
	}
	public string GetCurrencyName()
	{
		return flatData.currencyName;
	}
	/// <summary>
	/// Declared here next to its accessors; field initialisers run before Awake regardless of their
	/// position.
	/// </summary>
	private bool m_bSortByBlockNames = false;
	public void SetSortByBlockNames(bool bSet)
	{
		m_bSortByBlockNames = bSet;
		Debug.Log ( "Sorting by blocks is ON" );
	}
	
	/// <summary>
	/// Distinct block names in first-seen order, filled during XML reading.
	/// </summary>
	private ArrayList m_BlockList = new ArrayList();
	/// <summary>
	/// Linear search with exact, case-sensitive string equality.
	/// </summary>
	public bool IsOnBlockList(string sBlockName)
	{
		for(int i = 0; i < m_BlockList.Count; i++)
		{
			if(sBlockName == (string)m_BlockList[i])
				return true;
		}
		return false;
	}

	/// <summary>
	/// Adds without a duplicate check; SetFlatData calls IsOnBlockList first.
	/// </summary>
	public void AddToBlockList(string sBlockName)
	{
		m_BlockList.Add(sBlockName);
		Debug.Log ( "BLOCK ADDED: '" +sBlockName+ "'" );
	}
	public int GetBlockListCount()
	{
		return m_BlockList.Count;
	}
	public string GetBlockName(int idx)
	{
		return (string)m_BlockList[idx];
	}	
}
