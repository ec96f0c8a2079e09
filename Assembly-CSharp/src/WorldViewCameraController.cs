/*
 * Moves the world map camera from mouse, wheel and keyboard input. Update raycasts the cursor
 * against one horizontal plane per elevation level, and CheckInput turns input into wantedPosition
 * and wantedDeZoom. ComputeCameraZoom eases zoom into elevation and pitch, ComputeWorldPosition
 * clamps the position, and Update writes cameraPosition and cameraEulerAngles to the camera
 * transform. Load hooks the world view's technique-change event, whose handler fetches services
 * and settings, rebuilds planes and the zoom limit, and sets an initial focus. That handler writes
 * to worldCamera, so a camera must be bound first.
 */
using System;
using System.Collections;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

using UnityEngine;
using AnimationCurve = UnityEngine.AnimationCurve;

[System.Serializable]
public class WorldViewCameraController : Cyrotor.Unity.Framework.Behaviour, ICameraController, IWorldViewCameraController
{
    private static readonly string Camera2WorldShaderParamName = "_Camera2World";
    private static readonly string CameraPosShaderParamName = "_CameraPos";

    /// <summary>
    /// Tolerance for ending an anchored zoom and for matching curve keys in IgniteZoom, and also
    /// the step FindValueInCurve moves its bounds by.
    /// </summary>
    private static readonly float Epsilon = 0.001f;

    private WorldController worldController;
    private WorldView worldView;

    private IGlobalPositionningService globalPositionningService;

    /// <summary>
    /// Authoritative pose: Update copies it onto cameraTransform when they differ. Its y is the
    /// elevation from ComputeCameraZoom; x and z follow wantedPosition.
    /// </summary>
    private Vector3 cameraEulerAngles;
    private Vector3 cameraPosition;
    private Transform cameraTransform;

    /// <summary>
    /// SmoothDamp state; the velocity is added to wantedPosition each frame.
    /// </summary>
    private Vector3 currentEdgeScrollingAcceleration;
    private Vector3 currentEdgeScrollingVelocity;

    /// <summary>
    /// Plane index fixed when the drag button goes down, so the whole drag is measured on the plane
    /// at the clicked tile's height.
    /// </summary>
    private int dragElevationIndex;
    /// <summary>
    /// canDrag marks an accepted press; hasDrag turns on after moving beyond DragDelta, and a
    /// release without it selects the highlighted region.
    /// </summary>
    private bool hasDrag = false;
    private bool canDrag = false;
    /// <summary>
    /// Per-plane ray hits from RayCastWorld, the same length as worldPlanes.
    /// </summary>
    private Vector3[] hitPoints;
    private int hitPointWithCorrectAltitudeIndex;
    private Type lastCursorType = null;

    private CameraSettings cameraSettings = new CameraSettings();
    private Camera worldCamera;
    /// <summary>
    /// Built by IgniteWorldPlanes on each technique change; CheckInput is skipped while it is null.
    /// </summary>
    private Plane[] worldPlanes;
    private Vector3 worldPositionOnDown;
    private Vector3 wantedPosition = Vector3.zero;
    private WorldMovementSettings worldMovementSettings = new WorldMovementSettings();

    private ILayerService layerService;

    /// <summary>
    /// Normalized zoom-out, 0 being fully zoomed in; wantedDeZoom stays in [0,
    /// maximalDeZoomNormalized] and currentDeZoom eases toward it.
    /// </summary>
    private float currentDeZoom;
    private float wantedDeZoom;
    private float maximalDeZoomNormalized;
    private float currentDeZoomVelocity;

    /// <summary>
    /// Wheel zoom anchors at the cursor, PageUp and PageDown at the screen centre;
    /// ComputeWorldPosition keeps the lowest-plane point first seen there, worldPositionOnZoom,
    /// under that screen spot until the zoom settles.
    /// </summary>
    private bool isCurrentlyScrolling;
    private bool isCurrentlyZooming;
    private Vector3 targetScreenPositionOnZoom;
    private Vector3 worldPositionOnZoom;

    public Camera Camera
    {
        get
        {
            return this.worldCamera;
        }
    }

    public float FarClipPlane
    {
        get
        {
            return this.cameraSettings.FarClipPlane;
        }
    }

    public float FieldOfView
    {
        get
        {
            return this.cameraSettings.FieldOfView;
        }
    }

    public float NearClipPlane
    {
        get
        {
            return this.cameraSettings.NearClipPlane;
        }
    }

    public float Zoom
    {
        get
        {
            return this.currentDeZoom;
        }
    }

    public float Elevation { get; private set; }

    #region IWorldViewCameraController Members

