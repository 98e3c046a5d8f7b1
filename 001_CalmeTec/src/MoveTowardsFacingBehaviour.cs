/*
 * Stateless AI that, on every turn, asks to step one tile in its facing direction without checking
 * whether that step is possible.
 */
using UnityEngine;
using CalmeTec;

[CreateAssetMenu(fileName = "MoveForwardBehaviour", menuName = "Puddle Knights/AI/Move forward")]
public class MoveTowardsFacingBehaviour : AIBehaviour
{
    protected override SequenceableAction TryStatelessAIAction(CharacterMover controller, Level level, LevelState startState,
        Vector3Int tileCoordinates, Vector2Int facingDirection)
    {
        return new CharacterMoveIntent(facingDirection);
    }
}
