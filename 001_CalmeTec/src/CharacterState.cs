/*
 * Holds a character's turn snapshot: its cape link, head pose, player-control flag, AI runtime
 * state and goal flag. Apply pushes NextCapePiece into the character's cape, if it has one, and
 * sets whether the player controls it. ApplyAndShow then places the head and feather spring for
 * the HeadDown pose. GoalReached and AIState are kept in the snapshot but are not written to the
 * Character here.
 */
using UnityEngine;

/// <summary>
/// Each turn starts with GoalReached false (Level.ComputeMoveAction clears it); only
/// Goal.MarkReachedInState sets it, and the copies made in the rest of that turn carry it.
/// </summary>
public class CharacterState : LevelObjectState
{
    public CapeTile NextCapePiece;
    public bool HeadDown;
    public bool PlayerControlEnabled;
    public AIRuntimeState AIState;
    public bool GoalReached;

    public CharacterState(LevelObject obj, Vector3Int gridPivot, Vector2Int facingDirection, float slopeInclination, int verticalLayer, CapeTile nextCapePiece, bool headDown, bool playerControlEnabled, AIRuntimeState aiState) : base(obj, gridPivot, facingDirection, slopeInclination, verticalLayer)
    {
        NextCapePiece = nextCapePiece;
        HeadDown = headDown;
        PlayerControlEnabled = playerControlEnabled;
        AIState = aiState;
        GoalReached = false;
    }

    public CharacterState(CharacterState state) : base(state)
    {
        NextCapePiece = state.NextCapePiece;
        HeadDown = state.HeadDown;
        PlayerControlEnabled = state.PlayerControlEnabled;
        GoalReached = state.GoalReached;
        // AIState goes through Copy() rather than sharing the reference; a null AIState stays null
        // in the clone.
        if (state.AIState != null)
            AIState = state.AIState.Copy();
    }
    
    public override LevelObjectState Clone()
    {
        return new CharacterState(this);
    }
    
    public override void Apply()
    {
        base.Apply();
        var character = Obj as Character;
        // A character without a cape skips the link, so NextCapePiece is then only kept in the
        // state.
        if (character.Cape != null)
        {
            character.Cape.NextCapePiece = NextCapePiece;
        }
        character.PlayerControlEnabled = PlayerControlEnabled;
    }

    public override void ApplyAndShow()
    {
        base.ApplyAndShow();
        
        var character = Obj as Character;
        var headTurner = Obj.GetComponent<HeadTurner>();
        if (headTurner != null)
        {
            // Target and current offset get the same value, so the head takes its pose at once
            // instead of starting from its earlier offset.
            var offset = character.GetHeadPositionOffset(HeadDown);
            headTurner.PositionOffsetTarget = offset;
            headTurner.PositionOffset = offset;
        }

        character.SetFeatherSpringOrigin(HeadDown);
    }
}
