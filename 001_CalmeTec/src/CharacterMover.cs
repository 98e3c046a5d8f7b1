/*
 * Runs one character's moves. TryPlayerMove asks the Level to queue a move and plays failure
 * effects if it is refused. The CharacterMoveAction's StartAction then calls StartMove, Update
 * advances its Progress each frame, and FinishMove applies the end state and notifies listeners.
 * While CurrentMoveAction is set, TryPlayerMove ignores input. Progress that runs past 1 is kept
 * in StoredProgress and passed on only when the next move continues the previous one.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterMover
{
    public Character Character { get; private set; }

    private readonly CharacterMoveConfig Config;

    private List<CharacterMoveListener> MoveListeners;
    private MoveAnimationPerformer MoveAnimationPerformer;

    float StoredProgress; // Progress that overshot the interpolation

    public CharacterMover(CharacterMoveConfig config, Character character)
    {
        Config = config;
        Character = character;

        MoveListeners = new List<CharacterMoveListener>(character.GetComponents<CharacterMoveListener>());

        // Keeps the MoveAnimationPerformer with the highest priority; on equal priority, the first
        // one returned by GetComponents stays.
        foreach (MoveAnimationPerformer performer in character.GetComponents<MoveAnimationPerformer>())
        {
            if (MoveAnimationPerformer == null || performer.MoveAnimationPerformerPriority > MoveAnimationPerformer.MoveAnimationPerformerPriority)
            {
                MoveAnimationPerformer = performer;
            }
        }
    }

    public bool TryPlayerMove(Level level, LevelState startState, Vector2Int topDownDirection, bool continuePreviousMove = false)
    {
        if (CurrentMoveAction != null)
        {
            // This should not happen, as the player should not be able to move until the animation is over. But just to be sure... if the player tries to make an input, it will be ignored
            return false;
        }

        if(!continuePreviousMove) // need to reset the StoredProgress
        {
            StoredProgress = 0f;
        }

        DisallowMoveReason disallowedReason = level.TryQueuePlayerMove(Character, topDownDirection, StoredProgress);
        if (disallowedReason == DisallowMoveReason.Allowed)
        {
            level.RecordSuccessfulMoveAction(Character, topDownDirection);
            return true;
        }
        else
        {
            level.RecordFailedMoveAction(Character, topDownDirection);

            // Do effects
            foreach (CharacterMoveListener listener in MoveListeners)
            {
                listener.OnFailedMove(topDownDirection, continuePreviousMove, disallowedReason);
            }
            MoveAnimationPerformer.StartMoveFailedAnimation(topDownDirection);

            return false;
        }
    }

    public CharacterMoveAction CurrentMoveAction { get; private set; }

    public void StartMove(CharacterMoveAction move)
    { 
        CurrentMoveAction = move;

        // The grid pivot jumps to the destination before any animation, so GridPivot already holds
        // the end position while the move plays.
        Character.GridPivot = move.EndState.GridPivot;

        if(move.CharacterBelowAtEnd != null)
        {
            move.CharacterBelowAtEnd.AnimateLowerHead();
        }

        foreach (CharacterMoveListener listener in MoveListeners)
        {
            listener.OnStartMoveAnimation(move.StartState, move.EndState, move.LevelStartState, move.LevelEndState);
        }

        // StartMove advances Progress by one frame straight away; with MoveDuration 0.5 and
        // deltaTime 0.02, Progress goes from 0 to 0.04 before the first pose.
        CurrentMoveAction.Progress += Time.deltaTime / Config.MoveDuration;

        MoveAnimationPerformer.PerformMoveAnimation(
            CurrentMoveAction.StartState,
            CurrentMoveAction.EndState,
            CurrentMoveAction.LevelStartState,
            CurrentMoveAction.LevelEndState,
            CurrentMoveAction.Progress
        );
    }

    public void Update()
    {
        // Animate character
        if (CurrentMoveAction != null)
        {
            CurrentMoveAction.Progress += Time.deltaTime / Config.MoveDuration;

            // Overshoot is kept: at 1.06, StoredProgress becomes 0.06 and the move finishes
            // without a final PerformMoveAnimation; ApplyAndShow shows the end pose.
            if (CurrentMoveAction.Progress >= 1f)
            {
                StoredProgress = CurrentMoveAction.Progress - 1f;
                FinishMove();
            }
            else
            {

                MoveAnimationPerformer.PerformMoveAnimation(
                    CurrentMoveAction.StartState,
                    CurrentMoveAction.EndState,
                    CurrentMoveAction.LevelStartState,
                    CurrentMoveAction.LevelEndState,
                    CurrentMoveAction.Progress
                );
            }
        }
    }

    public void FinishMove()
    {
        // Needs a current move. Clearing CurrentMoveAction last makes the action's IsComplete true
        // and lets TryPlayerMove accept input again.
        CurrentMoveAction.EndState.ApplyAndShow();

        foreach (CharacterMoveListener listener in MoveListeners)
        {
            listener.OnFinishMoveAnimation(CurrentMoveAction.LevelEndState);
        }

        CurrentMoveAction = null;
    }

    public bool CanMove(Vector2Int topDownDirection)
    {
        // Allowed only when the character accepts the direction and a config is assigned.
        return Character.CanMove(topDownDirection) == DisallowMoveReason.Allowed && Config != null;
    }
}
