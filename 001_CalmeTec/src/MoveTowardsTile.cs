/*
 * Stateless AI base that steers a character toward a tile accepted by the match function a
 * subclass supplies. It stays put once its own tile matches. Otherwise it asks the level for a
 * matching destination along the facing direction. If turning is allowed, it also tries the other
 * three directions clockwise, moving toward the first one found.
 */
using UnityEngine;
using CalmeTec;
using System;

public abstract class MoveTowardsTile : AIBehaviour
{
    [SerializeField]
    private bool AllowTurning = true;
    [SerializeField]
    private bool AllowVerticalMove = true;
    public abstract Func<Level, Vector3Int, bool> GetTargetTileMatchFunc();

    protected override SequenceableAction TryStatelessAIAction(CharacterMover controller, Level level, LevelState startState,
            Vector3Int tileCoordinates, Vector2Int facingDirection)
    {
        Func<Level, Vector3Int, bool> targetTileMatchFunc = GetTargetTileMatchFunc();
        if (targetTileMatchFunc.Invoke(level, tileCoordinates))
        {
            return null;
        }
        // Try moving in faced direction, then rotating 90 degrees clockwise 3 more times
        Vector2Int currentDirection = facingDirection;
        for (int i = 0; i < 4; i++)
        {
            var bounds = controller.Character.GridBounds;
            // Makes the footprint relative to the character's pivot before the level searches from
            // tileCoordinates.
            bounds.position -= controller.Character.AppliedGridPivot;

            if (level.FindDestinationMatching(
                controller.Character.GameplayTags,
                tileCoordinates,
                bounds,
                currentDirection,
                targetTileMatchFunc,
                out var foundPosition))
            {
                // With vertical moves disabled, a match at another height is skipped and the next
                // direction is tried.
                if (AllowVerticalMove || foundPosition.y == tileCoordinates.y)
                {
                    return new CharacterMoveIntent(currentDirection);
                }
            }

            // e.g. down becomes left
            // left becomes up
            // up becomes right
            // right becomes down
            if (AllowTurning)
            {
                currentDirection.RotateClockwise();
            }
            else
            {
                return null;
            }
        }
        return null;
    }
}
