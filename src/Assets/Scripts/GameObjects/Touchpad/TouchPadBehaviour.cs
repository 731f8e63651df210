/*
 * Turns a touch, or a left-mouse drag in the editor, inside a screen zone into a 2D axis that
 * other code reads through GetAxis and IsActive. Each Update scans the touches and binds the first
 * one that lands in the zone and is not claimed by an enabled joystick or button. It then
 * recomputes touchAxis from that finger, either as per-frame movement or as the offset from where
 * the finger first touched. A press that ends without moving past a threshold raises
 * SimpleTouchEvent. Start must run before Update so that zoneRect is set.
 */
using UnityEngine;


public class TouchPadBehaviour : MonoBehaviour
{
	#region Field Inspector
	
	public enum Mode
	{
		DeltaMove,
		FromFirstTouch
	}
	
	public enum Placement
	{
		LeftBottom,
		LeftTop,
		RightBottom,
		RightTop,
		FullScreen
	}
	
	/// <summary>
	/// DeltaMove gives the per-frame movement in GUI units; FromFirstTouch gives the offset from
	/// the bound touch's start point, clamped to [-1, 1].
	/// </summary>
	public Mode mode;
	
	public Placement placement = Placement.RightBottom;
	public bool useDeadZone = true;
	public float deadZoneSize = 0.1f;
	
	public bool notifyOfSimpleTouch = false;
	/// <summary>
	/// True from the moment a touch is bound (only when notifyOfSimpleTouch is set) until movement
	/// passes the threshold or the event fires; while it is true, a release counts as a tap.
	/// </summary>
	private bool checkSimpleTouch = false;
	
	public Texture2D zoneTexture;
	
	private Rect zoneRect;
	
	private GUIStyle zoneStyle;
	
	/// <summary>
	/// -1 means no finger is bound. The editor mouse path never sets it and uses a non-zero
	/// touchPosition instead.
	/// </summary>
	private int fingerID = -1; // touch ID - useles for MOUSE_BUTTON touch
	
	private Vector2 touchAxis;
	/// <summary>
	/// In FromFirstTouch this holds the start point; in DeltaMove it holds the previous frame's
	/// point. Vector2.zero also means no bound mouse press in the editor.
	/// </summary>
	private Vector2 touchPosition;
	private Vector2 newTouchPosition;
	
	// Delegates
	public event SimpleTouchHandler SimpleTouchEvent;
	
	// Joysticks 
	public JoystickBehaviour[] joysticks;
	
	// Buttons
	public ButtonBehaviour[] buttons;
	
	#endregion // Field Inspector

	#region Public Methods

	public void ResetSimpleTouchEvent()
	{
		SimpleTouchEvent = null;
	}
	
	#endregion // Public Methods

	#region Unity Methods

	void Start ()
	{
		// FullScreen has no case, so zoneRect keeps its default; every zone check tests placement
		// first and OnGUI skips drawing.
		switch(placement)
		{
		case Placement.LeftBottom:
			zoneRect = GuiBehaviour.RectSc(0f, 580f, 310f, 220f, 280f, GuiBehaviour.ScaleDimensions.Both);
			break;
		case Placement.LeftTop:
			zoneRect = GuiBehaviour.RectSc(0f, 0f, 310f, 220f, 280f, GuiBehaviour.ScaleDimensions.Both);
			break;
		case Placement.RightBottom:
			zoneRect = GuiBehaviour.RectSc(970f, 580f, 310f, 220f, 280f, GuiBehaviour.ScaleDimensions.Both);
			break;
		case Placement.RightTop:
			zoneRect = GuiBehaviour.RectSc(970f, 0f, 310f, 220f, 280f, GuiBehaviour.ScaleDimensions.Both);
			break;
		}
		
		zoneStyle = new GUIStyle();
		zoneStyle.normal.background = zoneTexture;
	}

