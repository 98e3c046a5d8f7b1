/*
 * AI that walks forward and, when blocked, turns a quarter toward a preferred side, up to two
 * turns. The preferred side lives in a per-character TurningRuntimeState seeded from the asset's
 * PreferTurningLeft, and it can flip after a U-turn.
 */
using UnityEngine;
using CalmeTec;

[CreateAssetMenu(fileName = "TurnWhenHitObstacle", menuName = "Puddle Knights/AI/Turn when hit obstacle")]
public class TurnWhenHitObstacle : AIBehaviour
{
    private class TurningRuntimeState : AIRuntimeState
    {
        public bool PreferTurningLeft;
        public TurningRuntimeState(bool preferTurningLeft)
        {
            PreferTurningLeft = preferTurningLeft;
        }

        public override AIRuntimeState Copy()
        {
            return new TurningRuntimeState(PreferTurningLeft) { Behaviour = Behaviour };
        }

        public override void SetFrom(AIRuntimeState state)
        {
            PreferTurningLeft = (state as TurningRuntimeState).PreferTurningLeft;
        }
    }
    [SerializeField]
    private bool PreferTurningLeft;
    [SerializeField]
    private bool SwitchPreferredDirectionOnUTurn;

    protected override AIRuntimeState InitRuntimeState()
    {
        return new TurningRuntimeState(PreferTurningLeft);
    }

    public override SequenceableAction TryAIAction(CharacterMover mover, Level level, LevelState startState,
        Vector3Int tileCoordinates, Vector2Int facingDirection, AIRuntimeState runtimeState, out AIRuntimeState newRuntimeState)
    {
        // Expects the state created for this behaviour; any other type makes origState null.
        var origState = runtimeState as TurningRuntimeState;
        var direction = facingDirection;
        var turns = 0;
        // Example, facing up and preferring right: a blocked up gives right, and a blocked right
        // gives down. The loop then stops at two turns without testing down.
        while (turns < 2)
        {
            if (mover.CanMove(direction))
            {
                break;
            }
            else
            {
                if (origState.PreferTurningLeft)
                {
                    direction.RotateCounterClockwise();
                }
                else
                {
                    direction.RotateClockwise();
                }
                turns++;
            }
        }
        newRuntimeState = origState.Copy();
        // Only a U-turn that is actually open flips the preference, and only on the returned copy.
        if (turns == 2 && SwitchPreferredDirectionOnUTurn && mover.CanMove(direction))
        {
            (newRuntimeState as TurningRuntimeState).PreferTurningLeft = !origState.PreferTurningLeft;
        }
        // The intent is returned even when the direction reached after two turns is blocked.
        return new CharacterMoveIntent(direction);
    }
}
