/*
 * Drives a first-person CharacterController rig and its child camera, switching between free-fly,
 * walking, animation-path, orbital and other view modes. Start wires the joystick, touch pad and
 * buttons into handlers that only store a per-frame displacement or adjust orbit values. Update
 * then applies that state for the active mode. SetViewMode copies the mode's CameraParams onto the
 * controller and camera, then toggles borders, places the rig and enables the matching controls.
 * StartCamera must run after Start, because it reaches SetViewMode, which uses the controller and
 * camera transform that Start caches. Orbital mode runs a small idle, pre-transition and
 * transition state machine to fly between orbit points.
 */
using System.Collections;
using UnityEngine;

public class CameraControllerBehaviour : MonoBehaviour
{
    /// <summary>
    /// Orbit state values kept in m_iOrbitState; only idle accepts touch-pad orbit input and next
    /// or previous orbit point requests.
    /// </summary>
    const int OS_IDLE = 0;
    const int OS_PRE_TRANSITION = 1;
    const int OS_TRANSITION = 2;

    // Controller properties
    public Camera mainCamera;
    public JoystickBehaviour joystick;
    public TouchPadBehaviour touchPad;

    public ButtonBehaviour upButton;
    public ButtonBehaviour downButton;
    public ButtonBehaviour nextButton;
    public ButtonBehaviour prevButton;
    public ButtonBehaviour zoomInButton;
    public ButtonBehaviour zoomOutButton;

    public ButtonBehaviour[] otherButtons;

    /// <summary>
    /// World-space displacement applied by scrCC.Move every Update in the walking and free modes.
    /// Handlers set it already scaled by frame time, and it persists until StopCamera zeroes it.
    /// </summary>
    private Vector3 moveDirection = Vector3.zero;
    private Vector3 lookDirection = Vector3.zero;
    private float movementFactor = 1.0f;    
    private float lookFactor = 0.2f;

    private CharacterController scrCC;
    private bool isInputDisabled;
    private float gravityValue;

    private Transform cameraTf;

    /// <summary>
    /// Shared between the input handlers and Update: the handlers cap it at 0.02, the touch-look
    /// branch sets it uncapped, and the gravity term reads whatever was stored last.
    /// </summary>
    private float frameTime;
    private float lookAngleH;
    private float lookAngleV;

    private float animPathDistance;
    private float speedAlongPathMul = 2.0f;
    private float speedAlongPath = 5.0f;
    private float defaultSpeedAlongPath;

    /// <summary>
    /// Scratch vector reused for the path position and then the path direction within one
    /// UpdateAnimationPath call.
    /// </summary>
    private Vector3 temp1;

    // Camera params
    struct CameraParams
    {
        public float height;
        public float radius;
        public float stepOffset;
        public float slopeLimit;
        public float movementFactor;
        public float gravityValue;
        public Vector3 localPosition;
        public int fieldOfView;
        public float nearClipPlane;
    }

    /// <summary>
    /// Indexed by (int)ViewMode, so every mode passed to SetViewMode needs a cast value below the
    /// array length.
    /// </summary>
    private CameraParams[] cameraParams;
    private ViewMode activeViewMode = ViewMode.FREE;

    // Start position and view mode
    private ViewMode startingViewMode;
    private GameObject groundBorder;
    private GameObject airBorder;
    private GameObject fpsStartPoint;
    private GameObject freeStartPoint;

    // Animation Path
    private PathController animationPath;

    /* Orbital Camera stuff */
    // General
    private CameraOrbitPoint m_PreviousOP;
    /// <summary>
    /// Holds one of the OS_* constants; SetOrbitState is the only writer.
    /// </summary>
    private int m_iOrbitState = 0;
    private float m_fTransitionTimer;
    private float m_fFrameTime;

    // Movement parameters
    private float m_fOrbitSpeed = 10.0f;
    private float m_fHeightSpeed = 10.0f;
    private float m_fZoomSpeed = 12.0f;
    private float m_fFOV = 60.0f;
    private float m_fDefaultFOV = 60.0f;

    // Positional data
    private Vector3 m_vTemp = Vector3.zero;
    private Quaternion m_qTemp = Quaternion.identity;
    /// <summary>
    /// Used two ways: during pre-transition it is the flattened offset from the previous orbit
    /// point to its exit or enter point, and during transition it is the world position of the new
    /// point's enter or exit point.
    /// </summary>
    private Vector3 m_vTarget = Vector3.zero;
    /// <summary>
    /// Likewise dual use: the flattened offset at pre-transition start, then the rig's world
    /// position when the transition begins, which is the lerp origin.
    /// </summary>
    private Vector3 m_vCurrent = Vector3.zero;
    private float m_fRotationDir = 1;

    // Enter-Exit
    private bool m_bTransitionForward = true;

    // Camera position
    private Vector3 m_vCOP = Vector3.zero;
    /// <summary>
    /// Fraction-per-second gain for easing toward the computed orbit position; with the 0.04 frame
    /// cap, each frame closes up to 16% of the gap.
    /// </summary>
    private float m_fOrbitCamSpeed = 4.0f;

    // Orbit points
    private ArrayList orbitPoints = new ArrayList();
    /// <summary>
    /// Stays -1 until CollectOrbitPoints finds at least one point.
    /// </summary>
    private int currentOrbitPointNr = -1;
    /// <summary>
    /// Radius of the current orbit point, used as the closest zoom; currentOrbitRadius can grow
    /// from it up to the point's m_fMaxOrbit.
    /// </summary>
    private float orbitRadius = 20.0f;
    private float currentOrbitRadius = 20.0f;
    private float currentOrbitHeight = 2.0f;
    private bool isOrbitCameraAvailable;

