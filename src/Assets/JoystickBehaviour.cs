using UnityEngine;

/// <summary>
/// This class handles joystick. Should be used on separate UI canvas to set it to bottom
/// </summary>
public class JoystickBehaviour : MonoBehaviour
{
    public enum Placement
    {
        LeftTop,
        LeftBottom,
        RightTop,
        RightBottom
    }

    public Placement placement = Placement.LeftBottom;

    /// <summary>
    /// size of base and max size in pixels
    /// </summary>
    public float baseSize = 200;
    public float baseMaxSize = 300;
    /// <summary>
    /// size of joystick and max size in pixels
    /// </summary>
    public float joystickSize = 120;
    public float joystickMaxSize = 180;
    /// <summary>
    /// offset from bside
    /// </summary>
    public float padding = 80;

    /// <summary>
    /// When not using, please enable this boolean to support Unity Remote
    /// </summary>
    public bool unityRemote;

    public Texture2D joystickTexture;
    public Texture2D baseTexture;
    GUIStyle baseStyle;
    GUIStyle joystickStyle;

    Rect baseRect;
    Rect joystickRect;
    Rect joystickDefaultRect;
    Rect rect;

    Vector2 touchPosition;
    Vector2 newTouchPosition;
    Vector2 joystickPosition;

    /// <summary>
    /// -1 means no finger owns the joystick. Any other value is the fingerId of the touch that
    /// captured it.
    /// </summary>
    int fingerID = -1;

    delegate void InputHandler();
    InputHandler CurrentInputHandler;

    // Events to subscribe
    public event JoystickMovedEventHandler JoystickMovedEvent;
    public event TouchLiftedEventHandler TouchLiftedEvent;

    public void ResetAllEvents()
    {
        JoystickMovedEvent = null;
        TouchLiftedEvent = null;
    }


    // Use this for initialization
    void Start()
	{
		baseStyle = new GUIStyle();
		baseStyle.normal.background = baseTexture;
		joystickStyle = new GUIStyle();
		joystickStyle.normal.background = joystickTexture;

		InitialCalculations();

        //Set the correct InputHandler
        CurrentInputHandler = new InputHandler(TouchInputHandler);
        if (unityRemote)
            CurrentInputHandler = new InputHandler(TouchInputHandler);
    }

    void OnGUI()
    {
        GUI.Label(baseRect, string.Empty, baseStyle);
        GUI.Label(joystickRect, string.Empty, joystickStyle);
    }

	// Update is called once per frame
	void Update()
	{
		CurrentInputHandler();
	}

	/// <summary>
	/// Releases the captured finger, because a lift that happens while disabled would never be
	/// seen.
	/// </summary>
	void OnDisable() {
		ResetJoystickPosition ();
	}

    /// <summary>
    /// Calculates joystick rects basing on <see cref="padding"/> and <see cref="placement"/> properties
    /// </summary>
	void InitialCalculations()
	{
		switch (placement) {
		case Placement.LeftBottom:
			baseRect = GuiBehaviour.RectSc (padding, Screen.height - padding, baseSize, baseSize, baseMaxSize, GuiBehaviour.ScaleDimensions.OnlyY);
			// Shifts up by the height, so the padded point becomes the bottom edge of the base.
			baseRect.y -= baseRect.height;
			joystickDefaultRect = GuiBehaviour.RectSc (padding, Screen.height - padding - baseRect.height, joystickSize, joystickSize, joystickMaxSize, GuiBehaviour.ScaleDimensions.OnlyY);
			// Centres the knob inside the base. For example, a base 200 wide and a knob 120 wide
			// give an offset of 40.
			joystickDefaultRect.x += (baseRect.width - joystickDefaultRect.width) / 2;
			joystickDefaultRect.y += (baseRect.width - joystickDefaultRect.width) / 2;
			break;
		case Placement.LeftTop:
			baseRect = GuiBehaviour.RectSc (padding, padding, baseSize, baseSize, baseMaxSize, GuiBehaviour.ScaleDimensions.OnlyY);
			joystickDefaultRect = GuiBehaviour.RectSc (padding, padding, joystickSize, joystickSize, joystickMaxSize, GuiBehaviour.ScaleDimensions.OnlyY);
			joystickDefaultRect.x += (baseRect.width - joystickDefaultRect.width) / 2;
			joystickDefaultRect.y += (baseRect.width - joystickDefaultRect.width) / 2;
			break;            
		case Placement.RightBottom:
			baseRect = GuiBehaviour.RectSc (Screen.width - padding, Screen.height - padding, baseSize, baseSize, baseMaxSize, GuiBehaviour.ScaleDimensions.OnlyY);
			// Shifts left by the width, so the padded point becomes the right edge.
			baseRect.x -= baseRect.width;
			baseRect.y -= baseRect.height;
			joystickDefaultRect = GuiBehaviour.RectSc (Screen.width - padding - baseRect.width, Screen.height - padding - baseRect.height, joystickSize, joystickSize, joystickMaxSize, GuiBehaviour.ScaleDimensions.OnlyY);
			joystickDefaultRect.x += (baseRect.width - joystickDefaultRect.width) / 2;
			joystickDefaultRect.y += (baseRect.width - joystickDefaultRect.width) / 2;
			break;
		case Placement.RightTop:
			baseRect = GuiBehaviour.RectSc (Screen.width - padding, padding, baseSize, baseSize, baseMaxSize, GuiBehaviour.ScaleDimensions.OnlyY);
			baseRect.x -= baseRect.width;
			joystickDefaultRect = GuiBehaviour.RectSc (Screen.width - padding - baseRect.width, padding, joystickSize, joystickSize, joystickMaxSize, GuiBehaviour.ScaleDimensions.OnlyY);
			joystickDefaultRect.x += (baseRect.width - joystickDefaultRect.width) / 2;
			joystickDefaultRect.y += (baseRect.width - joystickDefaultRect.width) / 2;
			break;
		}
		joystickRect = joystickDefaultRect;
	}

