/*
 * Central switchboard for which scene layers can be shown and which currently are: flats
 * availability status, surrounding buildings, plants, people, cars and an underground garage view,
 * with parking places and info points only logged as not ready. Setup runs in a fixed order:
 * InitDisplayData allocates the availability array, AddDisplayData and AddDisplayDataActivity fill
 * availability and starting visibility, and DisplayStart then looks up the scene controllers and
 * objects, switching flats status or garage off when their objects are missing. After that,
 * SetDisplayActivity toggles one display at a time and UpdateVisibility re-applies the stored
 * flags to the scene. Touches on the touch pad pick a flat, outline it and open its info panel.
 */
using UnityEngine;

public class DisplayControllerBehaviour : MonoBehaviour
{
	//touchpad
	public TouchPadBehaviour touchPad;
	
	/// <summary>
	/// Availability per display, indexed by the integer value of DisplayType or button number; it
	/// is allocated by InitDisplayData, so every other method here needs that call first.
	/// </summary>
	private bool[] displayData;

	/// <summary>
	/// Set by AddDisplayData when any display is added as working; passing false never clears it,
	/// and DisplayStart recomputes it from displayData at its end.
	/// </summary>
	private bool isAnyDisplayAvailable;

	//flats display
	private FlatsControllerBehaviour scrFCB;
	//display plants, people, cars
	private PlantsControllerBehaviour scrPlantsCB;
	private PeopleControllerBehaviour scrPeopleCB;
	private CarsControllerBehaviour scrCCB;

	//display bools
	private bool displayFlatsStaus;
	private bool displayGarage;
	private bool displayParking;

	//display surroundings
	private GameObject buildings;
	//display underground garage
	private GameObject[] garageToHide;
	private GameObject[] garageToShow;
	private GameObject[] garageColliders;
	
	//flat highlight
	public GameObject flatHighlight;
	public Mesh cubeMesh;
	
	public GameObject highlightsContainer;

	//declarations for enabling or disabling all status highilights
	//in situation: GARAGE DISPLAY => FLATS STATUS => some other display
	public bool areHighlightsActive;
	
	/// <summary>
	/// The visibility flags start true, so a layer shows by default unless AddDisplayDataActivity
	/// turns it off before DisplayStart.
	/// </summary>
	private bool displayHouses = true;
	
	private bool displayPlants = true;
	
	private bool displayPeople = true;
	
	private bool displayCars = true;
	
	private bool displayInfoPoints = true;
	
	/// <summary>
	/// Saved plants, people and cars flags (slots 0, 1, 2), taken on entering the garage view and
	/// restored on leaving it; DisplayStart allocates it only when garage objects exist.
	/// </summary>
	private bool[] garageCurrentDisplayBools;

	private Collider flatCollider;

	/// <summary>
	/// Set in Awake, so if several of these components exist, the last one to wake is the one
	/// returned.
	/// </summary>
	private static DisplayControllerBehaviour instance = null;
	
	public static DisplayControllerBehaviour Instance()
	{
		return instance;
	}

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		// Replaces the prefab reference with a scene clone parented under this object, so later
		// changes to mesh, scale and pose touch the clone, not the asset.
		flatHighlight = Instantiate(flatHighlight, Vector3.zero, Quaternion.identity) as GameObject;
		flatHighlight.transform.parent = transform;

