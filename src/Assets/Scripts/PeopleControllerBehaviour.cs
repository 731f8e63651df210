/*
 * Singleton that fills blocks with people from prefab and texture arrays a caller supplies.
 * StartMakingStaticPeople collects the markers in each block. Update then places one static person
 * per frame until every block is done, and the arrays are released afterwards. Moving people are
 * handed to spawn point components, and ShowOrHidePeople switches both kinds together.
 */
using UnityEngine;
using System.Collections;
using System;

public class PeopleControllerBehaviour : MonoBehaviour
{
	public GameObject[] blockContainers;
	public GameObject[] spawnPoints;
	
	//setup
	public bool m_bAutoFindSpawnPoints = false;
	
	private bool arePeopleVisible;
	
    /// <summary>
    /// Holds one list of marker transforms per block container, indexed like blockContainers.
    /// </summary>
    private System.Collections.ArrayList[] listOfLocations;
	
	private int blockIndex;
	
	/// <summary>
	/// blockIndex and staticPeopleCounter together point at the next marker to fill;
	/// makingStaticPeople keeps Update placing.
	/// </summary>
	private int staticPeopleCounter;
	private bool makingStaticPeople;
	
	private GameObject[] people;
	private Texture[][] peopleTextures;
	private System.Random r = new System.Random();

	#region Gettors and Settors
	public bool ArePeopleVisible()
	{
		return arePeopleVisible;
	}
	#endregion
	
	//singleton
    private static PeopleControllerBehaviour ms_Instance = null;
    public static PeopleControllerBehaviour GetInstance() { return ms_Instance; }
    void Awake() { ms_Instance = this; }
	
	void Start () 
	{	
		arePeopleVisible = true;
	}
	
	void Update () 
	{
		if (makingStaticPeople)
		{
			MakingStaticPeople();
		}
	}
	
	public void StartMakingStaticPeople(GameObject[] p, Texture[][] pT)
	{
		people = p;
		peopleTextures = pT;
		
		listOfLocations = new System.Collections.ArrayList[blockContainers.Length]; 
		
		//chose the individual statue locations from the editor
		for(int i = 0; i<blockContainers.Length;i++)
		{
			listOfLocations[i] = new System.Collections.ArrayList();
			// Passing true includes inactive objects, and markers at any depth count. The
			// container's own transform is also returned, so it is excluded below.
			Transform[] arrayOfTransformsInBlock = blockContainers[i].GetComponentsInChildren<Transform>(true);//Get All the locations where we want to spawn people in each block
			
			foreach(Transform childTransform in arrayOfTransformsInBlock)
			{
				if (childTransform.gameObject!=blockContainers[i])
				{
					listOfLocations[i].Add(childTransform);
				}
			}
		}
		
		blockIndex = 0;
		staticPeopleCounter = 0;
		//skip blocks without locations
		while(blockIndex < listOfLocations.Length && listOfLocations[blockIndex].Count == 0) blockIndex++;
		makingStaticPeople = blockIndex < listOfLocations.Length;
	}
	
	
	
