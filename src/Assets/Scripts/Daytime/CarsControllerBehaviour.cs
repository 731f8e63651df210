using UnityEngine;
using System.Collections;

[AddComponentMenu("EVLENO/Cars Controller")]
public class CarsControllerBehaviour : MonoBehaviour
{
	private static CarsControllerBehaviour ms_Instance = null;
	public static CarsControllerBehaviour GetInstance()
	{
		return ms_Instance;
	}

	// Spawn points for dynamic cars.
	public GameObject[] spawnPoints;
	public bool m_bAutoFindSpawnPoints = false;

	// Container for static cars.
	private GameObject locationsContainer;
	// State variable.
	private bool areCarsVisible = false;

	// Variables for generating static cars.
	private GameObject[] cars;
	private Texture[][] carsTextures;
	private bool makingStaticCars = false;
	private System.Collections.ArrayList listOfLocations;
	private int staticCarsCounter = 0;
	private System.Random rng = new System.Random();

	private void Awake()
	{
		ms_Instance = this;
	}

	// Use this for initialization.
	private void Start ()
	{
		// Needs a child named static_cars_locations; StartMakingStaticCars uses this container, so
		// it must run after Start.
		locationsContainer = transform.Find("static_cars_locations").gameObject;
		areCarsVisible = true;
	}

	// Update is called once per frame.
	private void Update ()
	{
		if (makingStaticCars)
		{
			MakingStaticCars();
		}
	}

	// STATIC CARS METHODS.
	public void StartMakingStaticCars(GameObject[] c, Texture[][] cT)
	{
		// Store data.
		cars = c;
		carsTextures = cT;

		// Read cars placement locations.
		Transform[] locations;
		// If it's active in hierarchy - do it normally.
		if(locationsContainer.activeInHierarchy)
		{
			locations = locationsContainer.GetComponentsInChildren<Transform>();
		}
		// If it's not - activate temporarily to get values, then deactivate.
		else
		{
			// GetComponentsInChildren skips inactive objects by default, so the container is
			// switched on just for the read.
			locationsContainer.SetActive(true);
			locations = locationsContainer.GetComponentsInChildren<Transform>();
			locationsContainer.SetActive(false);
		}

		// Copy it to our list.
		listOfLocations = new System.Collections.ArrayList();
		// The results include the container's own transform, hence the skip below.
		foreach (Transform l in locations)
		{
			// Skip the container itself.
			if (l.gameObject != locationsContainer)
				listOfLocations.Add(l);
		}

		// Set making sequence.
		staticCarsCounter = 0;
		// With no locations the sequence never starts, so MakingStaticCars never runs on an empty
		// list.
		makingStaticCars = listOfLocations.Count > 0;
	}

	/// <summary>
	/// Builds one static car per frame from Update. carsTextures[i] holds the textures for cars[i],
	/// so a random model is picked first, then a random texture of that model.
	/// </summary>
	private void MakingStaticCars()
	{
		// TEMP VARIABLES.
		GameObject tempCar;
		Transform tempMesh;
		int tempNr, tempNr2;

		// Get the current location.
		Transform loc = (Transform)listOfLocations[staticCarsCounter];
		// Random a model and texture.
		tempNr = rng.Next(cars.Length);
		tempNr2 = rng.Next(carsTextures[tempNr].Length);

		// INSTANTIATE THAT!
		tempCar = Instantiate(cars[tempNr], loc.position, loc.rotation) as GameObject;

		// Get the mesh.
		tempMesh = tempCar.transform.Find("body/meshes/body_mesh");
		
		// Apply texture.
		foreach (Material m in tempMesh.renderer.materials)
		{
			m.mainTexture = carsTextures[tempNr][tempNr2];
		}
		
		// Set renderer parameters.
		tempMesh.renderer.castShadows = true;
		tempMesh.renderer.receiveShadows = true;
		
		// CLEAN UP THAT CAR.
		// Delete driver mesh.
		DestroyImmediate(tempCar.transform.Find("body/meshes/driver").gameObject);
		// Remove DynamicCarBehaviour script.
		DestroyImmediate(tempCar.GetComponent<DynamicCarBehaviour>());
		// Remove blob shadow.
		DestroyImmediate(tempCar.transform.Find("body/blob shadow projector").gameObject);
		
		// Bind as child.
		tempCar.transform.parent = locationsContainer.transform;
		
		// Destroy marker.
		Destroy(loc.gameObject);
		
		// Increment counter.
		staticCarsCounter++;
		
		// Check if we're done.
		if(staticCarsCounter == listOfLocations.Count)
		{
			// Clear this controller data to end making route.
			makingStaticCars = false;
			
			// Clear temp data.
			cars = null;
			carsTextures = null;
			listOfLocations = null;
			
			// Apply combining on this container.
			StaticBatchingUtility.Combine(locationsContainer);
		}
	}

	// DYNAMIC CARS METHODS.
	public void StartMakingDynamicCars(GameObject[] cars, Texture[][] carsTextures, Texture[] driverTextures)
	{
		DynamicCarSpawnPointBehaviour dC;
		
		// Go thru all spawn points.
		foreach ( GameObject spawnPoint in spawnPoints )
		{
			// Get controller.
			dC = spawnPoint.GetComponent<DynamicCarSpawnPointBehaviour>();
			
			// Ask it to start making it!
			dC.SetDynamicCarsData(cars, carsTextures, driverTextures);
		}
	}

	// OTHER METHODS.
	public void ShowOrHideCars(bool visibility)
	{
		// If it's diffrent.
		if (areCarsVisible != visibility)
		{
			// Hide ALL dynamic AND static cars.
			locationsContainer.SetActive(visibility);
			// Go thru all spawn points.
			foreach ( GameObject spawnPoint in spawnPoints )
			{
				spawnPoint.SetActive(visibility);			
			}
			
			// Store the visibility info.
			areCarsVisible = visibility;
		}
	}

	// Display controls.
	private void OnDrawGizmosSelected()
	{
		if(m_bAutoFindSpawnPoints)
		{
			// Cleared at once, so the flag works as a one-shot button in the inspector.
			m_bAutoFindSpawnPoints = false;
			Transform tempDynamicCarsTracks = transform.Find("dynamic_cars_tracks");
			// Find all spawn points in tracks.
			DynamicCarSpawnPointBehaviour[] tempDynamicCarTrackSpawners = tempDynamicCarsTracks.GetComponentsInChildren<DynamicCarSpawnPointBehaviour >();
			// If it's more than zero.
			if(tempDynamicCarTrackSpawners.Length > 0)
			{
				// Set this array.
				spawnPoints = new GameObject[tempDynamicCarTrackSpawners.Length];
				for(int j=0; j<tempDynamicCarTrackSpawners.Length; ++j)
				{
					spawnPoints[j] = tempDynamicCarTrackSpawners[j].gameObject;
				}
			}
		}
	}

	// Public getter.
	public bool AreCarsVisible()
	{
		return areCarsVisible;
	}
}