    // Current orbit point data
    private CameraOrbitPoint currentOrbitPoint;
    private float currentOrbitAngle = 0.0f;


    /*--------------------------------------------------|
        STATIC FUNCTIONS                                  |
    -- --------------------------------------------------*/

    private static CameraControllerBehaviour instance = null;

    /// <summary>
    /// Returns the last instance whose Awake ran, or null before any has.
    /// </summary>
    public static CameraControllerBehaviour Instance()
    {
        return instance;
    }

    /*--------------------------------------------------|
        PUBLIC STUFF                                      |
    -- --------------------------------------------------*/

    private void Awake()
    {
        // Set in Awake so other scripts can reach the controller from their own Start.
        instance = this;
    }

    private void Start()
    {
        // Subscribe to controllers events
        joystick.JoystickMovedEvent += new JoystickMovedEventHandler(MoveCamera);
        joystick.TouchLiftedEvent += new TouchLiftedEventHandler(StopCamera);

        // Up and down share one handler; the sign of the direction value each button raises
        // decides raising or lowering.
        upButton.VerticalMoveEvent += new VerticalMoveButtonHandler(ChangeCameraHeight);
        upButton.StopVerticalMoveEvent += new StopMoveButtonHandler(StopCamera);

        downButton.VerticalMoveEvent += new VerticalMoveButtonHandler(ChangeCameraHeight);
        downButton.StopVerticalMoveEvent += new StopMoveButtonHandler(StopCamera);

        nextButton.NextOrbitEvent += new NextOrbitButtonHandler(NextOrbitPoint);
        prevButton.PrevOrbitEvent += new PrevOrbitButtonHandler(PreviousOrbitPoint);

        zoomInButton.ZoomOrbitEvent += new ZoomOrbitButtonHandler(ChangeOrbitRadius);
        zoomOutButton.ZoomOrbitEvent += new ZoomOrbitButtonHandler(ChangeOrbitRadius);

        // The rig is expected to carry a CharacterController; every walking, free and orbital
        // movement goes through its Move so collisions apply.
        scrCC = GetComponent<CharacterController>();
        cameraTf = mainCamera.transform;

        // Builds the parameter table but does not apply it; nothing is applied until a SetViewMode
        // call.
        InitCameraParams();

        // Disable all input initially
        DisableInput(true);
    }

    /// <summary>
    /// Runs nothing while input is disabled, so the rig stays still in every mode, including path
    /// playback, until DisableInput(false).
    /// </summary>
    private void Update()
    {
        if (!isInputDisabled)
        {
            switch (activeViewMode)
            {
                case ViewMode.ORBITAL:
                    UpdateOrbitViewMode();
                    break;
                case ViewMode.PATH:
                    UpdateAnimationPath();
                    break;
                default:
                    // Walking modes discard any vertical input each frame and replace it with a
                    // downward pull; FREE and other default modes move in all three axes with no
                    // gravity.
                    if (activeViewMode == ViewMode.FPS || activeViewMode == ViewMode.FLAT_FPS)
                    {
                        moveDirection.y = 0;
                        moveDirection.y -= gravityValue * frameTime;
                    }

                    // moveDirection was already multiplied by frame time in the handler, so the
                    // same displacement repeats every frame the joystick or button stays held.
                    scrCC.Move(moveDirection);

                    if (touchPad.IsActive())
                    {
                        // Unlike the move handlers, this look step uses the raw uncapped delta
                        // time.
                        frameTime = Time.deltaTime;

                        lookAngleH = touchPad.GetAxis().x * frameTime * lookFactor;
                        lookAngleV = touchPad.GetAxis().y * frameTime * lookFactor;

                        // Builds a mostly forward vector offset by the two small look angles,
                        // scales it well past the camera, converts it to world space and looks
                        // along it. For example, an x axis of 100 at 0.02 seconds and factor 0.2
                        // gives 0.4 radians of yaw.
                        lookDirection = new Vector3(Mathf.Sin(lookAngleH), Mathf.Sin(lookAngleV), Mathf.Cos(lookAngleH));
                        lookDirection *= 200.0f;
                        lookDirection = cameraTf.TransformDirection(lookDirection);
                        // Unity reports pitch from 0 to 360, with downward pitch between 0 and 90
                        // and upward pitch near 360. Values in 40–180 are clamped to 40, and
                        // values in 180–320 are set to -40, which reads back as 320.
                        cameraTf.LookAt(cameraTf.position + lookDirection);

                        // Clamp pitch when close to the top or bottom
                        if (cameraTf.eulerAngles.x > 40.0f && cameraTf.eulerAngles.x < 180.0f)
                            cameraTf.eulerAngles = new Vector3(40.0f, cameraTf.eulerAngles.y, cameraTf.eulerAngles.z);
                        else if (cameraTf.eulerAngles.x < 320.0f && cameraTf.eulerAngles.x > 180.0f)
                            cameraTf.eulerAngles = new Vector3(-40.0f, cameraTf.eulerAngles.y, cameraTf.eulerAngles.z);
                    }                    
                    break;
            }            
        }
    }

