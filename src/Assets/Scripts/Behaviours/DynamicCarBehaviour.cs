/*
 * Drives one spawned car along a graph of waypoints. It heads straight at the current target. Once
 * within the target's turn range it picks the next waypoint, weighted when there is a choice,
 * curves onto the new road, steers the front wheels and may ease to the waypoint's speed. Distance
 * left is not measured but counted down by the distance travelled each frame, and Update runs
 * visibility, fade in, fade out and navigation in that order. The car fades in from transparent on
 * spawn and fades out near a waypoint tagged Finish, where it destroys itself and lowers the spawn
 * points' shared car count.
 */
using UnityEngine;

public class DynamicCarBehaviour : MonoBehaviour 
{
	//Data to set
	public GameObject targetWaypoint;
	public float turnRange;
	public float carSpeed;
	/// <summary>
	/// Speed to ease toward during the next turn; 0 means the next waypoint has the same speed, so
	/// no change is made.
	/// </summary>
	float targetCarSpeed;
	float oldCarSpeed;
	//Data to set in code
	public float distanceToWaypoint;
	private Vector3 moveVector = Vector3.zero;
	private Vector3 nextMoveVector = Vector3.zero;
	private Vector3 roadFromVector = Vector3.zero;
	private Vector3 controlVector = Vector3.zero;
	/// <summary>
	/// False tells NavigateToWaypoint to adopt nextTargetWaypoint as the new target; SetData sets
	/// it back to true.
	/// </summary>
	private bool isDataSet;
	private bool isTurnSet;
	private GameObject nextTargetWaypoint;
	//Data for turning when reach Turn Range
	private float turnDistance;
	private float turnControlDistance;
	private float turnDistanceCounter;
	private float turnControlDistanceCounter;
	private bool isControlDistanceSet;
	//Data for turning wheels
	public float wheelRadius;
	private float wheelRotateAngle;
	private float maxSteerAngle;
	private float steerDistance;
	private float turnSide;
	//Data for fade in and fade out
	public float fadeInTime;
	public float fadeOutTime;
	private float fadeTimeCounter;
	private bool isFadeInEnd;
	private bool isFadeInSet;
	private bool isFadeOutStart;
	private bool isFadeOutSet;
	private Color fadeColor;
	//Transform components
	private Transform myTransform;
	
	private Transform body;
	private Transform frontWheelL;
	private Transform frontWheelR;
	private Transform[] wheels;
	//Shader data
	public Shader transparentShader;
	private Renderer[] renderers;
	/// <summary>
	/// Copies of each renderer's original materials, taken on the first fade-in step and put back
	/// when fade-in ends; fade-out also reads them to get each part's own alpha.
	/// </summary>
	private Material[][] orgMaterials;
	private Camera m_Camera;
	private Projector blob;
	private float m_fDistanceToCamera;
	private bool m_bRotateWheels;
	private Vector3 m_vTemp = Vector3.zero;
	
	void Start () 
	{
		SetTransforms();
		SetData(); 
		SetFadeData();
		FadeIn();
		// FadeIn's first call only sets up the transparent materials; the body then faces the
		// first target.
		body.LookAt(myTransform.position + moveVector);
		m_Camera = CameraControllerBehaviour.Instance().transform.GetComponentInChildren<Camera>();
		blob = transform.FindChild("body/blob shadow projector").GetComponent<Projector>();

	}
	
	void Update ()
	{
		UpdateVisibility();
		if (!isFadeInEnd)
		{
			FadeIn();
		}
		if(isFadeOutStart)
		{
			FadeOut();
		}
		NavigateToWaypoint();
	}
	
	void SetTransforms()
	{
		myTransform = transform;
		
		body = myTransform.FindChild("body");

		int i = 0;
		Transform tempTransform;
		
		tempTransform = myTransform.FindChild("body/meshes/wheels");
		
		// The array length equals the child count under wheels, and each slot holds that child's
		// "wheel" grandchild, which is what gets spun.
		wheels = new Transform[tempTransform.childCount];
		
		frontWheelL = tempTransform.FindChild("wheel_fl");
		frontWheelR = tempTransform.FindChild("wheel_fr");
		
		foreach (Transform temp in tempTransform)
		{
			wheels[i] = temp.FindChild("wheel");
			i++;
		}
	}
	
	/// <summary>
	/// Aims the car straight from its current position at targetWaypoint and resets the remaining
	/// distance to the true gap.
	/// </summary>
	void SetData()
	{
		//0
		moveVector = Vector3.zero;
		
		//1
		roadFromVector = targetWaypoint.transform.position - myTransform.position;
		
		//2
		moveVector = roadFromVector.normalized;
		
		//3
		distanceToWaypoint = roadFromVector.magnitude;
		
		//4
		isDataSet = true;
		
	}
	