    /// <summary>
    /// Only changes wantedPosition, plus zoom when forced; the camera moves on the next Update.
    /// Unless forceCenter, a target in front of the camera and inside the viewport's inner 90
    /// percent leaves it alone. Otherwise x is copied and z is pulled back by the view centre's
    /// ground distance, putting the target mid-screen.
    /// </summary>
    public void FocusCameraAt(WorldPosition worldPosition, bool forceCenter = false, bool forceNearestOrKeepDistance = true)
    {
        if (this.globalPositionningService != null)
        {
            Vector3 tilePosition = this.globalPositionningService.Get3DPosition(worldPosition);

            Vector3 viewportPosition = this.Camera.WorldToViewportPoint(tilePosition);

            // viewportPosition.z is the distance in front of the camera, so a target behind it
            // always moves the camera.
            if (!forceCenter && viewportPosition.z > 0.05f)
            {
                // Rect takes x, y, width and height, so this rectangle spans 0.05 to 0.95 on each
                // axis. The margin is on both sides.
                Rect rectangle = new Rect(0.05f, 0.05f, 0.9f, 0.9f);
                if (rectangle.Contains(viewportPosition))
                {
                    return;
                }
            }

            // Removes the world controller's offset to match wantedPosition's coordinates.
            tilePosition -= this.worldController.transform.position;
            wantedPosition.x = tilePosition.x;

            // Snaps zoom fully in and recomputes elevation and pitch before the offset below, so
            // the offset uses the new height and angle.
            if (forceCenter && forceNearestOrKeepDistance)
            {
                this.wantedDeZoom = 0f;
                this.currentDeZoom = 0f;
                this.ComputeCameraZoom();
            }

            // The current position of the camera is at the angle with the most distance
            float phi = Mathf.Deg2Rad * (90.0f - this.cameraEulerAngles.x);
            // At pitch 60, phi is 30 degrees, so from height 30 the camera sits about 17.3 units
            // toward negative z from the tile.
            float d1 = Mathf.Tan(phi) * this.cameraPosition.y;

            wantedPosition.z = tilePosition.z - d1;
        }
    }

    #endregion

    #region IBoot<IVisibilityRendererService> Members

    /// <summary>
    /// Completes in one step; throws InvalidOperationException if WorldView or WorldController is
    /// missing here, before hooking the event.
    /// </summary>
    public IEnumerator Load()
    {
        this.worldView = base.GetComponent<WorldView>();

        if (this.worldView == null)
        {
            throw new InvalidOperationException("The view camera controller is not on the view game object.");
        }

        this.worldController = base.gameObject.GetComponent<WorldController>();
        if (this.worldController == null)
        {
            throw new InvalidOperationException("The view has no World Controller component.");
        }

        this.worldView.WorldViewTechniqueChange += new EventHandler<WorldViewTechniqueChangeEventArgs>(this.WorldView_WorldViewTechniqueChanged);

        yield break;
    }

    #endregion

    #region ICameraController Members

    /// <summary>
    /// Applies the camera settings, points the camera straight down as the base pose and places it
    /// at wantedPosition at height 0. IgniteZoom then sets elevation and pitch, which Update
    /// writes; it does nothing before a layer service exists.
    /// </summary>
    public void OnBindCamera(Camera camera)
    {
        this.worldCamera = camera;
        this.cameraTransform = camera.transform;

        this.worldCamera.fieldOfView = this.FieldOfView;
        this.worldCamera.nearClipPlane = this.NearClipPlane;
        this.worldCamera.farClipPlane = this.FarClipPlane;

        this.cameraTransform.forward = new Vector3(0f, -1f, 0f);

        this.cameraEulerAngles = this.cameraTransform.eulerAngles;
        this.worldCamera.transform.position = new Vector3(this.wantedPosition.x, 0, this.wantedPosition.z);

        this.IgniteZoom();
    }

    /// <summary>
    /// Until another camera is bound, Update returns at its first check.
    /// </summary>
    public void OnUnbindCamera()
    {
        this.worldCamera = null;
        this.cameraTransform = null;
    }

    public void OnUpdateCamera()
    {
    }

    /// <summary>
    /// Aspect changes horizontal coverage and so the maximum elevation; IgniteZoom recomputes it
    /// and resets zoom fully in.
    /// </summary>
    public void OnAspectRatioChange(float aspectRatio)
    {
        this.IgniteZoom();
    }

    #endregion

    #region Behaviour Members

    protected virtual void OnDestroy()
    {
        // Removing a newly built delegate works because delegates compare by target and method.
        this.worldView.WorldViewTechniqueChange -= new EventHandler<WorldViewTechniqueChangeEventArgs>(this.WorldView_WorldViewTechniqueChanged);
        this.worldView = null;

        this.worldController = null;
        this.globalPositionningService = null;
        this.layerService = null;
    }

    #endregion

