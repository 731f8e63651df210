using UnityEngine;
using System.Collections;

[AddComponentMenu("EVLENO/Plants Controller")]
public class PlantsControllerBehaviour : MonoBehaviour
{
	private static PlantsControllerBehaviour ms_Instance = null;
	public static PlantsControllerBehaviour GetInstance()
	{
		return ms_Instance;
	}

	// Container for plants (its children are the plants' locations).
	private GameObject locationsContainer;
	// State variable.
	private bool arePlantsVisible = false;

	private void Awake()
	{
		ms_Instance = this;
	}

	// Use this for initialization.
	private void Start ()
	{
		locationsContainer = transform.Find("static_plants_locations").gameObject;
		arePlantsVisible = true;
	}

	// PLANTS METHODS.
	public void StartMakingPlants(GameObject[] p, Texture[][] pT)
	{
		// Read plants placement locations.
		Transform[] locations;
		// If it's active in hierarchy - do it normally.
		if(locationsContainer.activeInHierarchy)
		{
			locations = locationsContainer.GetComponentsInChildren<Transform>();
		}
		// If it's not - activate temporarily to get values, then deactivate.
		else
		{
			locationsContainer.SetActive(true);
			locations = locationsContainer.GetComponentsInChildren<Transform>();
			locationsContainer.SetActive(false);
		}

		foreach (Transform loc in locations)
		{
			// Skip the container itself.
			if (loc.gameObject == locationsContainer)
				continue;

			// Random a model and texture.
			int plantNr = Random.Range(0, p.Length);
			GameObject plant = Instantiate(p[plantNr], loc.position, loc.rotation) as GameObject;

			// Apply texture, when the bundle gives some.
			if (pT[plantNr].Length != 0)
			{
				Renderer plantModel = plant.GetComponentInChildren<Renderer>();
				plantModel.material.mainTexture = pT[plantNr][Random.Range(0, pT[plantNr].Length)];
			}

			// Bind as child (hidden with the container when it's not active).
			plant.transform.parent = locationsContainer.transform;

			// Destroy marker.
			Destroy(loc.gameObject);
		}
	}

	// OTHER METHODS.
	public void ShowOrHidePlants(bool visibility)
	{
		// If it's diffrent.
		if (arePlantsVisible != visibility)
		{
			locationsContainer.SetActive(visibility);

			// Store the visibility info.
			arePlantsVisible = visibility;
		}
	}
}