    /// <summary>
    /// Handles touch input for the joystick
    /// </summary>
    void TouchInputHandler()
    {
        int i = Input.touchCount;
        Touch t;
        for (int j = 0; j < i; j++)
        {
            t = Input.GetTouch(j);
            // Only a touch that begins inside the base captures the joystick. Other fingers are
            // ignored until it is released.
            if (fingerID == -1)
            {
                if (t.phase == TouchPhase.Began)
                {
                    if (OnTouchOccured(t.position))
                        fingerID = t.fingerId;
                }
            }
            else if (fingerID == t.fingerId)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    ResetJoystickPosition();
                    // Fires only for the capturing finger, after the knob has already been reset.
                    if (TouchLiftedEvent != null)
                        TouchLiftedEvent();
                }
                else
                {
                    TweakJoystick(t.position);
                }
            }
        }       
    }

    /// <summary>
    /// checks if the position is in an acceptable rect
    /// </summary>
    /// <param name="position"></param>
    /// <returns></returns>
    bool OnTouchOccured(Vector3 position)
    {
        // Touch coordinates are converted into the GUI space that baseRect uses before hit
        // testing.
        newTouchPosition = GuiBehaviour.CalcToGuiCords(position);
        if (baseRect.Contains(newTouchPosition))
        {
            // Movement is measured from where the finger landed, not from the centre of the base.
            touchPosition = newTouchPosition;
            return true;
        }
        return false;
    }

    /// <summary>
    /// handles positioning of joystick rects
    /// </summary>
    /// <param name="position"></param>
    void TweakJoystick(Vector3 position)
    {
        newTouchPosition = GuiBehaviour.CalcToGuiCords(position);
        Vector2 newPosition = newTouchPosition - touchPosition;

        // The knob travel is limited to 0.3 * baseSize, compared in squared form to avoid a square
        // root. With baseSize 200 the radius is 60 and the squared limit is 3600.
        if (newPosition.sqrMagnitude <= baseSize * baseSize * 0.09f)
        {
            joystickRect.x = joystickDefaultRect.x + newPosition.x;
            joystickRect.y = joystickDefaultRect.y + newPosition.y;
            // Scaling by the radius keeps the reported vector within the unit circle. Past the
            // limit it is normalized to length 1.
            newPosition /= baseSize * 0.3f;
        }
        else
        {
            joystickRect.x = joystickDefaultRect.x + newPosition.normalized.x * baseSize * 0.3f;
            joystickRect.y = joystickDefaultRect.y + newPosition.normalized.y * baseSize * 0.3f;
            newPosition.Normalize();
        }
        // GUI y grows downward, so y is flipped to make pushing up report a positive value.
        newPosition.y = -newPosition.y;

        if (JoystickMovedEvent != null)
            JoystickMovedEvent(newPosition);
    }

    private void ResetJoystickPosition()
    {
        fingerID = -1;
        joystickRect = joystickDefaultRect;
    }

    /// <summary>
    /// Returns true when the joystick is being handled. Use it inside Update to see tweaking the value
    /// </summary>
    /// <returns></returns>
    public bool IsJoystickActive()
    {
        return fingerID != -1;
    }

    /// <summary>
    /// Returns index of the finger which is used to control joystick
    /// </summary>
    /// <returns>-1 when joystick is not operated, otherwise index</returns>
    public int GetFingerID()
    {
        return fingerID;
    }

    /// <summary>
    /// Gets the rect of joystick base
    /// </summary>
    /// <returns>screen sapce rect</returns>
    public Rect GetTouchRect()
    {
        return baseRect;
    }
}