    /// <summary>
    /// Turns this frame's input into wantedDeZoom, wantedPosition and anchor changes without
    /// touching the camera. Wheel, PageDown and PageUp are tried in that order, and a held accepted
    /// press suppresses edge scrolling.
    /// </summary>
    private void CheckInput()
    {
        bool mouseCovered = false;
        if (AgeManager.IsMouseCovered)
        {
            mouseCovered = true;
        }

        bool wheelGrabbed = false;
        if (AgeManager.IsWheelGrabbed)
        {
            wheelGrabbed = true;
        }

        bool isKeyExclusive = false;
        if (AgeManager.Instance != null && AgeManager.Instance.FocusedControl != null && AgeManager.Instance.FocusedControl.IsKeyExclusive)
        {
            isKeyExclusive = true;
        }

        // Once within Epsilon of the target, the anchor is released and the value snapped, which
        // also stops Update calling ComputeCameraZoom.
        if (this.isCurrentlyScrolling || this.isCurrentlyZooming)
        {
            if (Mathf.Abs(this.currentDeZoom - this.wantedDeZoom) < Epsilon)
            {
                this.isCurrentlyScrolling = false;
                this.isCurrentlyZooming = false;
                this.currentDeZoom = this.wantedDeZoom;
            }
        }

        if (this.layerService != null)
        {
            // get the scrolling position
            float wheelDelta = Input.GetAxis("Mouse ScrollWheel");
            if ((wheelDelta != 0f) && !wheelGrabbed)
            {
                // Captured only when a wheel zoom starts, so successive ticks keep the same ground
                // point under the cursor.
                if (!this.isCurrentlyScrolling)
                {
                    this.targetScreenPositionOnZoom = Input.mousePosition;
                    this.worldPositionOnZoom = this.GetPlanePosition(this.targetScreenPositionOnZoom);
                    this.isCurrentlyZooming = false;
                    this.isCurrentlyScrolling = true;
                }

                // Scrolling up zooms in: wantedDeZoom 0.5, delta 0.1 and ZoomSpeedFactor 2 give
                // 0.3.
                this.wantedDeZoom = Mathf.Clamp(this.wantedDeZoom - (wheelDelta * this.layerService.ZoomSpeedFactor), 0f, this.maximalDeZoomNormalized);
            }
            else if (Input.GetKey(KeyCode.PageDown) && !isKeyExclusive)
            {
                // GetKey is true every frame the key is held, so PageDown lowers the dezoom by
                // ZoomGap per frame held; PageUp below raises it the same way.
                this.wantedDeZoom = Mathf.Clamp(this.wantedDeZoom - this.layerService.ZoomGap, 0f, this.maximalDeZoomNormalized);

                if (!this.isCurrentlyZooming)
                {
                    // Integer division: a 1920 by 1080 screen anchors at pixel (960, 540).
                    this.targetScreenPositionOnZoom = new Vector3(Screen.width / 2, Screen.height / 2, 0);
                    this.worldPositionOnZoom = this.GetPlanePosition(this.targetScreenPositionOnZoom);

                    this.isCurrentlyZooming = true;
                    this.isCurrentlyScrolling = false;
                }
            }
            else if (Input.GetKey(KeyCode.PageUp) && !isKeyExclusive)
            {
                this.wantedDeZoom = Mathf.Clamp(this.wantedDeZoom + this.layerService.ZoomGap, 0f, this.maximalDeZoomNormalized);

                if (!this.isCurrentlyZooming)
                {
                    this.targetScreenPositionOnZoom = new Vector3(Screen.width / 2, Screen.height / 2, 0);
                    this.worldPositionOnZoom = this.GetPlanePosition(targetScreenPositionOnZoom);

                    this.isCurrentlyZooming = true;
                    this.isCurrentlyScrolling = false;
                }
            }
        }


        Vector3 mousePosition = Input.mousePosition;

        // check drag
        if (Input.GetMouseButtonDown((int)this.worldMovementSettings.DragButton) && !mouseCovered)
        {
            // Records the tile elevation under the cursor and the matching plane hit that later
            // frames compare against.
            this.dragElevationIndex = this.GetHighlightedTileElevationIndex();
            this.worldPositionOnDown = this.GetMouseCursorPlanePosition(this.dragElevationIndex);
            this.canDrag = true;
        }
        else if (Input.GetMouseButtonUp((int)this.worldMovementSettings.DragButton))
        {
            // Ends a drag; without one, an accepted press acts as a click that selects the
            // highlighted region.
            if (this.hasDrag)
            {
                this.hasDrag = false;
            }
            else if (this.canDrag)
            {
                WorldCursor.SelectedRegion = WorldCursor.HighlightedRegion;
            }

            this.canDrag = false;
        }

        if (this.canDrag && Input.GetMouseButton((int)this.worldMovementSettings.DragButton))
        {
            if (!this.hasDrag)
            {
                // Small movements stay a click: dragging starts only once the hit on the press
                // plane moves more than DragDelta units.
                float drag = Vector3.Distance(this.GetMouseCursorPlanePosition(this.dragElevationIndex), this.worldPositionOnDown);
                if (drag > this.worldMovementSettings.DragDelta)
                {
                    this.hasDrag = true;
                }
            }
            else if (this.hasDrag)
            {
                this.DragWorld();
            }
        }

        // check edge scrolling
        else if (this.worldMovementSettings.EnableEdgeScrolling && !mouseCovered && Cyrotor.Unity.Framework.Application.HasFocus && Screen.fullScreen)
        {
            // This is the else branch of the drag test, so it never runs during a held accepted
            // press, and it needs fullscreen and focus. The velocity eases toward -step, step or
            // 0.
            float step = this.worldMovementSettings.EdgeScrollingSpeedCoef * Time.deltaTime;

            // The border lies EdgeScrollingBorderSize pixels inside each edge; a cursor off screen
            // matches neither side, and the velocity eases to 0.
            if (mousePosition.x < this.worldMovementSettings.EdgeScrollingBorderSize && mousePosition.x >= 0)
            {
                this.currentEdgeScrollingVelocity.x = Mathf.SmoothDamp(
                    this.currentEdgeScrollingVelocity.x,
                    -step,
                    ref this.currentEdgeScrollingAcceleration.x,
                    this.worldMovementSettings.EdgeScrollingSmoothCoef);
            }
            else if (mousePosition.x > Screen.width - 1 - this.worldMovementSettings.EdgeScrollingBorderSize && mousePosition.x <= Screen.width)
            {
                this.currentEdgeScrollingVelocity.x = Mathf.SmoothDamp(
                    this.currentEdgeScrollingVelocity.x,
                    step,
                    ref this.currentEdgeScrollingAcceleration.x,
                    this.worldMovementSettings.EdgeScrollingSmoothCoef);
            }
            else
            {
                this.currentEdgeScrollingVelocity.x = Mathf.SmoothDamp(
                    this.currentEdgeScrollingVelocity.x,
                    0,
                    ref this.currentEdgeScrollingAcceleration.x,
                    this.worldMovementSettings.EdgeScrollingSmoothCoef);
            }

            this.wantedPosition.x += this.currentEdgeScrollingVelocity.x;

            // Screen y starts at the bottom, so the bottom border scrolls toward negative z.
            if (mousePosition.y < this.worldMovementSettings.EdgeScrollingBorderSize && mousePosition.y >= 0)
            {
                this.currentEdgeScrollingVelocity.z = Mathf.SmoothDamp(
                    this.currentEdgeScrollingVelocity.z,
                    -step,
                    ref this.currentEdgeScrollingAcceleration.z,
                    this.worldMovementSettings.EdgeScrollingSmoothCoef);
            }
            else if (mousePosition.y > Screen.height - 1 - worldMovementSettings.EdgeScrollingBorderSize && mousePosition.y <= Screen.height)
            {
                this.currentEdgeScrollingVelocity.z = Mathf.SmoothDamp(
                    this.currentEdgeScrollingVelocity.z,
                    step,
                    ref this.currentEdgeScrollingAcceleration.z,
                    this.worldMovementSettings.EdgeScrollingSmoothCoef);
            }
            else
            {
                this.currentEdgeScrollingVelocity.z = Mathf.SmoothDamp(
                    this.currentEdgeScrollingVelocity.z,
                    0,
                    ref this.currentEdgeScrollingAcceleration.z,
                    this.worldMovementSettings.EdgeScrollingSmoothCoef);
            }

            this.wantedPosition.z += this.currentEdgeScrollingVelocity.z;
        }

        // Axis movement
        if (!this.hasDrag && !isKeyExclusive && !mouseCovered)
        {
            // The press point and zoom anchor shift with the camera, so the drag threshold and
            // anchored zoom measure against the moved view. AxisMoveSpeedCoef 50 at 0.02 s per
            // frame moves 1 unit per frame at full deflection.
            float maxStep = this.worldMovementSettings.AxisMoveSpeedCoef * Time.deltaTime;
            float stepX = maxStep * Input.GetAxis("Horizontal");
            float stepY = maxStep * Input.GetAxis("Vertical");

            Vector3 displacement = new Vector3(stepX, 0f, stepY);
            this.wantedPosition += displacement;
            this.worldPositionOnDown += displacement;
            this.worldPositionOnZoom += displacement;
        }
    }

