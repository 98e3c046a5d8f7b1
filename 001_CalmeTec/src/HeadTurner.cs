/*
 * Turns a character's head and the transform above it procedurally toward glance targets, a fixed
 * gaze target and a slowly drifting random direction. Once the neutral pose is recorded at the end
 * of the first frame, Update restores it every frame and LateUpdate layers the position offset,
 * fixed gaze and glance on top, so rotations never accumulate. A glance runs through In, Keep and
 * Out phases timed by HeadTurnerConfig; GlanceAt starts it, CancelGlanceIfNeeded moves it to Out
 * and ResetHead ends it at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HeadTurner : MonoBehaviour
{
    /// <summary>
    /// In blends toward the target, Keep holds it and Out blends back; None leaves the pose to
    /// Update and the fixed gaze.
    /// </summary>
    public enum GlanceState
    {
        None,
        In,
        Keep,
        Out,
    }
    
    [SerializeField]
    private Transform Head;
    
    private LookAtTarget GlanceTarget = null;
    
    private Quaternion GlanceTargetRotation;
    private Quaternion GlanceTargetRotationForParent;

    private GlanceState _CurrentGlanceState = GlanceState.None;

    public GlanceState CurrentGlanceState
    {
        get { return this._CurrentGlanceState; }
    }

    /// <summary>
    /// Progress through the current phase; it grows by deltaTime divided by the phase duration, and
    /// the phase ends once it passes 1.
    /// </summary>
    private float CurrentGlanceStateT = 0f;

    [SerializeField]
    private HeadTurnerConfig Config;

    /// <summary>
    /// Eased toward PositionOffsetTarget at OffsetMoveSpeed per second and added to the neutral
    /// head position in each LateUpdate.
    /// </summary>
    [System.NonSerialized]
    public Vector3 PositionOffset = Vector3.zero;
    [System.NonSerialized]
    public Vector3 PositionOffsetTarget = Vector3.zero;
    
    /// <summary>
    /// Pose the In phase blends from; after a cancel, it holds the glance pose that the Out phase
    /// blends toward.
    /// </summary>
    private Quaternion GlanceStartLocalRotation;
    private Quaternion GlanceStartParentLocalRotation;
    
    [System.NonSerialized]
    public bool HeadLocked = false;

    private Quaternion ParentNeutralRotation;
    private Vector3 HeadNeutralPosition;
    private Quaternion HeadNeutralRotation;

    /// <summary>
    /// The head rotation at the end of the last LateUpdate call. Use this ReadOnly field instead of transform.localRotation
    /// in any lateUdpdate that wants to deal with the unwoven result of the last LateUpdate frame.
    /// </summary>
    private Quaternion LastLocalRotation;

    /// <summary>
    /// Analogous to LastLocalRotation, but for parent.
    /// </summary>
    private Quaternion LastParentLocalRotation;

    /// <summary>
    /// PhysicsRootPositioning's position in PhysicsRootRelativeTo's local space, refreshed in each
    /// LateUpdate while both are assigned.
    /// </summary>
    public Vector3 LastPhysicsRootRelativePosition { get; private set; }

    [SerializeField]
    private Transform FixedGazeTarget;
    
    /// <summary>
    /// If true, we won't move into base rotation after glance, we'll just stick around.
    /// </summary>
    private bool KeepGlance;

    public void GlanceAt(Transform target, bool keepGlance=false)
    {
        this.GlanceAt(new LookAtTarget(target), keepGlance);
    }

    /// <summary>
    /// The target is a fixed world point at the head's current position plus the offset, so it does
    /// not follow later head movement.
    /// </summary>
    public void RelativeGlanceAt(Vector3 offset)
    {
        if (Head == null)
        {
            return;
        }
        this.GlanceAt(Head.position + offset);
    }
    
    /// <summary>
    /// Starts from the pose left by the last LateUpdate, so retargeting mid-glance blends from
    /// where the head actually was; ignored without a head or while HeadLocked is set.
    /// </summary>
    private void GlanceAt(LookAtTarget target, bool keepGlance=false)
    {
        if (Head == null || HeadLocked)
        {
            return;
        }
        GlanceStartLocalRotation = LastLocalRotation;
        GlanceStartParentLocalRotation = LastParentLocalRotation;
        
        GlanceTarget = target;
        GlanceTargetRotationForParent = GetLookAtLocalRotation(GlanceTarget, RotatedParent);
        GlanceTargetRotation = GetLookAtLocalRotation(GlanceTarget, Head);
        CurrentGlanceStateT = 0;
        _CurrentGlanceState = GlanceState.In;
        KeepGlance = keepGlance;
    }

    /// <summary>
    /// Only In and Keep are cancelled. The glance pose is applied once more and captured, so the
    /// Out phase can blend between it and the neutral or fixed-gaze pose.
    /// </summary>
    public void CancelGlanceIfNeeded()
    {
        if (_CurrentGlanceState == GlanceState.In || _CurrentGlanceState == GlanceState.Keep)
        {
            SetGlanceRotations(false);
            GlanceStartParentLocalRotation = RotatedParent.localRotation;
            GlanceStartLocalRotation = Head.localRotation;
            CurrentGlanceStateT = 0;
            _CurrentGlanceState = GlanceState.Out;
            KeepGlance = false;
        }
    }
    
    /// <summary>
    /// Snaps to the neutral pose and ends any glance without an Out phase.
    /// </summary>
    public void ResetHead()
    {
        if (Head == null)
        {
            return;
        }

        _CurrentGlanceState = GlanceState.None;
        RotatedParent.localRotation = this.ParentNeutralRotation;
        Head.localPosition = this.HeadNeutralPosition;
        Head.localRotation = this.HeadNeutralRotation;
    }

    private Quaternion GetParentRotation(Transform transform)
    {
        if(transform.parent != null)
        {
            return transform.parent.rotation;
        }
        return Quaternion.identity;
    }

    /// <summary>
    /// Head.parent, or Head.parent.parent when the config asks for it; null when there is no head.
    /// </summary>
    private Transform RotatedParent
    {
        get
        {
            if (Head == null)
            {
                return null;
            }

            if (Config.UseGrandparentInsteadOfParent)
            {
                return Head.parent.parent;
            } else
            {
                return Head.parent;
            }
        }
    }
    
    /// <summary>
    /// Local rotation whose forward axis points from the target to the head's position, made local
    /// by undoing the world rotation of forTransform's parent; a null target gives identity.
    /// </summary>
    private Quaternion GetLookAtLocalRotation(LookAtTarget lookAtTarget, Transform forTransform)
    {
        if (lookAtTarget != null)
        {
            return Quaternion.Inverse(GetParentRotation(forTransform)) *
                    Quaternion.LookRotation(Head.position - lookAtTarget.Position);
        }

        return Quaternion.identity;
    }
    
    /// <summary>
    /// Turns at most maxTurnAngle degrees from the current local rotation, and at most
    /// maxTurnMultiplier of the full turn. Example: diff 40, max 20, multiplier 0.3 gives
    /// angleLimitedFraction 0.5, then 0.3 of the way.
    /// </summary>
    private Quaternion GetLimitedRotationTowardsTarget(Quaternion targetRotation, Transform forTransform, float maxTurnAngle, float maxTurnMultiplier=1)
    {
        // Inside LateUpdate the current local rotation is the neutral or fixed-gaze pose set that
        // frame, so the limit never accumulates. A zero diff with a positive limit gives an
        // infinite ratio, which is clamped to 1 and leaves the multiplier to decide.
        var diff = Quaternion.Angle(targetRotation, forTransform.localRotation);
        var angleLimitedFraction = Mathf.Min(maxTurnAngle / diff, 1);
        var turnFraction = Mathf.Min(maxTurnMultiplier, angleLimitedFraction);
        if (turnFraction < 1)
        {
            targetRotation = Quaternion.Slerp(forTransform.localRotation, targetRotation, turnFraction);
        }

        return targetRotation;
    }

    private void Awake()
    {
        // Deferred so the neutral pose is read at the end of the first frame; Update and
        // LateUpdate wait for HasInitialized.
        StartCoroutine(InitAfter(0.5f));
    }

    private IEnumerator InitAfter(float duration)
    {
        yield return new WaitForEndOfFrame();
        if (Head == null)
        {
            yield break;
        }
        HasInitialized = true;
        ParentNeutralRotation = this.RotatedParent.localRotation;
        HeadNeutralPosition = Head.localPosition;
        HeadNeutralRotation = Head.localRotation;
        LastLocalRotation = Head.localRotation;
        LastParentLocalRotation = RotatedParent.localRotation;
        RandomRotationOffsetTarget = Vector3.forward;
        CurrentRandomRotation = Quaternion.identity;
        StartCoroutine(UpdateRandomOffset());
    }

    private bool HasInitialized;

    private void Update()
    {
        if (!HasInitialized)
        {
            return;
        }
        if (Head == null)
        {
            return;
        }
        
        this.RotatedParent.localRotation = this.ParentNeutralRotation;
        Head.localPosition = this.HeadNeutralPosition;
        Head.localRotation = this.HeadNeutralRotation;

        // Smooth-damps the drift toward its target with a smoothing time of 0.5 seconds, and adds
        // a small vertical sine wobble of amplitude 0.02 at 1.2 radians per second.
        CurrentRandomRotationOffset = Vector3.SmoothDamp(CurrentRandomRotationOffset, RandomRotationOffsetTarget,
            ref CurrentRandomRotationVelocity, 0.5f);
        CurrentRandomRotation = Quaternion.LookRotation(CurrentRandomRotationOffset + Vector3.up * Mathf.Sin(Time.time * 1.2f) * 0.02f);
    }
    
    /// <summary>
    /// We make heads occasionally point in new random directions
    /// </summary>
    private Vector3 RandomRotationOffsetTarget;
    private Quaternion CurrentRandomRotation;
    private Vector3 CurrentRandomRotationVelocity;
    private Vector3 CurrentRandomRotationOffset;

    private IEnumerator UpdateRandomOffset()
    {
        while (true)
        {
            // Every 2.5 to 4 seconds it picks a forward direction whose sideways and vertical
            // parts each lie within ±0.1, so each axis tilts at most about 5.7 degrees (atan 0.1).
            yield return new WaitForSeconds(Random.Range(2.5f, 4f));
            RandomRotationOffsetTarget = new Vector3(0.1f * Random.Range(-1f, 1f), 0.1f * Random.Range(-1f, 1f), 1);
        }
    }

    [SerializeField]
    private Transform PhysicsRootRelativeTo;
    
    [SerializeField]
    private Transform PhysicsRootPositioning;
    
    /// <summary>
    /// Keep uses the angle-limited target directly; In slerps from the glance start pose to that
    /// target by the GlanceIn curve at the phase progress. Other phases give identity, and callers
    /// never ask for them.
    /// </summary>
    private Quaternion GetGlanceHeadRotation(Quaternion targetRotation)
    {
        if (_CurrentGlanceState == GlanceState.Keep)
        {
            return GetLimitedRotationTowardsTarget(targetRotation, Head, Config.MaxTurnAngle);
        }
        else if (_CurrentGlanceState == GlanceState.In)
        {
            var lerpT = Config.GlanceIn.Evaluate(CurrentGlanceStateT);
            return Quaternion.Slerp(GlanceStartLocalRotation, GetLimitedRotationTowardsTarget(targetRotation, Head, Config.MaxTurnAngle), lerpT);
        }
        else
        {
            return Quaternion.identity;
        }
    }
    
    /// <summary>
    /// Works like the head version, but MaxParentTurnMultiplier also caps how much of its turn the
    /// parent makes.
    /// </summary>
    private Quaternion GetGlanceParentRotation(Quaternion targetRotation)
    {
        if (_CurrentGlanceState == GlanceState.Keep)
        {
            return GetLimitedRotationTowardsTarget(targetRotation, RotatedParent, Config.MaxParentTurnAngle, Config.MaxParentTurnMultiplier);
        }
        else if (_CurrentGlanceState == GlanceState.In)
        {
            var lerpT = Config.GlanceIn.Evaluate(CurrentGlanceStateT);
            return Quaternion.Slerp(GlanceStartParentLocalRotation, GetLimitedRotationTowardsTarget(targetRotation, RotatedParent, Config.MaxParentTurnAngle,
                Config.MaxParentTurnMultiplier), lerpT);
        }
        else
        {
            return Quaternion.identity;
        }
    }
    
    /// <summary>
    /// Applies the glance pose for the current phase. When retargeting with a target, it recomputes
    /// both targets from the current pose times the random drift rotation. It adopts them only if
    /// the head's world rotation ends within min(MaxTurnAngle/2, 15) degrees of the first result,
    /// then applies the pose again without retargeting.
    /// </summary>
    private void SetGlanceRotations(bool updateRotationTargets)
    {
        var prevRotationParent = RotatedParent.localRotation;
        var prevRotationHead = Head.localRotation;
        
        if (_CurrentGlanceState == GlanceState.Keep || _CurrentGlanceState == GlanceState.In)
        {
            RotatedParent.localRotation =
                GetGlanceParentRotation(GlanceTargetRotationForParent);

            Head.localRotation = GetGlanceHeadRotation(GlanceTargetRotation);

            if (GlanceTarget != null && updateRotationTargets)
            {
                var oldHeadRotation = Head.rotation;

                // The pose is restored first because the look-at rotations use the parent's world
                // rotation and the limits start from the current local rotation; both must match
                // the first pass.
                RotatedParent.localRotation = prevRotationParent;
                Head.localRotation = prevRotationHead;

                var newRotationPart = CurrentRandomRotation;
                var updatedGlanceTargetRotationForParent = GetLookAtLocalRotation(GlanceTarget, RotatedParent) * newRotationPart;
                
                RotatedParent.localRotation =
                    GetGlanceParentRotation(
                        updatedGlanceTargetRotationForParent);

                var updatedGlanceTargetRotation = GetLookAtLocalRotation(GlanceTarget, Head) * newRotationPart;
                
                Head.localRotation = GetGlanceHeadRotation(
                    updatedGlanceTargetRotation);

                // With a MaxTurnAngle of 70 the threshold is min(35, 15) = 15 degrees; a bigger
                // jump keeps the previous targets.
                if (Quaternion.Angle(Head.rotation, oldHeadRotation) <
                    Mathf.Min(Config.MaxTurnAngle * 0.5f, 15))
                {
                    GlanceTargetRotationForParent = updatedGlanceTargetRotationForParent;
                    GlanceTargetRotation = updatedGlanceTargetRotation;
                }

                RotatedParent.localRotation = prevRotationParent;
                Head.localRotation = prevRotationHead;
                
                SetGlanceRotations(false);  
            }
        }
    }

    private void LateUpdate()
    {
        if (!HasInitialized)
        {
            return;
        }

        if (Head == null || Config == null)
        {
            return;
        }

        // At speed 0.2 and 50 frames per second the offset moves 0.004 units per frame; the reset
        // in Update keeps it from accumulating.
        PositionOffset = Vector3.MoveTowards(PositionOffset, PositionOffsetTarget,
            Config.OffsetMoveSpeed * Time.deltaTime);
        Head.localPosition += PositionOffset;

        if (FixedGazeTarget != null)
        {
            // Applied before the glance switch, so an In or Keep glance overrides it and Out
            // weighs it against the captured glance pose.
            RotatedParent.localRotation = GetLimitedRotationTowardsTarget(GetLookAtLocalRotation(FixedGazeTarget, RotatedParent), RotatedParent, Config.MaxParentTurnAngle, Config.MaxParentTurnMultiplier);
            Head.localRotation = GetLimitedRotationTowardsTarget(GetLookAtLocalRotation(FixedGazeTarget, Head), Head, Config.MaxTurnAngle);
        }
        
        switch (_CurrentGlanceState)
        {
            case GlanceState.In:
                CurrentGlanceStateT += Time.deltaTime / Config.GlanceInDuration;
                if (CurrentGlanceStateT > 1)
                {
                    _CurrentGlanceState = GlanceState.Keep;
                    CurrentGlanceStateT = 0;
                    SetGlanceRotations(true);
                } else
                {
                    SetGlanceRotations(true);
                }
                break;
            
            case GlanceState.Keep:
                CurrentGlanceStateT += Time.deltaTime / Config.GlanceKeepDuration;
                // Without KeepGlance the glance moves to Out; with it, Keep holds indefinitely
                // while progress keeps growing past 1.
                if (CurrentGlanceStateT > 1)
                {
                    if (!KeepGlance)
                    {
                        CancelGlanceIfNeeded();   
                    } else
                    {
                        SetGlanceRotations(true);
                    }
                } else
                {
                    SetGlanceRotations(true);
                }

                break;

            case GlanceState.Out:
                CurrentGlanceStateT += Time.deltaTime / Config.GlanceOutDuration;
                if (CurrentGlanceStateT > 1)
                {
                    _CurrentGlanceState = GlanceState.None;
                }
                
                // Slerp returns its first argument at 0 and its second at 1, so the curve value is
                // the weight of the captured glance pose over the current pose; the frame that
                // passes 1 still blends.
                var lerpT = Config.GlanceOut.Evaluate(CurrentGlanceStateT);
                
                RotatedParent.localRotation = Quaternion.Slerp(RotatedParent.localRotation,
                        GlanceStartParentLocalRotation, lerpT);
                Head.localRotation = Quaternion.Slerp(Head.localRotation,
                        GlanceStartLocalRotation, lerpT);
                break;
            
            case GlanceState.None:
                break;
        }

        // Stored after all layering so the next GlanceAt starts from the pose actually shown.
        LastLocalRotation = Head.localRotation;
        LastParentLocalRotation = RotatedParent.localRotation;
        
        if (PhysicsRootPositioning != null && PhysicsRootRelativeTo != null)
        {
            LastPhysicsRootRelativePosition = PhysicsRootRelativeTo.InverseTransformPoint(PhysicsRootPositioning.position);   
        }
    }

    private class LookAtTarget
    {
        private enum LookAtTargetType
        {
            Transform,
            Vector3
        }

        private LookAtTargetType Type;

        private Transform Transform;

        private Vector3 _Position;

        public LookAtTarget(Transform transform)
        {
            this.Type = LookAtTargetType.Transform;
            this.Transform = transform;
        }
        
        public LookAtTarget(Vector3 position)
        {
            this.Type = LookAtTargetType.Vector3;
            this._Position = position;
        }
        
        public static implicit operator LookAtTarget(Transform transform)
        {
            return new LookAtTarget(transform);
        }
        
        public static implicit operator LookAtTarget(Vector3 position)
        {
            return new LookAtTarget(position);
        }

        public static bool IsValid(LookAtTarget target)
        {
            return target != null && (target.Type != LookAtTargetType.Transform || target.Transform != null);
        }
        
        public Vector3 Position
        {
            get
            {
                // Caches the last Transform position, so a destroyed Transform keeps returning the
                // spot where it was last seen.
                if (this.Type == LookAtTargetType.Transform && this.Transform != null)
                {
                    this._Position = Transform.position;
                }

                return this._Position;
            }
        }
    }
}
