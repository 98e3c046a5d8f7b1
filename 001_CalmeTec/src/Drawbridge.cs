/*
 * A bridge that blocks passage while raised and lowers when something rests on it. While raised,
 * it only lets movers enter at its own height, moving along AccessibleMoveDirection, and it
 * rejects movers carrying any tag in DontAllowTagsToOpen. ComputeOnMoveAction lowers it in the end
 * state when the Level reports objects supported by it, and ComputeAfterMoveAction raises it when
 * none remain. Each returns a ToggleBridgeAction that sets the live Down flag and plays a sound.
 * Update then eases the rotator toward the angle that matches Down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalmeTec;
using UnityEngine;

public class Drawbridge : LevelObject, OnMoveReaction, AfterMoveReaction
{
    /// <summary>
    /// The live flag that gameplay checks and Update read; DrawbridgeState.Down is the copy kept in
    /// history.
    /// </summary>
    [NonSerialized] public bool Down = false;
    
    [SerializeField] private Transform Rotator;
    private float RotatorAngle;
    private const float SpringDownDuration = 0.1f;
    private const float SpringUpDuration = 0.18f;
    private const float ClosedAngleVariation = 5f;
    
    [SerializeField] private List<GameplayTag> DontAllowTagsToOpen;

    /// <summary>
    /// Starts as a local direction; Awake turns it by the object's rotation into a grid direction,
    /// so a bridge yawed 180° accepts movement the opposite way.
    /// </summary>
    Vector2Int _AccessibleMoveDirection = new Vector2Int(0, 1);
    public Vector2Int AccessibleMoveDirection => _AccessibleMoveDirection;

    [SerializeField] AudioSourcePlayer AudioPlayer;
    [SerializeField] SoundVariants BridgeDownSound;
    [SerializeField] SoundVariants BridgeUpSound;

    float AngleOscillationTimeOffset;
    
    protected override void Awake()
    {
        base.Awake();
        Vector3 worldVec = _AccessibleMoveDirection.FromTopDownToWorldSpace();
        // RoundToInt removes float error from the rotation, so the result is an exact unit grid
        // step.
        _AccessibleMoveDirection = Vector3Int.RoundToInt(transform.rotation * worldVec).ToTopDownSpace();

        // A random phase in [0, 100π) keeps raised bridges from swaying in unison.
        AngleOscillationTimeOffset = UnityEngine.Random.Range(0f, 100f * Mathf.PI);
    }
    
    public override LevelObjectState InitStateFromTransform()
    {
        var gridPivot = Grid.GetIntGridCoordinatesFromWorldPosition(transform.position);
        var facingDirection = Vector3Int.RoundToInt(transform.rotation * Vector3.forward).ToTopDownSpace();
        return new DrawbridgeState(this, gridPivot, facingDirection, 0.5f, 0, Down);
    }
    
    public override bool CanMoveOverObject(List<GameplayTag> moverTags, Vector3Int fromTile, BoundsInt moverRelativeBounds, Vector2Int topDownDirection, int verticalMove)
    {
        if (!Down)
        {
            // Only movers arriving at the bridge's applied height are checked; any other height
            // passes while the bridge is raised.
            if (fromTile.y + verticalMove == AppliedGridPivot.y)
            {
                foreach (GameplayTag moverTag in moverTags)
                {
                    if (DontAllowTagsToOpen.Contains(moverTag))
                        return false;
                }

                return topDownDirection == AccessibleMoveDirection;
            }

            return true;
        }
        
        // When down, the base height and obstacle rules decide.
        return base.CanMoveOverObject(moverTags, fromTile, moverRelativeBounds, topDownDirection, verticalMove);
    }

    float GetTargetAngle()
    {
        // Down gives 90°. Raised gives 10 + 0.5·(sin t + sin 0.45t)·5; the sum of sines lies in
        // [-2, 2], so the angle sways between 5° and 15°.
        return Down ? 90f : 10f + 0.5f * (Mathf.Sin(Time.time + AngleOscillationTimeOffset) + Mathf.Sin((Time.time + AngleOscillationTimeOffset) * 0.45f)) * ClosedAngleVariation;
    }

    public void SetShownAngleFromDown()
    {
        RotatorAngle = GetTargetAngle();
    }

    void Update()
    {
        // The step rates are 90/0.1 = 900°/s going down and 90/0.18 = 500°/s going up.
        RotatorAngle = Mathf.MoveTowardsAngle(RotatorAngle, GetTargetAngle(),
            (Down ? 90f / SpringDownDuration : 90f / SpringUpDuration) * Time.deltaTime);
        
        if (Rotator != null)
            Rotator.transform.localRotation = Quaternion.Euler(RotatorAngle, 0, 0);
    }

    class ToggleBridgeAction : SequenceableAction
    {
        Drawbridge Bridge;
        bool ToDown;
        public bool IsComplete { get; private set; }
        
        public ToggleBridgeAction(Drawbridge bridge, bool toDown)
        {
            Bridge = bridge;
            ToDown = toDown;
        }

        public bool SkipToEnd()
        {
            // Returns true without doing anything, because StartAction carries the whole effect.
            return true;
        }

        public void StartAction(bool calledAtSkip)
        {
            // Down is set before GetTargetAngle is read, so for a lowering toggle the target is
            // already 90°.
            Bridge.Down = ToDown;

            if (ToDown)
            {
                // The down sound plays only if the shown angle is more than 10° off: at 12°
                // against a target of 90° it plays; if the angle is already near 90°, it stays
                // silent.
                if (Mathf.Abs(Bridge.RotatorAngle - Bridge.GetTargetAngle()) > 10f)
                    Bridge.AudioPlayer?.Play(Bridge.BridgeDownSound);
            }
            else
                Bridge.AudioPlayer?.Play(Bridge.BridgeUpSound);

            IsComplete = true;
        }
    }

    public SequenceableAction ComputeOnMoveAction(LevelState levelStartState, LevelState levelEndState)
    {
        var bridgeStartState = levelStartState.GetStateForObject(this) as DrawbridgeState;
        // Reads the start state but writes the end state, so the lowering is recorded in the
        // result of the turn.
        if (!bridgeStartState.Down)
        {
            if (Level.GetObjectsSupportedBy(this, true).Count > 0)
            {
                var bridgeEndState = levelEndState.GetStateForObject(this) as DrawbridgeState;
                bridgeEndState.Down = true;

                return new ToggleBridgeAction(this, true);
            }
        }

        return null;
    }

    public SequenceableAction ComputeAfterMoveAction(LevelState levelStartState, LevelState levelEndState)
    {
        var bridgeStartState = levelStartState.GetStateForObject(this) as DrawbridgeState;
        // Only a bridge that started the turn down can be raised, and only when nothing is
        // supported by it after the move.
        if (bridgeStartState.Down)
        {
            if (Level.GetObjectsSupportedBy(this, true).Count == 0)
            {
                var bridgeEndState = levelEndState.GetStateForObject(this) as DrawbridgeState;
                bridgeEndState.Down = false;

                return new ToggleBridgeAction(this, false);
            }
        }

        return null;
    }
}
