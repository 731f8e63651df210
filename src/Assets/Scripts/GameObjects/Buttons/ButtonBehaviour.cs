using UnityEngine;

/// <summary>
/// On-screen button of the camera controls and the menu. Its <see cref="type"/> decides which event it raises:
/// up/down and zoom buttons raise their value event every frame while held (up/down raise the stop event on release),
/// menu, next/previous orbit point and flat exit buttons raise their event when released over the button.
/// </summary>
public class ButtonBehaviour : MonoBehaviour
{
	public ControllerType type;

	public Placement placement = Placement.RightBottom;

	/// <summary>
	/// offset from the placement corner in pixels
	/// </summary>
	public float paddingX = 40;
	public float paddingY = 40;
	/// <summary>
	/// size and max size in pixels
	/// </summary>
	public float size = 100;
	public float maxSize = 150;

	public Texture2D texture;

	Rect rect;

	int fingerID = -1;
	bool isPressed;

	// Events to subscribe
	public event VerticalMoveButtonHandler VerticalMoveEvent;
	public event StopMoveButtonHandler StopVerticalMoveEvent;
	public event NextOrbitButtonHandler NextOrbitEvent;
	public event PrevOrbitButtonHandler PrevOrbitEvent;
	public event ZoomOrbitButtonHandler ZoomOrbitEvent;
	public event MenuButtonHandler ShowMenuEvent;
	public event FlatExitButtonHandler FlatExitEvent;

	public void ResetAllEvents()
	{
		VerticalMoveEvent = null;
		StopVerticalMoveEvent = null;
		NextOrbitEvent = null;
		PrevOrbitEvent = null;
		ZoomOrbitEvent = null;
		ShowMenuEvent = null;
		FlatExitEvent = null;
	}

	void Start()
	{
		InitialCalculations();
	}

	void OnGUI()
	{
		GUI.DrawTexture(rect, texture);
	}

	void Update()
	{
		if (Input.touchCount > 0)
			TouchInputHandler();
		else if (Application.isEditor)
			MouseInputHandler();
		else if (isPressed)
			Release(false);
	}

	void OnDisable()
	{
		if (isPressed)
			Release(false);
	}

	/// <summary>
	/// Calculates the button rect basing on padding, size and <see cref="placement"/>
	/// </summary>
	void InitialCalculations()
	{
		rect = GuiBehaviour.RectSc(paddingX, paddingY, size, size, maxSize, GuiBehaviour.ScaleDimensions.OnlyY);
		switch (placement) {
		case Placement.LeftBottom:
			rect.y = Screen.height - paddingY - rect.height;
			break;
		case Placement.RightTop:
			rect.x = Screen.width - paddingX - rect.width;
			break;
		case Placement.RightBottom:
			rect.x = Screen.width - paddingX - rect.width;
			rect.y = Screen.height - paddingY - rect.height;
			break;
		}
	}

	void TouchInputHandler()
	{
		int touchCount = Input.touchCount;
		Touch t;
		for (int i = 0; i < touchCount; i++)
		{
			t = Input.GetTouch(i);
			if (fingerID == -1)
			{
				if (t.phase == TouchPhase.Began && rect.Contains(GuiBehaviour.CalcToGuiCords(t.position)))
				{
					fingerID = t.fingerId;
					Hold();
				}
			}
			else if (fingerID == t.fingerId)
			{
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
					Release(rect.Contains(GuiBehaviour.CalcToGuiCords(t.position)));
				else
					Hold();
			}
		}
	}

	// Editor version of TouchInputHandler
	void MouseInputHandler()
	{
		Vector2 position = GuiBehaviour.CalcToGuiCords((Vector2)Input.mousePosition);
		if (Input.GetMouseButton(0))
		{
			if (isPressed || rect.Contains(position))
				Hold();
		}
		else if (isPressed)
		{
			Release(rect.Contains(position));
		}
	}

	void Hold()
	{
		isPressed = true;
		switch (type) {
		case ControllerType.UpButton:
			if (VerticalMoveEvent != null)
				VerticalMoveEvent(1.0f);
			break;
		case ControllerType.DownButton:
			if (VerticalMoveEvent != null)
				VerticalMoveEvent(-1.0f);
			break;
		case ControllerType.ZoomInOrbitButton:
			if (ZoomOrbitEvent != null)
				ZoomOrbitEvent(-1.0f);
			break;
		case ControllerType.ZoomOutOrbitButton:
			if (ZoomOrbitEvent != null)
				ZoomOrbitEvent(1.0f);
			break;
		}
	}

	void Release(bool overButton)
	{
		isPressed = false;
		fingerID = -1;
		switch (type) {
		case ControllerType.UpButton:
		case ControllerType.DownButton:
			if (StopVerticalMoveEvent != null)
				StopVerticalMoveEvent();
			break;
		case ControllerType.MenuButton:
			if (overButton && ShowMenuEvent != null)
				ShowMenuEvent();
			break;
		case ControllerType.NextOrbitButton:
			if (overButton && NextOrbitEvent != null)
				NextOrbitEvent();
			break;
		case ControllerType.PrevOrbitButton:
			if (overButton && PrevOrbitEvent != null)
				PrevOrbitEvent();
			break;
		case ControllerType.FlatExitButton:
			if (overButton && FlatExitEvent != null)
				FlatExitEvent();
			break;
		}
	}

	/// <summary>
	/// Gets the rect of the button
	/// </summary>
	/// <returns>screen space rect (GUI coordinates)</returns>
	public Rect GetTouchRect()
	{
		return rect;
	}
}