    // Initialize parameters for each of the view modes
    private void InitCameraParams()
    {
        // Each call below fills one slot of the table. The column key gives height, radius, step
        // offset, slope limit, movement factor, gravity, local camera position, field of view and
        // near clip plane.
        cameraParams = new CameraParams[7];

        //               |Act.View Mode|       |h| |r|  |s_o| |s_l| |m_f| |g_v|  |l_p|        |f_v|   |n_c_p|
        AddCameraParams((int)ViewMode.ORBITAL,  1f, 1f,  0.5f,  60f,  1.0f, 0.0f,   Vector3.zero,   60,    0.3f  );    // ORBITAL
        AddCameraParams((int)ViewMode.FREE,     2f, 5f,  0.5f,  60f,  1.0f, 0.0f,   Vector3.zero,   60,    0.3f  );    // FREE
        AddCameraParams((int)ViewMode.FPS,      2f, 1f,  1.0f,  90f,  0.4f, 20.0f,  new Vector3(0f, 0.8f, 0f), 60, 0.3f  );    // FPS
        AddCameraParams((int)ViewMode.PATH,     2f, 1f,  1.0f,  90f,  0.4f, 0.0f,   new Vector3(0f, 0.8f, 0f), 82, 0.1f  );    // PATH
        AddCameraParams((int)ViewMode.CUBEMAP,  2f, 1f,  1.0f,  90f,  0f,   0f,     Vector3.zero,   100,    0.1f  );    // CUBEMAP360
        AddCameraParams((int)ViewMode.FLAT_FPS, 1.6f, 0.25f, 0.5f,  90f,  2f, 20.0f, new Vector3(0f, 0.8f, 0f), 60, 0.3f  );    // FLAT 360
        AddCameraParams((int)ViewMode.FLAT_TOP, 1.6f, 0.3f, 0.5f,  70f,  1.5f, 10.0f, new Vector3(0f, 0.8f, 0f), 70, 0.06f  );    // FlATS control
    }

    // Add specific set of params to CameraParams[]
    // -Infinity works as a flag that param shouldn't be changed 
    public void AddCameraParams(int viewModeNr, float h, float r, float sO, float sL, float mF, float gV, Vector3 lP, int fOV, float nCP)
    {
        // Indices outside the table are silently ignored. Mathf.Sign returns 1 for zero, so zero
        // values are written, and only negative numbers, such as -Infinity, leave a field
        // unchanged. For the local position, exactly -Vector3.one is the skip flag.
        if (viewModeNr < cameraParams.Length)
        {
            if (Mathf.Sign(h) > 0) cameraParams[viewModeNr].height = h;
            if (Mathf.Sign(r) > 0) cameraParams[viewModeNr].radius = r;
            if (Mathf.Sign(sO) > 0) cameraParams[viewModeNr].stepOffset = sO;
            if (Mathf.Sign(sL) > 0) cameraParams[viewModeNr].slopeLimit = sL;
            if (Mathf.Sign(mF) > 0) cameraParams[viewModeNr].movementFactor = mF;
            if (Mathf.Sign(gV) > 0) cameraParams[viewModeNr].gravityValue = gV;
            if (lP != -Vector3.one) cameraParams[viewModeNr].localPosition = lP;
            if (Mathf.Sign(fOV) > 0) cameraParams[viewModeNr].fieldOfView = fOV;
            if (Mathf.Sign(nCP) > 0) cameraParams[viewModeNr].nearClipPlane = nCP;
        }
    }

    public void SetStartingViewMode(ViewMode mode)
    {
        startingViewMode = mode;
    }

    // Initializes View Modes before they're used
    public void StartCamera()
    {
        // The scene lookups must come before SetViewMode, which reads the borders, start points,
        // orbit point and path they fill. Input is disabled afterwards, so a separate
        // DisableInput(false) is needed to hand control to the player.
        FindBorders();
        FindStartPoints();
        InitOrbitCamera();
        InitPathCamera();
        SetViewMode(startingViewMode);

        DisableInput(true);
    }

    public void ResetCamera()
    {
        // The rebuilt table only reaches the controller and camera on the next SetViewMode.
        InitCameraParams();
        DisableInput(true);
    }

    public void ResetAllCameraControlls()
    {
        // Clears any pending events on each control, including every entry of otherButtons.
        touchPad.ResetSimpleTouchEvent();

        joystick.ResetAllEvents();

        upButton.ResetAllEvents();
        downButton.ResetAllEvents();
        nextButton.ResetAllEvents();
        prevButton.ResetAllEvents();
        zoomInButton.ResetAllEvents();
        zoomOutButton.ResetAllEvents();

        foreach (ButtonBehaviour button in otherButtons)
            button.ResetAllEvents();
    }

    /// <summary>
    /// Either border may be missing from the scene; the callers below null-check them.
    /// </summary>
    private void FindBorders()
    {
        groundBorder = GameObject.Find("border_ground");
        airBorder = GameObject.Find("border_air");
    }

    public void SetBordersActive(bool active)
    {
        if (groundBorder != null)
            groundBorder.SetActive(active);

        if (airBorder != null)
            airBorder.SetActive(active);
    }

    private void FindStartPoints()
    {
        fpsStartPoint = GameObject.Find("fps_start_position");
        freeStartPoint = GameObject.Find("camera_start_position");
    }

    /// <summary>
    /// Only the ground border is on in FPS and only the air border in FREE; every other listed mode
    /// turns both off, and unlisted modes leave them as they are.
    /// </summary>
    public void SetBordersBasedOnViewMode()
    {
        switch (activeViewMode)
        {
            case ViewMode.ORBITAL:
                if (groundBorder != null)
                    groundBorder.SetActive(false);

                if (airBorder != null)
                    airBorder.SetActive(false);
                break;
            case ViewMode.FREE:
                if (groundBorder != null)
                    groundBorder.SetActive(false);

                if (airBorder != null)
                    airBorder.SetActive(true);
                break;
            case ViewMode.FPS:
                if (groundBorder != null)
                    groundBorder.SetActive(true);

                if (airBorder != null)
                    airBorder.SetActive(false);
                break;
            case ViewMode.PATH:
                if (groundBorder != null)
                    groundBorder.SetActive(false);

                if (airBorder != null)
                    airBorder.SetActive(false);
                break;
            case ViewMode.CUBEMAP:
                if (groundBorder != null)
                    groundBorder.SetActive(false);

                if (airBorder != null)
                    airBorder.SetActive(false);
                break;
            case ViewMode.FLAT_FPS:
                if (groundBorder != null)
                    groundBorder.SetActive(false);

                if (airBorder != null)
                    airBorder.SetActive(false);
                break;
        }        
    }