	void SetFadeData()
	{
		// Starts as fully transparent white; FadeIn raises the alpha and FadeOut lowers it.
		fadeColor = new Color(1f, 1f, 1f, 0f);
		
		renderers = GetComponentsInChildren<Renderer>();
		
		orgMaterials = new Material[renderers.Length][];
	}
	
	/// <summary>
	/// Weighted random pick among the target's neighbors: with weights 1 and 3 the sum is 4, and a
	/// draw of 2.5 passes the first (running sum 1) and stops at the second (running sum 4). If all
	/// weights are 0 the draw is 0 and the first neighbor is taken.
	/// </summary>
	void SelectWaypoint()
	{
		DynamicCarWaypointBehaviour tempScript = targetWaypoint.GetComponent<DynamicCarWaypointBehaviour>();
		DynamicCarWaypointBehaviour tempScript2;
		
		GameObject[] neighbors = new GameObject[tempScript.neighbors.Length];
		
		float sumWeight = 0;
		float randomWeight = 0;
		bool isWeightSet = false;
		
		//fill array with all neighbors
		int counter1 = 0;
		foreach (GameObject neighbor in tempScript.neighbors)
		{
			neighbors[counter1] = neighbor;
			tempScript2 = neighbor.GetComponent<DynamicCarWaypointBehaviour>();
			sumWeight += tempScript2.weight;
			counter1++;
		}
		
		//randomly selecte next waypoint
		randomWeight = Random.Range(0f, sumWeight);
		
		sumWeight = 0;
		counter1 = 0;

		// A float Random.Range can return sumWeight itself, which the last neighbor's running sum
		// still satisfies.
		do
		{
			tempScript2 = neighbors[counter1].GetComponent<DynamicCarWaypointBehaviour>();
			
			sumWeight += tempScript2.weight;
			
			if (sumWeight >= randomWeight)
			{
				nextTargetWaypoint = neighbors[counter1];

				isWeightSet = true;
			}
			else
			{
				counter1++;
			}
		}while(!isWeightSet);
	}
	
	/// <summary>
	/// Runs each frame while inside the turn range. The first call sets the turn up. Later calls
	/// advance it by the distance travelled, first slerping the heading from the old road to the
	/// new over turnDistance, then aiming straight at the next waypoint over turnControlDistance,
	/// and finally clearing the flags so NavigateToWaypoint switches target.
	/// </summary>
	void MakeTurn()
	{
		if(!isTurnSet)
		{
			DynamicCarWaypointBehaviour tempScript = targetWaypoint.GetComponent<DynamicCarWaypointBehaviour>();
			if(tempScript.neighbors.Length == 1)
			{
				nextTargetWaypoint = tempScript.neighbors[0];
			}
			else
			{
				SelectWaypoint();
			}
			
			nextMoveVector = nextTargetWaypoint.transform.position - targetWaypoint.transform.position;
			
			// Entering 5 units from the waypoint gives a 9.5-unit curved stretch and a 0.5-unit
			// correction.
			turnDistance = distanceToWaypoint * 1.9f;
			turnControlDistance = distanceToWaypoint * 0.1f;

			// steerDistance keeps the entry distance for the wheel angle below; the maximum steer
			// angle is 40% of the angle between the old and new roads.
			steerDistance = distanceToWaypoint;
			
			//calculate fornt wheels max steet angle
			maxSteerAngle = Vector3.Angle(roadFromVector, nextMoveVector) * 0.4f; 

			if(targetCarSpeed != 0)
			{
				oldCarSpeed = carSpeed;
			}

			// The turn goes right (turnSide +1) when the sum of both road vectors points to the
			// body's right, else left (-1).
			if (Vector3.Dot( body.TransformDirection(Vector3.right), roadFromVector + nextMoveVector )>=0)
			{
				turnSide = 1;
			}
			else
			{
				turnSide = -1;
			}
			turnDistanceCounter = 0;
			isTurnSet = true;
		}
		else
		{
			turnDistanceCounter += carSpeed * Time.deltaTime;
			
			if(turnDistanceCounter <= turnDistance)
			{
				moveVector = Vector3.Slerp(roadFromVector.normalized, nextMoveVector.normalized, turnDistanceCounter / turnDistance);
				
				moveVector.Normalize();
				//change speed while turn 
				if(targetCarSpeed != 0)
				{
					carSpeed = Mathf.Lerp(oldCarSpeed, targetCarSpeed, turnDistanceCounter / turnDistance);
				}

				body.LookAt(myTransform.position + moveVector);
			}
			else
			{
				//calcluate control vector
				if (!isControlDistanceSet)
				{
					// On the first frame past the curve, the leftover distance carries into the
					// correction phase. The current heading becomes the start of a slerp toward
					// the car-to-waypoint vector, and any speed change is completed.
					controlVector = nextTargetWaypoint.transform.position - myTransform.position;
					turnControlDistanceCounter = turnDistanceCounter - turnDistance;
					nextMoveVector = moveVector;
					
					//change speed back to standard
					if(targetCarSpeed != 0)
					{
						carSpeed = targetCarSpeed;
					}
					isControlDistanceSet = true;
				}
				
				if(nextMoveVector != controlVector)
				{
					if(turnControlDistanceCounter <= turnControlDistance)
					{
						moveVector = Vector3.Slerp(nextMoveVector.normalized, controlVector.normalized, turnControlDistanceCounter / turnControlDistance);

						moveVector.Normalize();

						body.LookAt(myTransform.position + moveVector);

						turnControlDistanceCounter += carSpeed * Time.deltaTime;
					}
					else
					{
						isTurnSet = false;
						isDataSet = false;
						isControlDistanceSet = false;

					}
				}
				else
				{
					isTurnSet = false;
					isDataSet = false;
					isControlDistanceSet = false;

				}
			}
		}
		
		float steerFactor;
		// The wheel angle rises as the car nears the waypoint and falls after it, since
		// distanceToWaypoint keeps counting below 0: with steerDistance 5, d 2.5 and d -2.5 both
		// give 0.5, and d 0 gives 1, before turnSide and maxSteerAngle are applied.
		if(distanceToWaypoint >= 0)
		{
			steerFactor = (steerDistance - distanceToWaypoint) / steerDistance;
		}
		else
		{
			steerFactor = (steerDistance + distanceToWaypoint) / steerDistance;
		}
		steerFactor *= turnSide;
		
		frontWheelL.localEulerAngles = new Vector3(0, steerFactor * maxSteerAngle, 0);
		frontWheelR.localEulerAngles = new Vector3(0, steerFactor * maxSteerAngle, 0);

	}
	
