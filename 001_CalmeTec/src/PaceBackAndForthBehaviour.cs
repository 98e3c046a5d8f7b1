/*
 * Stateless AI that steps in its facing direction and reverses when that step is blocked, so it
 * paces between obstacles; the reversed step itself is not tested.
 */
using UnityEngine;
using CalmeTec;

[CreateAssetMenu(fileName = "PaceBackAndForthBehaviour", menuName = "Puddle Knights/AI/Pace back and forth")]
public class PaceBackAndForthBehaviour : AIBehaviour
{
    protected override SequenceableAction TryStatelessAIAction(CharacterMover mover, Level level, LevelState startState,
        Vector3Int tileCoordinates, Vector2Int facingDirection)
    {
        Vector2Int direction = facingDirection;
        if (!mover.CanMove(direction))
        {
            direction *= -1;
        }
        return new CharacterMoveIntent(direction);
    }
}
