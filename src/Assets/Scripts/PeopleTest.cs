/*
 * Test harness: each of three on-screen buttons spawns a copy of people[0], [1] or [2] under this
 * object, with DynamicHumanBehaviour removed. Each button has its own counter, so successive
 * copies line up one unit apart at height 17, along +x, -x and +z respectively.
 */
using UnityEngine;

public class PeopleTest : MonoBehaviour 
{
	public GameObject[] people;
	
	private GameObject human;
	/// <summary>
	/// Click counts per button, used as the spawn offsets.
	/// </summary>
	float[] counters;
	
	// Use this for initialization
	void Start () 
	{
		counters = new float[3];
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
	
	void OnGUI() 
	{
		if(GUI.Button(new Rect(100, 0, 200, 100), "H1"))
		{
			counters[0]++;
			human = Instantiate(people[0], new Vector3(counters[0], 17, 0), Quaternion.identity) as GameObject;
			human.transform.parent = this.transform;
			Destroy(human.GetComponent<DynamicHumanBehaviour>());
		}
		
		if(GUI.Button(new Rect(300, 0, 200, 100), "H2"))
		{
			counters[1]++;
			human = Instantiate(people[1], new Vector3(-counters[1], 17, 0), Quaternion.identity) as GameObject;
			human.transform.parent = this.transform;
			Destroy(human.GetComponent<DynamicHumanBehaviour>());
		}
		
		if(GUI.Button(new Rect(500, 0, 200, 100), "H3"))
		{
			counters[2]++;
			human = Instantiate(people[2], new Vector3(0, 17, counters[2]), Quaternion.identity) as GameObject;
			human.transform.parent = this.transform;
			Destroy(human.GetComponent<DynamicHumanBehaviour>());
		}
	}
}
