/*
 * Turn-ending step in an action sequence. Starting it records the final level state in undo
 * history and may show an undo reminder. It then applies that state and switches the gameplay
 * state to it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using CalmeTec;

internal class CommitUndoHistoryAction : SequenceableAction
{
    public Level Level { get; private set; }
    public bool IsComplete { get; private set; }

    private LevelState TurnEndState;

    public CommitUndoHistoryAction(Level level, LevelState turnEndState)
    {
        Level = level;
        TurnEndState = turnEndState;
    }

    void Commit()
    {
        // Guards the commit so that starting the action a second time does nothing.
        if (!IsComplete)
        {
            Level.CommitToUndoHistory(TurnEndState);
            Level.TryRemindAboutUndo(TurnEndState);
            TurnEndState.Apply();
            Level.ChangeGameplayState(TurnEndState);

            IsComplete = true;
        }
    }

    #region Sequence Action
    public void StartAction(bool calledAtSkip)
    {
        Commit();
    }

    public bool SkipToEnd()
    {
        return true;
    }
    #endregion
}