    /// <summary>
    /// Called from SetViewMode after the mode's parameters are applied; the ORBITAL branch needs
    /// CollectOrbitPoints to have found a point.
    /// </summary>
    private void SetStartPointBasedOnViewMode()
    {
        switch (activeViewMode)
        {
            case ViewMode.ORBITAL:
                ForceOrbitPosition();
                break;
            case ViewMode.FREE:
                // Without a SafePointManager, the fixed scene start point sets both position and
                // camera rotation. With one, only the position moves, to the safe point closest to
                // the rig.
                if (SafePointManager.GetInstance() == null)
                {
                    transform.position = freeStartPoint.transform.position;
                    mainCamera.transform.rotation = freeStartPoint.transform.rotation;
                }
                else
                    transform.position = SafePointManager.GetInstance().GetClosest(transform.position) + Vector3.up * 8.0f;
                // Free mode starts 8 units above the chosen safe point.
                break;
            case ViewMode.FPS:
                if (SafePointManager.GetInstance() == null)
                {
                    transform.position = fpsStartPoint.transform.position;
                    mainCamera.transform.rotation = fpsStartPoint.transform.rotation;
                }
                else
                    transform.position = SafePointManager.GetInstance().GetClosest(transform.position);
                break;
            // Needs InitPathCamera to have found the path; the camera looks 100 units along the
            // path's starting direction.
            case ViewMode.PATH:
                transform.position = animationPath.GetStartPosition();
                mainCamera.transform.LookAt(transform.position + 100.0f * animationPath.GetStartDirection());
                break;
            case ViewMode.CUBEMAP:
                Debug.LogWarning("No starting point for Cubemap Mode!");
                break;
            case ViewMode.FLAT_FPS:
                transform.position = FlatsControllerBehaviour.GetInstance().GetStartPosition();
                mainCamera.transform.eulerAngles = FlatsControllerBehaviour.GetInstance().GetStartEulerAngles();
                break;
        }        
    }

    /// <summary>
    /// otherButtons needs at least two entries: the first is on in most modes, and the second is on
    /// only in FLAT_FPS, where the first is turned off. CUBEMAP changes no control.
    /// </summary>
    private void SetButtonsBasedOnViewMode()
    {
        switch (activeViewMode)
        {
            case ViewMode.ORBITAL:
                joystick.enabled = false;
                touchPad.enabled = true;
                upButton.enabled = false;
                downButton.enabled = false;

                // With one orbit point or none, next and previous keep their current state; after
                // DisableInput(true) that is off.
                if (GetOrbitPointsCount() > 1)
                {
                    nextButton.enabled = true;
                    prevButton.enabled = true;
                }

                zoomInButton.enabled = true;
                zoomOutButton.enabled = true;
                otherButtons[0].enabled = true;
                otherButtons[1].enabled = false;
                break;
            case ViewMode.FREE:
                joystick.enabled = true;
                touchPad.enabled = true;
                upButton.enabled = true;
                downButton.enabled = true;
                nextButton.enabled = false;
                prevButton.enabled = false;
                zoomInButton.enabled = false;
                zoomOutButton.enabled = false;
                otherButtons[0].enabled = true;
                otherButtons[1].enabled = false;
                break;
            case ViewMode.FPS:
                joystick.enabled = true;
                touchPad.enabled = true;
                upButton.enabled = false;
                downButton.enabled = false;
                nextButton.enabled = false;
                prevButton.enabled = false;
                zoomInButton.enabled = false;
                zoomOutButton.enabled = false;
                otherButtons[0].enabled = true;
                otherButtons[1].enabled = false;
                break;
            case ViewMode.PATH:
                joystick.enabled = false;
                touchPad.enabled = false;
                upButton.enabled = false;
                downButton.enabled = false;
                nextButton.enabled = false;
                prevButton.enabled = false;
                zoomInButton.enabled = false;
                zoomOutButton.enabled = false;
                otherButtons[0].enabled = true;
                otherButtons[1].enabled = false;
                break;
            case ViewMode.CUBEMAP:
                Debug.LogWarning("No starting point for Cubemap Mode!");
                break;
            case ViewMode.FLAT_FPS:
                joystick.enabled = true;
                touchPad.enabled = true;
                upButton.enabled = false;
                downButton.enabled = false;
                nextButton.enabled = false;
                prevButton.enabled = false;
                zoomInButton.enabled = false;
                zoomOutButton.enabled = false;
                otherButtons[0].enabled = false;
                otherButtons[1].enabled = true;
                break;
        }            
    }

    /// <summary>
    /// Order matters: parameters first, then borders, then the start position, which may read the
    /// new camera setup. Controls are only refreshed while input is enabled; otherwise
    /// DisableInput(false) does it later.
    /// </summary>
    public void SetViewMode(ViewMode mode)
    {
        int paramIndex = (int)mode;

        activeViewMode = mode;
        // Clears any held joystick or height input so it cannot carry over into the new mode.
        moveDirection = Vector3.zero;

        scrCC.height = cameraParams[paramIndex].height;
        scrCC.radius = cameraParams[paramIndex].radius;
        scrCC.stepOffset = cameraParams[paramIndex].stepOffset;
        scrCC.slopeLimit = cameraParams[paramIndex].slopeLimit;
        movementFactor = cameraParams[paramIndex].movementFactor;
        gravityValue = cameraParams[paramIndex].gravityValue;
        mainCamera.fieldOfView = cameraParams[paramIndex].fieldOfView;
        mainCamera.nearClipPlane = cameraParams[paramIndex].nearClipPlane;
        cameraTf.localPosition = cameraParams[paramIndex].localPosition;

        SetBordersBasedOnViewMode();
        SetStartPointBasedOnViewMode();

        if (!isInputDisabled)
            SetButtonsBasedOnViewMode();        
    }