		flatHighlight.SetActive(false);
	}

	public void InitDisplayData()
	{
		//set if every display is available or not
		displayData = new bool[8];
		// Only indices 0 to 6 are written here; slot 7 keeps the default false from array
		// creation.
		for (int i = 0; i < 7; i++)
		{
			AddDisplayData(i, false);
		}
	}
	
	/// <summary>
	/// buttonNr is used directly as the index into displayData, so it must be below 8 and
	/// InitDisplayData must have run.
	/// </summary>
	public void AddDisplayData(int buttonNr, bool isWorking = false)
	{
		displayData[buttonNr] = isWorking;
		if (isWorking) isAnyDisplayAvailable = true;
	}

	public void AddDisplayDataActivity(int nr, bool active)
	{
		// Only the four layers whose flag DisplayStart applies are accepted; any other number is
		// logged as an error and ignored.
		switch (nr)
		{
		case (int)DisplayType.Surroundings:
			displayHouses = active;
			break;
		case (int)DisplayType.Plants:
			displayPlants = active;
			break;
		case (int)DisplayType.People:
			displayPeople = active;
			break;
		case (int)DisplayType.Cars:
			displayCars = active;
			break;
		default:
			Debug.LogError("Unknown display data nr! Can't set activity!");
			break;
		}
	}
	
	public void DisplayStart()
	{
		// Each block below runs only for displays marked available, looks up its scene object by
		// name and applies the starting flag. AddDisplayDataActivity calls made after this are not
		// applied until UpdateVisibility runs.
		if (displayData[(int)DisplayType.FlatsStatus] == true)
		{
			GameObject flats = GameObject.Find("flats_controller");
			scrFCB = flats != null ? flats.GetComponent<FlatsControllerBehaviour>() : null;
			if (scrFCB != null)
			{
				// Touch picking is wired only when a flats controller exists; highlights start
				// hidden, matching displayFlatsStaus starting false.
				touchPad.SimpleTouchEvent += CheckFlatTouch;
				scrFCB.ShowAvailabilityHighlights(false);
			}
			else
			{
				//there's no flats controller in the scene
				displayData[(int)DisplayType.FlatsStatus] = false;
				Debug.LogWarning("There's no Flats Controller in the scene but flats status is available!");
			}
		}
		if (displayData[(int)DisplayType.Surroundings] == true)
		{
			// These lookups assume the named objects exist whenever the display is marked
			// available.
			buildings = GameObject.Find("buildings");
			buildings.SetActive(displayHouses);
		}
		if (displayData[(int)DisplayType.Plants] == true)
		{
			GameObject plantsController = GameObject.Find("plants_controller");
			scrPlantsCB = plantsController.GetComponent<PlantsControllerBehaviour>();
			scrPlantsCB.ShowOrHidePlants(displayPlants);
		}
		if (displayData[(int)DisplayType.People] == true)
		{
			GameObject peopleController = GameObject.Find("people_controller");
			scrPeopleCB = peopleController.GetComponent<PeopleControllerBehaviour>();
			scrPeopleCB.ShowOrHidePeople(displayPeople);
		}
		if (displayData[(int)DisplayType.Cars] == true)
		{
			GameObject carsController = GameObject.Find("cars_controller");
			scrCCB = carsController.GetComponent<CarsControllerBehaviour>();
			scrCCB.ShowOrHideCars(displayCars);
		}
		if (displayData[(int)DisplayType.UndergroundGarage] == true)
		{
			//find objects with garage tags
			garageToHide = GameObject.FindGameObjectsWithTag("GarageToHide");
			// Objects tagged GarageToHide are preferred; if none exist the Garage tag is used
			// instead, and if both are empty the garage display is made unavailable.
			if (garageToHide.Length == 0)
			{
				garageToHide = GameObject.FindGameObjectsWithTag("Garage");
			}
			if (garageToHide.Length == 0)
			{
				//there are no garages to hide so set "display garages" availability to false
				displayData[(int)DisplayType.UndergroundGarage] = false;
			}
			else
			{
				// GarageToShow objects start hidden so the normal view appears first; Block-tagged
				// objects are the ones switched off in garage view.
				garageToShow = GameObject.FindGameObjectsWithTag("GarageToShow");
				foreach (GameObject go in garageToShow)
				{
					go.SetActive(false);
				}
				
				garageColliders = GameObject.FindGameObjectsWithTag("Block");
				
				// The leading slash restricts the lookup to a root-level object of that name.
				highlightsContainer = GameObject.Find("/availability_highlights_controller");
				
				garageCurrentDisplayBools = new bool[3];
			}
		}
		if (displayData[(int)DisplayType.ParkingPlacesStatus] == true)
		{
			// Parking places and info points are made unavailable here after a warning, whatever
			// was set earlier.
			Debug.LogWarning("Parking controller is not yet ready!");
			
			displayData[(int)DisplayType.ParkingPlacesStatus] = false;
		}
		if (displayData[(int)DisplayType.InfoPoints] == true)
		{
			Debug.LogWarning("Info points controller is not yeat ready!");
			
			displayData[(int)DisplayType.InfoPoints] = false;
		}
		//displays switched off above are not available
		isAnyDisplayAvailable = System.Array.IndexOf(displayData, true) >= 0;
	}
	
	public bool IsAnyDisplayAvailable()
	{
		return isAnyDisplayAvailable;
	}
	
	public bool IsDisplayAvailable(DisplayType type)
	{
		
			// Each known type maps to its own slot; a value outside these cases returns false
			// instead of indexing the array.
			switch (type)
			{
				case DisplayType.FlatsStatus:
				return displayData[(int)DisplayType.FlatsStatus];
				case DisplayType.Surroundings:
				return displayData[(int)DisplayType.Surroundings];
				case DisplayType.Plants:
				return displayData[(int)DisplayType.Plants];
				case DisplayType.People:
				return displayData[(int)DisplayType.People];
				case DisplayType.Cars:
				return displayData[(int)DisplayType.Cars];
				case DisplayType.UndergroundGarage:
				return displayData[(int)DisplayType.UndergroundGarage];
				case DisplayType.ParkingPlacesStatus:
				return displayData[(int)DisplayType.ParkingPlacesStatus];
				case DisplayType.InfoPoints:
				return displayData[(int)DisplayType.InfoPoints];
				default:
				return false;
			}
	}

	public bool IsDisplayActive(DisplayType type)
	{
		
			switch (type)
			{
				// Active state is separate from availability: info points report true by default
				// although DisplayStart marks them unavailable, so callers need IsDisplayAvailable
				// as well.
				case DisplayType.FlatsStatus:
				return displayFlatsStaus;
				case DisplayType.Surroundings:
				return displayHouses;
				case DisplayType.Plants:
				return displayPlants;
				case DisplayType.People:
				return displayPeople;
				case DisplayType.Cars:
				return displayCars;
				case DisplayType.UndergroundGarage:
				return displayGarage;
				case DisplayType.ParkingPlacesStatus:
				return displayParking;
				case DisplayType.InfoPoints:
				return displayInfoPoints;
				default:
				return false;
			}
	}

	public void SetDisplayActivity(DisplayType type)
	{
			// Each case is a toggle that acts only when the display is available, so an
			// unavailable display keeps its flag, and calling twice restores the earlier state.
			switch (type)
			{
				case DisplayType.FlatsStatus:
					if (displayData[(int)DisplayType.FlatsStatus] == true)
					{
						//toggle display bool
						displayFlatsStaus = !displayFlatsStaus;
						//activate highlight
						scrFCB.ShowAvailabilityHighlights(displayFlatsStaus);
					}
					break;
				case DisplayType.Surroundings:
					if (displayData[(int)DisplayType.Surroundings] == true)
					{
						//toggle display bool
						displayHouses = !displayHouses;
						//activate / deactivate surroundings
						buildings.SetActive(displayHouses);
					}
					break;
				case DisplayType.Plants:
					if (displayData[(int)DisplayType.Plants] == true)
					{
						//toggle display bool
						displayPlants = !displayPlants;
						//activate / deactivate plants
						scrPlantsCB.ShowOrHidePlants(displayPlants);
					}
					break;
				case DisplayType.People:
					if (displayData[(int)DisplayType.People] == true)
					{
						//toggle display bool
						displayPeople = !displayPeople;
						//activate / deactivate people
						scrPeopleCB.ShowOrHidePeople(displayPeople);
					}
					break;
				case DisplayType.Cars:
					if (displayData[(int)DisplayType.Cars] == true)
					{
						//toggle display bool
						displayCars = !displayCars;
						//activate / deactivate cars
						scrCCB.ShowOrHideCars(displayCars);
					}
					break;
				case DisplayType.UndergroundGarage:
					// Entering the garage view hides GarageToHide and Block objects and shows
					// GarageToShow; leaving reverses it, so the two sets are opposite after every
					// toggle.
					if (displayData[(int)DisplayType.UndergroundGarage] == true)
					{
						//toggle display bool
						displayGarage = !displayGarage;
						//activate / deactivate current 3D objects
						foreach (GameObject go in garageToHide)
						{
							go.SetActive(!displayGarage);
						}
						foreach (GameObject go in garageToShow)
						{
							go.SetActive(displayGarage);
						}
						
						foreach (GameObject go in garageColliders)
						{
							go.SetActive(!displayGarage);
						}
						
						if(!displayGarage)
						{
							// Leaving the garage view: flat colliders come back, and SetViewMode
							// is called again with the camera's current mode, FPS or FREE, so that
							// mode is reapplied with the restored scene.
							FlatsControllerBehaviour.GetInstance().EnableAllColliders();
							CameraControllerBehaviour cam =CameraControllerBehaviour.Instance();
							if(cam.GetViewMode() == ViewMode.FPS)
							{
								cam.SetViewMode(ViewMode.FPS);
							}
							else if(cam.GetViewMode() == ViewMode.FREE)
							{
								cam.SetViewMode(ViewMode.FREE);
							}
							
							// areHighlightsActive was recorded on entry, where flats status was
							// toggled off; toggling it again here switches it back on.
							if(areHighlightsActive)
							{
								SetDisplayActivity(DisplayType.FlatsStatus);
							}
							
							// Restores the flags saved on entry; only layers that were on get
							// shown again, while layers that were off stayed hidden throughout.
							displayPlants = garageCurrentDisplayBools[0];
							displayPeople = garageCurrentDisplayBools[1];
							displayCars = garageCurrentDisplayBools[2];
							
							//toggle back plants visibility status
							if(displayPlants && displayData[(int)DisplayType.Plants])
							{
								scrPlantsCB.ShowOrHidePlants(displayPlants);
							}
							//toggle back people visibility status
							if(displayPeople && displayData[(int)DisplayType.People])
							{
								scrPeopleCB.ShowOrHidePeople(displayPeople);
							}
							//toggle back cars visibility status
							if(displayCars && displayData[(int)DisplayType.Cars])
							{
								scrCCB.ShowOrHideCars(displayCars);
							}
						}
						else
						{
							// Entering the garage view: flat colliders are disabled, and if flats
							// status is showing, that is remembered in areHighlightsActive and the
							// status is toggled off.
							FlatsControllerBehaviour.GetInstance().DisableAllColliders();
							
							
							if(IsDisplayAvailable(DisplayType.FlatsStatus))
							{
								areHighlightsActive =  IsDisplayActive(DisplayType.FlatsStatus);
								if(areHighlightsActive)
								{
									SetDisplayActivity(DisplayType.FlatsStatus);
								}
							}
							//toggle plants visibility status
							garageCurrentDisplayBools[0] = displayPlants;
							garageCurrentDisplayBools[1] = displayPeople;
							garageCurrentDisplayBools[2] = displayCars;
							if(displayPlants && displayData[(int)DisplayType.Plants])
							{
								scrPlantsCB.ShowOrHidePlants(false);
							}
							//toggle people visibility status
							if(displayPeople && displayData[(int)DisplayType.People])
							{
								scrPeopleCB.ShowOrHidePeople(false);
							}
							//toggle cars visibility status
							if(displayCars && displayData[(int)DisplayType.Cars])
							{
								scrCCB.ShowOrHideCars(false);
							}
							// Flags are cleared so IsDisplayActive reports these layers off during
							// the garage view; for example, with plants on and cars off, the saved
							// slots hold true and false, only plants get hidden, and then both
							// flags read false.
							displayPlants = false;
							displayPeople = false;
							displayCars = false;
						}
					}
					break;
				case DisplayType.ParkingPlacesStatus:
					if (displayData[(int)DisplayType.ParkingPlacesStatus] == true)
					{
						Debug.LogWarning("Parking controller is not yet ready!");
					}
					break;
				case DisplayType.InfoPoints:
					// Info points log a warning without checking availability.
					Debug.LogWarning("Info points controller is not yeat ready!");
					break;
			}
	}

	public void UpdateVisibility()
	{
		// Re-applies stored flags to the scene, changing flags only in the garage step; the
		// controller references come from DisplayStart, so this must run after it.
		if (displayData[(int)DisplayType.Surroundings] == true)
		{
			buildings.SetActive(displayHouses);
		}
		if (displayData[(int)DisplayType.Plants] == true)
		{
			scrPlantsCB.ShowOrHidePlants(displayPlants);
		}
		if (displayData[(int)DisplayType.People] == true)
		{
			scrPeopleCB.ShowOrHidePeople(displayPeople);
		}
		if (displayData[(int)DisplayType.Cars] == true)
		{
			scrCCB.ShowOrHideCars(displayCars);
		}
		if (displayData[(int)DisplayType.ParkingPlacesStatus] == true)
		{
			Debug.LogWarning("Parking controller is not yet ready!");
		}
		if (displayData[(int)DisplayType.InfoPoints] == true)
		{
			Debug.LogWarning("Info points controller is not yeat ready!");
		}
		// The garage step runs only when the first GarageToHide object's state disagrees with the
		// flag: with displayGarage true and that object still active, !true is false, differs from
		// true, and the switch is redone.
		if (displayData[(int)DisplayType.UndergroundGarage] == true && !displayGarage != garageToHide[0].activeInHierarchy)
		{
			foreach (GameObject go in garageToHide)
			{
				go.SetActive(!displayGarage);
			}
			foreach (GameObject go in garageToShow)
			{
				go.SetActive(displayGarage);
			}
			
			foreach (GameObject go in garageColliders)
			{
				go.SetActive(!displayGarage);
			}
			
			if(!displayGarage)
			{
				if(CameraControllerBehaviour.Instance().GetViewMode() == ViewMode.FPS)
				{
					CameraControllerBehaviour.Instance().SetViewMode(ViewMode.FPS);
				}
				else if(CameraControllerBehaviour.Instance().GetViewMode() == ViewMode.FREE)
				{
					CameraControllerBehaviour.Instance().SetViewMode(ViewMode.FREE);
				}
				
				// Unlike SetDisplayActivity, this path shows or hides the highlights container
				// directly and leaves displayFlatsStaus and the flat colliders as they are.
				if(areHighlightsActive)
				{
					highlightsContainer.SetActive(true);
				}
				
				displayPlants = garageCurrentDisplayBools[0];
				displayPeople = garageCurrentDisplayBools[1];
				displayCars = garageCurrentDisplayBools[2];
				
				//toggle back plants visibility status
				if(displayPlants && displayData[(int)DisplayType.Plants])
				{
					scrPlantsCB.ShowOrHidePlants(displayPlants);
				}
				//toggle back people visibility status
				if(displayPeople && displayData[(int)DisplayType.People])
				{
					scrPeopleCB.ShowOrHidePeople(displayPeople);
				}
				//toggle back cars visibility status
				if(displayCars && displayData[(int)DisplayType.Cars])
				{
					scrCCB.ShowOrHideCars(displayCars);
				}
			}
			else
			{
				if (highlightsContainer != null)
				{
					// Whether highlights were on is read from the container's first child, so the
					// container needs at least one child.
					areHighlightsActive = highlightsContainer.transform.GetChild(0).gameObject.activeInHierarchy;
					if(areHighlightsActive)
					{
						highlightsContainer.SetActive(false);
					}
				}
				
				//toggle plants visibility status
				garageCurrentDisplayBools[0] = displayPlants;
				garageCurrentDisplayBools[1] = displayPeople;
				garageCurrentDisplayBools[2] = displayCars;
				if(displayPlants && displayData[(int)DisplayType.Plants])
				{
					scrPlantsCB.ShowOrHidePlants(false);
				}
				//toggle people visibility status
				if(displayPeople && displayData[(int)DisplayType.People])
				{
					scrPeopleCB.ShowOrHidePeople(false);
				}
				//toggle cars visibility status
				if(displayCars && displayData[(int)DisplayType.Cars])
				{
					scrCCB.ShowOrHideCars(false);
				}
				displayPlants = false;
				displayPeople = false;
				displayCars = false;
			}
		}
	}

	private void CheckFlatTouch(Vector2 touchPosition)
	{
		// The touch point becomes a world ray through the main camera; PickFlat returns the hit
		// flat's collider or null, and a miss leaves the current highlight unchanged.
		Ray touchRay = CameraControllerBehaviour.Instance().mainCamera.ScreenPointToRay((Vector3)touchPosition);

		flatCollider = scrFCB.PickFlat(touchRay);

		if (flatCollider != null)
		{
			//highlight picked flat
			if (flatCollider.GetType() == typeof(BoxCollider))
			{

				// A box collider is drawn as the cube mesh stretched to the collider size; a mesh
				// collider reuses its shared mesh and its transform's scale. Any other collider
				// type keeps the mesh and scale the highlight last had.
				flatHighlight.GetComponent<MeshFilter>().mesh = cubeMesh;
				BoxCollider bc = flatCollider as BoxCollider;
				flatHighlight.transform.localScale = bc.size;
			}
			else if (flatCollider.GetType() == typeof(MeshCollider))
			{
				MeshCollider meshCollider = flatCollider as MeshCollider;
				flatHighlight.GetComponent<MeshFilter>().mesh = meshCollider.sharedMesh;
				flatHighlight.transform.localScale = flatCollider.transform.localScale;
			}

			// Pose is copied from the collider's transform in world space, while scale was set as
			// local scale under this object.
			flatHighlight.transform.position = flatCollider.transform.position;
			flatHighlight.transform.rotation = flatCollider.transform.rotation;

			flatHighlight.SetActive(true);
			
			// Passing the flat's object lets the flats controller highlight its availability;
			// HideFlatHighlight passes null instead. The info panel then opens on the half of the
			// screen away from the touch: with a width of 1920, a touch at x 500 is below 960, so
			// the panel goes right.
			scrFCB.ShowOrHideFlatAvailabilityHighlight(flatCollider.gameObject);
			

			//display proper flat's info
			if (touchPosition.x < Screen.width / 2)
			{
				//left
				GuiBehaviour.Instance().ShowFlatInfo(GuiBehaviour.FlatInfoPosition.Right, flatCollider);
			}
			else
			{
				//right
				GuiBehaviour.Instance().ShowFlatInfo(GuiBehaviour.FlatInfoPosition.Left, flatCollider);
			}
		}
	}
	
	public void HideFlatHighlight()
	{
		// Clears both the outline and the flats controller's single-flat highlight; scrFCB is set
		// only when flats status was available in DisplayStart.
		flatHighlight.SetActive(false);
		scrFCB.ShowOrHideFlatAvailabilityHighlight(null);
	}
}
