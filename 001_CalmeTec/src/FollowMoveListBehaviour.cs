/*
 * Scripted AI that plays an editor-authored list of moves, where each entry can last one turn or
 * several. A per-character MoveListBehaviourState tracks the current entry and how many turns of
 * it have passed. TryAIAction advances a copy of that state and hands the copy back. Zero-duration
 * entries are chained into one SequenceableActionGroup together with the next timed entry, so they
 * all play within a single turn. With Loop set, the list restarts after its last entry.
 */
using CalmeTec;
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "FollowMoveListBehaviour", menuName = "Puddle Knights/AI/Follow move list")]
public class FollowMoveListBehaviour : AIBehaviour
{
    [System.Serializable]
    public class AIMove
    {
        public enum MoveType
        {
            Wait,
            Up,
            Right,
            Down,
            Left,
            Forward,
            Backward,
            TurnLeft,
            TurnRight,
            GlanceAtCamera,
            GlanceAtCameraAndKeep,
            SetTrigger
        }
        [SerializeField]
        private MoveType _Type;
        public MoveType Type { get { return _Type; } }
        [SerializeField]
        private int _Duration = 1;
        public int Duration { get { return _Duration; } }
        /// <summary>
        /// Maps the entry type to a grid step. Forward and Backward follow the given facing, and
        /// the two turn types give the facing rotated a quarter turn. Wait, the glances and
        /// SetTrigger fall to the default and give zero.
        /// </summary>
        public Vector2Int Direction(Vector2Int facingDirection)
        {
            switch (Type)
            {
                default:
                case MoveType.Wait:
                    return Vector2Int.zero;
                case MoveType.Up:
                    return Vector2Int.up;
                case MoveType.Right:
                    return Vector2Int.right;
                case MoveType.Down:
                    return Vector2Int.down;
                case MoveType.Left:
                    return Vector2Int.left;
                case MoveType.Forward:
                    return facingDirection;
                case MoveType.Backward:
                    return Vector2Int.zero - facingDirection;
                case MoveType.TurnLeft:
                    facingDirection.RotateCounterClockwise();
                    return facingDirection;
                case MoveType.TurnRight:
                    facingDirection.RotateClockwise();
                    return facingDirection;
            }
        }
    }
    /// <summary>
    /// Per-character progress: moveIndex is the entry to play next, and subIndex counts the calls
    /// already spent on it.
    /// </summary>
    private class MoveListBehaviourState : AIRuntimeState
    {
        public int moveIndex = 0;
        public int subIndex = 0;

        public override AIRuntimeState Copy()
        {
            var runtimeState = new MoveListBehaviourState();
            runtimeState.Behaviour = Behaviour;
            runtimeState.SetFrom(this);
            return runtimeState;
        }

        public override void SetFrom(AIRuntimeState state)
        {
            // The argument must be a MoveListBehaviourState; any other type makes the cast null
            // and the next line throws.
            var castedState = state as MoveListBehaviourState;
            moveIndex = castedState.moveIndex;
            subIndex = castedState.subIndex;
        }
    }
    [SerializeField]
    [ReorderableList]
    private List<AIMove> Moves;
    [SerializeField]
    private bool Loop;
    protected override AIRuntimeState InitRuntimeState()
    {
        return new MoveListBehaviourState();
    }

    public override SequenceableAction TryAIAction(CharacterMover mover, Level level, LevelState startState,
        Vector3Int tileCoordinates, Vector2Int facingDirection, AIRuntimeState runtimeState, out AIRuntimeState newRuntimeState)
    {
        // Works on a copy so the caller's state stays as it was; the caller receives the advanced
        // copy.
        newRuntimeState = runtimeState.Copy();
        var state = newRuntimeState as MoveListBehaviourState;

        List<SequenceableAction> actionList = null;
        SequenceableActionGroup outputAction = null;

        // Counts the entries finished in this call. Stopping after Moves.Count of them bounds the
        // loop when every entry has zero duration and Loop is set.
        int currentIndex = 0;
        while (currentIndex < Moves.Count)
        {
            if (state.moveIndex >= Moves.Count)
            {
                if (Loop) // restart the move list
                {
                    state.moveIndex = 0;
                    state.subIndex = 0;
                }
                if (state.moveIndex >= Moves.Count)
                {
                    // Instantaneous moves collected before the end still run.
                    return outputAction;
                }
            }
            var currentAction = Moves[state.moveIndex];
            SequenceableAction action = null;
            // The count goes up before the entry is played. With Duration 3, subIndex goes 1, 2,
            // 3, so the entry is played on three calls and the index moves on during the third.
            // Duration 0 or 1 finishes on the first call.
            state.subIndex++;
            if (state.subIndex >= currentAction.Duration)
            {
                state.moveIndex++;
                currentIndex++;
                state.subIndex = 0;
            }
            // if Wait, do nothing
            if (currentAction.Type == AIMove.MoveType.Wait)
            {
                action = null;
            }
            // glance at the camera
            else if (currentAction.Type == AIMove.MoveType.GlanceAtCamera ||
                currentAction.Type == AIMove.MoveType.GlanceAtCameraAndKeep)
            {
                action = new CharacterGlanceAtCameraAction(mover.Character, currentAction.Type == AIMove.MoveType.GlanceAtCameraAndKeep);
            }
            // add a specific trigger state
            else if (currentAction.Type == AIMove.MoveType.SetTrigger)
            {
                action = new CharacterTriggerAction(mover.Character);
            }
            // otherwise, move in a specific direction
            else
            {
                Vector2Int direction = currentAction.Direction(facingDirection);
                // If the step is blocked, the character goes the opposite way instead; the
                // reversed step is not tested.
                if (!mover.CanMove(direction))
                {
                    direction *= -1;
                }
                action = new CharacterMoveIntent(direction);
            }

            // if move time is 0, add it to a list to make it instantaneous
            if (currentAction.Duration == 0)
            {
                // The group is created only on the first zero-duration entry, so a call without
                // any such entry returns the single action with no group.
                if (actionList == null)
                {
                    actionList = new List<SequenceableAction>();
                    outputAction = new SequenceableActionGroup(actionList);//instantiate and pass in the list.
                }
                actionList.Add(action);
            }
            // otherwise output this move, together with any instantaneous moves before it
            else
            {
                if (actionList != null)
                {
                    actionList.Add(action);
                    return outputAction;
                }
                else
                {
                    // A timed entry with no zero-duration entries before it is returned alone; for
                    // Wait that is null, so there is no action this turn.
                    return action;
                }
            }
        }
        // A pass that ended on instantaneous moves still runs them.
        return outputAction;
    }
}