    public ViewMode GetViewMode()
    {
        return activeViewMode;
    }

    public bool IsFreeViewMode()
    {
        return activeViewMode == ViewMode.FREE;
    }

    /// <summary>
    /// Free mode needs the air border and at least one way to place the rig: a SafePointManager or
    /// the scene start point.
    /// </summary>
    public bool IsFreeViewModeAvailable()
    {
        if (airBorder != null)
        {
            if (SafePointManager.GetInstance() != null || freeStartPoint != null)
                return true;
        }
        return false;
    }

    /// <summary>
    /// The same test as free mode, using the ground border and the FPS start point.
    /// </summary>
    public bool IsFpsViewModeAvailable()
    {
        if (groundBorder != null)
        {
            if (SafePointManager.GetInstance() != null || fpsStartPoint != null)
                return true;
        }
        return false;
    }

    private void InitPathCamera()
    {
        // Path mode stays unavailable when no object of this name exists.
        GameObject go = GameObject.Find("AnimationPath");

        if (go != null)
        {
            animationPath = go.GetComponent<PathController>();
            // Both rebuild calls run before the path is sampled.
            animationPath.EditorRebuild();
            animationPath.Rebuild();

            // Captures the speed that ResumeAnimationPath restores; until this runs, the default
            // is zero.
            defaultSpeedAlongPath = this.speedAlongPath;
        }
    }

    public bool IsAnimationPathAvailable()
    {
        return animationPath != null;
    }

    /// <summary>
    /// Runs every Update in PATH mode while input is enabled, and requires a found path.
    /// </summary>
    private void UpdateAnimationPath()
    {
        temp1 = animationPath.GetPositionAtDistance(animPathDistance);
        // Eases toward the path sample instead of snapping: each frame closes 5 × smoothDeltaTime
        // of the gap, so 10% at 0.02 seconds.
        transform.position += (temp1 - transform.position) * Time.smoothDeltaTime * 5;

        temp1 = animationPath.GetDirectionAtDistance(animPathDistance);
        // Nudges the current forward vector toward the path direction rather than replacing it,
        // which smooths turns.
        temp1 = cameraTf.forward + temp1 * Time.smoothDeltaTime * 2;
        cameraTf.LookAt(transform.position + temp1 * 100.0f, Vector3.up);

        // The multiplier eases toward the path's speed at the current point, so speed changes ramp
        // in.
        speedAlongPathMul += (animationPath.GetCurrentSpeedMul() - speedAlongPathMul) * Time.smoothDeltaTime;
        // For example, speed 5 and multiplier 2 at 0.02 seconds advance the distance 0.2 units.
        animPathDistance += Time.deltaTime * speedAlongPath * speedAlongPathMul;
        // Passing the end wraps to the start, and a negative distance wraps to the end, so
        // playback loops both ways.
        if (animPathDistance > animationPath.GetTotalDistance())
            animPathDistance = 0;
        else if (animPathDistance < 0)
            animPathDistance = animationPath.GetTotalDistance();
    }

    /// <summary>
    /// A speed of zero freezes the distance, but position and look still ease toward the current
    /// sample.
    /// </summary>
    public void PauseAnimationPath()
    {
        speedAlongPath = 0;
    }

    public bool IsAnimationPathPaused()
    {
        return speedAlongPath == 0;
    }

    public void ResumeAnimationPath()
    {
        speedAlongPath = defaultSpeedAlongPath;
    }

    public float GetAnimationPathDistance()
    {
        return animPathDistance;
    }

    public float GetAnimationPathTotalDistance()
    {
        return animationPath.GetTotalDistance();
    }

    /// <summary>
    /// Only stores the distance; RefreshAnimationPath snaps the rig to it at once, and otherwise
    /// UpdateAnimationPath eases there.
    /// </summary>
    public void SetAnimationPathDistance(float value)
    {
        animPathDistance = value;
    }

    public void RefreshAnimationPath()
    {
        transform.position = animationPath.GetPositionAtDistance(animPathDistance);
        cameraTf.LookAt(transform.position + 100.0f * animationPath.GetDirectionAtDistance(animPathDistance));
    }

    /// <summary>
    /// Disabling turns off every control component; enabling delegates to
    /// SetButtonsBasedOnViewMode, so only the active mode's controls come back.
    /// </summary>
    public void DisableInput(bool disable)
    {
        isInputDisabled = disable;
        if (isInputDisabled)
        {
            joystick.enabled = false;
            touchPad.enabled = false;
            upButton.enabled = false;
            downButton.enabled = false;
            nextButton.enabled = false;
            prevButton.enabled = false;
            zoomInButton.enabled = false;
            zoomOutButton.enabled = false;

            foreach (ButtonBehaviour button in otherButtons)
                button.enabled = false;
        }
        else
        {
            SetButtonsBasedOnViewMode();
        }
    }

    public void SetFarClipPlane(float value)
    {
        mainCamera.farClipPlane = value;
    }

