/*
 * Moves a target transform around a focus point from mouse, keyboard and touch input. Each frame,
 * Update skips all camera input while a gizmo is dragged or canHandleInput is false; otherwise it
 * runs mouse orbit and then the handlers for the current device type. Orbit, pan and zoom either
 * apply one step at once (Standard mode) or start a coroutine that repeats a shrinking step every
 * frame. All these coroutines share one handle, so starting one stops the previous one. Every
 * change to the target raises EvtTargetTransformValuesChanged with a TransformData built from the
 * target. The focus point is refreshed before each orbit check, and pan, zoom and acceleration
 * scale by camera estimates taken at that point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RTG;
using Dravinor.Data;
using System;
using Dravinor;
using UnityVolumeRendering;
using Unity.Mathematics;

/// Camera movement script that is used currently.
/// Provides support for orbitting, panning, and zooming.
public class CameraMovement : MonoBehaviour
{
    #region
    /// <summary>
    /// Indexes _moveDirFlags, so each value from 0 to 5 owns one slot.
    /// </summary>
    private enum MoveDirection
    {
        Left = 0,
        Right,
        Up,
        Down,
        Forward,
        Backwards
    }
    #endregion
    [SerializeField]
    private CameraOrbitSettings _orbitSettings = new CameraOrbitSettings();

    /// <summary>
    /// Sized from the enum's value count (6), so a new direction gets a slot without editing this
    /// line.
    /// </summary>
    private readonly bool[] _moveDirFlags = new bool[Enum.GetValues(typeof(MoveDirection)).Length];

    [SerializeField]
    private CameraHotkeys _hotkeys = new CameraHotkeys();

    [SerializeField]
    private float touchClalibrationValue = 0.1f;

    public GameObject[] CropPlaneGOarray;
    public bool InitializedCropPlaneGOArray;
    public GameObject volren;
    public bool canOrbit; // tells if slices are done loading and adding to the list; cam shouldn't be allowed to orbit while slices are being added

    /// <summary>
    /// Starts false, so Update ignores all camera input until SetCanHandleInput(true) is called.
    /// </summary>
    private bool canHandleInput;

    /// <summary>
    /// Vector2.zero here means no baseline yet, so HandleTouchInput takes the first two-finger
    /// frame's midpoint as the starting point.
    /// </summary>
    private Vector2 _prevMidPointPosition = Vector2.zero;

    /// <summary>
    /// Recomputed as the target's distance to focusPoint each time
    /// FindRotationPointAndSetFocusOffset runs.
    /// </summary>
    private float _focusPointOffset = 5f; // As the camera moves outside of the currently transformed, focused object, keep track of distance from this object via a float

    /// <summary>
    /// Starts with an empty delegate, so it can be raised with no null check even when nothing has
    /// subscribed.
    /// </summary>
    public event Action<TransformData> EvtTargetTransformValuesChanged = delegate { };

    private Vector3 previousPosition;

    [SerializeField]
    private Camera _targetCamera;
    public Camera TargetCamera
    {
        get
        {
            return _targetCamera;
        }
    }
    public CameraOrbitSettings OrbitSettings
    {
        get
        {
            return _orbitSettings;
        }
    }
    public CameraHotkeys Hotkeys
    {
        get
        {
            return _hotkeys;
        }
    }
    public CameraMoveSettings MoveSettings
    {
        get
        {
            return _moveSettings;
        }
    }
    public CameraPanSettings PanSettings
    {
        get
        {
            return _panSettings;
        }
    }
    public CameraZoomSettings ZoomSettings
    {
        get
        {
            return _zoomSettings;
        }
    }
    /// <summary>
    /// These read the flags that HandleMouseAndKeyboardInput writes each frame; on frames where
    /// that method doesn't run, such as on touch devices, they keep their last values.
    /// </summary>
    public bool IsMovingForward
    {
        get
        {
            return _moveDirFlags[(int)MoveDirection.Forward];
        }
    }
    public bool IsMovingBackwards
    {
        get
        {
            return _moveDirFlags[(int)MoveDirection.Backwards];
        }
    }
    public bool IsMovingLeft
    {
        get
        {
            return _moveDirFlags[(int)MoveDirection.Left];
        }
    }
    public bool IsMovingRight
    {
        get
        {
            return _moveDirFlags[(int)MoveDirection.Right];
        }
    }
    public bool IsMovingUp
    {
        get
        {
            return _moveDirFlags[(int)MoveDirection.Up];
        }
    }
    public bool IsMovingDown
    {
        get
        {
            return _moveDirFlags[(int)MoveDirection.Down];
        }
    }

    [SerializeField]
    private RTG.CameraMoveSettings _moveSettings = new CameraMoveSettings();

    [SerializeField]
    private CameraPanSettings _panSettings = new CameraPanSettings();

    [SerializeField]
    private CameraZoomSettings _zoomSettings = new CameraZoomSettings();

    [SerializeField]
    private Transform _targetTransform;
    /// <summary>
    /// Finger spread from the last two-touch frame; 0 means no baseline and is restored whenever
    /// fewer than two touches are down.
    /// </summary>
    private float _prevZoomMagnitude;
    RTG.CameraControlMode cameraControlMode;
    /// <summary>
    /// Handle to the running smooth orbit, pan or zoom coroutine; every start is preceded by
    /// StopCamTransform, so at most one runs at a time.
    /// </summary>
    IEnumerator _genricCamTransformCrtn = null;

    public GameObject rotationPointGO;

    /// <summary>
    /// Extra move speed that builds up while movement keys are held and drops to 0 on the first
    /// idle frame.
    /// </summary>
    private float _currentAcceleration;

    // Using point P as the center of orbit for the camera, init POSITION at a distance
    Vector3 focusPoint;

    public bool MenuStopOrbit;
    // Start is called before the first frame update
    void Start()
    {
        // Orbit and CalculateOrbitRotation read CurrentMode from this component on every call, so
        // it must be found here before input is handled.
        cameraControlMode = GameObject.Find("CameraControlMode").GetComponent<CameraControlMode>();
        focusPoint = Vector3.zero;
        canOrbit = true;
        MenuStopOrbit = false;
    }

    /// <summary>
    /// Spawns a cross-section plane for each volume object and attaches every cross-section plane
    /// to the MainCam object. It then stores the planes in CropPlaneGOarray and deactivates them.
    /// InitializedCropPlaneGOArray is false while this runs and true afterwards, so readers can
    /// tell when the array is ready.
    /// </summary>
    public void InitializeCameraCropPlane()
    {
        InitializedCropPlaneGOArray = false;
        int numCounter = 0;
        foreach (VolumeRenderedObject volumeObject in FindObjectsOfType<VolumeRenderedObject>())
        {
            VolumeObjectFactory.SpawnCrossSectionPlane(volumeObject);
            numCounter++;
        }
        foreach (CrossSectionPlane crossItem in FindObjectsOfType<CrossSectionPlane>())
        {

            // Parenting with zero local position and unit scale makes each plane move and turn
            // with the camera, flipped 180 degrees about X.
            crossItem.transform.parent = GameObject.Find("MainCam").transform;
            crossItem.transform.localPosition = new Vector3(0, 0, 0);
            Quaternion rotation = Quaternion.Euler(-180, 0, 0);

            crossItem.transform.localRotation = rotation;
            crossItem.transform.localScale = new Vector3(1, 1, 1);

        }
        // The array length is the number of volumes found above.
        CropPlaneGOarray = new GameObject[numCounter];
        int tempCounter = 0;
        foreach (CrossSectionPlane crossItem in FindObjectsOfType<CrossSectionPlane>())
        {
            CropPlaneGOarray[tempCounter] = crossItem.transform.gameObject;

            tempCounter++;

            // Planes are stored deactivated; FindObjectsOfType skips inactive objects, so this
            // loop must run after the parenting loop.
            crossItem.transform.gameObject.SetActive(false);
        }

        InitializedCropPlaneGOArray = true;
    }

    /// <summary>
    /// If the mouse moved and the orbit hotkey is held, turns the deltas into degrees and either
    /// orbits now or starts a smooth orbit.
    /// </summary>
    private void HandleOrbit()
    {

        // Runs before the movement check, so focusPoint is current even on frames with no orbit;
        // the pan and zoom code later in the same Update reads it.
        FindRotationPointAndSetFocusOffset();

        float deviceAxisX = RTInput.MouseAxisX(); // Rotation around the X-Axis
        float deviceAxisY = RTInput.MouseAxisY(); // Rotation around the Y-Axis

        if (deviceAxisX != 0f || deviceAxisY != 0f)
        {
            if (_orbitSettings.IsOrbitEnabled && Hotkeys.Orbit.IsActive())
            {
                /////     HERE ARE THE TWO MODES FOR HANDLING ORBITING MOTIONS
                if (_orbitSettings.OrbitMode == CameraOrbitSettings.Mode.Standard)  // Standard (non-smooth) motion
                {
                    Vector2 clampedRotation = CalculateOrbitRotation(deviceAxisX, deviceAxisY);
                    Orbit(clampedRotation.x, clampedRotation.y);
                }
                else
                {
                    StopCamTransform();
                    // The enumerator is stored as it is started, so the next StopCamTransform can
                    // stop this orbit.
                    StartCoroutine(_genricCamTransformCrtn = DoSmoothOrbit(deviceAxisX, deviceAxisY));
                }
            }
        }
    }
    /// <summary>
    /// Uses rotationPointGO as the orbit centre when it is set, else the object named
    /// VolrenderParent0, and stores the target's current distance to that centre.
    /// </summary>
    private void FindRotationPointAndSetFocusOffset()
    {
        if (rotationPointGO != null)
        {
            focusPoint = rotationPointGO.transform.position;
            _focusPointOffset = (focusPoint - _targetTransform.position).magnitude;
        }
        else // if there is no rotation point, orbit around the volume parent
        {
            // GameObject.Find returns null when no active object has this name, and the .transform
            // access then throws.
            focusPoint = GameObject.Find("VolrenderParent0").transform.position;
            _focusPointOffset = (focusPoint - _targetTransform.position).magnitude;
        }
    }

    private void HandleTouchOrbit()
    {
        // Only conditional if there is 1 touch input

        // not sure if this is technically right, but the logic is that only one finger
        // should be able to orbit, whereas more can zoom.
        // this is important because it wouldn't orbit and zoom at the same time.
        if (Input.touchCount != 1)
            return;

        FindRotationPointAndSetFocusOffset();

        // Only finger 0's movement this frame is used, scaled by the touch calibration value.
        Vector2 cachedTouchSwipe = (RTInput.TouchDelta(0)) * touchClalibrationValue;

        if (cachedTouchSwipe != Vector2.zero && _orbitSettings.IsOrbitEnabled)
        {
            if (_orbitSettings.OrbitMode == CameraOrbitSettings.Mode.Standard)
            {
                Vector2 clampedRotation = CalculateOrbitRotation(cachedTouchSwipe.x, cachedTouchSwipe.y);
                Orbit(clampedRotation.x, clampedRotation.y);
            }
            else
            {
                StopCamTransform();
                StartCoroutine(_genricCamTransformCrtn = DoSmoothOrbit(cachedTouchSwipe.x, cachedTouchSwipe.y));
            }
        }
    }
    /// <summary>
    /// Answers no while any gizmo is being dragged, which is the same condition Update uses to skip
    /// camera input.
    /// </summary>
    void OnCanCameraProcessInput(YesNoAnswer answer)
    {
        if (RTGizmosEngine.Get.DraggedGizmo != null)
        {
            answer.No();
        }
        else
        {
            answer.Yes();
        }
    }
    void Update()
    {
        // A dragged gizmo or a false canHandleInput blocks camera input for the frame, but the
        // menu-click check below still runs.
        if (RTGizmosEngine.Get.DraggedGizmo == null && canHandleInput)
        {
            // Mouse orbit runs for every device type; the branches below add the device-specific
            // orbit, move, pan and zoom.
            HandleOrbit();
            if (RTInputDevice.Get.DeviceType == InputDeviceType.DesktopKeyboardAndMouse)
            {
                HandleMouseAndKeyboardInput();
            }
            else if (RTInputDevice.Get.DeviceType == InputDeviceType.Touch)
            {
                HandleTouchOrbit();
                HandleTouchInput();
            }
        }

        //if left click is down, determine if the click was within any of the areas of the top or side menus
        //if it was, don't stop orbiting, otherwise, stop orbiting
        if (Input.GetMouseButtonDown(0)) //on left click
        {
            // The left strip is the leftmost 1/5.5 of the screen and the right strip the rightmost
            // 1/5; on a 1100-pixel-wide screen they cover 0–200 and 880–1100.
            Rect leftSideRect = new Rect(0f, 0f, Screen.width / 5.5f, Screen.height);
            Rect rightSideRect = new Rect(Screen.width-(Screen.width/5f), 0f, Screen.width / 5f, Screen.height);

            if (leftSideRect.Contains(Input.mousePosition) || rightSideRect.Contains(Input.mousePosition))
            {
                // Set only on the frame the button goes down, so the flag keeps its value until
                // the next left click.
                MenuStopOrbit = true;
            }
            else
            {
                MenuStopOrbit = false;
            }
        }
    }

    /// <summary>
    /// Clears the handle after stopping, so a second call does nothing.
    /// </summary>
    private void StopCamTransform()
    {
        if (_genricCamTransformCrtn != null)
        {
            StopCoroutine(_genricCamTransformCrtn);
            _genricCamTransformCrtn = null;
        }
    }

    /// <summary>
    /// Applies the full rotation on the first frame, then lerps it toward zero by SmoothValue times
    /// deltaTime every frame until its squared length is about zero. For example, SmoothValue 10 at
    /// 60 fps keeps about 83% of the amount each frame.
    /// </summary>
    private IEnumerator DoSmoothOrbit(float deviceAxisX, float deviceAxisY)
    {
        Vector2 rotationAmount = CalculateOrbitRotation(deviceAxisX, deviceAxisY);
        while (true)
        {
            Orbit(rotationAmount.x, rotationAmount.y);
            rotationAmount = Vector2.Lerp(rotationAmount, Vector2.zero, _orbitSettings.SmoothValue * Time.deltaTime);
            if (Mathf.Approximately(rotationAmount.sqrMagnitude, 0f))
                break;
            yield return null;
        }
    }
    /// <summary>
    /// In RelativeAxis mode it yaws about world up, pitches about the target's right, then re-aims.
    /// In SpaceSim mode it aims first, then yaws about the camera's own up, so yaw follows the
    /// camera's tilt. In any other mode only the event is raised.
    /// </summary>
    private void Orbit(float degreesLocalX, float degreesWorldY)
    {
        if (cameraControlMode.CurrentMode == CameraControlMode.ControlMode.RelativeAxis)
        {
            _targetTransform.RotateAround(focusPoint, Vector3.up, degreesWorldY);
            _targetTransform.RotateAround(focusPoint, _targetTransform.right, degreesLocalX);
            // Re-aiming after both rotations keeps the target facing the focus point.
            _targetTransform.LookAt(focusPoint, _targetTransform.up);
        }
        else if (cameraControlMode.CurrentMode == CameraControlMode.ControlMode.SpaceSim)
        {
            _targetTransform.LookAt(focusPoint, _targetTransform.up);
            _targetTransform.RotateAround(focusPoint, _targetCamera.transform.up, degreesWorldY);
            _targetTransform.RotateAround(focusPoint, _targetTransform.right, degreesLocalX);
        }

        EvtTargetTransformValuesChanged(new TransformData(_targetTransform));
    }
    /// <summary>
    /// Vertical motion becomes pitch (x) and horizontal motion becomes yaw (y), each multiplied by
    /// OrbitSensitivity and optionally inverted; sensitivity 2 and axisY 3 give a pitch of -6.
    /// </summary>
    private Vector2 CalculateOrbitRotation(float deviceAxisX, float deviceAxisY)
    {
        Vector2 rotationAmount = Vector2.zero;
        rotationAmount.x = -deviceAxisY * _orbitSettings.OrbitSensitivity;
        if (_orbitSettings.InvertY)
        {
            rotationAmount.x *= -1.0f;
        }
        rotationAmount.y = deviceAxisX * _orbitSettings.OrbitSensitivity;
        if (cameraControlMode.CurrentMode == CameraControlMode.ControlMode.RelativeAxis)
        {
            // Yaw is scaled by how upright the camera is: 1 when level, 0.5 at a 60° tilt, 0 when
            // looking straight up or down, and negative when upside down.
            float dot = Vector3.Dot(_targetCamera.transform.up, Vector3.up);
            rotationAmount.y *= dot;
        }
        if (_orbitSettings.InvertX)
        {
            rotationAmount.y *= -1.0f;
        }
        return rotationAmount;
    }
    public float GetOrbitSensitivity()
    {
        return _orbitSettings.OrbitSensitivity;
    }
    public float GetZoomSensitivity()
    {
        return _zoomSettings.GetZoomSensitivity(TargetCamera);
    }
    public float GetPanSensitivity()
    {
        return _panSettings.GetPanSensitivity(TargetCamera);
    }
    /// <summary>
    /// Writes only the sensitivity of the orbit mode active now; the other mode's value is
    /// unchanged.
    /// </summary>
    public void SetOrbitSensitivity(float sensitivityValue)
    {
        if (_orbitSettings.OrbitMode == CameraOrbitSettings.Mode.Standard)
        {
            _orbitSettings.StandardOrbitSensitivity = sensitivityValue;
        }
        else
        {
            _orbitSettings.SmoothOrbitSensitivity = sensitivityValue;
        }
    }
    public void SetZoomSensitivity(float zoomSensitivity)
    {
        _zoomSettings.SetZoomSensitivity(TargetCamera, zoomSensitivity);
    }
    public void SetPanSensitivity(float zoomSensitivity)
    {
        _panSettings.SetPanSensitivity(TargetCamera, zoomSensitivity);
    }
    public void SetZoomSettings(CameraZoomSettings cameraZoomSettings)
    {
        _zoomSettings = cameraZoomSettings;
    }
    public void SetPanSettings(CameraPanSettings cameraPanSettings)
    {
        _panSettings = cameraPanSettings;
    }
    /// <summary>
    /// Replaces the settings object as a whole; a running smooth orbit reads SmoothValue from the
    /// field each frame, so it picks up the new object.
    /// </summary>
    public void SetOrbitSettings(CameraOrbitSettings cameraOrbitSettings)
    {
        _orbitSettings = cameraOrbitSettings;
    }
    public void SetHotkeys(CameraHotkeys hotkeys)
    {
        _hotkeys = hotkeys;
    }
    public void SetTargetCamera(in Camera targetCamera)
    {
        _targetCamera = targetCamera;
    }
    public void SetTargetTransform(in Transform transform)
    {
        _targetTransform = transform;
    }
    public bool GetCanHandleInput()
    {
        return canHandleInput;
    }
    /// <summary>
    /// Until this is called with true, Update handles no camera input.
    /// </summary>
    public void SetCanHandleInput(bool canHandleInput)
    {
        this.canHandleInput = canHandleInput;
    }
    /// <summary>
    /// Handles keyboard movement, mouse pan and scroll-wheel zoom for one frame.
    /// </summary>
    private void HandleMouseAndKeyboardInput()
    {
        // For example, MoveSpeed 5 plus an acceleration of 1 at deltaTime 0.02 moves 0.12 units
        // this frame.
        float desiredMoveAmount = (_moveSettings.MoveSpeed + _currentAcceleration) * Time.deltaTime;

        Vector3 moveAmount = Vector3.zero;
        _moveDirFlags[(int)MoveDirection.Forward] = Hotkeys.MoveForward.IsActive();
        // When opposing keys are both held, forward, left and up win, because the opposite flag
        // requires the first one to be false.
        _moveDirFlags[(int)MoveDirection.Backwards] = !IsMovingForward && Hotkeys.MoveBack.IsActive();
        _moveDirFlags[(int)MoveDirection.Left] = Hotkeys.StrafeLeft.IsActive();
        _moveDirFlags[(int)MoveDirection.Right] = !IsMovingLeft && Hotkeys.StrafeRight.IsActive();
        _moveDirFlags[(int)MoveDirection.Up] = Hotkeys.MoveUp.IsActive();
        _moveDirFlags[(int)MoveDirection.Down] = !IsMovingUp && Hotkeys.MoveDown.IsActive();
        bool isZooming = false;
        // Forward and back dolly through Zoom rather than moveAmount, so they also get Zoom's
        // orthographic clamp and raise its event.
        if (IsMovingForward) // Moving forward(zooming in).
        {
            Zoom(desiredMoveAmount);
            isZooming = true;
        }
        else if (IsMovingBackwards) // Moving back(zooming out).
        {
            Zoom(-desiredMoveAmount);
            isZooming = true;
        }

        if (IsMovingLeft) // Moving Left
        {
            moveAmount -= _targetTransform.right * desiredMoveAmount;
        }
        else if (IsMovingRight) // Moving Right
        {
            moveAmount += _targetTransform.right * desiredMoveAmount;
        }

        if (IsMovingUp)
        {
            moveAmount += _targetTransform.up * desiredMoveAmount;
        }
        else if (IsMovingDown)
        {
            moveAmount -= _targetTransform.up * desiredMoveAmount;
        }

        // Zoom already raised the event for forward and back, so this raise covers strafe and
        // vertical movement.
        bool hasMoved = moveAmount.sqrMagnitude != 0f;
        if (hasMoved)
        {
            _targetTransform.position += moveAmount;

            EvtTargetTransformValuesChanged(new TransformData(_targetTransform));
        }

        if (hasMoved || isZooming)
        {
            // Grows on each moving frame by AccelerationRate times the absolute zoom-factor
            // estimate at the focus point times deltaTime; this code sets no upper limit.
            float unboundedAccel = MoveSettings.AccelerationRate *
                (Mathf.Abs(CameraEx.EstimateZoomFactor(_targetCamera, focusPoint))) *
                Time.deltaTime;
            _currentAcceleration += unboundedAccel;
        }
        else
        {
            _currentAcceleration = 0f;
        }

        // Reads the same mouse deltas as HandleOrbit, so if the orbit and pan hotkeys are both
        // active in one frame, both are applied.
        float deviceAxisX = RTInput.MouseAxisX();
        float deviceAxisY = RTInput.MouseAxisY();
        if (deviceAxisX != 0f || deviceAxisY != 0f)
        {
            if (_panSettings.IsPanningEnabled && Hotkeys.Pan.IsActive())
            {
                if (_panSettings.PanMode == CameraPanSettings.Mode.Standard)
                {
                    Pan(CalculatePanAmount(deviceAxisX, deviceAxisY));
                }
                else
                {
                    StopCamTransform();
                    StartCoroutine(_genricCamTransformCrtn = DoSmoothPan(deviceAxisX, deviceAxisY));
                }
            }
        }

        float deviceScroll = RTInput.MouseScroll();
        if (deviceScroll != 0f && _zoomSettings.IsZoomEnabled)
        {
            // 2 modes for handling zooming motions
            if (_zoomSettings.ZoomMode == CameraZoomSettings.Mode.Standard)
            {
                Zoom(CalculateScrollZoomAmount(deviceScroll));
            }
            else
            {
                StopCamTransform();
                StartCoroutine(_genricCamTransformCrtn = DoSmoothZoom(deviceScroll));
            }
        }
    }
    /// <summary>
    /// A positive amount moves the target along its forward vector, toward what it faces.
    /// </summary>
    private void Zoom(float zoomAmount)
    {
        _targetTransform.position += _targetTransform.forward * zoomAmount;

        // Prevent ortho camera clipping issue -> when the camera gets too close,
        // you can't scroll the wheel in any direction to fix the position.
        if (TargetCamera.orthographic)
        {
            // dot is how far the focus point lies ahead of the camera; if a step carries an
            // orthographic camera past it, dot goes negative and the camera is put back 0.001
            // units before it.
            float dot = Vector3.Dot(focusPoint - _targetTransform.position, _targetTransform.forward);
            if (dot < 0.01f)
            {
                _targetTransform.position = focusPoint - (_targetTransform.forward * 0.001f);
            }
        }
        EvtTargetTransformValuesChanged(new TransformData(_targetTransform));
    }
    /// <summary>
    /// Shifts the target within its own right/up plane without changing its orientation.
    /// </summary>
    private void Pan(Vector2 panAmount)
    {
        _targetTransform.position += _targetTransform.right * panAmount.x;
        _targetTransform.position += _targetTransform.up * panAmount.y;
        EvtTargetTransformValuesChanged(new TransformData(_targetTransform));
    }
    /// <summary>
    /// Both axes are negated, optionally inverted, then scaled by the absolute spherical
    /// zoom-factor estimate; axisX 2, sensitivity 0.5 and factor 4 give x = -4.
    /// </summary>
    private Vector2 CalculatePanAmount(float deviceAxisX, float deviceAxisY)
    {
        Vector2 panAmount = Vector2.zero;
        panAmount.x = -deviceAxisX * _panSettings.Sensitivity;
        if (_panSettings.InvertX)
        {
            panAmount.x *= -1f;
        }
        panAmount.y = -deviceAxisY * _panSettings.Sensitivity;
        if (_panSettings.InvertY)
        {
            panAmount.y *= -1f;
        }
        panAmount *= Mathf.Abs(CameraEx.EstimateZoomFactorSpherical(_targetCamera, focusPoint));
        return panAmount;
    }
    /// <summary>
    /// Scroll times the camera's zoom sensitivity, optionally inverted, times the spherical
    /// zoom-factor estimate; scroll 0.1, sensitivity 10 and factor 3 give 3 units.
    /// </summary>
    private float CalculateScrollZoomAmount(float deviceScroll)
    {
        float amount = deviceScroll * _zoomSettings.GetZoomSensitivity(TargetCamera);
        if (_zoomSettings.InvertZoomAxis)
        {
            amount *= -1f;
        }
        amount *= CameraEx.EstimateZoomFactorSpherical(_targetCamera, focusPoint);
        return amount;
    }
    /// <summary>
    /// Uses the same decay as the smooth orbit: a full step on the first frame, then a lerp toward
    /// zero by the camera's zoom smooth value times deltaTime until it is about zero.
    /// </summary>
    private IEnumerator DoSmoothZoom(float deviceScroll)
    {
        float zoomAmount = CalculateScrollZoomAmount(deviceScroll);
        while (true)
        {
            Zoom(zoomAmount);
            zoomAmount = Mathf.Lerp(
                zoomAmount, 0f, _zoomSettings.GetZoomSmoothValue(TargetCamera) * Time.deltaTime);

            if (Mathf.Approximately(zoomAmount, 0f))
                break;
            yield return null;
        }
    }
    /// <summary>
    /// Uses the same decay pattern with the pan SmoothValue, stopping once the squared pan amount
    /// is about zero.
    /// </summary>
    private IEnumerator DoSmoothPan(float deviceAxisX, float deviceAxisY)
    {
        Vector2 panAmount = CalculatePanAmount(deviceAxisX, deviceAxisY);
        while (true)
        {
            Pan(panAmount);
            panAmount = Vector2.Lerp(panAmount, Vector2.zero, _panSettings.SmoothValue * Time.deltaTime);

            if (Mathf.Approximately(panAmount.sqrMagnitude, 0f))
                break;
            yield return null;
        }
    }
    /// <summary>
    /// Two fingers drive zoom (change in spread) and pan (movement of their midpoint). Lifting a
    /// finger resets both the midpoint and the spread baseline.
    /// </summary>
    private void HandleTouchInput()
    {
        // needs more than one for zoom/pan operations
        if (Input.touchCount < 2)
        {
            // Clearing both baselines makes the next two-finger gesture start from zero movement
            // instead of jumping by the gap since the last gesture.
            _prevMidPointPosition = Vector2.zero;
            _prevZoomMagnitude = 0f;
            return;
        }

        if (_zoomSettings.IsZoomEnabled)
        {
            Vector2 initTouch0Pos = RTInput.TouchPosition(0);
            Vector2 initTouch1Pos = RTInput.TouchPosition(1);
            Vector2 twoTouchSubtraction = initTouch0Pos - initTouch1Pos;
            float newZoomMagnitude = twoTouchSubtraction.magnitude;
            if (_prevZoomMagnitude == 0f)
            {
                _prevZoomMagnitude = newZoomMagnitude;
            }
            // The change in spread times the calibration value is treated like a scroll amount;
            // fingers moving from 200 to 260 pixels apart with 0.1 act as a scroll of 6.
            float zoomOffset = (newZoomMagnitude - _prevZoomMagnitude) * touchClalibrationValue;
            if (zoomOffset != 0f)
            {
                if (_zoomSettings.ZoomMode == CameraZoomSettings.Mode.Standard)
                {
                    Zoom(CalculateScrollZoomAmount(zoomOffset));
                }
                else
                {
                    StopCamTransform();
                    StartCoroutine(_genricCamTransformCrtn = DoSmoothZoom(zoomOffset));
                }
                // The spread baseline moves only when a zoom was issued, while the midpoint
                // baseline below moves every frame.
                _prevZoomMagnitude = newZoomMagnitude;
            }
        }

        if (_panSettings.IsPanningEnabled)
        {
            Vector2 initTouch0Pos = RTInput.TouchPosition(0);
            Vector2 initTouch1Pos = RTInput.TouchPosition(1);
            Vector2 midPointPosition = (initTouch0Pos + initTouch1Pos) / 2f;
            if (_prevMidPointPosition == Vector2.zero)
            {
                _prevMidPointPosition = midPointPosition;
            }
            Vector2 pointDelta = (midPointPosition - _prevMidPointPosition) * touchClalibrationValue;
            if (pointDelta != Vector2.zero)
            {
                if (_panSettings.PanMode == CameraPanSettings.Mode.Standard)
                {
                    Pan(CalculatePanAmount(pointDelta.x, pointDelta.y));
                }
                else
                {
                    StopCamTransform();
                    StartCoroutine(_genricCamTransformCrtn = DoSmoothPan(pointDelta.x, pointDelta.y));
                }
            }
            // Advancing every frame makes each frame's pan use only that frame's midpoint
            // movement.
            _prevMidPointPosition = midPointPosition;
        }
    }
}
