/*
 * Spawns people at this point. SetDynamicPeopleData must first supply the prefabs and per-prefab
 * textures and enable spawning. Each Update then counts a timer down, and when it expires a random
 * prefab is instantiated with a random texture and given the first waypoint. A static count shared
 * by all spawn points stops new spawns once 20 people exist, and DynamicHumanBehaviour lowers it
 * when a person reaches a Finish waypoint.
 */
using UnityEngine;

public class DynamicHumanSpawnPointBehaviour : MonoBehaviour {

	public static int ms_iTotalCount = 0;
	
	Transform myTransform;
	
	public GameObject nextWaypoint;
	GameObject[] people;
	Texture[][] peopleTextures;
	
	public int numberOfPeople;
	int peopleCounter;
	
	public float timeDelayBase;
	float timeCounter;
	public bool extraRandomTimeDelay;
	
	public bool infinteNumberOfHumans;
	
	bool makePeople;
	
	public void SetDynamicPeopleData(GameObject[] peoplePrefabs, Texture[][] prefabsTextures, bool mp)
	{
		people = peoplePrefabs;
		peopleTextures = prefabsTextures;		
		makePeople = mp;
	}
	
	/// <summary>
	/// With no argument this resumes spawning; passing true pauses it.
	/// </summary>
	public void PauseMakingPeople(bool pause = false)
	{
		makePeople = !pause;
	}
	
	void MakePeople()
	{
		if(ms_iTotalCount >= 20)
		    return;
		
		if(infinteNumberOfHumans || peopleCounter < numberOfPeople)
		{
			if(timeCounter <= 0.0f)
			{
				float peopleIndexF = Random.Range(0.0f, (float)people.Length);
				int peopleIndex =  Mathf.FloorToInt(peopleIndexF);
				// Random.Range with floats can return its maximum, so a floor equal to the length
				// is stepped back to the last index.
				if(peopleIndex == people.Length) peopleIndex--;
				
				float peopleTexIndexF = Random.Range(0.0f, (float)peopleTextures[peopleIndex].Length);
				int peopleTexIndex =  Mathf.FloorToInt(peopleTexIndexF);
				if(peopleTexIndex == peopleTextures[peopleIndex].Length) peopleTexIndex--;
				
				GameObject newPerson = Instantiate(people[peopleIndex], myTransform.position, myTransform.rotation) as GameObject;
				newPerson.transform.Find("body/body_mesh").renderer.material.mainTexture = peopleTextures[peopleIndex][peopleTexIndex];
				
				peopleCounter++;
				ms_iTotalCount++;
				// Example: a base of 2 seconds gives a 2 second wait, or 2 to 4 seconds with the
				// random extra.
				timeCounter = timeDelayBase;
				
				if (extraRandomTimeDelay)
				{
					timeCounter += Random.Range(0.0f, timeDelayBase);
				}
				
				Destroy(newPerson.GetComponent(typeof(StaticHumanBehaviour)));
				DestroyImmediate(newPerson.transform.Find("body/shadow plane").gameObject);
				
				DynamicHumanBehaviour humanBehavior = newPerson.GetComponent(typeof(DynamicHumanBehaviour)) as DynamicHumanBehaviour;
				// This is set right after Instantiate and before the person's Start runs, because
				// its Start computes direction and distance from this waypoint.
				humanBehavior.targetWaypoint = nextWaypoint;
				DynamicHumanWaypointBehaviour waypointBehavior = nextWaypoint.GetComponent(typeof(DynamicHumanWaypointBehaviour)) as DynamicHumanWaypointBehaviour;
				humanBehavior.turnRange = waypointBehavior.turnRange;
				
				newPerson.transform.parent = myTransform;
			}else{
				timeCounter -= Time.deltaTime;
			}	
		}
	}
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position,0.28f);
		
		if(nextWaypoint != null)
			Gizmos.DrawLine(transform.position,nextWaypoint.transform.position);
	}
	
	void Start()
	{
		myTransform = transform;
		
		RaycastHit hit;
		
		Physics.Raycast(myTransform.position,-Vector3.up,out hit);
		
		if(hit.distance != 0.0f)
			myTransform.position -= new Vector3(0,hit.distance,0);
		
	}
	
	void Update()
	{		
		if(makePeople)
			MakePeople();
	}
}