    // Move camera event handler
    private void MoveCamera(Vector3 dragVector)
    {
        // Maps the stick's 2D axes onto the ground plane, so up on the stick becomes forward. For
        // example, (1, 0.5, 0) becomes (1, 0, 0.5) before camera rotation.
        dragVector.z = dragVector.y;
        dragVector.y = 0;

        frameTime = Time.deltaTime;

        // Prevents camera flicker on some frame rates
        if (frameTime > 0.02f)
            frameTime = 0.02f;

        // Converting through the camera makes forward follow its pitch too. FPS modes later zero
        // the vertical part, and FREE keeps it.
        moveDirection = cameraTf.TransformDirection(dragVector);
        moveDirection = moveDirection * movementFactor * frameTime;
    }

    // Stop camera event handler
    private void StopCamera()
    {
        moveDirection = Vector3.zero;
    }

    // Raise/lower camera height
    private void ChangeCameraHeight(float direction)
    {
        // Moves along the camera's own up axis, so a pitched camera rises at an angle.
        frameTime = Time.deltaTime;

        // Prevents camera flicker on some frame rates
        if (frameTime > 0.02f)
            frameTime = 0.02f;

        moveDirection = cameraTf.TransformDirection(new Vector3(0, direction, 0));
        moveDirection = moveDirection * movementFactor * frameTime;
    }

    //---------------[ ORBITAL VIEW MODE ]---------------//
    public void SetOrbitCameraSpeedParams(float horizontal, float vertical, float zoom)
    {
    }

    public bool IsOrbitCameraAvailable()
    {
        return isOrbitCameraAvailable;
    }

    public void SetOrbitCameraAvailable(bool available)
    {
        isOrbitCameraAvailable = available;
    }

    private void InitOrbitCamera()
    {
        CollectOrbitPoints();
    }

    private void CollectOrbitPoints()
    {
        GameObject goOP = GameObject.Find("OrbitPoints");

        if (goOP != null)
        {
            CameraOrbitPoint OP;
            OP = goOP.GetComponent<CameraOrbitPoint>();

            for (int i = 0; i < OP.m_Targets.Length; i++)
            {
                orbitPoints.Add(OP.m_Targets[i].GetComponent<CameraOrbitPoint>());
            }
        }

        if (orbitPoints.Count > 0)
        {
            // Set first point as current orbit point
            currentOrbitPointNr = 0;
            currentOrbitPoint = (CameraOrbitPoint)orbitPoints[currentOrbitPointNr];
            orbitRadius = currentOrbitRadius = currentOrbitPoint.m_fRadius;
            currentOrbitHeight = currentOrbitPoint.m_fHeight;
            currentOrbitAngle = currentOrbitPoint.m_fEnterAngle;
        }
    }

    /// <summary>
    /// Snaps the rig to the orbit position instead of easing there. The offset is the point's
    /// forward × radius, turned by the orbit angle around world up, plus height. For example,
    /// forward (0,0,1), radius 20, angle 90 and height 2 give (20,2,0).
    /// </summary>
    public void ForceOrbitPosition()
    {
        if (currentOrbitPoint == null)
        {
            Debug.LogError("currentOrbitPoint == null");
            return;
        }

        m_qTemp = Quaternion.AngleAxis(currentOrbitAngle, Vector3.up);
        m_vTemp = currentOrbitPoint.transform.forward * currentOrbitRadius;
        m_vTemp = m_qTemp * m_vTemp;
        m_vTemp.y += currentOrbitHeight;
        m_vCOP = GetCurrentOrbitPointPos() + m_vTemp;
        transform.position = m_vCOP;
        cameraTf.LookAt(GetCurrentOrbitPointPos());
        m_fFOV = currentOrbitPoint.m_fInitialFOV;
    }

    /// <summary>
    /// Transition states take over the whole frame and return early. Only idle applies touch-pad
    /// input, angle limits and orbit easing.
    /// </summary>
    private void UpdateOrbitViewMode()
    {
        // Safty check
        if (currentOrbitPoint == null)
        {
            // Orbital mode does nothing when CollectOrbitPoints found no point.
            return;
        }

        // The frame time is capped at 0.04, which also bounds the angle, height and zoom steps,
        // since those read m_fFrameTime.
        m_fFrameTime = Time.deltaTime;
        // Prevents camera flicker on some frame rates
        if (m_fFrameTime > 0.04f)
            m_fFrameTime = 0.04f;

        // PreTransition state
        if (m_iOrbitState == OS_PRE_TRANSITION)
        {
            UpdateOrbitPreTransition(m_fFrameTime);
            return;
        }

        // Transition state
        if (m_iOrbitState == OS_TRANSITION)
        {
            UpdateOrbitTransition(m_fFrameTime);
            return;
        }

        // Orbit movement
        if (!isInputDisabled)
            if (touchPad.IsActive())
            {
                // Horizontal swipe turns the orbit, and vertical swipe moves the height the
                // opposite way.
                ChangeOrbitAngle(touchPad.GetAxis().x);
                ChangeHeight(-touchPad.GetAxis().y);
            }

        // Check if we need to lock our angle values
        if (currentOrbitPoint.m_bAngleLimit)
        {
            // Limits are applied after input, so a limited point can never be left outside its
            // limit range.
            if (currentOrbitAngle < currentOrbitPoint.m_fAngleLimit1) currentOrbitAngle = currentOrbitPoint.m_fAngleLimit1;
            if (currentOrbitAngle > currentOrbitPoint.m_fAngleLimit2) currentOrbitAngle = currentOrbitPoint.m_fAngleLimit2;
        }

        m_qTemp = Quaternion.AngleAxis(currentOrbitAngle, Vector3.up);
        m_vTemp = currentOrbitPoint.transform.forward * currentOrbitRadius;
        m_vTemp = m_qTemp * m_vTemp;
        m_vTemp.y += currentOrbitHeight;
        m_vCOP = GetCurrentOrbitPointPos() + m_vTemp;

        // Moves only part of the way each frame, through the controller, so collisions can hold
        // the camera short of the target.
        m_vTemp = (m_vCOP - transform.position) * m_fFrameTime * m_fOrbitCamSpeed;

        scrCC.Move(m_vTemp);
        cameraTf.LookAt(GetCurrentOrbitPointPos());
        mainCamera.camera.fieldOfView = m_fFOV;
    }

