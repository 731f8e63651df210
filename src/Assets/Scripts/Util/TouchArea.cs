/*
 * Reports drag movement inside a GUI rect, either as one value for a slider (Slider) or as a 2D
 * delta (Zone), taken from touches or, in the editor with no touches, from the left mouse button.
 * For touches, the first touch inside the rect whose phase is Moved supplies its deltaPosition.
 * The mouse path compares Event.current.mousePosition with the previous call's position, so it
 * needs calls made while Event.current exists, as in OnGUI. Both methods share mouseLastPosition.
 */
using UnityEngine;

public class TouchArea {
	
	#region Public Fields

	public SliderOrientation orientation;
	
	#endregion // Public Fields
	
	#region Private Fields
	
	/// <summary>
	/// -Vector2.one marks that no mouse drag is in progress.
	/// </summary>
	private Vector2 mouseLastPosition;
	private Vector2 mouseDelta;
	
	#endregion // Private Fields
	
	#region Public Methods
	
	public TouchArea(SliderOrientation sliderOrientation)
	{
		orientation = sliderOrientation;
		
		mouseLastPosition = -Vector2.one;
		mouseDelta = Vector2.zero;
	}

	public float Slider(Rect rect)
	{
		if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; i++){
				if (rect.Contains (CalcToGuiCords(Input.GetTouch(i).position)))
				{
					// A touch inside the rect that has not moved is passed over, and the loop goes
					// on to the next touch.
					if (Input.GetTouch(i).phase == TouchPhase.Moved)
					{
						switch (orientation)
						{
						case SliderOrientation.Horizontal: return -Input.GetTouch(i).deltaPosition.x;
						case SliderOrientation.Vertical: return -Input.GetTouch(i).deltaPosition.y;
						// An orientation without a case logs the error and the loop continues; the
						// method then ends by returning 0.
						default:
							{
								Debug.LogError("Unsuported orientation! Try use zone function instead!");
								break;
							}
						}
					}
				}
			}
		}
		else if (Application.isEditor)
		{
			if (Input.GetMouseButton(0) && rect.Contains (Event.current.mousePosition))
			{
				// The first call of a press only records the position, so it returns 0 rather than
				// a jump from a stale point.
				if(mouseLastPosition == -Vector2.one)
				{
					mouseLastPosition = Event.current.mousePosition;
					return 0;
				}
				else
				{
					mouseDelta = Event.current.mousePosition - mouseLastPosition;
					mouseLastPosition = Event.current.mousePosition;
					
					switch (orientation)
					{
					// Example: the mouse moves from x 100 to 103.6, the delta of 3.6 rounds to 4,
					// and the method returns -4.
					case SliderOrientation.Horizontal: return -Mathf.Round(mouseDelta.x);
					case SliderOrientation.Vertical: return -Mathf.Round(mouseDelta.y);
					default:
						{
							Debug.LogError("Unsuported orientation! Try use zone function instead!");
							break;
						}
					}
					
				}
			}
			else
			{
				// Releasing the button, or moving outside the rect while it is held, restarts
				// tracking on the next press.
				mouseLastPosition = -Vector2.one;
			}
		}

		return 0;
	}
	
	public Vector2 Zone(Rect rect)
	{
		if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				if (rect.Contains(CalcToGuiCords(Input.GetTouch(i).position)))
				{
					if (Input.GetTouch(i).phase == TouchPhase.Moved)
					{
						switch (orientation)
						{
						case SliderOrientation.Both: return Input.GetTouch(i).deltaPosition;
						default:
							Debug.LogError("Unsuported orientation! Try use slider function instead!");
							break;
						}
					}
				}
			}
		}
		else if (Application.isEditor)
		{
			if (Input.GetMouseButton(0) && rect.Contains (Event.current.mousePosition))
			{
				if(mouseLastPosition == -Vector2.one)
				{
					mouseLastPosition = Event.current.mousePosition;
					return Vector2.zero;
				}
				else
				{
					mouseDelta = Event.current.mousePosition - mouseLastPosition;
					mouseLastPosition = Event.current.mousePosition;
					
					switch (orientation)
					{
					case SliderOrientation.Both: return new Vector2(-Mathf.Round(mouseDelta.x), -Mathf.Round(mouseDelta.y));
					default:
						{
							Debug.LogError("Unsuported orientation! Use other function instead!");
							break;
						}
					}
					
				}
			}
			else
			{
				mouseLastPosition = -Vector2.one;
			}
		}
		
		return Vector2.zero;
	}
	
	#endregion // Public Methods
	
	#region Private Methods

	private Vector2 CalcToGuiCords(Vector2 inputPosition)
	{
		// Flips y from screen to GUI space: with Screen.height 800, a touch at y 100 maps to GUI y
		// 700.
		return new Vector2(inputPosition.x, Screen.height - inputPosition.y);
	}

	private float CalcToGuiCordsY(float inputPositionY)
	{
		return Screen.height - inputPositionY;
	}

	#endregion // Private Methods

}
