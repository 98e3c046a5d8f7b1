using UnityEngine;
using CalmeTec;

/// <summary>
/// Character won't do anything until player has made their first move, to avoid the
/// possibility of NPCs going into an animation mid-undo
/// </summary>
[CreateAssetMenu(fileName = "MirrorPlayerMovement", menuName = "Puddle Knights/AI/Mirror player movement")]

public class MirrorPlayerMovement : AIBehaviour
{
    public enum FollowMode
    {
        CopyMovement,
        MirrorMovement,
        DontFollow 
    }

    [SerializeField]
    private GameplayTag FollowCharacterWithTag;
    // where to follow
    [SerializeField]
    private FollowMode XMovement = FollowMode.MirrorMovement;
    [SerializeField]
    private FollowMode ZMovement = FollowMode.MirrorMovement;

    protected override SequenceableAction TryStatelessAIAction(CharacterMover controller, Level level, LevelState startState,
    Vector3Int tileCoordinates, Vector2Int facingDirection)
    {
        // if the player hasn't made a move, do nothing
        if (level.LastSuccessfulPlayerMoveAction == null)
        {
            return null;
        }
        // Example: a pivot going from (2,0,3) to (4,0,3) gives (2,0,0), which is clamped to the
        // unit top-down direction (1,0) before mirroring.
        Vector3Int playerMove = level.LastSuccessfulPlayerMoveAction.EndState.GridPivot - level.LastSuccessfulPlayerMoveAction.StartState.GridPivot;
        Vector2Int newMove = playerMove.ToClampedTopDownDirection();
        // if x mirrors, invert x move
        if (XMovement == FollowMode.DontFollow)
        {
            newMove.x = 0;
        }
        if (XMovement == FollowMode.MirrorMovement)
        {
            newMove.x = -newMove.x;
        }
        if (ZMovement == FollowMode.DontFollow)
        {
            newMove.y = 0;
        }
        if (ZMovement == FollowMode.MirrorMovement)
        {
            newMove.y = -newMove.y;
        }

        // Returning null when the result is zero keeps the character still when both axes are
        // DontFollow or the player move lay only along an ignored axis.
        if (newMove.sqrMagnitude == 0)
        {
            return null;
        }

        // When a tag is set, only moves made by a character carrying that tag are followed.
        if (FollowCharacterWithTag != null
        && !level.LastSuccessfulPlayerMoveAction.Character.GameplayTags.Contains(FollowCharacterWithTag))
        {
            return null;
        }
        return new CharacterMoveIntent(newMove);
    }
}