	private void MakingStaticPeople()
	{
		GameObject staticPerson;
		Renderer personModel;
		
		int personNr;
		int textureNr;
		bool correctGender = false;
		
		// Markers tagged Man or Woman redraw a random prefab until its name begins with "man" or
		// "wom"; markers with any other tag take any prefab.
		Transform pointTransform = (Transform)listOfLocations[blockIndex][staticPeopleCounter];
		
		//chek for gender
		if (pointTransform.gameObject.tag=="Man")
		{
			do{ 
				personNr = r.Next(0, people.Length);
				
				if(String.Empty + people[personNr].gameObject.name[0] + people[personNr].gameObject.name[1] + people[personNr].gameObject.name[2] == "man") 
				{
					correctGender = true;
				}
			}while(correctGender != true);
			correctGender = false;
		}
		else if (pointTransform.gameObject.tag=="Woman")
		{
			do{ 
				personNr = r.Next(0, people.Length);
				
				if(String.Empty + people[personNr].gameObject.name[0] + people[personNr].gameObject.name[1] + people[personNr].gameObject.name[2] == "wom") 
				{
					correctGender = true;
				}
			}while(correctGender != true);
			correctGender = false;
		}
		else{ 	//providing generatesd numbers
			personNr = r.Next(0, people.Length);
		}
		
		textureNr = r.Next(0, peopleTextures[personNr].Length);
		
		//instanciate the humans dynamically with right texture
		staticPerson = Instantiate(people[personNr],pointTransform.position , pointTransform.rotation) as GameObject;
		personModel = staticPerson.GetComponentInChildren<Renderer>();
		
		//change the models attributes
		personModel.renderer.material.mainTexture = peopleTextures[personNr][textureNr];
		personModel.renderer.castShadows = true;
		personModel.renderer.receiveShadows = true;
		
		// Static copies lose DynamicHumanBehaviour and their blob shadow projector child, keep the
		// renderer shadows set above, and are parented under their block, so hiding the block
		// hides them.
		Destroy(staticPerson.GetComponent<DynamicHumanBehaviour>());
		Destroy(staticPerson.transform.Find("body/blob shadow projector").gameObject);
		staticPerson.transform.parent = blockContainers[blockIndex].transform;
		
		//destroy the objects created in the editor
		Destroy(pointTransform.gameObject);
		
		// Moves to the next marker, stepping over finished or empty blocks; past the last block,
		// placement stops and the arrays are dropped.
		staticPeopleCounter++;
		while(blockIndex < listOfLocations.Length && staticPeopleCounter == listOfLocations[blockIndex].Count)
		{
			blockIndex++;
			staticPeopleCounter = 0;
		}
		
		if(blockIndex == listOfLocations.Length)
		{
			makingStaticPeople = false;
			people = null;
			peopleTextures = null;
		}
		
	}
	
	/// <summary>
	/// Hands each spawn point the data along with the current visibility, so spawning starts in
	/// step with ShowOrHidePeople.
	/// </summary>
	public void StartMakingDynamicPeople(GameObject[] people, Texture[][] peopleTextures)
	{
		foreach(GameObject sp in spawnPoints)
		{
			DynamicHumanSpawnPointBehaviour script = sp.GetComponent<DynamicHumanSpawnPointBehaviour>();
			script.SetDynamicPeopleData(people, peopleTextures, arePeopleVisible);
		}
	}
	
	/// <summary>
	/// Acts only when visibility changes. A spawn point is activated before resuming and paused
	/// before deactivating, so PauseMakingPeople always runs on an active object.
	/// </summary>
	public void ShowOrHidePeople(bool visibility)
	{
		if (arePeopleVisible != visibility)
		{
			//show or hide the static people blocks
			foreach(GameObject bc in blockContainers)
			{
				bc.SetActive(visibility);
			}
	
			for (int i=0; i<spawnPoints.Length; i++)
			{
				DynamicHumanSpawnPointBehaviour script = spawnPoints[i].GetComponent<DynamicHumanSpawnPointBehaviour>();
				
				if(visibility == true)
				{
					spawnPoints[i].SetActive(true);
					script.PauseMakingPeople(false);
				}
				else
				{
					script.PauseMakingPeople(true);
					spawnPoints[i].SetActive(false);
				}
			}
			arePeopleVisible = visibility;
		}
	}
	
	/// <summary>
	/// Editor helper: setting the flag fills spawnPoints once from the
	/// DynamicHumanSpawnPointBehaviour objects under dynamic_people_tracks, and keeps the old array
	/// if none is found.
	/// </summary>
	void OnDrawGizmosSelected()
	{
		if (m_bAutoFindSpawnPoints)
		{
			m_bAutoFindSpawnPoints = false;
			
			Transform dynamicPeopleTransform = this.transform.Find("dynamic_people_tracks");
			DynamicHumanSpawnPointBehaviour[] spawnPointScripts = dynamicPeopleTransform.GetComponentsInChildren<DynamicHumanSpawnPointBehaviour>();
            if (spawnPointScripts.Length > 0)
            {
                spawnPoints = new GameObject[spawnPointScripts.Length];
                for (int i = 0; i < spawnPointScripts.Length; i++)
                {
                    spawnPoints[i] = spawnPointScripts[i].gameObject;
                }
            }
		}
	}
}
