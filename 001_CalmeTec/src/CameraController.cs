/*
 * Places the camera on an orbit around a focus object, described by an angle in degrees, a
 * horizontal radius and a height offset, all held in Position. Awake, or the first non-null Focus
 * assignment, works out the starting angle, radius and height from where the camera already sits
 * relative to the focus. Each Update either eases Position toward a target set by MoveTo, or
 * applies joystick and pointer-drag input. It then clamps the height and rebuilds FocusOffset.
 * LateUpdate adds that offset to the focus position and aims the camera at the focus. An optional
 * CardinalRefocuser on the same object adjusts angles for animated moves and after input.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CalmeTec;
using NaughtyAttributes;
using Rewired;

/// Orbits the camera around a focus object. Supports joystick and
/// mouse/touch input as well as limiting height, etc.
public class CameraController : MonoBehaviour, IClickHandler
{
    // Focus object to orbit around.
    [SerializeField]
    GameObject _focus;
    /// <summary>
    /// The setter recomputes offsets only the first time a non-null object is given; later
    /// assignments just switch the target and keep the current orbit.
    /// </summary>
    public GameObject Focus
    {
        get { return _focus; }
        set { InitFromFocus(value); _focus = value; }
    }

    // Input sensitivities.
    [SerializeField]
    float joystickXSensitivity = 12f;
    [SerializeField]
    float joystickYSensitivity = 1f;
    [SerializeField]
    float pointerXSensitivity = 400f;
    [SerializeField]
    float pointerYSensitivity = 4f;

    // Limit height to above this threshold.
    [SerializeField]
    float minWorldHeight = .5f;

    // Radius of orbit is scaled in relation to height ([-1, 1]) with this curve.
    [SerializeField]
    AnimationCurve radiusMultiplierFromHeight = new AnimationCurve(
        new Keyframe(-1, 1), new Keyframe(1, 1));

    // Threshold in units before pointer drag starts moving.
    [SerializeField]
    float pointerMoveThreshold = .02f;

    // Whether dragging a pointer rotates the camera.
    public bool PointerControlEnabled = true;

    // Move time range.
    [SerializeField]
    float moveTimeMin = .1f;
    [SerializeField]
    float moveTimeMax = .6f;
    [NonSerialized]
    public float MoveTime = .5f;

    /// private state

    bool PointerThresholdReached;
    float OriginalHeight;
    float OriginalRadius;
    public CameraControllerPosition Position;
    bool Initialized; // true once initialized
    CameraControllerPosition MoveTargetPosition;
    float MoveAngleVel;
    Pointer PointerBeingDragged;
    Vector3 PointerDownPos;
    float PointerDownHeight;
    float PointerDownAngle;
    bool PointerMovedCamera;
    public bool Moving { get; private set; }
    float YSmoothVelocity;
    Vector3 FocusOffset;

    // Rewired player accessor.
    LazyInitRewiredPlayer _Player;
    Player Player { get { return _Player.Get(0); } }

    // Decides where the camera stops turning when animating
    public CardinalRefocuser Refocuser { get; private set; }

    // Radii to cycle through with the developer toggle key.
    [ReorderableList]
    [SerializeField]
    List<float> ToggleableRadius;
    /// <summary>
    /// Entry 0 of ToggleableRadius is the starting radius, which InitFromFocus inserts there.
    /// </summary>
    int ToggleableRadiusIndex;
    float RadiusVel;

    public int ClickHandlerPriority { get { return 0; } }

    // Figures out initial offsets from focus object.
    void InitFromFocus(GameObject value)
    {
        // This runs at most once, because Initialized stays true afterwards; a null focus at Awake
        // defers setup to the first non-null Focus assignment.
        if (value == null || Initialized) return;

        Initialized = true;

        FocusOffset = transform.position - value.transform.position;
        OriginalHeight = FocusOffset.y;
        // Radius is the horizontal distance only, and the vertical part is kept in OriginalHeight.
        // For example, an offset of (3, 2, 4) gives radius 5 and height 2.
        Position.Radius = Mathf.Sqrt(
            FocusOffset.x * FocusOffset.x + FocusOffset.z * FocusOffset.z);
        OriginalRadius = Position.Radius;

        ToggleableRadius.Insert(0, OriginalRadius);

        // this is set to literally 0 so as not to be influenced by the
        // original transform positions
        Position.HeightOffset = 0;

        // initialize position
        Position.Angle = Mathf.Rad2Deg * Mathf.Atan2(FocusOffset.z, FocusOffset.x);

        if (Refocuser != null)
            Refocuser.ResetRefocusAngle(Position.Angle);
    }

    public void Awake()
    {
        Refocuser = GetComponent<CardinalRefocuser>();
        InitFromFocus(_focus);
    }

    // Animate from one camera position to another.
    public void MoveTo(float angle, float radius)
    {
        // The refocuser may replace the requested angle with one of its stopping angles before it
        // becomes the target.
        if (Refocuser != null)
            angle = Refocuser.GetNearestRefocusAngle(angle);

        Moving = true;
        MoveTargetPosition.Angle = angle;
        MoveTargetPosition.Radius = radius;

        // normalize radii so that zooming in/out is the same distance
        float radiusRatio =
            radius / Position.Radius;
        if (radiusRatio < 1)
            radiusRatio = 1 / radiusRatio;

        // The larger of the angle fraction and the zoom fraction sets the time. With the defaults,
        // a 90 degree turn with no zoom gives Lerp(0.1, 0.6, 0.5) = 0.35 seconds, and any zoom by
        // a factor of 2 or more uses the full 0.6.
        MoveTime = Mathf.Lerp(moveTimeMin, moveTimeMax, Mathf.Max(
            // lerp by angle travelled
            Mathf.Clamp01(Mathf.Abs(Mathf.DeltaAngle(angle, Position.Angle)) / 180.0f),
            // lerp by distance travelled
            Mathf.Clamp01(radiusRatio - 1)));

        // Velocities left from an earlier animation are cleared so that SmoothDamp starts from
        // rest.
        MoveAngleVel = 0;
        RadiusVel = 0;
    }

    // Stops animateding.
    public void AbortMoveAnimation()
    {
        if (Moving)
        {
            Moving = false;
            if (Refocuser != null)
                Refocuser.ResetRefocusAngle(Position.Angle);
        }
    }

    // Stops animating and applies the final value.
    public void SkipMoveAnimation()
    {
        if (Moving)
        {
            Moving = false;
            // Only the angle jumps to the target; radius and height stay as they are.
            Position.Angle = MoveTargetPosition.Angle;
            if (Refocuser != null)
                Refocuser.ResetRefocusAngle(Position.Angle);
        }
    }

    public CameraControllerPosition GetPosition()
    {
        return Position;
    }

    /// Updates from joysticks. Returns true if there was joystick movement.
    bool UpdateJoystick()
    {
        if (Player == null)
            return false;

        float vertical = Player.GetAxis("CameraVertical");

        float heightFraction = 1;
        {
            // gradually lower the height instead of a hard stop
            var keyframe = radiusMultiplierFromHeight.keys[radiusMultiplierFromHeight.keys.Length - 1];
            // Pushing further in the direction the offset already leans slows the change linearly
            // toward the limit. With the last key at 1 and an offset of 0.5, pushing up moves at
            // half speed, while pushing back toward zero stays at full speed.
            if (Mathf.Sign(vertical) == Mathf.Sign(Position.HeightOffset))
                heightFraction -= Mathf.Abs(Position.HeightOffset / keyframe.time);
        }
        Position.HeightOffset += vertical * Time.deltaTime
            * joystickYSensitivity * heightFraction;

        float horizontal = Player.GetAxis("CameraHorizontal");
        // Horizontal input within 0.1 of zero is ignored. Vertical input is always applied, but it
        // counts as engagement only beyond 0.1.
        if (Mathf.Abs(horizontal) > .1f)
        {
            // An extra factor of 5 sits on top of the sensitivity, so with the default of 12 a
            // full stick turns the camera 60 degrees per second.
            Position.Angle += horizontal * Time.deltaTime
                * joystickXSensitivity * 5;
            return true;
        }
        return Mathf.Abs(vertical) > .1f;
    }

    /// Converts a pointer position (eg mouse or touch position) to a view-size
    /// relative value.
    Vector3 GetRelativePointer(Vector3 pointerPosition)
    {
        // Dividing by width plus height keeps drag sensitivity similar across resolutions. On a
        // 1920x1080 screen, a 300-pixel position becomes 0.1.
        return pointerPosition / (Screen.width + Screen.height);
    }

    public bool OnPointerDown(Pointer pointerDown)
    {
        if (!PointerControlEnabled) return false;
        PointerBeingDragged = pointerDown;
        PointerDownPos = GetRelativePointer(pointerDown.position);
        PointerDownHeight = Position.HeightOffset;
        // Drags are applied relative to these snapshots, so the camera follows the total drag
        // distance rather than adding up per-frame deltas.
        PointerDownAngle = Position.Angle;

        // Skip threshold check.
        PointerThresholdReached = true;

        return true;
    }

    /// Updates from pointers. Returns true if there was pointer action.
    bool UpdatePointers()
    {
        if (PointerControlEnabled && PointerBeingDragged != null && PointerBeingDragged.IsDown())
        {
            if (!PointerThresholdReached)
            {
                if ((GetRelativePointer(PointerBeingDragged.position) - PointerDownPos).magnitude
                    > pointerMoveThreshold)
                {
                    PointerThresholdReached = true;
                    // Rebasing the start point stops the camera from jumping by the threshold
                    // distance when movement begins.
                    PointerDownPos = GetRelativePointer(PointerBeingDragged.position);
                }
            }
            if (PointerThresholdReached)
            {
                PointerMovedCamera = true;

                var deltaX = GetRelativePointer(PointerBeingDragged.position).x - PointerDownPos.x;
                // The negative sign makes a rightward drag decrease the angle. On 1920x1080, a
                // 300-pixel drag (0.1) turns the camera by -40 degrees with the default
                // sensitivity of 400.
                deltaX *= -pointerXSensitivity;
                Position.Angle = PointerDownAngle + deltaX;

                var deltaY = GetRelativePointer(PointerBeingDragged.position).y - PointerDownPos.y;
                // The same sign rule applies to height: an upward drag of 0.1 lowers the offset by
                // 0.4 with the default sensitivity of 4.
                deltaY *= -pointerYSensitivity;
                Position.HeightOffset = PointerDownHeight + deltaY;
            }
            else
            {
                Position.Angle = PointerDownAngle;
                Position.HeightOffset = PointerDownHeight;
            }
            return true;
        }
        // After release, or when control is disabled, the drag ends, and moving again needs a new
        // OnPointerDown.
        PointerBeingDragged = null;
        return false;
    }

    /// <summary>
    /// This stays true while a drag rotates the camera, so callers can hold back clicks. Update
    /// clears it on the first frame with no joystick or pointer engagement.
    /// </summary>
    public bool NoClicksBecauseOfCameraMovement()
    {
        return PointerMovedCamera;
    }

    // Limits height to a defined range.
    void LimitHeight(bool isControlling)
    {
        // Smooth to zero when controls not in use.
        if (isControlling)
            YSmoothVelocity = 0;
        else
            Position.HeightOffset = Mathf.SmoothDamp(
                Position.HeightOffset, 0, ref YSmoothVelocity, 1);

        // Limit to object position.
        if (_focus != null && OriginalHeight + Position.HeightOffset
            * Position.Radius
            < minWorldHeight - _focus.transform.position.y)
        {
            // The height floor compares OriginalHeight + HeightOffset * Radius with minWorldHeight
            // minus the focus height. With OriginalHeight 2, focus y 0, radius 5 and
            // minWorldHeight 0.5, the floor is (0.5 - 2) / 5 = -0.3.
            Position.HeightOffset =
                (minWorldHeight - (OriginalHeight + _focus.transform.position.y))
                / Position.Radius;
        }

        var heightMax = radiusMultiplierFromHeight.keys[radiusMultiplierFromHeight.keys.Length - 1];
        var heightMin = radiusMultiplierFromHeight.keys[0];
        // The offset is finally held within the curve's key time range, -1 to 1 by default, and
        // this range also caps the floor set above.
        if (Position.HeightOffset > heightMax.time)
            Position.HeightOffset = heightMax.time;
        if (Position.HeightOffset < heightMin.time)
            Position.HeightOffset = heightMin.time;
    }

    void Update()
    {
        bool joystickOrPointerEngaged = false;

        // While animating, the camera ignores input and drops any drag.
        if (Moving)
        {
            PointerBeingDragged = null;
            PointerMovedCamera = false;
            Position.Angle = Mathf.SmoothDampAngle(Position.Angle,
                MoveTargetPosition.Angle, ref MoveAngleVel, MoveTime);
            Position.Radius = Mathf.SmoothDamp(Position.Radius,
                MoveTargetPosition.Radius, ref RadiusVel, MoveTime);
            float radiusRatio =  Position.Radius / MoveTargetPosition.Radius;
            if (radiusRatio < 1)
                radiusRatio = 1 / radiusRatio;
            LimitHeight(false);
            // The animation stops within 1 degree of the target angle and 1 percent of the target
            // radius. AbortMoveAnimation then leaves the camera where it is instead of snapping.
            if (Mathf.Abs(Mathf.DeltaAngle(Position.Angle,
                MoveTargetPosition.Angle)) < 1
                && radiusRatio < 1.01f)
            {
                AbortMoveAnimation();
            }
        }
        else
        {
            // With developer controls on, Shift+C steps through ToggleableRadius and animates to
            // the next radius at the current angle; the index passes through ArrayUtil.WrapIndex
            // before use.
            if (CalmeTec.Singleton<GameManager>.instance != null
                && CalmeTec.Singleton<GameManager>.instance.DeveloperControlsEnabled
                && Input.GetKeyDown(KeyCode.C) && Input.GetKey(KeyCode.LeftShift)
                && ToggleableRadius.Count > 0)
            {
                ToggleableRadiusIndex++;
                CalmeTec.ArrayUtil.WrapIndex(ref ToggleableRadiusIndex, ToggleableRadius);

                MoveTo(Position.Angle, ToggleableRadius[ToggleableRadiusIndex]);
            }

            bool joystickEngaged = UpdateJoystick();
            bool pointerEngaged = UpdatePointers();
            joystickOrPointerEngaged = joystickEngaged | pointerEngaged;
            if (Refocuser != null)
                Refocuser.UpdateRefocusAngle(joystickOrPointerEngaged, ref Position.Angle);
            LimitHeight(joystickOrPointerEngaged);
        }

        // Height scales with radius, which keeps the view pitch while zooming. With OriginalHeight
        // 2, OriginalRadius 5, radius 10 and an offset of 0.1, the height is 4 + 1 = 5.
        FocusOffset.y = OriginalHeight * Position.Radius / OriginalRadius
            + Position.HeightOffset * Position.Radius;

        // The curve scales horizontal distance at the current offset, so the orbit can tighten or
        // widen as the camera rises or sinks; the default flat curve leaves it unchanged.
        var radius = Position.Radius * radiusMultiplierFromHeight.Evaluate(Position.HeightOffset);
        FocusOffset.x = Mathf.Cos(Mathf.Deg2Rad * Position.Angle) * radius;
        FocusOffset.z = Mathf.Sin(Mathf.Deg2Rad * Position.Angle) * radius;

        // The flag is cleared only after a frame with no engagement, which keeps clicks held back
        // through the frame in which a drag ends.
        if (!joystickOrPointerEngaged)
            PointerMovedCamera = false;
    }

    public void LateUpdate()
    {
        // This runs after the Update calls, so the camera follows wherever the focus moved this
        // frame.
        if (_focus != null)
        {
            transform.position = _focus.transform.position + FocusOffset;
            transform.LookAt(_focus.transform);
        }
    }

    public bool UpdatePrimaryPointerOver(Pointer pointer)
    {
        return true;
    }

    public void ClearPrimaryPointerOver()
    {
        // no-op
    }
}