    /// <summary>
    /// Circles the previous orbit point at 70 degrees per second in m_fRotationDir until the rig's
    /// flat direction from that point lines up with the exit or enter offset. A dot of 0.99 is
    /// roughly 8 degrees.
    /// </summary>
    void UpdateOrbitPreTransition(float fTime)
    {
        m_vTemp = transform.position - m_PreviousOP.transform.position;
        m_vTemp.y = 0;

        float dot = Vector3.Dot(m_vTemp.normalized, m_vTarget.normalized);

        if (dot < 0.99f)
        {
            currentOrbitAngle += fTime * 70 * m_fRotationDir;
        }
        else
        {
            SetOrbitState(OS_TRANSITION, m_bTransitionForward);
        }

        m_qTemp = Quaternion.AngleAxis(currentOrbitAngle, Vector3.up);
        m_vTemp = m_PreviousOP.transform.forward * currentOrbitRadius;
        m_vTemp = m_qTemp * m_vTemp;
        // Height is set, not added, so while circling the camera sits at that absolute offset
        // above the previous point's position.
        m_vTemp.y = currentOrbitHeight;
        m_vCOP = m_PreviousOP.transform.position + m_vTemp;
        m_vTemp = (m_vCOP - transform.position) * fTime * m_fOrbitCamSpeed;

        scrCC.Move(m_vTemp);
        cameraTf.LookAt(m_PreviousOP.transform.position);

        // Any FOV narrowed by zooming is restored at 30 degrees per second until it reaches the
        // default.
        if (m_fFOV < m_fDefaultFOV)
        {
            m_fFOV += 30 * Time.deltaTime;
            mainCamera.camera.fieldOfView = m_fFOV;
        }
    }

    /// <summary>
    /// The timer goes from 0 to 1 in capped frame-time seconds, so at least 25 frames. Position
    /// target and look target both lerp from the previous point to the new one.
    /// </summary>
    void UpdateOrbitTransition(float fTime)
    {
        m_fTransitionTimer += fTime;

        // On completion, the orbit angle, radius and height are taken from the new point. The exit
        // angle is used when moving backward, so the camera arrives on the side it approached
        // from.
        if (m_fTransitionTimer > 1)
        {
            m_fTransitionTimer = 1;

            if (m_bTransitionForward)
                currentOrbitAngle = currentOrbitPoint.m_fEnterAngle;
            else
                currentOrbitAngle = currentOrbitPoint.m_fExitAngle;

            currentOrbitRadius = orbitRadius = currentOrbitPoint.m_fRadius;
            currentOrbitHeight = currentOrbitPoint.m_fHeight;
            SetOrbitState(OS_IDLE, true);
        }
        // Lerps from the world position at transition start to the enter or exit point; the
        // controller then eases toward that moving target.
        m_vCOP = m_vTarget * m_fTransitionTimer + (1 - m_fTransitionTimer) * m_vCurrent;
        m_vTemp = (m_vCOP - transform.position) * fTime * m_fOrbitCamSpeed;

        scrCC.Move(m_vTemp);
        m_vTemp = currentOrbitPoint.transform.position * m_fTransitionTimer + (1 - m_fTransitionTimer) * m_PreviousOP.transform.position;
        cameraTf.LookAt(m_vTemp);

        if (m_fFOV < m_fDefaultFOV)
        {
            m_fFOV += 30 * Time.deltaTime;
            mainCamera.camera.fieldOfView = m_fFOV;
        }
    }

    /// <summary>
    /// Wraps by snapping to just inside the range instead of taking the remainder. For example,
    /// -0.5 becomes 359.9 and 360.2 becomes 0.1.
    /// </summary>
    public void ChangeOrbitAngle(float fDir)
    {
        currentOrbitAngle += m_fFrameTime * m_fOrbitSpeed * fDir;

        if (currentOrbitAngle < 0)
        {
            currentOrbitAngle = 359.9f;
        }
        else if (currentOrbitAngle > 360)
        {
            currentOrbitAngle = 0.1f;
        }
    }

    public void ChangeHeight(float fDir)
    {
        // Stays within the point's height range; it reads currentOrbitPoint without a null check,
        // so it needs a collected point.
        currentOrbitHeight += fDir * m_fFrameTime * m_fHeightSpeed;

        if (currentOrbitHeight < currentOrbitPoint.m_fHeightMin)
        {
            currentOrbitHeight = currentOrbitPoint.m_fHeightMin;
        }
        else if (currentOrbitHeight > currentOrbitPoint.m_fHeightMax)
        {
            currentOrbitHeight = currentOrbitPoint.m_fHeightMax;
        }
    }

