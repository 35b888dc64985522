/*
 * Drives the world-map camera from mouse, wheel and key input, with its own zoom, tilt and border
 * rules. Update runs once per frame: it copies the computed position and angles onto the bound
 * camera, casts the mouse ray against every elevation plane to refresh the world cursor, and turns
 * input into a target ground position and a target zoom. It then smooths the zoom into a height
 * and pitch through the layer service curves, clamps the position to the world rectangle, and
 * publishes camera data as global shader values. The fields wantedPosition, cameraPosition and
 * cameraEulerAngles carry the state between these steps. A camera must be bound and a view
 * technique applied before Update does anything, and IgniteZoom reads camera field of view and
 * aspect.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Service;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using UnityEngine;
using AnimationCurve = UnityEngine.AnimationCurve;

/// <summary>
/// Holds all camera state for one world view. The field of view, clip planes, zoom range and
/// movement tuning come from the active view technique's settings and layer service.
/// </summary>
public class WorldViewCameraController : Cyrotor.Unity.Framework.Behaviour, ICameraController, IWorldViewCameraController
{
    /// <summary>
    /// Global shader property names, set every frame at the end of Update from the bound camera's
    /// matrix, position and forward vector.
    /// </summary>
    private static readonly string Camera2WorldShaderParamName = "_Camera2World";
    private static readonly string CameraPosShaderParamName = "_CameraPos";
    private static readonly string CameraDirectionShaderParamName = "_CameraDirection";

    /// <summary>
    /// Serves three purposes: the zoom-arrival threshold in CheckInput, the narrowing step of the
    /// bisection in FindValueInCurve, and the tolerance when matching elevation keys in IgniteZoom.
    /// </summary>
    private static readonly float Epsilon = 0.001f;

    /// <summary>
    /// IsFocusing stays true for this many milliseconds after FocusCameraAt sets a new target.
    /// </summary>
    private static readonly double FocusingDelayMilliseconds = 500; // milliseconds

    /// <summary>
    /// Shader property ids are cached across all instances; -1 means not yet resolved, and Update
    /// resolves all three together the first time it finds this one still at -1.
    /// </summary>
    private static int camera2WorldShaderParamId = -1;

    private static int cameraPosShaderParamId = -1;

    private static int cameraDirectionShaderParamId = -1;

    #region Variables declaration

    /// <summary>
    /// Defaults used until a view technique supplies its own settings in
    /// WorldView_WorldViewTechniqueChanged.
    /// </summary>
    private CameraSettings cameraSettings = new CameraSettings();

    private WorldController worldController;

    private WorldView worldView;

    private IGlobalPositionningService globalPositionningService;

    /// <summary>
    /// The x component is the pitch written by ComputeCameraZoom. The y component is a yaw offset
    /// eased toward the rotate input in CheckInput. Update copies both onto the camera transform.
    /// </summary>
    private Vector3 cameraEulerAngles;

    /// <summary>
    /// The y component is the elevation from ComputeCameraZoom; x and z are copied from
    /// wantedPosition after input and border clamping.
    /// </summary>
    private Vector3 cameraPosition;

    private Transform cameraTransform;

    #region Keyboard and mouse manipulation variables

    /// <summary>
    /// The ref velocity that Mathf.SmoothDamp keeps for edge scrolling; only x and z are used.
    /// </summary>
    private Vector3 currentEdgeScrollingAcceleration;

    /// <summary>
    /// Per-frame displacement added to wantedPosition while edge scrolling, eased toward plus or
    /// minus speed, or toward zero.
    /// </summary>
    private Vector3 currentEdgeScrollingVelocity;

    /// <summary>
    /// Index into hitPoints picked at mouse down from the highlighted tile's elevation, so the
    /// whole drag follows the plane at that height.
    /// </summary>
    private int dragElevationIndex;

    /// <summary>
    /// True from StartDrag until EndDragIFN; while set, keyboard panning and rotation are ignored
    /// and the ray cast keeps running even if the mouse is covered.
    /// </summary>
    private bool hasDrag;

    /// <summary>
    /// Set when the drag button goes down over uncovered world and cleared on release; a drag
    /// starts only while this is set.
    /// </summary>
    private bool canDrag;

    /// <summary>
    /// One hit point per elevation level, at index level minus MinElevation, filled each frame by
    /// RayCastWorld. It is recreated empty on every technique change.
    /// </summary>
    private List<Vector3> hitPoints;

    /// <summary>
    /// Set by RayCastWorld to the index of the highest plane whose hit lands on a tile at least
    /// that high, or -1 if none does.
    /// </summary>
    private int hitPointWithCorrectAltitudeIndex;

    private Camera worldCamera;

    /// <summary>
    /// The hit point on the drag plane at mouse down; DragWorld moves the camera so the cursor
    /// stays over this point.
    /// </summary>
    private Vector3 worldPositionOnDown;

    private WorldMovementSettings worldMovementSettings = new WorldMovementSettings();

    #endregion Keyboard and mouse manipulation variables

    #region Movement variables

    private ILayerService layerService;

    /// <summary>
    /// De-zoom runs from 0, the closest view, to maximalDeZoomNormalized. currentDeZoom is smoothed
    /// toward wantedDeZoom, and the elevation curves are evaluated at currentDeZoom.
    /// </summary>
    private float currentDeZoom;
    private float wantedDeZoom;
    private float maximalDeZoomNormalized;
    private float currentDeZoomVelocity;
    /// <summary>
    /// Scrolling marks a wheel zoom anchored at the mouse; zooming marks a key zoom anchored at the
    /// screen center. At most one is set at a time.
    /// </summary>
    private bool isCurrentlyScrolling;
    private bool isCurrentlyZooming;
    /// <summary>
    /// Anchor for an ongoing zoom: a screen point and the ground point under it when the zoom
    /// began. ApplyWorldBorderConstraints shifts the camera so that ground point stays under that
    /// pixel.
    /// </summary>
    private Vector3 targetScreenPositionOnZoom;
    private Vector3 worldPositionOnZoom;

    /// <summary>
    /// Target ground position in the world controller's space; only x and z drive the camera.
    /// </summary>
    private Vector3 wantedPosition = Vector3.zero;

    /// <summary>
    /// Starts at MinValue so IsFocusing is false until the first FocusCameraAt.
    /// </summary>
    private DateTime focusingEndTime = DateTime.MinValue;

    #endregion Movement variables

    private IKeyMappingService keyMapperService;

    #endregion Variables declaration

    #region Public Properties

    public Camera Camera
    {
        get { return this.worldCamera; }
    }

    public float FarClipPlane
    {
        get { return cameraSettings.FarClipPlane; }
    }

    /// <summary>
    /// Fov angle of the camera in degrees.
    /// </summary>
    public float FieldOfView
    {
        get { return cameraSettings.FieldOfView; }
    }

    public float NearClipPlane
    {
        get { return cameraSettings.NearClipPlane; }
    }

    public float Zoom
    {
        get { return currentDeZoom; }
    }

    /// <summary>
    /// Last elevation computed by ComputeCameraZoom, in the same units as cameraPosition.y.
    /// </summary>
    public float Elevation { get; private set; }

    /// <summary>
    /// Compares against the local clock, so it turns false once FocusingDelayMilliseconds have
    /// passed since the last FocusCameraAt that moved the target.
    /// </summary>
    public bool IsFocusing
    {
        get
        {
            if (DateTime.Now > focusingEndTime)
                return false;
            return true;
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Moves only the target. Update later carries the camera there, and the border clamp may shift
    /// the result. Without a positioning service, which happens when no technique is active,
    /// nothing happens.
    /// </summary>
    public void FocusCameraAt(WorldPosition worldPosition, bool forceCenter = false, bool forceNearestOrKeepDistance = true)
    {
        if (globalPositionningService == null)
            return;

        Vector3 worldCursorWorldPosition = globalPositionningService.Get3DPosition(worldPosition);

        Vector3 worldCursorViewport = Camera.WorldToViewportPoint(worldCursorWorldPosition);

        // A viewport z above 0.05 means the point is in front of the camera. Rect takes x, y,
        // width and height, so the test covers viewport 0.05 to 1.0 on each axis; when the point
        // is inside and centering is not forced, the camera stays put.
        if (!forceCenter && worldCursorViewport.z > 0.05f)
        {
            // 0.95f + 0.05f = 1 -> 95% of the screen
            Rect cameraViewportRectangle = new Rect(0.05f, 0.05f, 0.95f, 0.95f);
            if (cameraViewportRectangle.Contains(worldCursorViewport))
                return; // We don't snap to the position of the selected objet, since is it already visible on screen
        }

        // Remove the position of the WorldController to have a local space position
        worldCursorWorldPosition -= worldController.transform.position;

        // x is used directly. z is set below with an offset, because a pitched camera looks at
        // ground ahead of its own position.
        this.wantedPosition.x = worldCursorWorldPosition.x;

        // Zoom is reset to the closest view and recomputed at once, so the height and pitch used
        // for the z offset below are the new ones.
        if (forceCenter && forceNearestOrKeepDistance)
        {
            this.wantedDeZoom = 0;
            this.currentDeZoom = 0;
            ComputeCameraZoom();
        }

        // Converts the pitch to the angle from vertical. Example: pitch 60° and height 20 give
        // 30°, tan 30° ≈ 0.577 and deltaZ ≈ 11.5, so the camera stands 11.5 units behind the point
        // along z.
        float angleWithVertical = Mathf.Deg2Rad * (90 - cameraEulerAngles.x);

        float deltaZ = Mathf.Tan(angleWithVertical) * cameraPosition.y;

        this.wantedPosition.z = worldCursorWorldPosition.z - deltaZ;

        // Opens the window during which IsFocusing reports true.
        this.focusingEndTime = DateTime.Now + TimeSpan.FromMilliseconds(FocusingDelayMilliseconds);
    }

    /// <summary>
    /// Coroutine that fails at once unless WorldView and WorldController sit on this same
    /// GameObject. It subscribes to technique changes, which supply the services and settings, and
    /// OnDestroy removes the subscription.
    /// </summary>
    public IEnumerator Load()
    {
        worldView = GetComponent<WorldView>();
        if (worldView == null)
            throw new InvalidOperationException("The view camera controller is not on the view game object.");

        worldController = gameObject.GetComponent<WorldController>();
        if (worldController == null)
            throw new InvalidOperationException("The view has no World Controller component.");

        worldView.WorldViewTechniqueChange += this.WorldView_WorldViewTechniqueChanged;

        this.keyMapperService = Services.GetService<IKeyMappingService>();
        Diagnostics.Assert(this.keyMapperService != null);

        yield break;
    }

    /// <summary>
    /// Called by the world view when the camera is bound.
    /// </summary>
    public void OnBindCamera(Camera camera)
    {
        // Applies the current settings to the newly bound camera. This must happen before
        // IgniteZoom, whose maximum-elevation bound reads the camera's field of view and aspect.
        Diagnostics.Assert(camera != null);

        this.worldCamera = camera;
        this.cameraTransform = camera.transform;

        this.worldCamera.fieldOfView = FieldOfView;
        this.worldCamera.nearClipPlane = NearClipPlane;
        this.worldCamera.farClipPlane = FarClipPlane;

        // Points the camera straight down and reads back its Euler angles as the starting pitch
        // and yaw.
        this.cameraTransform.forward = new Vector3(0.0f, -1.0f, 0.0f);
        this.cameraEulerAngles = cameraTransform.eulerAngles;

        // Height starts at 0; Update later moves the camera to cameraPosition, whose y is the zoom
        // elevation.
        this.worldCamera.transform.position = new Vector3(this.wantedPosition.x, 0.0f, this.wantedPosition.z);

        // Recomputes the zoom range for this camera and resets the zoom to the closest view.
        IgniteZoom();
    }

    /// <summary>
    /// Called by the world view when the camera is unbind.
    /// </summary>
    public void OnUnbindCamera()
    {
        // With the camera cleared, Update returns early until a camera is bound again.
        worldCamera = null;
        cameraTransform = null;
        // Removes the drag cursor key if a drag was in progress; this does nothing otherwise.
        EndDragIFN();
    }

    /// <summary>
    /// Called by the world view at each frame update.
    /// </summary>
    public void OnUpdateCamera()
    {
    }

    /// <summary>
    /// Called when the aspect ratio has changed
    /// </summary>
    /// <param name="aspectRatio">New aspect ratio</param>
    public void OnAspectRatioChange(float aspectRatio)
    {
        // The maximum elevation depends on the aspect ratio, so the de-zoom range is rebuilt.
        // IgniteZoom also resets the zoom to 0.
        IgniteZoom();
        Diagnostics.Log("Screen aspect ratio change to value {0} Maximal zoom ratio = {1}", aspectRatio, this.maximalDeZoomNormalized);
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected virtual void OnDestroy()
    {
        // Undoes the subscription made in Load.
        worldView.WorldViewTechniqueChange -= this.WorldView_WorldViewTechniqueChanged;

        this.worldView = null;
        this.worldController = null;
        this.globalPositionningService = null;
        this.layerService = null;
    }

    /// <summary>
    /// Turns one frame of input into changes to wantedDeZoom, wantedPosition, the drag state and
    /// the yaw. Update calls it after RayCastWorld, so hitPoints already match this frame's mouse.
    /// </summary>
    private void CheckInput()
    {
        bool flagIsMouseCovered = false;
        if (AgeManager.IsMouseCovered)
            flagIsMouseCovered = true;

        bool flagIsWheelGrabbed = false;
        if (AgeManager.IsWheelGrabbed)
            flagIsWheelGrabbed = true;

        bool flagConsoleHasKeyFocus = false;
        if (AgeManager.Instance != null && AgeManager.Instance.FocusedControl != null)
            if (AgeManager.Instance.FocusedControl.IsKeyExclusive)
                flagConsoleHasKeyFocus = true;

        // Once the smoothed zoom lands within Epsilon of its target, it snaps there and the anchor
        // is dropped, which stops the compensation in ApplyWorldBorderConstraints.
        if (isCurrentlyScrolling || isCurrentlyZooming)
        {
            // stop when reaching the wanted distance
            if (Mathf.Abs(this.currentDeZoom - this.wantedDeZoom) < Epsilon)
            {
                this.isCurrentlyScrolling = false;
                this.isCurrentlyZooming = false;
                
                this.currentDeZoom = this.wantedDeZoom;
            }
        }

        // Manual zoom with mouse wheel
        if (layerService != null)
        {
            // The wheel takes priority over the zoom keys. The anchor is recorded only on the
            // first wheel tick of a zoom run; later ticks only add to wantedDeZoom.
            float mouseWheelMove = Input.GetAxis("Mouse ScrollWheel");
            if (mouseWheelMove != 0 && !flagIsWheelGrabbed)
            {
                if (!isCurrentlyScrolling)
                {
                    targetScreenPositionOnZoom = Input.mousePosition;
                    worldPositionOnZoom = GetPlanePosition(targetScreenPositionOnZoom);
                    isCurrentlyZooming = false;
                    isCurrentlyScrolling = true;
                }

                // A positive wheel value zooms in. Example: wantedDeZoom 0.5, wheel 0.1 and speed
                // factor 2 give 0.3, clamped to [0, maximalDeZoomNormalized].
                wantedDeZoom = Mathf.Clamp(wantedDeZoom - mouseWheelMove * layerService.ZoomSpeedFactor, 0f, maximalDeZoomNormalized);
            }
            else if (keyMapperService.GetKey(KeyAction.ControlBindingsCameraZoomIn) && !flagConsoleHasKeyFocus)
            {
                // Each frame the key action reports true moves the target by ZoomGap, anchored at
                // the screen center.
                wantedDeZoom = Mathf.Clamp(wantedDeZoom - layerService.ZoomGap, 0f, maximalDeZoomNormalized);
                if (!isCurrentlyZooming)
                {
                    // Integer division, so an odd screen size anchors half a pixel left of and
                    // below the exact center.
                    targetScreenPositionOnZoom = new Vector3(Screen.width / 2, Screen.height / 2);
                    worldPositionOnZoom = GetPlanePosition(targetScreenPositionOnZoom);
                    isCurrentlyZooming = true;
                    isCurrentlyScrolling = false;
                }
            }
            else if (keyMapperService.GetKey(KeyAction.ControlBindingsCameraZoomOut) && !flagConsoleHasKeyFocus)
            {
                wantedDeZoom = Mathf.Clamp(wantedDeZoom + layerService.ZoomGap, 0f, maximalDeZoomNormalized);
                if (!isCurrentlyZooming)
                {
                    targetScreenPositionOnZoom = new Vector3(Screen.width / 2, Screen.height / 2);
                    worldPositionOnZoom = GetPlanePosition(targetScreenPositionOnZoom);
                    isCurrentlyZooming = true;
                    isCurrentlyScrolling = false;
                }
            }
        }

        // Captured once and reused for the edge-scrolling tests below.
        Vector3 screenPosition = Input.mousePosition;

        // Dragging
        if (Input.GetMouseButtonDown(this.worldMovementSettings.DragButton) && !flagIsMouseCovered)
        {
            // Mouse down records which plane to drag on and the grabbed point there; the drag
            // itself waits until the cursor has moved far enough.
            dragElevationIndex = GetHighlightedTileElevationIndex();
            worldPositionOnDown = GetMouseCursorPlanePosition(dragElevationIndex);
            canDrag = true;
        }
        else if (Input.GetMouseButtonUp(this.worldMovementSettings.DragButton))
        {
            // Release is handled even over covered UI. Without a drag it counts as a click that
            // selects the highlighted region.
            canDrag = false;
            if (hasDrag)
                EndDragIFN();
            else
                WorldCursor.SelectedRegion = WorldCursor.HighlightedRegion;
        }

        // Edge scrolling is the else branch, so it never runs while the drag button is held on a
        // permitted drag.
        if (canDrag && Input.GetMouseButton(this.worldMovementSettings.DragButton))
        {
            if (!hasDrag)
            {
                // Distance is measured on the drag plane, so moves under DragDelta count as a
                // click rather than a drag.
                float distance = Vector3.Distance(GetMouseCursorPlanePosition(dragElevationIndex), worldPositionOnDown);
                if (distance > this.worldMovementSettings.DragDelta)
                    StartDrag();
            }
            else if (hasDrag)
            {
                // hitPoints was refreshed this frame by RayCastWorld, so DragWorld sees the
                // cursor's current position.
                DragWorld();
            }
        }
            // Edge scrolling
        else if (worldMovementSettings.EnableEdgeScrolling && !flagIsMouseCovered && Cyrotor.Unity.Framework.Application.HasFocus && Screen.fullScreen)
        {
            // Edge speed scales with the speed curve at the current elevation; without a layer
            // service the factor stays 1. Only fullscreen and a focused application enable it.
            float speedFactor = 1f;
            if (layerService != null)
            {
                Diagnostics.Assert(worldMovementSettings != null);
                float normalizedElevation = layerService.CameraElevationCurve.Evaluate(currentDeZoom); // [0;1]
                float elevation = worldMovementSettings.MinimumElevation + normalizedElevation * worldMovementSettings.ElevationRange;
                speedFactor = layerService.CameraSpeedCurve.Evaluate(elevation);
            }

            float speed = speedFactor * this.worldMovementSettings.EdgeScrollingSpeedCoef * Time.deltaTime;
            // Left band is x in [0, border) and right band is x above width minus 1 minus border.
            // Example: width 1920 and border 10 give a right band above 1909. Screen y grows
            // upward, so the bottom band moves toward negative z.
            if ((screenPosition.x < worldMovementSettings.EdgeScrollingBorderSize) && (screenPosition.x >= 0f))
            {
                currentEdgeScrollingVelocity.x = Mathf.SmoothDamp(currentEdgeScrollingVelocity.x, -speed, ref currentEdgeScrollingAcceleration.x, worldMovementSettings.EdgeScrollingSmoothCoef);
            }
            else if ((screenPosition.x > (Screen.width - 1 - worldMovementSettings.EdgeScrollingBorderSize)) && (screenPosition.x <= Screen.width))
            {
                currentEdgeScrollingVelocity.x = Mathf.SmoothDamp(currentEdgeScrollingVelocity.x, speed, ref currentEdgeScrollingAcceleration.x, worldMovementSettings.EdgeScrollingSmoothCoef);
            }
            else
            {
                currentEdgeScrollingVelocity.x = Mathf.SmoothDamp(currentEdgeScrollingVelocity.x, 0f, ref currentEdgeScrollingAcceleration.x, worldMovementSettings.EdgeScrollingSmoothCoef);
            }
            // SmoothDamp eases the per-frame step over EdgeScrollingSmoothCoef, so scrolling
            // speeds up and slows down instead of jumping.
            wantedPosition.x += currentEdgeScrollingVelocity.x;

            if ((screenPosition.y < worldMovementSettings.EdgeScrollingBorderSize) && (screenPosition.y >= 0f))
            {
                currentEdgeScrollingVelocity.z = Mathf.SmoothDamp(currentEdgeScrollingVelocity.z, -speed, ref currentEdgeScrollingAcceleration.z, worldMovementSettings.EdgeScrollingSmoothCoef);
            }
            else if ((screenPosition.y > (Screen.height - 1 - worldMovementSettings.EdgeScrollingBorderSize)) && (screenPosition.y <= Screen.height))
            {
                currentEdgeScrollingVelocity.z = Mathf.SmoothDamp(currentEdgeScrollingVelocity.z, speed, ref currentEdgeScrollingAcceleration.z, worldMovementSettings.EdgeScrollingSmoothCoef);
            }
            else
            {
                currentEdgeScrollingVelocity.z = Mathf.SmoothDamp(currentEdgeScrollingVelocity.z, 0f, ref currentEdgeScrollingAcceleration.z, worldMovementSettings.EdgeScrollingSmoothCoef);
            }
            wantedPosition.z += currentEdgeScrollingVelocity.z;
        }
        // Reset every frame, so the yaw eases back to 0 whenever no rotate key is held; rotation
        // is a temporary offset rather than a turn that is kept.
        float wantedAngleY = 0f;
        if (!hasDrag && !flagConsoleHasKeyFocus)
        {
            // keyboard
            float maximumAzimutDelta = 0f;
            float axisMoveSpeed = 1f;
            if (layerService != null)
            {
                Diagnostics.Assert(worldMovementSettings != null);

                float normalizedElevation = layerService.CameraElevationCurve.Evaluate(currentDeZoom); // [0;1]
                float elevation = worldMovementSettings.MinimumElevation + normalizedElevation * worldMovementSettings.ElevationRange;

                // The clamped curve value interpolates the allowed yaw between its values at
                // minimal and maximal elevation.
                float currentAzimutDeltaValue = layerService.CameraAzimutCurve.Evaluate(elevation);
                currentAzimutDeltaValue = Math.Max(0f, Math.Min(1f, currentAzimutDeltaValue));
                maximumAzimutDelta = layerService.MaxAzimutDeltaAtMinimalElevation + currentAzimutDeltaValue * (layerService.MaxAzimutDeltaAtMaximalElevation - layerService.MaxAzimutDeltaAtMinimalElevation);

                axisMoveSpeed = layerService.CameraSpeedCurve.Evaluate(elevation);
            }

            // Pan distance for this frame, scaled by the speed curve at the current elevation and
            // by frame time.
            float axisMove = axisMoveSpeed * worldMovementSettings.AxisMoveSpeedCoef * Time.deltaTime;
            float horizontalAxis = 0.0f;
            if (keyMapperService.GetKey(KeyAction.ControlBindingsCameraRight))
                horizontalAxis += 1.0f;
            if (keyMapperService.GetKey(KeyAction.ControlBindingsCameraLeft))
                horizontalAxis -= 1.0f;

            float verticalAxis = 0.0f;
            if (keyMapperService.GetKey(KeyAction.ControlBindingsCameraUp))
                verticalAxis += 1.0f;
            if (keyMapperService.GetKey(KeyAction.ControlBindingsCameraDown))
                verticalAxis -= 1.0f;

            float deltaxAxis = axisMove * horizontalAxis;
            float deltazAxis = axisMove * verticalAxis;
            Vector3 positionDelta = new Vector3(deltaxAxis, 0, deltazAxis);
            // The drag and zoom anchors move with the camera. Otherwise the zoom compensation in
            // ApplyWorldBorderConstraints would pull a keyboard pan back during a zoom.
            wantedPosition += positionDelta;
            worldPositionOnDown += positionDelta;
            worldPositionOnZoom += positionDelta;

            // Right wins when both rotate keys are held; without a layer service the target stays
            // 0.
            if (keyMapperService.GetKey(KeyAction.ControlBindingsRotateRight))
            {
                wantedAngleY = maximumAzimutDelta; // RotateClockwise
            }
            else if (keyMapperService.GetKey(KeyAction.ControlBindingsRotateLeft))
            {
                wantedAngleY = -maximumAzimutDelta; // RotateCounterclockwise
            }
        }

        // An extra smooth step to prevent abrupt rotation deceleration 
        if (wantedAngleY != cameraEulerAngles.y)
        {
            // Exponential easing toward wantedAngleY that does not depend on frame rate. Example:
            // at dt 0.016, alpha = 1 − e^(−0.08) ≈ 0.077, so each frame covers about 7.7% of the
            // remaining gap.
            float dtr = Time.deltaTime;
            float rotationStep = 5f;
            float alpha = 1.0f - (float)Math.Exp(-rotationStep * dtr);
            cameraEulerAngles.y = (cameraEulerAngles.y * (1f - alpha)) + (alpha * wantedAngleY);
        }
    }

    /// <summary>
    /// Maps the de-zoom to a camera height and pitch. Nothing changes without a layer service.
    /// </summary>
    private void ComputeCameraZoom()
    {
        if (layerService != null)
        {
            if (currentDeZoom != wantedDeZoom)
            {
                // Smoothing time comes from the layer service; the velocity persists in
                // currentDeZoomVelocity between frames.
                currentDeZoom = Mathf.SmoothDamp(currentDeZoom, wantedDeZoom, ref currentDeZoomVelocity, layerService.ZoomSmoothSpeed);
            }

            Diagnostics.Assert(this.worldMovementSettings != null);

            // Example: MinimumElevation 10, ElevationRange 40 and a curve value of 0.5 give
            // elevation 30. The pitch is then interpolated between its values at minimal and
            // maximal elevation by the orientation curve at that height.
            float normalizedElevation = layerService.CameraElevationCurve.Evaluate(currentDeZoom);
            float elevation = this.worldMovementSettings.MinimumElevation + normalizedElevation * this.worldMovementSettings.ElevationRange;
            float angleEvaluation = layerService.CameraOrientationCurve.Evaluate(elevation);
            float angle = layerService.AngleAtMinimalElevation + angleEvaluation * (layerService.AngleAtMaximalElevation - layerService.AngleAtMinimalElevation);

            // Only y and the pitch are written here; x and z stay with wantedPosition.
            cameraPosition.y = elevation;
            cameraEulerAngles.x = angle;

            Elevation = elevation;
        }
    }

    /// <summary>
    /// Runs last in Update, so the layer service sees the final de-zoom for the frame.
    /// </summary>
    private void UpdateZoomDescriptors()
    {
        if (layerService != null)
        {
            layerService.UpdateZoomDescriptors(currentDeZoom);
        }
    }

    /// <summary>
    /// Compute the maximum height a camera can go considering camera and world border constraints
    /// </summary>
    /// <returns>Highest elevation the camera can reach regarding the constraints</returns>
    private float ComputeMaximumElevation()
    {
        // Returns 0 while no world controller exists.
        if (worldController == null)
            return 0f;

        Diagnostics.Assert(this.worldCamera != null);

        // Get terrain boundaries
        Rect worldRectangle = worldController.WorldRectangle;

        // Frustum width constraints
        float trapezeHeightBottom = worldController.WorldPatchSize.x; //The camera frustum reach the world border at the middle of the bottom trapeze
        // The visible half-width at a given height is height × tan(half field of view), so
        // dividing the allowed ground span by the tangent gives the largest height at which that
        // span still fits.
        float trapezeHeightHalfBottom = trapezeHeightBottom * 0.5f;
        float trapezeHeightTopHalf = worldController.WorldPatchSize.y * 0.5f;                   //The gap top of the world we can't see (related to 90 deg angle of the camera)
        float fovAngle = Mathf.Deg2Rad * worldCamera.fieldOfView;
        // Tangent of half the vertical field of view; multiplied by the aspect ratio below, it
        // gives the horizontal spread.
        float fovSinusHalf = Mathf.Tan(fovAngle * 0.5f);
        float fovSinus = fovSinusHalf * worldCamera.aspect;         // (pseudo)Horizontal Fov angle of the camera in radians
        // Example: world width 200 and patch width 20 give (200 − 20 − 10) × 0.5 = 85. A 60° field
        // of view gives tan 30° ≈ 0.577, or about 1.026 at aspect 16:9, so the bound is about
        // 82.8.
        float fieldHalfWidth = (worldRectangle.width - trapezeHeightBottom - trapezeHeightHalfBottom) * 0.5f / fovSinus; //For a given camera orientation, we need to keep a constant ratio of the screen width to image width at the middle of the bottom trapeze
        // Frustum height constraints
        float fieldHalfHeight = (worldRectangle.height - trapezeHeightTopHalf) * 0.5f / fovSinusHalf; //For a given camera orientation, we need to keep a constant ratio of the screen height to image height at the camera pivotable point

        // The tighter of the width and height bounds applies.
        float fieldHalfSize = Mathf.Min(fieldHalfHeight, fieldHalfWidth);

        // The result is held within [MinimumElevation + 1, MaximumElevation], so the normalized
        // maximum in IgniteZoom stays above 0.
        float wantedHeight = Mathf.Min(fieldHalfSize, this.worldMovementSettings.MaximumElevation);
        wantedHeight = Mathf.Max(wantedHeight, this.worldMovementSettings.MinimumElevation + 1f);
        return wantedHeight;
    }

    /// <summary>
    /// Apply constraints on the camera in order to have a minimum amount of the world displayed (also constraints the maximal elevation)
    /// Border related to the world position and camera orientation
    /// </summary>
    private void ApplyWorldBorderConstraints()
    {
        // Runs after input and zoom each frame. It applies the zoom-anchor shift, then clamps
        // wantedPosition, then sets cameraPosition from it.
        Diagnostics.Assert(this.worldCamera != null);
        Diagnostics.Assert(this.worldController != null);

        // Re-projects the zoom pixel onto the ground through the camera as Update last placed it,
        // and moves the target by how far that ground point drifted, so the point under the anchor
        // holds still while the height changes.
        if (isCurrentlyScrolling || isCurrentlyZooming)
        {
            Vector3 movement = GetPlanePosition(targetScreenPositionOnZoom);
            wantedPosition += worldPositionOnZoom - movement;
        }

        float fovVerticalInRadian = Mathf.Deg2Rad * this.worldCamera.fieldOfView;
        float fovVerticalSinusHalf = Mathf.Tan(fovVerticalInRadian * 0.5f);
        float fovHorizontalSinusHalf = fovVerticalSinusHalf * this.worldCamera.aspect;
        float currentRotationX = Mathf.Deg2Rad * (90 - cameraEulerAngles.x);
        float nearPlaneHeight = 2.0f; // Near clip plane gap to the terrain to test for max elevation

        float clipPlaneHeight = 10;

        // Offsets measure how far ahead of the camera, along z, rays at fixed fractions of the
        // vertical field of view reach the ground. The 2 units of clearance is subtracted from the
        // height before the tangent is applied.
        float maximumZOffsetComponent1 = Mathf.Tan(currentRotationX + (fovVerticalInRadian * 0.35f)) * (cameraPosition.y - nearPlaneHeight); // 35% of fov is just inside
        float maximumZOffsetComponent2 = Mathf.Tan(currentRotationX + (fovVerticalInRadian * 0.5f)) * (cameraPosition.y - nearPlaneHeight) - clipPlaneHeight; // 50% of fov is on borders

        float maximumZOffset = System.Math.Max(maximumZOffsetComponent1, maximumZOffsetComponent2);
        float cameraTargetMargin = 0.5f;
        // The lower screen edge's reach, minus a 0.5 margin; it is negative when that edge points
        // behind the camera.
        float minimumZOffset = Mathf.Tan(currentRotationX - (fovVerticalInRadian * 0.5f)) * cameraPosition.y - cameraTargetMargin;

        Rect worldRectangle = worldController.WorldRectangle;

        // Example for the z clamp: pitch 60°, field of view 60° and height 30 give offsets 28 ×
        // tan 51° ≈ 34.6 and 28 × tan 60° − 10 ≈ 38.5. The larger, 38.5, limits z to 461.5 in a
        // world 500 high.
        float worldZLimit = worldRectangle.height;
        float worldZMin = 0;

        // along z axis
        if (wantedPosition.z + maximumZOffset > worldZLimit)
        {
            // The upper limit is checked first; if the world is too short for both, the upper
            // bound wins.
            wantedPosition.z = worldZLimit - maximumZOffset;
        }
        else if (wantedPosition.z + minimumZOffset < worldZMin)
        {
            wantedPosition.z = worldZMin - minimumZOffset;
        }

        // Cyclic worlds wrap along x, so only non-cyclic worlds are clamped there.
        if (!worldController.World.WorldParameters.IsCyclicWorld)
        {
            float fovHalfWidthTrapezeGap = 15;
            // Two candidates for the half-width to keep inside the world: 70% of the half view
            // width, or the half view width less a 15-unit gap. The larger is used.
            float fovHorizontalComponent1 = fovHorizontalSinusHalf * cameraPosition.y * 0.7f; // The point just at the top of the trapeze -or- the 50% of fov should not be out of the screen
            float fovHorizontalComponent2 = fovHorizontalSinusHalf * cameraPosition.y - fovHalfWidthTrapezeGap; // don't put 50% of the screen up the bottom trapeze -or- Keep a small margin with the bottom trapeze (around 1/4 of a tile)
            float fovOffset = System.Math.Max(fovHorizontalComponent1, fovHorizontalComponent2);
            // x is kept within [fovOffset, width − fovOffset].
            float worldXLimit = worldRectangle.width - fovOffset; // extra gap for the bottom trapeze
            float worldXMin = 0f + fovOffset;

            // along x axis
            if (wantedPosition.x > worldXLimit)
            {
                wantedPosition.x = worldXLimit;
            }
            else if (wantedPosition.x < worldXMin)
            {
                wantedPosition.x = worldXMin;
            }
        }

        Diagnostics.Assert(worldController.transform != null);
        // The world controller is held at local zero, so the world rectangle bounds, which start
        // at 0, line up with the coordinates of wantedPosition.
        if (worldController.transform.localPosition != Vector3.zero)
        {
            worldController.transform.localPosition = Vector3.zero;
        }

        // Keeps the zoom height from ComputeCameraZoom and takes the clamped x and z.
        cameraPosition = new Vector3(wantedPosition.x, cameraPosition.y, wantedPosition.z);
    }

    /// <summary>
    /// Moves the target opposite to the cursor's motion on the drag plane. Example: anchor at x 10
    /// and cursor now hitting x 12 move wantedPosition.x back by 2. As the camera follows, the
    /// difference shrinks to zero.
    /// </summary>
    private void DragWorld()
    {
        Diagnostics.Assert(hasDrag);
        Vector3 position = GetMouseCursorPlanePosition(dragElevationIndex);
        // worldPositionOnDown is not changed here; the camera move itself brings the cursor's hit
        // point back to it.
        wantedPosition -= (position - worldPositionOnDown);
    }

    /// <summary>
    /// Bisection for the input at which the curve reaches valueToFind, assuming the curve rises
    /// between min and max. Throws on a null curve.
    /// </summary>
    private float FindValueInCurve(AnimationCurve curve, float min, float max, float valueToFind)
    {
        if (curve == null)
            throw new ArgumentNullException("curve");

        // The bounds close in by Epsilon past the midpoint each round. Once they cross, min is
        // returned as the nearest input found.
        while (min <= max)
        {
            float middle = (min + max) / 2;
            float resultEvaluate = curve.Evaluate(middle) - valueToFind;
            if (Mathf.Abs(resultEvaluate) < float.Epsilon)
                return middle;
            if (resultEvaluate < 0)
            {
                // The curve is below the target here, so the answer lies to the right.
                min = middle + Epsilon;
            }
            else
            {
                max = middle - Epsilon;
            }
        }
        return min;
    }

    /// <summary>
    /// Returns the highlighted tile's elevation as a hitPoints index: elevation minus MinElevation.
    /// </summary>
    private int GetHighlightedTileElevationIndex()
    {
        // A highlight outside the map falls back to index 0, the lowest plane.
        if (WorldCursor.HighlightedWorldPosition.Row < 0
            || WorldCursor.HighlightedWorldPosition.Row >= worldController.WorldMapHeight
            || WorldCursor.HighlightedWorldPosition.Column < 0
            || WorldCursor.HighlightedWorldPosition.Column >= worldController.WorldMapWidth)
            return 0;

        Diagnostics.Assert(worldController.ElevationMap != null);
        return worldController.ElevationMap.GetValue(WorldCursor.HighlightedWorldPosition.Row, WorldCursor.HighlightedWorldPosition.Column) - worldController.MinElevation;
    }

    /// <summary>
    /// Returns the cursor's hit on the given elevation plane from the last RayCastWorld.
    /// </summary>
    private Vector3 GetMouseCursorPlanePosition(int elevationIndex)
    {
        // With no hit points yet, or an index out of range, it logs and returns the origin.
        if (hitPoints == null || elevationIndex >= hitPoints.Count || elevationIndex < 0)
        {
            Diagnostics.LogError("Incorrect elevation index ({0}).", elevationIndex);
            return Vector3.zero;
        }
        return hitPoints[elevationIndex];
    }

    private Vector3 GetPlanePosition(Vector3 screenPosition)
    {
        Diagnostics.Assert(worldCamera != null);

        Ray ray = worldCamera.ScreenPointToRay(screenPosition);
        float distance = 0f;
        // Plane with normal pointing down at distance 0: the ground plane y = 0. If the ray misses
        // it, the origin is returned.
        Plane plane = new Plane(Vector3.down, 0f);
        if (plane.Raycast(ray, out distance))
        {
            return ray.GetPoint(distance);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Finds the largest de-zoom the camera may reach by inverting CameraElevationCurve at the
    /// maximum allowed height. It then resets the zoom to the closest view and recomputes the
    /// height and pitch. Nothing happens without a layer service.
    /// </summary>
    private void IgniteZoom()
    {
        if (layerService != null)
        {
            float maximalElevation = ComputeMaximumElevation();
            Diagnostics.Assert(worldMovementSettings != null);
            // Normalizes the allowed height into the curve's output range. Example: Min 10, Range
            // 40 and a maximum of 30 give 0.5.
            float maximalNormalizedElevation = (maximalElevation - worldMovementSettings.MinimumElevation) / worldMovementSettings.ElevationRange;
            Diagnostics.Assert(layerService != null && layerService.CameraElevationCurve != null);

            // Keys are scanned in order. An exact match takes that key's time. The first key above
            // the target triggers a bisection between it and the previous key. If the last key is
            // still below, the search runs from the last key to time 1.
            for (int i = 0; i < layerService.CameraElevationCurve.length; i++)
            {
                if (Mathf.Abs(layerService.CameraElevationCurve[i].value - maximalNormalizedElevation) < Epsilon)
                {
                    maximalDeZoomNormalized = layerService.CameraElevationCurve[i].time;
                    break;
                }
                if (layerService.CameraElevationCurve[i].value > maximalNormalizedElevation)
                {
                    // If the first key already exceeds the target, even the closest view is too
                    // high, and no de-zoom is allowed.
                    if (i == 0)
                    {
                        maximalDeZoomNormalized = 0;
                        break;
                    }

                    // Example: with keys (0, 0) and (1, 1), a target of 0.5 is first exceeded at
                    // key 1, so the bisection over [0, 1] gives about 0.5.
                    maximalDeZoomNormalized = FindValueInCurve(layerService.CameraElevationCurve, layerService.CameraElevationCurve[i - 1].time, layerService.CameraElevationCurve[i].time, maximalNormalizedElevation);
                    break;
                }
                if (i == layerService.CameraElevationCurve.length - 1)
                {
                    maximalDeZoomNormalized = FindValueInCurve(layerService.CameraElevationCurve, layerService.CameraElevationCurve[i].time, 1, maximalNormalizedElevation);
                    break;
                }
            }

            // Lets the layer service drop zoom levels beyond the new maximum.
            layerService.TrimZoomDescriptors(maximalDeZoomNormalized);

            // Both values are reset, so any change of aspect, camera or technique snaps to the
            // closest zoom.
            currentDeZoom = 0;
            wantedDeZoom = 0;
            
            ComputeCameraZoom();
        }
    }

    /// <summary>
    /// Updates the world cursor's highlighted tile and region, and refreshes hitPoints for every
    /// elevation plane from the current mouse ray.
    /// </summary>
    private void RayCastWorld()
    {
        Diagnostics.Assert(worldController != null);
        Diagnostics.Assert(worldCamera != null);

        // Skipped until a technique has supplied a positioning service and the hitPoints list.
        if (worldController.ElevationMap == null || globalPositionningService == null || hitPoints == null || worldCamera == null)
            return;

        var ray = worldCamera.ScreenPointToRay(Input.mousePosition);

        // The highlight comes from WorldCursor.MousePickedPosition, not from the ray below. The
        // region is replaced only for an in-range index, so otherwise the previous region stays
        // highlighted.
        WorldPosition position = globalPositionningService.GetWorldPosition(WorldCursor.MousePickedPosition);
        if (position.IsValid)
        {
            Diagnostics.Assert(position.Column < worldController.RegionMap.Width, "Wrong world position {0} (map size: {1}x{2}).", position, worldController.RegionMap.Width, worldController.RegionMap.Height);
            Diagnostics.Assert(position.Row < worldController.RegionMap.Height, "Wrong world position {0} (map size: {1}x{2}).", position, worldController.RegionMap.Width, worldController.RegionMap.Height);

            int regionIndex = worldController.RegionMap.GetValue(position.Row, position.Column);
            WorldCursor.HighlightedWorldPosition = new WorldPosition(position);
            if (regionIndex >= 0 && regionIndex < worldController.World.Regions.Length)
            {
                WorldCursor.HighlightedRegion = worldController.World.Regions[regionIndex];
            }
        }

        // Find on which points the ray intersects a elevation plane
        hitPointWithCorrectAltitudeIndex = -1;

        // Planes run from the top down, so the first hit on a tile at least that high is the
        // surface actually seen under the cursor.
        for (int elevationPlaneIndex = worldController.MaxElevation; elevationPlaneIndex >= worldController.MinElevation; elevationPlaneIndex--)
        {
            float distance = 0f;
            // A plane with a down normal and distance d contains y = d, so each level's plane sits
            // at level × ElevationHeight.
            Plane levelPlane = new Plane(Vector3.down, elevationPlaneIndex * WorldView.ElevationHeight);
            if (levelPlane.Raycast(ray, out distance))
            {
                Vector3 hitPoint = ray.GetPoint(distance);
                // Add a new hit point to the hit point buffer for UI marker clamping purpose
                int hitPointIndex = elevationPlaneIndex - worldController.MinElevation;
                // Grows the list up to this index, filling gaps with the current point, so indices
                // always match level minus MinElevation. Example: MinElevation −1 puts level 2 at
                // index 3.
                while (this.hitPoints.Count < hitPointIndex + 1)
                    this.hitPoints.Add(hitPoint);
                this.hitPoints[hitPointIndex] = hitPoint;

                // Test let us find the elevation there our mouse is  
                // With this we can know at which plane or the tooltip is clamped
                if (hitPointWithCorrectAltitudeIndex == -1)
                {
                    // A hit outside the map is skipped, and the next lower plane is tried.
                    position = globalPositionningService.GetWorldPosition(hitPoint);
                    if (!position.IsValid)
                        continue;

                    Diagnostics.Assert(position.Column < worldController.ElevationMap.Width, "Wrong world position {0} (map size: {1}x{2}).", position, worldController.ElevationMap.Width, worldController.ElevationMap.Height);
                    Diagnostics.Assert(position.Row < worldController.ElevationMap.Height, "Wrong world position {0} (map size: {1}x{2}).", position, worldController.ElevationMap.Width, worldController.ElevationMap.Height);

                    // A tile lower than this plane means the ray passes above the ground here, so
                    // lower planes are tried.
                    if (worldController.ElevationMap.GetValue(position.Row, position.Column) < elevationPlaneIndex)
                        continue;

                    hitPointWithCorrectAltitudeIndex = hitPointIndex;
                }
            }
        }
    }

    /// <summary>
    /// Marks the drag and registers the drag cursor key; EndDragIFN removes that key again.
    /// </summary>
    private void StartDrag()
    {
        Diagnostics.Assert(!hasDrag);

        // Without a cursor service the drag still starts, only without the cursor change.
        IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
        if (mouseCursorService != null)
            mouseCursorService.AddKey(new StaticString("CameraDrag"));

        this.hasDrag = true;
    }

    /// <summary>
    /// Does nothing when no drag is active, so it can be called from release and from unbinding
    /// alike.
    /// </summary>
    private void EndDragIFN()
    {
        if (hasDrag)
        {
            IMouseCursorService mouseCursorService = Services.GetService<IMouseCursorService>();
            if (mouseCursorService != null)
                mouseCursorService.RemoveKey(new StaticString("CameraDrag"));

            hasDrag = false;
        }
    }

    #region Event handlers

    /// <summary>
    /// Reacts to a change of view technique by rebuilding services, settings and the zoom range,
    /// then pointing the camera at the player's main city or first army.
    /// </summary>
    private void WorldView_WorldViewTechniqueChanged(object sender, WorldViewTechniqueChangeEventArgs e)
    {
        // Services are cleared first, so a null technique or a releasing one leaves layerService
        // null and Update idle.
        globalPositionningService = null;
        layerService = null;

        if (e.WorldViewTechnique == null || e.Action == WorldViewTechniqueChangeAction.Released || e.Action == WorldViewTechniqueChangeAction.Releasing)
            return;


        globalPositionningService = e.WorldViewTechnique.Services.GetService<IGlobalPositionningService>();
        worldMovementSettings = e.WorldViewTechnique.WorldMovementSettings;
        cameraSettings = e.WorldViewTechnique.CameraSettings;

        // Writes to worldCamera directly, so a camera is expected to be bound before a technique
        // is applied.
        worldCamera.fieldOfView = FieldOfView;
        worldCamera.nearClipPlane = NearClipPlane;
        worldCamera.farClipPlane = FarClipPlane;

        // A fresh list is filled from index 0 by the next RayCastWorld.
        hitPoints = new List<Vector3>();

        layerService = e.WorldViewTechnique.Services.GetService<ILayerService>();
        if (layerService == null)
        {
            Diagnostics.LogWarning("The current technique has no layer service registered.");
        }

        // Runs before the focus below, which reads the pitch and height set here.
        IgniteZoom();

        // camera snap to the main city, or first army
        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();
        DepartmentOfTheInterior doi = playerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>();
        // The main city is centered with the zoom reset. The first army is used only when there is
        // no city, and the camera moves only if that army is off screen.
        if (doi.MainCity != null)
        {
            FocusCameraAt(doi.MainCity.WorldPosition, true, true);
        }
        else
        {
            DepartmentOfDefense dod = playerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfDefense>();
            if (dod.Armies.Count > 0)
            {
                FocusCameraAt(dod.Armies[0].WorldPosition, false, true);
            }
            else
            {
                Diagnostics.LogWarning("WorldView_WorldViewTechniqueChanged: There isn't any main city or army, we don't know were the camera has to look at.");
            }
        }
    }

    #endregion Event handlers

    /// <summary>
    /// Each frame: sync the transform, ray cast, read input, recompute zoom, clamp to borders,
    /// publish shader values. The transform is re-synced after each stage, because the later ray
    /// casts through the camera need its latest position and angles.
    /// </summary>
    private void Update()
    {
        // Nothing runs until a camera, a world and a layer service are all present.
        if (worldCamera == null || worldController == null || worldController.World == null)
            return;

        if (layerService == null)
            return;

        bool flagIsMouseCovered = false;
        if (AgeManager.IsMouseCovered)
            flagIsMouseCovered = true;
        // An unfocused application counts as a covered mouse.
        if (!Cyrotor.Unity.Framework.Application.HasFocus)
            flagIsMouseCovered = true;

        // Applies last frame's final state before the ray cast, so the mouse ray matches what is
        // on screen.
        if (this.cameraTransform.position != this.cameraPosition)
            this.cameraTransform.position = this.cameraPosition;

        if (this.cameraTransform.eulerAngles != this.cameraEulerAngles)
        {
            this.cameraTransform.eulerAngles = this.cameraEulerAngles;
        }

        // While dragging, the ray cast runs even over UI, so the drag keeps following the cursor.
        if (!flagIsMouseCovered || hasDrag)
            RayCastWorld();

        // Input changes only the targets; the lines below carry them to the camera.
        CheckInput();

        // Moves the camera to the new target x and z before the zoom step and the anchor
        // re-projection in ApplyWorldBorderConstraints.
        this.cameraPosition = new Vector3(wantedPosition.x, this.cameraPosition.y, wantedPosition.z);
        if (this.cameraTransform.position != this.cameraPosition)
            this.cameraTransform.position = this.cameraPosition;

        if (this.cameraTransform.eulerAngles != this.cameraEulerAngles)
        {
            this.cameraTransform.eulerAngles = this.cameraEulerAngles;
        }

        // The zoom is recomputed only while the smoothed value is still moving toward its target.
        if (currentDeZoom != wantedDeZoom)
        {
            ComputeCameraZoom();
        }

        this.cameraPosition = new Vector3(wantedPosition.x, this.cameraPosition.y, wantedPosition.z);
        if (this.cameraTransform.position != this.cameraPosition)
            this.cameraTransform.position = this.cameraPosition;

        if (this.cameraTransform.eulerAngles != this.cameraEulerAngles)
        {
            this.cameraTransform.eulerAngles = this.cameraEulerAngles;
        }

        // Projects the zoom anchor through the transform as just set, then clamps. The result is
        // applied to the camera immediately below.
        ApplyWorldBorderConstraints();

        if (this.cameraTransform.position != this.cameraPosition)
            this.cameraTransform.position = this.cameraPosition;

        if (this.cameraTransform.eulerAngles != this.cameraEulerAngles)
        {
            this.cameraTransform.eulerAngles = this.cameraEulerAngles;
        }

        #region ShaderParams

        // Ids are resolved once, lazily; all three are set together, so one check covers them.
        if (camera2WorldShaderParamId == -1)
        {
            camera2WorldShaderParamId = Shader.PropertyToID(Camera2WorldShaderParamName);
            cameraPosShaderParamId = Shader.PropertyToID(CameraPosShaderParamName);
            cameraDirectionShaderParamId = Shader.PropertyToID(CameraDirectionShaderParamName);
        }
        // Uses the transform as finally placed this frame.
        Shader.SetGlobalMatrix(camera2WorldShaderParamId, worldCamera.cameraToWorldMatrix);
        Shader.SetGlobalVector(cameraPosShaderParamId, worldCamera.transform.position);
        Shader.SetGlobalVector(cameraDirectionShaderParamId, worldCamera.transform.forward);

        #endregion

        // Sends the final de-zoom of the frame to the layer service.
        UpdateZoomDescriptors();
    }

    #endregion Methods
}