	//simulate wheel rotation when car moves
	void CalculateWheelRotateAngle()
	{
		// Arc length over radius gives radians: speed 4, a 0.02 s frame and radius 0.4 give 0.2
		// rad, about 11.46 degrees.
		wheelRotateAngle = (carSpeed * Time.deltaTime) / wheelRadius;
		wheelRotateAngle *= Mathf.Rad2Deg;
	}
	
	void NavigateToWaypoint()
	{
		// Turning never starts for a target tagged Finish, so the car runs straight into it.
		if(distanceToWaypoint <= turnRange && !targetWaypoint.CompareTag("Finish"))
		{
			MakeTurn();
		}
		if(!isDataSet)
		{
			// After a finished turn the chosen waypoint becomes the target; its turnRange and
			// speed are read, and targetCarSpeed stays 0 when the speed already matches.
			targetWaypoint = nextTargetWaypoint;
			
			if(!targetWaypoint.CompareTag("Finish"))
			{
				DynamicCarWaypointBehaviour tempScript = targetWaypoint.GetComponent<DynamicCarWaypointBehaviour>();
				turnRange = tempScript.turnRange;
				if(tempScript.carSpeed != carSpeed)
				{
					targetCarSpeed = tempScript.carSpeed;
				}
				else
				{
					targetCarSpeed = 0;
				}
				SetData();
			}
			else
			{
				SetData();
			}
		}
		// Fade-out starts when the remaining distance fits within fadeOutTime at the current
		// speed: speed 4 and 2 s start it 8 units before Finish.
		if(targetWaypoint.CompareTag("Finish") && distanceToWaypoint <= (carSpeed * fadeOutTime) && !isFadeOutStart)
		{
			isFadeOutStart	= true;
		}

		if(targetWaypoint.CompareTag("Finish") && distanceToWaypoint <= 0)
		{
			// Destroy takes effect at the end of the frame, so the movement below still runs once;
			// lowering the shared count frees a slot for any spawn point.
			DynamicCarSpawnPointBehaviour.ms_iTotalCount--;
			Destroy(gameObject);
		}
		
		//move car
		myTransform.Translate(moveVector * Time.deltaTime * carSpeed);
		
		//rotate wheels
		if( m_bRotateWheels )
		{
			CalculateWheelRotateAngle();
			foreach (Transform wheel in wheels)
			{
				wheel.Rotate(0,0,wheelRotateAngle);
			}
		}
		
		//calculate distance to next waypoint for new iteration of movement
		distanceToWaypoint -= Time.deltaTime * carSpeed;	
	}
	void OnDestroy()
	{
		// the material copies made for fading go with the car
		if (orgMaterials == null) return;
		foreach (Material[] materials in orgMaterials) foreach (Material m in materials) Destroy(m);
	}
	void FadeIn()
	{
		if(!isFadeInSet)
		{
			// First call: every material is copied as it is, then the renderer's own instance is
			// switched to the transparent shader at alpha 0.
			for (int rendererNumber = 0;rendererNumber < renderers.Length;rendererNumber++)
			{
				orgMaterials[rendererNumber] = new Material[renderers[rendererNumber].materials.Length];
				for (int materialNumber = 0;materialNumber < renderers[rendererNumber].materials.Length;materialNumber++ )
				{
					orgMaterials[rendererNumber][materialNumber] = new Material(renderers[rendererNumber].materials[materialNumber]);
					renderers[rendererNumber].materials[materialNumber].shader = transparentShader;
					renderers[rendererNumber].materials[materialNumber].color = fadeColor;
				}
			}
			fadeTimeCounter = 0;
			isFadeInSet = true;
		}
		else
		{
			fadeTimeCounter += Time.deltaTime;
			if(fadeTimeCounter <= fadeInTime)
			{
				// Alpha rises linearly, reaching 0.25 after a quarter of fadeInTime. A part whose
				// original colour is more transparent stops following once the fade reaches its
				// level. Parts without a _Color property always follow.
				fadeColor.a = Mathf.Lerp(0f, 1f, fadeTimeCounter / fadeInTime);

				for(int i = 0;i < renderers.Length;i++)
				{
					for (int j = 0;j < renderers[i].materials.Length;j++ )
					{
						if (orgMaterials[i][j].HasProperty("_Color"))
						{
							if( fadeColor.a < orgMaterials[i][j].color.a)
							{
								renderers[i].materials[j].color = fadeColor;
							}
						}
						else
						{
							renderers[i].materials[j].color = fadeColor;
						}
					}
				}
				
			}
			else
			{
				fadeColor.a = 1f;
				for (int i = 0; i < renderers.Length; i++)
				{
					// At the end the faded instances are destroyed and the saved copies become the
					// renderer's materials.
					foreach (Material faded in renderers[i].materials) Destroy(faded);
					renderers[i].materials = orgMaterials[i];
				}
				isFadeInEnd = true;
			}
		}
	}
	void FadeOut()
	{

		if(!isFadeOutSet)
		{
			// Setup switches the car's current materials to the transparent shader before the
			// alpha starts to fall.
			for(int i = 0;i < renderers.Length;i++)
			{
				for (int j = 0;j < renderers[i].materials.Length;j++ )
				{
					renderers[i].materials[j].shader = transparentShader;
				}
			}
			fadeTimeCounter = 0;
			isFadeOutSet = true;
		}
		else
		{
			fadeTimeCounter += Time.deltaTime;
			
			if(fadeTimeCounter <= fadeOutTime)
			{
				// Alpha falls linearly from 1 to 0; once time runs out it stays 0 and
				// isFadeOutStart turns false, so Update stops calling FadeOut.
				fadeColor.a = Mathf.Lerp(1f, 0f, fadeTimeCounter / fadeOutTime);
			}
			else
			{
				fadeColor.a = 0f;
				isFadeOutStart  = false;
			}
          for (int rendererNumber = 0; rendererNumber < renderers.Length; rendererNumber++)
          {
				for (int materialNumber = 0;materialNumber < renderers[rendererNumber].materials.Length;materialNumber++ )
				{
					// fadeColor.a < opacityOfPart
					// need to do this because wheel we can't change opacity on wheels, but we can on brake lights and windows
					if(!orgMaterials[rendererNumber][materialNumber].HasProperty("_Color") || fadeColor.a < orgMaterials[rendererNumber][materialNumber].color.a)
					{
						renderers[rendererNumber].materials[materialNumber].color = fadeColor;
					}
				}
          }
		}
	}

	///<summary>
	///Set active whe camera side to this car
	///</summary>
	private void UpdateVisibility()
	{
		// When cars are hidden globally this returns early, leaving renderers and wheel rotation
		// as they were.
		if(!CarsControllerBehaviour.GetInstance().AreCarsVisible())
			return;

		m_vTemp = transform.position - m_Camera.transform.position;
		m_fDistanceToCamera = m_vTemp.magnitude;

		if( m_fDistanceToCamera <= 85 )
		{
			// A car is shown only within 85 units and when the direction to it has a dot product
			// above 0.4 with the camera's forward, about 66 degrees off the view axis; wheels spin
			// at any angle inside 85 units.
			if( Vector3.Dot( m_vTemp.normalized, m_Camera.transform.forward ) > 0.4f )
				SetVisible( true );
			else
				SetVisible( false );
		}
		else
		{
			SetVisible( false );
		}

		m_bRotateWheels = m_fDistanceToCamera <= 85;
	}

	private void SetVisible( bool s )
	{	
		for( int i=0; i<renderers.Length; i++ )
			renderers[i].enabled = s;

		blob.enabled = s;
	}
}