    /// <summary>
    /// Eases currentDeZoom, then maps it to elevation through CameraElevationCurve:
    /// MinimumElevation 10, range 40 and curve value 0.5 give 30. The results are only stored, for
    /// Update to apply.
    /// </summary>
    private void ComputeCameraZoom()
    {
        if (this.layerService != null)
        {
            if (this.currentDeZoom != this.wantedDeZoom)
            {
                this.currentDeZoom = Mathf.SmoothDamp(this.currentDeZoom, this.wantedDeZoom, ref this.currentDeZoomVelocity, this.layerService.ZoomSmoothSpeed);
            }

            float elevationFactor = this.layerService.CameraElevationCurve.Evaluate(this.currentDeZoom);
            float currentElevation = this.worldMovementSettings.MinimumElevation + (elevationFactor * this.worldMovementSettings.ElevationRange);
            // The orientation curve is sampled at the elevation in world units, not at the dezoom,
            // and blends between the two limit angles.
            float cameraAngle = this.layerService.AngleAtMinimalElevation + (this.layerService.CameraOrientationCurve.Evaluate(currentElevation) * (this.layerService.AngleAtMaximalElevation - this.layerService.AngleAtMinimalElevation));

            this.cameraPosition.y = currentElevation;
            this.cameraEulerAngles.x = cameraAngle;

            this.Elevation = currentElevation;
        }
    }

    private void UpdateZoomDescriptors()
    {
        if (this.layerService != null)
        {
            this.layerService.UpdateZoomDescriptors(this.currentDeZoom);
        }
    }

