using UnityEngine;


public class DynamicHumanBehaviour : MonoBehaviour {
	
	Vector3			moveVector = Vector3.zero;										//direction to waypoint
	Vector3			nextMoveVector = Vector3.zero;									
	Vector3			roadFromVector = Vector3.zero;
	Vector3			controlVector = Vector3.zero;
	
	bool            navigateToWaypoint = true;                                      //true for navigation, false = remove navigation
	
	public Transform head;
	public Transform leftHand;
	public Transform rightHand;
	
	public GameObject targetWaypoint;												//gameobject for the pick of the target waypoint
	public float     turnRange;
	public float     humanSpeed;
	public float     distanceToWaypoint;
	
	bool			isDataSet;
	bool			isTurnSet;
	
	GameObject      nextTargetWaypoint;
	float           turnDistance;													//for calculating turn
	float           turnControlDistance;
	float           turnDistanceCounter;                                            //counters
	float           turnControlDistanceCounter;
	bool            isControlDistanceSet;
	
	public float	fadeInTime;														//fading
	public float	fadeOutTime;
	float			fadeTimeCounter;
	bool			isFadeInEnd;
	bool			isFadeInSet;
	bool			isFadeOutStart;
	bool			isFadeOutSet;
	Color           fadeColor;
	
	Transform       myTransform;													//height offset
	Transform       body;															//body for lookat target
	Transform       bodyMesh;														//bodymesh for fading

	public Shader transparentShader;												//shaders for fading
	public Shader defaultShader;
	
	Animation	humanAnimation;														//animation
	
	#region nojob culling and optimalization

	Vector3 m_vTemp = Vector3.zero;                                                 //temporary vector
	Camera	m_Camera;																//main camera, for faster distance calculation
	Projector blob;                                                                 //shadow for fading
	float	m_fDistanceToCamera;                                                    //distance to camera
		