	void Update ()
	{		
		int touchCount = Input.touchCount;
		
		// Platform check
		if (touchCount > 0)
		{			
			// Touch for cycle
			for (int i = 0; i < touchCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				newTouchPosition = GuiBehaviour.CalcToGuiCords(touch.position);
				
				// Check touch zone
				if (placement == Placement.FullScreen || zoneRect.Contains(newTouchPosition) || fingerID == touch.fingerId)
				{
					// Bind touch with fingerID
					if (fingerID == -1 && CheckIfTouchIsAvailable(touch))
					{
						fingerID = touch.fingerId;
						touchPosition = newTouchPosition;
						
						if(notifyOfSimpleTouch)
							checkSimpleTouch = true;
						
						break;
					}
					else if (fingerID == touch.fingerId) //check touch
					{
						if (mode == Mode.DeltaMove)
						{
							touchAxis.x = newTouchPosition.x - touchPosition.x;
							// y is negated, so a move toward smaller GUI y gives a positive axis
							// y.
							touchAxis.y = -(newTouchPosition.y - touchPosition.y);
							touchPosition = newTouchPosition;
							
							// With the default 0.1, a frame where both components are under 0.1
							// GUI units reports zero.
							if (useDeadZone && Mathf.Abs(touchAxis.x) < deadZoneSize && Mathf.Abs(touchAxis.y) < deadZoneSize)
								touchAxis = Vector2.zero;
						}
						else if (mode == Mode.FromFirstTouch)
						{
							if(placement == Placement.FullScreen)
							{
								// Example: with a 300-wide zone, a finger 75 to the right of its
								// start gives 75/150 = 0.5; at 200 it clamps to 1.
								touchAxis.x = Mathf.Clamp((newTouchPosition.x-touchPosition.x)/(Screen.width  / 2), -1f, 1f);
								touchAxis.y = -Mathf.Clamp((newTouchPosition.y-touchPosition.y)/(Screen.height  / 2), -1f, 1f);
							}
							else
							{
								touchAxis.x = Mathf.Clamp((newTouchPosition.x-touchPosition.x)/(zoneRect.width  / 2), -1f, 1f);
								touchAxis.y = -Mathf.Clamp((newTouchPosition.y-touchPosition.y)/(zoneRect.height / 2), -1f, 1f);
							}
						}
						
						// The axis has already been updated for this frame; Reset then zeroes it,
						// so a lifted finger reports no movement. The event receives the raw
						// screen position.
						if (touch.phase == TouchPhase.Ended ||
						    touch.phase == TouchPhase.Canceled)
						{
							Reset();
							
							if(notifyOfSimpleTouch && checkSimpleTouch)
							{
								if(SimpleTouchEvent != null)
									SimpleTouchEvent(touch.position);

								ResetSimpleTouch();
							}
						}
						
						if(notifyOfSimpleTouch && checkSimpleTouch)
						{
							if(useDeadZone)
							{
								if(Mathf.Abs(touchAxis.x) > deadZoneSize || Mathf.Abs(touchAxis.y) > deadZoneSize)
								{
									ResetSimpleTouch();
								}
							}
							else
							{
								if(Mathf.Abs(touchAxis.x) > 1.5f || Mathf.Abs(touchAxis.y) > 1.5f)// 1.5 - literally: move bigger than 1 pixel
								{
									ResetSimpleTouch();
								}
							}
						}
					}// end touch fromID check
				}// end touch zone check
			}// end touch for
		} // end platform touch
		else if (Application.isEditor)
		{
			// Runs only when there are no touches. It always uses frame-to-frame movement,
			// whatever mode is set. While the button is held outside the zone, binding is retried
			// every frame.
			if (Input.GetMouseButton(0))
			{
				newTouchPosition = GuiBehaviour.CalcToGuiCords((Vector2)Input.mousePosition);
					
				if (touchPosition == Vector2.zero)
				{
					if(CheckIfTouchIsAvailable(newTouchPosition) && (placement == Placement.FullScreen || zoneRect.Contains(newTouchPosition)))
					{
						touchPosition = newTouchPosition;
						
						if(notifyOfSimpleTouch)
							checkSimpleTouch = true;

					}
				}
				else
				{
					touchAxis.x = newTouchPosition.x - touchPosition.x;
					touchAxis.y = -(newTouchPosition.y - touchPosition.y);
					touchPosition = newTouchPosition;
				}
				
				if(notifyOfSimpleTouch && checkSimpleTouch)
				{
					if(useDeadZone)
					{
						if(Mathf.Abs(touchAxis.x) > deadZoneSize || Mathf.Abs(touchAxis.y) > deadZoneSize)
						{
							ResetSimpleTouch();
						}
					}
					else
					{
						if(Mathf.Abs(touchAxis.x) > 1.5f || Mathf.Abs(touchAxis.y) > 1.5f)// 1.5 - literally: move bigger than 1 pixel
						{
							ResetSimpleTouch();
						}
					}
				}
			}
			else if (touchPosition != Vector2.zero)
			{
				Reset();
				
				if(notifyOfSimpleTouch && checkSimpleTouch)
				{
					if(SimpleTouchEvent != null)
						SimpleTouchEvent((Vector2)Input.mousePosition);

					ResetSimpleTouch();
				}
			}
		}
		else
		{
			// On a device with no touches, clear the axis every frame.
			Reset();
		}
	}