    /// <summary>
    /// Highest straight-down camera height whose view fits the world rectangle; needs a bound
    /// camera. Field of view 60 gives halfHeightZ 0.577, so height 100 and patch height 10 give
    /// (100 - 5) * 0.5 / 0.577 = 82.3 on z; the smaller axis value wins.
    /// </summary>
    private float ComputeMaximumElevation()
    {
        if (this.worldController == null)
        {
            return 0;
        }

        Rect rectangle = this.worldController.WorldRectangle;

        float patchWidth = this.worldController.WorldPatchSize.x;
        float patchOffset = patchWidth * 0.5f;
        float patchHeight = this.worldController.WorldPatchSize.y;
        float patchHalfHeight = patchHeight * 0.5f;

        // field of view and no zoom
        float fieldOfView = Mathf.Deg2Rad * this.worldCamera.fieldOfView;

        // half height on z axis
        float halfHeightZ = Mathf.Tan(fieldOfView * 0.5f);

        // half width on x axis
        float halfWidthX = halfHeightZ * this.worldCamera.aspect;

        // distance on west and east direction
        float distancePlaneX = ((rectangle.width - patchWidth - patchOffset) * 0.5f) / halfWidthX;

        // distance on south and north direction
        float distancePlaneZ = ((rectangle.height - patchHalfHeight) * 0.5f) / halfHeightZ;

        // take the nearest plane on each camera edge
        float distanceMinimum = Mathf.Min(distancePlaneZ, distancePlaneX);

        // don't forget the maximum elevation field
        float distanceMaximum = Mathf.Min(distanceMinimum, this.worldMovementSettings.MaximumElevation);
        // At least one unit above MinimumElevation, so IgniteZoom's ratio is positive for a
        // positive ElevationRange.
        distanceMaximum = Mathf.Max(distanceMaximum, this.worldMovementSettings.MinimumElevation + 1.0f);

        return distanceMaximum;
    }

    /// <summary>
    /// During an anchored zoom, first shifts the camera by the gap between the anchor's original
    /// ground point and where its screen spot now lands, so that point holds still as elevation
    /// changes. Then clamps z so the view's far and near edges stay in the world, and x too unless
    /// the world is cyclic.
    /// </summary>
    private void ComputeWorldPosition()
    {
        // zoom on cursor
        if (this.isCurrentlyScrolling || this.isCurrentlyZooming)
        {
            Vector3 planePosition = this.GetPlanePosition(this.targetScreenPositionOnZoom);
            this.wantedPosition += (this.worldPositionOnZoom - planePosition);
        }

        float fieldOfView = Mathf.Deg2Rad * this.worldCamera.fieldOfView;

        // half height on z axis
        float halfHeightZ = Mathf.Tan(fieldOfView * 0.5f);

        // half width on x axis
        float halfWidthX = halfHeightZ * this.worldCamera.aspect;

        // field of view and no zoom
        float phi = Mathf.Deg2Rad * (90.0f - this.cameraEulerAngles.x);

        // height of the boat on the world minus the height of the height map
        float additionalHeight = 2.0f;

        // additional strech of the camera
        float patchFieldHeightZ = 10f;

        // distance of the proximity camera regarding the camera height on the east west direction
        float d1 = Mathf.Tan(phi + (fieldOfView * 0.35f)) * (this.cameraPosition.y - additionalHeight);

        // distance of the proximity camera regarding the camera height on the east west direction and the field of patch on top
        float d2 = (Mathf.Tan(phi + (fieldOfView * 0.5f)) * (this.cameraPosition.y - additionalHeight)) - patchFieldHeightZ;

        // choose the greatest distance because the field on the eat west direction is also greater
        float d3 = Math.Max(d1, d2);

        // distance of the far away camera regarding the camera height on the east west direction
        // additional strech of the camera of 50 cm
        float d4 = (Mathf.Tan(phi - (fieldOfView * 0.5f)) * this.cameraPosition.y) - 0.5f;

        // Field of view 60, pitch 60 and height 30 give d1 = tan 51 * 28 = 34.6, d2 = tan 60 * 28
        // - 10 = 38.5, d3 = 38.5 and d4 = -0.5, so z stays within [0.5, height - 38.5].
        Rect worldRectangle = this.worldController.WorldRectangle;

        // test the z axis bounds
        float c5 = worldRectangle.height;
        float c6 = 0;
        // d3 reaches the screen's top edge and d4 its bottom; on a world too short for both, the
        // far bound wins.
        if (this.wantedPosition.z + d3 > c5)
        {
            this.wantedPosition.z = c5 - d3;
        }
        else if (this.wantedPosition.z + d4 < c6)
        {
            this.wantedPosition.z = c6 - d4;
        }

        if (!this.worldController.World.WorldParameters.IsCyclicWorld)
        {
            // test the x axis bounds
            float c9 = 15f;

            // coverage on east
            float c12 = halfWidthX * this.cameraPosition.y * 0.7f;
            // halfWidthX 1.03 at height 30 covers 30.8, so c14 = max(21.6, 15.8) = 21.6 and x
            // stays within [21.6, width - 21.6].
            float c13 = (halfWidthX * this.cameraPosition.y) - c9;
            float c14 = Math.Max(c12, c13);

            // coverage on west
            float c15 = -c14;

            float c16 = 0f;
            float c17 = worldRectangle.width;

            if (this.wantedPosition.x + c14 > c17)
            {
                this.wantedPosition.x = c17 - c14;
            }
            else if (this.wantedPosition.x + c15 < c16)
            {
                this.wantedPosition.x = c16 - c15;
            }
        }

        // Keeps the world controller at zero local position, writing only on change.
        if (this.worldController.transform.localPosition != Vector3.zero)
        {
            this.worldController.transform.localPosition = Vector3.zero;
        }

        this.cameraPosition = new Vector3(this.wantedPosition.x, this.cameraPosition.y, this.wantedPosition.z);
    }

