/*
 * Spawns moving cars at a point on the road graph once SetDynamicCarsData has supplied prefabs,
 * body textures and driver textures. Each Update then counts down a delay. When it runs out, it
 * clones a random car with random textures, strips its static parts and points its
 * DynamicCarBehaviour at nextNeighbor. A static count shared by every spawn point caps live cars
 * at 10, and cars lower it when they are destroyed at a Finish waypoint.
 */
using UnityEngine;

public class DynamicCarSpawnPointBehaviour : MonoBehaviour 
{
	private Transform myTransform;

	public GameObject nextNeighbor;

	public float carSpeed = 4.0f;
	private GameObject[] cars;
	private Texture[][] carsTextures;
	private Texture[] driverTextures;
	public int numberOfCars;
	private int carCounter;
	public float timeDelayBase;
	private float timeCounter;
	public bool extraRandomTimeDelay;
	public bool infinteNumberOfCars;
	public static int ms_iTotalCount = 0;
	private bool isCarDataSet;

	// Use this for initialization
	void Start () 
	{
		myTransform = transform;
		//cast ray to right distance to platform to pivot base
		RaycastHit tempHit;
		// Drops the point onto the surface below; a miss leaves distance at 0, so the point stays
		// where it is.
		Physics.Raycast(myTransform.position, -Vector3.up, out tempHit);
		if(tempHit.distance != 0)
		{
			transform.position -= new Vector3(0, tempHit.distance, 0);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(isCarDataSet)
		{
			StartMakingTheCars();
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position, 1f);
		if(nextNeighbor != null)
		{
			Gizmos.DrawLine(transform.position, nextNeighbor.transform.position);
		
		}
	}

	public void SetDynamicCarsData(GameObject[] carsPrefabs, Texture[][] prefabsTextures, Texture[] humanTextures)
	{
		// Storing the arrays enables spawning; until then Update does nothing.
		cars = carsPrefabs;
		carsTextures = prefabsTextures;
		driverTextures = humanTextures;
		isCarDataSet = true;
	}

	void StartMakingTheCars()
	{ 

		if(ms_iTotalCount >= 10)
		{
			return;
		}

		if(infinteNumberOfCars || carCounter < numberOfCars)
		{
			if(timeCounter <= 0)
			{
				//get random car model
				float randomModelNumber = Random.Range(0f, (float)cars.Length);
				// A float Random.Range can return its maximum, so the floored index is pulled back
				// one when it equals the length.
				int modelNumber = Mathf.FloorToInt(randomModelNumber);
				//watch out for edge values
				if (modelNumber == cars.Length)
				{
					modelNumber--;
				}
				
				//get random texture index
				float randomTextureNumber = Random.Range(0f, (float)carsTextures[modelNumber].Length);
				int textureNumber = Mathf.FloorToInt(randomTextureNumber);
				if (textureNumber == carsTextures[modelNumber].Length)
				{
					textureNumber--;
				}

				//get random texture index
				float randomDriverTextureNumber = Random.Range(0f, (float)driverTextures.Length);
				int driverTextureNumber = Mathf.FloorToInt(randomDriverTextureNumber);
				if (driverTextureNumber == driverTextures.Length)
				{
					driverTextureNumber--;
				}
				
				GameObject car = Instantiate(cars[modelNumber], myTransform.position, myTransform.rotation) as GameObject;
				
				foreach(Material material in car.transform.Find("body/meshes/body_mesh").renderer.materials)
				{
					material.mainTexture = carsTextures[modelNumber][textureNumber];
				}
				car.transform.Find("body/meshes/driver").renderer.material.mainTexture = driverTextures[driverTextureNumber];

				car.transform.parent = myTransform;
				
				carCounter++;
				ms_iTotalCount++;
				// The next delay is timeDelayBase, plus up to that much again when
				// extraRandomTimeDelay is set: a base of 3 gives 3 to 6 s.
				timeCounter = timeDelayBase;
				if(extraRandomTimeDelay)
				{
					timeCounter += Random.Range(0f, timeDelayBase);
				}
				
				//remove static car movement script
				DestroyImmediate(car.GetComponent<StaticCarBehaviour>());
				//also remove shadow
				DestroyImmediate(car.transform.Find("body/shadow plane").gameObject);
				
				//set dynamic properties
				DynamicCarBehaviour carBehavior = car.GetComponent<DynamicCarBehaviour>();

				// The static script and shadow plane were removed immediately above. These
				// assignments run before the new car's Start, which reads targetWaypoint in
				// SetData.
				carBehavior.targetWaypoint = nextNeighbor;
				carBehavior.carSpeed = carSpeed;
				

				carBehavior.turnRange = nextNeighbor.GetComponent<DynamicCarWaypointBehaviour>().turnRange;
			}
			else
			{
				// The timer only counts down while a car may still be made, so it pauses while the
				// shared limit is reached.
				timeCounter -= Time.deltaTime;
			}
		}
	}
}