	#endregion
	
	
	void SetData()                                                                  //set data, direction and distance for the given waypoint
	{
		moveVector = Vector3.zero;
		roadFromVector = targetWaypoint.transform.position - myTransform.position;
		moveVector = roadFromVector.normalized;
		 
		distanceToWaypoint = roadFromVector.magnitude;
		
		isDataSet = true;
	}
	

	
	void SelectWaypoint()                                                           //selects next waypoint, if target waypoint has more than one neighbor
	{
		DynamicHumanWaypointBehaviour waypointBehaviour = targetWaypoint.GetComponent(typeof(DynamicHumanWaypointBehaviour)) as DynamicHumanWaypointBehaviour;
		DynamicHumanWaypointBehaviour waypointBehaviourN;

		GameObject[] waypoints = new GameObject[waypointBehaviour.neighbors.Length];
		float totalWeight = 0.0f;
		float selectedWeight = 0.0f;
		bool foundWaypoint = false;
		
		int j = 0;
		foreach(GameObject waypoint in waypointBehaviour.neighbors)                 //for each neighbor
		{
			waypoints[j] = waypoint;
			waypointBehaviourN = waypoint.GetComponent(typeof(DynamicHumanWaypointBehaviour)) as DynamicHumanWaypointBehaviour;
			totalWeight += waypointBehaviourN.waypointWeight;
			j++;
		}
		// Weighted pick over the neighbors' waypointWeight. Weights 1 and 3 give a total of 4. A
		// random value of 0.5 selects 2: the first neighbor only reaches 1, so the second,
		// reaching 4, is chosen. If all weights are 0, the first neighbor is taken, since 0 >= 0.
		selectedWeight = Random.value * totalWeight;                                //random
		totalWeight = 0.0f;
		j = 0;
		//when "random" weight is larger than the target waypoints neighbor (human is on its way to waypoint),
		   //this will give us pick of next target waypoint 
		   //we are iterating over neighbors (sort of them)
		do                                                                           
		{
			waypointBehaviourN = waypoints[j].GetComponent(typeof(DynamicHumanWaypointBehaviour)) as DynamicHumanWaypointBehaviour;
			totalWeight += waypointBehaviourN.waypointWeight;
			
			if(totalWeight >= selectedWeight)
			{
				nextTargetWaypoint = waypoints[j];
				foundWaypoint = true;
			}
			else
			{
				j++;
			}
		}
		while(!foundWaypoint);
	}
	
	
	void MakeTurn()                                                                 //for nice curve at waypoints
	{
		if(!isTurnSet)                                                              
		{
			DynamicHumanWaypointBehaviour waypointBehaviour = targetWaypoint.GetComponent(typeof(DynamicHumanWaypointBehaviour)) as DynamicHumanWaypointBehaviour;
		
			// Any target that is not tagged Finish must have at least one neighbor.
			if(waypointBehaviour.neighbors.Length==1)                               //if there is only one neighbor
			{
				nextTargetWaypoint = waypointBehaviour.neighbors[0];				
			}
			else                                                                    //otherwise find smart neighbor
			{				
				SelectWaypoint();
			}

			nextMoveVector = nextTargetWaypoint.transform.position - targetWaypoint.transform.position;
			
			// The curve spans 1.9 times the distance left when the turn range is entered, and the
			// correction spans a further 0.1 times. Entering 2 units out gives 3.8 units of curve,
			// then at most 0.2 units of correction.
			turnDistance = distanceToWaypoint*1.9f;                                 //set counter to inside of turn range
			turnControlDistance = distanceToWaypoint*0.1f;							//set control point distnace from target waypoint
			turnDistanceCounter = 0.0f;
			isTurnSet = true;                                                       //and mark as set so we dont enter this branch again
		}
		else                                                                        
		{
			turnDistanceCounter+= humanSpeed*Time.deltaTime;                        //update turn counter
			
			if(turnDistanceCounter <= turnDistance)                                 //and if we are not outside of the waypoint range
			{
				moveVector = Vector3.Slerp(roadFromVector.normalized,nextMoveVector.normalized,turnDistanceCounter/turnDistance);//turn
				moveVector.Normalize();
				// On stairs the look direction is flattened, so the body does not tilt with the
				// slope.
				if(!targetWaypoint.CompareTag("Stairs"))							//if a human is on stairs
				{
					body.LookAt(transform.position + moveVector);                    //look direction
				}else{
					body.LookAt(transform.position + new Vector3(moveVector.x, 0, moveVector.z));
					
				}
			}
			else                                                                    //>turn treshold
			{
				if(!isControlDistanceSet)                                           
				{  
					controlVector = nextTargetWaypoint.transform.position - transform.position;//set control vector and control distance counter
					// Carries over the distance already walked past the curve's end, so the
					// correction does not restart from zero.
					turnControlDistanceCounter = turnDistanceCounter-turnDistance; 
					nextMoveVector = moveVector;
					isControlDistanceSet = true;                                    //mark as set
				}	
							
				// Entered once the curve is done. The curve leaves the human off the straight line
				// to the next waypoint, so a short correction is steered from the curve's end
				// direction toward the real offset to nextTargetWaypoint.
				if(nextMoveVector != controlVector)								    //if next direction is not the same as control
				{																	//(because of 180 degree turns)
					if(turnControlDistanceCounter <= turnControlDistance)           //and inside control distance
					{
						moveVector = Vector3.Slerp(nextMoveVector.normalized,controlVector.normalized,turnControlDistanceCounter/turnControlDistance);//turn towards control
						moveVector.Normalize();
						if(!targetWaypoint.CompareTag("Stairs"))					//if a human is on stairs
						{
							body.LookAt(transform.position + moveVector);           //look at direction
						}else{
							body.LookAt(transform.position + new Vector3(moveVector.x, 0, moveVector.z));
						}
						turnControlDistanceCounter+=humanSpeed*Time.deltaTime;      //update control counter
					}else{                                                          //when outside control
						isTurnSet = false;											
						// Clearing isDataSet makes NavigateToWaypoint switch to nextTargetWaypoint
						// and measure the new distance from where the human actually stands.
						isDataSet = false;											//enter next branch over waypoints
						isControlDistanceSet = false;
					}
				}else{                                                              //or if its same direction, we dont need control points
					isTurnSet = false;
					isDataSet = false;
					isControlDistanceSet = false;
				}	
			}
		}
	}
	