    /// <summary>
    /// Moves the camera against the cursor's motion on the press plane, so the grabbed ground
    /// follows the cursor: a hit 3 units east of the press point moves wantedPosition 3 units west.
    /// Uses hitPoints from this Update's RayCastWorld.
    /// </summary>
    private void DragWorld()
    {
        Vector3 planePosition = this.GetMouseCursorPlanePosition(this.dragElevationIndex);
        this.wantedPosition -= (planePosition - this.worldPositionOnDown);
    }

    /// <summary>
    /// Binary search over [min, max] for the time where an increasing curve reaches valueToFind.
    /// Bounds step Epsilon past the midpoint until they cross, then min is returned; the
    /// float.Epsilon test is in effect exact equality.
    /// </summary>
    private float FindValueInCurve(AnimationCurve curve, float min, float max, float valueToFind)
    {
        if (curve == null)
        {
            throw new ArgumentNullException("curve");
        }

        while (min <= max)
        {
            float mid = (min + max) / 2;

            float eval = curve.Evaluate(mid) - valueToFind;

            if (Mathf.Abs(eval) < float.Epsilon)
            {
                return mid;
            }

            if (eval < 0)
            {
                min = mid + Epsilon;
            }
            else
            {
                max = mid - Epsilon;
            }
        }

        return min;
    }

    /// <summary>
    /// Elevation as a plane index: elevation 3 with MinElevation -2 gives 5; a cursor off the map
    /// gives 0.
    /// </summary>
    private int GetHighlightedTileElevationIndex()
    {
        if (WorldCursor.HighlightedWorldPosition.Row < 0 ||
            WorldCursor.HighlightedWorldPosition.Row >= this.worldController.WorldMapHeight ||
            WorldCursor.HighlightedWorldPosition.Column < 0 ||
            WorldCursor.HighlightedWorldPosition.Column >= this.worldController.WorldMapWidth)
        {
            return 0;
        }

        return this.worldController.ElevationMap.GetValue(
                WorldCursor.HighlightedWorldPosition.Row,
                WorldCursor.HighlightedWorldPosition.Column) - this.worldController.MinElevation;
    }

    /// <summary>
    /// Returns the zero vector when the planes are unbuilt or the index is out of range.
    /// </summary>
    private Vector3 GetMouseCursorPlanePosition(int elevationIndex)
    {
        if (this.hitPoints == null || elevationIndex >= this.hitPoints.Length || elevationIndex < 0)
        {
            return Vector3.zero;
        }

        return this.hitPoints[elevationIndex];
    }