	void OnGUI()
	{
		if(placement != Placement.FullScreen)
		{
			GUI.Label(zoneRect, string.Empty, zoneStyle);
		}
	}

	/// <summary>
	/// Clearing here keeps a re-enabled pad from resuming with a stale finger or axis.
	/// </summary>
	void OnDisable ()
	{
		Reset();
	}
	
	#endregion // Unity Methods

	#region Public Methods

	public Vector2 GetAxis()
	{
		return touchAxis;
	}

	public bool IsActive ()
	{
		if(Application.isEditor && touchPosition != Vector2.zero)
			return true;
		else
			return fingerID != -1;
	}

	#endregion // Public Methods

	#region Private Methods

	private void Reset ()
	{
		fingerID = -1;
		touchPosition = Vector2.zero;
		touchAxis = Vector2.zero;
	}

	private void ResetSimpleTouch()
	{
		checkSimpleTouch = false;
	}
	
	/// <summary>
	/// Rejects a touch that lies over an enabled joystick holding no finger, over an enabled
	/// button, or that is already the finger of an enabled joystick. Returns true only if none of
	/// these applies.
	/// </summary>
	private bool CheckIfTouchIsAvailable(Touch touch)
	{
		Vector2 touchPos = GuiBehaviour.CalcToGuiCords(touch.position);
		
		if(joysticks != null)
		{
			for(int i=0; i<joysticks.Length; i++)
			{
				if(joysticks[i].enabled)
				{
					// If joystick is not clamped - it has the same french rights as other joysticks and buttons
					if(joysticks[i].GetFingerID() == -1)
					{
						if(joysticks[i].GetTouchRect().Contains(touchPos))
						{
							return false;
						}
					}
					else
					{
						if(joysticks[i].GetFingerID() == touch.fingerId)
						{
							return false;
						}
					}
				}
			}
		}
		
		if(buttons != null)
		{
			for(int i=0; i<buttons.Length; i++)
			{
				if(buttons[i].enabled)
				{
					if(buttons[i].GetTouchRect().Contains(touchPos))
					{
						return false;
					}
				}
			}
		}
		
		return true;
	}

	// Editor Version for CheckIfTouchIsAvailable(Touch touch).
	private bool CheckIfTouchIsAvailable(Vector2 touchPos)
	{
		if(joysticks != null)
		{
			for(int i=0; i<joysticks.Length; i++)
			{
				if(joysticks[i].enabled)
				{
					if(joysticks[i].GetTouchRect().Contains(touchPos))
					{
						return false;
					}
				}
			}
		}
		
		if(buttons != null)
		{
			for(int i=0; i<buttons.Length; i++)
			{
				if(buttons[i].enabled)
				{
					if(buttons[i].GetTouchRect().Contains(touchPos))
					{
						return false;
					}
				}
			}
		}
		
		return true;
	}
	
	#endregion // Private Methods


}