	void NavigateToWaypoint()
	{
		// The turn keeps running after the waypoint is passed, because distanceToWaypoint keeps
		// falling below zero and stays within turnRange. Finish waypoints get no turn, so the
		// human walks straight into them.
		if(distanceToWaypoint <= turnRange && !targetWaypoint.CompareTag("Finish"))                     														//when a human enter turn range
		{
			MakeTurn();
		}
		
		if(!isDataSet)                                                                            //and if next target waypoint data is not set
		{
			targetWaypoint = nextTargetWaypoint;                                                      //set next target waypoint in chain of waypoints
			
			if(!targetWaypoint.CompareTag("Finish"))            //if target waypoint tag is not "Finish" (end of the road)
			{
				DynamicHumanWaypointBehaviour waypointbehaviour = targetWaypoint.GetComponent(typeof(DynamicHumanWaypointBehaviour)) as DynamicHumanWaypointBehaviour;
				turnRange = waypointbehaviour.turnRange;
				SetData();                                                  //set data
			}
			else
			{
				// A Finish waypoint keeps the turnRange of the previous waypoint.
				SetData();
			}
		}
		
		// Fade out starts when the time left to reach the end equals fadeOutTime. For example,
		// speed 1.5 and fadeOutTime 2 start it 3 units out, so the human is fully transparent on
		// arrival.
		if(targetWaypoint.CompareTag("Finish") && distanceToWaypoint <= humanSpeed*fadeOutTime && !isFadeOutStart)
		{
			isFadeOutStart = true;
		}
		
		if(targetWaypoint.CompareTag("Finish") && distanceToWaypoint <= 0.0f)
		{
			// Destroy takes effect at the end of the frame, so the move below still runs once.
			DynamicHumanSpawnPointBehaviour.ms_iTotalCount--;
			Destroy(this.gameObject);
		}
		
		// Translate works in local space and only the child body is rotated. The root must keep an
		// identity rotation for moveVector to act as a world direction.
		myTransform.Translate(moveVector*Time.deltaTime*humanSpeed);                    //translate in move direction with given speed
                                                                                        //decrement distance to target waypoint
		distanceToWaypoint-=Time.deltaTime*humanSpeed;
	}
	
	void FadeIn()
	{
		// The first call only switches to the transparent shader, with alpha still 0 from
		// SetFadeData.
		if(!isFadeInSet)
		{            
			bodyMesh.renderer.material.shader = transparentShader;                      //change shader
			bodyMesh.renderer.material.color = fadeColor;                               //change color
			fadeTimeCounter = 0.0f;                                                     //set counter
			isFadeInSet = true;                                                         //mark as set so we dont enter this branch again                                                
		}
		else                                                                            //when data is set
		{
			fadeTimeCounter += Time.deltaTime;                                          //update counter
			
			if(fadeTimeCounter <= fadeInTime)                                           //what is remaining in fading time, move in that range
			{
				fadeColor.a = Mathf.Lerp(0.0f,1.0f,fadeTimeCounter/fadeInTime);         //fade to alpha until time is up
				bodyMesh.renderer.material.color = fadeColor;							//update color
			}
			else                                                                        //after fade in time
			{
				// Alpha stays at its last lerped value, which can be just under 1.
				bodyMesh.renderer.material.shader = defaultShader;						//return to original shader
				isFadeInEnd = true;														//mark fade in as done
			}
		}
	}
	
	
	void FadeOut()
	{
		if(!isFadeOutSet)
		{	
			bodyMesh.renderer.material.shader = transparentShader;
			fadeTimeCounter = 0.0f;
			isFadeOutSet = true;
		}
		else
		{
			fadeTimeCounter += Time.deltaTime;
			if(fadeTimeCounter <= fadeOutTime)
			{
				fadeColor.a = Mathf.Lerp(1.0f,0.0f,fadeTimeCounter/fadeOutTime);
			}
			else
			{
				fadeColor.a = 0.0f;
				// Stops Update calling FadeOut. The transparent shader and zero alpha remain until
				// the object is destroyed.
				isFadeOutStart = false;
			}
			bodyMesh.renderer.material.color = fadeColor;
		}
	}
	