    /// <summary>
    /// Builds planes lazily and intersects the ray only with the lowest plane; a miss returns the
    /// zero vector.
    /// </summary>
    private Vector3 GetPlanePosition(Vector3 screenPosition)
    {
        if (this.worldPlanes == null)
        {
            this.IgniteWorldPlanes();
        }

        if (this.worldPlanes == null || this.worldPlanes.Length == 0)
        {
            return Vector3.zero;
        }

        Ray ray = this.worldCamera.ScreenPointToRay(screenPosition);
        float hits = 0f;

        if (this.worldPlanes[0].Raycast(ray, out hits))
        {
            return ray.GetPoint(hits);
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Plane(Vector3.down, d) holds the points with y equal to d, so plane i lies at (MinElevation
    /// + i) * ElevationHeight; MinElevation -2 and MaxElevation 3 give six planes.
    /// </summary>
    private void IgniteWorldPlanes()
    {
        this.hitPoints = new Vector3[this.worldController.MaxElevation - this.worldController.MinElevation + 1];
        this.worldPlanes = new Plane[this.worldController.MaxElevation - this.worldController.MinElevation + 1];
        for (int i = 0; i < this.worldPlanes.Length; i++)
        {
            this.worldPlanes[i] = new Plane(Vector3.down, (this.worldController.MinElevation + i) * WorldView.ElevationHeight);
        }
    }

    /// <summary>
    /// Finds the dezoom at which CameraElevationCurve reaches the maximum elevation's ratio and
    /// makes it the zoom ceiling. Then trims the zoom descriptors to it and resets zoom fully in. A
    /// keyless curve keeps the previous ceiling.
    /// </summary>
    private void IgniteZoom()
    {
        if (this.layerService != null)
        {
            // Assume "maxElevation" is an elevation, taking into account
            // the field of view and aspect ratio on the current terrain.
            float maxElevation = this.ComputeMaximumElevation();

            // Express elevation as a 0..1 value relative to our full range.
            float maxElevationRatio = (maxElevation - this.worldMovementSettings.MinimumElevation) / this.worldMovementSettings.ElevationRange;

            // A key within Epsilon gives its own time; the first key above the ratio searches back
            // to the previous key, or gives 0 at index 0; past the last key the search runs to 1.
            // Ratio 0.5 with keys (0,0), (0.5,0.25), (1,1) searches times 0.5 to 1.
            for (int i = 0; i < this.layerService.CameraElevationCurve.length; i++)
            {
                // Found the key we are looking for. Take it.
                if (Mathf.Abs(this.layerService.CameraElevationCurve[i].value - maxElevationRatio) < Epsilon)
                {
                    this.maximalDeZoomNormalized = this.layerService.CameraElevationCurve[i].time;
                    break;
                }
                // Did we cross the key effective max height? Find the widening perspective point.
                else if (this.layerService.CameraElevationCurve[i].value > maxElevationRatio)
                {
                    // If there is none, like if the camera is lower than our lowest mark, just return the first one.
                    if (i == 0)
                    {
                        this.maximalDeZoomNormalized = 0.0f;
                        break;
                    }

                    this.maximalDeZoomNormalized = this.FindValueInCurve(this.layerService.CameraElevationCurve, this.layerService.CameraElevationCurve[i - 1].time, this.layerService.CameraElevationCurve[i].time, maxElevationRatio);
                    break;
                }
                else if (i == this.layerService.CameraElevationCurve.length - 1)
                {
                    this.maximalDeZoomNormalized = this.FindValueInCurve(this.layerService.CameraElevationCurve, this.layerService.CameraElevationCurve[i].time, 1, maxElevationRatio);
                    break;
                }
            }

            this.layerService.TrimZoomDescriptors(this.maximalDeZoomNormalized);

            this.currentDeZoom = 0.0f;
            this.wantedDeZoom = 0.0f;

            this.ComputeCameraZoom();
        }
    }

    /// <summary>
    /// Highlights the tile and region under MousePickedPosition, then intersects the mouse ray with
    /// every plane from top to bottom, keeping each hit for dragging; planes it misses keep their
    /// old entries.
    /// </summary>
    private void RayCastWorld()
    {
        if (this.worldController.ElevationMap == null || this.globalPositionningService == null || this.worldPlanes == null || this.worldCamera == null)
        {
            return;
        }

        // ray cast !
        Ray ray = this.worldCamera.ScreenPointToRay(Input.mousePosition);
        WorldPosition tile = this.globalPositionningService.GetWorldPosition(WorldCursor.MousePickedPosition);

        if (tile.IsValid)
        {
            int regionIndex = this.worldController.RegionMap.GetValue(tile.Row, tile.Column);
            WorldCursor.HighlightedWorldPosition = new WorldPosition(tile);

            // An index outside World.Regions leaves HighlightedRegion unchanged.
            if (regionIndex >= 0 && regionIndex < this.worldController.World.Regions.Length)
            {
                WorldCursor.HighlightedRegion = this.worldController.World.Regions[regionIndex];
            }
        }

        this.hitPointWithCorrectAltitudeIndex = -1;

        // we test with all the planes, from top to bottom because in the map there is bumps, and we could missed a tile
        for (int i = this.worldPlanes.Length - 1; i >= 0; i--)
        {
            float hit = 0f;

            if (!this.worldPlanes[i].Raycast(ray, out hit))
            {
                continue;
            }

            this.hitPoints[i] = ray.GetPoint(hit);

            // Only the highest qualifying plane is recorded; lower ones still store their hits.
            if (this.hitPointWithCorrectAltitudeIndex == -1)
            {
                WorldPosition tileNearTarget = globalPositionningService.GetWorldPosition(this.hitPoints[i]);

                if (!tileNearTarget.IsValid)
                {
                    continue;
                }

                // on the first try the elevation is below the hit point so this plane is wrong
                if (this.worldController.ElevationMap.GetValue(tileNearTarget.Row, tileNearTarget.Column) < this.worldController.MinElevation + i)
                {
                    continue;
                }

                this.hitPointWithCorrectAltitudeIndex = i;
            }
        }
    }

    /// <summary>
    /// Pushes the stored pose before raycasting, reads input, applies x and z, eases zoom, takes
    /// yaw from DeltaAzimut and clamps. Only then does it publish shader globals and zoom
    /// descriptors, so they see this frame's final pose.
    /// </summary>
    private void Update()
    {
        if (this.worldCamera == null || this.worldController == null || this.worldController.World == null)
        {
            return;
        }

        if (this.layerService == null)
        {
            return;
        }

        bool mouseCovered = false;
        if (AgeManager.IsMouseCovered)
        {
            mouseCovered = true;
        }

        bool wheelGrabbed = false;
        if (AgeManager.IsWheelGrabbed)
        {
            wheelGrabbed = true;
        }

        // Lost application focus counts as a covered cursor.
        if (!Cyrotor.Unity.Framework.Application.HasFocus)
        {
            mouseCovered = true;
        }

        // reset position to sync with the external camera changes / only for debug
        if (this.cameraTransform.position != this.cameraPosition)
        {
            this.cameraTransform.position = this.cameraPosition;
        }

        // reset orientation to sync with the external camera changes / only for debug
        if (this.cameraTransform.eulerAngles != this.cameraEulerAngles)
        {
            this.cameraTransform.eulerAngles = this.cameraEulerAngles;
        }

        // ray cast world tile under mouse cursor
        if (!mouseCovered || hasDrag)
        {
            // A running drag keeps raycasting even over the interface, so it continues there.
            this.RayCastWorld();
        }

        // check the input for keyboard or mouse if the level is not at top
        if (this.worldPlanes != null)
        {
            this.CheckInput();
        }

        this.cameraPosition = new Vector3(this.wantedPosition.x, this.cameraPosition.y, this.wantedPosition.z);

        if (this.cameraTransform.position != this.cameraPosition)
        {
            this.cameraTransform.position = this.cameraPosition;
        }

        if (this.cameraTransform.eulerAngles != this.cameraEulerAngles)
        {
            this.cameraTransform.eulerAngles = this.cameraEulerAngles;
        }

        // only of there is a zoom delta
        if (this.currentDeZoom != this.wantedDeZoom)
        {
            this.ComputeCameraZoom();
        }

        // the camera is on a circular routine around the origin (0,0,0)
        if (this.layerService != null)
        {
            this.cameraEulerAngles.y = this.layerService.DeltaAzimut;
        }
        this.cameraPosition = new Vector3(this.wantedPosition.x, this.cameraPosition.y, this.wantedPosition.z);

        if (this.cameraTransform.position != this.cameraPosition)
        {
            this.cameraTransform.position = this.cameraPosition;
        }

        if (this.cameraTransform.eulerAngles != this.cameraEulerAngles)
        {
            this.cameraTransform.eulerAngles = this.cameraEulerAngles;
        }

        // Skipped only when the wheel is grabbed and the cursor is covered at once.
        if (!wheelGrabbed || !mouseCovered)
        {
            this.ComputeWorldPosition();
        }

        if (this.cameraTransform.position != this.cameraPosition)
        {
            this.cameraTransform.position = this.cameraPosition;
        }

        if (this.cameraTransform.eulerAngles != this.cameraEulerAngles)
        {
            this.cameraTransform.eulerAngles = this.cameraEulerAngles;
        }

        // Pass projection parameters to vegetation shader
        Shader.SetGlobalMatrix(WorldViewCameraController.Camera2WorldShaderParamName, this.worldCamera.cameraToWorldMatrix);
        Shader.SetGlobalVector(WorldViewCameraController.CameraPosShaderParamName, this.worldCamera.transform.position);

        // Receives this frame's final currentDeZoom.
        this.UpdateZoomDescriptors();
    }

    /// <summary>
    /// Clears both services first, so a release leaves Update returning early. Planes are built
    /// before IgniteZoom, which needs layerService set. Initial focus is the main city, centred and
    /// fully zoomed in; otherwise the first army, moved to only if it lies outside the view's inner
    /// area.
    /// </summary>
    private void WorldView_WorldViewTechniqueChanged(object sender, WorldViewTechniqueChangeEventArgs e)
    {
        this.globalPositionningService = null;
        this.layerService = null;

        if (e.WorldViewTechnique == null || e.Action == WorldViewTechniqueChangeAction.Released || e.Action == WorldViewTechniqueChangeAction.Releasing)
        {
            return;
        }

        this.globalPositionningService = e.WorldViewTechnique.Services.GetService<IGlobalPositionningService>();

        //////////////////////////////////////////////////////////////////////////
        // Moved the settings here for code secure programming rule
        //
        this.worldMovementSettings = e.WorldViewTechnique.WorldMovementSettings;
        this.cameraSettings = e.WorldViewTechnique.CameraSettings;

        this.worldCamera.fieldOfView = this.FieldOfView;
        this.worldCamera.nearClipPlane = this.NearClipPlane;
        this.worldCamera.farClipPlane = this.FarClipPlane;

        this.IgniteWorldPlanes();

        this.layerService = e.WorldViewTechnique.Services.GetService<ILayerService>();

        this.IgniteZoom();

        //////////////////////////////////////////////////////////////////////////
        // Initial camera position
        //
        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        IPlayerControllerRepositoryService playerControllerRepositoryService = gameService.Game.Services.GetService<IPlayerControllerRepositoryService>();

        var interior = playerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfTheInterior>();
        if (interior.MainCity != null)
        {
            this.FocusCameraAt(interior.MainCity.WorldPosition, true, true);
        }
        else
        {
            var defense = playerControllerRepositoryService.ActivePlayerController.Empire.GetAgency<DepartmentOfDefense>();
            if (defense.Armies.Count > 0)
            {
                this.FocusCameraAt(defense.Armies[0].WorldPosition, forceNearestOrKeepDistance: true);
            }
        }
    }
}