    /// <summary>
    /// Positive input widens the orbit, but first restores any narrowed FOV. Negative input shrinks
    /// the orbit down to the point's radius, then narrows the FOV at 15 degrees per second instead.
    /// </summary>
    public void ChangeOrbitRadius(float fDir)
    {
        if (fDir > 0)
        {
            if (m_fFOV >= m_fDefaultFOV)
                currentOrbitRadius += m_fFrameTime * m_fZoomSpeed * fDir;
            else // restore fov first
                m_fFOV += 15 * Time.deltaTime;
        }
        else
        {
            if (currentOrbitRadius <= orbitRadius)
                m_fFOV -= 15 * Time.deltaTime;
            else
                currentOrbitRadius += m_fFrameTime * m_fZoomSpeed * fDir;
        }
        // The final radius always lies between the point's own radius and its m_fMaxOrbit.
        if (currentOrbitRadius > currentOrbitPoint.m_fMaxOrbit)
        {
            currentOrbitRadius = currentOrbitPoint.m_fMaxOrbit;
        }
        else if (currentOrbitRadius < orbitRadius)
        {
            currentOrbitRadius = orbitRadius;
        }

        
        // FOV is floored at 20 degrees; it is only pushed back to the camera on the next orbital
        // Update.
        if (m_fFOV < 20)
            m_fFOV = 20;
    }

    public int GetCurrentOrbitPointID()
    {
        return currentOrbitPointNr;
    }

    public int GetOrbitPointsCount()
    {
        return orbitPoints.Count;
    }

    /// <summary>
    /// Requests are ignored while a transition runs. The index wraps from 0 to the last point, and
    /// the move is marked backward so it uses enter and exit points in reverse.
    /// </summary>
    public void PreviousOrbitPoint()
    {
        if (m_iOrbitState != OS_IDLE) return;

        // Move previous orbit point
        currentOrbitPointNr--;
        if (currentOrbitPointNr < 0)
        {
            currentOrbitPointNr = orbitPoints.Count - 1;
        }

        // The old point must be kept, because pre-transition circles it before leaving.
        m_PreviousOP = currentOrbitPoint;
        currentOrbitPoint = (CameraOrbitPoint)orbitPoints[currentOrbitPointNr];
        SetOrbitState(OS_PRE_TRANSITION, false);
    }

    public void NextOrbitPoint()
    {
        if (m_iOrbitState != OS_IDLE) return;
        
        // Move to next orbit point
        currentOrbitPointNr++;
        // Wraps from the last point to the first.
        if (currentOrbitPointNr >= orbitPoints.Count)
        {
            currentOrbitPointNr = 0;
        }
        m_PreviousOP = currentOrbitPoint;
        currentOrbitPoint = (CameraOrbitPoint)orbitPoints[currentOrbitPointNr];

        SetOrbitState(OS_PRE_TRANSITION, true);
    }

    Vector3 GetCurrentOrbitPointPos()
    {
        return currentOrbitPoint.gameObject.transform.position;
    }

    /// <summary>
    /// Entering pre-transition also picks the turn direction and may jump straight to transition,
    /// and entering transition captures the lerp start and resets the timer.
    /// </summary>
    void SetOrbitState(int iState, bool bGoingForward)
    {
        m_iOrbitState = iState;
        m_bTransitionForward = bGoingForward;

        if (iState == OS_PRE_TRANSITION)
        {
            m_vCurrent = transform.position - m_PreviousOP.transform.position;
            m_vCurrent.y = 0;

            // Crossing the flat offset with up gives the way a decreasing orbit angle moves the
            // camera. If the target lies on that side, the rotation direction becomes -1.
            m_vTemp = Vector3.Cross(m_vCurrent.normalized, Vector3.up);

            if (m_bTransitionForward)
            {
                m_vTarget = m_PreviousOP.GetExitPoint() - m_PreviousOP.transform.position;
            }
            else
            {
                m_vTarget = m_PreviousOP.GetEnterPoint() - m_PreviousOP.transform.position;
            }
            m_vTarget.y = 0;

            if (Vector3.Dot(m_vTemp.normalized, m_vTarget.normalized) > 0)
                m_fRotationDir = -1;
            else
                m_fRotationDir = 1;

            // On an angle-limited point, if turning that way would cross the limit before reaching
            // the exit or enter angle, the camera turns the other way round.
            if (m_PreviousOP.m_bAngleLimit)
            {
                if (m_PreviousOP.WillCrossAngleLimit(
                    currentOrbitAngle,
                    m_fRotationDir,
                    m_bTransitionForward ? m_PreviousOP.m_fExitAngle : m_PreviousOP.m_fEnterAngle))
                {
                    m_fRotationDir *= -1;
                }
            }

            // angular distance check
            m_vTemp = transform.position - m_PreviousOP.transform.position;
            // If the camera is already within about 11 degrees of the target offset, circling is
            // skipped and the method recurses once into transition.
            float dot = Vector3.Dot(m_vTemp.normalized, m_vTarget.normalized);
            if (dot > 0.98f)
            {
                SetOrbitState(OS_TRANSITION, m_bTransitionForward);
            }
        }
        else if (iState == OS_TRANSITION)
        {
            // Going forward the new point is entered at its enter point, and going backward at its
            // exit point.
            if (m_bTransitionForward)
                m_vTarget = currentOrbitPoint.GetEnterPoint();
            else
                m_vTarget = currentOrbitPoint.GetExitPoint();

            // Stores the world position here, replacing the flat offset, as the lerp origin used
            // by UpdateOrbitTransition.
            m_vCurrent = transform.position;
            m_fTransitionTimer = 0;
        }
    }

    /// <summary>
    /// Shrinks the orbit radius by 20 units per second while anything overlaps a 1.5 sphere at the
    /// rig, never below 10. It grows back toward the point's radius when nothing is within 1 unit.
    /// </summary>
    void CheckOrbitCollisions()
    {
        if (Physics.CheckSphere(transform.position, 1.5f))
        {
            currentOrbitRadius -= Time.deltaTime * 20;
            if (currentOrbitRadius <= 10)
                currentOrbitRadius = 10;
        }

        if (!Physics.CheckSphere(transform.position, 1f))
        {
            if (currentOrbitRadius < orbitRadius)
                currentOrbitRadius += Time.deltaTime * 20;
        }
    }
}