	#region init		/*        *init*      */
	
	void SetTransforms()
	{
		myTransform = transform;
		body = myTransform.Find("body");
		bodyMesh = myTransform.Find("body/body_mesh");
	}
	
	void SetFadeData()
	{
		fadeColor = new Color(1.0f,1.0f,1.0f,0.0f);
	}
	
	void SetAnimation()
	{
		humanAnimation = myTransform.Find("body").GetComponent(typeof(Animation)) as Animation;
		
		// Leaves walk as the only one of these clips.
		humanAnimation.RemoveClip("wave_01");
		humanAnimation.RemoveClip("wave_02");
		humanAnimation.RemoveClip("idle");
		
		humanAnimation.clip = humanAnimation.GetClip("walk");
		humanAnimation.playAutomatically = true;
		humanAnimation.Stop();
		humanAnimation.Play("walk");		
		
	}
	
	#endregion        /*_______init_____*/
	
	#region no job   /*         no job              */
	
	/// <summary>
	/// UpdateVisibility makes NO JOBS when a human is not in field of view of the camera.
	/// Disables and enables animation, blob shadow projector and meshes, according to
	/// human's position and direction in relation to the camera position and direction.
	/// </summary>
	void UpdateVisibility()
	{
		// When people are hidden, renderer, shadow and animation states are left as they were last
		// set.
		if(!PeopleControllerBehaviour.GetInstance().ArePeopleVisible())
			return;
		
		m_vTemp = transform.position - m_Camera.transform.position;         //caching data withoud maitingc reference
		
		m_fDistanceToCamera = m_vTemp.magnitude;
		
		if(m_fDistanceToCamera <= 60.0f)                                    //if human is closer than 60 units to camera, check direction
		{
            // A dot product above 0.4 means the human lies within about 66 degrees of the camera's
            // forward axis.
            if (Vector3.Dot(m_vTemp.normalized, m_Camera.transform.forward) > 0.4f)
			{
				SetVisible(true);                                          //if human is in front of the camera, it should be visible
			}
			else
			{
				SetVisible(false);
			}	
		}
		else
		{
			SetVisible(false);                                              //too far away, hide it
		}
		
		// Animation runs within 60 units even when the human is behind the camera.
		humanAnimation.enabled = m_fDistanceToCamera<=60.0f;                //animation on and off for human beyond distance 60 units
	}
	
	void SetVisible(bool s)                                                 //set visible, disable animator, shadow projector and meshes
	{
		bodyMesh.renderer.enabled = s;
		blob.enabled = s;
	}
	
	#endregion
	
	
	void Start()
	{
		// Order matters here. Transforms are needed by SetAnimation and SetData, moveVector by
		// LookAt, and the zero alpha of SetFadeData by FadeIn.
		SetTransforms();                    //initialize body transform and transforms for fading
		SetAnimation();                     //just set animation
		SetData();                          //set waypoint data
		SetFadeData();                      //just set color 
		FadeIn();                           //pospawn fading
		body.LookAt(myTransform.position + moveVector);//faster lookat

		// The camera and shadow must be found here, because UpdateVisibility uses them from the
		// first Update.
		m_Camera = CameraControllerBehaviour.Instance().transform.GetComponentInChildren<Camera>();			//get main camera
		blob = transform.Find("body/blob shadow projector").GetComponent(typeof(Projector)) as Projector;	
	}

	void Update () {
		
		UpdateVisibility();																						
		
		if(!isFadeInEnd)                                //if fade in is not done
		{
			FadeIn();                                   //do it
		}
		else if(isFadeOutStart)                         //if fade out has started
		{
			FadeOut();                                  //we can make out
		}
		
		if(navigateToWaypoint)                          //if we are navigating to waypoints
		{
			NavigateToWaypoint();                       //do it
		}
	}
}
