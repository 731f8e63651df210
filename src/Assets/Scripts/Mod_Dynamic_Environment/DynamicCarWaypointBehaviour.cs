/*
 * Marks one node of a car route. The editor gizmo draws its turn range and its links, and two
 * inspector flags act as one-shot buttons that chain waypoints or add a new one by a numeric name
 * suffix. At play start the waypoint drops onto the surface below it. AutoConnect and Clone parse
 * the suffix the same way, so names must end in two digits or in F.
 */
using UnityEngine;

public class DynamicCarWaypointBehaviour : MonoBehaviour {
	
	public GameObject[] neighbors;
	public float weight = 1.0f;
	public float carSpeed = 4.0f;
	public float turnRange;
	
	public bool m_bAutoConnect;
	public bool m_bClone;
	
	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position,turnRange);
		
		foreach(GameObject neighbor in neighbors)
		{
			if(neighbor != null)
				Gizmos.DrawLine(transform.position,neighbor.transform.position);
		}
		
		if(m_bAutoConnect)
		{
			AutoConnect();
			m_bAutoConnect = false;
		}
		if(m_bClone)
		{
			// Cleared before Clone because Instantiate copies this component's fields, and a copy
			// still carrying the flag would clone again when its own gizmo is drawn.
			m_bClone = false;
			Clone();
		}
	}
	
	void Start()
	{
		RaycastHit hit;
		
		Physics.Raycast(transform.position,-Vector3.up,out hit);
		
		// When nothing is hit, the default distance of zero leaves the waypoint in place;
		// otherwise it is lowered onto the hit surface.
		if(hit.distance != 0.0f)
			transform.position -= new Vector3(0,hit.distance,0);
	}

	void Update () {
	
	}

	public void AutoConnect()
	{
		Transform parent = transform.parent;
		string last_two;
		int length_without_last_two;
		if(name.EndsWith("F"))
		{
			gameObject.tag = "Finish";
			return;
		}
		
		last_two = name.Substring(name.Length - 2);
		length_without_last_two = name.Length - 2;
		
		if(last_two.StartsWith("0"))
			last_two = name.Substring(name.Length - 1);
		
		int last_two_w0=int.Parse(last_two);
		int last_two_w0_incremented = last_two_w0 + 1;
		// Example: "Road07" parses to 7 and yields "Road08", while "Road12" yields "Road13"; the
		// zero is added back only below 10.
		string next_waypoint_name = name.Substring(0,length_without_last_two) + (last_two_w0_incremented < 10 ? "0" : string.Empty ) + last_two_w0_incremented;

		Transform next_waypoint_transform = parent.Find(next_waypoint_name);
		if(next_waypoint_transform == null)
			next_waypoint_transform = parent.Find(next_waypoint_name + "F");
		
		if(next_waypoint_transform != null)
		{
			if(neighbors.Length == 0)
				neighbors = new GameObject[1];
			// Only the first neighbor slot is overwritten, and any further entries stay.
			neighbors[0] = next_waypoint_transform.gameObject;
			DynamicCarWaypointBehaviour waypoint_behaviour = next_waypoint_transform.gameObject.GetComponent(typeof(DynamicCarWaypointBehaviour)) as DynamicCarWaypointBehaviour;
			
			if(waypoint_behaviour != null)
				waypoint_behaviour.AutoConnect();
		}
		
		
	}
	
	public void Clone()
	{
		string last_two;
		int length_without_last_two;
		if(name.EndsWith("F"))		
			return;

		last_two = name.Substring(name.Length - 2);
		length_without_last_two = name.Length - 2;
		
		if(last_two.StartsWith("0"))
			last_two = name.Substring(name.Length - 1);
		
		int last_two_w0=int.Parse(last_two);
		int last_two_w0_incremented = last_two_w0 + 1;
		string next_waypoint_name = name.Substring(0,length_without_last_two) + (last_two_w0_incremented < 10 ? "0" : string.Empty ) + last_two_w0_incremented;
		
		GameObject new_waypoint = Instantiate(this.gameObject) as GameObject;
		new_waypoint.transform.parent = transform.parent;
		new_waypoint.name = name;
		name = next_waypoint_name;
	}
}
